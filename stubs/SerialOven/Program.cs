// Stand-in for an NGC, DNK or C3 oven on an RS-232 link, for trying and testing RS232Interface
// without an oven. It opens a pseudo-terminal, prints the path of its serial side (the port name to
// give RS232Interface) and answers every frame sent there: AA 55, command, length, data, CRC-16
// (polynomial 0x1021) over command, length and data, high byte first. A Set command stores what it
// carries and AcceptMenu keeps what was stored; the matching Get returns what was kept, and an
// unused slot reads blank. It stops when its standard input closes.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace SerialOven
{
    class Program
    {
        [DllImport("libc.so.6", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc.so.6")] static extern int grantpt(int fd);
        [DllImport("libc.so.6")] static extern int unlockpt(int fd);
        [DllImport("libc.so.6")] static extern IntPtr ptsname(int fd);
        [DllImport("libc.so.6", SetLastError = true)] static extern int open(string path, int flags);
        [DllImport("libc.so.6")] static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc.so.6")] static extern void cfmakeraw(byte[] termios);
        [DllImport("libc.so.6")] static extern int tcsetattr(int fd, int actions, byte[] termios);
        [DllImport("libc.so.6", SetLastError = true)] static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
        [DllImport("libc.so.6", SetLastError = true)] static extern IntPtr write(int fd, byte[] buffer, IntPtr count);

        const int O_RDWR = 2, O_NOCTTY = 0x100;
        const byte CMD_SetMenuItem = 0x81, CMD_SetMenuItemIR = 0x83, CMD_AcceptMenu = 0xFE;
        static readonly byte[] SetCommands = { 0x81, 0x83, 0x85, 0x8E, 0xF1 };

        // Keyed by set command, item and group: what was sent, and what AcceptMenu kept.
        static Dictionary<string, byte[]> _sent = new Dictionary<string, byte[]>();
        static Dictionary<string, byte[]> _kept = new Dictionary<string, byte[]>();

        static int Main()
        {
            int master = posix_openpt(O_RDWR | O_NOCTTY);
            if (master < 0 || grantpt(master) != 0 || unlockpt(master) != 0)
            {
                Console.Error.WriteLine("No pseudo-terminal: error " + Marshal.GetLastWin32Error());
                return 1;
            }
            string portName = Marshal.PtrToStringAnsi(ptsname(master));
            // Holding the serial side open keeps the link up while the program under test closes
            // and reopens its port between transfers.
            int serial = open(portName, O_RDWR | O_NOCTTY);
            byte[] termios = new byte[256];
            tcgetattr(serial, termios);
            cfmakeraw(termios);
            tcsetattr(serial, 0, termios);

            Console.WriteLine(portName);
            Console.Out.Flush();
            new Thread(delegate() { while (Console.In.ReadLine() != null) { } Environment.Exit(0); }) { IsBackground = true }.Start();

            List<byte> received = new List<byte>();
            byte[] buffer = new byte[256];
            while (true)
            {
                int count = (int)read(master, buffer, (IntPtr)buffer.Length);
                if (count <= 0)
                {
                    Thread.Sleep(10);
                    continue;
                }
                for (int i = 0; i < count; i++)
                    received.Add(buffer[i]);

                while (received.Count >= 4)
                {
                    if (received[0] != 0xAA || received[1] != 0x55)
                    {
                        received.RemoveAt(0);
                        continue;
                    }
                    int frameLength = received[3] + 6;
                    if (received.Count < frameLength)
                        break;
                    byte[] frame = received.GetRange(0, frameLength).ToArray();
                    received.RemoveRange(0, frameLength);

                    byte[] message = new byte[frameLength - 4];
                    Array.Copy(frame, 2, message, 0, message.Length);
                    if (Crc(message) != (frame[frameLength - 2] << 8) + frame[frameLength - 1])
                        continue;
                    byte[] reply = Frame(message[0], Answer(message[0], message.AsSpan(2).ToArray()));
                    write(master, reply, (IntPtr)reply.Length);
                }
            }
        }

        static byte[] Answer(byte command, byte[] data)
        {
            if (command == CMD_AcceptMenu)
            {
                foreach (KeyValuePair<string, byte[]> entry in _sent)
                    _kept[entry.Key] = entry.Value;
                return new byte[0];
            }
            if (Array.IndexOf(SetCommands, command) >= 0)
            {
                if (command == CMD_SetMenuItem)
                    _sent[Key(command, data[0], data[13])] = data;
                else if (command == CMD_SetMenuItemIR)
                    _sent[Key(command, data[0], data[1])] = data.AsSpan(2).ToArray();
                else
                    _sent[Key(command, 0, 0)] = data;
                return new byte[0];
            }
            byte setCommand = (byte)(command - 1);
            if (Array.IndexOf(SetCommands, setCommand) < 0)
                return new byte[0]; // version, serial number and fault queries
            byte item = data.Length >= 2 ? data[0] : (byte)0;
            byte group = data.Length >= 2 ? data[1] : (byte)0;
            byte[] kept;
            if (_kept.TryGetValue(Key(setCommand, item, group), out kept))
                return kept;
            if (setCommand != CMD_SetMenuItem)
                return new byte[2];
            byte[] blank = new byte[52];
            for (int i = 1; i < 26; i++)
                blank[i] = (byte)' ';
            blank[0] = item;
            blank[13] = group;
            return blank;
        }

        static string Key(byte command, byte item, byte group)
        {
            return command + ":" + item + ":" + group;
        }

        static byte[] Frame(byte command, byte[] data)
        {
            byte[] message = new byte[data.Length + 2];
            message[0] = command;
            message[1] = (byte)data.Length;
            data.CopyTo(message, 2);
            int crc = Crc(message);
            byte[] frame = new byte[data.Length + 6];
            frame[0] = 0xAA;
            frame[1] = 0x55;
            message.CopyTo(frame, 2);
            frame[frame.Length - 2] = (byte)(crc >> 8);
            frame[frame.Length - 1] = (byte)crc;
            return frame;
        }

        static int Crc(byte[] message)
        {
            int crc = 0;
            foreach (byte b in message)
            {
                crc ^= b << 8;
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 0x8000) != 0 ? ((crc << 1) ^ 0x1021) & 0xFFFF : (crc << 1) & 0xFFFF;
            }
            return crc;
        }
    }
}
