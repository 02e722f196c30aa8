using System.Collections.Generic;

namespace ChefCommPlus.Memento
{
    /// <summary>
    /// One node of a menu: a menu, group or quantity level holds Items; a recipe slot holds a
    /// Recipe.
    /// </summary>
    public class ItemMemento
    {
        private List<string> _displayNames = new List<string>();
        private List<ItemMemento> _items = new List<ItemMemento>();
        private string _icon;

        public string Name { get; set; }

        /// <summary>
        /// The rows of the name as the oven shows them.
        /// </summary>
        public List<string> DisplayNames
        {
            get { return _displayNames; }
            set { _displayNames = value; }
        }

        public List<ItemMemento> Items
        {
            get { return _items; }
        }

        public ItemMemento NewItem()
        {
            ItemMemento item = new ItemMemento();
            _items.Add(item);
            return item;
        }

        public RecipeMemento Recipe { get; set; }

        public RecipeMemento NewRecipe()
        {
            Recipe = new RecipeMemento();
            return Recipe;
        }

        /// <summary>
        /// The item's icon path. A recipe item without one of its own has its recipe's, which is
        /// where the decoders put it.
        /// </summary>
        public string Icon
        {
            get { return _icon ?? (Recipe != null ? Recipe.Icon : null); }
            set { _icon = value; }
        }
    }
}
