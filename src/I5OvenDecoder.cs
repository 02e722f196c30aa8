/*
 * Reads an I5 or I3 smart card image back into a menu memento. The constructor picks section
 * offsets by revision type: I5 has its own, and any other type uses the layout I3OvenEncoder
 * writes for the Legacy capability. verifyData checks the stored set point against the revision's
 * temperature range and then either rejects the card or records a fallback temperature for
 * WriteMenuMemento. WriteMenuMemento reads the set points and names, then builds ten recipes per
 * group from fixed 34-byte records.
 */
using System;
using ChefCommPlus.Memento;
using ChefCommPlus.Measures;
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Utilities;

// ReSharper disable once CheckNamespace
namespace ChefCommPlus.Device
{
    public class I5OvenDecoder : BaseOvenDecoder
    {
        private OvenRevision.RevisionType _revisionType;

        /// <summary>
        /// These are the I5 positions, which the constructor replaces for other revisions; the I3
        /// checksum offset 16382 is 16384-2, the same as the encoder's Legacy CRC position.
        /// </summary>
        private int OVEN_SET_POINT_OFFSET = 32512;
        private int CHECKSUM_OFFSET = 32766;

        private int NUM_EVENTS = 8;
        private int NUM_COOK_MODES = 4;
        private int NUM_RECIPES_PER_GROUP = 10;
        /// <summary>
        /// A value of -1 means no fallback has been recorded. verifyData sets it to the lowest cook
        /// temperature when the I5 set point is out of range.
        /// </summary>
        private int _lowesti5Temp = -1;

        public I5OvenDecoder(OvenRevision revision)
        {
            this._revision = revision;
            _revisionType = OvenRevision.GetRevisionType(this._revision.RevisionID);
            if (_revisionType == OvenRevision.RevisionType.I5)
            {
                _ovenType = OvenType.I5;
                _recipesOffset = 0;
                _recipeNamesOffset = 20480;
                _groupNamesOffset = 28672;
            }
            else
            {                
                _ovenType = OvenType.I3;
                _recipesOffset = 0;
                _recipeNamesOffset = 6864;
                _groupNamesOffset = 10240;
                OVEN_SET_POINT_OFFSET = 16272;
                CHECKSUM_OFFSET = 16382;
            }
        }

        /// <summary>
        /// Only the I3 type rejects an out-of-range set point; other types carry on with a
        /// fallback. Any exception in the try block, whether the I3 rejection or a failure in the
        /// lookups, is replaced by a new exception with the same message.
        /// </summary>
        protected override void verifyData()
        {
            try
            {
                TemperatureTableEntry lowestTemp = _revision.LowestCookTemperatureEntry();
                TemperatureTableEntry highestTemp = _revision.HighestCookTemperatureEntry();

                int lowestFahrenheitTemp = lowestTemp.Fahrenheit;
                int highestFahrenheitTemp = highestTemp.Fahrenheit;
                if (_revisionType == OvenRevision.RevisionType.I3)
                {
                    // Only the first of the I3 card's four set points is checked.
                    int temp = DecoderUtils.getInverseTemperatureValue(OVEN_SET_POINT_OFFSET, this._smartCardArray);
                    if (temp < lowestFahrenheitTemp || temp > highestFahrenheitTemp)
                        throw new Exception("Unexpected data on card.  Please verify that the card matches the currently selected oven.");
                }
                else
                {
                    int temp = DecoderUtils.getInverseTemperatureValue(OVEN_SET_POINT_OFFSET, this._smartCardArray);
                    if (temp < lowestFahrenheitTemp || temp > highestFahrenheitTemp)
                    {
                        TemperatureTableEntry tableEntry = _revision.LowestCookTemperatureEntry();
                        _lowesti5Temp = tableEntry.Fahrenheit;
                    }
                }
            }
            catch (Exception)
            {
                throw new Exception("Unexpected data on card.  Please verify that the card matches the currently selected oven.");
            }
        }

        /// <summary>
        /// I5 cards give one cook temperature, 50 group names and 500 recipe names. Other cards
        /// give four set points, 20 group names and 200 recipe names. In both cases there are ten
        /// recipe slots per group, so the recipe name count is the group count times ten.
        /// </summary>
        protected override MenuMemento WriteMenuMemento()
        {

            MenuMemento menu = new MenuMemento();
            string[] groupArray;
            string[] recipeArray;
            int grpCnt;

            if (_revisionType == OvenRevision.RevisionType.I5)
            {

                int cookTemp;

                cookTemp = DecoderUtils.getInverseTemperatureValue(OVEN_SET_POINT_OFFSET, this._smartCardArray);

                // When a fallback has been recorded, the value read from the card is ignored.
                if (_lowesti5Temp != -1)
                    menu.CookTemp = _revision.NearestCookTemperatureEntry(Temperature.InFahrenheit(_lowesti5Temp));
                else
                    menu.CookTemp = _revision.NearestCookTemperatureEntry(Temperature.InFahrenheit(cookTemp));

                groupArray = DecoderUtils.getNamesArray(50, this._ovenType, _groupNamesOffset, this._smartCardArray);
                recipeArray = DecoderUtils.getNamesArray(500, this._ovenType, _recipeNamesOffset, this._smartCardArray);
            }
            else
            {
                int ovenSetPoint;

                // Four 2-byte set points are read one after another from the offset field, which
                // stays put for the next call on the same instance.
                for (int ovenSetPointCnt = 0; ovenSetPointCnt < 4; ovenSetPointCnt++)
                {
                    ovenSetPoint = DecoderUtils.getInverseTemperatureValue(OVEN_SET_POINT_OFFSET + 2 * ovenSetPointCnt, this._smartCardArray);
                    menu.CookTemps.Add(_revision.NearestCookTemperatureEntry(Temperature.InFahrenheit(ovenSetPoint)));
                }

                groupArray = DecoderUtils.getNamesArray(20, this._ovenType, _groupNamesOffset, this._smartCardArray);
                recipeArray = DecoderUtils.getNamesArray(200, this._ovenType, _recipeNamesOffset, this._smartCardArray);
            }

            grpCnt = 0;
            // Every group name slot becomes a group, even a blank one, and each group gets all ten
            // of its recipe slots.
            foreach (string grpName in groupArray)
            {
                ItemMemento grpMemento = new ItemMemento();
                grpMemento.Name = grpName;
                grpMemento.DisplayNames = DecoderUtils.BuildDisplayNameList(grpName, _revision);

                processRecipes(grpMemento, grpCnt, recipeArray);
                menu.Items.Add(grpMemento);
                grpCnt++;
            }

            return menu;
        }

