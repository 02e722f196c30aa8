/*
 * Turns the menu in _menu into a 32768-byte card image for the HHD or HHD_PAN revision, and into a
 * link image that puts a header in front of that card image. buildSmartcardArray writes the
 * 32-byte version block, then processHHDMultiMenu blanks the block arrays again and walks menus,
 * groups and recipes. Each encoded record and 16-byte name goes to a slot set by its menu, group
 * and recipe position. The set point, recipe and name blocks are then copied to fixed card
 * offsets, and a CRC-16/XMODEM over them fills the last two bytes. buildOvenConnectArray builds
 * the card first, because the header needs a checksum of the finished image.
 */
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Memento;
using ChefCommPlus.Utilities;
using System.Collections.Generic;


namespace ChefCommPlus.Device
{
    public class HHDOvenEncoder : OvenConnectCompatibleEncoder
    {
        /// <summary>
        /// Sixteen bytes at card offset 16, two per cook temperature, so eight entries fit; slots
        /// that are not written stay zero.
        /// </summary>
        byte[] _ovenSetPointArray = new byte[16]; 
        byte[] _recipesArray;
        byte[] _recipeNamesArray;
        byte[] _groupNamesArray;
        byte[] _menuNamesArray;
        byte[] _crc16ChecksumArray = new byte[2]; 
        protected int _recipesOffset;
        protected int _groupNamesOffset;
        protected int _recipeNamesOffset;
        int _menuNamesOffset;
        /// <summary>
        /// These capacities set the block geometry: 8 menus of 10 groups of 10 recipes give 800
        /// recipe slots, 80 group slots and 8 menu slots, each name taking 16 bytes.
        /// </summary>
        static int MAX_RECIPES_PER_GROUP = 10;
        static int MAX_GROUPS_PER_MENU = 10;
        static int MAX_MENUS = 8;
        /// <summary>
        /// The CRC takes the last two bytes of this size, 32766 and 32767.
        /// </summary>
        static int SMARTCARD_ARRAY_SIZE = 32768;

        static int MENU_NAME_LENGTH = 16;
        static int GROUP_NAME_LENGTH = 16;
        static int ITEM_NAME_LENGTH = 16;

        /// <summary>
        /// Written to byte 6 of the version block; HHD_PAN raises it to 4.
        /// </summary>
        int _version = 3;
        public HHDOvenEncoder(OvenRevision revision, bool OvenConnect) : base(revision, OvenConnect)
        {
            // The blocks follow each other after the 32-byte version and set point area. HHD
            // recipes take 800 × 10 = 8000 bytes, from 32 to 8032. Recipe names take 800 × 16 =
            // 12800 bytes, up to 20832. Group names take 80 × 16 = 1280 bytes, up to 22112, and 8
            // × 16 = 128 bytes of menu names follow.
            if (_revision.RevisionID == "HHD")
            {
                _recipesArray = ByteUtils.populateBufferWithBlanks(8000);
                _menuNamesOffset = 22112;
                _recipeNamesOffset = 8032;
                _groupNamesOffset = 20832;
            }
            else if(_revision.RevisionID == "HHD_PAN")
            {
                // HHD_PAN records carry two more bytes for the check food time, so the recipe
                // block grows to 800 × 12 = 9600 bytes and every later offset moves by 1600, for
                // example 8032 to 9632.
                _recipesArray = ByteUtils.populateBufferWithBlanks(9600);
                _recipeNamesOffset = 9632;
                _groupNamesOffset = 22432;
                _menuNamesOffset = 23712;
                _version = 4;
            }
            _recipeNamesArray = ByteUtils.populateBufferWithBlanks(12800);
            _groupNamesArray = ByteUtils.populateBufferWithBlanks(1280);
            _menuNamesArray = ByteUtils.populateBufferWithBlanks(128);
       }
        /// <summary>
        /// Each top-level item's position in Items becomes its menu slot, and so fixes where its
        /// names and recipes land on the card.
        /// </summary>
        private void processHHDMultiMenu(MenuMemento myMenu)
        {
            // Blank again, so nothing of an earlier menu on this encoder stays.
            _recipesArray = ByteUtils.populateBufferWithBlanks(_recipesArray.Length);
            _recipeNamesArray = ByteUtils.populateBufferWithBlanks(_recipeNamesArray.Length);
            _groupNamesArray = ByteUtils.populateBufferWithBlanks(_groupNamesArray.Length);
            _menuNamesArray = ByteUtils.populateBufferWithBlanks(_menuNamesArray.Length);
            // Fresh zeroed set point bytes, so temperatures from an earlier build do not linger in
            // unused slots.
            _ovenSetPointArray = new byte[16];
            int numMenus = 0;
            foreach (var menuItemMemento in myMenu.Items)
            {
                processMenu(menuItemMemento, numMenus);
                numMenus++;
             }
            setOvenSetPoint_HHD(myMenu.CookTemps);
        }
        private void processMenu(ItemMemento menu, int numMenus)
        {
            
            var displayNames = menu.DisplayNames;
            var cascadedMenuNames = EncoderUtils.BuildDisplayNameString(displayNames, _revision);
            // Each name is cut, or padded with spaces (0x20), to 16 bytes, so menu n starts at
            // byte n × 16; the third menu (n = 2) starts at 32.
            byte[] menuMB = ByteUtils.setStringToAsciiBytesI5(cascadedMenuNames, MENU_NAME_LENGTH, 0x20);
            menuMB.CopyTo(_menuNamesArray, numMenus * menuMB.Length);

            int numGroups = 0;
            foreach (var groupItemMemento in menu.Items)
            {
                 processGroup(groupItemMemento, numMenus, numGroups);
                 numGroups++;
            }
        }
        private void processGroup(ItemMemento group, int numMenus, int numGroups)
        {
            // Flat slot of this group's first recipe: menu 1, group 2 gives (1 × 10 + 2) × 10 =
            // 120.
            int recCntLoc = (numMenus * MAX_GROUPS_PER_MENU + numGroups) * MAX_RECIPES_PER_GROUP;

            var displayNames = group.DisplayNames;
            var cascadedGroupNames = EncoderUtils.BuildDisplayNameString(displayNames, _revision);
            byte[] groupMB = ByteUtils.setStringToAsciiBytesI5(cascadedGroupNames, GROUP_NAME_LENGTH, 0x20);
            // Group names use the flat group index times 16, so menu 1, group 2 sits at 12 × 16 =
            // 192 in the group block.
            groupMB.CopyTo(_groupNamesArray, (numMenus * MAX_GROUPS_PER_MENU + numGroups) * groupMB.Length);
          
            // populate the arrays
            int localOffset = 0;
            List<ItemMemento> recipes = group.Items;

            foreach (var item in recipes)
            {
                byte[] recipeMB = processRecipe(item);        
                var recipeDisplayNames = item.DisplayNames;
                var cascadedRecipeNames = EncoderUtils.BuildDisplayNameString(recipeDisplayNames, _revision);
                byte[] recipeNameMB = ByteUtils.setStringToAsciiBytesI5(cascadedRecipeNames, ITEM_NAME_LENGTH, 0x20);
                // The fourth recipe (localOffset 3) after slot base 120 is slot 123. Its record
                // goes to byte 1230 of the HHD recipe block (card 1262), and its name to byte 1968
                // of the name block (card 10000).
                int recCnt = localOffset + recCntLoc;
                recipeMB.CopyTo(_recipesArray, recCnt * recipeMB.Length);
                recipeNameMB.CopyTo(_recipeNamesArray, recCnt * recipeNameMB.Length);
                localOffset++;
            }
          
        }

