/*
 * Exchanges menus with NGC, DNK and C3 ovens over a serial port, either writing a whole menu to
 * the oven or reading it back. Every exchange goes through queryOven in three steps. First,
 * sendOvenCmd frames the command as 0xAA 0x55, command byte, data length, data and a big-endian
 * CRC-16. Next, the port's DataReceived handler, running on another thread, gathers one reply
 * frame into _ovenReceivedData. Finally, readAsynchronous polls that field and the error and
 * timeout flags, strips header and CRC, and checks the CRC. WriteToOven and ReadFromOven each open
 * the port, run their queries in order and close it in a finally block. sendOrg and
 * readSynchronous do the same framing on strings with a blocking read.
 */
using System;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Threading;
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Memento;
using ChefCommPlus.Measures;

namespace ChefCommPlus.Device
{
    public partial class RS232Interface
    {
        string _portName;
        // oven revision //
        private OvenRevision _ovenRevision;
        // serial port communicator //
        private SerialPort _comPort;
        // command byte //
        private static char CMD_SetMenuItem = (char)0x81;
        private static char CMD_GetMenuItem = (char)0x82;
        private static char CMD_SetMenuItemIR = (char)0x83;
        private static char CMD_GetMenuItemIR = (char)0x84;
        private static char CMD_SetOvenIdleIR = (char)0x85;
        private static char CMD_GetOvenIdleIR = (char)0x86;
        private static char CMD_SetMenuDate = (char)0x8E;
        private static char CMD_GetMenuDate = (char)0x8F;
        private static char CMD_SetOvenTemp = (char)0xF1;
        private static char CMD_GetOvenTemp = (char)0xF2;
        private static char CMD_GetSWVer = (char)0xF4;
        private static char CMD_GetOvenSerNum = (char)0xF7;
        private static char CMD_GetOvenFault = (char)0xF8;
        private static char CMD_AcceptMenu = (char)0xFE;

        /// <summary>
        /// Shared between the port's event thread and readAsynchronous: the DataReceived and
        /// ErrorReceived handlers set these, queryOven clears them before each send, and
        /// readAsynchronous polls them.
        /// </summary>
        private byte[] _ovenReceivedData;
        private bool _ovenReadTimeout = false;
        private bool _ovenReadError = false;

        /// <summary>
        /// Rejects every model other than DNK, NGC and C3, plus the SBK revision of DNK/NGC and the
        /// C3-128 revision, before any port object is made. The port is set to 19200 baud, 8 data
        /// bits, no parity and one stop bit, but it is opened only inside WriteToOven and
        /// ReadFromOven.
        /// </summary>
        public RS232Interface(OvenRevision revision, string portName)
        {

            // Lists the available port names on the console. This has no effect on which port is
            // used.
            foreach (string s in SerialPort.GetPortNames())
                System.Console.WriteLine(s);

            _ovenRevision = revision;

            switch (_ovenRevision.OvenModel.OvenModelID)
            {
                case "DNK":
                case "NGC":
                    if ("SBK".Equals(_ovenRevision.RevisionID))
                        throw new Exception("RS232 interface not supported for the NGC-SBK oven.");
                    break;
                case "C3":
                    if ("C3-128".Equals(_ovenRevision.RevisionID))
                        throw new Exception("RS232 interface not supported for the C3-128 oven.");
                    break;
                default:
                    throw new Exception("RS232 interface only supports NGC and C3 ovens.");

            }

            _portName = portName;

            _comPort = new SerialPort(portName);
            _comPort.BaudRate = 19200;
            _comPort.StopBits = StopBits.One;
            _comPort.DataBits = 8;
            _comPort.Parity = Parity.None;
            _comPort.Encoding = Encoding.ASCII;
            // The 2000 ms read timeout bounds each ReadByte in comport_DataReceived. When it
            // expires, the handler sets _ovenReadTimeout instead of throwing to the caller.
            _comPort.ReadTimeout = 2000;
            _comPort.WriteTimeout = 2000;

            // Both handlers run on the port's event thread and only set fields that
            // readAsynchronous polls.
            _comPort.ErrorReceived += new SerialErrorReceivedEventHandler(comport_ErrorReceived);
            _comPort.DataReceived += new SerialDataReceivedEventHandler(comport_DataReceived);
            
        }

