/*
 * Decodes an HHD or HHD-Pan card image into eight menus of ten groups of ten recipes each. The
 * constructor picks the oven type and the name offsets from the revision ID. verifyData checks the
 * first set point against the revision's range before the menu is built. WriteMenuMemento then
 * checks the header, reads eight set points and three name tables, and builds each group through
 * processRecipes, which finds each recipe's events and times by its flat index. verifyMenu checks
 * only the very first recipe.
 */
using System;
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Memento;
using ChefCommPlus.Measures;

namespace ChefCommPlus.Device
{
    public class HHDOvenDecoder : BaseOvenDecoder
    {
        /// <summary>
        /// These counts must agree: 800 recipes = 8 menus x 10 groups x 10 recipes, and 80 groups =
        /// 8 x 10.
        /// </summary>
        private static int NUM_RECIPES_PER_FILE = 800;
        private static int NUM_GROUPS_PER_FILE = 80;
        private static int NUM_MENUS_PER_FILE = 8;
        private static int NUM_GROUPS_PER_MENU = 10;
        private static int NUM_RECIPES_PER_GROUP = 10;

        OvenRevision.RevisionType _revisionType;

        private int OVEN_SET_POINT_OFFSET = 0x10;
        private int CHECKSUM_OFFSET = 0x7ffe;

        // Variable offsets
        private int _menuNamesOffset = 0x5660;
        /// <summary>
        /// Each recipe record holds four two-byte events and a two-byte cook time; HHD-Pan records
        /// add two bytes for the check food time.
        /// </summary>
        private int _recipeLength = 10;
        private int NUM_EVENTS = 4;
        private int NUM_COOK_MODES = 2;

        public HHDOvenDecoder(OvenRevision revision)
        {
            _revision = revision;
            _revisionType = OvenRevision.GetRevisionType(_revision.RevisionID);
            _recipesOffset = 0x20;
            // Only the IDs "HHD" and "HHD_PAN" set the oven type and name offsets; any other ID
            // leaves them at their defaults.
            if (_revision.RevisionID == "HHD")
            {
                _ovenType = OvenType.HHDStandard;
                _recipeNamesOffset = 0x1f60;
                _groupNamesOffset = 0x5160;
            }
            else if (_revision.RevisionID == "HHD_PAN")
            {
                _ovenType = OvenType.HHDPan;
                _recipeNamesOffset = 0x25a0;
                _groupNamesOffset = 0x57a0;
                _menuNamesOffset = 0x5ca0;
                _recipeLength = 12;
            }
        }

