/*
 * Computes a 16-bit CRC over a byte array from a 256-entry table that Init must fill first; before
 * Init every table entry is 0, so any data gives 0.
 */
namespace ChefCommPlus.Utilities
{
    /// <summary>
    /// Table-driven CRC. CRC16_XMODEM: polynomial 0x1021, initial value 0, no reflection, no final
    /// XOR.
    /// </summary>
    public class CRCTool
    {
        public enum CRCCode { CRC16_XMODEM }

        private ulong[] _table = new ulong[256];

        public void Init(CRCCode code)
        {
            for (int i = 0; i < 256; i++)
            {
                // Entry i is the CRC of byte i alone: put in the high byte, then eight shift
                // steps, each XORing 0x1021 when bit 15 was set, masked to 16 bits.
                ulong crc = (ulong)i << 8;
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 0x8000) != 0 ? ((crc << 1) ^ 0x1021) & 0xFFFF : (crc << 1) & 0xFFFF;
                _table[i] = crc;
            }
        }

        public ulong crctablefast(byte[] data)
        {
            ulong crc = 0;
            foreach (byte b in data)
                crc = ((crc << 8) ^ _table[((crc >> 8) ^ b) & 0xFF]) & 0xFFFF;
            return crc;
        }
    }
}
