using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Utilities;
using Subsembly.SmartCard.MCard;
using Subsembly.SmartCard.PcSc;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ChefCommPlus.Device
{
    /// <summary>
    /// Moves a whole card image between the first suitable PC/SC reader and a memory card. The
    /// image length and card type come from the oven model and revision chosen in the constructor.
    /// </summary>
    public class SmartCardInterface : OvenCommDriver
    {
        private OvenRevision _ovenRevision;
        private OvenRevision.RevisionType _revisionType;
        private MCardType _cardType;
        private int _dataSetSize;
        /// <summary>
        /// This is the largest chunk passed to one ReadMemory or WriteMemory call. A 32 KB image
        /// takes four passes, and a 198 byte image takes one.
        /// </summary>
        private static int MAX_BLOCK_SIZE = 8192;

        public SmartCardInterface(OvenRevision ovenRevision)
        {
            _revisionType = OvenRevision.GetRevisionType(ovenRevision.RevisionID);
            _ovenRevision = ovenRevision;

            // A model or revision not listed here leaves _dataSetSize at zero and _cardType at its
            // default. Read then returns an empty array, which the all-0xFF check rejects.
            OvenModel.ModelType modelType = OvenModel.GetModelType(ovenRevision.OvenModel.OvenModelID);
            switch (modelType)
            {
                case OvenModel.ModelType.SOTA_1:
                case OvenModel.ModelType.SOTA_2:
                    // Only these three revisions of the first two models use a 16 KB image. Every
                    // other revision of those models uses 8 KB.
                    if (_revisionType == OvenRevision.RevisionType.NACOGZ_24GAS5_3 || _revisionType == OvenRevision.RevisionType.NACOGZ_24GAS2_6 || _revisionType == OvenRevision.RevisionType.NACOGZ_25L352_24ECS_V708)
                        _dataSetSize = 16 * 1024;
                    else
                        _dataSetSize = 8 * 1024;
                    _cardType = MCardType.MCardSmartCard;
                    break;
                case OvenModel.ModelType.SOTA_3:
                case OvenModel.ModelType.SOTA_4:
                    _dataSetSize = 8 * 1024;
                    _cardType = MCardType.MCardSmartCard;
                    break;

                case OvenModel.ModelType.BSOTA_1:
                case OvenModel.ModelType.BSOTA_2:
                    _dataSetSize = 16 * 1024;
                    _cardType = MCardType.MCardSmartCard;
                    break;

                // other
                case OvenModel.ModelType.SOTH:
                    _dataSetSize = 16 * 1024;
                    _cardType = MCardType.MCardSmartCard;
                    break;

                case OvenModel.ModelType.NSTA_1:
                    _dataSetSize = 64 * 1024;
                    _cardType = MCardType.MCardSmartCard;
                    break;

                case OvenModel.ModelType.NSTA_2:
                    // This size is in bytes, not KB. It is below MAX_BLOCK_SIZE, so it is read in
                    // a single pass.
                    _dataSetSize = 198;
                    _cardType = MCardType.MCardSmartCard;
                    break;

                case OvenModel.ModelType.CTCOMBI_1:
                case OvenModel.ModelType.CTCOMBI_2:
                case OvenModel.ModelType.CTCOMBI_3:
                case OvenModel.ModelType.CTCOMBI_4:
                    _dataSetSize = 32 * 1024;
                    _cardType = MCardType.MCardSmartCard;
                    break;

                // This is the only model that picks between the 1K-style and 4K card types, and it
                // chooses by revision.
                case OvenModel.ModelType.NAIS_ASTRO:
                    if (_revisionType == OvenRevision.RevisionType.NACOGZ_45ED1_1)
                    {
                        _dataSetSize = 16 * 1024;
                        _cardType = MCardType.MCardSmartCard;
                    }
                    else
                    {
                        _dataSetSize = 32 * 1024;
                        _cardType = MCardType.MCardSmartCard4K;
                    }
                    break;

                case OvenModel.ModelType.DFDCOMBI:
                    _dataSetSize = 16 * 1024;
                    _cardType = MCardType.MCardSmartCard;
                    break;

                // Only two revisions are handled here. Any other revision falls through with no
                // size or card type set.
                case OvenModel.ModelType.ANG_UPGRADE:
                    if (_revisionType == OvenRevision.RevisionType.UF_40T_V6_18)
                    {
                        _dataSetSize = 64 * 1024;
                        _cardType = MCardType.MCardSmartCard4K;
                    }
                    else if (_revisionType == OvenRevision.RevisionType.NACOGZ_48EC1_0)
                    {
                        _dataSetSize = 16 * 1024;
                        _cardType = MCardType.MCardSmartCard;  
                    }
                    break;
            }
        }

        /// <summary>
        /// Used when the caller already knows the image size and card type. _ovenRevision and
        /// _revisionType stay at their defaults, so the one-time-programmable write rule in Write
        /// never applies.
        /// </summary>
        public SmartCardInterface(int dataSetSize, MCardType cardType)
        {
            _dataSetSize = dataSetSize;
            _cardType = cardType;
        }

        public OvenRevision OvenRevision
        {
            get { return _ovenRevision; }
            set { _ovenRevision = value; }
        }

        /// <summary>
        /// Returns a buffer of exactly _dataSetSize bytes. It throws if no card is present or if
        /// every byte reads as 0xFF, which is what an unprogrammed or upside-down card returns.
        /// </summary>
        public byte[] Read()
        {
            SCardResourceManager scRM = new SCardResourceManager();

            try
            {
                // establish the resource manager context
                scRM.EstablishContext(SCardContextScope.System);

                // list the connected readers
                List<string> readerList = new List<string>();
                // selectReader indexes the first entry, so an empty reader list throws
                // ArgumentOutOfRangeException. That exception is caught below with a message about
                // a zero context handle.
                scRM.ListReaders(readerList);

                string readerName = selectReader(readerList);

                // initialize MCard Context to communicate with the reader
                MCardContext context = new MCardContext();
                context.Initialize(scRM.Context, readerName);

                // prior to connecting to card; need to check that card is present
                if (!verifyCardPresent(context))
                {
                    throw new Exception("Card not detected.  Please verify the card is properly inserted.");
                }

                // smart card data
                byte[] smartCardData = new byte[_dataSetSize];

                // set handle for card access and write/read
                MCardHandle handle = new MCardHandle(context);

                // ready to read/write smart card
                if (handle.Connect(_cardType))
                {
                    // data is read in segments
                    int dataIdx = 0;
                    // The loop ends only on the byte count. If ReadMemory keeps returning zero
                    // before the end, the loop never finishes.
                    while (true)
                    {
                        // every pass through this loop should read 8192 bytes, except the last one,
                        // which should only read the remaining amount to finish the entire length.
                        int thisBlockSize = Math.Min(MAX_BLOCK_SIZE, _dataSetSize - dataIdx);

                        // the return value says how many bytes were actually read,
                        // and we need to move the index accordingly.
                        int readLength = handle.ReadMemory(
                            0,                  /* section ID */
                            dataIdx,            /* section offset */
                            smartCardData,      /* buffer */
                            dataIdx,            /* buffer offset */
                            thisBlockSize);     /* length */

                        // Advancing by the count actually read, rather than by thisBlockSize,
                        // means a short read is retried from where it stopped.
                        dataIdx += readLength;
                        if (!(dataIdx < _dataSetSize))
                        {
                            break;
                        }
                    }

                    // disconnect from the card
                    handle.Disconnect();
                }
                else
                {
                    throw new Exception("Card not detected.  Please verify the card is properly inserted.");
                }

                // context is not released if an exception is thrown earlier. Only the resource
                // manager is cleaned up in finally.
                context.Shutdown();
                context.Dispose();

                if (!verifyDataPresent(smartCardData))
                {
                    throw new Exception("Unable to read data from card.  Please verify the card is not inserted upside down.");
                }

                return smartCardData;
            }
            catch (InvalidOperationException exception)
            {
                Trace.TraceError("Invalid Operation: {0}", exception.Message);
                throw new Exception("Unexpected data transfer error.  See log for details.", exception);
            }
            catch (ArgumentNullException exception)
            {
                Trace.TraceError("NULL parameter passed to method: {0}", exception.Message);
                throw new Exception("Unexpected data transfer error.  See log for details.", exception);
            }
            catch (ArgumentOutOfRangeException exception)
            {
                // ArgumentOutOfRangeException is also raised by an empty reader list, so this
                // fixed message can misdescribe the cause.
                Trace.TraceError("Given hSCardContext was System.intPtr.Zero");
                throw new Exception("Unexpected data transfer error.  See log for details.", exception);
            }
            catch (MCardException exception)
            {
                Trace.TraceError("Native SmartCard API error: {0}", exception.Message);
                throw new Exception("Unexpected data transfer error.  See log for details.", exception);
            }
            finally
            {
                // release the resource manager if it is active
                if (scRM.IsValidContext())
                {
                    // Runs on success and on failure, so the system-scope context is not left
                    // open.
                    scRM.ReleaseContext();
                    scRM.Dispose();
                }
                Trace.Flush();
            }
        }

        /// <summary>
        /// Write to smart card
        /// </summary>
        /// <param name="smartCardData">Complete array of bytes of proper size to write to smart card</param>
        public void Write(byte[] smartCardData)
        {
            SCardResourceManager scRM = new SCardResourceManager();

            try
            {
                // establish the resource manager context
                scRM.EstablishContext(SCardContextScope.System);

                // list the connected readers
                List<string> readerList = new List<string>();
                scRM.ListReaders(readerList);

                string readerName = selectReader(readerList);

                // initialize MCard Context to communicate with the reader
                MCardContext context = new MCardContext();
                context.Initialize(scRM.Context, readerName);

                // prior to connecting to card; check that card is present
                if (!verifyCardPresent(context))
                {
                    throw new Exception("Card not detected.  Please verify the card is properly inserted.");
                }

                // set handle for card access and write/read
                MCardHandle handle = new MCardHandle(context);

                // ready to read/write smart card
                if (handle.Connect(_cardType))
                {
                    // data is written in segments
                    int dataIdx = 0;

                    // take into consideration writing a smaller block than what is on the card
                    // for a one time programmable smart card.
                    int numBytesToWrite = smartCardData.Length;
                    // For these revisions the card is one-time programmable, and the loop stops
                    // after _dataSetSize bytes even when smartCardData is longer.
                    if (_revisionType == OvenRevision.RevisionType.NACOGZ_45ED1_1 || _revisionType == OvenRevision.RevisionType.UNIPAC2D ||
                        _revisionType == OvenRevision.RevisionType.UR6190ZXR)
                    {
                        numBytesToWrite = _dataSetSize;
                    }

                    // should start at zero, and continue until the entire file has
                    // been written to the smart card
                    while (true)
                    {
                        // every pass through this loop should write 8192 bytes, except the last one,
                        // which should only write the remaining amount to finish numBytesToWrite.
                        int thisBlockSize = Math.Min(MAX_BLOCK_SIZE, numBytesToWrite - dataIdx);

                        // the return value is the count of bytes actually written.
                        int writeLength = handle.WriteMemory(
                            0,                  /* section ID */
                            dataIdx,            /* section offset */
                            smartCardData,      /* buffer */
                            dataIdx,            /* buffer offset */
                            thisBlockSize);     /* length */

                        // the function correctly handles the stopping point,
                        // but we need to make sure we increment the counter
                        // to that stopping point.
                        dataIdx += writeLength;
                        // The blocks are sized to end exactly at numBytesToWrite.
                        if (dataIdx == numBytesToWrite)
                        {
                            break;
                        }
                    }

                    // disconnect from the card
                    handle.Disconnect();
                }
                else
                {
                    throw new Exception("Card not detected.  Please verify the card is properly inserted.");
                }

                context.Shutdown();
                context.Dispose();
            }
            catch (InvalidOperationException exception)
            {
                Trace.TraceError("Invalid Operation: {0}", exception.Message);
                throw new Exception("Unexpected data transfer error.  See log for details.", exception);
            }
            catch (ArgumentNullException exception)
            {
                Trace.TraceError("NULL parameter passed to method: {0}", exception.Message);
                throw new Exception("Unexpected data transfer error.  See log for details.", exception);
            }
            catch (ArgumentOutOfRangeException exception)
            {
                Trace.TraceError("Given hSCardContext was System.intPtr.Zero");
                throw new Exception("Unexpected data transfer error.  See log for details.", exception);
            }
            catch (MCardException exception)
            {
                Trace.TraceError("Native MCard API error: {0}", exception.Message);
                throw new Exception("Unexpected data transfer error.  See log for details.", exception);
            }
            finally
            {
                // release the resource manager if it is active
                if (scRM.IsValidContext())
                {
                    scRM.ReleaseContext();
                    scRM.Dispose();
                }
                Trace.Flush();
            }
        }

        // attempt to find one that includes the word -- SCM or SCR33x
        private string selectReader(List<string> readerList)
        {
            // Defaults to the first reader. A later "SCM" or "SCR33x" match replaces it, so the
            // last matching reader in the list wins.
            string readerName = readerList[0];
            foreach (string name in readerList)
            {
                if (name.StartsWith("SCM") || name.Contains("SCR33x"))
                {
                    readerName = name;
                }
            }
            return readerName;
        }

        private bool verifyCardPresent(MCardContext mcContext)
        {
            MCardTrackStates reportedState;
            // Waits at most 100 (the wait timeout argument) for the card to show as Present. Any
            // other reported state means the card is treated as absent.
            mcContext.WaitForCardState(MCardTrackStates.Present, 100, out reportedState);
            return MCardTrackStates.Present.Equals(reportedState);
        }

        /// <summary>
        /// Returns true as soon as one byte is not 0xFF. An empty array returns false.
        /// </summary>
        private bool verifyDataPresent(byte[] data)
        {
            foreach (byte currentByte in data)
            {
                bool currentByteIsFF = currentByte == 0xFF;
                if (!currentByteIsFF)
                    return true;// current data bytes hold real data
            }
            return false;// current data bytes are only 0XFF byte data;
        }
    }
}
