/*
 * Builds the 32768-byte card image for HHS and HHS_PAN ovens from _menu, and a link image that
 * places a header before it. buildSmartcardArray writes the version block with model "Hs". It then
 * calls processHHSMultiMenu, which blanks the block arrays again, fills them by flat slot while
 * walking menus, groups and recipes, and creates the set point bytes. The blocks go to fixed
 * offsets, and a CRC-16/XMODEM of the first 32766 bytes of the finished image fills the last two.
 * The decoder in this document reads this layout back.
 */
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Memento;
using ChefCommPlus.Utilities;
using System.Collections.Generic;



namespace ChefCommPlus.Device
{
    public class HHSOvenEncoder : OvenConnectCompatibleEncoder
    {
        /// <summary>
        /// Null until setOvenSetPoint_HHS runs, so buildSmartcardArray's copy depends on
        /// processHHSMultiMenu having run first.
        /// </summary>
        byte[] _ovenSetPointArray; 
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
        /// 10 groups per menu and 10 recipes per group give each menu 100 recipe slots; the 800
        /// slots fill 8000 or 9600 bytes.
        /// </summary>
        static int MAX_RECIPES_PER_GROUP = 10;
        static int MAX_GROUPS_PER_MENU = 10;
        static int SMARTCARD_ARRAY_SIZE = 32768;

        static int MENU_NAME_LENGTH = 16;
        static int GROUP_NAME_LENGTH = 16;
        static int ITEM_NAME_LENGTH = 16;



