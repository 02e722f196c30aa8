/*
 * Holds a cookbook in memory as a tree: a Cookbook owns an ordered list of RecipePair, each pair
 * wraps a RecipeHeader, the header owns one RecipeDetail made by InitializeDetail, the detail owns
 * its events, and each event owns one power setting per cook mode. Children are made through the
 * New... and Initialize methods, which create the child, append it to its parent and return it for
 * the caller to fill in. CookbookWriter turns this tree into XML and CookbookParserFull rebuilds
 * it from the same file.
 */
using System;
using System.Collections.Generic;

namespace ChefCommPlus.BusinessObjects
{
    /// <summary>
    /// A versioned set of recipes, each a header with its detail.
    /// </summary>
    public class Cookbook
    {
        private CookbookProvider _provider;
        private string _version;
        private DateTime _releaseDate;
        private List<RecipePair> _recipes = new List<RecipePair>();

        public Cookbook(CookbookProvider provider, string version, DateTime releaseDate)
        {
            _provider = provider;
            _version = version;
            _releaseDate = releaseDate;
        }

        public CookbookProvider Provider
        {
            get { return _provider; }
        }

        public string Version
        {
            get { return _version; }
        }

        public DateTime ReleaseDate
        {
            get { return _releaseDate; }
        }

        public List<RecipePair> Recipes
        {
            get { return _recipes; }
        }

        public RecipeHeader NewRecipe()
        {
            RecipeHeader header = new RecipeHeader();
            // The pair is appended before the header is returned, so while a caller fills in the
            // header its pair is the last entry of Recipes; CookbookParserFull relies on this to
            // return the pair it has just filled.
            _recipes.Add(new RecipePair(header));
            return header;
        }
    }

    public enum RecipeSourceType { MasterRecipe }

    /// <summary>
    /// The file a cookbook is kept in. It writes nothing itself: CookbookWriter writes the file.
    /// </summary>
    public class CookbookProvider
    {
        private RecipeSourceType _sourceType;

        /// <summary>
        /// Only the source type is stored; path and create are accepted but not kept.
        /// CookbookWriter writes the source type as the Source attribute.
        /// </summary>
        public CookbookProvider(string path, RecipeSourceType sourceType, bool create)
        {
            _sourceType = sourceType;
        }

        public RecipeSourceType SourceType
        {
            get { return _sourceType; }
        }
    }

    /// <summary>
    /// A recipe as a cookbook lists it: the header names and classifies it, the detail holds how
    /// it cooks.
    /// </summary>
    public class RecipePair
    {
        private RecipeHeader _header;

        public RecipePair(RecipeHeader header)
        {
            _header = header;
        }

        public RecipeHeader Header
        {
            get { return _header; }
        }

        public RecipeDetail Detail
        {
            // Detail is read through the header on every call, so it is null until the header's
            // InitializeDetail has run and always follows the detail that call made most recently.
            get { return _header.Detail; }
        }
    }

    public class RecipeHeader
    {
        private List<Keyword> _keywords = new List<Keyword>();

        public string Name { get; set; }
        public OvenModel OvenModel { get; set; }
        public string CourseType { get; set; }
        public string DishType { get; set; }
        /// <summary>
        /// The setter is private, so the only way to give a header a detail is InitializeDetail.
        /// </summary>
        public RecipeDetail Detail { get; private set; }

        public List<Keyword> Keywords
        {
            get { return _keywords; }
        }

        public void AddKeyword(Keyword keyword)
        {
            _keywords.Add(keyword);
        }

        public RecipeDetail InitializeDetail()
        {
            // Each call replaces the detail with a new, empty one, so events already added to the
            // earlier detail are no longer reachable from the header or its pair.
            Detail = new RecipeDetail();
            return Detail;
        }
    }

    public class RecipeDetail
    {
        private List<RecipeEvent> _events = new List<RecipeEvent>();

        public TimeSpan CookTime { get; set; }
        public Measures.Temperature CookTemperature { get; set; }
        public Measures.Temperature IRCookTemperature { get; set; }
        public string Description { get; set; }
        public string Vessel { get; set; }
        public string RecipeFoodSource { get; set; }
        public string FoodManufacturer { get; set; }
        public string FoodProductCode { get; set; }
        public string Weight { get; set; }
        public string Quantity { get; set; }
        public string StartingState { get; set; }
        public string RecipePrep { get; set; }
        public string RecipeProcess { get; set; }
        public string Comments { get; set; }
        public string Base64Image { get; set; }
        /// <summary>
        /// CookbookWriter writes only Base64Image and never Picture; CookbookParserFull decodes
        /// Picture from Base64Image when it reads a file.
        /// </summary>
        public SkiaSharp.SKBitmap Picture { get; set; }
        public bool OscRackOn { get; set; }
        public bool OscRackSelectionOn { get; set; }

        public List<RecipeEvent> Events
        {
            get { return _events; }
        }

        public RecipeEvent NewRecipeEvent()
        {
            RecipeEvent recipeEvent = new RecipeEvent();
            _events.Add(recipeEvent);
            return recipeEvent;
        }
    }

    public class RecipeEvent
    {
        private List<RecipeCookMode> _cookModes = new List<RecipeCookMode>();

        public int PercentTime { get; set; }

        public List<RecipeCookMode> CookModes
        {
            get { return _cookModes; }
        }

        /// <summary>
        /// The event's power setting for this cook mode, added at 0 power the first time it is
        /// asked for.
        /// </summary>
        public RecipeCookMode GetRecipeCookMode(OvenCookMode cookMode)
        {
            // Cook modes are matched by reference, not by ID, so two OvenCookMode objects with the
            // same ID count as different modes; matching works because callers pass the objects
            // held in an OvenModel's list, which LookupOvenCookMode returns.
            RecipeCookMode recipeCookMode = _cookModes.Find(delegate(RecipeCookMode mode) { return mode.CookMode == cookMode; });
            if (recipeCookMode == null)
            {
                // A new setting starts at PercentPower 0, the int default. It stays in first-asked
                // order, which is the order CookbookWriter writes the CookMode elements in.
                recipeCookMode = new RecipeCookMode(cookMode);
                _cookModes.Add(recipeCookMode);
            }
            return recipeCookMode;
        }
    }

    public class RecipeCookMode
    {
        private OvenCookMode _cookMode;

        public RecipeCookMode(OvenCookMode cookMode)
        {
            _cookMode = cookMode;
        }

        public OvenCookMode CookMode
        {
            get { return _cookMode; }
        }

        public int PercentPower { get; set; }
    }

    public class Keyword
    {
        private string _text;

        public Keyword(string text)
        {
            _text = text;
        }

        public string Text
        {
            get { return _text; }
        }
    }
}