        /// <summary>
        /// Events take two bytes each from byte 0, so four events fill bytes 0 to 7, and bytes 8
        /// and 9 then hold the cook time.
        /// </summary>
        private byte[] processRecipe(ItemMemento recipe)
        {
            byte[] recipeByteArray;
            
            if (_revision.RevisionID == "HHD_PAN")
            {
                recipeByteArray = new byte[12];
            } 
            else
            {
                recipeByteArray = new byte[10];
            }

            RecipeMemento recipeMemento = recipe.Recipe;
            int posCnt = 0;
            IList<EventMemento> events = recipeMemento.Events;
            foreach (EventMemento myEvent in events)
            {
                byte[] tempMB = processEvent(myEvent);
                tempMB.CopyTo(recipeByteArray, posCnt * tempMB.Length);
                posCnt++;
            }
            int cookTime = recipeMemento.CookTime;
            int s = cookTime % 60;
            int m = (cookTime / 60);
            // Times are stored as minutes × 100 + seconds rather than as seconds: 150 s is 2 min
            // 30 s, stored as 230.
            int tmp = m * 100 + s;
            byte[] tempByteArray = ByteUtils.setNBytes(2, tmp);
            // The two bytes go in the reverse of setNBytes' order, the same swap the decoder's
            // getCookTime undoes.
            recipeByteArray[8] = tempByteArray[1];
            recipeByteArray[9] = tempByteArray[0];

            if (_revision.RevisionID == "HHD_PAN")
            {
                // The check food time uses the same encoding in bytes 10 and 11; the int cast
                // drops fractional seconds.
                cookTime = (int)recipeMemento.CheckFoodTime.TotalSeconds;
                s = cookTime % 60;
                m = (cookTime / 60);
                tmp = m * 100 + s;
                byte[] tempB = ByteUtils.setNBytes(2, tmp);
                recipeByteArray[10] = tempB[1];
                recipeByteArray[11] = tempB[0];
            }

            return recipeByteArray;
        }
        /// <summary>
        /// Byte 0 is the event's percent of time and byte 1 its TOPAIR power. Other cook mode types
        /// are ignored, a missing TOPAIR mode leaves the power at 0, and if several appear the last
        /// one wins.
        /// </summary>
        private byte[] processEvent(EventMemento myEvent)
        {
            byte[] tempByteArray = new byte[2];
            tempByteArray[0] = ByteUtils.setOneByte(myEvent.PercentTime);
            IList<CookModeMemento> cookModes = myEvent.CookModes;
            foreach (CookModeMemento cmm in cookModes)
            {
                
                switch (cmm.Type)
                {
                    case "TOPAIR":
                        tempByteArray[1] = ByteUtils.setOneByte(cmm.PercentPower);
                        break;
                }
            }
            return tempByteArray;
        }
        /// <summary>
        /// lc starts at -1 and is incremented before each store, so entry k fills bytes 2k and 2k +
        /// 1, swapped like the cook time.
        /// </summary>
        private void setOvenSetPoint_HHD(IList<TemperatureTableEntry> ovenTemps)
        {
            int lc = -1;
            foreach (TemperatureTableEntry temp in ovenTemps)
            {
                byte[] tempB = ByteUtils.setNBytes(2, temp.Fahrenheit);
                lc++;
                _ovenSetPointArray[lc] = tempB[1];
                lc++;
                _ovenSetPointArray[lc] = tempB[0];
            }
        }
        /// <summary>
        /// Stores the CRC in setNBytes' byte order, without the swap used for times; the block
        /// arrays must already be filled.
        /// </summary>
        private void setCRC16CheckSum()
        {
            CRCTool crcTool = new CRCTool();
            // Init CRC16
            crcTool.Init(CRCTool.CRCCode.CRC16_XMODEM);

            // Execute CRC16
            byte[] checkSumArray = buildCheckSumArray();
            ulong res = crcTool.crctablefast(checkSumArray);

            _crc16ChecksumArray = ByteUtils.setNBytes(2, (int)res);
        }
        /// <summary>
        /// The CRC input is a separate 32766-byte array, not the card image itself. Only the set
        /// point, recipe and name blocks are copied there, at their card offsets, and every other
        /// byte, the version block included, stays zero.
        /// </summary>
        byte[] buildCheckSumArray()
        {
            byte[] cArray = new byte[32766];

            _ovenSetPointArray.CopyTo(cArray, 16);
            _recipesArray.CopyTo(cArray, 32);
            _recipeNamesArray.CopyTo(cArray, _recipeNamesOffset);
            _groupNamesArray.CopyTo(cArray, _groupNamesOffset);
            _menuNamesArray.CopyTo(cArray, _menuNamesOffset);
           

            return cArray;
        }

