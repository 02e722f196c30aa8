/*
 * Reads and writes oven menu files on a drive path for one oven revision, adding read-size checks
 * and an eight-character name limit. The constructor sets the expected data set size from the oven
 * model, and Read checks the file length against it in a way chosen by revision type. Base members
 * are not virtual, so these same-signature members hide them and take effect only when called
 * through this type or the interface.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ChefCommPlus.BusinessObjects;

namespace ChefCommPlus.Device
{
    class MappedDriveFileInterface : FileReadWrite, OvenCommDriver
    {
        private int _dataSetSize;
        private int _modulusDataSize;
        /// <summary>
        /// When true, FileSpecification skips the eight-character name check.
        /// </summary>
        private bool _largeNames = false;
        public bool LargeFileNames
        {
            set { this._largeNames = value; }
        }
        OvenRevision.RevisionType _revisionType;

        public MappedDriveFileInterface(OvenRevision ovenRevision)
        {            
            _revisionType = OvenRevision.GetRevisionType(ovenRevision.RevisionID);

            // For backwards compatibility, we have to default these values, unfortunately.
            switch (ovenRevision.OvenModel.OvenModelID)
            {
                case "C3":
                case "HHB":
                    this._dataSetSize = 8192;
                    break;
                case "HHC":
                case "DNK":
                    this._dataSetSize = 16384;
                    break;
                case "NGC":
                    if ("SBK".Equals(ovenRevision.RevisionID))
                        _dataSetSize = 16384;
                    else if ("DUALNGC".Equals(ovenRevision.RevisionID))
                        _dataSetSize = 8192;
                    else
                        _dataSetSize = 16384;
                    break;
                case "I5":
                    if (_revisionType == OvenRevision.RevisionType.Pre4ButtonI5)
                        this._dataSetSize = 16384;
                    else 
                        this._dataSetSize = 32768;
                    break;
                case "I3":
                    this._dataSetSize = 16384;
                    break;
                case "I3_PBLX":
                    this._dataSetSize = 20720;
                    break;
                case "NGO":
                case "SOTA":
                case "ECO":
                    this._dataSetSize = 16384;
                    break;
                case "ENCORE":
                    this._dataSetSize = 16384;
                    break;
                case "BULLET":
                case "BULLET200F":
                    this._dataSetSize = 16384;
                    break;
                case "HHD":
                case "HHD_PAN":
                case "HHS":
                case "HHS_PAN":
                    this._dataSetSize = 32768;
                    break;
                case "G2":
                    this._dataSetSize = 16384;
                    break;
                case "G5":
                    this._dataSetSize = 5889688;
                    break;
            }
            // The modulus keeps this model default; the DataSetSize setter changes only the exact
            // size that Read compares against.
            this._modulusDataSize = this._dataSetSize;

        }

        public long GetFileSize()
        {
            return base.GetFileSize();
        }
        
        public int DataSetSize
        {
            get { return _dataSetSize; }
            set { this._dataSetSize = value; }
        }

        public List<FileInfo> FileSpecifications
        {
            get { return base.FileSpecifications; }
            set { base.FileSpecifications = value; }
        }

        public FileInfo FileSpecification
        {
            get { return base.FileSpecification; }
            set
            {
                // The length is taken without the extension, which includes its dot;
                // "MENU1234.BIN" gives 12 - 4 = 8 and passes, while "MENU12345.BIN" gives 9 and
                // throws.
                if (!this._largeNames && value.Name.Length - value.Extension.Length > 8) throw new Exception("Filename must be 8 characters or less.");
                base.FileSpecification = value;
            }
        }

        public byte[] Read()
        {            
            byte[] buffer = base.Read();
            // G2 files must match the expected size exactly; multiples are not accepted.
            if (_revisionType == OvenRevision.RevisionType.G2)
            {
                if (buffer.Length != this._dataSetSize)
                    throw new Exception("Expected " + this._dataSetSize + " bytes for this oven.  Input file contains " + buffer.Length + " bytes.");
            }
            else if (_revisionType == OvenRevision.RevisionType.NGI || _revisionType == OvenRevision.RevisionType.NGII)
            {
                // NGI and NGII compare the bytes read against the file's own reported length, not
                // against a model size.
                if (buffer.Length != this.FileSpecification.Length)
                {
                    throw new Exception("Expected " + this.FileSpecification.Length + " bytes for this oven.  Input file contains " + buffer.Length + " bytes.");
                }
            }
            else if(_revisionType==OvenRevision.RevisionType.G5_1)
            {
                if (buffer.Length != this.FileSpecification.Length)
                {
                    throw new Exception("Expected " + this.FileSpecification.Length + " bytes for this oven.  Input file contains " + buffer.Length + " bytes.");
                }
            }
            else
            { 
                // Both tests must fail: a multiple of the model size, such as 32768 for 16384, is
                // accepted, and the modulus is not taken when the size matches.
                if(buffer.Length != this._dataSetSize && buffer.Length % this._modulusDataSize != 0)
                    throw new Exception("Expected " + this._dataSetSize + " bytes for this oven.  Input file contains " + buffer.Length + " bytes.");
            }
            return buffer;
        }

        /// <summary>
        /// Returns an empty array instead of reading, so callers get no data and not null.
        /// </summary>
        public byte[] ReadNGOTemp()
        {
            // There's no ovenTemp file on the Winky/NGO
            return new byte[0];
        }
    }
}
