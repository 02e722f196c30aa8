using System;
using System.Collections.Generic;
using System.Linq;
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Memento;

namespace ChefCommPlus.Device
{
    /// <summary>
    /// Builds the HHC card image. The layout is a 5-byte header, eight 20-byte recipe blocks, eight
    /// 4-byte belt speed blocks, and a checksum at byte 197.
    /// </summary>
    public class HHCOvenEncoder : OvenMenuEncoder
    {
        /// <summary>
        /// The recipes array is the df2 section of the card
        /// All blocks are ties to a recipe and are the same for all belt HHC ovens
        /// HHC_BELT_SPEED_BLOCK_REVERSE_MSB                    = 0x00
        /// HHC_BELT_SPEED_BLOCK_REVERSE_LSB                    = 0x01
        /// HHC_BELT_SPEED_BLOCK_FORWARD_MSB                    = 0x02
        /// HHC_BELT_SPEED_BLOCK_FORWARD_LSB                    = 0x03
        /// </summary>

        private byte[] _recipesArray;
        private OvenRevision _revision;
        private OvenRevision.RevisionType _revisionType;

        private static int RECIPES_ARRAY_SIZE = 160;

        //Eight recipes supported
        private static int MAX_RECIPES = 8;

        //Oven menu from where data comes
        private MenuMemento _menu = new MenuMemento();

        #region Constructor

        //Constructor
        public HHCOvenEncoder(OvenRevision revision)
        {
            _revision = revision;
            _recipesArray = ByteUtils.populateBuffer(RECIPES_ARRAY_SIZE, 0);
        }
        #endregion

        #region Public Methods

        //Takes a menu and converts it into a byte array for writing to a file
        public byte[] Encode(MenuMemento menu)
        {
            _menu = menu;
            return buildSmartcardArray();
        }

        //Creates a recipe header byte array
        private byte[] recipeHeader()
        {
            // The last header byte is the recipe count, always 8, and the decoder loops over that
            // many recipes. The menu therefore needs exactly eight recipes, or the blocks, belt
            // speeds and checksum position no longer line up.
            byte[] bytes = { 0x48, 0x48, 0x43, 0x01, 0x08 }; // HHC | FileSubVersion 1 | number of menu items
            return bytes;
        }

        #endregion

        #region Private Methods
        public byte[] buildSmartcardArray()
        {
            // Populate the array with zeros in all positions
            byte[] df2_array = ByteUtils.populateBuffer(16384, 0);

            byte[] recipeHeader = this.recipeHeader();
            // Copy the header into the final byte[]
            recipeHeader.CopyTo(df2_array, 0);

            // Need to get the recipe information now

            // we only have on 'menu' memento so grab it, get items to form recipes in it.
            ItemMemento grpItems = _menu.Items[0];

            IList<ItemMemento> recipesItems = grpItems.Items;

            int offset = 5;

            foreach (var recipeItem in recipesItems)
            {
                // recipe name, take the first 16 ASCII characters of recipe name
                var names = recipeItem.DisplayNames;
                var recipeName = EncoderUtils.BuildDisplayNameString(names, _revision);
                // Names are cut or space-padded to exactly 16 bytes.
                byte[] recipeNamebytes = setStringToAsciiBytesHHC(recipeName, 16);
                recipeNamebytes.CopyTo(df2_array, offset);
                offset += 16;

                // cook temperature
                int setTemp = recipeItem.Recipe.ProfileTemperatureEntry.Fahrenheit;
                // The temperature is written as a big-endian 2-byte Fahrenheit value in block
                // bytes 16 and 17.
                byte[] settemperature = ByteUtils.setNBytes(2, setTemp);
                settemperature.CopyTo(df2_array, offset);
                offset += 2;

                EventMemento eventMemento = recipeItem.Recipe.Events[0];
                IList<CookModeMemento> cookModeMementos = eventMemento.CookModes;

                byte[] percentpower = new byte[2];

                // -1 is kept for a missing air mode, and setOneByte stores that as 0xFF.
                int topAir = -1, bottomAir = -1;
                foreach (var cookMode in cookModeMementos)
                {
                    switch (cookMode.Type)
                    {
                        case "TOPAIR":
                            topAir = cookMode.PercentPower;
                            break;
                        case "BOTTOMAIR":
                            bottomAir = cookMode.PercentPower;
                            break;
                    }
                }

                // Top Air Percentage
                percentpower[0] = ByteUtils.setOneByte(topAir);
                // Bottom Air Percentage
                percentpower[1] = ByteUtils.setOneByte(bottomAir);
                percentpower.CopyTo(df2_array, offset);
                offset += 2;
            }

            // Belt Speed Block
            foreach (var recipeItem in recipesItems)
            {
                byte[] beltSpeedbytes = new byte[4];

                // Seconds are truncated to whole seconds and stored big-endian, reverse speed
                // first and then forward speed.
                byte[] timebytes = ByteUtils.setNBytes(2, (int)recipeItem.Recipe.BeltSpeedR.TotalSeconds);
                beltSpeedbytes[0] = timebytes[0];
                beltSpeedbytes[1] = timebytes[1];
                timebytes = ByteUtils.setNBytes(2, (int)recipeItem.Recipe.BeltSpeedF.TotalSeconds);
                beltSpeedbytes[2] = timebytes[0];
                beltSpeedbytes[3] = timebytes[1];
                // Can throw this in now since it's self contained
                beltSpeedbytes.CopyTo(df2_array, offset);
                offset += 4;

            }

            // Checksum: negated sum of the preceding bytes
            // ----- DF2 ------
            int sum = 0;
            // The checksum covers bytes 0 to 196: header 5 + recipes 160 + belt 32 = 197.
            for (int i = 0; i < 197; ++i)
                sum += df2_array[i];

            // The low byte of -sum goes into byte 197, so bytes 0 to 197 add up to 0 mod 256.
            // Example: a sum of 0x1234 gives 0xCC.
            sum = -sum;

            df2_array[197] = ByteUtils.setOneByte(sum);


            return df2_array;
        }

        public static byte[] setStringToAsciiBytesHHC(string s, int nBytes)
        {
            byte[] byteVector = new byte[nBytes];
            char[] ca = s.ToCharArray();
            int cnt = 0;

            // When s is longer than nBytes, padCnt is negative and no padding is written.
            int padCnt = nBytes - s.Length;
            for (int i = 0; i < s.Length && cnt < nBytes; i++)
            {
                byteVector[cnt++] = (byte)ca[i];
            }
            for (int i = 0; i < padCnt; i++)
            {
                byteVector[cnt++] = (byte)' '; // Pad with white space
            }
            return byteVector;
        }
        #endregion
    }
}
