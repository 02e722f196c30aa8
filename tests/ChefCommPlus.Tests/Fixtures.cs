using System;
using System.IO;
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Device;
using ChefCommPlus.Measures;
using ChefCommPlus.Memento;
using Xunit;

// The factory and several encoders keep state in static fields, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ChefCommPlus.Tests
{
    /// <summary>
    /// What the tests share: revisions from the shipped oven data, scratch files, and a round trip
    /// through the factory the way a caller saves and opens a menu file.
    /// </summary>
    static class Fixtures
    {
        public static OvenRevision Revision(string modelID, string revisionID)
        {
            return OvenModelProvider.Instance.GetOvenModel(modelID).LookupOvenRevision(revisionID);
        }

        public static string ScratchFile(string name)
        {
            string folder = Path.Combine(Path.GetTempPath(), "chefcomm-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, name);
        }

        /// <summary>
        /// Saves the menu to a new file and gives the file's path. An earlier menu is saved first
        /// through the same interface, as a caller saving twice does.
        /// </summary>
        public static string Export(OvenRevision revision, MenuMemento menu, bool ovenConnect, MenuMemento earlier = null)
        {
            string file = ScratchFile("menu.bin");
            OpenSaveFileTransfer save = (OpenSaveFileTransfer)OvenDataTransferMethod.getInstance(OvenDataTransferMethod.Method.OpenSave);
            save.FileSpecification = new FileInfo(file);
            OvenDataInterface saved = OvenDataInterfaceFactory.getOvenDataInterface(revision, save, ovenConnect);
            if (earlier != null)
                saved.Export(earlier);
            saved.Export(menu);
            return file;
        }

        /// <summary>
        /// Checks that saving menu after earlier writes just what saving menu alone writes.
        /// </summary>
        public static void AssertSavedAfter(OvenRevision revision, MenuMemento earlier, MenuMemento menu)
        {
            Assert.Equal(File.ReadAllBytes(Export(revision, menu, false)), File.ReadAllBytes(Export(revision, menu, false, earlier)));
        }

        /// <summary>
        /// Opens the file twice through one interface, as a caller reopening it does, and gives
        /// the second reading.
        /// </summary>
        public static MenuMemento Import(OvenRevision revision, string file)
        {
            OpenSaveFileTransfer open = (OpenSaveFileTransfer)OvenDataTransferMethod.getInstance(OvenDataTransferMethod.Method.OpenSave);
            open.FileSpecification = new FileInfo(file);
            OvenDataInterface opened = OvenDataInterfaceFactory.getOvenDataInterface(revision, open, false);
            opened.Import();
            return opened.Import();
        }

        public static MenuMemento RoundTrip(OvenRevision revision, MenuMemento menu)
        {
            return Import(revision, Export(revision, menu, false));
        }

        public static TemperatureTableEntry Cook(OvenRevision revision, int fahrenheit)
        {
            return revision.NearestCookTemperatureEntry(Temperature.InFahrenheit(fahrenheit));
        }

        public static TemperatureTableEntry IR(OvenRevision revision, int fahrenheit)
        {
            return revision.NearestIRCookTemperatureEntry(Temperature.InFahrenheit(fahrenheit));
        }

        /// <summary>
        /// Adds an item whose display names are the given rows.
        /// </summary>
        public static ItemMemento Item(ItemMemento parent, params string[] rows)
        {
            ItemMemento item = parent.NewItem();
            item.DisplayNames.AddRange(rows);
            return item;
        }

        public static ItemMemento Item(MenuMemento menu, params string[] rows)
        {
            ItemMemento item = menu.NewItem();
            item.DisplayNames.AddRange(rows);
            return item;
        }

        /// <summary>
        /// Adds an event; modes are pairs of cook mode type and power.
        /// </summary>
        public static EventMemento Event(RecipeMemento recipe, int percentTime, params object[] modes)
        {
            EventMemento evt = recipe.NewEvent();
            evt.PercentTime = percentTime;
            for (int i = 0; i < modes.Length; i += 2)
            {
                CookModeMemento cookMode = evt.NewCookMode();
                cookMode.Type = (string)modes[i];
                cookMode.PercentPower = (int)modes[i + 1];
            }
            return evt;
        }

        /// <summary>
        /// The power of one cook mode of an event, or -1 when the event has no such mode.
        /// </summary>
        public static int Power(EventMemento evt, string type)
        {
            foreach (CookModeMemento cookMode in evt.CookModes)
                if (cookMode.Type == type)
                    return cookMode.PercentPower;
            return -1;
        }
    }
}
