/*
 * Reads a 32768-byte HHS or HHS_PAN card image held in _smartCardArray back into a menu tree,
 * using the block offsets the HHS encoder writes. verifyData checks that the temperature at offset
 * 16 lies within the revision's range. WriteMenuMemento checks the "Hs" model code and the version
 * byte, then reads four set points and all name blocks, and builds ten groups per menu with ten
 * recipes each. Each recipe's fields come from its flat slot index, which locates both its record
 * and its name. verifyMenu checks only the first recipe it finds.
 */
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Memento;
using ChefCommPlus.Utilities;
using System;

namespace ChefCommPlus.Device
{
    public class HHSOvenDecoder:BaseOvenDecoder
    {
        /// <summary>
        /// Set points start at byte 16, two bytes each, right after the version block's first
        /// sixteen bytes.
        /// </summary>
        int OVEN_SET_POINT_OFFSET = 16;
     
        /// <summary>
        /// The last two bytes of the card, where the encoder places the CRC.
        /// </summary>
        int CHECKSUM_OFFSET = 32766;


        /// <summary>
        /// Slot counts follow the encoder's geometry: 8 menus × 10 groups = 80 groups, and × 10
        /// recipes = 800 recipes.
        /// </summary>
        static int NUM_RECIPES_PER_FILE = 800;
        static int NUM_GROUPS_PER_FILE = 80;
        static int NUM_MENUS_PER_FILE = 8;
        static int NUM_GROUPS_PER_MENU = 10;
        static int NUM_RECIPES_PER_GROUP = 10;
      
        /// <summary>
        /// HHS defaults; the HHS_PAN branch moves the menu names to 23712 and lengthens records to
        /// 12 bytes to hold the check food time.
        /// </summary>
        int _menuNamesOffset = 22112;
        int _recipeLength = 10;

        /// <summary>
        /// Each record starts with four two-byte events: percent of time, then power.
        /// </summary>
        int NUM_EVENTS = 4;
        int NUM_COOK_MODES = 2;

        OvenRevision.RevisionType _revisionType;

        
        public HHSOvenDecoder(OvenRevision revision)
        {
            _revision = revision;
            _revisionType = OvenRevision.GetRevisionType(_revision.RevisionID);
            // Recipes start at byte 32 for both revisions; only the later offsets differ.
            _recipesOffset = 32;

            if (_revision.RevisionID == "HHS")
            {
                _ovenType = OvenType.OvenType_HHS;
                _recipeNamesOffset = 8032;
                _groupNamesOffset = 20832;
            }
            else if(_revision.RevisionID == "HHS_PAN")
            {
                _ovenType = OvenType.OvenType_HHSPAN;
                _recipeNamesOffset = 9632;
                _groupNamesOffset = 22432;
                _menuNamesOffset = 23712;
                _recipeLength = 12;
            }
        }

       /// <summary>
       /// Any exception raised while reading the range or the set point is replaced by the same
       /// message as the out-of-range case.
       /// </summary>
       protected override void verifyData()
        {
            try
            {
                int minSetPoint = _revision.LowestCookTemperatureEntry().Fahrenheit;
                int maxSetPoint = _revision.HighestCookTemperatureEntry().Fahrenheit;
                // Only the first set point is checked. A value outside the revision's lowest to
                // highest cook temperature marks the card as not matching.
                int cookSetPoint = DecoderUtils.getInverseTemperatureValue(OVEN_SET_POINT_OFFSET, _smartCardArray); 
                if (cookSetPoint < minSetPoint || cookSetPoint > maxSetPoint)
                    throw new Exception("Unexpected data on card.  Please verify that the card matches the currently selected oven.");
            }
            catch (Exception)
            {
                throw new Exception("Unexpected data on card.  Please verify that the card matches the currently selected oven.");
            }    
          
        }

