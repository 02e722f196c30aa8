/*
 * Base for encoders whose subclass supplies the header facts: counts, menu size, model string and
 * temperatures. Encode stores the menu in _menu and calls the subclass's buildMenuArray, which can
 * call processOvenConnectHeader to fill _ovenConnectHeader. The 32-byte header holds the tag
 * "Menu", a two-byte model, version, feature code, menu size as four little-endian bytes, and four
 * little-endian 16-bit counts. From byte 20 come the temperatures and offsets, then an optional IR
 * percent at byte 30 and a checksum at byte 31.
 */
using System;
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Memento;

namespace ChefCommPlus.Device
{
    public abstract class RevisedOvenConnectCompatibleEncoder : OvenMenuEncoder
    {
        private static int OVEN_CONNECT_HEADER_SIZE = 32;
        protected byte[] _ovenConnectHeader;
        protected OvenRevision _revision;
        protected OvenRevision.RevisionType _revisionType;

        public abstract ushort numTemperatures();
        public abstract ushort numGroups();
        public abstract ushort numItemsPerGroup();
        public abstract ushort numQuantitiesPerItem();
        public abstract uint menuSize();
        public abstract string ovenModel();

        public RevisedOvenConnectCompatibleEncoder(OvenRevision revision)
        {
            _revision = revision;
        }

        public virtual uint getVersion()
        {
            return 1;
        }

        public virtual bool supportsIrPercent()
        {
            return false;
        }

        public virtual byte irPercent()
        {
            throw new NotSupportedException("irPercent() not implemented for this oven type");
        }

        /// <summary>
        /// _menu.CookTemps must hold at least numTemperatures() entries, or the indexing throws;
        /// each value is cast to ushort.
        /// </summary>
        public ushort[] temperatures()
        {
            ushort[] rValue = new ushort[numTemperatures()];
            for (int i = 0; i < numTemperatures(); i++)
            {
                rValue[i] = (ushort)_menu.CookTemps[i].Fahrenheit;
            }
            return rValue;
        }

        public short[] temperatureOffsets()
        {
            short[] rValue = new short[_menu.TemperatureOffsets.Count];
            for (int i = 0; i < _menu.TemperatureOffsets.Count; i++)
            {
                rValue[i] = (short)_menu.TemperatureOffsets[i].Fahrenheit;
            }
            return rValue;
        }

        public byte[] Encode(MenuMemento menu)
        {
            _menu = menu;
            return buildMenuArray();
        }

        protected abstract byte[] buildMenuArray();

        protected MenuMemento _menu = new MenuMemento();

        /// <summary>
        /// Feature codes that processOvenConnectHeader writes to header byte 7; EventMsgsIcons (3)
        /// equals EventMsgs | Icons.
        /// </summary>
        protected static int Legacy = 0;
        protected static int EventMsgs = 1;
        protected static int Icons = 2;
        protected static int EventMsgsIcons = 3;

        protected virtual int menuFeature()
        {
            return Legacy;
        }

        protected void processOvenConnectHeader()
        {
            _ovenConnectHeader = ByteUtils.populateBufferWithBlanks(OVEN_CONNECT_HEADER_SIZE);
            // Only 31 bytes are built here, and the checksum made from them goes at byte 31.
            // Temperatures and offsets take two bytes each from byte 20, so they must fit in bytes
            // 20 to 30 or CopyTo throws. For example, 3 temperatures and 2 offsets fill bytes 20
            // to 29, leaving byte 30 for the IR percent, which overwrites whatever is there.
            byte[] headerArray = ByteUtils.populateBuffer(OVEN_CONNECT_HEADER_SIZE - 1, 0);
            byte[] type = ByteUtils.setStringToAsciiBytesI5("Menu", 4, 32);
            type.CopyTo(headerArray, 0);
            byte[] model = ByteUtils.setStringToAsciiBytesI5(ovenModel(), 2, 32);
            model.CopyTo(headerArray, 4);
            headerArray[6] = (byte)getVersion();
            headerArray[7] = (byte)menuFeature();
            byte[] barray = ByteUtils.getBytesFromIntLittleEndian(menuSize());
            barray.CopyTo(headerArray, 8);
            barray = ByteUtils.getBytesFromShortLittleEndian(numTemperatures());
            barray.CopyTo(headerArray, 12);
            barray = ByteUtils.getBytesFromShortLittleEndian(numGroups());
            barray.CopyTo(headerArray, 14);
            barray = ByteUtils.getBytesFromShortLittleEndian(numItemsPerGroup());
            barray.CopyTo(headerArray, 16);
            barray = ByteUtils.getBytesFromShortLittleEndian(numQuantitiesPerItem());
            barray.CopyTo(headerArray, 18);
            for (int i = 0; i < temperatures().Length; i++)
            {
                byte[] tarray = ByteUtils.getBytesFromShortLittleEndian(temperatures()[i]);
                int index = 20 + i * 2;
                tarray.CopyTo(headerArray, index);
            }
            for (int i = 0; i < temperatureOffsets().Length; i++)
            {
                byte[] tarray = ByteUtils.getBytesFromShortLittleEndian(temperatureOffsets()[i]);
                // Offsets start right after the last temperature, at 20 + numTemperatures() * 2.
                int index = 20 + numTemperatures() * 2 + i * 2;
                tarray.CopyTo(headerArray, index);
            }
            if (supportsIrPercent())
            {
                int index = OVEN_CONNECT_HEADER_SIZE - 2;
                headerArray[index] = irPercent();
            }
            byte checkSum = EncoderUtils.twosComplement(headerArray);
            _ovenConnectHeader = new byte[OVEN_CONNECT_HEADER_SIZE];
            headerArray.CopyTo(_ovenConnectHeader, 0);
            _ovenConnectHeader[OVEN_CONNECT_HEADER_SIZE - 1] = checkSum;
        }
    }
}