        /// <summary>
        /// Sends the menu in a fixed order: cook temperature; IR idle temperature on NGC and DNK;
        /// one SetMenuItem record per item and group, each followed by its IR temperature; then
        /// AcceptMenu. Each queryOven waits for a reply and CRC-checks it, so a missing or bad
        /// reply aborts the rest.
        /// </summary>
        public void WriteToOven(MenuMemento menu)
        {
            try
            {
                // Only NGC and DNK get the IR temperature commands; C3 skips them.
                bool IROvenModel = ("NGC".Equals(_ovenRevision.OvenModel.OvenModelID) || "DNK".Equals(_ovenRevision.OvenModel.OvenModelID));
                int[] numItems = _ovenRevision.NumItemsByMenuLevel;
                int itemsPerLevel = numItems[0];
                int itemsPerGroup = numItems[1];
                int eventsPerRecipe = _ovenRevision.RecipeEvents_EventsPerRecipe;

                try
                {
                    _comPort.Open();
                    if (_comPort.IsOpen)
                    {
                        // Try to restablish communication with the oven, hoping that the oven was
                        // connected or powered on after the software was launched.
                        verifyOven();

                        // 1. write oven temperature.
                        {
                            int fahrenheit = menu.CookTemp.Fahrenheit;
                            char[] data = new char[2];
                            // Temperatures go high byte first: 450°F is 0x01C2, sent as 0x01 then
                            // 0xC2.
                            data[0] = (char)((fahrenheit & 0xFF00) >> 8);
                            data[1] = (char)(fahrenheit & 0x00FF);
                            queryOven(CMD_SetOvenTemp, data);
                        }

                        // 1a. write IR oven temperature
                        if (IROvenModel)
                        {
                            int fahrenheit = menu.IRIdleTemp.Fahrenheit;
                            char[] data = new char[2];
                            data[0] = (char)((fahrenheit & 0xFF00) >> 8);
                            data[1] = (char)(fahrenheit & 0x00FF);
                            queryOven(CMD_SetOvenIdleIR, data);
                        }


                        // 2. write values.                         
                        char[] cookingValue;
                        int itemCount = 0;
                        // write items
                        cookingValue = new char[52];
               
                        foreach (ItemMemento row in menu.Items)  // foreach 2  --> Item pads
                        {
                            
                            itemCount++;
                            // Item and group IDs are 1-based positions in menu.Items and
                            // row.Items, counted here rather than read from the mementos.
                            cookingValue[0] = (char)(itemCount); // item ID
                            // set Item name
                            string name = EncoderUtils.BuildDisplayNameString(row.DisplayNames,_ovenRevision);
                            // Copies exactly 12 characters, so the display name string must hold
                            // at least 12 or Array.Copy throws. Longer names are cut to 12.
                            Array.Copy(name.ToCharArray(), 0, cookingValue, 1, 12);
                           
                            // consider group
                            int groupCount = 0;
                            // groupCount restarts at 0 for each item, so groups are numbered 1, 2,
                            // … within their item.
                            foreach (ItemMemento g in row.Items) // foreach 3 - Groups
                            {
                                // Set Group Id
                                groupCount++;
                                cookingValue[13] = (char) (groupCount);
                                // A recipe with fewer events must not send the previous record's.
                                Array.Clear(cookingValue, 28, 24);

                                // set group name
                                string groupName = EncoderUtils.BuildDisplayNameString(g.DisplayNames, _ovenRevision);
                                Array.Copy(groupName.ToCharArray(), 0, cookingValue, 14, 12);

                                    RecipeMemento recipe = g.Recipe;

                                    // write cooking time
                                    int cookTime = recipe.CookTime;
                                    // Cook time in seconds splits into whole minutes and leftover
                                    // seconds: 150 s becomes 2 and 30.
                                    int min = cookTime / 60;
                                    int sec = cookTime % 60;

                                    cookingValue[26] = (Char)(min);
                                    cookingValue[27] = (Char)(sec);
                                    int pos = 28;
                                    
                                    //////// FOR EACH EVENT //////////
                                    foreach (EventMemento evt in recipe.Events)
                                    {
                                        int percentTime = evt.PercentTime;
                                        int air = 0;
                                        int wav = 0;
                                        // A mode type other than AIR or WAVE is ignored, and a
                                        // missing one leaves its power at 0. If a type repeats,
                                        // the last one wins.
                                        foreach (CookModeMemento m in evt.CookModesArray)
                                        {
                                            if ("AIR".Equals(m.Type))
                                                air = m.PercentPower;
                                            else if ("WAVE".Equals(m.Type))
                                                wav = m.PercentPower;
                                        }

                                        // Each event takes four bytes: a zero byte, percent of
                                        // cook time, air power and wave power. ReadFromOven reads
                                        // them back from offset 29, skipping the zero byte.
                                        cookingValue[pos] = '\0';
                                        cookingValue[pos + 1] = (char)percentTime;
                                        cookingValue[pos + 2] = (char)air;
                                        cookingValue[pos + 3] = (char)wav;
                                        // A seventh event would index past the 52-element record
                                        // and throw.
                                        pos = pos + 4;
                                    } // foreach o
                                    //////// END FOR EACH EVENT //////////

                                    queryOven(CMD_SetMenuItem, cookingValue);
                                    

                                    
                                    // write IR cooking recipe temperature
                                    if (IROvenModel)
                                    {
                                        // The IR record addresses its item and group with the same
                                        // 1-based counters as the SetMenuItem just sent, then
                                        // carries the temperature high byte first.
                                        char[] data = new char[4];
                                        data[0] = (char)(itemCount);
                                        data[1] = (char)groupCount;
                                        int fahrenheit = recipe.IRCookTemperatureEntry.Fahrenheit;
                                        data[2] = (char)((fahrenheit & 0xFF00) >> 8);
                                        data[3] = (char)(fahrenheit & 0x00FF);
                                        queryOven(CMD_SetMenuItemIR, data);
                                    }
                            } // foreach g                 
                    
                        }  // foreach row

                    } // if

                    // 3. save the menu
                    queryOven(CMD_AcceptMenu);
                }
                finally
                {
                    // Closing in finally frees the port whether the transfer finishes or throws,
                    // so the next call can open it again.
                    if (_comPort.IsOpen)
                        _comPort.Close();
                }
            }
            catch (Exception e)
            {
                // Errors are logged to the console and rethrown to the caller.
                System.Console.WriteLine("CommPort exception: " + e.Message);
                System.Console.WriteLine(e.StackTrace);
                throw e;
            }
        }