        //Verify that the smart card is the right one for the selected oven
        protected override void verifyData()
        {
            //Verify cook temp
            try
            {
                int lowestOvenSetting = _revision.LowestCookTemperatureEntry().Fahrenheit;
                int highestOvenSetting = _revision.HighestCookTemperatureEntry().Fahrenheit;
                int setTemp = DecoderUtils.getInverseTemperatureValue(OVEN_SET_POINT_OFFSET, _smartCardArray);
                // The set point must lie within the revision's lowest and highest cook
                // temperatures, inclusive; this throw and any read failure are both turned into
                // the same message by the catch.
                if (setTemp < lowestOvenSetting || setTemp > highestOvenSetting) throw new Exception("Unexpected data on card.  Please verify that the card matches the currently selected oven.");
            }
            catch (Exception)
            {
                throw new Exception("Unexpected data on card.  Please verify that the card matches the currently selected oven.");
            }
        }
        /// <summary>
        /// The actual decoder called to produce a string vector reflecting the values on the smart card
        /// Set points are in Staggered binary 
        /// </summary>
        protected override MenuMemento WriteMenuMemento()
        {
            MenuMemento menu = new MenuMemento();

            string[] menuNames, groupNames, recipeNames;
            // Get the oven model from the menu header
            string ovenType = DecoderUtils.getOvenModel(4, _smartCardArray);
            // Get the HHD menu feature bit
            int hhdMenuFeature = _smartCardArray[6];
            // Verify the oven-type to menu-feature-bit are valid
            if (ovenType != "Hd")
            {
                throw new Exception("Menu header does not match that for HHD or HHD-Pan oven. Please verify that the card matches the currently selected oven.");
            }

            // A feature byte of 3 requires the standard HHD type and 4 requires HHD-Pan; any other
            // value passes for either type. When this runs through Decode, Decode's catch replaces
            // these header messages with its general card message.
            if (ovenType == "Hd" && hhdMenuFeature == 3 && (_ovenType != OvenType.HHDStandard))
            {
                throw new Exception("Menu header does not match that for HHD oven. Please verify that the card matches the currently selected oven.");
            }

            if (ovenType == "Hd" && hhdMenuFeature == 4 && (_ovenType != OvenType.HHDPan))
            {
                throw new Exception("Menu header does not match that for HHD-Pan oven. Please verify that the card matches the currently selected oven.");
            }

            for (int i = 0; i < NUM_MENUS_PER_FILE; i++)
            {

                // There are eight set points, one per menu, in two-byte steps from 0x10. The field
                // stays put, so a second decode on the same instance starts at 0x10 again.
                // Set point is two bytes in binary staggered format
                int inverse_temp = DecoderUtils.getInverseTemperatureValue(OVEN_SET_POINT_OFFSET + 2 * i, _smartCardArray);
                // Each stored set point is snapped to the revision's nearest supported cook
                // temperature entry.
                menu.CookTemps.Add(_revision.NearestCookTemperatureEntry(Temperature.InFahrenheit(inverse_temp)));
            }

            // Do base offset calcs here...reduce code
            menuNames = DecoderUtils.getNamesArray(NUM_MENUS_PER_FILE, _ovenType, _menuNamesOffset, _smartCardArray);
            groupNames = DecoderUtils.getNamesArray(NUM_GROUPS_PER_FILE, _ovenType, _groupNamesOffset, _smartCardArray);
            recipeNames = DecoderUtils.getNamesArray(NUM_RECIPES_PER_FILE, _ovenType, _recipeNamesOffset, _smartCardArray);

            int menuCnt = 0;
            foreach (string menuName in menuNames)
            {
                ItemMemento itemMemento = new ItemMemento();
                itemMemento.Name = menuName;
                itemMemento.DisplayNames = DecoderUtils.BuildDisplayNameList(menuName, _revision);

                int grpCnt = 0;
                for (int k = 0; k < NUM_GROUPS_PER_MENU; k++)
                {
                    // Group names form one flat table: group k of menu m is entry m*10+k, so group
                    // 3 of menu 2 is entry 23.
                    int tempCnt = (menuCnt * NUM_GROUPS_PER_MENU) + k;

                    ItemMemento grpItemMemento = new ItemMemento();
                    string grpName = groupNames[tempCnt];
                    grpItemMemento.Name = grpName;
                    grpItemMemento.DisplayNames = DecoderUtils.BuildDisplayNameList(grpName, _revision);
                    // grpCnt always equals k here, so processRecipes gets the group's position
                    // within its menu.
                    processRecipes(grpItemMemento, menuCnt, grpCnt, recipeNames);

                    itemMemento.Items.Add(grpItemMemento);

                    grpCnt++;
                }

                menu.Items.Add(itemMemento);
                menuCnt++;
            }
            return menu;
        }

        //Get the recipe events
        private EventMemento[] getRecipeEvents(int recipeCnt)
        {
            // Events are read as byte pairs from the record start: percent time, then TOPAIR
            // power, each 0 to 255 as stored. Example: recipe 15 on a standard card starts at 0x20
            // + 15*10 = 0xB6.
            EventMemento[] retEvents = new EventMemento[NUM_EVENTS];
            int byteOffset = _recipesOffset + (recipeCnt * _recipeLength);
            for (int i = 0; i < NUM_EVENTS; i++)
            {
                int[] timeAndPower = new int[NUM_COOK_MODES];

                for (int k = 0; k < NUM_COOK_MODES; k++)
                    timeAndPower[k] = _smartCardArray[byteOffset++];

                EventMemento eventMemento = new EventMemento();
                eventMemento.PercentTime = timeAndPower[0];
                CookModeMemento cook = new CookModeMemento();
                cook.Type = "TOPAIR";
                cook.PercentPower = timeAndPower[1];
                eventMemento.CookModes.Add(cook);
                retEvents[i] = eventMemento;
            }

            return retEvents;
        }