        protected override MenuMemento WriteMenuMemento()
        {
            MenuMemento myMenu = new MenuMemento();
            
            // verify OVEN model by querying the smartcard array
            string modelString = DecoderUtils.getOvenModel(4, _smartCardArray);
            // The encoder writes 3 for HHS and 4 for HHS_PAN here; any other value passes the
            // checks below.
            int version = _smartCardArray[6];

            // The model code must be "Hs"; the version then has to agree with the oven type chosen
            // in the constructor.
            if (modelString != "Hs")
            {
                throw new Exception("Menu header does not match that for HHS or HHS-Pan oven. Please verify that the card matches the currently selected oven.");
            } 
            else if (modelString == "Hs" && version == 3 && _ovenType != OvenType.OvenType_HHS)
            {
                throw new Exception("Menu header does not match that for HHS oven. Please verify that the card matches the currently selected oven.");
            }
            else if (modelString == "Hs" && version == 4 && _ovenType != OvenType.OvenType_HHSPAN)
            {
                throw new Exception("Menu header does not match that for HHS-Pan oven. Please verify that the card matches the currently selected oven.");
            }

            int setPoint;
            
            // hhs oven has 4 cook temps
            for (int i = 0; i < 4; i++)
            {
                // Set point i comes from bytes 16 + 2i, so the four reads cover 16 to 23. Each
                // value is snapped to the nearest temperature entry the revision offers.
                setPoint = DecoderUtils.getInverseTemperatureValue(OVEN_SET_POINT_OFFSET + 2 * i, _smartCardArray);
                myMenu.CookTemps.Add(_revision.NearestCookTemperatureEntry(Measures.Temperature.InFahrenheit(setPoint)));  
          }
            string[] menuNamesArray = DecoderUtils.getNamesArray(NUM_MENUS_PER_FILE, _ovenType, _menuNamesOffset, _smartCardArray);
            string[] groupNamesArray = DecoderUtils.getNamesArray(NUM_GROUPS_PER_FILE, _ovenType, _groupNamesOffset, _smartCardArray);
            // All 8 menu names, 80 group names and 800 recipe names are read up front; groups and
            // recipes then pick from them by flat index.
            string[] recipeNamesArray = DecoderUtils.getNamesArray(NUM_RECIPES_PER_FILE, _ovenType, _recipeNamesOffset, _smartCardArray);

            int menuCnt = 0;
            foreach (string menuName in menuNamesArray)
            {
                // Reading stops once four menus are built (8 / 2), so only menus 0 to 3 reach the
                // result.
                if (NUM_MENUS_PER_FILE / 2 == menuCnt)
                    break;
                ItemMemento menuMemento = new ItemMemento();
                menuMemento.Name = menuName;
                menuMemento.DisplayNames = DecoderUtils.BuildDisplayNameList(menuName, _revision);

                int grpCnt = 0;
                for (int i = 0; i < NUM_GROUPS_PER_MENU; i++)
                {
                    // Flat group index: menu 2, group 3 gives 2 × 10 + 3 = 23.
                    int groupIndex = menuCnt * NUM_GROUPS_PER_MENU + i;

                    ItemMemento groupMemento = new ItemMemento();
                    var name = groupNamesArray[groupIndex];
                    groupMemento.Name = name;
                    groupMemento.DisplayNames = DecoderUtils.BuildDisplayNameList(name, _revision);

                    // Every group gets all ten recipe slots, blank ones included, since the loop
                    // runs to the full count.
                    processRecipes(groupMemento, menuCnt, grpCnt, recipeNamesArray);
                    menuMemento.Items.Add(groupMemento);
                    grpCnt++;
                }
                myMenu.Items.Add(menuMemento);
                menuCnt++;
            }
            return myMenu;
        }
        private EventMemento[] getRecipeEvents(int recipeCnt)
        {
            EventMemento[] myEvents = new EventMemento[NUM_EVENTS];

            // A record starts at 32 + slot × record length. For slot 234 on HHS that is 32 + 2340
            // = 2372, so the events take bytes 2372 to 2379. Each event becomes one TOPAIR cook
            // mode.
            int byteOffset = _recipesOffset + (recipeCnt * _recipeLength);
            for (int i = 0; i < NUM_EVENTS; i++)
            {
                int[] timeAndPower = new int[NUM_COOK_MODES];
                for (int j = 0; j < timeAndPower.Length; j++)
                {
                    timeAndPower[j] = _smartCardArray[byteOffset++];
                }
                EventMemento evt = new EventMemento();
                evt.PercentTime = timeAndPower[0];
                CookModeMemento cmm = new CookModeMemento();
                cmm.Type = "TOPAIR";
                cmm.PercentPower = timeAndPower[1];
                evt.CookModes.Add(cmm);
                myEvents[i] = evt;
            }
            return myEvents;
        }
        private int getCookTime(int recipeCnt)
        {
            byte[] cookTimeByteArray = new byte[]{0,0};

            // Cook time sits at bytes 8 and 9 of the record. The bytes are loaded in swapped
            // order, undoing the encoder's swap.
            int bytePos = (_recipesOffset + (recipeCnt*_recipeLength)) + 8;
            cookTimeByteArray[1] = _smartCardArray[bytePos++];
            cookTimeByteArray[0] = _smartCardArray[bytePos];
            
            int cookTimeInt = ByteUtils.getIntFromBytes(cookTimeByteArray);

            // Undoes the minutes × 100 + seconds encoding: 230 gives 2 min 30 s, which is 150
            // seconds.
            int min = cookTimeInt / 100;
            int sec = cookTimeInt % 100;
            
            int totalSeconds = (min * 60) + sec;
            return totalSeconds;
        }
        private TimeSpan getCheckFoodTime(int recipeCnt)
        {
            byte[] cookTimeByteArray = new byte[] { 0, 0 };

            // Bytes 10 and 11 exist only in the 12-byte HHS_PAN record, and processRecipes calls
            // this only for that oven type.
            int bytePos = (_recipesOffset + (recipeCnt * _recipeLength)) + 10;
            cookTimeByteArray[1] = _smartCardArray[bytePos++];
            cookTimeByteArray[0] = _smartCardArray[bytePos];
            
            int cookTimeInt = ByteUtils.getIntFromBytes(cookTimeByteArray);

            int min = cookTimeInt / 100;
            int sec = cookTimeInt % 100;

            TimeSpan t = new TimeSpan(0, 0, (min * 60) + sec);
            
            return t;
        }

