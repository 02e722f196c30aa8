using System;
using ChefCommPlus.BusinessObjects;
namespace ChefCommPlus.Device
{
	/// <summary> OvenConnectFileInterface
	/// 
	/// This class extends the standard FileReadWrite class in order to check for 
	/// possible file names over 8 characters.  This is used to make sure that OvenConnect
	/// files are correctly encoded.
	/// 
	/// </summary>
	internal class OvenConnectFileInterface:FileReadWrite, OvenCommDriver
	{
		private int _dataSetSize;
		private bool _largeNames = false;
        private OvenRevision.RevisionType _revisionType;

		
		/// <summary>
		/// For models other than I3, I5, NGO and SOTA the data size stays 0. Read then accepts only sizes
		/// that are a multiple of 32K, which includes 0.
		/// </summary>
		public OvenConnectFileInterface(OvenRevision ovenRevision, bool allowLargeFileNames)
		{
            _revisionType = OvenRevision.GetRevisionType(ovenRevision.RevisionID);
			_largeNames = allowLargeFileNames;
            switch (ovenRevision.OvenModel.OvenModelID) {
                case "I3":
                case "I5":
                case "NGO": 
                case "SOTA":
                    _dataSetSize = 16 * 1024;
                    break;
            }
		}
		
        /// <summary> Filespec Property
        /// 
        /// This overrides the parent filespec setter in order to check the length of the 
        /// filename.  Oven connect filenames can't exceed 8 characters.  
        /// </summary>
        public new System.IO.FileInfo FileSpecification
        {
            get
            {
                return base.FileSpecification;
            }
            set
            {
                if (!_largeNames)
                {
                    // The base name, without its extension, is limited to 8 characters unless
                    // large names are allowed.
                    if (value.Name.Length - value.Extension.Length > 8)
                        throw new Exception("Filename must be 8 characters or less.");
                }
                base.FileSpecification = value;
            }
        }

        /// <summary> Read Data
        /// 
        /// This method reads the model specific number of bytes from the files indicated by
        /// the FileSpecification property.  If the value read differes from the defined number
        /// of bytes an exception is raised.
        /// </summary>
        /// <returns></returns>
        public new byte[] Read()
        {
            byte[] data = base.Read();
            // A file passes if it is exactly the model size or a multiple of 32K. For example,
            // 16384 passes, 32768 passes, and 20000 fails.
            if (!_largeNames && data.Length != _dataSetSize && data.Length % (32 * 1024) != 0)
                throw new Exception("Expected " + _dataSetSize + " bytes for this oven.  Input file contains " + data.Length + " bytes.");
            return data;
        }
	}
}
