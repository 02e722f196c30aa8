/*
 * Reads fields out of a raw smart card byte image at offsets the caller supplies: fixed-width
 * names, recipe cook times, per-recipe cook events, the oven model and product ID strings, and
 * two-byte temperatures. Every method is static and keeps no state apart from the useUnicode
 * switch. That switch changes how getNamesArray decodes names for the oven types that honour it,
 * so it must be set before names are read. Recipe records are 16 bytes each: minutes and seconds
 * first, then two extra bytes on VISION cards, then six two-byte events.
 */
using System;
using System.Text;
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Measures;
using ChefCommPlus.Memento;
using ChefCommPlus.Utilities;

namespace ChefCommPlus.Device
{
    public class DecoderUtils
    {
        /// <summary>
        /// The energy byte of an event packs two levels: the low nibble is air and the high nibble
        /// is wave, each a count of 10 percent steps.
        /// </summary>
        private static int AIR_MASK = 0xf;
        private static int WAVE_MASK = 0xf0;
        /// <summary>
        /// Shared by all callers; getNamesArray reads it only for VISION and the second group of
        /// oven types.
        /// </summary>
        private static bool _unicode = false;

        public static bool useUnicode
        {
            set { _unicode = value; }
            get { return _unicode;  }
        }

        /// <summary>
        /// Each name occupies 16 card bytes, read in turn from namesOffset. The first group of
        /// types copies only the first 12 bytes and skips the other 4, leaving the end of the
        /// buffer blank; the later group copies all 16. An oven type not in the switch leaves every
        /// name blank and never advances the offset. Reading past the end of smartCardArray throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static string[] getNamesArray(int numNames, OvenType ovType, int namesOffset, byte[] smartCardArray)
        {
            string[] names = new string[numNames];
            int offset = namesOffset;
            bool unicode = false;
            for (int i = 0; i < names.Length; i++)
            {
                byte[] buf = ByteUtils.populateBufferWithBlanks(16);
                for (int j = 0; j < buf.Length; j++)
                {
                    switch (ovType)
                    {
                        case OvenType.JET_II:
                        case OvenType.CTOA:
                        case OvenType.I4:
                        case OvenType.I5HC:
                            if (j < 12)
                                buf[j] = smartCardArray[offset++];
                            else
                                offset++;
                            break;
                        case OvenType.VISION:
                            // Once set, the local flag stays for all later names in this call.
                            unicode = _unicode;
                            if (j < 12)
                                buf[j] = smartCardArray[offset++];
                            else
                                offset++;
                            break;
                        case OvenType.ENCORE:
                        case OvenType.I6:
                        case OvenType.I7:
                        case OvenType.E5:
                        case OvenType.I5MULTI:
                        case OvenType.EFC120:
                        case OvenType.ET2:
                        case OvenType.EV5:
                        case OvenType.EC5:
                        case OvenType.I3:
                        case OvenType.I5HORC:
                        case OvenType.EFC130:
                        case OvenType.DC5:
                        case OvenType.RC5:
                        case OvenType.INSPIRE:
                            unicode = _unicode;
                            buf[j] = smartCardArray[offset++];
                            break;
                        case OvenType.C30:
                            buf[j] = smartCardArray[offset++];
                            break;
                    }
                }
                string name;
                // Encoding.Default depends on the platform. In Unicode mode 16 bytes give at most
                // 8 UTF-16 characters, so the loop pads with spaces up to 16 characters; for
                // example, 8 decoded characters get 8 spaces appended.
                if (!unicode)
                {
                    name = Encoding.Default.GetString(buf);
                }
                else
                {
                    name = Encoding.Unicode.GetString(buf);
                    for (int j = name.Length; j < buf.Length; j++)
                    {
                        name += " ";
                    }
                }
                names[i] = name;
            }
            return names;
        }

        /// <summary>
        /// Recipe n starts at recipesOffset + n * 16; its first byte is minutes and its second is
        /// seconds. Example: bytes 2 and 30 give 2 * 60 + 30 = 150 seconds.
        /// </summary>
        public static int getRecipeTime(int recipeCnt, int recipesOffset, byte[] smartCardArray)
        {
            int offset = recipesOffset + (recipeCnt * 16);
            int minutes = ByteUtils.getIntFromByte(smartCardArray[offset++]);
            int seconds = ByteUtils.getIntFromByte(smartCardArray[offset]);
            int timeval = (minutes * 60) + seconds;

            return timeval;
        }

