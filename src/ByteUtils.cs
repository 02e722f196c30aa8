/*
 * Packs strings and integers into the fixed-width byte fields of card images and reads integers
 * back. Each string helper returns a new array of nBytes, truncating long text and filling the
 * rest with a pad or zero byte. The integer helpers come in big-endian forms (setNBytes,
 * getIntFromBytes, getShortFromBytes), where the first byte is the most significant, and
 * little-endian forms (the LittleEndian methods and getIntFromUnswappedBytes), where it is the
 * least.
 */
using System.Linq;

namespace ChefCommPlus.Device
{
    public class ByteUtils
    {
        /// <summary>
        /// The mode is chosen from the first character only: if it is above 0xFF every character is
        /// stored as two bytes, low then high, otherwise every character keeps just its low byte.
        /// Example with nBytes 4: "AB" gives 0x41 0x42 0x20 0x20, and an empty string gives four
        /// pad bytes.
        /// </summary>
        public static byte[] setStringToAsciiBytesI5(string s, int nBytes, byte pad = 32)
        {
            byte[] byteVector = new byte[nBytes];
            char[] ca = s.ToCharArray();
            int cnt = 0;

            bool dblBytes = false;
            if (s.Length > 0 && ca[0] > 0xff)
            {
                dblBytes = true;
            }

            for (int i = 0; i < s.Length && cnt < nBytes; i++)
            {
                if (!dblBytes)
                {
                    byteVector[cnt] = (byte)ca[i];
                    cnt++;
                }
                else
                {
                    // In two-byte mode an odd nBytes has room for only the low byte of the last
                    // character.
                    byteVector[cnt] = (byte)(ca[i] & 0xff);
                    cnt++;
                    if (cnt < nBytes) byteVector[cnt] = (byte)((ca[i] & 0xff00) >> 8);
                    cnt++;
                }
            }
            // After a two-byte write truncated by an odd nBytes, cnt is already past nBytes, so
            // this loop does nothing.
            for (int j = cnt; j < nBytes; j++)
            {
                byteVector[cnt++] = pad;
            }

            return byteVector;
        }

        /// <summary>
        /// Always writes 16 bytes whatever the length: up to 12 characters, pad bytes up to 12,
        /// then four 0xFF bytes. nBytes only sizes the array, so it must be at least 16 or the
        /// writes throw, and any bytes past 16 stay zero. Example: "PIZZA" gives 5 text bytes, 7
        /// pad bytes and four 0xFF.
        /// </summary>
        public static byte[] setStringToAsciiBytesNGC(string s, int nBytes, byte pad = 32)
        {
            byte[] byteVector = new byte[nBytes];
            char[] ca = s.ToCharArray();
            int cnt = 0;
            char flagChar;

            if (s.Length > 12)
            {
                for (int i = 0; i < 12; i++)
                {
                    byteVector[cnt++] = (byte)ca[i];
                }
                for (int j = 0; j < 4; j++)
                {
                    flagChar = '\u00ff';
                    byteVector[cnt++] = (byte)flagChar;
                }
            }
            else
            {
                int padCnt = 12 - s.Length;
                for (int i = 0; i < s.Length; i++)
                {
                    byteVector[cnt++] = (byte)ca[i];
                }
                for (int i = 0; i < padCnt; i++)
                {
                    byteVector[cnt++] = pad;
                }
                for (int j = 0; j < 4; j++)
                {
                    flagChar = '\u00ff';
                    byteVector[cnt++] = (byte)flagChar;
                }
            }
            return byteVector;
        }

