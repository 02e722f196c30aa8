/*
 * Turns a menu tree into the byte image an I3 oven reads, either as a smart card image or as an
 * oven-connect image. Each build first picks a layout from per-capability tables and allocates
 * blank section buffers. It then walks the menu, packing recipes event by event with their cook
 * time and optional icon path, and writing names into 16-byte slots. The sections are copied to
 * fixed offsets in a 0x01-filled image, the gaps between them are filled with 0xFF, and a CRC-16
 * XMODEM of everything before the last two bytes goes into those two bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ChefCommPlus.Memento;
using System.IO;
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Utilities;

namespace ChefCommPlus.Device
{
    public class I3OvenEncoder : OvenConnectCompatibleEncoder
    {
        

        /// <summary>
        /// Each group icon slot is 512 bytes, which is the size writeIconToBuffer produces when the
        /// ASCII path is _iconPathSize (256) bytes and is widened to UTF-16.
        /// </summary>
        private static int GROUP_ICONS_AUDIO_SIZE = 512;
        /// <summary>
        /// Recipes are addressed in blocks of ten per group, so group g owns recipe slots g*10
        /// through g*10+9.
        /// </summary>
        private static int MAX_RECIPES_PER_GROUP = 10;
        private static int MAX_RECIPES = 200;
        /// <summary>
        /// SetupOffsetsArrays changes these to 10 groups and 4 top groups for I3-PBLX revisions;
        /// the other layouts keep 20 groups and no top groups.
        /// </summary>
        private int MAX_GROUPS = 20;
        private int MAX_TOP_GROUPS = 0;

        /// <summary>
        /// These initial values are the Legacy layout. The constructor copies them into the maps
        /// before SetupOffsetsArrays overwrites the fields with the values for the menu's
        /// capability.
        /// </summary>
        private int _groupIconsOffset = 0;
        private int _recipeNamesOffset = 6864;
        private int _groupNamesOffset = 10240;
        private int _defaultHeaderOffset = 16272;
        private int _fileSize = 16384;
        private int _feature = 0;

        /// <summary>
        /// These are static, so each SetupOffsetsArrays call sets them for every instance of this
        /// class. They stay zero until the first build.
        /// </summary>
        private static int SMARTCARD_ARRAY_SIZE = 0;
        private static int CHECKSUM_OFFSET = 0;
        private static int OVEN_SET_POINT_OFFSET = 0;
        
        private static int GROUP_NAME_LENGTH = 16;        
        /// <summary>
        /// An event is 4 bytes (percent time and three power levels) in layouts without messages,
        /// and 36 bytes in layouts with them. _recipeEventsSize is the whole recipe record, such as
        /// 8*4+2=34, which is eight events plus two cook-time bytes.
        /// </summary>
        private int _recipeEventSize = 4;
        private int _recipeEventsSize = 34;
        private int _recipeInstructionSize = 32;

        /// <summary>
        /// _iconPathSize is the ASCII length of a written icon path, and _iconLocationOffset is the
        /// size of the UTF-16 icon block at the end of each recipe record in icon layouts.
        /// </summary>
        private int _iconPathLength = 128;
        private int _iconPathSize = 256;
        private int _iconLocationOffset = 512;
        /// <summary>
        /// The maps are keyed by OvenConnectCompatibleEncoder capability constants; a capability
        /// with no entry makes SetupOffsetsArrays throw KeyNotFoundException.
        /// </summary>
        private Dictionary<int, int> _recipeEventSizeMap = new Dictionary<int, int>();
        private Dictionary<int, int> _recipeEventsSizeMap = new Dictionary<int, int>();
        private Dictionary<int, int> _groupIconsOffsetMap = new Dictionary<int, int>();
        private Dictionary<int, int> _groupNamesOffsetMap = new Dictionary<int, int>();
        private Dictionary<int, int> _recipeNamesOffsetMap = new Dictionary<int, int>();

        private Dictionary<int, int> _headerOffsetMap = new Dictionary<int, int>();
        private Dictionary<int, int> _fileSizeMap = new Dictionary<int, int>();
        

        /// <summary>
        /// Holds four set points of two bytes each.
        /// </summary>
        private byte[] _ovenSetPointArrayi3 = new byte[8];        
        private byte[] _recipesArray;        
        private byte[] _groupIconsArray;        
        private byte[] _recipeNamesArray;        
        private byte[] _groupNamesArray;
        private byte[] _topGroupNamesArray;
        
        /// <summary>
        /// setCRC16CheckSum writes this, and buildSmartcardArray copies it into the image.
        /// </summary>
        private byte[] _crc16ChecksumArray = new byte[2];

        /// <summary>
        /// Within each layout the sections follow one another, with only the 0xFF gaps that
        /// buildSmartcardArray fills between them. For example, in EventMsgs 200 recipes of 290
        /// bytes end at 58000, which is the recipe names offset. 200*16 names end at 61200, the
        /// group names offset, and 20*16 group names end at 61520, the set point offset.
        /// </summary>
        public I3OvenEncoder(OvenRevision revision, bool OvenConnect)
            : base(revision, OvenConnect)
        {
            this._revision = revision;
            this._ovenConnect = OvenConnect;

            // The Legacy row reuses the field initial values, so it has to be taken here, before
            // any SetupOffsetsArrays call overwrites those fields.
            _recipeEventSizeMap[OvenConnectCompatibleEncoder.Legacy] = _recipeEventSize;
            _recipeEventsSizeMap[OvenConnectCompatibleEncoder.Legacy] = _recipeEventsSize;
            _groupIconsOffsetMap[OvenConnectCompatibleEncoder.Legacy] = _groupIconsOffset;
            _recipeNamesOffsetMap[OvenConnectCompatibleEncoder.Legacy] = _recipeNamesOffset;
            _groupNamesOffsetMap[OvenConnectCompatibleEncoder.Legacy] = _groupNamesOffset;
            _headerOffsetMap[OvenConnectCompatibleEncoder.Legacy] = _defaultHeaderOffset;
            _fileSizeMap[OvenConnectCompatibleEncoder.Legacy] = _fileSize;

            _recipeEventSizeMap[OvenConnectCompatibleEncoder.EventMsgs] = 36;
            _recipeEventsSizeMap[OvenConnectCompatibleEncoder.EventMsgs] = 290;
            _groupIconsOffsetMap[OvenConnectCompatibleEncoder.EventMsgs] = 0;
            _recipeNamesOffsetMap[OvenConnectCompatibleEncoder.EventMsgs] = 58000;
            _groupNamesOffsetMap[OvenConnectCompatibleEncoder.EventMsgs] = 61200;
            _headerOffsetMap[OvenConnectCompatibleEncoder.EventMsgs] = 61520;
            _fileSizeMap[OvenConnectCompatibleEncoder.EventMsgs] = 62000;

            _recipeEventSizeMap[OvenConnectCompatibleEncoder.Icons] = _recipeEventSize;
            // An icon layout's record is the matching non-icon record plus a 512-byte icon block:
            // 34+512=546 for Icons and 290+512=802 for EventMsgsIcons.
            _recipeEventsSizeMap[OvenConnectCompatibleEncoder.Icons] = 546;
            // Group icons start 2048 bytes after the recipes end; for example, 200*546=109200,
            // plus 2048, gives 111248.
            _groupIconsOffsetMap[OvenConnectCompatibleEncoder.Icons] = 111248;
            _recipeNamesOffsetMap[OvenConnectCompatibleEncoder.Icons] = 123536;
            _groupNamesOffsetMap[OvenConnectCompatibleEncoder.Icons] = 127632;
            _headerOffsetMap[OvenConnectCompatibleEncoder.Icons] = 128144;
            _fileSizeMap[OvenConnectCompatibleEncoder.Icons] = 128256;

            _recipeEventSizeMap[OvenConnectCompatibleEncoder.EventMsgsIcons] = 36;
            _recipeEventsSizeMap[OvenConnectCompatibleEncoder.EventMsgsIcons] = 802;
            _groupIconsOffsetMap[OvenConnectCompatibleEncoder.EventMsgsIcons] = 162448;

            _recipeNamesOffsetMap[OvenConnectCompatibleEncoder.EventMsgsIcons] = 174736;
            _groupNamesOffsetMap[OvenConnectCompatibleEncoder.EventMsgsIcons] = 178832;
            _headerOffsetMap[OvenConnectCompatibleEncoder.EventMsgsIcons] = 179344;
            _fileSizeMap[OvenConnectCompatibleEncoder.EventMsgsIcons] = 179456;
     
        }

        /// <summary>
        /// Picks the layout for _menu.OvenCapability and allocates fresh section buffers. It
        /// therefore has to run before processi3MultiMenu on every build, and the sizes it sets
        /// also fix the length of the oven-connect image.
        /// </summary>
        private void SetupOffsetsArrays()
        {
            _feature = (int)_menu.OvenCapability;

            _recipeEventSize = _recipeEventSizeMap[_feature];
            _recipeEventsSize = _recipeEventsSizeMap[_feature];
            
            _groupIconsOffset = _groupIconsOffsetMap[_feature];
            _recipeNamesOffset = _recipeNamesOffsetMap[_feature];
            _groupNamesOffset = _groupNamesOffsetMap[_feature];

            SMARTCARD_ARRAY_SIZE = _fileSizeMap[_feature];
            OVEN_SET_POINT_OFFSET = _headerOffsetMap[_feature];
            // The CRC takes the last two bytes of the image, for example 16384-2=16382 for Legacy.
            CHECKSUM_OFFSET = SMARTCARD_ARRAY_SIZE - 2;
            

            // For example, Legacy gives 200*34=6800 bytes, which end 64 bytes before the recipe
            // names at 6864.
            int recipesBufferSize = MAX_RECIPES * _recipeEventsSize;

            if (OvenRevision.RevisionType.I3PBLX != OvenRevision.GetRevisionType(_revision.RevisionID))
            {
                // Capabilities above EventMsgs use the icon layouts, and only they get a group
                // icon buffer.
                if (OvenConnectCompatibleEncoder.EventMsgs < _feature)
                {
                    _groupIconsArray = ByteUtils.populateBuffer(MAX_GROUPS * GROUP_ICONS_AUDIO_SIZE, 0);
                }
                
                _recipesArray = EncoderUtils.InitializeRecipesArray(recipesBufferSize, OvenType.I3OvenConnect);
                _recipeNamesArray = ByteUtils.populateBufferWithBlanks(MAX_RECIPES * 16);                
                _groupNamesArray = ByteUtils.populateBufferWithBlanks(MAX_GROUPS * 16);
            }
            else
            {
                // I3-PBLX uses fixed sections of 4 top groups, each with 10 groups of 10 recipes.
                // Recipe names take 4*10*10*16=6400 bytes, group names 640 bytes and top group
                // names 64 bytes.
                MAX_TOP_GROUPS = 4;
                MAX_GROUPS = 10;

                _recipeNamesArray = ByteUtils.populateBufferWithBlanks(MAX_TOP_GROUPS * MAX_GROUPS * MAX_RECIPES_PER_GROUP * 16);
                _groupNamesArray = ByteUtils.populateBufferWithBlanks(MAX_TOP_GROUPS * MAX_GROUPS * 16);
                _topGroupNamesArray = ByteUtils.populateBufferWithBlanks(MAX_TOP_GROUPS * 16);

                // The recipe names are copied at 13600 (400 records of 34 bytes) after this
                // 14000-byte buffer, so in the image they overwrite its tail.
                _recipesArray = ByteUtils.populateBufferWithBlanks(14000);

                // This replaces the size from the file-size map; buildSmartcardArray puts the CRC
                // at 20718, the last two bytes.
                SMARTCARD_ARRAY_SIZE = 20720;
                OVENCONNECTHEADER_ARRAY_SIZE = 112; 
            }
        }

        /// <summary>
        /// Slots are chosen by each top-level item's position, not by any stored number. For
        /// non-PBLX revisions each top-level item is a group under top-group index 0; for I3-PBLX
        /// it is a top group that holds groups. The set points are written after all items.
        /// </summary>
        private void processi3MultiMenu(MenuMemento myMenu)
        {

            int numTopGroups = 0;
            foreach (ItemMemento topGroup in myMenu.Items)
            {
                if (OvenRevision.RevisionType.I3PBLX != OvenRevision.GetRevisionType(_revision.RevisionID))
                {
                    processGroup(topGroup, 0, numTopGroups);
                }
                else
                {
                    processTopGroup(topGroup, numTopGroups);
                }              
                numTopGroups++;
            }

            setOvenSetPoint_i3(myMenu.CookTemps);

        }

        /// <summary>
        /// Only the file name is kept and "icons/" is put in front of it. The path is encoded as
        /// ASCII into _iconPathSize bytes, then converted to UTF-16 little-endian, which doubles
        /// its length, so 256 bytes become 512 and fill one icon slot.
        /// </summary>
        private void writeIconToBuffer(string iconPath, byte[] buffer, int iconOffset)
        {
            string fullPath = "icons/" + Path.GetFileName(iconPath);
            byte[] strBytes = ByteUtils.setStringToAsciiBytesI5(fullPath, _iconPathSize, 0);
            byte[] strBytesUni = System.Text.Encoding.Convert(Encoding.ASCII, Encoding.Unicode, strBytes);
            strBytesUni.CopyTo(buffer, iconOffset);
        }

        /// <summary>
        /// Writes the top group's name into its 16-byte slot, then processes each of its groups
        /// with that group's index inside this top group.
        /// </summary>
        private void processTopGroup(ItemMemento topGroup, int numTopGroups)
        {
            
            List<String> names = topGroup.DisplayNames;
            string groupDisplayName = EncoderUtils.BuildDisplayNameString(names, _revision);
            byte[] nameBytes = ByteUtils.setStringToAsciiBytesI5(groupDisplayName, GROUP_NAME_LENGTH, 0x20);
            nameBytes.CopyTo(_topGroupNamesArray, numTopGroups * nameBytes.Length);

            IList<ItemMemento> newItems = topGroup.Items;
            int numGroups = 0;

            foreach (ItemMemento group in newItems)
            {
                processGroup(group, numTopGroups, numGroups);
                numGroups++;
            }

        }

        private void processGroup(ItemMemento group, int numTopGroups, int numGroups)
        {

            // For an I3-PBLX revision, top group 2 and group 5 give 2*10*10+5*10=250, that is
            // slots 250 to 259. For other revisions the top index is 0, so group 3 gets slots 30
            // to 39. A group with more than ten recipes spills into the next group's slots.
            int recipeOffset = numTopGroups * MAX_GROUPS * MAX_RECIPES_PER_GROUP + numGroups * MAX_RECIPES_PER_GROUP;
            
            // The icon slot is picked by numGroups alone, which in non-PBLX menus is the group's
            // position in the menu.
            if (OvenConnectCompatibleEncoder.EventMsgs < _feature && (!string.IsNullOrEmpty(group.Icon)))
            {                
                writeIconToBuffer(group.Icon, this._groupIconsArray, numGroups * GROUP_ICONS_AUDIO_SIZE);
            }

            // This is the group's name slot index. Names are padded with spaces (0x20) to
            // GROUP_NAME_LENGTH bytes.
            int groupNum = numTopGroups * MAX_GROUPS + numGroups;
            List<String> names = group.DisplayNames;
            string groupDisplayName = EncoderUtils.BuildDisplayNameString(names, _revision);       
            byte[] nameBytes = ByteUtils.setStringToAsciiBytesI5(groupDisplayName, GROUP_NAME_LENGTH, 0x20);
            nameBytes.CopyTo(_groupNamesArray, groupNum * nameBytes.Length);

            IList<ItemMemento> newItems = group.Items;
            int numRecipes = 0;
            

            foreach (ItemMemento recipe in newItems)
            {
                // Each recipe's record and its name are written at the same slot number in their
                // own sections, so the decoder can pair them by index.
                byte[] recipeBytes = processRecipe(recipe);
                names = recipe.DisplayNames;
                // groupDisplayName is reused here to hold the recipe's display name.
                groupDisplayName = EncoderUtils.BuildDisplayNameString(names, _revision);
                byte[] recipeNameBytes = ByteUtils.setStringToAsciiBytesI5(groupDisplayName, GROUP_NAME_LENGTH, 0x20);

                int myRecipeNum = numRecipes + recipeOffset;
                recipeBytes.CopyTo(_recipesArray, myRecipeNum * recipeBytes.Length);
                recipeNameBytes.CopyTo(_recipeNamesArray, myRecipeNum * recipeNameBytes.Length);
                numRecipes++;
            }
        }

        /// <summary>
        /// Fills a record of _recipeEventsSize bytes. Events are packed from byte 0, and the two
        /// cook-time bytes go just before the icon block in icon layouts, or at the very end
        /// otherwise.
        /// </summary>
        private byte[] processRecipe(ItemMemento recipe)
        {
            byte[] recipeArray = new byte[_recipeEventsSize];
            RecipeMemento recipeMem = recipe.Recipe;
            IList<EventMemento> recipeItems = recipeMem.Events;
            int eventCnt = 0;
            foreach (EventMemento eventMem in recipeItems)
            {
                byte[] eventBytes = processEvent(eventMem);
                eventBytes.CopyTo(recipeArray, eventCnt * eventBytes.Length);
                eventCnt++;
            }


            // Seconds are stored as minutes*100+seconds, so 125 s becomes 2 min 5 s, which is 205.
            // The two bytes are stored in the reverse of setNBytes order, and
            // I5OvenDecoder.getCookTime reads them back the same way.
            int cookTime = recipeMem.CookTime;
            int seconds = cookTime % 60;
            int minutes = cookTime / 60;
            int hmTime = minutes * 100 + seconds;
            byte[] cookTimeArray = ByteUtils.setNBytes(2, hmTime);
            if (OvenConnectCompatibleEncoder.EventMsgs < _feature)
            {
                // For EventMsgsIcons, 802-512=290, so the cook time sits at bytes 288 and 289 and
                // the icon path starts at 290. For Icons, 546-512=34, so the cook time sits at 32
                // and 33.
                int lastEventOffset = _recipeEventsSize - _iconLocationOffset;
                recipeArray[lastEventOffset - 2] = cookTimeArray[1];
                recipeArray[lastEventOffset - 1] = cookTimeArray[0];
                // Only a null icon is skipped; an empty string still writes the "icons/" prefix.
                if (recipe.Icon != null)
                {
                    writeIconToBuffer(recipe.Icon, recipeArray, lastEventOffset);
                }
            }
            else
            {
                recipeArray[_recipeEventsSize - 2] = cookTimeArray[1];
                recipeArray[_recipeEventsSize - 1] = cookTimeArray[0];
            }

            return recipeArray;
        }

        /// <summary>
        /// In an event, byte 0 is the percent time, byte 1 top air, byte 2 bottom air and byte 3
        /// wave power. Cook modes with other type names are ignored, and an absent type leaves its
        /// byte at 0.
        /// </summary>
        private byte[] processEvent(EventMemento myEvent)
        {
            byte[] eventArray = new byte[_recipeEventSize];

            eventArray[0] = ByteUtils.setOneByte(myEvent.PercentTime);
            foreach (CookModeMemento cookMode in myEvent.CookModes)
            {
                switch (cookMode.Type)
                {
                    case "TOPAIR":
                        eventArray[1] = ByteUtils.setOneByte(cookMode.PercentPower);
                        break;
                    case "BOTTOMAIR":
                        eventArray[2] = ByteUtils.setOneByte(cookMode.PercentPower);
                        break;
                    case "WAVE":
                        eventArray[3] = ByteUtils.setOneByte(cookMode.PercentPower);
                        break;
                }
            }

            // Instructions are written only in the message layouts. There the event is 36 bytes,
            // so the instruction starts at 36-32=4, right after the four power bytes.
            if ((null != myEvent.Instruction) && (OvenConnectCompatibleEncoder.EventMsgs == _feature || OvenConnectCompatibleEncoder.EventMsgsIcons == _feature))
            {                
                int instructionOffset = _recipeEventSize - _recipeInstructionSize;
                byte[] instructionBytes = ByteUtils.setStringToAsciiBytesI5(myEvent.Instruction, _recipeInstructionSize, 0);
                instructionBytes.CopyTo(eventArray, instructionOffset);
            }

            return eventArray;
        }

        /// <summary>
        /// Entry i goes to bytes 2i and 2i+1, in reverse setNBytes order. A fifth entry would index
        /// past the 8-byte array and throw, and fewer than four entries leave the later slots
        /// unchanged.
        /// </summary>
        private void setOvenSetPoint_i3(IList<TemperatureTableEntry> ovenTemps)
        {
            int cnt = -1;
            foreach (TemperatureTableEntry tempEntry in ovenTemps)
            {
                byte[] tempBytes = ByteUtils.setNBytes(2, tempEntry.Fahrenheit);
                cnt++;
                _ovenSetPointArrayi3[cnt] = tempBytes[1];
                cnt++;
                _ovenSetPointArrayi3[cnt] = tempBytes[0];
            }
        }


        /// <summary>
        /// Computes CRC-16 XMODEM over the whole array it is given. The result goes into
        /// _crc16ChecksumArray, not into the argument, so the caller has to copy it into the image.
        /// </summary>
        private void setCRC16CheckSum(ref byte[] checkSumArray)
        {
            CRCTool crcTool = new CRCTool();
            crcTool.Init(CRCTool.CRCCode.CRC16_XMODEM);
            ulong ulcrc = crcTool.crctablefast(checkSumArray);

            _crc16ChecksumArray = ByteUtils.setNBytes(2, (int)ulcrc);
        }

        /// <summary>
        /// The header names the revision as "I3" or "I3-PBLX" and carries the checksum that
        /// buildOvenConnectArray passes in.
        /// </summary>
        protected override void processOvenConnectHeader(byte ovenConnectMenuCheckSum)
        {
            if (OvenRevision.RevisionType.I3PBLX != OvenRevision.GetRevisionType(_revision.RevisionID))
            {
                processOvenConnectHeader(ovenConnectMenuCheckSum, "I3");
            }
            else
            {
                processOvenConnectHeader(ovenConnectMenuCheckSum, "I3-PBLX");
            }
        }
        
        public override byte[] buildOvenConnectArray()
        {
            // The oven-connect image is the 0x01-filled card image with the header in front. The
            // card image is built first, since that sets the sizes for this menu.
            byte[] fileArray = buildSmartcardArray();
            // SMARTCARD_ARRAY_SIZE is read here, after buildSmartcardArray has set it for this
            // menu.
            byte[] ocArray = ByteUtils.populateBuffer(SMARTCARD_ARRAY_SIZE + OVENCONNECTHEADER_ARRAY_SIZE, 0x01);
            // This is the two's-complement checksum of the finished card image, CRC bytes
            // included.
            byte ovenConnectFileCheckSum = EncoderUtils.twosComplement(fileArray);

            processOvenConnectHeader(ovenConnectFileCheckSum);

            if (OvenRevision.RevisionType.I3PBLX != OvenRevision.GetRevisionType(_revision.RevisionID))
            {
                this._ovenConnectHeader.CopyTo(ocArray, 0);
                fileArray.CopyTo(ocArray, OVENCONNECTHEADER_ARRAY_SIZE);
            }
            else
            {
                
                // For I3-PBLX the sections go at the same offsets as in the card image, starting
                // at 0, and every other byte stays 0x01.
                this._recipesArray.CopyTo(ocArray, 0);
                this._recipeNamesArray.CopyTo(ocArray, 13600);
                this._groupNamesArray.CopyTo(ocArray, 20000);
                this._topGroupNamesArray.CopyTo(ocArray, 20640);
                this._ovenSetPointArrayi3.CopyTo(ocArray, 20704);
               
                
            }
            return ocArray;
        }
        /// <summary>
        /// The steps run in a fixed order: choose the layout, encode the menu, copy the sections
        /// into a 0x01-filled image, fill the gaps with 0xFF, and write the CRC last.
        /// </summary>
        public override byte[] buildSmartcardArray()
        {
            
            SetupOffsetsArrays();
            processi3MultiMenu(_menu);
            byte[] checkSumBytes;
            byte[] smartcardArray;
            if (OvenRevision.RevisionType.I3PBLX != OvenRevision.GetRevisionType(_revision.RevisionID))
            {
                // This buffer holds everything before the CRC, which is what the CRC covers.
                checkSumBytes = new byte[CHECKSUM_OFFSET];
                smartcardArray = ByteUtils.populateBuffer(SMARTCARD_ARRAY_SIZE, 0x01);
                this._recipesArray.CopyTo(smartcardArray, 0);               
                this._recipeNamesArray.CopyTo(smartcardArray, _recipeNamesOffset);
                this._groupNamesArray.CopyTo(smartcardArray, _groupNamesOffset);
                this._ovenSetPointArrayi3.CopyTo(smartcardArray, OVEN_SET_POINT_OFFSET);

                // Legacy gaps: the recipes end at 6800 and the names start at 6864 (64 bytes); the
                // names end at 10064 and the group names start at 10240 (176); the group names end
                // at 10560 and the set points start at 16272 (5712); the set points end at 16280
                // and the CRC starts at 16382 (102).
                if (OvenConnectCompatibleEncoder.Legacy == _feature)
                {
                    byte[] recipeOffsetPadding = ByteUtils.populateBuffer(64, 0xFF);
                    recipeOffsetPadding.CopyTo(smartcardArray, _recipeNamesOffset - 64);
                    byte[] groupOffsetPadding = ByteUtils.populateBuffer(176, 0xFF);
                    groupOffsetPadding.CopyTo(smartcardArray, _groupNamesOffset - 176);
                    byte[] cooktempOffsetPadding = ByteUtils.populateBuffer(5712, 0xFF);
                    cooktempOffsetPadding.CopyTo(smartcardArray, OVEN_SET_POINT_OFFSET - 5712);
                    byte[] crcPadding = ByteUtils.populateBuffer(102, 0xFF);
                    crcPadding.CopyTo(smartcardArray, CHECKSUM_OFFSET - 102);
                }
                else if (OvenConnectCompatibleEncoder.EventMsgs == _feature)
                {
                    // In EventMsgs the sections sit back to back; only the set points, ending at
                    // 61520+8=61528, are followed by a 470-byte gap to the CRC at 61998.
                    byte[] crcPadding = ByteUtils.populateBuffer(470, 0xFF);
                    crcPadding.CopyTo(smartcardArray, CHECKSUM_OFFSET - 470);
                }
                else if (OvenConnectCompatibleEncoder.EventMsgs < _feature)
                {
                    // One 2048-byte block fills the gap before the group icons and the gap before
                    // the recipe names. For Icons, the recipes end at 109200 and the icons start
                    // at 111248; the icons end at 111248+20*512=121488 and the names start at
                    // 123536.
                    byte[] groupIconsCookTempOffsetPadding = ByteUtils.populateBuffer(2048, 0xFF);
                    groupIconsCookTempOffsetPadding.CopyTo(smartcardArray, _groupIconsOffset - 2048);
                    groupIconsCookTempOffsetPadding.CopyTo(smartcardArray, _recipeNamesOffset - 2048);
                    this._groupIconsArray.CopyTo(smartcardArray, _groupIconsOffset);
                    // For Icons, the names end at 126736 and the group names start at 127632 (896
                    // bytes); the group names end at 127952 and the set points start at 128144
                    // (192); the set points end at 128152 and the CRC starts at 128254 (102).
                    // EventMsgsIcons has the same gap sizes.
                    byte[] groupOffsetPadding = ByteUtils.populateBuffer(896, 0xFF);
                    groupOffsetPadding.CopyTo(smartcardArray, _groupNamesOffset - 896);
                    byte[] cooktempOffsetPadding = ByteUtils.populateBuffer(192, 0xFF);
                    cooktempOffsetPadding.CopyTo(smartcardArray, OVEN_SET_POINT_OFFSET - 192);
                    byte[] crcPadding = ByteUtils.populateBuffer(102, 0xFF);
                    crcPadding.CopyTo(smartcardArray, CHECKSUM_OFFSET - 102);
                }

                // The CRC is taken only after every section and every gap fill is in place, and it
                // is written into the two bytes it does not cover.
                Array.Copy(smartcardArray, checkSumBytes, CHECKSUM_OFFSET);
                setCRC16CheckSum(ref checkSumBytes);
                _crc16ChecksumArray.CopyTo(smartcardArray, CHECKSUM_OFFSET);
            }
            else
            {
                // The I3-PBLX image places recipes at 0, recipe names at 13600, group names at
                // 20000, top group names at 20640 and set points at 20704 to 20711, with the CRC
                // in the last two bytes of the 20720-byte image.
                int i3CheckSumOffset = 20718;
                checkSumBytes = new byte[i3CheckSumOffset];

                smartcardArray = ByteUtils.populateBuffer(SMARTCARD_ARRAY_SIZE, 0x01);
                this._recipesArray.CopyTo(smartcardArray, 0);
                this._recipeNamesArray.CopyTo(smartcardArray, 13600);
                this._groupNamesArray.CopyTo(smartcardArray, 20000);
                this._topGroupNamesArray.CopyTo(smartcardArray, 20640);
                this._ovenSetPointArrayi3.CopyTo(smartcardArray, 20704);

                Array.Copy(smartcardArray, checkSumBytes, i3CheckSumOffset);
                setCRC16CheckSum(ref checkSumBytes);
                _crc16ChecksumArray.CopyTo(smartcardArray, i3CheckSumOffset);

                
            }

            return smartcardArray;

        }
    }
}
