using System;
using ChefCommPlus.Memento;
using ChefCommPlus.BusinessObjects;

namespace ChefCommPlus.Device
{
	/// <summary> This abstract class serves as the base class for all encoder classes that
	/// support OvenConnect (not Original Smartcard).
	/// 
	/// Encode(MenuMemento) returns the OvenConnect array when the OvenConnect flag is set,
	/// otherwise it returns the original smartcard array.  Subclasses define
	/// buildOvenConnectArray(), buildSmartcardArray() and processOvenConnectHeader(checksum).
	/// 
	/// The OvenConnect Header is 64 bytes and holds the following fields.
	/// 		a.  ModelNumber
	/// 		b.  RevisionNumber
	/// 		c.  MenuChecksum
	/// 		d.  Spares
	/// </summary>
	public abstract class OvenConnectCompatibleEncoder : OvenMenuEncoder
	{
        /// <summary>
        /// These look like format-variant codes, but nothing in this class reads them.
        /// </summary>
        protected static int Legacy = 0;
        protected static int EventMsgs = 1;
        protected static int Icons = 2;
        protected static int EventMsgsIcons = 3;

        protected int OVENCONNECTHEADER_ARRAY_SIZE = 64;

        protected byte[] _ovenConnectHeader;   // This is a 64 byte array = OVENCONNECTHEADER_ARRAY_SIZE
        protected OvenRevision _revision;
        protected OvenRevision.RevisionType _revisionType;

        protected bool _ovenConnect = false;
        protected MenuMemento _menu = new MenuMemento();

        public OvenConnectCompatibleEncoder(OvenRevision revision, bool OvenConnect) {
            _revision = revision;
            _revisionType = OvenRevision.GetRevisionType(_revision.RevisionID);
            _ovenConnect = OvenConnect;

            // Initialize the OvenConnectHeader array with all blanks.
            // This array is 64 bytes in size.
            _ovenConnectHeader = ByteUtils.populateBufferWithBlanks(OVENCONNECTHEADER_ARRAY_SIZE);
        }

        /// <summary>
        /// The menu is kept in _menu so the build methods in subclasses can read it. The flag set
        /// in the constructor chooses which format is built.
        /// </summary>
        public byte[] Encode(MenuMemento menu) {
            _menu = menu;
            byte[] bytes;
            if (_ovenConnect) {
                bytes = buildOvenConnectArray();
            } else {
                bytes = buildSmartcardArray();
            }

            return bytes;
        }

        /// <summary> 
        /// Populates the 64 byte array required for OvenConnect compatibility.  This
        /// includes the Ovens Model Number, the Software Revision Number, and the
        /// MenuChecksum.  The result is stored in the member variable _ovenConnectHeader.
        /// </summary> 
        protected abstract void processOvenConnectHeader(byte ovenConnectMenuCheckSum);

        /// <summary> 
        /// Populates the 64 byte array required for OvenConnect compatibility.  This
        /// includes the Ovens Model Number, the Software Revision Number, and the
        /// MenuChecksum (CRC value of the rest of the data).  This method stores the
        /// result in the member variable _ovenConnectHeader which has 64 bytes.
        /// </summary> 
        protected void processOvenConnectHeader(byte ovenConnectMenuCheckSum, String ovenModel)
        {
            // The working buffer is 63 bytes (0..62). Byte 63 of the final header is reserved for
            // the checksum.
            byte[] header = ByteUtils.populateBuffer(OVENCONNECTHEADER_ARRAY_SIZE - 1, 0);

            // Set the Type to "Menu" in the first 4 bytes.
            byte[] MenuArray = ByteUtils.setStringToAsciiBytesI5("Menu", 4, 32);
            MenuArray.CopyTo(header, 0);

            // Set the ModelNumber Field bytes 4..5
            byte[] OvenArray = ByteUtils.setStringToAsciiBytesI5(ovenModel, 2, 32);
            OvenArray.CopyTo(header, 4);

            // Set the RevisionNumber Field bytes 6
            header[6] = 0;

            // Set the ReservedSpares Field bytes 7..22 - total of 16 bytes
            byte[] ReservedSparesArray = ByteUtils.populateBufferWithBlanks(16);
            ReservedSparesArray.CopyTo(header, 7);

            // Set the MenuCheckSum Field byte 23
            header[23] = ovenConnectMenuCheckSum; // CRC value of the rest of the dataByteArray
 
            // Calculate the 2s compliment and put in the last byte of the 64 byte header array.
            byte headerCheckSum = EncoderUtils.twosComplement(header);

            // Build the 64 byte OvenConnectHeader with 2s Compliment CheckSum for an add-up-to-zero checksum.
            _ovenConnectHeader = new byte[OVENCONNECTHEADER_ARRAY_SIZE];

            header.CopyTo(_ovenConnectHeader, 0);
            _ovenConnectHeader[OVENCONNECTHEADER_ARRAY_SIZE - 1] = headerCheckSum; // 2s compliment value
        }

        public abstract byte[] buildOvenConnectArray();

        public abstract byte[] buildSmartcardArray();
	}
}
