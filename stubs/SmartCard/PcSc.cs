// Stand-in for the PC/SC resource manager of the Subsembly.SmartCard card library, which no
// registry serves. Its one reader holds a memory card kept in a file: the environment variable
// CHEFCOMM_SMARTCARD_FILE names that file. With the variable unset there is no reader.
using System;
using System.Collections.Generic;

namespace Subsembly.SmartCard.PcSc
{
    public enum SCardContextScope { System }

    public class SCardResourceManager : IDisposable
    {
        public const string CardFileSetting = "CHEFCOMM_SMARTCARD_FILE";

        private string _context;

        /// <summary>
        /// The context is the path of the card file, or null when no reader is set up.
        /// </summary>
        public object Context
        {
            get { return _context; }
        }

        public void EstablishContext(SCardContextScope scope)
        {
            _context = Environment.GetEnvironmentVariable(CardFileSetting) ?? "";
        }

        public int ListReaders(List<string> readers)
        {
            if (_context.Length > 0)
                readers.Add("File card reader");
            return readers.Count;
        }

        public bool IsValidContext()
        {
            return _context != null;
        }

        public void ReleaseContext()
        {
            _context = null;
        }

        public void Dispose()
        {
        }
    }
}