        /// <summary>
        /// Reads back the fields the writer sends. The item and group tree is built from the
        /// revision's counts, not from the oven: itemsPerLevel items of itemsPerGroup groups, each
        /// with eventsPerRecipe events.
        /// </summary>
        public MenuMemento ReadFromOven()
        {
            MenuMemento memento = new MenuMemento();
            try
            {
                bool IROvenModel = ("NGC".Equals(_ovenRevision.OvenModel.OvenModelID) || "DNK".Equals(_ovenRevision.OvenModel.OvenModelID));
                int[] numItems = _ovenRevision.NumItemsByMenuLevel;
                int itemsPerLevel = numItems[0];
                int itemsPerGroup = numItems[1];
                int eventsPerRecipe = _ovenRevision.RecipeEvents_EventsPerRecipe;

                try
                {
                    _comPort.Open();
                    if (_comPort.IsOpen)
                    {
                        // Try to restablish communication with the oven, hoping that the oven was
                        // connected or powered on after the software was launched.
                        verifyOven();

                        // oven temperature.
                        {
                            byte[] data = queryOven(CMD_GetOvenTemp);
                            byte[] message = getMessageData(data);
                            // Reply data holds the temperature high byte first: 0x01, 0xC2 gives
                            // 450°F, which is then snapped to the revision's nearest table entry.
                            int fahrenheit = (message[0] << 8) + message[1];

                            memento.CookTemp = new TemperatureTableEntry(_ovenRevision.NearestCookTemperatureEntry(
                                Temperature.InFahrenheit(fahrenheit)));
                            System.Console.WriteLine("Menu cook temp: " + fahrenheit.ToString());
                        }

                        // IR oven temperature
                        if (IROvenModel)
                        {
                            byte[] data = queryOven(CMD_GetOvenIdleIR);
                            byte[] message = getMessageData(data);
                            int fahrenheit = (message[0] << 8) + message[1];

                            memento.IRIdleTemp = new TemperatureTableEntry(_ovenRevision.NearestIRCookTemperatureEntry(
                                Temperature.InFahrenheit(fahrenheit)));
                            System.Console.WriteLine("Menu IR temp: " + fahrenheit.ToString());

                        }


                        // Item pads
                        for (int i = 1; i <= itemsPerLevel; i++)
                        {
                            // An item and its groups are created for every slot, whatever the oven
                            // returns for it.
                            ItemMemento row = memento.NewItem();

                            // Groups
                            for (int j = 1; j <= itemsPerGroup; j++)
                            {

                                ItemMemento g = row.NewItem();
                                RecipeMemento r = g.NewRecipe();
                                char[] data = new char[2];
                                // The request carries 1-based item and group numbers, matching the
                                // counters WriteToOven sends.
                                data[0] = (char)i; // item number
                                data[1] = (char)j; // group number
                                    
                                byte[] idata = queryOven(CMD_GetMenuItem, data);
                                byte[] imessage = getMessageData(idata);


                                // items
                                if (row.Name == null)
                                {
                                    // Names are read as 12 raw characters, one char per byte, with
                                    // any padding kept.
                                    row.Name = getStringValue(imessage, 1, 12);
                                    row.DisplayNames = DecoderUtils.BuildDisplayNameList(row.Name, _ovenRevision);
                                    System.Console.WriteLine("Group " + i.ToString() + " name: '" + row.Name + "'");

                                }
                                // groups 
                                string gName = getStringValue(imessage, 14, 12);
                                g.Name = gName;
                                // The group name also serves as the recipe name.
                                r.Name = gName;
                                g.DisplayNames = DecoderUtils.BuildDisplayNameList(g.Name, _ovenRevision);


                                // times
                                int minutes = imessage[26];
                                int seconds = imessage[27];
                                // Minutes and seconds are rejoined into seconds: 2 and 30 give
                                // 150.
                                r.CookTime = (minutes * 60) + seconds;

                                System.Console.WriteLine("\tRecipe [" + i.ToString() + "," + j.ToString() + "]" + "\r\n\t\tname: '" + gName + "' \r\n\t\tcookTime: " + minutes.ToString() + ":" + seconds.ToString());
                                


                                // IR recipe temperature
                                if (IROvenModel)
                                {

                                    // The IR request reuses the same item/group data array as the
                                    // menu item request.
                                    byte[] irdata = queryOven(CMD_GetMenuItemIR, data);
                                    byte[] irmessage = getMessageData(irdata);
                                    int fahrenheit = (irmessage[0] << 8) + irmessage[1];

                                    r.IRCookTemperatureEntry = new TemperatureTableEntry(_ovenRevision.NearestIRCookTemperatureEntry(
                                        Temperature.InFahrenheit(fahrenheit)));
                                    System.Console.WriteLine("\t\tIR temp: " + fahrenheit.ToString());
                                }


                                // events
                                for (int evt = 0; evt < eventsPerRecipe; evt++)
                                {
                                    EventMemento e = r.NewEvent();

                                    // Offset 29 skips the zero byte at 28 that WriteToOven puts
                                    // before each event. Event 0 reads 29, 30 and 31; event 1
                                    // reads 33, 34 and 35.
                                    int pos = 29 + (4 * evt);

                                    int percentTime = imessage[pos];
                                    int air = imessage[pos + 1];
                                    int wav = imessage[pos + 2];

                                    e.PercentTime = percentTime; 

                                    // Both modes are always added, WAVE before AIR, even when a
                                    // power is 0.
                                    CookModeMemento mWav = e.NewCookMode();
                                    mWav.Type = "WAVE";
                                    mWav.PercentPower = wav;

                                    CookModeMemento mAir = e.NewCookMode();
                                    mAir.Type = "AIR";
                                    mAir.PercentPower = air;

                                    System.Console.WriteLine("\t\tEvent[" + (evt + 1).ToString() + "] %time=" + percentTime.ToString() + 
                                        " %air=" + air.ToString() + " %wave=" + wav.ToString());
                                }

                                // next recipe

                            } // foreach g                 
                        }  // foreach row


                    }
                }
                finally
                {
                    if (_comPort.IsOpen)
                        _comPort.Close();
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine("CommPort exception: " + e.Message);
                System.Console.WriteLine(e.StackTrace);
                throw e;
            }
            return memento;
        }

        /// <summary>
        /// Shorthand for a command with no data; the frame's length byte is then 0.
        /// </summary>
        protected byte[] queryOven(char cmd)
        {
            return queryOven(cmd, new char[0]);
        }

        /// <summary>
        /// Sends a command and waits for the reply. The reply fields and the error flag are
        /// cleared first so a reply or error from a previous command is not taken for this one.
        /// </summary>
        protected byte[] queryOven(char cmd, char[] data)
        {
                byte[] message = null; // retval
            _ovenReceivedData = null;
            _ovenReadTimeout = false;
            _ovenReadError = false;

            sendOvenCmd(cmd, data);

            try
            {
                message = readAsynchronous();
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Oven communication error (" + e.Message + ") retries=");
                throw e;
            }
            return message;
        }

        private void sendOvenCmd(char cmd)
        {
            sendOvenCmd(cmd, new char[0]);
        }

        /// <summary>
        /// Builds the frame 0xAA 0x55, command, length, data, CRC high, CRC low. The CRC covers
        /// command, length and data but not the header. Each char and the length are cast to byte,
        /// keeping only the low 8 bits. With two data bytes the frame is 8 bytes long.
        /// </summary>
        private void sendOvenCmd(char cmd, char[] data)
        {
            byte[] command = new byte[data.Length + 2];
            command[0] = (byte)cmd;                 // command
            command[1] = (byte)data.Length;         // data length

            for (int c = 0; c < data.Length; c++)
            {
                command[c + 2] = (byte)data[c];     // data
            }

            int crc = computeCRC(command);          // cyclic redundancy check
            byte crchi = (byte)((crc & 0xFF00) >> 8);
            byte crclo = (byte)(crc & 0x00FF);

            byte[] message = new byte[data.Length + 6];
            message[0] = 0xAA;
            message[1] = 0x55;
            Array.Copy(command, 0, message, 2, command.Length);
            message[data.Length + 4] = crchi;
            message[data.Length + 5] = crclo;

            System.Console.WriteLine("To Oven: '" + formatHex(message) + "'");
            _comPort.Write(message, 0, message.Length);
        }


        /// <summary>
        /// Polls up to 20 times at 100 ms, about two seconds, for the handler's frame. The timeout
        /// and error flags are checked before data, so a set flag wins even if data also arrived. A
        /// frame is taken and the field cleared so it is used once. The returned message is
        /// command, length and data without header or CRC, ready for getMessageData.
        /// </summary>
        public byte[] readAsynchronous()
        {
            for (int i = 0; i < 20; i++) // up to 2 seconds
            {
                Thread.Sleep(100);
                if (_ovenReadTimeout)
                {
                    throw new System.TimeoutException("port read timeout");
                }
                if (_ovenReadError)
                {
                    // Set by a port error since this command was sent.
                    throw new System.TimeoutException("port read error");
                }
                if (_ovenReceivedData != null)
                {                    
                    byte[] data = _ovenReceivedData;
                    _ovenReceivedData = null;

                    System.Console.WriteLine("From oven:" + formatHex(data));
                    byte[] message = new byte[data.Length - 4];                    
                    Array.Copy(data, 2, message, 0, message.Length);
                    // The last two bytes hold the CRC high byte first. They are compared with a
                    // CRC over the same span sendOvenCmd covers.
                    int receivedCRC = (data[data.Length - 2] << 8) + data[data.Length - 1];
                    int computedCRC = computeCRC(message);

                    if (computedCRC != receivedCRC)
                    {
                        throw new System.Exception("crc error");
                    }
                    return message;
                }
            }
            throw new System.TimeoutException("Oven didn't respond within 2 sec");
        }

        void comport_ErrorReceived(object sender, System.IO.Ports.SerialErrorReceivedEventArgs e)
        {
            System.Console.WriteLine("ERROR event recieved FromOven: ");
            _ovenReadError = true;
        }

        /// <summary>
        /// Reads one reply frame byte by byte. The limit starts at 100; once the fourth byte, the
        /// data length, is in, it becomes length + 6 to cover header, command, length and CRC. A
        /// length of 2 stops after 8 bytes. Only a completed frame is published to
        /// _ovenReceivedData; a read timeout publishes nothing and sets _ovenReadTimeout.
        /// </summary>
        public void comport_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            try
            {
                byte[] data = new byte[100];
                int pos = 0;
                int length = 100;
                while (pos < length)
                {
                    int c = _comPort.ReadByte();
                    data[pos] = (byte)c;
                    pos++;

                    if (pos == 4) length = c + 6;
                }
                byte[] message = new byte[pos];
                Array.Copy(data, message, pos);
                _ovenReceivedData = message;
            }
            catch (System.TimeoutException ex)
            {
                _ovenReadTimeout = true;
            }
        }

