/*
 * Reads a cookbook XML document into objects. The generic CookbookParser loads the whole document,
 * lets a subclass build the cookbook from the root, then builds one recipe for each Recipe element
 * and one event for each Event under that recipe's Detail child, passing each the parent object it
 * built just before. CookbookParserFull fills Cookbook, RecipePair and RecipeEvent from the names
 * CookbookWriter writes, so the two must stay matched, and it decodes the optional base64 image
 * into a bitmap through CookbookParserUtils.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace ChefCommPlus.BusinessObjects
{
    /// <summary>
    /// Walks a cookbook XML file; a subclass builds the cookbook, recipe and event objects.
    /// </summary>
    public abstract class CookbookParser<TCookbook, TRecipe, TEvent>
    {
        private TCookbook _cookbook;

        public TCookbook Cookbook
        {
            get { return _cookbook; }
        }

        public void Parse(Stream stream)
        {
            XElement root = XDocument.Load(stream).Root;
            // Cookbook is set before any recipe is read, so a Parse that throws partway leaves it
            // holding the recipes read so far.
            _cookbook = ReadCookbook(root);
            foreach (XElement recipeElement in root.Elements("Recipe"))
            {
                // The recipe returned here is the parent handed to ReadEvent. The values ReadEvent
                // returns are not collected, so a subclass must attach each event to its recipe
                // itself.
                TRecipe recipe = ReadRecipe(_cookbook, recipeElement);
                // Every Recipe needs a Detail child; without one, Element returns null and the
                // Elements call on it throws NullReferenceException.
                foreach (XElement eventElement in recipeElement.Element("Detail").Elements("Event"))
                    ReadEvent(recipe, eventElement);
            }
        }

        protected abstract TCookbook ReadCookbook(XElement cookbookElement);

        protected abstract TRecipe ReadRecipe(TCookbook cookbook, XElement recipeElement);

        protected abstract TEvent ReadEvent(TRecipe recipe, XElement eventElement);
    }

    /// <summary>
    /// Reads every field CookbookWriter writes, the picture included.
    /// </summary>
    public class CookbookParserFull : CookbookParser<Cookbook, RecipePair, RecipeEvent>
    {
        /// <summary>
        /// The provider is handed to each Cookbook this parser builds; it is not read from the
        /// file.
        /// </summary>
        private CookbookProvider _provider;

        public CookbookParserFull(CookbookProvider provider)
        {
            _provider = provider;
        }

        protected override Cookbook ReadCookbook(XElement cookbookElement)
        {
            // A missing Version gives null through the string cast, but a missing ReleaseDate
            // makes the DateTime cast throw. ReleaseDate is read in the XML date form that
            // XAttribute writes for a DateTime.
            return new Cookbook(_provider, (string)cookbookElement.Attribute("Version"), (DateTime)cookbookElement.Attribute("ReleaseDate"));
        }

        protected override RecipePair ReadRecipe(Cookbook cookbook, XElement recipeElement)
        {
            RecipeHeader header = cookbook.NewRecipe();
            header.Name = (string)recipeElement.Attribute("Name");
            // An unknown model ID leaves OvenModel null; reading then fails in ReadEvent, but only
            // when one of this recipe's events holds a CookMode element.
            header.OvenModel = OvenModelProvider.Instance.GetOvenModel((string)recipeElement.Attribute("OvenModel"));
            header.CourseType = (string)recipeElement.Attribute("CourseType");
            header.DishType = (string)recipeElement.Attribute("DishType");
            foreach (XElement keyword in recipeElement.Elements("Keyword"))
                header.AddKeyword(new Keyword(keyword.Value));

            XElement detailElement = recipeElement.Element("Detail");
            RecipeDetail detail = header.InitializeDetail();
            // The TimeSpan cast reads the XML duration form that XAttribute writes, for example
            // "PT1M30S" for 90 seconds; a missing attribute throws.
            detail.CookTime = (TimeSpan)detailElement.Attribute("CookTime");
            // Both temperatures are whole Fahrenheit degrees, the unit CookbookWriter writes; a
            // missing attribute makes the int cast throw.
            detail.CookTemperature = Measures.Temperature.InFahrenheit((int)detailElement.Attribute("CookTemperature"));
            detail.IRCookTemperature = Measures.Temperature.InFahrenheit((int)detailElement.Attribute("IRCookTemperature"));
            detail.Description = (string)detailElement.Attribute("Description");
            detail.Vessel = (string)detailElement.Attribute("Vessel");
            detail.RecipeFoodSource = (string)detailElement.Attribute("RecipeFoodSource");
            detail.FoodManufacturer = (string)detailElement.Attribute("FoodManufacturer");
            detail.FoodProductCode = (string)detailElement.Attribute("FoodProductCode");
            detail.Weight = (string)detailElement.Attribute("Weight");
            detail.Quantity = (string)detailElement.Attribute("Quantity");
            detail.StartingState = (string)detailElement.Attribute("StartingState");
            detail.RecipePrep = (string)detailElement.Attribute("RecipePrep");
            detail.RecipeProcess = (string)detailElement.Attribute("RecipeProcess");
            detail.Comments = (string)detailElement.Attribute("Comments");
            // The bool cast accepts "true", "false", "1" and "0", and throws when the attribute is
            // missing.
            detail.OscRackOn = (bool)detailElement.Attribute("OscRackOn");
            detail.OscRackSelectionOn = (bool)detailElement.Attribute("OscRackSelectionOn");
            // Image is an optional child element; when it is absent both Base64Image and Picture
            // stay null.
            detail.Base64Image = (string)detailElement.Element("Image");
            if (detail.Base64Image != null)
                detail.Picture = CookbookParserUtils.LoadBase64Image(detail.Base64Image);
            // NewRecipe appended the pair that holds this header, so the last pair in the list is
            // the one just filled.
            return cookbook.Recipes[cookbook.Recipes.Count - 1];
        }

        protected override RecipeEvent ReadEvent(RecipePair recipe, XElement eventElement)
        {
            RecipeEvent recipeEvent = recipe.Detail.NewRecipeEvent();
            recipeEvent.PercentTime = (int)eventElement.Attribute("PercentTime");
            foreach (XElement cookMode in eventElement.Elements("CookMode"))
            {
                OvenCookMode ovenCookMode = recipe.Header.OvenModel.LookupOvenCookMode((string)cookMode.Attribute("ID"));
                // A repeated cook mode ID reuses the same setting through GetRecipeCookMode, so
                // the last PercentPower read for that ID wins.
                recipeEvent.GetRecipeCookMode(ovenCookMode).PercentPower = (int)cookMode.Attribute("PercentPower");
            }
            return recipeEvent;
        }
    }

    public class CookbookParserUtils
    {
        /// <summary>
        /// Decodes a base64 image; throws when the bytes are no image.
        /// </summary>
        public static SkiaSharp.SKBitmap LoadBase64Image(string base64Image)
        {
            // SKBitmap.Decode(byte[]) throws ArgumentNullException on data it has no codec for, so
            // the codec is made first: it is null when the bytes are no image.
            using (SkiaSharp.SKData data = SkiaSharp.SKData.CreateCopy(Convert.FromBase64String(base64Image)))
            using (SkiaSharp.SKCodec codec = SkiaSharp.SKCodec.Create(data))
            {
                // picture stays null when there is no codec; that case and a null from Decode both
                // end in the exception below.
                SkiaSharp.SKBitmap picture = codec == null ? null : SkiaSharp.SKBitmap.Decode(codec);
                if (picture == null)
                    throw new Exception("The data is not an image that can be read.");
                return picture;
            }
        }
    }
}
