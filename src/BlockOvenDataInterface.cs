/*
 * Joins a menu encoder, decoder and communication driver into whole-menu transfers: Export encodes
 * a menu and writes the bytes in one call, and Import reads all bytes, decodes them and records
 * the source directory on the menu.
 */
using ChefCommPlus.Memento;

namespace ChefCommPlus.Device
{
    internal class BlockOvenDataInterface : OvenDataInterface
    {
        #region Private Variables

        private OvenMenuEncoder _encoder;
        private OvenMenuDecoder _decoder;
        private OvenCommDriver _driver;
        private int _percentComplete = 0;

        #endregion

        #region Constructors

        public BlockOvenDataInterface(OvenMenuEncoder encoder, OvenMenuDecoder decoder, OvenCommDriver driver)
        {
            _encoder = encoder;
            _decoder = decoder;
            _driver = driver;
        }

        #endregion

        #region Public Methods

        public int getPercentComplete()
        {
            return _percentComplete;
        }

        #endregion

        #region Interface Overrides

        public void Export(MenuMemento menu)
        {
            byte[] bytesToWrite = _encoder.Encode(menu);
            _driver.Write(bytesToWrite);
        }

        public MenuMemento Import()
        {
            // The file size must reach the decoder before Read and Decode run; it is passed only
            // when both the driver and the decoder are of these concrete types.
            if (_driver is FileReadWrite && _decoder is BaseOvenDecoder)
            {
                ((BaseOvenDecoder)_decoder).FileSize = ((FileReadWrite)_driver).GetFileSize();
            }

            byte[] bytesRead = _driver.Read();
            MenuMemento menu = _decoder.Decode(bytesRead);

            // Path is filled only for these two file drivers; for any other driver it stays as the
            // decoder left it.
            if (_driver is OvenConnectFileInterface)
            {
                menu.Path = ((OvenConnectFileInterface)_driver).FileSpecification.DirectoryName;
            }
            else if (_driver is MappedDriveFileInterface)
            {
                menu.Path = ((MappedDriveFileInterface)_driver).FileSpecification.DirectoryName;
            }

            return menu;
        }

        #endregion
    }
}
