/*
 * Builds the SOTA oven card image from the menu memento, either as a bare smartcard image or
 * prefixed with an OvenConnect header. Each build first runs SetupOffsetsArrays, which picks the
 * sizes and offsets for the menu's oven capability from the maps filled in the constructor and
 * allocates fresh field buffers. processMenu then walks groups, recipes and events to fill those
 * buffers. The build copies them into a 0x01-filled image and stores a CRC-16 XMODEM of everything
 * before the last two bytes in those two bytes. buildOvenConnectArray calls buildSmartcardArray to
 * get the header checksum, then lays the same buffers out again, shifted past the header.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using ChefCommPlus.Memento;
using ChefCommPlus.Measures;
using ChefCommPlus.Utilities;
using ChefCommPlus.BusinessObjects;
using System.IO;


namespace ChefCommPlus.Device
{
    /// <summary>
    /// Keeps per-build state in instance fields, so SetupOffsetsArrays must run before processMenu
    /// fills the buffers, and the build methods copy them only after that.
    /// </summary>
    class SOTAOvenEncoder : OvenConnectCompatibleEncoder
    {
        static OvenType OVEN_TYPE = OvenType.SOTA;
        /// <summary>
        /// Bytes reserved per group in the group icon buffer; 16 groups give 8192 bytes.
        /// </summary>
        static int GROUP_ICONS_AUDIO_SIZE = 512;
        static int GROUP_NAMES_ARRAY_SIZE = 256;
        static int RECIPE_NAMES_ARRAY_SIZE = 4096;
        static int MAX_RECIPES = 16;
        static int MAX_GROUPS = 16;
        static int CHECKSUM_ARRAY_SIZE = 16382;
        /// <summary>
        /// SetupOffsetsArrays overwrites this static field with the file size for the current
        /// capability; 16384 holds only until the first build.
        /// </summary>
        static int SMARTCARD_ARRAY_SIZE = 16384;

        private byte[] _recipesArray;
        private byte[] _groupIconsArray;
        private byte[] _groupNamesArray;
        private byte[] _recipeNamesArray;

        /// <summary>
        /// These two defaults, 0x3F90 = 16272 and 0x3FFE = 16382, match the legacy layout, and
        /// SetupOffsetsArrays recomputes both on every build.
        /// </summary>
        private int OVEN_SET_POINT_OFFSET = 0x3F90;
        private int CHECKSUM_OFFSET = 0x3FFE;

        //Have to override these since SOTA differs from standard offset map
        private int _recipeEventSize = 4;
        /// <summary>
        /// An event instruction fills the last 32 bytes of an event, so with 36-byte events the
        /// text starts at byte 4, right after the percent-time and three power bytes.
        /// </summary>
        private int _recipeInstructionSize = 32;
        private int _iconPathLength = 128;
        private int _iconPathSize = 256;
        /// <summary>
        /// The icon area is the last 512 bytes of a recipe record in the icon layouts; the recipe
        /// time sits in the two bytes just before it.
        /// </summary>
        private int _iconLocationOffset = 512;
        /// <summary>
        /// Holds the capability key used by the maps, processEvent and the icon checks; it stays 0
        /// until SetupOffsetsArrays reads the menu.
        /// </summary>
        private int _feature = 0;


        /// <summary>
        /// 34 = 8 events × 4 bytes + 2 time bytes, so a legacy recipe record has room for eight
        /// events.
        /// </summary>
        private int _recipeEventsSize = 34;
        private int _groupIconsOffset = 0;
        /// <summary>
        /// 256 recipe slots (16 groups × 16 recipes) × 34 bytes = 8704, so group names begin right
        /// after the last legacy recipe record, and recipe names follow 256 bytes later at 8960.
        /// </summary>
        private int _groupNamesOffset = 8704;
        private int _recipeNamesOffset = 8960;
        /// <summary>
        /// The two set-point temperatures (8 bytes) are written here, 112 bytes before the end of
        /// the 16384-byte legacy file.
        /// </summary>
        private int _headerOffset = 16272; //SO CookTemp offset
        private int _fileSize = 16384;

        //The above constants are tighly tied to the decision of SOTA math and are not accessable to the rest of the Encoders
        //So we have to create a Map that will allow us to essentially override all of these offsets and sizes to the proper amount.
        private Dictionary<int, int> _recipeEventSizeMap = new Dictionary<int, int>();
        private Dictionary<int, int> _recipeEventsSizeMap = new Dictionary<int, int>();
        private Dictionary<int, int> _groupIconsOffsetMap = new Dictionary<int, int>();
        private Dictionary<int, int> _groupNamesOffsetMap = new Dictionary<int, int>();
        private Dictionary<int, int> _recipeNamesOffsetMap = new Dictionary<int, int>();
        private Dictionary<int, int> _headerOffsetMap = new Dictionary<int, int>();
        private Dictionary<int, int> _fileSizeMap = new Dictionary<int, int>();

        //But there are still some SOTA specific arrays that need to be sized accordingly when we write them to the file.
        //These are the items that are not managed by the _feature based offsets and sizes above
        private byte[] _ovenSetPointArraySOTA = new byte[8];
        private byte[] _crc16ChecksumArray = new byte[2];


        public SOTAOvenEncoder(OvenRevision revision, bool OvenConnect)
            : base(revision, OvenConnect)
        {
            //CONTROL CARTS
            _recipeEventSizeMap[OvenConnectCompatibleEncoder.Legacy] = _recipeEventSize;
            // One entry per capability; SetupOffsetsArrays indexes each map with the menu's
            // capability, and the Dictionary indexer throws KeyNotFoundException for any other
            // value.
            _recipeEventsSizeMap[OvenConnectCompatibleEncoder.Legacy] = _recipeEventsSize;
            _groupIconsOffsetMap[OvenConnectCompatibleEncoder.Legacy] = 0;
            _groupNamesOffsetMap[OvenConnectCompatibleEncoder.Legacy] = _groupNamesOffset;
            _recipeNamesOffsetMap[OvenConnectCompatibleEncoder.Legacy] = _recipeNamesOffset;
            _headerOffsetMap[OvenConnectCompatibleEncoder.Legacy] = _headerOffset;
            _fileSizeMap[OvenConnectCompatibleEncoder.Legacy] = _fileSize;

            // Events grow to 36 bytes to hold the instruction text: 8 × 36 + 2 = 290 per recipe,
            // and 256 × 290 = 74240 is where group names start.
            _recipeEventSizeMap[OvenConnectCompatibleEncoder.EventMsgs] = 36;
            _recipeEventsSizeMap[OvenConnectCompatibleEncoder.EventMsgs] = 290;
            _groupIconsOffsetMap[OvenConnectCompatibleEncoder.EventMsgs] = 0;
            _groupNamesOffsetMap[OvenConnectCompatibleEncoder.EventMsgs] = 74240;
            _recipeNamesOffsetMap[OvenConnectCompatibleEncoder.EventMsgs] = 74496;
            _headerOffsetMap[OvenConnectCompatibleEncoder.EventMsgs] = 78592;
            // The header offset 78592 is 32 bytes before the end of the 78624-byte file.
            _fileSizeMap[OvenConnectCompatibleEncoder.EventMsgs] = 0x13320; //78624

            _recipeEventSizeMap[OvenConnectCompatibleEncoder.Icons] = _recipeEventSize;
            // Adds the 512-byte icon area to each 34-byte record: 256 × 546 = 139776, plus 2048
            // bytes of 0xFF padding, gives the group icon offset 141824.
            _recipeEventsSizeMap[OvenConnectCompatibleEncoder.Icons] = _recipeEventsSize + 512;
            _groupIconsOffsetMap[OvenConnectCompatibleEncoder.Icons] = 141824;
            // 141824 + 16 groups × 512 = 150016, plus another 2048 padding bytes, gives 152064;
            // recipe names follow 256 bytes later.
            _groupNamesOffsetMap[OvenConnectCompatibleEncoder.Icons] = 152064;
            _recipeNamesOffsetMap[OvenConnectCompatibleEncoder.Icons] = 152320;
            _headerOffsetMap[OvenConnectCompatibleEncoder.Icons] = 159712;
            _fileSizeMap[OvenConnectCompatibleEncoder.Icons] = 0x27000;//159744

            _recipeEventSizeMap[OvenConnectCompatibleEncoder.EventMsgsIcons] = 36;
            // 290 + 512 = 802 bytes per record; 256 × 802 = 205312, plus 2048 padding, gives
            // 207360 for group icons.
            _recipeEventsSizeMap[OvenConnectCompatibleEncoder.EventMsgsIcons] = 802;
            _groupIconsOffsetMap[OvenConnectCompatibleEncoder.EventMsgsIcons] = 207360;
            _groupNamesOffsetMap[OvenConnectCompatibleEncoder.EventMsgsIcons] = 217600;
            _recipeNamesOffsetMap[OvenConnectCompatibleEncoder.EventMsgsIcons] = 217856;
            _headerOffsetMap[OvenConnectCompatibleEncoder.EventMsgsIcons] = 225248;
            _fileSizeMap[OvenConnectCompatibleEncoder.EventMsgsIcons] = 0x37000;//225280
        }

        /**
         * We know that _menu will be set here since the encoder was created with an Oven model AND the builds happen at different times... unlike the decoders that have a ton of null pointer exceptions in waiting.
         **/
        private void SetupOffsetsArrays()
        {
            // The capability must be one of the four keys filled in the constructor.
            _feature = (int) _menu.OvenCapability;
            _recipeEventSize = _recipeEventSizeMap[_feature];
            _recipeEventsSize = _recipeEventsSizeMap[_feature];
            _groupIconsOffset = _groupIconsOffsetMap[_feature];
            _groupNamesOffset = _groupNamesOffsetMap[_feature];
            _recipeNamesOffset = _recipeNamesOffsetMap[_feature];
            SMARTCARD_ARRAY_SIZE = _fileSizeMap[_feature];
            OVEN_SET_POINT_OFFSET = _headerOffsetMap[_feature];
            // The CRC occupies the last two bytes of the file, so everything before them is
            // checksummed.
            CHECKSUM_OFFSET = SMARTCARD_ARRAY_SIZE - 2;
            // In the icon layouts the span up to the group-names offset also holds the padding and
            // group icons. The build methods copy those after the recipes, so they win wherever
            // the two overlap.
            int recipeOffset = _groupNamesOffset;

            _recipesArray = EncoderUtils.InitializeRecipesArray(recipeOffset, OVEN_TYPE);
            // One zeroed 512-byte slot per group.
            _groupIconsArray = ByteUtils.populateBuffer((MAX_GROUPS * GROUP_ICONS_AUDIO_SIZE), 0x00);
            _groupNamesArray = EncoderUtils.InitializeNamesArray(GROUP_NAMES_ARRAY_SIZE, 0x00);
            _recipeNamesArray = EncoderUtils.InitializeNamesArray(RECIPE_NAMES_ARRAY_SIZE, 0x00);
        }

        /// <summary>
        /// The loop runs twice. Iteration 0 writes bytes 0–3 from the first temperature and leaves
        /// offset at 3. Iteration 1 writes bytes 4–7 from the second, and the loop stops at 7. Each
        /// two-byte value is stored twice, element 1 of the setNBytes result first. At least two
        /// cook temperatures are read.
        /// </summary>
        private void setOvenSetPoint_NGOMulti(IList<TemperatureTableEntry> ovenTemps)
        {
            int offset = -1;
            for (int i = 0; offset < 7; ++i)
            {
                byte[] tempBytes = ByteUtils.setNBytes(2, ovenTemps[i].Fahrenheit);
                _ovenSetPointArraySOTA[++offset] = tempBytes[1];
                _ovenSetPointArraySOTA[++offset] = tempBytes[0];
                _ovenSetPointArraySOTA[++offset] = tempBytes[1];
                _ovenSetPointArraySOTA[++offset] = tempBytes[0];
            }
        }

        /// <summary>
        /// Groups are numbered in list order, and that index alone chooses each group's name, icon
        /// and recipe slots.
        /// </summary>
        private void processMenu()
        {
            IList<ItemMemento> myGroups = _menu.Items;
            int numGroup = 0;
            foreach (ItemMemento myGroup in myGroups)
            {
                processGroup(myGroup, numGroup);
                numGroup++;
            }
            setOvenSetPoint_NGOMulti(_menu.CookTemps);
        }

        protected override void processOvenConnectHeader(byte ovenConnectMenuCheckSum)
        {
            // Passes the "SO" tag to the base header builder, which fills _ovenConnectHeader for
            // buildOvenConnectArray.
            processOvenConnectHeader(ovenConnectMenuCheckSum, "SO");
        }

        private void writeIconToBuffer(string iconPath, byte[] buffer, int iconOffset)
        {
            // Only the file name of the source path is kept, under an "icons/" prefix.
            string iconName = "icons/" + Path.GetFileName(iconPath);
            byte[] iconsAsciiBytes = ByteUtils.setStringToAsciiBytesI5(iconName, _iconPathSize, 0);
            // The ASCII bytes are re-encoded as UTF-16, two bytes per character, so a 256-byte
            // path becomes 512 bytes.
            byte[] iconsBytes = Encoding.Convert(Encoding.ASCII, Encoding.Unicode, iconsAsciiBytes);
            iconsBytes.CopyTo(buffer, iconOffset);
        }

        private void processGroup(ItemMemento group, int numGroups)
        {
            // First recipe slot of this group; group 2 starts at slot 32.
            int numBaseRecipes = numGroups * MAX_RECIPES;

            // Capabilities above EventMsgs take the icon path, the same test processRecipe and the
            // build methods use.
            if (OvenConnectCompatibleEncoder.EventMsgs < _feature && !string.IsNullOrEmpty(group.Icon))
            {
                writeIconToBuffer(group.Icon, _groupIconsArray, numGroups * GROUP_ICONS_AUDIO_SIZE);
            }

            List<string> displayNames = new List<string>();

            /*
             *  Fixes issue where the Back button will not work for SO Oven OvenConnect
             */ 
            if(_revisionType == OvenRevision.RevisionType.SOTA){
                    const string s = "GROUP";
                    displayNames.Add(s);
            }else{
                displayNames = group.DisplayNames;
            }
            string displayNameString = EncoderUtils.BuildDisplayNameString(displayNames, _revision);

            byte[] groupNamesArrayTmpBuf = ByteUtils.setStringToAsciiBytesI5(displayNameString, 16, 32);
            if (_revisionType == OvenRevision.RevisionType.SOTA){
                if (numGroups == 0)
                {
                    // Group names sit back to back, each at group index × encoded name length.
                    groupNamesArrayTmpBuf.CopyTo(_groupNamesArray, numGroups * groupNamesArrayTmpBuf.Length);
                }
            }else{
                groupNamesArrayTmpBuf.CopyTo(_groupNamesArray, numGroups * groupNamesArrayTmpBuf.Length);
            }

           

            IList<ItemMemento> myRecipes = group.Items;
            int numBaseRecipe = 0;
            foreach (ItemMemento myRecipe in myRecipes)
            {
                byte[] recipeTmpBuf = processRecipe(myRecipe);

                List<string> dispNames = myRecipe.DisplayNames;
                string displayName = EncoderUtils.BuildDisplayNameString(dispNames, _revision);
                // Recipe names go through the SOTA-specific ASCII encoder, while group names use
                // the I5 one.
                byte[] recipeNameTmpArrBuf = ByteUtils.setStringToAsciiBytesSOTA(displayName, 16, 32);

                // Global slot = group base + position in group; recipe 3 of group 1 is slot 19,
                // which lands at byte 19 × 34 = 646 in the legacy layout.
                int indexBase = numBaseRecipe + numBaseRecipes;
                recipeTmpBuf.CopyTo(_recipesArray, indexBase * recipeTmpBuf.Length);
                recipeNameTmpArrBuf.CopyTo(_recipeNamesArray, indexBase * recipeNameTmpArrBuf.Length);
                numBaseRecipe++;
            }
        }

        private byte[] processRecipe(ItemMemento recipe)
        {
            // A new zero-filled record per recipe; events are packed from byte 0 at event index ×
            // event size.
            byte[] recipeByteArray = new byte[_recipeEventsSize];
            RecipeMemento recipeMemento = recipe.Recipe;

            IList<EventMemento> events = recipeMemento.Events;
            int numEvent = 0;
            foreach (EventMemento myEvent in events)
            {
                byte[] tmp = processEvent(myEvent);
                tmp.CopyTo(recipeByteArray, numEvent * tmp.Length);
                numEvent++;
            }

            int cookTime = recipeMemento.CookTime;
            int sec = cookTime % 60;
            int min = cookTime / 60;
            // The time is stored as minutes and seconds in decimal digits, not as total seconds:
            // 90 s gives 1 min 30 s, stored as 130.
            int timeOffset = (min * 100) + sec;
            byte[] nTimeOffset = ByteUtils.setNBytes(2, timeOffset);

            if (OvenConnectCompatibleEncoder.EventMsgs < _feature)
            {
                // In the Icons layout 546 − 512 = 34, so the time goes in bytes 32–33 and the icon
                // at 34; with EventMsgsIcons, 802 − 512 = 290.
                int iconLocation = _recipeEventsSize - _iconLocationOffset;
                recipeByteArray[iconLocation - 2] = nTimeOffset[1];
                recipeByteArray[iconLocation - 1] = nTimeOffset[0];
                // Only null is skipped here, so an empty icon string still writes the "icons/"
                // prefix.
                if (recipe.Icon != null)
                {
                    //Means we got an Icon to write
                    writeIconToBuffer(recipe.Icon, recipeByteArray, iconLocation);
                }
            }
            else
            {
                // Without icons, the time fills the last two bytes of the record, after all event
                // slots.
                recipeByteArray[_recipeEventsSize - 2] = nTimeOffset[1];
                recipeByteArray[_recipeEventsSize - 1] = nTimeOffset[0];
            }

            return recipeByteArray;
        }

        private byte[] processEvent(EventMemento myEvent)
        {
            byte[] eventTmpArray = new byte[_recipeEventSize];
            // Byte 0 is the event's percent of cook time; bytes 1–3 hold the top-air, air and
            // microwave power.
            eventTmpArray[0] = ByteUtils.setOneByte(myEvent.PercentTime);
            IList<CookModeMemento> myModes = myEvent.CookModes;
            foreach (CookModeMemento cookMode in myModes)
            {
                switch (cookMode.Type)
                {
                    case "TOPAIR":
                        eventTmpArray[1] = ByteUtils.setOneByte(cookMode.PercentPower);
                        break;
                    case "AIR":
                    // AIR and BOTTOMAIR share byte 2, so if both appear, the later one in the list
                    // wins; unrecognized mode types leave their bytes zero.
                    case "BOTTOMAIR":
                        eventTmpArray[2] = ByteUtils.setOneByte(cookMode.PercentPower);
                        break;
                    case "WAVE":
                        eventTmpArray[3] = ByteUtils.setOneByte(cookMode.PercentPower);
                        break;
                }
            }
            // Instructions are written only in the two EventMsgs layouts, where events are 36
            // bytes; with 4-byte events the offset would be negative.
            if (null != myEvent.Instruction && (OvenConnectCompatibleEncoder.EventMsgs == _feature || OvenConnectCompatibleEncoder.EventMsgsIcons == _feature))
            {
                int instructionOffset = _recipeEventSize - _recipeInstructionSize;
                byte[] instructionTmpArrayBuf = ByteUtils.setStringToAsciiBytesI5(myEvent.Instruction, _recipeInstructionSize, 0);
                instructionTmpArrayBuf.CopyTo(eventTmpArray, instructionOffset);
            }

            return eventTmpArray;
        }

        //Always the same algorithm, but always a different value and so always a different file
        private void setCRC16CheckSum(ref byte[] checkSumArray)
        {
            CRCTool crcTool = new CRCTool();
            crcTool.Init(CRCTool.CRCCode.CRC16_XMODEM);
            // CRC-16 XMODEM over the whole array passed in; the result is cut to two bytes by
            // setNBytes and kept in _crc16ChecksumArray.
            ulong crc = crcTool.crctablefast(checkSumArray);

            _crc16ChecksumArray = ByteUtils.setNBytes(2, (int)crc);
        }

        //We need to override this buildSmartcardArray since it is quite different from a standard oven
        public override byte[] buildSmartcardArray()
        {
            SetupOffsetsArrays();
            byte[] checkSumArray = new byte[CHECKSUM_OFFSET];
            // Bytes that no buffer copy covers keep the 0x01 fill value.
            byte[] smartCardArray = ByteUtils.populateBuffer(SMARTCARD_ARRAY_SIZE, 0x01);

            processMenu();
            // Copy order matters. Padding and group icons come after the recipes, group names and
            // set points follow, and the CRC is computed last so it covers every earlier write.
            _recipesArray.CopyTo(smartCardArray, 0);
            _recipeNamesArray.CopyTo(smartCardArray, _recipeNamesOffset);
            if (OvenConnectCompatibleEncoder.EventMsgs < _feature)
            {
                // 2048 bytes of 0xFF fill the gap before the group icon block and the gap before
                // the group names.
                byte[] iconPadding = ByteUtils.populateBuffer((128 * 16), 0xFF); //128 icons * 16 recipes
                iconPadding.CopyTo(smartCardArray, _groupIconsOffset - (128 * 16));
                iconPadding.CopyTo(smartCardArray, _groupNamesOffset - (128 * 16));
                _groupIconsArray.CopyTo(smartCardArray, _groupIconsOffset);
            }
            _groupNamesArray.CopyTo(smartCardArray, _groupNamesOffset);
            _ovenSetPointArraySOTA.CopyTo(smartCardArray, OVEN_SET_POINT_OFFSET);
            // Copies everything except the two CRC bytes.
            Array.Copy(smartCardArray, checkSumArray, CHECKSUM_OFFSET);
            setCRC16CheckSum(ref checkSumArray);
            _crc16ChecksumArray.CopyTo(smartCardArray, CHECKSUM_OFFSET);

            return smartCardArray;
        }

        //We need to override this buildOvenConnectArray since it is quite different from a standard oven
        public override byte[] buildOvenConnectArray()
        {
            SetupOffsetsArrays();
            
            // Every region is shifted by the header size, and the CRC then covers the header as
            // well as the menu.
            byte[] checkSumArray = new byte[CHECKSUM_OFFSET + OVENCONNECTHEADER_ARRAY_SIZE];
            byte[] smartCardArray = ByteUtils.populateBuffer(SMARTCARD_ARRAY_SIZE+ OVENCONNECTHEADER_ARRAY_SIZE, 0x01);
            // Builds a complete standalone image, which reruns SetupOffsetsArrays and processMenu,
            // only to derive the header's two's-complement checksum from it.
            byte[] oldSmartcardArray = buildSmartcardArray();
            byte ovenConnectMenuCheckSum = EncoderUtils.twosComplement(oldSmartcardArray);

            processOvenConnectHeader(ovenConnectMenuCheckSum);
            // Refills the field buffers, writing the same menu into the same slots the nested
            // build just used.
            processMenu();

            int menuOffset = OVENCONNECTHEADER_ARRAY_SIZE;
            _ovenConnectHeader.CopyTo(smartCardArray, 0);
            _recipesArray.CopyTo(smartCardArray, menuOffset);
            _recipeNamesArray.CopyTo(smartCardArray, _recipeNamesOffset + menuOffset);
            if (OvenConnectCompatibleEncoder.EventMsgs < _feature)
            {
                byte[] iconPadding = ByteUtils.populateBuffer((128 * 16), 0xFF); //128 icons * 16 recipes
                iconPadding.CopyTo(smartCardArray, _groupIconsOffset + menuOffset - (128 * 16));
                iconPadding.CopyTo(smartCardArray, _groupNamesOffset + menuOffset - (128 * 16));
                _groupIconsArray.CopyTo(smartCardArray, _groupIconsOffset + menuOffset);
            }
            _groupNamesArray.CopyTo(smartCardArray, _groupNamesOffset + menuOffset);
            _ovenSetPointArraySOTA.CopyTo(smartCardArray, OVEN_SET_POINT_OFFSET + menuOffset);
            // The checksum span is the header plus the menu up to its last two bytes.
            Array.Copy(smartCardArray, checkSumArray, CHECKSUM_OFFSET + OVENCONNECTHEADER_ARRAY_SIZE);
            setCRC16CheckSum(ref checkSumArray);
            _crc16ChecksumArray.CopyTo(smartCardArray, CHECKSUM_OFFSET + OVENCONNECTHEADER_ARRAY_SIZE);

            return smartCardArray;
        }
    }
}