        /// <summary>
        /// Same encoding as setStringToAsciiBytesI5, including the first-character choice of one or
        /// two bytes per character.
        /// </summary>
        public static byte[] setStringToAsciiBytesSOTA(string s, int nBytes, byte pad = 32)
        {
            byte[] byteVector = new byte[nBytes];
            char[] ca = s.ToCharArray();
            int cnt = 0;

            bool dblBytes = false;
            if (s.Length > 0 && ca[0] > 0xff)
            {
                dblBytes = true;
            }

            for (int i = 0; i < s.Length && cnt < nBytes; i++)
            {
                if (!dblBytes)
                {
                    byteVector[cnt] = (byte)ca[i];
                    cnt++;
                }
                else
                {
                    byteVector[cnt] = (byte)(ca[i] & 0xff);
                    cnt++;
                    if (cnt < nBytes) byteVector[cnt] = (byte)((ca[i] & 0xff00) >> 8);
                    cnt++;
                }
            }
            for (int i = cnt; i < nBytes; i++)
                byteVector[cnt++] = pad;

            return byteVector;
        }
        
        /// <summary>
        /// Builds a zero-filled field whose last byte always stays 0, so text takes at most nBytes
        /// - 1 bytes. Fields of 20 bytes or more allow one line break: the first newline in the
        /// text is kept and later ones are dropped; if no newline has come yet and the text is
        /// longer than 9 characters, a newline is inserted after the ninth byte and one following
        /// space is skipped. Shorter fields drop every newline. Example with nBytes 20: "HAM SLICE
        /// SANDWICH" becomes "HAM SLICE", newline, "SANDWICH", then zeros.
        /// </summary>
        public static byte[] setStringToAsciiBytesG5(string s, int nBytes)
        {
            byte[] byteVector = populateBuffer(nBytes, 0);

            char[] ca = new char[nBytes];
            int cnt = 0;
            bool bFormatL2 = true;
            if (nBytes < 20) bFormatL2 = false;

            if (s.Length != 0)
            {
                ca = s.ToCharArray();
            }
            // Text that cannot fit is walked by input index up to nBytes - 1; dropped newlines and
            // skipped spaces leave trailing zeros, and the last byte is zeroed explicitly.
            if (s.Length > nBytes - 1)
            {
                for (int i = 0; i < nBytes - 1; i++)
                {
                    if (cnt < nBytes - 1)
                    {
                        if ('\n' == ca[i])
                        {
                            if (bFormatL2)
                            {
                                bFormatL2 = false;
                                byteVector[cnt++] = (byte)ca[i];
                            }
                        }
                        else
                            byteVector[cnt++] = (byte)ca[i];

                        if (bFormatL2 && s.Length > 9 && cnt == 9)
                        {
                            bFormatL2 = false;
                            byteVector[cnt++] = (byte)'\n';
                            if ((i + 1 < s.Length) && (ca[i + 1] == ' '))
                                i++;
                        }
                    }
                }
                byteVector[nBytes - 1] = 0x00;
            }
            else
            {
                // An added line break takes a byte, so the text still stops short of the last
                // byte.
                for (int i = 0; i < s.Length && cnt < nBytes - 1; i++)
                {
                    if ('\n' == ca[i])
                    {
                        if (bFormatL2)
                        {
                            bFormatL2 = false;
                            byteVector[cnt++] = (byte)ca[i];
                        }
                    }
                    else
                        byteVector[cnt++] = (byte)ca[i];

                    if (bFormatL2 && s.Length > 9 && cnt == 9)
                    {
                        bFormatL2 = false;
                        byteVector[cnt++] = (byte)'\n';
                        if ((i + 1 < s.Length) && (ca[i + 1] == ' '))
                            i++;
                    }
                }
            }
            return byteVector;
        }

        /// <summary>
        /// Keeps the low 8 bits: 500 gives 0xF4, and -1 gives 0xFF.
        /// </summary>
        public static byte setOneByte(int val)
        {
            return (byte)(val & 0xff);
        }

        /// <summary>
        /// Big-endian: the last array slot gets the lowest byte. Example: setNBytes(2, 500) gives
        /// 0x01 0xF4; higher bytes that do not fit are dropped, so setNBytes(1, 500) gives 0xF4.
        /// </summary>
        public static byte[] setNBytes(int nBytes, int val)
        {
            byte[] byteVector = new byte[nBytes];
            int mask = 0xff;

            for (int i = 0; i < nBytes; i++)
            {
                byteVector[nBytes - i - 1] = (byte)((val & mask) >> (i * 8));
                mask <<= 8;
            }
            return byteVector;
        }

