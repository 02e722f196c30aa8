/*
 * Turns a raw card image into a MenuMemento and rejects images that do not fit the selected oven.
 * Decode stores the bytes in _smartCardArray, runs verifyData, has the subclass build the menu in
 * WriteMenuMemento, then checks the result with verifyMenu; subclasses read the stored array and
 * their offset fields during those calls. Any exception from WriteMenuMemento is replaced by one
 * general message, while failures from verifyData and verifyMenu reach the caller as they were
 * thrown.
 */
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Memento;
using System;

namespace ChefCommPlus.Device
{
    public abstract class BaseOvenDecoder : OvenMenuDecoder
    {
        #region Protected Variables

        protected byte[] _smartCardArray;

        protected OvenRevision _revision;
        protected OvenType _ovenType;

        /// <summary>
        /// Zero means the card has no feature byte: menuFeature then returns Legacy instead of
        /// reading the card.
        /// </summary>
        protected int _ovenFeatureOffset = 0;
        protected int _ovenTempIndexOffset;
        protected int _recipesOffset;
        protected int _groupNamesOffset;
        protected int _recipeNamesOffset;
        protected int _qtyNamesOffset;

        #endregion

        #region Public Properties

        protected long _fileSize = 0;
        /// <summary>
        /// Set by BlockOvenDataInterface.Import before Decode when reading through a file driver.
        /// </summary>
        public long FileSize
        {
            get { return _fileSize; }
            set { _fileSize = value; }
        }

        #endregion

        #region General Decoder Functions

        //Decodes a byte array built form the smart card into a menu for the Api User
        public MenuMemento Decode(byte[] ovenData)
        {
            _smartCardArray = ovenData;

            // Called before the try block, so its own message reaches the caller unchanged.
            verifyData();

            MenuMemento menu = null;
            try
            {
                menu = WriteMenuMemento();
            }
            catch (Exception)
            {
                throw new Exception("Unexpected data on card.  Please verify that the card matches the currently selected oven.");
            }

            verifyMenu(menu);

            return menu;
        }

        //Verify that the smart card is the right one for the selected oven
        protected virtual void verifyData()
        {
            // Verify cook temp
            try
            {
                // The card byte indexes the revision's temperature table; an index past its end
                // throws and becomes the general message, e.g. a byte of 4 with a four-entry
                // table.
                int tempIndex = ByteUtils.getIntFromByte(_smartCardArray[_ovenTempIndexOffset]);
                TemperatureTableEntry ite = _revision.OvenSet_TemperatureRange[tempIndex];
            }
            catch (Exception)
            {
                throw new Exception("Unexpected data on card.  Please verify that the card matches the currently selected oven.");
            }
        }
        //Verify that the created menu is correct
        protected virtual void verifyMenu(MenuMemento menu)
        {
            // Assumes the menu has at least one item holding at least one child item.
            RecipeMemento recipe = menu.Items[0].Items[0].Recipe;
            verifyRecipe(recipe);
        }

        protected int menuFeature()
        {
            if (_ovenFeatureOffset == 0)
            {
                return Legacy;
            }
            else
            {
                return _smartCardArray[_ovenFeatureOffset];
            }
        }

        //Is the recipe good?
        protected virtual void verifyRecipe(RecipeMemento recipe)
        {
            bool badRecipe = false;
            EventMemento[] events = recipe.EventArray;
            foreach (var eventMem in events)
            {
                // Only 0 to 100 inclusive is accepted for percent time and power; -1 or 101
                // rejects the recipe.
                if (eventMem.PercentTime < 0 || eventMem.PercentTime > 100)
                {
                    badRecipe = true;
                    break;
                }
                CookModeMemento[] cookModes = eventMem.CookModesArray;
                foreach (var cookMode in cookModes)
                {
                    if (cookMode.PercentPower < 0 || cookMode.PercentPower > 100)
                    {
                        badRecipe = true;
                        break;
                    }
                }
                // The inner break leaves only the cook-mode loop, so this check is needed to stop
                // the event loop too.
                if (badRecipe) break;
            }
            if (badRecipe) throw new Exception("Unexpected data on card.  Please verify that the card matches the currently selected oven.");
        }

        // oven_feature must depends on these variables
        protected static int Legacy = 0;
        protected static int EventMsgs = 1;
        protected static int Icons = 2;
        protected static int EventMsgsIcons = 3;

        #endregion

        #region Abstract Methods

        //Covert the byte array into a menu memento abstract
        protected abstract MenuMemento WriteMenuMemento();

        #endregion
    }
}
