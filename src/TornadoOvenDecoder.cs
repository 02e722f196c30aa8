using System;
using ChefCommPlus.Memento;
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Measures;

namespace ChefCommPlus.Device
{
    /// <summary>
    /// Reads a Tornado card back into a menu. The layout offsets depend on the revision type.
    /// </summary>
    public class TornadoOvenDecoder : BaseOvenDecoder
    {
        private static int MAX_RECIPES = 8;
        private static int MAX_DNK_RECIPES = 16;
        private int _IRSetPointOffset;
        private int _idleIRTempOffset;

        private OvenRevision.RevisionType _revisionType;

        /// <summary>
        /// Initializes a new instance of oven revision class.
        /// Revision 5.1 smartcard is roughly wired to 
        /// ChefComm 7.1 in terms of physical map.
        /// </summary>
        /// <param name="revision">The oven revision object.</param>
        public TornadoOvenDecoder(OvenRevision revision)
        {
            _revision = revision;
            _revisionType = OvenRevision.GetRevisionType(_revision.RevisionID);
            _ovenType = OvenType.TORNADO;
            _recipesOffset = 0;
            // Group names start at 0x800 and recipe names at 0x900, or at 0x1000 and 0x1100 on the
            // double-deck layout.
            _groupNamesOffset = 2048;
            _recipeNamesOffset = 2304;
            _IRSetPointOffset = 4640;
            _idleIRTempOffset = 4896;
            _ovenTempIndexOffset = 4370;

            // DEKA_ITPS stores a temperature index where other revisions store a temperature
            // value, and its idle IR temperature follows two index bytes.
            if (_revisionType == OvenRevision.RevisionType.DEKA_ITPS)
            {
                _ovenTempIndexOffset = 4912;
                _idleIRTempOffset = 4914;
            }
            else if (_revisionType == OvenRevision.RevisionType.DEKA_ITPS_EC ||
                    _revisionType == OvenRevision.RevisionType.DQHE)
            {    
                _groupNamesOffset = 4096;
                _recipeNamesOffset = 4352;
                _ovenTempIndexOffset = 8466;
                _IRSetPointOffset = 8992;
                _idleIRTempOffset = 9504;
            }            
        }

        /// <summary>
        /// Performs validation of the data in the
        /// data structure. This allows a higher level
        /// to discard a bad smartcard. Throws an exception if
        /// invalid data is found.
        /// </summary>
        protected override void verifyData()
        {
            base.verifyData();

            // Ensure IR Temp is within range for oven
            if (_revisionType == OvenRevision.RevisionType.DEKA_ITPS)
            {
                // The card holds the idle temperature itself, two bytes, as WriteMenuMemento reads
                // it.
                int idleIRTemp = DecoderUtils.getTemperatureValue(_idleIRTempOffset, _smartCardArray);
                if ((idleIRTemp < _revision.LowestIdleIRTemperatureEntry().Fahrenheit) ||
                    (idleIRTemp > _revision.HighestIdleIRTemperatureEntry().Fahrenheit))
                {
                    throw new Exception("Unexpected data on card.  Please verify that the card matches the currently selected oven.");
                }
            }
            else
            {
                int idleIRTemp = DecoderUtils.getTemperatureValue(_idleIRTempOffset, _smartCardArray);
                if ((idleIRTemp < _revision.LowestIdleIRTemperatureEntry().Fahrenheit) ||
                    (idleIRTemp > _revision.HighestIdleIRTemperatureEntry().Fahrenheit))
                {
                    throw new Exception("Unexpected data on card.  Please verify that the card matches the currently selected oven.");
                }
            }

            // Ensure first recipe IR set point is within range for oven
            int recipeIRSetPoint = getRecipeIRSetPoint(0);
            if ((recipeIRSetPoint < _revision.LowestIdleIRTemperatureEntry().Fahrenheit) ||
                (recipeIRSetPoint > _revision.HighestIdleIRTemperatureEntry().Fahrenheit))
            {
                throw new Exception("Unexpected data on card.  Please verify that the card matches the currently selected oven.");
            }
        }


