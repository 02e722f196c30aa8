/*
 * Writes a Cookbook as an XML file under the names CookbookParserFull reads: a Cookbook root
 * holding version, release date and source type; one Recipe per pair in list order with its
 * Keyword children; and one Detail holding the recipe's attributes, its Event elements with their
 * CookMode children and an optional Image. Values go through XAttribute's typed conversions, so
 * the DateTime, TimeSpan and bool values come out in the XML forms the parser's casts expect. The
 * whole document is built in memory and saved in one step at the end, so nothing is written if
 * building it throws.
 */
using System.Xml.Linq;

namespace ChefCommPlus.BusinessObjects
{
    /// <summary>
    /// Writes a cookbook as XML: a Recipe element per recipe, its Detail with the events and the
    /// image as base64. CookbookParserFull reads it back.
    /// </summary>
    public class CookbookWriter
    {
        public static void WriteCookbook(Cookbook cookbook, string path)
        {
            // Source is written but CookbookParserFull never reads it; when a file is read back,
            // the provider passed to the parser's constructor takes its place.
            XElement root = new XElement("Cookbook",
                new XAttribute("Version", cookbook.Version),
                new XAttribute("ReleaseDate", cookbook.ReleaseDate),
                new XAttribute("Source", cookbook.Provider.SourceType));

            foreach (RecipePair recipe in cookbook.Recipes)
            {
                RecipeHeader header = recipe.Header;
                RecipeDetail detail = recipe.Detail;
                // XAttribute throws on a null value, so every header needs Name, CourseType and
                // DishType set; a header with no OvenModel throws when its ID is read.
                XElement recipeElement = new XElement("Recipe",
                    new XAttribute("Name", header.Name),
                    new XAttribute("OvenModel", header.OvenModel.OvenModelID),
                    new XAttribute("CourseType", header.CourseType),
                    new XAttribute("DishType", header.DishType));
                foreach (Keyword keyword in header.Keywords)
                    recipeElement.Add(new XElement("Keyword", keyword.Text));

                // The same holds for each string field of the detail, so an empty field must be ""
                // rather than null.
                XElement detailElement = new XElement("Detail",
                    new XAttribute("CookTime", detail.CookTime),
                    new XAttribute("CookTemperature", detail.CookTemperature.Fahrenheit),
                    new XAttribute("IRCookTemperature", detail.IRCookTemperature.Fahrenheit),
                    new XAttribute("Description", detail.Description),
                    new XAttribute("Vessel", detail.Vessel),
                    new XAttribute("RecipeFoodSource", detail.RecipeFoodSource),
                    new XAttribute("FoodManufacturer", detail.FoodManufacturer),
                    new XAttribute("FoodProductCode", detail.FoodProductCode),
                    new XAttribute("Weight", detail.Weight),
                    new XAttribute("Quantity", detail.Quantity),
                    new XAttribute("StartingState", detail.StartingState),
                    new XAttribute("RecipePrep", detail.RecipePrep),
                    new XAttribute("RecipeProcess", detail.RecipeProcess),
                    new XAttribute("Comments", detail.Comments),
                    new XAttribute("OscRackOn", detail.OscRackOn),
                    new XAttribute("OscRackSelectionOn", detail.OscRackSelectionOn));
                foreach (RecipeEvent recipeEvent in detail.Events)
                {
                    XElement eventElement = new XElement("Event", new XAttribute("PercentTime", recipeEvent.PercentTime));
                    foreach (RecipeCookMode cookMode in recipeEvent.CookModes)
                        eventElement.Add(new XElement("CookMode", new XAttribute("ID", cookMode.CookMode.ID), new XAttribute("PercentPower", cookMode.PercentPower)));
                    detailElement.Add(eventElement);
                }
                // Only Base64Image is written, so a recipe that has a Picture but no Base64Image
                // loses its image in the file.
                if (detail.Base64Image != null)
                    detailElement.Add(new XElement("Image", detail.Base64Image));

                recipeElement.Add(detailElement);
                root.Add(recipeElement);
            }
            // Save creates the file or overwrites an existing one at the path.
            new XDocument(root).Save(path);
        }
    }
}
