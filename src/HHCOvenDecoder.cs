using System;
using System.Linq;
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Memento;
using ChefCommPlus.Measures;

namespace ChefCommPlus.Device
{
    /// <summary>
    /// Decoder for belt ovens with one group of up to eight recipes. Each recipe block is 20 bytes,
    /// starting at byte 5, and the belt speeds are stored at byte 165.
    /// </summary>
    public class HHCOvenDecoder : BaseOvenDecoder
    {
        #region Private Variables

        OvenRevision.RevisionType _revisionType;
        // -------------------------------------------------
        // ------------ Recipe Block  ----------------------
        // -------------------------------------------------

        // Here are the param offsets from the recipe start to the needed param
        private int _recipeNoOffset = 4;            // array[4] value is number of recipes on card
        private int _recipeOffset = 5;              // offset to recipe data
        private int _recipeSize = 20;               // number of bytes in each recipe block
        private int _recipeNameOffset = 0;          // recipe name from data block recipeName +0
        private int _profileTempOffset = 16;        // recipe set point F from data block recipeName + 16
        private int _profileTemp;
        private int _topAirOffset = 18;             // top air percentage block recipeName + 18
        private int _bottomAirOffset = 19;          // bottom air percentage block recipeName + 19

        // -------------------------------------------------
        // ------------ Belt Speed Block  ------------------
        // -------------------------------------------------

        // The Belt speed Array is constant
        // Reverse belt speed [0] n in Seconds and [1] n seconds all multiplied by 100
        // Forward belt speed [2] n in Seconds and [3] n seconds all multiplied by 100
        // recipe 2 for 4 recipes | recipe 3 for 5 recipes
        private int _beltSpeedR1Offset = 165;        // Offset to first belt speed block for recipe 1
        /// <summary>
        /// _beltSpeedROffset and _beltSpeedFOffset: reverse speed is at +0 and forward speed at +2
        /// in each 4-byte block, both read as big-endian seconds.
        /// </summary>
        private int _beltSpeedROffset = 0;       // Offset to reverse belt speed in seconds recipe + 0
        private int _beltSpeedFOffset = 2;       // Offset to forward belt speed in seconds recipe + 2
        private int _beltSpeedBlockSize = 4;       // offset to next belt speed block for next recipe

        #endregion

        #region Constructors

        public HHCOvenDecoder(OvenRevision revision)
        {
            _revision = revision;
            _revisionType = OvenRevision.GetRevisionType(revision.RevisionID);
            _ovenType = OvenType.RXIIExternalLinkConveyor;
        }
        #endregion

        //Verify that the smart card is the right one for the selected oven
        protected override void verifyData()
        {
        }

        #region Decode Private Methods

        //Get the Recipe CC Setpoint
        private int getRecipeCCSetPoint(int offset)
        {
            byte[] bytes = new byte[2];
            // The bytes are swapped, so the pair at offset is read low byte first.
            bytes[0] = _smartCardArray[++offset];
            bytes[1] = _smartCardArray[--offset];
            int setPoint = ByteUtils.getIntFromBytes(bytes);
            return setPoint;
        }

        //Write a menu memento
        protected override MenuMemento WriteMenuMemento()
        {
            MenuMemento menu = new MenuMemento();

            //Nothing but one cook temp for this oven
            menu.NewCookTemp(_revision.OvenSet_TemperatureRange[0]);

            //Get how many recipes
            int nRecipes = ByteUtils.getIntFromByte(_smartCardArray[_recipeNoOffset]);
            ItemMemento grpMemento = new ItemMemento();
            grpMemento.Name = Util.HHCConveyorGroupTitle();
            grpMemento.DisplayNames = DecoderUtils.BuildDisplayNameList(Util.HHCConveyorGroupTitle(), _revision);
            menu.Items.Add(grpMemento);


            for (int recipeCnt = 0; recipeCnt < nRecipes; recipeCnt++)
            {
                // The name for recipe n starts at 5 + 20*n. Example: recipe 2 starts at byte 45.
                string[] recipeName = DecoderUtils.getNamesArray(1, _ovenType, _recipeOffset + _recipeSize * recipeCnt, _smartCardArray);

                // Let's go to string creation
                RecipeMemento recipeMemento = new RecipeMemento();
                
                recipeMemento.Name = recipeName[0];

                // Profile Temp
                int profileTemp = DecoderUtils.getTemperatureValue(_recipeOffset + _recipeSize * recipeCnt + _profileTempOffset, _smartCardArray);

                // Convert it to a support profile temp
                if (_revisionType == OvenRevision.RevisionType.Nxt)
                    recipeMemento.ProfileTemperatureEntry = _revision.NearestGasProfileTemperatureEntry(Temperature.InFahrenheit(profileTemp)); // nxt
                else
                    recipeMemento.ProfileTemperatureEntry = _revision.NearestCounterTopProfileTemperatureEntry(Temperature.InFahrenheit(profileTemp)); // ct,rt,rh,i3,g8,g10

                //Create the event mementos for the recipe
                EventMemento eventMemento = getRecipeEvent(recipeCnt);
                recipeMemento.Events.Add(eventMemento);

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

                ItemMemento itemMemento = new ItemMemento();
                itemMemento.Name = recipeName[0];
                itemMemento.DisplayNames = DecoderUtils.BuildDisplayNameList(itemMemento.Name, _revision);

                itemMemento.Recipe = recipeMemento;
                grpMemento.Items.Add(itemMemento);
            }

            // set the BeltSpeedR and BeltSpeedF to the recipe members
            for (int recipeCnt = 0; recipeCnt < nRecipes; recipeCnt++)
            {
                byte[] bytes = new byte[2];

                // first the reverse belt speed
                int offset = _beltSpeedR1Offset + (_beltSpeedBlockSize * recipeCnt);
                bytes[0] = _smartCardArray[offset];
                bytes[1] = _smartCardArray[++offset];

                // Belt speed is stored as whole seconds, so a value of 90 becomes 1 minute 30
                // seconds.
                grpMemento.Items[recipeCnt].Recipe.BeltSpeedR = new TimeSpan(0, 0, ByteUtils.getIntFromBytes(bytes));

                // next the forward belt speed
                offset = _beltSpeedR1Offset + (_beltSpeedBlockSize * recipeCnt) + _beltSpeedFOffset;
                bytes[0] = _smartCardArray[offset];
                bytes[1] = _smartCardArray[++offset];

                grpMemento.Items[recipeCnt].Recipe.BeltSpeedF = new TimeSpan(0, 0, ByteUtils.getIntFromBytes(bytes));
            }

            return menu;
        }

        //Get the recipe event memento
        private EventMemento getRecipeEvent(int recipeCnt)
        {
            EventMemento eventMemento = new EventMemento();

            // Top air is at +18 and bottom air at +19 within the recipe block.
            int offset = (((_recipeOffset + _recipeSize * recipeCnt)) + _topAirOffset);

            // We're not supporting percent time
            // Just default to 100
            eventMemento.PercentTime = 100;

            // Percent power
            CookModeMemento topAirCookMode = new CookModeMemento();
            topAirCookMode.Type = "TOPAIR";
            topAirCookMode.PercentPower = _smartCardArray[offset++];
            eventMemento.CookModes.Add(topAirCookMode);

            CookModeMemento bottomAirCookMode = new CookModeMemento();
            bottomAirCookMode.Type = "BOTTOMAIR";
            bottomAirCookMode.PercentPower = _smartCardArray[offset];
            eventMemento.CookModes.Add(bottomAirCookMode);
            
            return eventMemento;
        }
        #endregion
    }
}
