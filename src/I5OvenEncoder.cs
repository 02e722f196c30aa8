/*
 * Encodes a menu into an I5 card image in one of two layouts, chosen by revision type: strictI5 at
 * 32768 bytes and Multi at 16384 bytes. buildSmartcardArray blanks the instance buffers and walks
 * groups, their items and each item's events. That fills the recipe, recipe-name, group-name and
 * set-point buffers, which are copied to fixed offsets in a card pre-filled with 1, and a CRC made
 * with CRCTool's CRC16_XMODEM mode over the same buffers is stored at the end.
 * buildOvenConnectArray builds that card, derives a header checksum from it with
 * EncoderUtils.twosComplement, and lays the header and the same buffers 64 bytes further on. The
 * buffers are shared instance state, so the CRC is only right after the menu has been processed.
 */
using System;
using System.Collections.Generic;

using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Memento;
using ChefCommPlus.Measures;
using ChefCommPlus.Utilities;

namespace ChefCommPlus.Device
{
	public class I5OvenEncoder : OvenConnectCompatibleEncoder
    {
        private byte[] _recipesArray;
		private byte[] _recipeNamesArray;
		private byte[] _groupNamesArray;
		/// <summary>
		/// Strict I5 keeps one two-byte set point; Multi keeps up to four, two bytes each.
		/// </summary>
		private byte[] _ovenSetPointArrayi5 = new byte[2];
        private byte[] _ovenSetPointArrayi5Multi = new byte[8];
		private byte[] _crc16ChecksumArray = new byte[2];

		/// <summary>
		/// Used as ten groups of ten item slots; the buffer sizes below multiply it by 10.
		/// </summary>
		private static int MAX_RECIPES = 10;
        private static int CHECKSUM_ARRAY_SIZE = 32766;
        private static int SMARTCARD_ARRAY_SIZE = 32768;

		public I5OvenEncoder(OvenRevision revision, bool OvenConnect)
			:base(revision, OvenConnect)
        {
			// Sized for 100 recipe names and 10 group names at 80 bytes each; strictI5 gets 17000
			// recipe bytes (100 × 170), and other revisions get 16384.
			_recipeNamesArray = ByteUtils.populateBufferWithBlanks(MAX_RECIPES * 10 * 80);
			_groupNamesArray = ByteUtils.populateBufferWithBlanks(10 * 80);

			if (_revisionType == OvenRevision.RevisionType.strictI5)
				_recipesArray = ByteUtils.populateBufferWithBlanks(MAX_RECIPES * 10 * 170);
			else
                _recipesArray = ByteUtils.populateBufferWithBlanks(16384);
        }

		private void processi5Menu(MenuMemento myMenu)
		{
			int numGroups = 0;
			IList<ItemMemento> groups = myMenu.Items;
            foreach (ItemMemento mygroup in groups)
            {
                processGroup(mygroup, numGroups);
                ++numGroups;
            }

			// The set point is written after all groups; strict I5 uses only the menu's single
			// CookTemp.
			TemperatureTableEntry temp = myMenu.CookTemp;
			setOvenSetPoint_i5(temp.Fahrenheit);
		}

        private void processi5MultiMenu(MenuMemento myMenu)
        {
			int numGroups = 0;
			IList<ItemMemento> groups = myMenu.Items;
            foreach (ItemMemento mygroup in groups)
            {
                processGroup(mygroup, numGroups);
                ++numGroups;
            }

            setOvenSetPoint_i5Multi(myMenu.CookTemps);
        }
        
		/// <summary>
		/// numGroups is the group's zero-based index. The group owns recipe slots index * 10
		/// through index * 10 + 9, so an eleventh item lands in the next group's first slot.
		/// Example: group 2, item 3 goes to slot 23, at byte 23 * 34 = 782 of the recipe buffer.
		/// </summary>
		private void processGroup(ItemMemento group, int numGroups)
		{
			int recipeStart = (numGroups * 10);
            List<string> groupDisplayNames = group.DisplayNames;
            string groupDisplayString = EncoderUtils.BuildDisplayNameString(groupDisplayNames, _revision);
            byte[] groupNameBytes = ByteUtils.setStringToAsciiBytesI5(groupDisplayString, 16, 32);
            groupNameBytes.CopyTo(_groupNamesArray, (numGroups * groupNameBytes.Length));

            List<ItemMemento> recipes = group.Items;
            int numRecipesInGroup = 0;
            foreach (ItemMemento recipe in recipes)
            {
                byte[] recipeArray = processRecipe(recipe);

                List<string> recipeDisplayNames = recipe.DisplayNames;
                string recipeDisplayString = EncoderUtils.BuildDisplayNameString(recipeDisplayNames, _revision);
                byte[] recipeNameBytes = ByteUtils.setStringToAsciiBytesI5(recipeDisplayString, 16, 32);

                int recipeNum = numRecipesInGroup + recipeStart;

                recipeArray.CopyTo(_recipesArray, (recipeNum * recipeArray.Length));
                recipeNameBytes.CopyTo(_recipeNamesArray, (recipeNum * recipeNameBytes.Length));

                ++numRecipesInGroup;
			}
		}

