/*
 * Reads one file, or writes one byte array to a list of files, and wraps each I/O failure in an
 * exception that names the file. GetFileSize and Read use FileSpecification, while Write uses
 * FileSpecifications, so the property matching the operation must be set first. OverwriteIfExists
 * decides whether Write replaces an existing file or refuses.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ChefCommPlus.Device
{
    public class FileReadWrite
    {
        private bool _overwriteIfExists = true;
        /// <summary>
        /// Read pulls the file in chunks of 8192 bytes.
        /// </summary>
        private int _readBlockSize = 1024*8;
        private List<FileInfo> _fileSpecs;
        private FileInfo _fileSpec;

        public List<FileInfo> FileSpecifications
        {
            get { return this._fileSpecs; }
            set { this._fileSpecs = value; }
        }

        /// <summary>
        /// The file is opened only so that a missing or locked file raises the wrapped error; the
        /// size itself comes from FileInfo.Length.
        /// </summary>
        public Int64 GetFileSize()
        {
            FileStream fileStream = null;
            try
            {
                fileStream = this._fileSpec.OpenRead();
                return this._fileSpec.Length;
            }
            catch (Exception exc)
            {
                throw new Exception("Error reading file " + this._fileSpec.FullName + ".", exc);
            }
            finally
            {
                if (fileStream != null) fileStream.Close();
            }
        }

        public FileInfo FileSpecification
        {
            get { return this._fileSpec; }
            set { this._fileSpec = value; }
        }

        public bool OverwriteIfExists
        {
            get { return this._overwriteIfExists; }
            set { this._overwriteIfExists = value; }
        }

        /// <summary>
        /// Each listed file is handled in turn: an existing file is deleted or rejected, a missing
        /// folder is created, and the data is written. Files written before a failure stay on disk.
        /// </summary>
        public void Write(byte[] data)
        {
            IEnumerator<FileInfo> iter = this._fileSpecs.GetEnumerator();
            while (iter.MoveNext())
            {
                FileInfo file = iter.Current;
                if (file.Exists)
                {
                    if (this._overwriteIfExists)
                    {
                        try
                        {
                            file.Delete();
                        }
                        catch (Exception exc)
                        {
                            throw new Exception("Error deleting existing version of " + file.FullName + ".", exc);
                        }
                    }
                    else
                    {
                        throw new Exception("Specified file " + file.FullName + " already exists.");
                    }
                }

                if (!file.Directory.Exists)
                {
                    Directory.CreateDirectory(file.Directory.FullName);
                }

                FileStream fileStream = null;
                try
                {
                    fileStream = file.OpenWrite();
                    // BinaryWriter.Write(byte[]) writes the raw bytes with no length prefix, so
                    // the file holds exactly the data.
                    BinaryWriter binOut = new BinaryWriter(fileStream);
                    binOut.Write(data);
                    binOut.Flush();
                }
                catch (Exception exc)
                {
                    throw new Exception("Error writing file " + file.FullName + ".", exc);
                }
                finally
                {
                    if (fileStream != null) fileStream.Close();
                }
            }
        }

        /// <summary>
        /// The buffer is sized from FileInfo.Length and filled in chunks; for example, a 20000-byte
        /// file is read as 8192, 8192 and 3616 bytes.
        /// </summary>
        public byte[] Read()
        {
            FileStream fileStream = null;
            try
            {
                fileStream = this._fileSpec.OpenRead();
                long totalBytesRemaining = this._fileSpec.Length;
                byte[] byteBuffer = new byte[totalBytesRemaining];                
                int offset = 0;
                BinaryReader br = new BinaryReader(fileStream);
                while (true)
                {                    
                    int bytesToRead = Math.Min(this._readBlockSize, (int)totalBytesRemaining - offset);
                    int bytesRead = br.Read(byteBuffer, offset, bytesToRead);
                    offset += bytesRead;
                    // Stops when the buffer is full or the reader returns 0, in which case the
                    // rest of the buffer stays zero.
                    if (offset == totalBytesRemaining || bytesRead == 0)
                    {
                        break;
                    }                    
                }                
                return byteBuffer;
            }
            catch (Exception exc)
            {
                throw new Exception("Error reading file " + this._fileSpec.FullName + ".", exc);
            }
            finally
            {
                if (fileStream != null) fileStream.Close();
            }
        }
    }
}