        //uint version of setNBytes
        public static byte[] setNBytes(int nBytes, uint val)
        {
            byte[] byteVector = new byte[nBytes];
            int mask = 0x000000ff;

            for (int i = 0; i < nBytes; i++)
            {
                byteVector[nBytes - i - 1] = (byte)((val & mask) >> (i * 8));
                mask <<= 8;
            }
            return byteVector;
        }

        //Get binary vector from ushort (2 Bytes)
        public static byte[] getBytesFromShortLittleEndian(ushort val)
        {
            // Low byte first: 0x1234 gives 0x34 0x12.
            byte[] byteVector = new byte[2];
            int mask = 0x000000ff;

            for (int i = 0; i < 2; i++) {
                byteVector[i] = (byte)(val & mask);
                val >>= 8;
            }
            return byteVector;
        }

        //Get binary vector from short (2 Bytes)
        public static byte[] getBytesFromShortLittleEndian(short val)
        {
            byte[] byteVector = new byte[2];
            int mask = 0x000000ff;

            for (int i = 0; i < 2; i++)
            {
                byteVector[i] = (byte)(val & mask);
                val >>= 8;
            }
            return byteVector;
        }

        /// <summary>
        /// Four bytes, low byte first: 0x12345678 gives 0x78 0x56 0x34 0x12.
        /// </summary>
        public static byte[] getBytesFromIntLittleEndian(uint val)
        {
            byte[] byteVector = new byte[4];
            int mask = 0x000000ff;

            for (int i = 0; i < 4; i++)
            {
                byteVector[i] = (byte)(val & mask);
                val >>= 8;
            }
            return byteVector;
        }

        /// <summary>
        /// Reads the array big-endian, first byte most significant: {0x01, 0xF4} gives 500, and an
        /// empty array gives 0.
        /// </summary>
        public static int getIntFromBytes(byte[] b)
        {
            int result = 0;
            int size = b.Length;
            for (int i = 0; i < size; i++)
            {
                int n = ((size - 1 - i) * 8);
                result = result + ((b[i] & 0xff) << n);
            }
            return result;
        }

        public static short getShortFromBytes(byte[] b)
        {
            short result = 0;
            int size = b.Length;
            for (int i = 0; i < size; i++)
            {
                int n = ((size - 1 - i) * 8);
                result = (short)(result + ((b[i] & 0xff) << n));
            }
            return result;
        }

        /// <summary>
        /// Reads the array little-endian, first byte least significant: {0xF4, 0x01} gives 500.
        /// </summary>
        public static int getIntFromUnswappedBytes(byte[] b)
        {
            int result = 0;
            int size = b.Length;
            for (int i = 0; i < size; i++)
            {
                int n = ((i) * 8);
                result = result + ((b[i] & 0xff) << n);
            }
            return result;
        }


        public static int getIntFromByte(byte b)
        {
            return b & 0xff;
        }

        public static byte[] populateBufferWithBlanks(int size)
        {
            byte[] vector = new byte[size];
            for (int i = 0; i < size; i++)
                vector[i] = (byte)' ';
            return vector;
        }

        // 0 fill for unused contiguous memory sections
        // 0xFF fill for unused noncontiguous memory ie patches of data in middle with padding inbetween and at end
        public static byte[] populateBuffer(int size, int defaultVal)
        {
            byte[] vector = new byte[size];
            for (int i = 0; i < size; i++)
            {
                // Any defaultVal other than 0 fills with 0xFF, not with that value.
                if (defaultVal == 0)
                    vector[i] = 0;
                else
                    vector[i] = 0xFF;
            }

            return vector;
        }
    }
}