        /// <summary>
        /// A recipe is 34 bytes: up to eight 4-byte events in bytes 0 to 31, then the cook time in
        /// bytes 32 and 33. A ninth event would start at byte 32 with only two bytes left, so
        /// CopyTo throws ArgumentException. Event bytes that are not used stay zero.
        /// </summary>
        private byte[] processRecipe(ItemMemento recipe)
		{
            byte[] oneRecipe = new byte[34];
            RecipeMemento recipeMemento = recipe.Recipe;
            IList<EventMemento> events = recipeMemento.Events;

            int i = 0;
            foreach (EventMemento anEvent in events)
            {
                byte[] eventArray = processEvent(anEvent);
                eventArray.CopyTo(oneRecipe, i * eventArray.Length);
                ++i;
            }

            int cookTime = recipeMemento.CookTime;
            int seconds = cookTime % 60;
            int minutes = cookTime / 60;
            // The time is stored as minutes * 100 + seconds, not as total seconds: 150 s becomes 2
            // * 100 + 30 = 230.
            int intCookTime = minutes * 100 + seconds;

            byte[] cookTimeBytes = ByteUtils.setNBytes(2, intCookTime);
            // The two bytes from setNBytes go in swapped order, as with the set points below.
            oneRecipe[32] = cookTimeBytes[1];
            oneRecipe[33] = cookTimeBytes[0];
            return oneRecipe;
		}

		/// <summary>
		/// Byte 0 is percent time, 1 top air, 2 bottom air and 3 wave. Any other type, such as
		/// "AIR", is ignored and leaves its byte zero; if a type repeats, the last one wins.
		/// </summary>
		private byte[] processEvent(EventMemento myEvent)
		{
			byte[] eventArray = new byte[4];

			eventArray[0] = ByteUtils.setOneByte(myEvent.PercentTime);

            IList<CookModeMemento> cookEnergies = myEvent.CookModes;
			foreach (CookModeMemento energy in cookEnergies)
			{
				switch(energy.Type)
				{
					case "TOPAIR":
						eventArray[1] = ByteUtils.setOneByte(energy.PercentPower);
						break;
					case "BOTTOMAIR":
						eventArray[2] = ByteUtils.setOneByte(energy.PercentPower);
						break;
					case "WAVE":
						eventArray[3] = ByteUtils.setOneByte(energy.PercentPower);
						break;
				}
			}

			return eventArray;
		}

		private void setOvenSetPoint_i5(int ovenTemp)
		{
            byte[] temp = ByteUtils.setNBytes(2, ovenTemp);
			_ovenSetPointArrayi5[0] = temp[1];
			_ovenSetPointArrayi5[1] = temp[0];
		}

        /// <summary>
        /// Each temperature takes two slots of the 8-byte buffer, so a fifth temperature throws
        /// IndexOutOfRangeException. Slots without a temperature keep the zeros from the reset in
        /// buildSmartcardArray.
        /// </summary>
        private void setOvenSetPoint_i5Multi(IList<TemperatureTableEntry> ovenTemps)
        {
            int i = -1;
            foreach (TemperatureTableEntry temp in ovenTemps)
            {
                byte[] tempbytes = ByteUtils.setNBytes(2, temp.Fahrenheit);
                ++i;
                _ovenSetPointArrayi5Multi[i] = tempbytes[1];
                ++i;
                _ovenSetPointArrayi5Multi[i] = tempbytes[0];
            }
        }

		/// <summary>
		/// Reads the instance buffers as they stand, so it must follow the menu processing in
		/// buildSmartcardArray.
		/// </summary>
		private void setCRC16CheckSum()
		{
			CRCTool myTool = new CRCTool();
			myTool.Init(CRCTool.CRCCode.CRC16_XMODEM);
			byte[] val;
			if (_revisionType == OvenRevision.RevisionType.strictI5)
				val = buildCheckSumArray_i5();
			else
				val = buildCheckSumArray_i5Multi();

			ulong crc = myTool.crctablefast(val);
			_crc16ChecksumArray = ByteUtils.setNBytes(2, (int)crc);
		}

		private byte[] buildCheckSumArray_i5()
		{
			// 32766 is the card size minus the two CRC bytes. These offsets and the fill of 1 must
			// match buildSmartcardArray or the stored CRC will not describe the card.
			byte[] myCheckSumArray = ByteUtils.populateBuffer(CHECKSUM_ARRAY_SIZE, 1);
			_recipesArray.CopyTo(myCheckSumArray,0);
			_recipeNamesArray.CopyTo(myCheckSumArray, 20480);
			_groupNamesArray.CopyTo(myCheckSumArray, 28672);
			_ovenSetPointArrayi5.CopyTo(myCheckSumArray, 32512);
			return myCheckSumArray;
		}