        /// <summary>
        /// Takes a message as returned by readAsynchronous (command, length, data) and returns just
        /// the data bytes, using byte 1 as their count.
        /// </summary>
        byte[] getMessageData(byte[] message)
        {
            int dataLength = message[1];
            byte[] result = new byte[dataLength];            
            Array.Copy(message, 2, result, 0, dataLength);
            return result;
        }

        string getStringValue(byte[] message, int startIdx, int length)
        {
            char[] result = new char[length];
            for (int i = 0; i < length; i++)
            {
                result[i] = (char)message[startIdx + i];
            }
            return new string(result);

        }

        /// <summary>
        /// Bitwise CRC-16 with polynomial 0x1021 and start value 0, each byte fed most significant
        /// bit first. Masking with 0x7FFF before doubling keeps the value within 16 bits, so crchi
        /// and crclo together hold all of it.
        /// </summary>
        private int computeCRC(byte[] chars)
        {
            int[] bp = { 1, 2, 4, 8, 16, 32, 64, 128 };
            int crc = 0;
            for (int i = 0; i < chars.Length; i++)
            {
                int c = chars[i];
                for (int j = 7; j >= 0; j--)
                {
                    bool crch = (crc & 0x8000) == 0x8000;
                    bool databit = (c & bp[j]) == bp[j];
                    bool testbit = crch ^ databit;
                    crc = (crc & 0x7FFF) * 2;
                    if (testbit)
                        crc ^= 0x1021;
                }
            }
            return crc;
        }

