// Exports a small menu to a file and reads it back, or turns a recipe sheet into a cookbook XML.
//   MenuExample <ovenModelID> <revisionID> <menuFile>
//   MenuExample <recipeSheet.tsv> <cookbook.xml>
using System;
using System.IO;
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Device;
using ChefCommPlus.Measures;
using ChefCommPlus.Memento;

class Program
{
    // A failed run prints the library's message, not a stack trace.
    static int Main(string[] args)
    {
        try
        {
            return Run(args);
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e.Message);
            return 1;
        }
    }

    static int Run(string[] args)
    {
        if (args.Length == 2)
        {
            MasterCookbookGenerator generator = new MasterCookbookGenerator();
            generator.InputFile = new FileInfo(args[0]);
            generator.OutputFile = new FileInfo(args[1]);
            generator.VersionNumber = 1.0m;
            generator.ReleaseDate = DateTime.Today;
            generator.generateCookbook();
            Console.WriteLine("Cookbook written to " + generator.OutputFile.FullName);
            return 0;
        }
        if (args.Length != 3)
        {
            Console.Error.WriteLine("usage: MenuExample <ovenModelID> <revisionID> <menuFile> | <recipeSheet.tsv> <cookbook.xml>");
            return 2;
        }

        OvenModel model = OvenModelProvider.Instance.GetOvenModel(args[0]);
        OvenRevision revision = model == null ? null : model.LookupOvenRevision(args[1]);
        if (revision == null)
        {
            Console.Error.WriteLine("Unknown oven model or revision: " + args[0] + " " + args[1]);
            return 2;
        }

        OpenSaveFileTransfer transfer = (OpenSaveFileTransfer)OvenDataTransferMethod.getInstance(OvenDataTransferMethod.Method.OpenSave);
        transfer.FileSpecification = new FileInfo(args[2]);
        OvenDataInterfaceFactory.getOvenDataInterface(revision, transfer, false).Export(BuildMenu(revision));
        Console.WriteLine("Menu written to " + transfer.FileSpecification.FullName);

        // A FileInfo keeps what it first found on disk, so the import gets a fresh one.
        transfer.FileSpecification = new FileInfo(args[2]);
        MenuMemento menu = OvenDataInterfaceFactory.getOvenDataInterface(revision, transfer, false).Import();
        Console.WriteLine("Cook temperature: " + menu.CookTemp.Fahrenheit + " F");
        foreach (ItemMemento group in menu.Items)
        {
            if (!Named(group))
                continue;
            Console.WriteLine("Group: " + string.Join(" ", group.DisplayNames));
            foreach (ItemMemento item in group.Items)
            {
                if (!Named(item))
                    continue;
                Console.WriteLine("  Recipe: " + string.Join(" ", item.DisplayNames) + ", cook time " + item.Recipe.CookTime + " s");
                foreach (EventMemento evt in item.Recipe.Events)
                {
                    if (evt.PercentTime == 0)
                        continue;
                    Console.Write("    Event: " + evt.PercentTime + "% of the time");
                    foreach (CookModeMemento cookMode in evt.CookModes)
                        Console.Write(", " + cookMode.Type + " " + cookMode.PercentPower + "%");
                    Console.WriteLine();
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Unused slots of an image come back blank or filled with pad bytes.
    /// </summary>
    static bool Named(ItemMemento item)
    {
        string name = string.Join("", item.DisplayNames).Trim();
        return name.Length > 0 && char.IsLetterOrDigit(name[0]);
    }

    /// <summary>
    /// Two groups of two recipes, each with two events using every cook mode of the model, and a
    /// cook temperature.
    /// </summary>
    static MenuMemento BuildMenu(OvenRevision revision)
    {
        MenuMemento menu = new MenuMemento();
        // Two of each, for the revisions that keep a second cook and idle IR temperature.
        foreach (int fahrenheit in new int[] { 450, 350 })
        {
            menu.NewCookTemp(revision.NearestCookTemperatureEntry(Temperature.InFahrenheit(fahrenheit)));
            menu.NewIRIdleTemp(revision.NearestIRCookTemperatureEntry(Temperature.InFahrenheit(fahrenheit + 100)));
        }
        foreach (string groupName in new string[] { "A", "B" })
        {
            ItemMemento group = menu.NewItem();
            group.DisplayNames.Add("Group");
            group.DisplayNames.Add(groupName);
            for (int r = 1; r <= 2; r++)
            {
                ItemMemento item = group.NewItem();
                item.DisplayNames.Add("Recipe");
                item.DisplayNames.Add(groupName + r);
                RecipeMemento recipe = item.NewRecipe();
                recipe.CookTime = 60 + 30 * r;
                recipe.IRCookTemperatureEntry = revision.NearestIRCookTemperatureEntry(Temperature.InFahrenheit(700));
                foreach (int percentTime in new int[] { 40, 60 })
                {
                    EventMemento evt = recipe.NewEvent();
                    evt.PercentTime = percentTime;
                    foreach (OvenCookMode mode in revision.OvenModel.OvenCookModes)
                    {
                        CookModeMemento cookMode = evt.NewCookMode();
                        cookMode.Type = mode.ID;
                        cookMode.PercentPower = percentTime + 10 * r;
                    }
                }
            }
        }
        return menu;
    }
}