		private byte[] buildCheckSumArray_i5Multi()
		{
			// This input is zero-filled and spans the whole 16384-byte card. The recipe buffer
			// covers all of it, so its last two bytes go into the CRC as they stand before the CRC
			// is written there.
			byte[] myCheckSumArray = new byte[16384];
            _recipesArray.CopyTo(myCheckSumArray,0);
            _recipeNamesArray.CopyTo(myCheckSumArray, 6864);
            _groupNamesArray.CopyTo(myCheckSumArray, 10240);
            _ovenSetPointArrayi5Multi.CopyTo(myCheckSumArray, 16272);
            return myCheckSumArray;
		}

		protected override void processOvenConnectHeader(byte ovenConnectMenuCheckSum)
		{
			processOvenConnectHeader(ovenConnectMenuCheckSum, "I5");
		}

		public override byte[] buildOvenConnectArray()
		{
			// Building the card also reprocesses the menu and refreshes every buffer that is
			// copied below.
			byte[] smartCardArray = buildSmartcardArray();
			byte checkSum = EncoderUtils.twosComplement(smartCardArray);
			processOvenConnectHeader(checkSum);

			byte[] ovenConnectArray;

			// Each fixed offset here is the card offset plus 64 (20544 = 20480 + 64, 32830 = 32766
			// + 64, and likewise for Multi), so the offsets match only while the header is 64
			// bytes.
			if (_revisionType == OvenRevision.RevisionType.strictI5)
			{
				ovenConnectArray = ByteUtils.populateBuffer((SMARTCARD_ARRAY_SIZE + OVENCONNECTHEADER_ARRAY_SIZE), 1);
				_ovenConnectHeader.CopyTo(ovenConnectArray, 0);
				_recipesArray.CopyTo(ovenConnectArray, OVENCONNECTHEADER_ARRAY_SIZE);
				_recipeNamesArray.CopyTo(ovenConnectArray, 20544);
				_groupNamesArray.CopyTo(ovenConnectArray, 28736);
				_ovenSetPointArrayi5.CopyTo(ovenConnectArray, 32576);
				setCRC16CheckSum();
				_crc16ChecksumArray.CopyTo(ovenConnectArray, 32830);
			}
            else if (_revisionType == OvenRevision.RevisionType.Multi)
            {
                ovenConnectArray = ByteUtils.populateBuffer((16384 + OVENCONNECTHEADER_ARRAY_SIZE), 1);
                _ovenConnectHeader.CopyTo(ovenConnectArray, 0);
                _recipesArray.CopyTo(ovenConnectArray, OVENCONNECTHEADER_ARRAY_SIZE);
				_recipeNamesArray.CopyTo(ovenConnectArray, 6928);
				_groupNamesArray.CopyTo(ovenConnectArray, 10304);
				_ovenSetPointArrayi5Multi.CopyTo(ovenConnectArray, 16336);
				setCRC16CheckSum();
                _crc16ChecksumArray.CopyTo(ovenConnectArray, 16446);
            }
			else
			{
				throw new Exception("Unknown oven revision: " + _revisionType.ToString());
			}

			return ovenConnectArray;
		}

		
		public override byte[] buildSmartcardArray()
		{
			byte[] smartCardArray;
			// Blank again, so nothing of an earlier menu on this encoder stays.
			_recipesArray = ByteUtils.populateBufferWithBlanks(_recipesArray.Length);
			_recipeNamesArray = ByteUtils.populateBufferWithBlanks(_recipeNamesArray.Length);
			_groupNamesArray = ByteUtils.populateBufferWithBlanks(_groupNamesArray.Length);
			// The Multi set points are reset as well, so a menu with fewer temperatures leaves
			// zeros instead of values from an earlier menu.
			_ovenSetPointArrayi5Multi = new byte[8];

			if (_revisionType == OvenRevision.RevisionType.strictI5)
			{
				smartCardArray = ByteUtils.populateBuffer(SMARTCARD_ARRAY_SIZE, 1);
			
				processi5Menu(_menu);

				_recipesArray.CopyTo(smartCardArray,0);
				_recipeNamesArray.CopyTo(smartCardArray, 20480);
				_groupNamesArray.CopyTo(smartCardArray, 28672);
				_ovenSetPointArrayi5.CopyTo(smartCardArray, 32512);
				setCRC16CheckSum();
				_crc16ChecksumArray.CopyTo(smartCardArray, 32766);
			}
			else if (_revisionType == OvenRevision.RevisionType.Multi)
            {
				// The 1 fill is replaced by the 16384-byte blank recipe buffer copied at offset 0,
				// which spans the whole card; names, groups and set points then overwrite their
				// own ranges.
				smartCardArray = ByteUtils.populateBuffer(16384, 1);

                processi5MultiMenu(_menu);

                _recipesArray.CopyTo(smartCardArray,0);
                _recipeNamesArray.CopyTo(smartCardArray, 6864);
                _groupNamesArray.CopyTo(smartCardArray, 10240);
                _ovenSetPointArrayi5Multi.CopyTo(smartCardArray, 16272);
				setCRC16CheckSum();
                _crc16ChecksumArray.CopyTo(smartCardArray, 16382);
            }
			else
			{
				// Other revisions get a card of 1s with no menu content and no CRC.
				smartCardArray = ByteUtils.populateBuffer(SMARTCARD_ARRAY_SIZE, 1);	
			}
            return smartCardArray;
		}

    }
}
