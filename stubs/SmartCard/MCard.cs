// Stand-in for the memory card access of the Subsembly.SmartCard card library, which no registry
// serves. The card in the reader is the file the resource manager's context names: a missing file
// is an empty reader, and the file's bytes are the card's memory, 0xFF past its end.
using System;
using System.IO;

namespace Subsembly.SmartCard.MCard
{
    public enum MCardType { MCardSmartCard, MCardSmartCard4K }

    public enum MCardTrackStates { Empty, Present }

    public class MCardException : Exception
    {
        public MCardException(string message) : base(message)
        {
        }
    }

    public class MCardContext : IDisposable
    {
        private string _cardFile;

        internal string CardFile
        {
            get { return _cardFile; }
        }

        public void Initialize(object context, string readerName)
        {
            _cardFile = (string)context;
        }

        public void WaitForCardState(MCardTrackStates state, int timeout, out MCardTrackStates reportedState)
        {
            reportedState = File.Exists(_cardFile) ? MCardTrackStates.Present : MCardTrackStates.Empty;
        }

        public void Shutdown()
        {
        }

        public void Dispose()
        {
        }
    }

    public class MCardHandle
    {
        private MCardContext _context;
        private FileStream _card;

        public MCardHandle(MCardContext context)
        {
            _context = context;
        }

        public bool Connect(MCardType cardType)
        {
            try
            {
                _card = new FileStream(_context.CardFile, FileMode.Open, FileAccess.ReadWrite);
                return true;
            }
            catch (IOException exception)
            {
                throw new MCardException(exception.Message);
            }
        }

        public int ReadMemory(int section, int offset, byte[] buffer, int bufferOffset, int length)
        {
            _card.Position = offset;
            int read = 0;
            int count;
            while (read < length && (count = _card.Read(buffer, bufferOffset + read, length - read)) > 0)
                read += count;
            for (int i = read; i < length; i++)
                buffer[bufferOffset + i] = 0xFF;
            return length;
        }

        public int WriteMemory(int section, int offset, byte[] buffer, int bufferOffset, int length)
        {
            _card.Position = offset;
            _card.Write(buffer, bufferOffset, length);
            return length;
        }

        public void Disconnect()
        {
            _card.Dispose();
        }
    }
}