        /// <summary>
        /// Encoding.ASCII turns any byte above 127 into '?'.
        /// </summary>
        public static string getOvenModel(int modelOffset, byte[] smartCardArray)
        {
            int offset = modelOffset;
            byte[] buf = new byte[2];
            for (int i = 0; i < buf.Length; i++)
            {
                buf[i] = smartCardArray[offset++];
            }
            string val = Encoding.ASCII.GetString(buf);

            return val;
        }

        /// <summary>
        /// Same as getOvenModel but 12 bytes wide; padding bytes stay in the returned string.
        /// </summary>
        public static string getProductID(int productIdOffset, byte[] smartCardArray)
        {
            int offset = productIdOffset;
            byte[] buf = new byte[12];
            for (int i = 0; i < buf.Length; i++)
            {
                buf[i] = smartCardArray[offset++];
            }
            string val = Encoding.ASCII.GetString(buf);

            return val;
        }

        /// <summary>
        /// Cuts itemName into NumItemLabelRows rows of NumItemLabelCharactersPerRow characters and
        /// trims each one. The first row is always kept, even when empty, and later rows only when
        /// they hold non-blank text. itemName must have at least rows * width characters, or
        /// ToCharArray throws ArgumentOutOfRangeException. Example: with width 8 and two rows,
        /// "PIZZA   SLICE   " gives "PIZZA" and "SLICE".
        /// </summary>
        public static System.Collections.Generic.List<string> BuildDisplayNameList(string itemName, OvenRevision rev)
        {
            int itemLogicalRowLength = rev.OvenModel.NumItemLabelCharactersPerRow;
            System.Collections.Generic.List<string> displayRows = new System.Collections.Generic.List<string>();
            for (int i = 0; i < rev.OvenModel.NumItemLabelRows; i++)
            {
                string row = new string(itemName.ToCharArray(i * itemLogicalRowLength, itemLogicalRowLength));
                if (i == 0 || row.Trim().Length > 0)
                    displayRows.Add(row.Trim());
            }
            return displayRows;
        }

        /// <summary>
        /// The six two-byte events follow the time bytes and end inside the 16-byte record: 2 + 12
        /// = 14 bytes, or 16 on VISION. The first byte of each event is its percent of cook time,
        /// taken raw.
        /// </summary>
        public static EventMemento[] getRecipeEvents(int recipeCnt, int recipesOffset, byte[] smartCardArray, OvenType ovType)
        {
            EventMemento[] retVal = new EventMemento[6];
            int offset = (recipeCnt * 16) + recipesOffset + 2;

            if (ovType == OvenType.VISION)
                offset += 2;

            for (int i = 0; i < retVal.Length; i++)
            {
                int percentTime = smartCardArray[offset++];
                int eventEnergy = smartCardArray[offset++];
                int waveMasked = eventEnergy & WAVE_MASK;
                // Example: energy byte 0x73 gives wave (0x70 / 0x10) * 10 = 70 and air 3 * 10 =
                // 30.
                waveMasked = (waveMasked / 0x10) * 10;
                CookModeMemento wave = new CookModeMemento();
                wave.Type = "WAVE";
                wave.PercentPower = waveMasked;

                int airMasked = eventEnergy & AIR_MASK;
                airMasked = airMasked * 10;
                CookModeMemento air = new CookModeMemento();
                air.Type = "AIR";
                air.PercentPower = airMasked;

                EventMemento currEvent = new EventMemento();
                currEvent.PercentTime = percentTime;
                currEvent.CookModes.Add(wave);
                currEvent.CookModes.Add(air);

                retVal[i] = currEvent;
            }
            return retVal;
        }

        /// <summary>
        /// Passes the two bytes to getIntFromBytes in card order; the inverse variants below swap
        /// them first.
        /// </summary>
        public static int getTemperatureValue(int offset, byte[] smartCardArray)
        {
            byte[] buf = new byte[2];
            int index = offset;
            buf[0] = smartCardArray[index];
            buf[1] = smartCardArray[index + 1];

            return ByteUtils.getIntFromBytes(buf);
        }

        public static int getInverseTemperatureValue(int offset, byte[] smartCardArray)
        {
            byte[] buf = new byte[2];
            int index = offset;
            buf[1] = smartCardArray[index];
            buf[0] = smartCardArray[index + 1];

            return ByteUtils.getIntFromBytes(buf);
        }

        /// <summary>
        /// Swaps the bytes the same way as getInverseTemperatureValue, but converts them through
        /// getShortFromBytes instead of getIntFromBytes.
        /// </summary>
        public static int getInverseTemperatureValue_Encore(int offset, byte[] smartCardArray)
        {
            byte[] buf = new byte[2];
            int index = offset;
            buf[1] = smartCardArray[index];
            buf[0] = smartCardArray[index + 1];

            return ByteUtils.getShortFromBytes(buf);
        }
    }
}
