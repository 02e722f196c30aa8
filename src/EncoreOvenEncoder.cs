/*
 * Builds a complete menu image for this oven family as one byte array: a header, fixed-size recipe
 * records, group icon paths, group names, recipe names and a trailing CRC-16. buildMenuArray
 * drives the work. SetupOffsetsArrays reads the menu's capability into _feature and picks that
 * feature's record sizes, section offsets and total size from maps the constructor fills.
 * processMenu then walks groups and recipes, filling the section buffers through processGroup,
 * processRecipe and processEvent. The buffers are copied into the payload at their offsets and the
 * checksum is written last, so SetupOffsetsArrays must run before any buffer is filled.
 */
using System;
using ChefCommPlus.Memento;
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Utilities;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace ChefCommPlus.Device
{
    class EncoreOvenEncoder : RevisedOvenConnectCompatibleEncoder
    {
        /// <summary>
        /// Per instance, so the constructor's change for an "HHD" revision stays with that encoder.
        /// </summary>
        private OvenType OVEN_TYPE = OvenType.SPECIAL_APPLICATION;
        
        private string OVEN_MODEL = "En";
        
        private static int RECIPES_ARRAY_SIZE = 8192;

        /// <summary>
        /// Sixteen groups of 512 bytes each give the 8192-byte group icon section, which sits
        /// between two 2048-byte fills in the icon-capable layouts.
        /// </summary>
        private static int MAX_GROUPS = 16;
        private static int GROUP_ICONS_AUDIO_SIZE = 512;
        private static int GROUP_NAMES_ARRAY_SIZE = 256;
        private static int RECIPE_NAMES_ARRAY_SIZE = 4096;

        /// <summary>
        /// Each group owns 16 consecutive recipe slots, so a recipe's slot is group index * 16 +
        /// recipe index, giving 256 slots in all.
        /// </summary>
        private static int MAX_RECIPES = 16;
        private static UInt16 NUM_QUANTITIES_PER_ITEM;

        private static UInt16 NUM_TEMPERATURES = 2;
        private static UInt16 NUM_GROUPS_PER_TEMP = 8;
        private static UInt16 NUM_ITEMS_PER_GROUP = 32;

        /// <summary>
        /// Recipe records start right after the 32 header bytes; for Legacy, 256 slots * 32 bytes +
        /// 32 = 8224, which is exactly the Legacy group names offset.
        /// </summary>
        private static int RECIPE_OFFSET = 32;
        /// <summary>
        /// These defaults suit a 16384-byte file; SetupOffsetsArrays resets both to the chosen file
        /// size minus 2, so the CRC covers everything but its own two bytes.
        /// </summary>
        private int CHECKSUM_ARRAY_SIZE = 16382;
        private int CHECKSUM_OFFSET = 16382;

        private static int SMARTCARD_ARRAY_SIZE = 16384;

        /// <summary>
        /// Section buffers are rebuilt by SetupOffsetsArrays on every build, then filled by
        /// processMenu and copied into the payload.
        /// </summary>
        private byte[] _recipesArray;
        private byte[] _groupIconsArray;
        private byte[] _groupNamesArray;
        private byte[] _recipeNamesArray;

        private int _feature = Legacy;

        private int _recipeEventSize = 4;
        /// <summary>
        /// Instruction text takes the last 32 bytes of an event record, so it fits only in the
        /// 36-byte records, after the 4 fixed event bytes.
        /// </summary>
        private int _recipeInstructionSize = 32;

        private int _iconPathSize = 256;
        /// <summary>
        /// A recipe's icon path fills the last 512 bytes of its record, which is 256 ASCII
        /// characters widened to UTF-16.
        /// </summary>
        private int _iconLocationOffset = 512;
        
        private int _recipeEventsSize = 32;

        private int _groupIconsOffset = 0;
        private int _groupNamesOffset = 8224;
        private int _recipeNamesOffset = 8480;
        
        private int _fileSize = 16384;

        /// <summary>
        /// Each map is keyed by feature value and holds one layout figure; SetupOffsetsArrays
        /// copies the current feature's entries into the working fields.
        /// </summary>
        private Dictionary<int, int> _recipeEventSizeMap = new Dictionary<int, int>();
        private Dictionary<int, int> _recipeEventsSizeMap = new Dictionary<int, int>();
        private Dictionary<int, int> _groupIconsOffsetMap = new Dictionary<int, int>();
        private Dictionary<int, int> _groupNamesOffsetMap = new Dictionary<int, int>();
        private Dictionary<int, int> _recipeNamesOffsetMap = new Dictionary<int, int>();
        private Dictionary<int, int> _headerOffsetMap = new Dictionary<int, int>();
        private Dictionary<int, int> _fileSizeMap = new Dictionary<int, int>();

        
        private byte[] _crc16ChecksumArray = new byte[2];
		
        public EncoreOvenEncoder(OvenRevision revision) : base(revision)
        {
            if ("HHD".Equals(revision.RevisionID))
            {
                this.OVEN_MODEL = "Hd";
                OVEN_TYPE = OvenType.ERD_HIGH_HEAT_DIRECT;
            }

            // Legacy entries copy the field initializers, which have already run when the
            // constructor body starts.
            this._recipeEventSizeMap[Legacy] = _recipeEventSize;
            this._recipeEventsSizeMap[Legacy] = _recipeEventsSize;
            this._groupIconsOffsetMap[Legacy] = _groupIconsOffset;
            this._groupNamesOffsetMap[Legacy] = _groupNamesOffset;
            this._recipeNamesOffsetMap[Legacy] = _recipeNamesOffset;
            this._fileSizeMap[Legacy] = _fileSize;

			this._recipeEventSizeMap[EventMsgs] = 36;
            this._recipeEventsSizeMap[EventMsgs] = 224;
            this._groupIconsOffsetMap[EventMsgs] = 0;
            // 256 slots * 224 bytes + 32 header bytes = 57376, so the group names start right
            // after the last recipe record.
            this._groupNamesOffsetMap[EventMsgs] = 57376;
            this._recipeNamesOffsetMap[EventMsgs] = 57632;
            this._fileSizeMap[EventMsgs] = 62000;

            this._recipeEventSizeMap[Icons] = _recipeEventSize;
            this._recipeEventsSizeMap[Icons] = 544;            
            // Icons layout: 256 * 544 + 32 = 139296, plus a 2048-byte fill gives 141344; icons
            // then take 8192 bytes, and another 2048-byte fill ends at the group names offset of
            // 151584.
            this._groupIconsOffsetMap[Icons] = 141344;
            this._groupNamesOffsetMap[Icons] = 151584;
            this._recipeNamesOffsetMap[Icons] = 151840;
            this._fileSizeMap[Icons] = 159744;

			this._recipeEventSizeMap[EventMsgsIcons] = 36;
            this._recipeEventsSizeMap[EventMsgsIcons] = 736;
            this._groupIconsOffsetMap[EventMsgsIcons] = 190496;
            this._groupNamesOffsetMap[EventMsgsIcons] = 200736;
            this._recipeNamesOffsetMap[EventMsgsIcons] = 200992;
            this._fileSizeMap[EventMsgsIcons] = 208896;
        }       
        
        /// <summary>
        /// Must run before processMenu, because every record size and buffer below depends on
        /// _feature; a capability that is not one of the four map keys makes the dictionary indexer
        /// throw.
        /// </summary>
        private void SetupOffsetsArrays()
        {
            this._feature = (int)this._menu.OvenCapability;
            this._recipeEventSize = this._recipeEventSizeMap[this._feature];
            this._recipeEventsSize = this._recipeEventsSizeMap[this._feature];
            this._groupIconsOffset = this._groupIconsOffsetMap[this._feature];
            this._groupNamesOffset = this._groupNamesOffsetMap[this._feature];
            this._recipeNamesOffset = this._recipeNamesOffsetMap[this._feature];
            SMARTCARD_ARRAY_SIZE = this._fileSizeMap[this._feature];
            this.CHECKSUM_OFFSET = SMARTCARD_ARRAY_SIZE - 2;
            this.CHECKSUM_ARRAY_SIZE = this.CHECKSUM_OFFSET;


            // The recipe buffer is sized to the group names offset; group names are copied into
            // the payload after it, so at any overlapping bytes the names win.
            int recipesArraySize = this._groupNamesOffset;

            this._recipesArray = EncoderUtils.InitializeRecipesArray(recipesArraySize, OVEN_TYPE);
            // The icon buffer is zero-filled, so groups without an icon keep 512 zero bytes in
            // their slot.
            this._groupIconsArray = ByteUtils.populateBuffer(MAX_GROUPS * GROUP_ICONS_AUDIO_SIZE, 0);
            this._groupNamesArray = EncoderUtils.InitializeNamesArray(GROUP_NAMES_ARRAY_SIZE, 0);
            this._recipeNamesArray = EncoderUtils.InitializeNamesArray(RECIPE_NAMES_ARRAY_SIZE, 0);
        }

        protected override int menuFeature()
        {
            return _feature;
        }

        public override UInt16 numGroups()
        {
            return NUM_GROUPS_PER_TEMP;
        }

        public override UInt16 numItemsPerGroup()
        {
            return NUM_ITEMS_PER_GROUP;
        }

        public override UInt16 numQuantitiesPerItem()
        {
            return NUM_QUANTITIES_PER_ITEM; 
        }

        public override UInt16 numTemperatures()
        {
            return NUM_TEMPERATURES;
        }

        /// <summary>
        /// Before the first build, _feature is still Legacy, so this reports 16384 until a menu has
        /// been processed.
        /// </summary>
        public override UInt32 menuSize()
        {
            return (UInt32) this._fileSizeMap[this._feature];
        }

        public override string ovenModel()
        {
            return this.OVEN_MODEL;
        }

        public override UInt32 getVersion()
        {
            return 2;
        }

        public override bool supportsIrPercent()
        {
            return true;
        }

        public override byte irPercent()
        {
            // A stone menu reports 70 percent and any other menu reports 50.
            if (_menu.Stone)
            {
                return 70; 
            }
            else
            {
                return 50;
            }
    }

        /// <summary>
        /// Only the file name is kept and placed under "icons/", e.g. "C:\menus\pizza.png" becomes
        /// "icons/pizza.png", padded to 256 ASCII bytes.
        /// </summary>
        private void writeIconToBuffer(string iconPath, byte[] buffer, int iconOffset)
        {
            String ovenRelativePath = "icons/" + System.IO.Path.GetFileName(iconPath);
            byte[] iconPathBytes = ByteUtils.setStringToAsciiBytesI5(ovenRelativePath, this._iconPathSize, 0);
            // Widening to UTF-16 doubles the 256 bytes to 512, which matches both the recipe icon
            // area and the per-group icon slot.
            byte[] iconPathUnicodeBytes = Encoding.Convert(Encoding.ASCII, Encoding.Unicode, iconPathBytes);
            iconPathUnicodeBytes.CopyTo(buffer, iconOffset);
        }

        /// <summary>
        /// A group's position in the list sets its name slot, its icon slot and its block of 16
        /// recipe slots.
        /// </summary>
        private void processMenu()
        {
            IList<ItemMemento> groups = this._menu.Items;
            int numGroups = 0;
            foreach (ItemMemento group in groups)
            {
                processGroup(group, numGroups);
                ++numGroups;
            }
        }

        private void processGroup(ItemMemento group, int numGroups)
        {
            // For example, the third group (index 2) starts at recipe slot 32.
            int firstRecipeInGroup = numGroups * MAX_RECIPES;

            List<String> groupDisplayNames = group.DisplayNames;
            String groupName = EncoderUtils.BuildDisplayNameString(groupDisplayNames, _revision);
            byte[] groupNameBytes = ByteUtils.setStringToAsciiBytesI5(groupName, 16, 32);
            // Group names are packed back to back using the length of the returned byte array as
            // the slot size.
            groupNameBytes.CopyTo(_groupNamesArray, numGroups * groupNameBytes.Length);

            // Group icons are written only for feature values above EventMsgs, which is the same
            // test buildMenuArray uses before copying the icon buffer.
            if (this._feature > EventMsgs)
            {
                if (!String.IsNullOrEmpty(group.Icon))
                {
                    writeIconToBuffer(group.Icon, _groupIconsArray, numGroups * GROUP_ICONS_AUDIO_SIZE);
                }
            }

            List<ItemMemento> recipes = group.Items;
            int numRecipes = 0;
            foreach (ItemMemento recipe in recipes)
            {
                byte[] recipeArray = processRecipe(recipe);
                List<string> displayNames = recipe.DisplayNames;
                string recipeName = EncoderUtils.BuildDisplayNameString(displayNames, _revision);
                byte[] recipeNameBytes = ByteUtils.setStringToAsciiBytesSOTA(recipeName, 16, 32);
                int recipeOffset = numRecipes + firstRecipeInGroup;
                // Records land at slot * record size; for example, under EventMsgs slot 33 starts
                // at 33 * 224 = 7392 in the buffer, which is 7424 in the payload.
                recipeArray.CopyTo(_recipesArray, recipeOffset * recipeArray.Length);
                recipeNameBytes.CopyTo(_recipeNamesArray, recipeOffset * recipeNameBytes.Length);
                ++numRecipes;
            }
        }

        private byte[] processRecipe(ItemMemento recipe)
        {
            // The record size follows the feature (32, 224, 544 or 736 bytes) and starts zeroed,
            // so unused event space stays zero.
            byte[] recipeBytes = new byte[this._recipeEventsSize];
			RecipeMemento recipeMemento = recipe.Recipe;

			// Cook time is stored as minutes*100 + seconds, e.g. 95 seconds becomes 135; values
			// over 65535 are truncated by the UInt16 cast.
			int totalSeconds = recipeMemento.CookTime;
			int seconds = totalSeconds % 60;
            int minutes = totalSeconds / 60;
            int decimalTime = minutes * 100 + seconds;
            byte[] cookTime = ByteUtils.getBytesFromShortLittleEndian((UInt16)decimalTime);
            cookTime.CopyTo(recipeBytes, 0);
            
            IList<EventMemento> eventList = recipeMemento.Events;
            int numEvents = 0;
            foreach (EventMemento recipeEvent in eventList)
            {
                byte[] recipeEventBytes = processEvent(recipeEvent);
                // Events follow the 2-byte cook time; for example, under EventMsgs the third event
                // starts at 2 + 2 * 36 = 74.
                recipeEventBytes.CopyTo(recipeBytes, 2 + (numEvents * recipeEventBytes.Length));
                ++numEvents;
            }

            if (this._feature > EventMsgs)
            {
                // Only null is tested here, so an empty icon string still writes a path, unlike
                // the null-or-empty test for group icons.
                if (recipe.Icon != null)
                {
                    // The icon area ends the record; for Icons it starts at 544 - 512 = 32.
                    int iconOffset = _recipeEventsSize - this._iconLocationOffset;
                    this.writeIconToBuffer(recipe.Icon, recipeBytes, iconOffset);
                }
            }

            return recipeBytes;
        }

        private byte[] processEvent(EventMemento myEvent)
        {
            // Byte 0 holds the percent of cook time, byte 1 the AIR power, byte 2 the scale flag
            // and byte 3 the WAVE power.
            byte[] eventBytes = new byte[_recipeEventSize];

            int percentTime = myEvent.PercentTime;
            eventBytes[0] = ByteUtils.setOneByte(percentTime);
            
            eventBytes[2] = 0x00; // Default, never scale this event
            
            IList<CookModeMemento> cookModes = myEvent.CookModes;
            // If a cook mode type repeats, the last one's power overwrites the earlier value.
            foreach (CookModeMemento cookMode in cookModes)
            {
                switch (cookMode.Type)
                {
                    case "AIR":
                        eventBytes[1] = ByteUtils.setOneByte(cookMode.PercentPower);
                        break;
                    case "IR":
                        // IR settings abort the whole build, so a menu carrying them cannot be
                        // encoded for this oven.
                        throw new Exception("Incompatible menu. IR is not a valid setting for Encore v2");
                    case "WAVE":
                        eventBytes[3] = ByteUtils.setOneByte(cookMode.PercentPower);
                        break;
                    default:
                        throw new Exception("Unknown cookMode: " + cookMode.Type);
                }
            }

            if (myEvent.Instruction != null && (EventMsgs == this._feature || EventMsgsIcons == this._feature))
            {
                // With 36-byte events, the instruction starts at 36 - 32 = 4, right after the
                // fixed bytes.
                int instructionOffset = this._recipeEventSize - this._recipeInstructionSize;
                byte[] instructionBytes = ByteUtils.setStringToAsciiBytesI5(myEvent.Instruction, this._recipeInstructionSize, 0);
                instructionBytes.CopyTo(eventBytes, instructionOffset);
            }

            return eventBytes;
        }

        ///this method will set the crc16 check sum into _crc16ChecksumArray
        private void setCRC16CheckSum(ref byte[] checkSumArray)
        {
            // Computes CRC-16/XMODEM over the whole array through the tool's lookup table and
            // keeps the result as two bytes.
            CRCTool crcTool = new CRCTool();
            crcTool.Init(CRCTool.CRCCode.CRC16_XMODEM);
            ulong checkSum = crcTool.crctablefast(checkSumArray);

            this._crc16ChecksumArray = ByteUtils.setNBytes(2, (int)checkSum);
        }

        /// <summary>
        /// Order matters: offsets first, then the header, then the sections, and the checksum last
        /// so that it covers the finished bytes.
        /// </summary>
        protected override byte[] buildMenuArray()
        {
            SetupOffsetsArrays();
            byte[] checkSumArray = new byte[CHECKSUM_ARRAY_SIZE];

            // The payload is pre-filled with 1, so bytes that no section writes hold 1 rather than
            // 0.
            byte[] payloadArray = ByteUtils.populateBuffer(SMARTCARD_ARRAY_SIZE, 1);

            processOvenConnectHeader();

            _ovenConnectHeader.CopyTo(payloadArray, 0);

            processMenu();
            _recipesArray.CopyTo(payloadArray, RECIPE_OFFSET);
            if (this._feature > EventMsgs)
            {
                // The 2048 bytes of 0xFF fill the gaps just before the group icons and just before
                // the group names, matching the gaps built into the icon layouts.
                byte[] iconBuffer = ByteUtils.populateBuffer(2048, 255);
                iconBuffer.CopyTo(payloadArray, this._groupIconsOffset - 2048);
                iconBuffer.CopyTo(payloadArray, this._groupNamesOffset - 2048);
                _groupIconsArray.CopyTo(payloadArray, this._groupIconsOffset);
            }
            _groupNamesArray.CopyTo(payloadArray, this._groupNamesOffset);
            _recipeNamesArray.CopyTo(payloadArray, this._recipeNamesOffset);


            // For Legacy, the CRC covers bytes 0 to 16381 and is stored at 16382 and 16383.
            Array.Copy(payloadArray, checkSumArray, CHECKSUM_ARRAY_SIZE);
            setCRC16CheckSum(ref checkSumArray);
            this._crc16ChecksumArray.CopyTo(payloadArray, CHECKSUM_ARRAY_SIZE);

            return payloadArray;
        }
    }
}