        //Get the recipe cook time
        private int getCookTime(int recipeCnt)
        {
            byte[] cookTime = new byte[2];
            // Cook time follows the eight event bytes and is stored low byte first as minutes*100
            // + seconds. Example: bytes 0x2E 0x01 give 302, read as 3 min 2 s, so 182 seconds are
            // returned.
            int byteOffset = _recipesOffset + (recipeCnt * _recipeLength) + 8;
            cookTime[1] = _smartCardArray[byteOffset++];
            cookTime[0] = _smartCardArray[byteOffset];

            int ct = ByteUtils.getIntFromBytes(cookTime);
            int min = ct / 100;
            int sec = ct % 100;
            int cookTimeInSec = ((min * 60) + sec);
            return cookTimeInSec;
        }

        //Get the recipe check food time
        private TimeSpan getCheckFoodTime(int recipeCnt)
        {
            byte[] checkFoodTime = new byte[2];
            // Read at +10, past the cook time, which only the 12-byte HHD-Pan record has room for;
            // processRecipes calls this only for HHD-Pan. It uses the same minutes*100 + seconds
            // encoding as the cook time.
            int byteOffset = _recipesOffset + (recipeCnt * _recipeLength) + 10;
            checkFoodTime[1] = _smartCardArray[byteOffset++];
            checkFoodTime[0] = _smartCardArray[byteOffset];

            int ft = ByteUtils.getIntFromBytes(checkFoodTime);
            int min = ft / 100;
            int sec = ft % 100;
            TimeSpan checkFoodTimeInSec = new TimeSpan(0, 0, ((min * 60) + sec));
            return checkFoodTimeInSec;
        }

        //Get the file checksum
        private int getCRC16CheckSum()
        {
            // Reads the two bytes at 0x7FFE, the first as the high byte.
            byte[] checkSum = new byte[2];
            int byteOffset = CHECKSUM_OFFSET;
            checkSum[0] = _smartCardArray[byteOffset++];
            checkSum[1] = _smartCardArray[byteOffset];

            int ct = ByteUtils.getIntFromBytes(checkSum);
            return ct;
        }

        //Process the recipe mementos for the card
        private void processRecipes(ItemMemento grpMemento, int menuCnt, int grpCnt, string[] recipeNames)
        {
            // each grp has 10 recipes
            for (int i = 0; i < NUM_RECIPES_PER_GROUP; i++)
            {
                // Flat recipe index: recipe 4 of group 3 of menu 2 is ((2*10)+3)*10+4 = 234, which
                // picks both its name and its record.
                int tempCnt = ((((menuCnt * NUM_GROUPS_PER_MENU) + grpCnt) * NUM_RECIPES_PER_GROUP) + i);

                RecipeMemento recipeMemento = new RecipeMemento();

                recipeMemento.Name = recipeNames[tempCnt];

                recipeMemento.CookTime = getCookTime(tempCnt);

                if (_ovenType == OvenType.HHDPan)
                {
                    recipeMemento.CheckFoodTime = getCheckFoodTime(tempCnt);
                }

                recipeMemento.EventArray = getRecipeEvents(tempCnt);

                ItemMemento itemMemento = new ItemMemento();
                itemMemento.Name = recipeNames[tempCnt];
                itemMemento.DisplayNames = DecoderUtils.BuildDisplayNameList(itemMemento.Name, _revision);
                itemMemento.Recipe = recipeMemento;

                // Text fields the card does not carry are set to empty strings and the rack flags
                // to false.
                recipeMemento.CourseType = "";
                recipeMemento.DishType = "";
                recipeMemento.Description = "";
                recipeMemento.Comments = "";
                recipeMemento.FoodManufacturer = "";
                recipeMemento.FoodProductCode = "";
                recipeMemento.OscRackOn = false;
                recipeMemento.OscRackSelectionOn = false;
                recipeMemento.RecipeFoodSource = "";
                recipeMemento.RecipePrep = "";
                recipeMemento.RecipeProcess = "";
                recipeMemento.Source = "";
                recipeMemento.StartingState = "";
                recipeMemento.VesselID = "";
                recipeMemento.Weight = "";

                grpMemento.Items.Add(itemMemento);
            }
        }

        //Verify the HHD menu is valid
        protected override void verifyMenu(MenuMemento menu)
        {
            // HHD menus nest one level deeper than the base layout, menu to group to recipe, so
            // the first recipe is found three levels down; only that recipe is range-checked.
            RecipeMemento recipe = menu.Items[0].Items[0].Items[0].Recipe;
            verifyRecipe(recipe);
        }
    }
}
