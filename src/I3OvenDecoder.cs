/*
 * Decodes a raw smart-card image held in _smartCardArray into a MenuMemento tree of groups,
 * optional sub-groups, recipes, cook events and cook modes. The constructor fixes the grid for the
 * revision: NUKE cards get four top groups of ten sub-groups, HHD cards a smaller flat grid, and
 * other cards a flat group list. For non-NUKE, non-HHD cards, verifyData picks one of four card
 * layouts from the image size and copies that layout's offsets into the working fields. It then
 * checks the stored set point against the revision's temperature range. WriteMenuMemento reads set
 * points, name tables and group icons, then walks every recipe record through processTopGroup or
 * processRecipes, which call getCookTime, extractIconName and getRecipeEvents.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Measures;
using ChefCommPlus.Memento;
using ChefCommPlus.Utilities;

namespace ChefCommPlus.Device
{
	/// <summary>
	/// Summary description for I3OvenDecoder.
	/// </summary>
	public class I3OvenDecoder : BaseOvenDecoder
	{
		private OvenRevision.RevisionType _revisionType;

        // these variables are dependent on the oven revision and are 
        // initialized in the constructor.

        private int                     OVEN_SET_POINT_OFFSET   = 0x7F00;                   // 304 oven
        private long                    CHECKSUM_OFFSET         = 0x7FFE;                   // 304 oven

        /// <summary>
        /// Events read per recipe record; HHD cards use 4.
        /// </summary>
        private int                     NUM_EVENTS                  = 8;
        private int                     NUM_COOK_MODES              = 4;
        private int                     NUM_RECIPES_PER_GROUP       = 10;
        /// <summary>
        /// Stride in recipe slots between consecutive groups in the file, kept at 10 even when HHD
        /// reads only 8 per group, so HHD group 1 starts at recipe slot 10 and slots 8 and 9 are
        /// skipped.
        /// </summary>
        private int                     NUM_RECIPES_PER_GROUP_FILE  = 10;
        private int                     NUM_GROUPS_PER_FILE         = 20;
        private int                     NUM_TOPGROUPS_PER_FILE      = 0;                    // 0 to disable
        /// <summary>
        /// Length of the recipe name table; the NUKE branch recomputes it as 4 * 10 * 10 = 400.
        /// </summary>
        private int                     NUM_RECIPES_PER_FILE        = 20 * 10;              // 200

        /// <summary>
        /// Read only when NUM_TOPGROUPS_PER_FILE is above zero, that is on NUKE cards.
        /// </summary>
        private int                     _topGroupNamesOffset        = 0;

        // these variables are dependent on the isntalled card capability and are 
        // initialized for the legacy card but then set correctly

        private int                     _feature                    = Legacy;
        /// <summary>
        /// Bytes per event: four cook-mode bytes, plus a 32-byte instruction in the event-message
        /// layouts (4 * 9 = 36).
        /// </summary>
        private int                     _recipeEventSize            = 4;
        /// <summary>
        /// Bytes per recipe record: the events, a two-byte cook time, then a 512-byte icon slot in
        /// the icon layouts; Legacy is 8 * 4 + 2 = 34.
        /// </summary>
        private int                     _recipeEventsSize           = 34;
        private int                     _recipeInstructionSize      = 32;           // len of al string in above
        private int                     _iconPathSize               = 256;          // len of al string in above
        /// <summary>
        /// Distance from the end of a recipe record back to its icon slot, 0x200 in icon layouts;
        /// with 0 the cook time occupies the record's last two bytes.
        /// </summary>
        private int                     _iconLocationOffset         = 0;
        private int                     _groupIconsOffset           = 0;
        private int                     _recipeNamesOffset          = 0x1ad0;
        private int                     _groupNamesOffset           = 0x2800;
        private int                     _defaultHeaderOffset        = 0x3f90;

        private int                     _fileSize                   = 0x4000;

        /// <summary>
        /// Each map is keyed by the feature constant and holds that layout's value; verifyData
        /// copies one column of them into the working fields above.
        /// </summary>
        private Dictionary<int,int>     _recipeEventSizeMap         = new Dictionary<int,int>();
        private Dictionary<int,int>     _recipeEventsSizeMap        = new Dictionary<int,int>();
        private Dictionary<int,int>     _groupIconsOffsetMap        = new Dictionary<int,int>();
        private Dictionary<int,int>     _groupNamesOffsetMap        = new Dictionary<int,int>();
        private Dictionary<int,int>     _recipeNamesOffsetMap       = new Dictionary<int,int>();
        private Dictionary<int,int>     _headerOffsetMap            = new Dictionary<int,int>();
        /// <summary>
        /// These sizes equal the image sizes matched in verifyData, and the checksum offset is
        /// derived from them.
        /// </summary>
        private Dictionary<int,long>    _fileSizeMap                = new Dictionary<int,long>();

        private int                     _lowesti5Temp               = -1;

		/// <summary>
		/// Fixes the revision-specific grid and offsets; the card-layout fields keep their legacy
		/// values until verifyData reads the image size.
		/// </summary>
		public I3OvenDecoder(OvenRevision revision)
        {
			_revision = revision;

			_revisionType = OvenRevision.GetRevisionType(_revision.RevisionID);

			// initialize the legacy booleans
			// later on these will be initialized correctly

            _recipeEventSizeMap[Legacy]                     = _recipeEventSize;
            // Legacy column mirrors the field initialisers, so an unmatched image size falls back
            // to the original 0x4000 layout.
            _recipeEventsSizeMap[Legacy]                    = _recipeEventsSize;
            _groupIconsOffsetMap[Legacy]                    = 0;
            _recipeNamesOffsetMap[Legacy]                   = _recipeNamesOffset;
            _groupNamesOffsetMap[Legacy]                    = _groupNamesOffset;
            _headerOffsetMap[Legacy]                        = _defaultHeaderOffset;
            _fileSizeMap[Legacy]                            = _fileSize;

            // Event-message layout: every event carries a 32-byte instruction, giving 8 * 36 + 2 =
            // 290 bytes per recipe record.
            _recipeEventSizeMap[EventMsgs]                  = 4 * 9;    // 36
            _recipeEventsSizeMap[EventMsgs]                 = 290;
            _groupIconsOffsetMap[EventMsgs]                 = 0;
            _recipeNamesOffsetMap[EventMsgs]                = 0xE290;
            _groupNamesOffsetMap[EventMsgs]                 = 0xEF10;
            _headerOffsetMap[EventMsgs]                     = 0xF050;
            _fileSizeMap[EventMsgs]                         = 0xF230;

            // Icon layout: 8 * 4 + 2 + 512 = 546 bytes per record, with group icons stored in
            // their own table.
            _recipeEventSizeMap[Icons]                      = _recipeEventSize;
            _recipeEventsSizeMap[Icons]                     = 546;
            _groupIconsOffsetMap[Icons]                     = 0x1B290;
            _recipeNamesOffsetMap[Icons]                    = 0x1E290;
            _groupNamesOffsetMap[Icons]                     = 0x1F290;
            _headerOffsetMap[Icons]                         = 0x1F490;
            _fileSizeMap[Icons]                             = 0x1F500;

            // Both features: 8 * 36 + 2 + 512 = 802 bytes per record.
            _recipeEventSizeMap[EventMsgsIcons]             = 4 * 9;        // 36
            _recipeEventsSizeMap[EventMsgsIcons]            = 802;
            _groupIconsOffsetMap[EventMsgsIcons]            = 0x27A90;
            _recipeNamesOffsetMap[EventMsgsIcons]           = 0x2AA90;
            _groupNamesOffsetMap[EventMsgsIcons]            = 0x2BA90;
            _headerOffsetMap[EventMsgsIcons]                = 0x2BC90;
            _fileSizeMap[EventMsgsIcons]                    = 0x2BD00;

			// Flat layout for every revision except NUKE; the HHD case shrinks the grid to 16
			// groups of 8 recipes with 4 events each.
			if (OvenRevision.RevisionType.NUKE != OvenRevision.GetRevisionType(revision.RevisionID))
			{
				_ovenType					= OvenType.CONVOTHERMAL;
				
                _recipesOffset              = 0; 
                _recipeNamesOffset          = 0x1AD0;
				_groupNamesOffset           = 0x2800;

                OVEN_SET_POINT_OFFSET       = 0x3F90;           // (16272)

				CHECKSUM_OFFSET             = 0x3FFE;

				if (_revision.RevisionID == "HHD")
				{
					NUM_RECIPES_PER_GROUP   = 8;
					NUM_GROUPS_PER_FILE     = 16;
					NUM_EVENTS              = 4;
				}
			}
			else
			{
				// NUKE layout: four top groups, each holding ten sub-groups of
				// NUM_RECIPES_PER_GROUP recipes, with names in three separate tables.
				_ovenType					        = OvenType.CONVOTHERMAL;
				NUM_TOPGROUPS_PER_FILE              = 4;
				NUM_GROUPS_PER_FILE                 = 10;


				_recipesOffset              = 0; 
				_recipeNamesOffset          = 0x3520;
				_groupNamesOffset           = 0x4E20;
				_topGroupNamesOffset        = 0x50A0;

				// The set points sit 64 bytes past the start of the top group name table.
				OVEN_SET_POINT_OFFSET       = 0x50A0 + 64;

                // 4 * 10 * 10 = 400, since NUM_RECIPES_PER_GROUP is still 10 on this branch.
                NUM_RECIPES_PER_FILE        = NUM_TOPGROUPS_PER_FILE * NUM_GROUPS_PER_FILE * NUM_RECIPES_PER_GROUP;

				CHECKSUM_OFFSET             = 0x4030;
			}
        }

		/// <summary>
		/// Picks a sample recipe to hand to verifyRecipe. Flat cards use the first recipe of the
		/// first group; NUKE cards use the first recipe of the first sub-group of the first top
		/// group.
		/// </summary>
		protected override void verifyMenu(MenuMemento menu)
        {
			if (OvenRevision.RevisionType.NUKE != OvenRevision.GetRevisionType(_revision.RevisionID))
			{
				// verify it is a swvi card
				RecipeMemento recipe	= menu.Items[0].Items[0].Recipe;
				verifyRecipe(recipe);
			}
			else // verify it is a nuke card
			{
				RecipeMemento recipe	= menu.Items[0].Items[0].Items[0].Recipe;
				verifyRecipe(recipe);
			}
		}

        /// <summary>
        /// Selects the card layout and sanity-checks the image; NUKE and HHD cards skip the size
        /// switch and keep the constructor offsets with the Legacy feature.
        /// </summary>
        protected override void verifyData()
        {
            // Reset first so that non-icon layouts read the cook time from the very end of each
            // record.
            _iconLocationOffset = 0;			// defaults

            if (OvenRevision.RevisionType.NUKE != OvenRevision.GetRevisionType(_revision.RevisionID) && _revision.RevisionID != "HHD")
            {
                // The image size alone identifies the layout, e.g. 0x1F500 bytes selects Icons and
                // places icon paths 0x200 bytes before each record end.
                switch (FileSize)
                {
                    case 0x4000:    _feature = Legacy;          break;
                    case 0xF230:    _feature = EventMsgs;       break;
                    case 0x1F500:   _feature = Icons; _iconLocationOffset = 0x200;    break;
                    case 0x2BD00:   _feature = EventMsgsIcons;  _iconLocationOffset = 0x200; break;
                    // Any other size is decoded with the original 16 KB layout.
                    default:        _feature = Legacy;          break;
                }

                _recipeEventSize            = _recipeEventSizeMap[_feature];
                _recipeEventsSize           = _recipeEventsSizeMap[_feature];
                _groupIconsOffset           = _groupIconsOffsetMap[_feature];
                _groupNamesOffset           = _groupNamesOffsetMap[_feature];
                _recipeNamesOffset          = _recipeNamesOffsetMap[_feature];
                OVEN_SET_POINT_OFFSET       = _headerOffsetMap[_feature];
                // For example, 0x2BD00 - 2 gives a checksum at 0x2BCFE, the last two bytes of the
                // image.
                CHECKSUM_OFFSET             = _fileSizeMap[_feature] - 2;           // engineered that way...
            }
			
            // Any failure here, including an offset past the end of the array, is reported with
            // the same card-mismatch message.
            try 
            {
                int minTemp             = _revision.LowestCookTemperatureEntry().Fahrenheit;
                int maxTemp             = _revision.HighestCookTemperatureEntry().Fahrenheit;
                // The first set point must lie within the revision's lowest and highest Fahrenheit
                // entries, or the card is taken to belong to another oven.
                int tempValue           = DecoderUtils.getInverseTemperatureValue(OVEN_SET_POINT_OFFSET, _smartCardArray);

                if (tempValue < minTemp || tempValue > maxTemp)
                    throw new System.Exception("Unexpected data on card.  Please verify that the card matches the currently selected oven.");
            }
            catch (System.Exception)
            {
                throw new System.Exception("Unexpected data on card.  Please verify that the card matches the currently selected oven.");
            }
        }

        /// <summary>
        /// Reads a 256-byte UTF-16 path and returns it as a string. Skipped zero and newline bytes
        /// stay zero in the buffer, so the character pairs keep their alignment. Copying stops at
        /// two consecutive zero bytes. For example, 41 00 42 00 00 00 stops at the fifth byte, and
        /// the buffer converts to "AB".
        /// </summary>
        protected string extractIconName(int offset)
        {
            byte[] filename             = ByteUtils.populateBuffer(_iconPathSize, 0);
            bool usedFlag               = true;
            byte prevByte               = 0xFF;

            for (int i = 0; i < _iconPathSize; i++)
            {
                byte b = _smartCardArray[offset++];
                if (usedFlag)
                {
                    // prevByte starts at 0xFF, so a zero in the first byte alone never ends the
                    // copy.
                    if (b != '\0' && b != ('\n'))                       // necessary eventually because of '\n\0' how the path gets buffered into the file...
                        filename[i] = b;
                    else if (prevByte == '\0' && b == '\0')				// 0x000a and 0x0000 detected...
                        usedFlag = false;
                }
                prevByte = b;
            }

            // convert unicode to ascii

            byte[] encodedBytes         = System.Text.Encoding.Convert(Encoding.Unicode, Encoding.ASCII, filename);
            // After the UTF-16 to ASCII conversion, the trailing zero characters left in the fixed
            // buffer are removed by the Trim below.
            string filename_str         = System.Text.Encoding.Default.GetString(encodedBytes);
            filename_str                = filename_str.Trim( '\0' );

            return filename_str;
        }

        /// <summary>
        /// Builds the menu from the image. Cook temperatures come first, then the name tables, then
        /// icons for icon layouts, then one group item per name with its recipes or sub-groups.
        /// </summary>
        protected override MenuMemento WriteMenuMemento()
        {
            MenuMemento core			= new MenuMemento();

            // The feature constant is carried over numerically as the menu's capability type.
            core.OvenCapability                             = (MenuMemento.MenuMementoType) _feature;
			
			// read cook temperatures from the card
			string[] subGroupNameList = null;
			for (int i = 0; i < NUM_COOK_MODES; i++)
            {
				// The set points are two bytes apart; the offset itself stays put, so a second
				// decode reads the same four.
				int cookTemp            = DecoderUtils.getInverseTemperatureValue(OVEN_SET_POINT_OFFSET + 2 * i, _smartCardArray);
                // Each raw set point is snapped to the closest temperature entry the revision
                // offers.
                core.CookTemps.Add(_revision.NearestCookTemperatureEntry(Temperature.InFahrenheit(cookTemp)));
            }

			// read the names
            string[] groupNameList;
			string[] recipeNameList;
			// NUKE names come from three flat tables: 4 top group names, 4 * 10 = 40 sub-group
			// names and 400 recipe names.
			if (NUM_TOPGROUPS_PER_FILE > 0)
			{
				groupNameList		    = DecoderUtils.getNamesArray(NUM_TOPGROUPS_PER_FILE, _ovenType, _topGroupNamesOffset, _smartCardArray);
                subGroupNameList		= DecoderUtils.getNamesArray(NUM_TOPGROUPS_PER_FILE * NUM_GROUPS_PER_FILE, _ovenType, _groupNamesOffset, _smartCardArray);
				recipeNameList		    = DecoderUtils.getNamesArray(NUM_RECIPES_PER_FILE, _ovenType, _recipeNamesOffset, _smartCardArray);
			}
			else
			{
                // Flat cards read 20 group names and 200 recipe names, or 16 group names on HHD.
                groupNameList		    = DecoderUtils.getNamesArray(NUM_GROUPS_PER_FILE, _ovenType, _groupNamesOffset, _smartCardArray);
				recipeNameList		    = DecoderUtils.getNamesArray(NUM_RECIPES_PER_FILE, _ovenType, _recipeNamesOffset, _smartCardArray);
			}

            List<string> iconList       = new List<string>();

            // Group icon paths exist only for the two icon layouts, one 512-byte UTF-16 slot a
            // group. Their list is indexed by group order and is used only for non-NUKE cards.
            if (EventMsgs < _feature)
            {
                for (int i = 0; i < NUM_GROUPS_PER_FILE; i++)
                {
                    // Slots are 2 * 256 = 512 bytes apart, so group 3's path starts 1536 bytes
                    // into the table; only the first 256 bytes of each slot are read.
                    string filename		    = extractIconName(_groupIconsOffset + i * 2 * _iconPathSize);
                    iconList.Add(filename);
                }
            }

		    // Position of the group in name order, used both as the icon index and to locate its
		    // recipes.
		    int newGroupCnt             = 0;
            foreach (string groupName in groupNameList)
            {
                ItemMemento group       = new ItemMemento();
                group.Name              = groupName;
                group.DisplayNames      = DecoderUtils.BuildDisplayNameList(groupName, _revision);

				if (OvenRevision.RevisionType.NUKE != OvenRevision.GetRevisionType(_revision.RevisionID))
				{
                    if (EventMsgs < _feature)
                        group.Icon      = iconList[newGroupCnt];

					// Passing 0 as the top group index makes the recipe slot group * 10 + i.
					processRecipes(group, 0, newGroupCnt, recipeNameList);
				}
				else
					processTopGroup(group, newGroupCnt, subGroupNameList, recipeNameList);

				core.Items.Add(group);
				newGroupCnt             = newGroupCnt + 1;
			}

			return core;
		}

		/// <summary>
		/// processes the subgroup names (grpNamesOffset) and the recpiname offsets 
		/// </summary>
		private void processTopGroup(ItemMemento aTopGroup, int topGroupCnt, string[] subGroupNames, string[] recipeNames)
		{
			// Matches groupCnt on every pass; it is passed to processRecipes as the sub-group
			// position inside this top group.
			int subGroupCnt             = 0;									// data does not reflect subgrouping... it is all flat..
		
			for (int groupCnt = 0; groupCnt < NUM_GROUPS_PER_FILE; groupCnt++)
			{
				// Sub-group names are stored flat, so top group 2, sub-group 3 reads entry 2 * 10
				// + 3 = 23.
				int pos                 = topGroupCnt * NUM_GROUPS_PER_FILE + groupCnt;
				ItemMemento subGroup    = new ItemMemento();
				subGroup.Name           = subGroupNames[pos];
				subGroup.DisplayNames   = DecoderUtils.BuildDisplayNameList(subGroup.Name, _revision);

				// Recipes for that sub-group start at slot 2 * 10 * 10 + 3 * 10 = 230.
				processRecipes(subGroup, topGroupCnt, subGroupCnt, recipeNames);

				aTopGroup.Items.Add(subGroup);
				subGroupCnt		        = subGroupCnt + 1;
			}
		}

        /// <summary>
        /// Decodes NUM_EVENTS consecutive events from the start of recipe record recipeCnt. Each
        /// event holds percent time, top air, bottom air and wave power bytes, followed by a
        /// 32-byte instruction in the event-message layouts.
        /// </summary>
        private EventMemento[] getRecipeEvents(int recipeCnt)
        {
            EventMemento[] recipeCookEventsObjects	= new EventMemento[NUM_EVENTS];
            // Record recipeCnt starts recipeCnt * _recipeEventsSize bytes in, e.g. recipe 5 in
            // Legacy at 5 * 34 = 170.
            int recipePos                           = _recipesOffset + recipeCnt * _recipeEventsSize;
            for (int eventCnt = 0; eventCnt < NUM_EVENTS; eventCnt++)
            {
                int[] cookMode                      = new int[NUM_COOK_MODES];

                // All four bytes are always consumed, even on HHD where only top air is kept, so
                // the next event stays aligned.
                for (int i = 0; i < NUM_COOK_MODES; i++)
                    cookMode[i] = _smartCardArray[recipePos++];

                EventMemento oEvent                 = new EventMemento();
                oEvent.PercentTime                  = cookMode[0];
                CookModeMemento oTopAir             = new CookModeMemento();
                oTopAir.Type                        = "TOPAIR";
                oTopAir.PercentPower                = cookMode[1];
                oEvent.CookModes.Add(oTopAir);
                // HHD events expose only the top air mode; the bottom air and wave bytes are read
                // but dropped.
                if (_revision.RevisionID != "HHD")
                {
                    CookModeMemento oBottomAir      = new CookModeMemento();
                    oBottomAir.Type                 = "BOTTOMAIR";
                    oBottomAir.PercentPower         = cookMode[2];
                    oEvent.CookModes.Add(oBottomAir);
                    CookModeMemento oWave           = new CookModeMemento();
                    oWave.Type                      = "WAVE";
                    oWave.PercentPower              = cookMode[3];
                    oEvent.CookModes.Add(oWave);
                }

                if ( EventMsgs == _feature || EventMsgsIcons == _feature )
                {
                    byte[] instructionBytes         = ByteUtils.populateBuffer(_recipeInstructionSize, 0);
                    bool usedFlag                   = true;

                    // append the description data
                    for (int i = 0; i < _recipeInstructionSize; i++)
                    {
                        // All 32 bytes are consumed regardless of where the text ends, so
                        // recipePos lands on the next event.
                        byte b                      = _smartCardArray[recipePos++];
                        if ( usedFlag )
                        {
                            if ( b != '\0' && b != ('\n') )						// necessary eventually because of '\n\0' how the path gets buffered into the file...
                                instructionBytes[i] = b;
                            else if ( b == '\0' )								// hit null terminator
                                usedFlag            = false;
                        }
                    }

                    // The buffer is decoded as single-byte text and its trailing zero fill
                    // trimmed; copying stops at the first zero byte.
                    oEvent.Instruction              = System.Text.Encoding.Default.GetString(instructionBytes);
                    oEvent.Instruction              = oEvent.Instruction.Trim('\0');
                }

                recipeCookEventsObjects[eventCnt]   = oEvent;
            }

            return recipeCookEventsObjects;
        }

        /// <summary>
        /// Reads the two-byte cook time that sits just before the icon slot, or at the record end
        /// when there is no icon slot. The value is minutes and seconds packed as decimal MMSS:
        /// 1230 becomes 12 * 60 + 30 = 750 seconds.
        /// </summary>
        private int getCookTime(int recipeCnt)
        {
            byte[] cookTimeBytes            = new byte[2];
            // The start of the next record, minus the icon slot, minus 2; for Legacy recipe 0 that
            // is 34 - 0 - 2 = offset 32.
            int recipePos                   = _recipesOffset + (recipeCnt + 1) * _recipeEventsSize - _iconLocationOffset - 2;
            cookTimeBytes[1]                = _smartCardArray[recipePos++];
            cookTimeBytes[0]                = _smartCardArray[recipePos];
            int cookTimeInt                 = ByteUtils.getIntFromBytes(cookTimeBytes);
            int minutes                     = cookTimeInt / 100;
            int seconds                     = cookTimeInt % 100;
            int cookTimeInSeconds           = minutes * 60 + seconds;
            return cookTimeInSeconds;
        }

        /// <summary>
        /// Gets the CRC 16 check sum stored on the card.
        /// </summary>
        /// <returns>CRC 16 value </returns>
        private int getCRC16CheckSum()
        {
            // The first byte goes into index 0 here, the reverse of the assignment order used for
            // the cook time.
            byte[] chksumBytes              = new byte[2];
            long offset                     = CHECKSUM_OFFSET;
            chksumBytes[0]                  = _smartCardArray[offset++];
            chksumBytes[1]                  = _smartCardArray[offset];
            int chksum                      = ByteUtils.getIntFromBytes(chksumBytes);

            return chksum;
        }

        /// <summary>
        /// Adds NUM_RECIPES_PER_GROUP recipe items to grpMemento, each wrapping a RecipeMemento
        /// built from the card. Name, cook time, icon (icon layouts only) and events come from the
        /// record; the other recipe fields are filled with blanks.
        /// </summary>
        private void processRecipes(ItemMemento grpMemento, int grpCnt, int subGroupCnt, string[] recipeNames)
        {
            for (int i = 0; i < NUM_RECIPES_PER_GROUP; i++)
            {
                // Slot = top group * 200 + group * 10 + i; flat cards pass 0 as the top group, so
                // flat group 4, recipe 2 is slot 42.
                int newRecipeCnt            = grpCnt * NUM_GROUPS_PER_FILE * NUM_RECIPES_PER_GROUP_FILE + subGroupCnt * NUM_RECIPES_PER_GROUP_FILE + i;

                RecipeMemento recipeMemento = new RecipeMemento();
                recipeMemento.Name          = recipeNames[newRecipeCnt];
                recipeMemento.CookTime      = getCookTime(newRecipeCnt);

                if ( EventMsgs < _feature )
                {
                    // the icon path sits at the end of the recipe block
                    int recipeEnd           = _recipesOffset + (newRecipeCnt + 1) * _recipeEventsSize;
                    // With 546-byte Icons records, recipe 0's icon starts at 546 - 512 = 34, right
                    // after its events and cook time.
                    int position            = recipeEnd - _iconLocationOffset;
                    recipeMemento.Icon      = extractIconName(position);
                }

                recipeMemento.EventArray    = getRecipeEvents(newRecipeCnt);

                // add the recipe as a menu item
                ItemMemento recipeItemMemento   = new ItemMemento();
                recipeItemMemento.Name          = recipeNames[newRecipeCnt];
                recipeItemMemento.DisplayNames  = DecoderUtils.BuildDisplayNameList(recipeItemMemento.Name, _revision);
                recipeItemMemento.Recipe        = recipeMemento;

                // None of these fields are stored on the card, so they are set to empty strings
                // and the oscillating rack flags to false.
                recipeMemento.CourseType            = "";
                recipeMemento.DishType              = "";
                recipeMemento.Description           = "";
                recipeMemento.Comments              = "";
                recipeMemento.FoodManufacturer      = "";
                recipeMemento.FoodProductCode       = "";
                recipeMemento.OscRackOn             = false;
                recipeMemento.OscRackSelectionOn    = false;
                recipeMemento.RecipeFoodSource      = "";
                recipeMemento.RecipePrep            = "";
                recipeMemento.RecipeProcess         = "";
                recipeMemento.Source                = "";
                recipeMemento.StartingState         = "";
                recipeMemento.VesselID              = "";
                recipeMemento.Weight                = "";

                grpMemento.Items.Add(recipeItemMemento);
            }
		}
    }
}