        /// <summary>
        /// Byte 6 of the version block: 3 for HHS and 4 for HHS_PAN. The decoder checks it against
        /// the oven type.
        /// </summary>
        int _version = 3;
        public HHSOvenEncoder(OvenRevision revision, bool OvenConnect) : base(revision, OvenConnect)
        {
            // The blocks follow each other from byte 32: 8000 recipe bytes up to 8032, then 12800
            // bytes of recipe names up to 20832, then 1280 bytes of group names up to 22112, then
            // 128 bytes of menu names.
            if (_revision.RevisionID == "HHS")
            {
                _recipesArray = ByteUtils.populateBufferWithBlanks(8000);
                _menuNamesOffset = 22112;
                _recipeNamesOffset = 8032;
                _groupNamesOffset = 20832;
            }
            else if (_revision.RevisionID == "HHS_PAN")
            {
                // 12-byte records make a 9600-byte block, so every later offset moves by 1600.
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
        /// Each top-level item's position in Items becomes its menu slot, and so fixes the offsets
        /// of its names and recipes.
        /// </summary>
        private void processHHSMultiMenu(MenuMemento myMenu)
        {
            // Blank again, so nothing of an earlier menu on this encoder stays.
            _recipesArray = ByteUtils.populateBufferWithBlanks(_recipesArray.Length);
            _recipeNamesArray = ByteUtils.populateBufferWithBlanks(_recipeNamesArray.Length);
            _groupNamesArray = ByteUtils.populateBufferWithBlanks(_groupNamesArray.Length);
            _menuNamesArray = ByteUtils.populateBufferWithBlanks(_menuNamesArray.Length);
            int numMenus = 0;
            foreach (var menuItemMemento in myMenu.Items)
            {
                processMenu(menuItemMemento, numMenus);
                numMenus++;
            }
            // Runs after the menu walk and creates the set point array that buildSmartcardArray
            // copies next.
            setOvenSetPoint_HHS(myMenu.CookTemps);
        }
        private void processMenu(ItemMemento menu, int numMenus)
        {

            var displayNames = menu.DisplayNames;
            var cascadedMenuNames = EncoderUtils.BuildDisplayNameString(displayNames, _revision);
            byte[] menuMB = ByteUtils.setStringToAsciiBytesI5(cascadedMenuNames, MENU_NAME_LENGTH, 0x20);
            // Menu n goes to n × 16 in the menu name block, padded with spaces (0x20) or cut to 16
            // bytes.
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
                // For slot 123, an HHS_PAN record goes to byte 123 × 12 = 1476 of the recipe block
                // (card 1508). Its name goes to 123 × 16 = 1968 in the name block (card 9632 +
                // 1968 = 11600).
                int recCnt = localOffset + recCntLoc;
                recipeMB.CopyTo(_recipesArray, recCnt * recipeMB.Length);
                recipeNameMB.CopyTo(_recipeNamesArray, recCnt * recipeNameMB.Length);
                localOffset++;
            }
        }
       
        /// <summary>
        /// Four two-byte events fill bytes 0 to 7 and the cook time fills bytes 8 and 9; on HHS_PAN
        /// the check food time fills bytes 10 and 11.
        /// </summary>
        private byte[] processRecipe(ItemMemento recipe)
        {
            byte[] recipeByteArray;

            if (_revision.RevisionID == "HHS_PAN")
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
            // Minutes × 100 + seconds: 75 s is 1 min 15 s, stored as 115.
            int tmp = m * 100 + s;
            byte[] tempByteArray = ByteUtils.setNBytes(2, tmp);
            // Stored in the reverse of setNBytes' order; the decoder's getCookTime swaps the bytes
            // back.
            recipeByteArray[8] = tempByteArray[1];
            recipeByteArray[9] = tempByteArray[0];

            if (_revision.RevisionID == "HHS_PAN")
            {
                // The check food time uses the same encoding; the int cast drops fractional
                // seconds.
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
        /// Byte 0 is the percent of time and byte 1 the TOPAIR power. With no TOPAIR mode the power
        /// stays 0, and with several the last one wins.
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
        private void setOvenSetPoint_HHS(IList<TemperatureTableEntry> ovenTemps)
        {
            // Starts with 255 in all 16 bytes, so with four temperatures bytes 8 to 15 stay 255.
            // Entry k fills bytes 2k and 2k + 1, swapped like the cook time.
            _ovenSetPointArray = ByteUtils.populateBuffer(16, 255);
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
        /// Computes the CRC over buildCheckSumArray's output and keeps it in _crc16ChecksumArray.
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
        /// Computes the same CRC over the caller's array, which it only reads, and stores the
        /// result in setNBytes' order without the time swap.
        /// </summary>
        private void setCRC16CheckSum(ref byte[] checkSumArray)
        {
            CRCTool crcTool = new CRCTool();
            // Init CRC16
            crcTool.Init(CRCTool.CRCCode.CRC16_XMODEM);

            // Execute CRC16
            ulong res = crcTool.crctablefast(checkSumArray);

            _crc16ChecksumArray = ByteUtils.setNBytes(2, (int)res);

        }


        /// <summary>
        /// A full-size array holding only the recipe and name blocks at their card offsets; the
        /// version block and set points are not copied, so those bytes stay zero.
        /// </summary>
        byte[] buildCheckSumArray()
        {
            byte[] cArray = new byte[SMARTCARD_ARRAY_SIZE];
            

            _recipesArray.CopyTo(cArray, 32);
            _recipeNamesArray.CopyTo(cArray, _recipeNamesOffset);
            _groupNamesArray.CopyTo(cArray, _groupNamesOffset);
            _menuNamesArray.CopyTo(cArray, _menuNamesOffset);

            return cArray;
        }

        protected override void processOvenConnectHeader(byte ovenConnectMenuCheckSum)
        {

            // Model code "Hs" for the header, the same code as bytes 4 and 5 of the card.
            processOvenConnectHeader(ovenConnectMenuCheckSum, "Hs");
        }

        public override byte[] buildOvenConnectArray()
        {
            byte[] ovenConnectArray = ByteUtils.populateBuffer(SMARTCARD_ARRAY_SIZE + OVENCONNECTHEADER_ARRAY_SIZE, 0x01);

            byte[] smartcardArray = buildSmartcardArray();

            // The checksum covers the complete card image, CRC included, so buildSmartcardArray
            // has to run first.
            byte ovenConnectCheckSum = EncoderUtils.twosComplement(smartcardArray);

            processOvenConnectHeader(ovenConnectCheckSum);

            _ovenConnectHeader.CopyTo(ovenConnectArray, 0);
            // The card image, CRC included, follows the header.
            smartcardArray.CopyTo(ovenConnectArray, OVENCONNECTHEADER_ARRAY_SIZE);

            return ovenConnectArray;
        }

        public override byte[] buildSmartcardArray()
        {
            byte[] smartcardArray;
            // Receives the first 32766 bytes of the finished image as the CRC input.
            byte[] smaller_smartcardArray = new byte[SMARTCARD_ARRAY_SIZE - 2];
            smartcardArray = ByteUtils.populateBufferWithBlanks(SMARTCARD_ARRAY_SIZE);

            // create the menu version block
            byte[] menuVersion = ByteUtils.populateBuffer(32, 255);

            byte[] menuMB = ByteUtils.setStringToAsciiBytesI5("Menu", 4, 0x20);

            // copy the bytes into the menu version block
            menuMB.CopyTo(menuVersion, 0);

            byte[] modelMB = ByteUtils.setStringToAsciiBytesI5("Hs", 2, 0x20);
            modelMB.CopyTo(menuVersion, 4);
            byte[] verB = ByteUtils.setNBytes(1, _version);
            verB.CopyTo(menuVersion, 6);


            menuVersion.CopyTo(smartcardArray, 0);

            // Fills the block arrays and creates the set point array that the next line copies.
            processHHSMultiMenu(_menu);

            _ovenSetPointArray.CopyTo(smartcardArray, 16);
            _recipesArray.CopyTo(smartcardArray, 32);
            _recipeNamesArray.CopyTo(smartcardArray, _recipeNamesOffset);
            _groupNamesArray.CopyTo(smartcardArray, _groupNamesOffset);
            _menuNamesArray.CopyTo(smartcardArray, _menuNamesOffset);

            // Unlike the HHD encoder, this CRC covers the actual image, version block and blank
            // fill included, up to the two CRC bytes.
            System.Array.Copy(smartcardArray, smaller_smartcardArray, SMARTCARD_ARRAY_SIZE - 2);
            setCRC16CheckSum(ref smaller_smartcardArray);

            // The CRC bytes land at 32766 and 32767.
            _crc16ChecksumArray.CopyTo(smartcardArray, SMARTCARD_ARRAY_SIZE-2);

            return smartcardArray;
        }

    }
}