        private string formatHex(byte[] b)
        {
            return formatHex(b, 0, b.Length);
        }

        private string formatHex(byte[] b, int start, int length)
        {
            char[] chars = new char[length];
            for (int i = start, j = start + length; i < j; i++)
            {
                chars[i] = (char)b[i];
            }
            return formatHex(chars);
        }

        private string formatHex(string s)
        {
            char[] chars = s.ToCharArray();
            return formatHex(chars);
        }

        /// <summary>
        /// Renders each char as uppercase hex, padded to two digits and separated by spaces. For
        /// example, 0xAA, 0x55 becomes "AA 55".
        /// </summary>
        private string formatHex(char[] chars)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < chars.GetLength(0); i++)
            {
                int ch = chars[i];
                string byteStr = ch.ToString("X");
                if (byteStr.Length == 1)
                    sb.Append("0");

                sb.Append(byteStr);
                sb.Append(" ");
            }
            return sb.ToString().Trim();
        }


        private int computeCRC(string s)
        {
            char[] chars = s.ToCharArray();
            return computeCRC(chars);
        }

        /// <summary>
        /// Same CRC as the byte version. Only the low eight bits of each char are tested, so a char
        /// gives the same result as its low byte.
        /// </summary>
        private int computeCRC(char[] chars)
        {
            int[] bitMask = { 1, 2, 4, 8, 16, 32, 64, 128 };
            int crc = 0;
            foreach (char ch in chars)
            {
                int c = ch;
                for (int j = 7; j >= 0; j--)
                {
                    bool testbit = ((crc & 0x8000) == 0x8000) ^ ((c & bitMask[j]) == bitMask[j]);
                    crc = (crc & 0x7FFF) * 2;
                    if (testbit)
                        crc ^= 0x1021;
                }
            }
            return crc;
        }

        /// <summary>
        /// String form of sendOvenCmd. The command, a length char and the data are CRC'd; then 0xAA
        /// and 'U' (0x55) are prefixed and the CRC appended. The string is turned into bytes with
        /// Encoding.Default.
        /// </summary>
        private void sendOrg(char cmd, string data)
        {
            string s = cmd + ((char)data.Length).ToString() + data;
            int crc = computeCRC(s);
            byte crchi = (byte)((crc & 0xFF00) >> 8);
            byte crclo = (byte)(crc & 0x00FF);
            s = "\xAA" + "U" + s;
            s = s + ((char)crchi).ToString() + ((char)crclo).ToString();
            System.Console.WriteLine("To Oven: '" + formatHex(s) + "'");

            byte[] message = System.Text.Encoding.Default.GetBytes(s);
            _comPort.Write(message, 0, message.Length);
        }

        /// <summary>
        /// Blocking counterpart of readAsynchronous: one Read of up to 100 bytes, which must return
        /// exactly expectedNumberOfBytes. The returned string is command, length and data with
        /// header and CRC removed. A read timeout surfaces as a plain Exception.
        /// </summary>
        public string readSynchronous(int expectedNumberOfBytes)
        {
            try
            {
                byte[] data = new byte[100];
                int numRead = _comPort.Read(data, 0, 100);

                System.Console.WriteLine(numRead.ToString() + " bytes read from oven");
                if (numRead == expectedNumberOfBytes)
                {
                    byte[] rawMessage = new byte[numRead];
                    for (int i = 0; i < numRead; i++)
                    {
                        rawMessage[i] = data[i];
                    }

                    System.Console.WriteLine("From oven:" + formatHex(rawMessage));
                    string msg = System.Text.Encoding.Default.GetString(rawMessage);

                    // remove 0x55AA off beginning and 2-byte crc off end of message
                    // extract chars, compute crc, compare with header crc
                    string message = msg.Substring(2, numRead - 4);
                    int crc = (rawMessage[numRead - 2] << 8) + rawMessage[numRead - 1];
                    int computedValue = computeCRC(message);

                    if (computedValue != crc)
                    {
                        throw new System.Exception("crc error");
                    }

                    // remove first byte and last (crc) bytes, and return string to caller
                    System.Console.WriteLine("Response: '" + formatHex(message) + "'");
                    return message;
                }

                throw new System.Exception("unexpected response length");
            }
            catch (System.TimeoutException e)
            {
                throw new System.Exception("oven read timed out");
            }
        }
    }

}
