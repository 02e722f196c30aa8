/*
 * Builds the object that moves menu data between the program and an oven, choosing it from the
 * oven revision and the kind of transfer requested. Serial transfer returns a
 * SerialOvenDataInterface bound to a port name, and only NGC, C3 and DNK models qualify, minus the
 * SBK revision. Every other kind of transfer pairs two things: a transport chosen by the runtime
 * subclass of OvenDataTransferMethod, and an encoder/decoder pair chosen by a model key. Both are
 * wrapped in a BlockOvenDataInterface. The subclasses below carry the per-method file and port
 * settings that the factory copies onto the transport.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Memento;

namespace ChefCommPlus.Device
{
    public class OvenDataInterfaceFactory
    {
        /// <summary>
        /// Holds the OvenConnect flag of the latest getOvenDataInterface call. Each call overwrites
        /// it before any encoder is built, so the value is shared by every caller of this static
        /// factory.
        /// </summary>
        private static bool _ovenConnect = false;
        private static bool _checkNewG5Rev = false;

        public static bool CheckNewG5Rev
        {
            set { _checkNewG5Rev = value; }
        }

        /// <summary>
        /// Throws a plain Exception in four cases: serial on an unsupported model, serial on an SBK
        /// revision, an unknown transfer subclass, and a model key with no encoder case.
        /// </summary>
        public static OvenDataInterface getOvenDataInterface(OvenRevision revision, OvenDataTransferMethod method, bool OvenConnect)
        {
            _ovenConnect = OvenConnect;
            // use this to ensure singular decoding if more than one oven rev is needed to encode/decode a model
            string model = revision.OvenModel.OvenModelID;
            // The model key starts as the model ID and is replaced for these revision IDs. SOTA
            // and ECO revisions both collapse to SOTA, so they share the SOTA encoder and decoder.
            // The key, not the model ID, drives the serial check and the encoder switch.
            if (revision.RevisionID == "SOTA" || revision.RevisionID == "ECO")
                model = "SOTA";                
            else if (revision.RevisionID == "SOTAITEMSONLY")
            {
                model = "SOTAITEMSONLY";
            }
            else if(revision.RevisionID == "TORNADO_TOUCH")
            {
                model = "TORNADO_TOUCH";
            }
            

            // Serial transfer skips the encoder/transport split: the serial interface is built
            // from the revision alone and handed the port name.
            if (method is RS232DataTransfer)
            {
                // Because the key may have been overridden above, a SOTA or ECO revision fails
                // this test and throws below.
                if ("NGC".Equals(model) || "C3".Equals(model) || "DNK".Equals(model))
                {
                    if ("SBK".Equals(revision.RevisionID))
                    {
                        throw new Exception("The NGC SBK Oven does not support serial (RS-232) data transfer.");
                    }
                    else
                    {
                        SerialOvenDataInterface serialInterface = new SerialOvenDataInterface(revision);
                        serialInterface.port = ((RS232DataTransfer)method).PortName;
                        return serialInterface;
                    }
                }

                throw new Exception("Oven model " + revision.OvenModel.Label + " does not support serial (RS-232) data transfer.");
            }
            // must determine encoder/decoder based upon model and revision, and also create a data transport, which is not serial...
            OvenMenuDecoder decoder = null;
            OvenMenuEncoder encoder = null;
            OvenCommDriver transport = null;
            // Each branch picks the transport by the runtime subclass of method and copies that
            // method's file settings onto it. An unknown subclass throws before any encoder is
            // chosen.
            if (method is SmartCardDataTransfer)
            {
                transport = new SmartCardInterface(revision);
            }
            else if (method is MappedDriveDataTransfer)
            {
                transport = new MappedDriveFileInterface(revision);
                ((MappedDriveFileInterface)transport).FileSpecification = ((MappedDriveDataTransfer)method).FileSpecification;
                ((MappedDriveFileInterface)transport).FileSpecifications = ((MappedDriveDataTransfer)method).FileSpecifications;
                ((MappedDriveFileInterface)transport).OverwriteIfExists = ((MappedDriveDataTransfer)method).OverwriteIfExists;
            }
            else if (method is OvenConnectTransfer)
            {
                // OvenConnectTransfer holds one file, so the list form is built as a one-element
                // list around it.
                transport = new OvenConnectFileInterface(revision, false);
                ((OvenConnectFileInterface)transport).FileSpecification = ((OvenConnectTransfer)method).FileSpecification;
                ((OvenConnectFileInterface)transport).FileSpecifications = new List<FileInfo> { ((OvenConnectTransfer)method).FileSpecification };
                ((OvenConnectFileInterface)transport).OverwriteIfExists = ((OvenConnectTransfer)method).OverwriteIfExists;
            }
            else if (method is OpenSaveFileTransfer)
            {
                // The open/save method yields one file. It is wrapped in a list so that either
                // transport receives both the single and the list form.
                var fileSpecifications = new List<FileInfo>();
                fileSpecifications.Add(((OpenSaveFileTransfer)method).FileSpecification);

                // This switch tests the model ID itself, not the overridden key, so the transport
                // here can differ from what the key alone would suggest.
                switch (revision.OvenModel.OvenModelID)
                {
                    case "I3":
                    case "I5":
                    case "NGO":
                    case "ECO":
                    case "ECO_ST_SBK":
                    // Their images grow with the menu's layout, past the mapped drive's size check.
                    case "SOTA":
                    case "ENCORE":
                    case "BULLET":
                        transport = new OvenConnectFileInterface(revision, true);
                        ((OvenConnectFileInterface)transport).FileSpecification = fileSpecifications[0];
                        ((OvenConnectFileInterface)transport).FileSpecifications = fileSpecifications;
                        ((OvenConnectFileInterface)transport).OverwriteIfExists = ((OpenSaveFileTransfer)method).OverwriteIfExists;
                        break;
                    default:
                        // Every other model writes through the mapped-drive transport with
                        // LargeFileNames turned on. The MappedDriveDataTransfer branch above does
                        // not set that flag.
                        transport = new MappedDriveFileInterface(revision);                        
                        ((MappedDriveFileInterface)transport).LargeFileNames = true;
                        ((MappedDriveFileInterface)transport).FileSpecification = fileSpecifications[0];
                        ((MappedDriveFileInterface)transport).FileSpecifications = fileSpecifications;
                        ((MappedDriveFileInterface)transport).OverwriteIfExists = ((OpenSaveFileTransfer)method).OverwriteIfExists;
                        break;
                }

            }
            else
            {
                throw new Exception("Unmapped data transfer type of " + method);
            }
            // Models that share a format share classes: the _PAN variants reuse HHD and HHS, and
            // SOTA, ECO and SOTAITEMSONLY all use the SOTA pair. Only some encoders receive the
            // OvenConnect flag.
            switch (model)
            {
                case "I5":
                    encoder = new I5OvenEncoder(revision, _ovenConnect);
                    decoder = new I5OvenDecoder(revision);
                    break;
                case "I3":
                    encoder = new I3OvenEncoder(revision, _ovenConnect);
                    decoder = new I3OvenDecoder(revision);
                    break;
                case "HHD":
                    encoder = new HHDOvenEncoder(revision, _ovenConnect);
                    decoder = new HHDOvenDecoder(revision);
                    break;
                case "HHD_PAN":
                    encoder = new HHDOvenEncoder(revision, _ovenConnect);
                    decoder = new HHDOvenDecoder(revision);
                    break;
                case "HHS":
                    encoder = new HHSOvenEncoder(revision, _ovenConnect);
                    decoder = new HHSOvenDecoder(revision);
                    break;
                case "HHS_PAN":
                    encoder = new HHSOvenEncoder(revision, _ovenConnect);
                    decoder = new HHSOvenDecoder(revision);
                    break;
                case "SOTA":
                case "ECO":
                case "SOTAITEMSONLY":
                    encoder = new SOTAOvenEncoder(revision, _ovenConnect);
                    decoder = new SOTAOvenDecoder(revision);
                    break;

                case "ENCORE":
                case "BULLET":
                    encoder = new EncoreOvenEncoder(revision);
                    decoder = new EncoreOvenDecoder(revision);                    
                    break;
                case "DNK":
                case "NGC":
                    // DNK and NGC split on revision: SBK gets its own pair, and every other
                    // revision uses the Tornado pair.
                    if ("SBK".Equals(revision.RevisionID))
                    {
                        encoder = new SBKOvenEncoder(revision);
                        decoder = new SBKOvenDecoder(revision);
                    }
                    else
                    {
                        encoder = new TornadoOvenEncoder(revision);
                        decoder = new TornadoOvenDecoder(revision);
                    }
                    break;
                case "HHC":
                    encoder = new HHCOvenEncoder(revision);
                    decoder = new HHCOvenDecoder(revision);
                    break;

                default:
                    throw new Exception("Data transfer of model not supported:" + model);
            }
            // Encoder, decoder and transport are handed together to one BlockOvenDataInterface,
            // which is what the caller receives.
            return new BlockOvenDataInterface(encoder,decoder,transport);
        }

    }

    /// <summary>
    /// Base type whose runtime subclass tells getOvenDataInterface which transport to build. It
    /// holds no state of its own.
    /// </summary>
    public class OvenDataTransferMethod
    {
        public enum Method { RS232, SmartCard, MappedDrive, OpenSave, OvenConnect }

        /// <summary>
        /// Maps each enum value to a new subclass with default settings. The null default is
        /// reached only by an integer cast outside the five defined values.
        /// </summary>
        public static OvenDataTransferMethod getInstance(OvenDataTransferMethod.Method type)
        {
            switch (type)
            {
                case Method.MappedDrive:
                    return new MappedDriveDataTransfer();
                case Method.OpenSave:
                    return new OpenSaveFileTransfer();
                case Method.RS232:
                    return new RS232DataTransfer();
                case Method.SmartCard:
                    return new SmartCardDataTransfer();
                case Method.OvenConnect:
                    return new OvenConnectTransfer();
                default:
                    return null;
            }
        }
        
    }

     public class OvenConnectTransfer : OvenDataTransferMethod
     {
         private FileInfo _fileSpec;

         public FileInfo FileSpecification
         {
             get { return _fileSpec; }
             set { _fileSpec = value; }
         }

         public bool OverwriteIfExists
         {
             get { return _overwriteIfExists; }
             set { _overwriteIfExists = value; }
         }
         /// <summary>
         /// Defaults to true, so existing files are overwritten unless the caller clears it. The
         /// other file-based methods keep the same default.
         /// </summary>
         private bool _overwriteIfExists = true;
     }

    public class SmartCardDataTransfer : OvenDataTransferMethod
    {
    }

    /// <summary>
    /// The port name is the only setting. The factory copies it to the serial interface's port
    /// field.
    /// </summary>
    public class RS232DataTransfer : OvenDataTransferMethod
    {
        private string _portName;

        public string PortName
        {
            get { return _portName; }
            set { _portName = value; }
        }

    }

    public class MappedDriveDataTransfer : OvenDataTransferMethod
    {
        /// <summary>
        /// Starts null, and the factory copies it to the mapped-drive transport as it is.
        /// </summary>
        private List<FileInfo> _fileSpecs;

        private FileInfo _fileSpec;

        public List<FileInfo> FileSpecifications
        {
            get { return _fileSpecs; }
            set { _fileSpecs = value; }
        }

        public FileInfo FileSpecification
        {
            get { return _fileSpec; }
            set { _fileSpec = value; }
        }

        public bool OverwriteIfExists
        {
            get { return _overwriteIfExists; }
            set { _overwriteIfExists = value; }
        }
        private bool _overwriteIfExists = true;
    }

    /// <summary>
    /// Holds the one file chosen for open/save. The factory picks the oven-connect or mapped-drive
    /// transport from the oven model ID.
    /// </summary>
    public class OpenSaveFileTransfer : OvenDataTransferMethod
    {
        private FileInfo _fileSpec;

        public FileInfo FileSpecification
        {
            get { return _fileSpec; }
            set { _fileSpec = value; }
        }

        public bool OverwriteIfExists
        {
            get { return _overwriteIfExists; }
            set { _overwriteIfExists = value; }
        }
        private bool _overwriteIfExists = true;
    }


}