        protected override void processOvenConnectHeader(byte ovenConnectMenuCheckSum)
        {

            processOvenConnectHeader(ovenConnectMenuCheckSum, "Hd");
        }

        public override byte[] buildOvenConnectArray()
        {
            // The link image is the card layout shifted by the header size.
            byte[] ovenConnectArray = ByteUtils.populateBuffer(SMARTCARD_ARRAY_SIZE + OVENCONNECTHEADER_ARRAY_SIZE, 0x01);

            byte[] smartcardArray = buildSmartcardArray();

            // Computed over the full 32768-byte card image, so the CRC bytes are covered too.
            byte ovenConnectCheckSum = EncoderUtils.twosComplement(smartcardArray);

            // Runs only once the card image exists, because this call receives that image's
            // checksum before the header bytes are copied.
            processOvenConnectHeader(ovenConnectCheckSum);

            _ovenConnectHeader.CopyTo(ovenConnectArray, 0);
            // The card image, CRC included, follows the header.
            smartcardArray.CopyTo(ovenConnectArray, OVENCONNECTHEADER_ARRAY_SIZE);

            return ovenConnectArray;
        }

        public override byte[] buildSmartcardArray()
        {
            byte[] smartcardArray = ByteUtils.populateBufferWithBlanks(SMARTCARD_ARRAY_SIZE);

            // create the menu version block
            byte[] menuVersion = ByteUtils.populateBuffer(32, 255);

            // Version block layout: "Menu" in bytes 0 to 3, model "Hd" in bytes 4 and 5, and the
            // version in byte 6. The rest starts as 255, and bytes 16 to 31 are later overwritten
            // by the set points.
            byte[] menuMB = ByteUtils.setStringToAsciiBytesI5("Menu", 4, 0x20);

            // copy the bytes into the menu version block
            menuMB.CopyTo(menuVersion, 0);

            byte[] modelMB = ByteUtils.setStringToAsciiBytesI5("Hd", 2, 0x20);
            modelMB.CopyTo(menuVersion, 4);
            byte[] verB = ByteUtils.setNBytes(1, _version);
            verB.CopyTo(menuVersion, 6);


            menuVersion.CopyTo(smartcardArray, 0);

            // Fills the block arrays from _menu; the copies below read what it leaves.
            processHHDMultiMenu(_menu);

            _ovenSetPointArray.CopyTo(smartcardArray, 16);
            _recipesArray.CopyTo(smartcardArray, 32);
            _recipeNamesArray.CopyTo(smartcardArray, _recipeNamesOffset);
            _groupNamesArray.CopyTo(smartcardArray, _groupNamesOffset);
            _menuNamesArray.CopyTo(smartcardArray, _menuNamesOffset);

            setCRC16CheckSum();

            // The CRC goes right after the 32766 bytes that feed it.
            _crc16ChecksumArray.CopyTo(smartcardArray, 32766);
            return smartcardArray;
        }

    }
}