        /// <summary>
        /// Recipe n starts at n*34, holding eight 4-byte events (percent time, top air, bottom air,
        /// wave) followed by the cook time at +32. Recipe 12, for example, has events at bytes 408
        /// to 439 and its cook time at 440 and 441. All three cook modes are added even when their
        /// power is zero.
        /// </summary>
        private EventMemento[] getRecipeEvents(int recipeCnt)
        {
            EventMemento[] events = new EventMemento[NUM_EVENTS];
            int offset;
            int[] cookModeEvent;
            offset = this._recipesOffset + recipeCnt * 34;
            for (int eventCnt = 0; eventCnt < NUM_EVENTS; eventCnt++)
            {
                cookModeEvent = new int[NUM_COOK_MODES];
                for (int cookModeCnt = 0; cookModeCnt < NUM_COOK_MODES; cookModeCnt++)
                    cookModeEvent[cookModeCnt] = this._smartCardArray[offset++];
                EventMemento eventMemento = new EventMemento();
                eventMemento.PercentTime = cookModeEvent[0];
                CookModeMemento topAirCookMode = new CookModeMemento();
                topAirCookMode.Type = "TOPAIR";
                topAirCookMode.PercentPower = cookModeEvent[1];
                eventMemento.CookModes.Add(topAirCookMode);
                CookModeMemento bottomAirCookMode = new CookModeMemento();
                bottomAirCookMode.Type = "BOTTOMAIR";
                bottomAirCookMode.PercentPower = cookModeEvent[2];
                eventMemento.CookModes.Add(bottomAirCookMode);
                CookModeMemento waveCookMode = new CookModeMemento();
                waveCookMode.Type = "WAVE";
                waveCookMode.PercentPower = cookModeEvent[3];
                eventMemento.CookModes.Add(waveCookMode);
                events[eventCnt] = eventMemento;
            }
            return events;
        }

        /// <summary>
        /// Undoes the encoder's byte order: the first byte goes into temp[1] and the second into
        /// temp[0]. The value is minutes*100+seconds, so 205 becomes 2*60+5=125 s.
        /// </summary>
        private int getCookTime(int recipeCnt)
        {
            byte[] temp = new byte[2];
            int offset;
            offset = this._recipesOffset + recipeCnt * 34 + 32;
            temp[1] = this._smartCardArray[offset++];
            temp[0] = this._smartCardArray[offset];
            int x = ByteUtils.getIntFromBytes(temp);
            int minutes = x / 100;
            int seconds = x % 100;
            int time = (minutes * 60) + seconds;
            return time;
        }

        /// <summary>
        /// Unlike the cook time, the two CRC bytes are read in card order, which matches the
        /// encoder copying _crc16ChecksumArray without swapping it.
        /// </summary>
        private int getCRC16CheckSum()
        {
            byte[] temp = new byte[2];
            int offset;
            offset = this.CHECKSUM_OFFSET;
            temp[0] = this._smartCardArray[offset++];
            temp[1] = this._smartCardArray[offset];
            int x = ByteUtils.getIntFromBytes(temp);
            return x;
        }

        /// <summary>
        /// Recipe i of group g is slot g*10+i in both the name list and the records, mirroring
        /// recipeOffset in I3OvenEncoder.processGroup. Fields the card does not store are set to
        /// empty strings or false.
        /// </summary>
        private void processRecipes(ItemMemento grpMemento, int grpCnt, string[] recipeNames)
        {
            for (int i = 0; i < NUM_RECIPES_PER_GROUP; i++)
            {
                RecipeMemento rMemento = new RecipeMemento();
                int recipeNumber = grpCnt * NUM_RECIPES_PER_GROUP + i;

                rMemento.Name = recipeNames[recipeNumber];
                rMemento.CookTime = getCookTime(recipeNumber);
                rMemento.EventArray = getRecipeEvents(recipeNumber);

                ItemMemento fMemento = new ItemMemento();
                fMemento.Name = recipeNames[recipeNumber];
                fMemento.DisplayNames = DecoderUtils.BuildDisplayNameList(fMemento.Name, _revision);
                fMemento.Recipe = rMemento;

                rMemento.CourseType = "";
                rMemento.DishType = "";
                rMemento.Description = "";
                rMemento.Comments = "";
                rMemento.FoodManufacturer = "";
                rMemento.FoodProductCode = "";
                rMemento.OscRackOn = false;
                rMemento.OscRackSelectionOn = false;
                rMemento.RecipeFoodSource = "";
                rMemento.RecipePrep = "";
                rMemento.RecipeProcess = "";
                rMemento.Source = "";
                rMemento.StartingState = "";
                rMemento.VesselID = "";
                rMemento.Weight = "";
                grpMemento.Items.Add(fMemento);
            }
        }
    }
}
