/*
 * Turns an Encore oven smart-card byte image (_smartCardArray) into a MenuMemento of 16 groups,
 * each holding recipes with cook times, events, optional icons and step messages. The constructor
 * fills lookup tables that map each card layout to its record size, icon, name and file-size
 * values. verifyData picks the layout from FileSize, copies the matching values into the working
 * fields and checks the stored set point against the revision's range. WriteMenuMemento then reads
 * everything through those fields, so it must run after verifyData; before that, the fields still
 * hold the legacy layout values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ChefCommPlus.Memento;
using ChefCommPlus.Measures;
using ChefCommPlus.BusinessObjects;

namespace ChefCommPlus.Device
{
	class EncoreOvenDecoder : BaseOvenDecoder
	{
		/// <summary>
		/// Recipe records start at byte 32, and record n starts at 32 + n * _recipeEventsSize.
		/// </summary>
		private static int RECIPE_OFFSET = 32;

		// Feature flags to define GROUP names and OS layout.
		private int _feature = BaseOvenDecoder.Legacy;

		private int OVEN_SET_POINT_OFFSET = 20;
		private int OVEN_TEMPERATURE_OFFSET_OFFSET = 24;
        private int IR_PERCENT_OFFSET = 30;
		private byte STONE_POWER = 70;
		private byte NO_STONE_POWER = 50;
		/// <summary>
		/// Start value matches a legacy 0x4000-byte image; verifyData resets it to the chosen
		/// layout's file size minus 2.
		/// </summary>
		private int CHECKSUM_OFFSET = 16382;

		private int NUM_TEMPERATURES = 2;
		private int NUM_TEMPERATURE_OFFSETS = 2;
		private int NUM_EVENTS = 6;
		private int NUM_COOK_MODES = 4;
		private int NUM_RECIPES_PER_GROUP = 16;
		/// <summary>
		/// Stays 16 even when the HHD revision drops NUM_RECIPES_PER_GROUP to 8, so card slots keep
		/// a 16-per-group stride and only the first 8 slots of each group are read.
		/// </summary>
		private int NUM_RECIPES_PER_GROUP_FILE = 16;
		private int NUM_GROUPS = 16;

		// System Variables, most are defaults initially. 
		// They'll be adjusted later based on the feature setting.
		private int _recipeEventSize = 4;
		/// <summary>
		/// Bytes of step text that follow each event's 4 data bytes in the message layouts.
		/// </summary>
		private int _recipeInstructionSize = 32;
		/// <summary>
		/// Used as the number of bytes extractIconName reads, while group icon slots are spaced
		/// twice this (512 bytes) apart.
		/// </summary>
		private int _iconPathSize = 256;
		private int _iconLocationOffset = 0; // Used to scale the icon location for the different layouts.
		private int _recipeEventsSize = 32;
		private int _groupIconsOffset = 0;
		private int _groupNamesOffset = 0x2020;
		private int _recipeNamesOffset = 0x2120;
		private int _fileSize = 0x4000;
		private int SMARTCARD_ARRAY_SIZE = 0x4000;

		// Feature lookup tables
		Dictionary<int, int> _recipeEventSizeMap = new Dictionary<int, int>();
		Dictionary<int, int> _recipeEventsSizeMap = new Dictionary<int, int>();
		Dictionary<int, int> _groupIconsOffsetMap = new Dictionary<int, int>();
		Dictionary<int, int> _groupNamesOffsetMap = new Dictionary<int, int>();
		Dictionary<int, int> _recipeNamesOffsetMap = new Dictionary<int, int>();
		Dictionary<int, int> _headerOffsetMap = new Dictionary<int, int>();
		Dictionary<int, int> _fileSizeMap = new Dictionary<int, int>();

		public EncoreOvenDecoder(OvenRevision revision) : base()
		{
			_revision = revision;
			_ovenType = OvenType.Encore;
			_ovenFeatureOffset = 0x07;
			_recipesOffset = RECIPE_OFFSET;
			_groupNamesOffset = 0x2020;
			_recipeNamesOffset = 0x2120;

			// HHD cards carry 8 recipes per group, 4 events and no temperature offsets, and
			// getRecipeEvents also skips the wave mode for them.
			if (_revision.RevisionID == "HHD")
			{
				NUM_RECIPES_PER_GROUP = 8;
				NUM_EVENTS = 4;
				NUM_TEMPERATURE_OFFSETS = 0;
			}

			/*
			 * Initialize the new Feature lookup tables.
			 */

			// Legacy Version
			_recipeEventSizeMap[BaseOvenDecoder.Legacy] = _recipeEventSize;
			_recipeEventsSizeMap[BaseOvenDecoder.Legacy] = _recipeEventsSize;
			_groupIconsOffsetMap[BaseOvenDecoder.Legacy] = 0;
			_groupNamesOffsetMap[BaseOvenDecoder.Legacy] = _groupNamesOffset;
			_recipeNamesOffsetMap[BaseOvenDecoder.Legacy] = _recipeNamesOffset;
			_fileSizeMap[BaseOvenDecoder.Legacy] = _fileSize;

			// Event Msgs
			_recipeEventSizeMap[BaseOvenDecoder.EventMsgs] = _recipeEventSize + _recipeInstructionSize;
			// Each event takes 4 + 32 = 36 bytes, so 2 cook-time bytes plus 6 events use 218 of
			// the 224-byte record; the legacy 32-byte record fits 2 + 6 * 4 = 26.
			_recipeEventsSizeMap[BaseOvenDecoder.EventMsgs] = 224;
			_groupIconsOffsetMap[BaseOvenDecoder.EventMsgs] = 0x00000;
			_groupNamesOffsetMap[BaseOvenDecoder.EventMsgs] = 0x0E020;
			_recipeNamesOffsetMap[BaseOvenDecoder.EventMsgs] = 0x0E120;
			_fileSizeMap[BaseOvenDecoder.EventMsgs] = 0xF230; // 62000

			// Icons
			_recipeEventSizeMap[BaseOvenDecoder.Icons] = _recipeEventSize;
			// 544 is 32 bytes of cook time and events plus a 512-byte icon slot at the end of the
			// record, which processRecipes reaches by backing off _iconLocationOffset.
			_recipeEventsSizeMap[BaseOvenDecoder.Icons] = 544;
			_groupIconsOffsetMap[BaseOvenDecoder.Icons] = 0x22820;
			_groupNamesOffsetMap[BaseOvenDecoder.Icons] = 0x25020;
			_recipeNamesOffsetMap[BaseOvenDecoder.Icons] = 0x25120;
			_fileSizeMap[BaseOvenDecoder.Icons] = 0x27000;

			// Event Msgs and Icons
			_recipeEventSizeMap[BaseOvenDecoder.EventMsgsIcons] = _recipeEventSize + _recipeInstructionSize;
			// 736 is the 224-byte message record plus the same 512-byte icon slot.
			_recipeEventsSizeMap[BaseOvenDecoder.EventMsgsIcons] = 736;
			_groupIconsOffsetMap[BaseOvenDecoder.EventMsgsIcons] = 0x2E820;
			_groupNamesOffsetMap[BaseOvenDecoder.EventMsgsIcons] = 0x31020;
			_recipeNamesOffsetMap[BaseOvenDecoder.EventMsgsIcons] = 0x31120;
			_fileSizeMap[BaseOvenDecoder.EventMsgsIcons] = 0x33000;
		}

		protected override void verifyMenu(MenuMemento menu)
		{
			// Only the first recipe of the first group is checked.
			RecipeMemento recipeNow = menu.Items[0].Items[0].Recipe;
			verifyRecipe(recipeNow);
		}

		protected override void verifyData()
		{
			this._feature = menuFeature();
			
			// Set the feature specific fields based upon the feature.
			switch (FileSize)
			{ 
				case 0x4000:		// 16384
					_feature = BaseOvenDecoder.Legacy;
					break;
				case 0xF230:		// 62000
					_feature = BaseOvenDecoder.EventMsgs;
					break;
				case 0x27000:		// 159744
					_feature = BaseOvenDecoder.Icons;
					_iconLocationOffset = 512;
					break;
				case 0x33000:	    // 208896
					_feature = BaseOvenDecoder.EventMsgsIcons;
					_iconLocationOffset = 512;
					break;
				default:
					_feature = BaseOvenDecoder.Legacy;
					break;
			}

			// Every case of the switch sets one of the four keys added in the constructor, and
			// unknown sizes fall back to Legacy, so these lookups always find an entry.
			_recipeEventSize = _recipeEventSizeMap[_feature];
			_recipeEventsSize = _recipeEventsSizeMap[_feature];
			_groupIconsOffset = _groupIconsOffsetMap[_feature];
			_groupNamesOffset = _groupNamesOffsetMap[_feature];
			_recipeNamesOffset = _recipeNamesOffsetMap[_feature];
			// For example, the 0x33000-byte layout puts the checksum at 0x32FFE.
			CHECKSUM_OFFSET = _fileSizeMap[_feature] - 2;

			int lowestCookTemp, highestCookTemp;

			try
			{
				lowestCookTemp = _revision.LowestCookTemperatureEntry().Fahrenheit;
				highestCookTemp = _revision.HighestCookTemperatureEntry().Fahrenheit;

				// The first set point sits at bytes 20–21 and must lie within the revision's
				// lowest to highest cook temperature.
				int setPoint = DecoderUtils.getInverseTemperatureValue(OVEN_SET_POINT_OFFSET, _smartCardArray);

				if ((setPoint < lowestCookTemp) || (setPoint > highestCookTemp))
					throw new Exception("Unexpected data on card.  Please verify that the card matches the currently selected oven.");
			}
			catch (Exception)
			{
				// Any failure in the block, including missing revision entries or a read error,
				// comes out as this one message.
				throw new Exception("Unexpected data on card.  Please verify that the card matches the currently selected oven.");
			}
		}

		protected override MenuMemento WriteMenuMemento()
		{
			MenuMemento returnMenu = new MenuMemento();
			returnMenu.OvenCapability = (MenuMemento.MenuMementoType)_feature;

			// lets first get the cook and offset temperatures
			for (int x = 0; x < NUM_TEMPERATURES; x++)
			{
				// Two set points at bytes 20 and 22 are snapped to the nearest cook temperature
				// the revision allows.
				int setpoint = DecoderUtils.getInverseTemperatureValue(OVEN_SET_POINT_OFFSET + (x * 2), _smartCardArray);
				returnMenu.CookTemps.Add(_revision.NearestCookTemperatureEntry(Temperature.InFahrenheit(setpoint)));
			}

			for (int x = 0; x < NUM_TEMPERATURE_OFFSETS; x++)
			{
				// Offsets at bytes 24 and 26 use the Encore-specific decoding; HHD reads none.
				int offsetpoint = DecoderUtils.getInverseTemperatureValue_Encore(OVEN_TEMPERATURE_OFFSET_OFFSET + (x * 2), _smartCardArray);
				returnMenu.TemperatureOffsets.Add(_revision.NearestTemperatureOffsetTemperatureEntry(Temperature.InFahrenheit(offsetpoint)));
			}

			returnMenu.Stone = isMenuSetForStone(_smartCardArray);

			// Build the icon table if necessary.
			List<string> groupIconNames = new List<string>();
			// Only the Icons and EventMsgsIcons layouts carry a group icon table, with one
			// 512-byte UTF-16 slot per group.
			if (_feature > BaseOvenDecoder.EventMsgs)
			{
				for (int i = 0; i < NUM_GROUPS; i++)
				{
					// Group i's icon starts at _groupIconsOffset + i * 512.
					string iconNameValue = extractIconName(_groupIconsOffset + i * 2 * _iconPathSize);
					groupIconNames.Add(iconNameValue);
				}
			}

			String[] groupNames = DecoderUtils.getNamesArray(NUM_GROUPS, _ovenType, _groupNamesOffset, _smartCardArray);
			// 256 names cover 16 groups of 16 slots each, which matches the grpCnt * 16 +
			// recipeCnt indexing in processRecipes.
			String[] recipeNames = DecoderUtils.getNamesArray(256, _ovenType, _recipeNamesOffset, _smartCardArray);

			int groupCnt = 0;
			foreach (String groupName in groupNames)
			{
				ItemMemento eachGroup = new ItemMemento();
				eachGroup.Name = groupName;
				eachGroup.DisplayNames = DecoderUtils.BuildDisplayNameList(groupName, _revision);
				if (_feature > BaseOvenDecoder.EventMsgs)
				{
					eachGroup.Icon = groupIconNames[groupCnt];
				}
				// now deal with the recipes for this group
				processRecipes(eachGroup, groupCnt, recipeNames);
				returnMenu.Items.Add(eachGroup);
				
				groupCnt++;
			}
			return returnMenu;
		}

		private bool isMenuSetForStone(byte[] smartCardArray)
		{
			// Byte 30 holds the IR power split: 70 means stone, 50 means no stone, and any other
			// value throws.
			byte ocPowerLevel = smartCardArray[IR_PERCENT_OFFSET];

			if (ocPowerLevel == STONE_POWER)
			{
				return true;
			}
			else if (ocPowerLevel == NO_STONE_POWER)
			{
				return false;
			}
			else
				throw new Exception("Unsupported IR power distribution: " + ocPowerLevel + ". This menu appears to be corrupted or is not supported.");
		}

		protected string extractIconName(int offset)
		{
			byte[] temp = ByteUtils.populateBuffer(_iconPathSize, 0);
			bool storeIconName = true;
			// Starts at 0xFF so that a zero first byte cannot count as the second byte of a double
			// zero.
			byte previous = 0xFF;
			for (int i = 0; i < _iconPathSize; ++i)
			{
				byte localByte = _smartCardArray[offset++];

				// Stop storing icon name when we see the first Null after a non-null.
				if (storeIconName)
				{
					// Zero and newline bytes are not copied and stay zero in temp; copying stops
					// at the first two zero bytes in a row, e.g. 'B', 0, 0, 0 stops at the second
					// zero, yet the loop still reads all 256 bytes.
					if (localByte != 0x00 && localByte != 10)
					{
						temp[i] = localByte;
					}
					else
					{
						if (previous == 0x00 && localByte == 0x00)
						{
							storeIconName = false;
						}
					}
				}
				previous = localByte;
			}
			// The buffer is read as UTF-16 little-endian and converted to ASCII, where characters
			// outside ASCII become '?', and the padding nulls are then trimmed.
			byte[] asciiBytes = Encoding.Convert(Encoding.Unicode, Encoding.ASCII, temp);
			string iconName = Encoding.Default.GetString(asciiBytes);
			iconName = iconName.Trim('\0');

			return iconName;
		}

		private void processRecipes(ItemMemento grpMemento, int grpCnt, String[] recipeNames)
		{
			for (int recipeCnt = 0; recipeCnt < NUM_RECIPES_PER_GROUP; recipeCnt++)
			{
				// For example, group 2, recipe 3 reads slot 2 * 16 + 3 = 35.
				int offsetCnt = grpCnt * (NUM_RECIPES_PER_GROUP_FILE) + recipeCnt;

				RecipeMemento recipeMemento = new RecipeMemento();
				recipeMemento.Name = recipeNames[offsetCnt];
				recipeMemento.CookTime = getCookTime(offsetCnt);

				// Extract the Icon information for the Recipe.
				if (_feature > BaseOvenDecoder.EventMsgs)
				{
					// The start of the next record minus 512 gives the last 512 bytes of this
					// record; for record 0 in the Icons layout that is 32 + 544 − 512 = 64.
					int computedIconOffset = _recipesOffset + (offsetCnt + 1) * (_recipeEventsSize);
					int iconOffset = computedIconOffset - _iconLocationOffset;
					recipeMemento.Icon = extractIconName(iconOffset);
				}
				recipeMemento.EventArray = getRecipeEvents(offsetCnt);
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

				ItemMemento item = new ItemMemento();
				item.Name = recipeNames[offsetCnt];
				item.DisplayNames = DecoderUtils.BuildDisplayNameList(item.Name, _revision);
				item.Recipe = recipeMemento;
				grpMemento.Items.Add(item);
			}
		}

		private EventMemento[] getRecipeEvents(int recipeCnt)
		{

			EventMemento[] retval = new EventMemento[NUM_EVENTS];
			// The +2 skips the two cook-time bytes at the start of the record.
			int calcOffset = ((_recipesOffset) + (recipeCnt * (_recipeEventsSize)) + 2);

			for (int j = 0; j < NUM_EVENTS; j++)
			{
				// first get the modes from the card
				int[] cookModes = new int[NUM_COOK_MODES];

				for (int i = 0; i < NUM_COOK_MODES; i++)
					cookModes[i] = _smartCardArray[calcOffset++];

				EventMemento myEvent = new EventMemento();
				// Of the four event bytes, [0] is percent time, [1] is air power and [3] is wave
				// power; [2] is read but not used.
				myEvent.PercentTime = cookModes[0];
				CookModeMemento air = new CookModeMemento();
				air.Type = "AIR";
				air.PercentPower = cookModes[1];
				myEvent.CookModes.Add(air);

				if (_revision.RevisionID != "HHD")
				{
					CookModeMemento wave = new CookModeMemento();
					wave.Type = "WAVE";
					wave.PercentPower = cookModes[3];
					myEvent.CookModes.Add(wave);
				}

				// The step text follows the event's 4 bytes, and all 32 bytes are read even after
				// the terminator, so calcOffset lands on the next event.
				if ((_feature == BaseOvenDecoder.EventMsgs) || (BaseOvenDecoder.EventMsgsIcons == _feature))
				{
					// Display Msgs for user on each Recipe STEP (utf-8)
					byte[] temp = ByteUtils.populateBuffer(_recipeInstructionSize, 0);
					bool keep = true;
					for (int i = 0; i < _recipeInstructionSize; i++)
					{
						// Handle chars past NULL that indicate past end of string.

						byte currByte = _smartCardArray[calcOffset++];
						if (keep)
						{
							if (currByte != 0x00 && currByte != 10)
							{
								temp[i] = currByte;
							}
							else if (currByte == 0x00)
							{
								keep = false;
							}
						}
					}
					// Encoding.Default depends on the platform: the ANSI code page on .NET
					// Framework, UTF-8 on .NET Core.
					myEvent.Instruction = Encoding.Default.GetString(temp);
					myEvent.Instruction = myEvent.Instruction.Trim('\0');
				}

				retval[j] = myEvent;
			}

			return retval;
		}

		private int getCookTime(int recipeCnt)
		{
			byte[] temp = new byte[2];

			int calcOffset = ((_recipesOffset) + (recipeCnt * (_recipeEventsSize)));
			// The first card byte goes into temp[1] and the second into temp[0], which is the
			// reverse of the order in getCRC16CheckSum.
			temp[1] = _smartCardArray[calcOffset++];
			temp[0] = _smartCardArray[calcOffset];

			int readValue = ByteUtils.getIntFromBytes(temp);

			 // The stored value packs minutes * 100 + seconds, so 130 gives 1 minute 30 seconds,
			 // which is 90 seconds.
			 int minutes = readValue / 100;
            int seconds = readValue % 100;

            int cookTimeAsSeconds = minutes * 60 + seconds;
				
            return cookTimeAsSeconds;
		}

		private int getCRC16CheckSum()
		{
			byte[] temp = new byte[2];

			int calcOffset = CHECKSUM_OFFSET;
			// The two checksum bytes are copied in card order.
			temp[0] = _smartCardArray[calcOffset++];
			temp[1] = _smartCardArray[calcOffset];

			int readValue = ByteUtils.getIntFromBytes(temp);

			return readValue;
		}
	}
}
