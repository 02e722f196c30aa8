/*
 * Decodes a raw smart-card image for one family of steam ovens into a MenuMemento of groups and
 * recipes, reading everything from the shared _smartCardArray at offsets fixed by the current card
 * layout. The constructor fills one lookup table per layout value, and for two revisions
 * verifyData chooses the layout from the file size and copies its offsets into the working fields.
 * Those fields must be set before WriteMenuMemento runs, or the legacy defaults are used.
 * WriteMenuMemento reads the set temperatures, group icons and names, then hands each group to
 * processRecipes, which uses getCookTime, getRecipeEvents and extractIconName to read each
 * recipe's record.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ChefCommPlus.Memento;
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Measures;
using ChefCommPlus.Utilities;

namespace ChefCommPlus.Device
{
    class SOTAOvenDecoder : BaseOvenDecoder
    {
        /// <summary>
        /// Defaults match the legacy layout: 16272 is the legacy header offset, and verifyData may
        /// overwrite it with the header offset of the detected layout.
        /// </summary>
        private int OVEN_SET_POINT_OFFSET = 16272;
        /// <summary>
        /// The last two bytes of the legacy 16384-byte image, 16384 - 2 = 16382; verifyData resets
        /// it to the detected file size minus two.
        /// </summary>
        private int CHECKSUM_OFFSET = 16382;
        private int NUM_EVENTS = 6;
        private int NUM_COOK_MODES = 4;
        /// <summary>
        /// The constructor raises this to 32 for one revision, which then gets a single group.
        /// </summary>
        private int NUM_RECIPES_PER_GROUP = 16;
        private int NUM_GROUPS = 16;
        private int NUM_QUANTITIES = 2;

        /// <summary>
        /// Picks which entry of the layout tables applies; it is also cast straight into the menu's
        /// capability enumeration.
        /// </summary>
        private int m_feature = Legacy;

        private int m_recipeEventSize = 4;
        private int m_recipeInstructionSize = 32;
        private int m_iconPathSize = 256;
        /// <summary>
        /// Set to 512 only for the two icon layouts; it is subtracted from a recipe record's end to
        /// find the cook time and the icon path.
        /// </summary>
        private int m_iconLocationOffset = 0;
        /// <summary>
        /// Bytes per recipe record; recipe n starts at n times this value. With 256 records of 34
        /// bytes, the records end at 8704, which is where the legacy group names begin.
        /// </summary>
        private int m_recipeEventsSize = 34;
        private int m_groupIconsOffset = 0;
        private int m_groupNamesOffset = 8704;
        private int m_recipeNamesOffset = 8960;
        private int m_headerOffset = 16272;
        private int m_fileSize = 16384;

        // map to files
        private Dictionary<int, int> m_recipeEventSizeMap = new Dictionary<int, int>();
        private Dictionary<int, int> m_recipeEventsSizeMap = new Dictionary<int, int>();
        private Dictionary<int, int> m_groupIconsOffsetMap = new Dictionary<int, int>();
        private Dictionary<int, int> m_groupNamesOffsetMap = new Dictionary<int, int>();
        private Dictionary<int, int> m_recipeNamesOffsetMap = new Dictionary<int, int>();
        private Dictionary<int, int> m_headerOffsetMap = new Dictionary<int, int>();
        private Dictionary<int, int> m_fileSizeMap = new Dictionary<int, int>();

        /// <summary>
        /// Lets WriteMenuMemento widen the oven's temperature range at most once per call; it is
        /// cleared again before that call returns.
        /// </summary>
        private bool m_resetMaxTemp = false;

        public SOTAOvenDecoder(OvenRevision revision)
            : base()
        {
            // The layout tables are only consulted in verifyData, and only for the two revisions
            // checked there. Every other revision keeps the legacy field values set above.
            _revision = revision;
            _ovenType = OvenType.STEAM;
            _recipesOffset = 0;

            // A feature is a file type: Legacy, EventMsgs, Icons, EventMsgsIcons
            m_recipeEventSizeMap[Legacy] = m_recipeEventSize;
            m_recipeEventsSizeMap[Legacy] = m_recipeEventsSize;
            m_groupIconsOffsetMap[Legacy] = this.m_groupIconsOffset;
            m_groupNamesOffsetMap[Legacy] = this.m_groupNamesOffset;
            m_recipeNamesOffsetMap[Legacy] = this.m_recipeNamesOffset;
            m_headerOffsetMap[Legacy] = this.m_headerOffset;
            m_fileSizeMap[Legacy] = m_fileSize;

            // With event messages, each event grows from 4 to 36 bytes by adding a 32-byte
            // instruction text. 256 records of 290 bytes end at 74240, where group names begin.
            m_recipeEventSizeMap[EventMsgs] = 36;
            m_recipeEventsSizeMap[EventMsgs] = 290;
            m_groupIconsOffsetMap[EventMsgs] = 0;
            m_groupNamesOffsetMap[EventMsgs] = 74240;
            m_recipeNamesOffsetMap[EventMsgs] = 74496;
            m_headerOffsetMap[EventMsgs] = 78592;
            m_fileSizeMap[EventMsgs] = 78624;

            m_recipeEventSizeMap[Icons] = m_recipeEventSize;
            // 256 icon records of 546 bytes end at 139776; the group icons start 2048 bytes later,
            // at 141824. The event-message-plus-icon layout follows the same pattern: 256 × 802 +
            // 2048 = 207360.
            m_recipeEventsSizeMap[Icons] = 546;
            // There are 16 group icon paths of 512 bytes each, then 2048 bytes of 0xFF, so 141824 +
            // 16*512 + 2048 = 152064, which is where the group names begin.
            m_groupIconsOffsetMap[Icons] = 141824;
            m_groupNamesOffsetMap[Icons] = 152064;
            m_recipeNamesOffsetMap[Icons] = 152320;
            m_headerOffsetMap[Icons] = 159712;
            m_fileSizeMap[Icons] = 159744;

            m_recipeEventSizeMap[EventMsgsIcons] = 36;
            m_recipeEventsSizeMap[EventMsgsIcons] = 802;
            m_groupIconsOffsetMap[EventMsgsIcons] = 207360;
            m_groupNamesOffsetMap[EventMsgsIcons] = 217600;
            m_recipeNamesOffsetMap[EventMsgsIcons] = 217856;
            m_headerOffsetMap[EventMsgsIcons] = 225248;
            m_fileSizeMap[EventMsgsIcons] = 225280;

            // this revision holds 32 recipes per group
            if (_revision.RevisionID == OvenRevision.GetRevisionTypeDescription(OvenRevision.RevisionType.CPW5E84350))
            {
                m_feature = Legacy;
                // Only the first group is kept for this revision, so its recipes use indices 0 to
                // 31 of the 256 names.
                NUM_RECIPES_PER_GROUP = 32;
            }
        }

        /// <summary>
        /// Assumes the menu has at least one group whose first item holds a recipe, and passes that
        /// recipe to the base check.
        /// </summary>
        protected override void verifyMenu(MenuMemento menu)
        {

            // grab a recipe and look at the number of events in it
            // general recipe construction for eval software is
            // top level group
            //   second level group
            //     recipe

            // grab the first recipe and look for consistency in the number of events
            // used for validation of correct card against the oven
            RecipeMemento recipe = menu.Items[0].Items[0].Recipe;

            verifyRecipe(recipe);
        }

        protected override void verifyData()
        {
            // Reset first, so any revision that skips the size switch keeps icon locations at
            // zero.
            m_iconLocationOffset = 0;

            if ((_revision.RevisionID == OvenRevision.GetRevisionTypeDescription(OvenRevision.RevisionType.NACOGZ_48EC1_0))
                || (_revision.RevisionID == OvenRevision.GetRevisionTypeDescription(OvenRevision.RevisionType.NACOGZ_48MC1_0)))
            {
                // The exact image length selects the layout. Any unrecognised size falls back to
                // the legacy offsets.
                switch (FileSize)
                {
                    case 16384:	// Legacy
                        {
                            m_feature = Legacy;
                            break;
                        }
                    case 78624:   // Eventmsgs
                        {
                            m_feature = EventMsgs;
                            break;
                        }
                    case 159744:   // Iconmsgs
                        {
                            m_feature = Icons;
                            m_iconLocationOffset = 512;
                            break;
                        }
                    case 225280: // Eventmsgs+Icons
                        {
                            m_feature = EventMsgsIcons;
                            m_iconLocationOffset = 512;
                            break;
                        }
                    default:
                        {
                            m_feature = Legacy;
                            break;
                        }
                }

                // setup based on file macro
                m_recipeEventSize = m_recipeEventSizeMap[m_feature];
                // Copies the chosen layout into the working fields that every reader method uses.
                // The header offset doubles as the set-point location, and the checksum sits in
                // the last two bytes.
                m_recipeEventsSize = m_recipeEventsSizeMap[m_feature];
                m_groupIconsOffset = m_groupIconsOffsetMap[m_feature];
                m_groupNamesOffset = m_groupNamesOffsetMap[m_feature];
                m_recipeNamesOffset = m_recipeNamesOffsetMap[m_feature];
                OVEN_SET_POINT_OFFSET = m_headerOffsetMap[m_feature];
                CHECKSUM_OFFSET = m_fileSizeMap[m_feature] - 2;
            }

            try
            {
                int lowTemp = _revision.LowestCookTemperatureEntry().Fahrenheit;
                int highTemp = _revision.HighestCookTemperatureEntry().Fahrenheit;

                // Reads the first stored set temperature from the header, using the offset chosen
                // above.
                int upSetpoint = DecoderUtils.getInverseTemperatureValue(OVEN_SET_POINT_OFFSET, _smartCardArray);

                if (upSetpoint < lowTemp || upSetpoint > highTemp)
                    if (upSetpoint > 600)
                    {
                        // Only a value outside the revision's range and also above 600 is
                        // rejected. For example, 580 passes even when the highest entry is 540,
                        // but 601 does not.
                        throw new Exception("Maximum menu temperature check failed. Please verify that the card matches the currently selected oven.");
                    }
            }
            catch (Exception)
            {
                // Every failure inside the try, including the one thrown just above, reaches the
                // caller with this single message.
                throw new Exception("Unexpected data on card.  Please verify that the card matches the currently selected oven.");
            }
        }

        /// <summary>
        /// Reads a fixed 256-byte slot holding a two-byte-per-character path and returns it as
        /// ASCII text.
        /// </summary>
        protected string extractIconName(int offset)
        {
            byte[] buffer = ByteUtils.populateBuffer(m_iconPathSize, 0);
            bool notEnd = true;
            // Starting from 0xFF means a single leading zero byte cannot end the scan. Only two
            // zero bytes in a row stop copying.
            byte prev = 0xFF;
            for (int i = 0; i < m_iconPathSize; i++)
            {
                byte tmpbyte = _smartCardArray[offset++];
                if (notEnd)
                {
                    // Copied bytes keep their positions, and skipped newline or zero bytes stay
                    // zero, so the buffer keeps its two-byte character pairing. After the end
                    // marker, the loop still consumes the rest of the slot without copying.
                    if (tmpbyte != 0x00 && tmpbyte != 0x0A)
                        buffer[i] = tmpbyte;
                    else if (prev == 0x00 && tmpbyte == 0x00)
                        notEnd = false;
                }
                prev = tmpbyte;
            }

            // convert two byte strings to ascii
            // Unicode is 2 bytes Default is 1 byte
            byte[] conversion = System.Text.Encoding.Convert(System.Text.Encoding.Unicode, System.Text.Encoding.ASCII, buffer);
            string result = System.Text.Encoding.Default.GetString(conversion);
            // Removes the nulls left at the ends by the zero-filled tail. Nulls left in the middle
            // by skipped newlines stay in the string.
            result = result.Trim('\0');
            return result;

        }

        protected override MenuMemento WriteMenuMemento()
        {
            // Write the values to memento objects
            MenuMemento menu = new MenuMemento();
            // The int is cast directly, so the layout constants and the capability enumeration
            // must share the same numbering.
            menu.OvenCapability = (MenuMemento.MenuMementoType)m_feature;
            // Reads two set temperatures stored 4 bytes apart. OVEN_SET_POINT_OFFSET itself stays
            // put, so a second call reads the same two.
            for (int i = 0; i < NUM_QUANTITIES; i++)
            {
                // The second temperature sits 4 bytes after the first.
                int upSetpoint = DecoderUtils.getInverseTemperatureValue(OVEN_SET_POINT_OFFSET + 4 * i, _smartCardArray);
                if (!m_resetMaxTemp)
                {
                    if (upSetpoint > 540)
                    {
                        TemperatureTableEntry currentMaxValue = _revision.HighestCookTemperatureEntry();
                        if (currentMaxValue.Fahrenheit < upSetpoint)
                        {
                            // If a stored temperature above 540 exceeds the revision's current
                            // maximum, one new entry is appended after the highest index, using
                            // the values 315 and 600. The entry is then snapped to the nearest
                            // table value below.
                            TemperatureTableEntry NewMaxValue = new TemperatureTableEntry(currentMaxValue.TableIndex + 1,
                                      315, 600);
                            _revision.NewOvenSet_TemperatureRange(NewMaxValue);
                            m_resetMaxTemp = true;
                        }
                    }
                }
                menu.CookTemps.Add(_revision.NearestCookTemperatureEntry(Temperature.InFahrenheit(upSetpoint)));
            }

            List<string> iconGroupList = new List<string>();

            // load all the group icons
            if (EventMsgs < m_feature)
            {
                // Group icon slots are 2 × 256 = 512 bytes apart: group 3 starts at the icon
                // offset plus 1536. Only the first 256 bytes of each slot are read. This
                // comparison relies on the icon layouts ranking above EventMsgs.
                for (int j = 0; j < NUM_GROUPS; j++)
                {
                    string loc = extractIconName(m_groupIconsOffset + j * 2 * m_iconPathSize);
                    iconGroupList.Add(loc);
                }
            }

            string[] groupNames = DecoderUtils.getNamesArray(NUM_GROUPS, _ovenType,
                    m_groupNamesOffset, _smartCardArray);
            // 256 recipe names cover 16 groups of 16 recipes.
            string[] recipeNames = DecoderUtils.getNamesArray(256, _ovenType,
                    m_recipeNamesOffset, _smartCardArray);

            int grpCnt = 0;
            foreach (string name in groupNames)
            {
                // the group object holds arrays of directories and recipes
                ItemMemento grp = new ItemMemento();
                grp.Name = name;
                grp.DisplayNames = DecoderUtils.BuildDisplayNameList(name, _revision);
                if (EventMsgs < m_feature)
                {
                    grp.Icon = iconGroupList[grpCnt];
                }
                processRecipes(grp, grpCnt, recipeNames);
                menu.Items.Add(grp);
                grpCnt++;
                // For this revision, only the first group is built.
                if (_revision.RevisionID == OvenRevision.GetRevisionTypeDescription(OvenRevision.RevisionType.CPW5E84350))
                {
                    break;
                }
            }

            // reset the max temperature flag
            if (m_resetMaxTemp)
            {
                m_resetMaxTemp = false;
            }

            return menu;
        }

        private void processRecipes(ItemMemento grpMemento, int grpCnt, string[] recipeNames)
        {
            // The name index runs across groups. With 16 recipes per group, group 2 recipe 5 gives
            // 2 × 16 + 5 = 37, which is also its record number on the card.
            for (int i = 0; i < NUM_RECIPES_PER_GROUP; i++)
            {
                // RECIPES

                // the array in the group memento containing the recipe memento
                int index = grpCnt * NUM_RECIPES_PER_GROUP + i;
                RecipeMemento recipe = new RecipeMemento();
                recipe.Name = recipeNames[index];
                recipe.CookTime = getCookTime(index);
                recipe.EventArray = getRecipeEvents(index);
                if (EventMsgs < this.m_feature)
                {
                    int delta = _recipesOffset + (index + 1) * m_recipeEventsSize;
                    // The icon path fills the last 512 bytes of the recipe record. In the
                    // icon-only layout, recipe 0 has its icon at 546 - 512 = 34.
                    int recipeicon = delta - m_iconLocationOffset;
                    recipe.Icon = extractIconName(recipeicon);
                }
                // Fields the card does not store are set to empty strings and false.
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

                // place recipe into the group
                ItemMemento mementoItem = new ItemMemento();
                mementoItem.Name = recipeNames[index];
                mementoItem.DisplayNames = DecoderUtils.BuildDisplayNameList(mementoItem.Name, _revision);
                mementoItem.Recipe = recipe;
                grpMemento.Items.Add(mementoItem);
            }

        }

        private EventMemento[] getRecipeEvents(int recipeCnt)
        {

            // Always returns exactly NUM_EVENTS entries, read one after another from the start of
            // the recipe record.
            EventMemento[] eventArray = new EventMemento[NUM_EVENTS];

            // recipeIndex is the size of the recipe in bytes (including comments)
            int recipeIndex = _recipesOffset + (recipeCnt * m_recipeEventsSize);
            for (int i = 0; i < NUM_EVENTS; i++)
            {
                // store the bytes from the card
                int[] cookModeArray = new int[NUM_COOK_MODES];
                for (int j = 0; j < NUM_COOK_MODES; j++)
                    cookModeArray[j] = _smartCardArray[recipeIndex++];

                // Extract the values
                EventMemento evMemento = new EventMemento();
                // Each event's four bytes are read as the time percentage, top air, bottom air and
                // wave power. For revision "ECO", byte 2 becomes a single AIR mode and byte 1 is
                // ignored.
                evMemento.PercentTime = cookModeArray[0];
                if (_revision.RevisionID == "ECO")
                {
                    CookModeMemento cookMode = new CookModeMemento();
                    cookMode.Type = "AIR";
                    cookMode.PercentPower = cookModeArray[2];
                    evMemento.CookModes.Add(cookMode);
                }
                else
                {
                    CookModeMemento topAir = new CookModeMemento();
                    topAir.Type = "TOPAIR";
                    topAir.PercentPower = cookModeArray[1];
                    evMemento.CookModes.Add(topAir);

                    CookModeMemento botAir = new CookModeMemento();
                    botAir.Type = "BOTTOMAIR";
                    botAir.PercentPower = cookModeArray[2];
                    evMemento.CookModes.Add(botAir);
                }

                CookModeMemento wave = new CookModeMemento();
                wave.Type = "WAVE";
                wave.PercentPower = cookModeArray[3];

                evMemento.CookModes.Add(wave);

                // In the event-message layouts, a 32-byte instruction follows each event's four
                // bytes. recipeIndex advances past the whole slot even after the first zero byte,
                // so the next event stays aligned.
                if (EventMsgs == m_feature || EventMsgsIcons == m_feature)
                {
                    byte[] buffer = ByteUtils.populateBuffer(m_recipeInstructionSize, 0);
                    bool notEnd = true;
                    for (int i2 = 0; i2 < m_recipeInstructionSize; i2++)
                    {
                        byte tmpbyte = _smartCardArray[recipeIndex++];
                        if (notEnd)
                        {
                            if (tmpbyte != 0x00 && tmpbyte != 0x0A)
                                buffer[i2] = tmpbyte;
                            else if (tmpbyte == 0x00)
                                notEnd = false;
                        }
                    }
                    // Decoded with the system's default code page. Positions skipped for a newline
                    // leave embedded nulls that Trim does not remove.
                    evMemento.Instruction = System.Text.Encoding.Default.GetString(buffer);
                    evMemento.Instruction = evMemento.Instruction.Trim('\0');

                }


                // add event to the list of events in the recipe
                eventArray[i] = evMemento;
            }
            return eventArray;
        }

        private int getCookTime(int recipeCnt)
        {
            byte[] byteArray = new byte[2];
            // The two bytes immediately before the icon area (or the record end, if there is no
            // icon). In the legacy layout, recipe 3 reads bytes 4 × 34 - 2 = 134 and 135. The
            // first byte goes into the high slot of the array.
            int recipeIndex = _recipesOffset + (recipeCnt + 1) * m_recipeEventsSize - m_iconLocationOffset - 2;
            byteArray[1] = _smartCardArray[recipeIndex++];
            byteArray[0] = _smartCardArray[recipeIndex];
            int storedTime = ByteUtils.getIntFromBytes(byteArray);
            // The stored value is read as minutes and seconds in decimal digits: 1230 gives 12 ×
            // 60 + 30 = 750 seconds.
            int min = storedTime / 100;
            int sec = storedTime % 100;
            int cookTimeInSeconds = min * 60 + sec;
            return cookTimeInSeconds;
        }

        private int getCRC16CheckSum()
        {
            byte[] byteArray = new byte[2];

            // Reads the two bytes at CHECKSUM_OFFSET, in stored order, into a single integer.
            int index = CHECKSUM_OFFSET;
            byteArray[0] = _smartCardArray[index++];
            byteArray[1] = _smartCardArray[index];
            int crc16 = ByteUtils.getIntFromBytes(byteArray);
            return crc16;
        }
    }
}