        /// <summary>
        /// Reads the CRC in stored order, without the time swap, matching the encoder, which copies
        /// setNBytes' output in directly.
        /// </summary>
        private int getCRC16CheckSum()
        {
            byte[] checksumByteArray = new byte[] { 0, 0 };
            int bytePos = CHECKSUM_OFFSET;
            checksumByteArray[0] = _smartCardArray[bytePos++];
            checksumByteArray[1] = _smartCardArray[bytePos];
            
            int checkSumInt = ByteUtils.getIntFromBytes(checksumByteArray);
            
            return checkSumInt;
        }

        private void processRecipes(ItemMemento grpMemento, int menuCnt, int grpCnt, string[] recipeNames)
        {
            // make sure the number of recipes doesn't change - this can happen if
            // this decoder is being used to decode one from an array of menus
            for (int i = 0; i < NUM_RECIPES_PER_GROUP; i++)
            {
                // Same flat slot as the encoder: menu 2, group 3, recipe 4 gives (2 × 10 + 3) × 10
                // + 4 = 234.
                int itemIndex = (menuCnt * NUM_GROUPS_PER_MENU + grpCnt) * NUM_RECIPES_PER_GROUP + i;
                RecipeMemento myRecipe = new RecipeMemento();

                myRecipe.Name = recipeNames[itemIndex];
               
                myRecipe.CookTime = getCookTime(itemIndex);
                if(_ovenType == OvenType.OvenType_HHSPAN)
                    myRecipe.CheckFoodTime = getCheckFoodTime(itemIndex);
                myRecipe.EventArray = getRecipeEvents(itemIndex);
                ItemMemento recipeMemento = new ItemMemento();
                recipeMemento.Name = recipeNames[itemIndex]; 
                recipeMemento.DisplayNames =  DecoderUtils.BuildDisplayNameList(recipeMemento.Name, _revision);
                recipeMemento.Recipe = myRecipe;
                // Fields the card has no room for are set to empty or false.
                myRecipe.CourseType = "";
                myRecipe.DishType = "";
                myRecipe.Description = "";
                myRecipe.Comments = "";
                myRecipe.FoodManufacturer = "";
                myRecipe.FoodProductCode = "";
                myRecipe.OscRackOn = false;
                myRecipe.OscRackSelectionOn = false;
                myRecipe.RecipeFoodSource = "";
                myRecipe.RecipePrep = "";
                myRecipe.RecipeProcess = "";
                myRecipe.Source = "";
                myRecipe.StartingState = "";
                myRecipe.VesselID = "";
                myRecipe.Weight = "";
                grpMemento.Items.Add(recipeMemento);
            }
        }
        protected override void verifyMenu(MenuMemento menu)
        {
            // A menu from WriteMenuMemento has ten groups of ten recipes in every menu, so these
            // indexes exist there.
            RecipeMemento recipe = menu.Items[0].Items[0].Items[0].Recipe;


            verifyRecipe(recipe);
        }
    }
}