        /// <summary>
        /// Goes through the data in the data structure
        /// and creates a matching menu memento.
        /// </summary>
        /// <returns>The menu memento.</returns>
        protected override MenuMemento WriteMenuMemento()
        {
            MenuMemento memento = new MenuMemento();
            int tempIndex;

            if (_revisionType == OvenRevision.RevisionType.DEKA_ITPS)
            {
                tempIndex = ByteUtils.getIntFromByte(_smartCardArray[_ovenTempIndexOffset]);
                // Two consecutive index bytes give the two cook temperatures. An index outside the
                // range throws.
                memento.NewCookTemp(_revision.OvenSet_TemperatureRange[tempIndex]);

                tempIndex = ByteUtils.getIntFromByte(_smartCardArray[_ovenTempIndexOffset+1]);
                memento.NewCookTemp(_revision.OvenSet_TemperatureRange[tempIndex]);

                int idleIRTemp = DecoderUtils.getTemperatureValue(_idleIRTempOffset, _smartCardArray);
                memento.NewIRIdleTemp(_revision.NearestIRCookTemperatureEntry(Temperature.InFahrenheit(idleIRTemp)));

                // note that the next memory location is _idleIRTempOffset+2, not 2
                idleIRTemp = DecoderUtils.getTemperatureValue(_idleIRTempOffset+2, _smartCardArray);
                memento.NewIRIdleTemp(_revision.NearestIRCookTemperatureEntry(Temperature.InFahrenheit(idleIRTemp)));
            }
            else
            {
                int idleIRTemp = DecoderUtils.getTemperatureValue(_idleIRTempOffset, _smartCardArray);
                memento.IRIdleTemp = _revision.NearestIRCookTemperatureEntry(Temperature.InFahrenheit(idleIRTemp));

                tempIndex = ByteUtils.getIntFromByte(_smartCardArray[_ovenTempIndexOffset]);
                memento.CookTemp = _revision.OvenSet_TemperatureRange[tempIndex];
            }
         
            // Recipe/Item Names

            // Regarding GetNamesArray - in theory, the code should use the size of the name on the card.  
            // There is no swith that sets the size of memento names.  That being the case, I have hard-coded
            // names sizes depending on the old size of the control cart memento buffer to maintain backwards
            // compatibility.

            string[] groupNames = DecoderUtils.getNamesArray(16, _ovenType, _groupNamesOffset, _smartCardArray);

            string[] recipeNames;
            if ((_revisionType == OvenRevision.RevisionType.DEKA_ITPS_EC) || (_revisionType == OvenRevision.RevisionType.DQHE))
            {
                // Name count is 16 groups times the per-group recipe count: 256 for the larger
                // layout and 128 otherwise.
                recipeNames = DecoderUtils.getNamesArray(256, _ovenType, _recipeNamesOffset, _smartCardArray);
            }
            else
            {
                recipeNames = DecoderUtils.getNamesArray(128, _ovenType, _recipeNamesOffset, _smartCardArray);
            }

            int processedGroups = 0;

            foreach (string groupName in groupNames)
            {
                ItemMemento groupMemento = new ItemMemento();
                groupMemento.Name = groupName;
                groupMemento.DisplayNames = DecoderUtils.BuildDisplayNameList(groupName, _revision);

                processRecipes(groupMemento, processedGroups, recipeNames, memento);

                memento.Items.Add(groupMemento);
                processedGroups++;
            }

            return memento;
        }

        /// <summary>
        /// Returns the IR Set temp for a recipe
        /// </summary>
        /// <param name="recipeCnt">the recipe number</param>
        /// <returns>Int containing the temp in Fahrenheit</returns>
        private int getRecipeIRSetPoint(int recipeCnt)
        {
            // ChefCommPlus 7.x Revisions and 5.1 do not match due
            // to address units and card emplacement standardization

            int setPointOffset;

            if ((_revisionType == OvenRevision.RevisionType.DEKA_ITPS_EC) || (_revisionType == OvenRevision.RevisionType.DQHE))
            {    
                // Each recipe has a 2-byte set point. Both branches compute the same address.
                setPointOffset = _IRSetPointOffset + recipeCnt * 2;
            }
            else
            {
                setPointOffset = _IRSetPointOffset + recipeCnt * 2;
            }

            byte[] setPointBytes = new byte[2];
            setPointBytes[0] = _smartCardArray[setPointOffset++];
            setPointBytes[1] = _smartCardArray[setPointOffset];

            // The two bytes are passed in card order, so the first byte read is treated as the high
            // byte.
            int setPoint = ByteUtils.getIntFromBytes(setPointBytes);

            // Return the IR Set Point
            return setPoint;

        }

        /// <summary>
        /// Process each of the recipes in a group.
        /// </summary>
        /// <param name="grpMemento">The group memento the recipe belongs to.</param>
        /// <param name="grpCnt">which group are we in.</param>
        /// <param name="recipeNames">The recipe name array.</param>
        /// <param name="menu">The menu memento the group belongs to.</param> 
        private void processRecipes(ItemMemento grpMemento, int grpCnt, string[] recipeNames, MenuMemento menu)
        {
            int maxRecipes;

            if ((_revisionType == OvenRevision.RevisionType.DEKA_ITPS_EC) || (_revisionType == OvenRevision.RevisionType.DQHE))
            {
                maxRecipes = MAX_DNK_RECIPES;
            }
            else
            {
                maxRecipes = MAX_RECIPES;
            }

            for (int recipeCnt = 0; recipeCnt < maxRecipes; recipeCnt++)
            {
                // Recipes are stored flat, with each group taking maxRecipes consecutive slots.
                // Every slot is decoded, including empty ones.
                int index = grpCnt * maxRecipes + recipeCnt;
                RecipeMemento recipe = new RecipeMemento();
                //***** ITEM LEVEL DATA *****//
                recipe.Name = recipeNames[index];
                recipe.CookTime = DecoderUtils.getRecipeTime(index, _recipesOffset, _smartCardArray);

                // Get the IR Set Point
                int recipeIRSetPoint = getRecipeIRSetPoint(index);
                recipe.IRCookTemperatureEntry = _revision.NearestIRCookTemperatureEntry(Temperature.InFahrenheit(recipeIRSetPoint));

                recipe.EventArray = DecoderUtils.getRecipeEvents(index, _recipesOffset, _smartCardArray, _ovenType);

                //***** EMPTY FOR NOW *****//

                recipe.CourseType = "";
                recipe.DishType = "";
                recipe.Description = "";
                recipe.Comments = "";
                recipe.FoodManufacturer = "";
                recipe.FoodProductCode = "";
                recipe.OscRackOn = false;
                recipe.OscRackSelectionOn = false;
                recipe.RecipeFoodSource = "";
                recipe.RecipePrep = "";
                recipe.RecipeProcess = "";
                recipe.Source = "";
                recipe.StartingState = "";
                recipe.VesselID = "";
                recipe.Weight = "";

                //***** Create "Item" level structure and add in recipe *****//

                ItemMemento item = new ItemMemento();
                item.Name = recipeNames[index];
                item.DisplayNames = DecoderUtils.BuildDisplayNameList(item.Name, _revision);
                item.Recipe = recipe;

                grpMemento.Items.Add(item);
            }
        }
    }
}
