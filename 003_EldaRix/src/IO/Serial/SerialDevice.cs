/*
 * Wraps a Win32SerialPort as a Device so callers can open a named COM port and then exchange raw
 * bytes, text lines and Intel HEX records with whatever is attached. Open builds a new port each
 * time and Close disposes it, so Port is non-null only between a successful open and the next
 * close; the read and write methods test Port and IsOpen before touching it. Port access in those
 * methods is bracketed by Interlock.WaitOne and ReleaseMutex, and methods that change ReadTimeout
 * put it back to -1 before releasing. The multi-byte reads share one shape: wait up to a first
 * timeout for the first byte, then up to a per-byte timeout for each byte after it, stopping early
 * when the line goes quiet. Traffic is recorded in CoreEvents.Log, mostly through logbytes.
 */
using System;
using System.Windows.Forms;
using System.Threading;

using EldaRix.Win32;
using EldaRix.TextFile;
using IntelHex = EldaRix.TextFile.IntelHex;

namespace EldaRix.IO.Serial
{
    // This class handles serial ports, provides read and write methods
    public class SerialDevice : Device
    {
        // -------------------------------------------------------------------
        // constructors
        public SerialDevice(Device parent) : base(parent) { Reset(); }

        // -------------------------------------------------------------------
        // public members
        public string PortName;
        /// <summary>
        /// Null until Open creates a port, and set back to null by Close after disposal; the
        /// members here test it for null before use.
        /// </summary>
        protected Win32SerialPort Port;
        // The speed last set or opened at, kept while the port is closed so Open() applies it.
        int m_baudrate;

        // -------------------------------------------------------------------
        // properties
        public int BaudRate
        {
            get
            {
                // Reports the live port speed, or 0 when there is no open port, so the speed shown
                // in logged traffic is 0 for a closed port.
                if (Port == null)
                    return 0;
                if (!Port.IsOpen)
                    return 0;
                return Port.BaudRate;
            }
            set
            {
                // Stored first so that a speed set while the port is closed still reaches the next
                // parameterless Open; the live port is changed only when it is open.
                m_baudrate = value;
                if (Port == null)
                    return;
                if (!Port.IsOpen)
                    return;
                Port.BaudRate = value;
            }
        }
        public bool IsOpen
        {
            get
            {
                if (Port == null)
                    return false;
                return Port.IsOpen;
            }
        }

        // -------------------------------------------------------------------
        // Open/Close methods
        public override void Reset()
        {
            // Any open port is released before the base Device resets; the constructor relies on
            // this while Port is still null, where only base.Close runs.
            Close();
            base.Reset();
        }

        public override bool Open()
        {
            // BaudRate reads 0 while the port is closed, so the speed last set or opened at is used.
            return Open(m_baudrate);
        }

        public bool Open(int baud)
        {
            // No-parity open; Open(int, Parity) creates the port with 8 data bits.
            return (Open(baud, Parity.None));
        }

        // Open the port
        public bool Open(int baud, Parity parity) 
        {
            // Close the the port if already open
            Close();

            // Open the Device and set the log
            base.Open();

            // PortName is checked only after base.Open has run, so a missing name returns false
            // with no port created.
            if (PortName == null || PortName == "")
                return false;

            try
            {
                // Attempt to open the port
                Port = new Win32SerialPort(PortName, baud, parity, 8);
                // Any exception from creating or opening the port is caught below and reported as
                // false.
                Port.Open();
                
                if (!Port.IsOpen)
                    return false;
            
                // Going through the property stores baud in m_baudrate as well as setting the live
                // port, so a later parameterless Open reuses this speed.
                BaudRate = baud;
            
                return true;
            }
            catch (Exception e)
            {
                e.GetType();
                // The exception itself is dropped; callers only see false.
                return false;
            }
        }

        // Close the port
        public override void Close()
        {
            // Close the serial port if open
            if (Port != null)
            {
                // The port is closed, disposed and cleared, so IsOpen and BaudRate read false and
                // 0 until the next Open builds a new one.
                Port.Close();
                Port.Dispose();
                Port = null;
            }

            // Close the device
            base.Close();
        }

        // Purges the comms buffers
        public void Purge()
        {
            // Purge the comms port
            if (Port == null)
                return;
            if (!Port.IsOpen)
                return;
            // Drops whatever is waiting in the receive and transmit buffers; it does nothing when
            // no port is open.
            Port.DiscardInBuffer();
            Port.DiscardOutBuffer();
        }

        // --------------------------------------------------------
        // port name methods
        public override string GetFriendlyPortName(bool shorten)
        {
            // Check
            if (PortName == null)
                return null;

            // Remove any colon's
            return PortName.Replace(":", "");
        }
        /// <summary>
        /// Turns any text containing COM followed by digits into the form SerialPortNameFromNumber
        /// builds: "com3:" upper-cases to "COM3:", the digit scan stops at ':' and gives "COM3",
        /// while "port com12" gives "\\.\COM12". Only the first COM in the text is used.
        /// </summary>
        public static string NormaliseSerialPortName(string name)
        {
            // Check name
            if (name == "" || name == null)
                return null;

            // k serves as the scan index and then as the port number; it stays 0 when no COM is
            // found, so such a name comes out as COM0.
            int i, n, k = 0;
            n = name.Length;
            name = name.ToUpper();
            // don't care where com is in the string
            i = name.IndexOf("COM");
            string line = null;
            if (i >= 0)
            {
                // go forward from i until not a number
                for (k = i + 3; k < n; k++)
                {
                    // Digits are collected up to the first non-digit, so anything after the number
                    // is ignored.
                    if (name[k] < '0' || name[k] > '9')
                        break;
                    line += name[k];
                }
                try
                {
                    // Convert.ToInt32 of a null string gives 0, so COM with no digits after it
                    // also yields COM0; a digit run too long for an int throws and the name is
                    // rejected with null.
                    k = Convert.ToInt32(line);
                }
                catch
                {
                    return null;
                }
            }
            return SerialPortNameFromNumber(k);
        }
        public static string SerialPortNameFromNumber(int n)
        {
            // Ports 1 to 9 keep the plain name; from 10 up the \\.\ device-namespace prefix is
            // added, which Windows needs to open COM10 and above by name, e.g. 12 gives \\.\COM12.
            if (n < 10)
                return string.Format("COM{0}", n);
            else
                return string.Format("\\\\.\\COM{0}", n);
        }
        /// <summary>
        /// Inverse of SerialPortNameFromNumber: finds COM in any letter case, drops colons from the
        /// rest and parses it, so "\\.\COM12" gives 12 and "com3:" gives 3. A missing COM, or
        /// trailing text such as in "COM3x" that makes the parse throw, gives -1.
        /// </summary>
        public static int SerialPortNumberFromName(string port)
        {
            if (string.IsNullOrEmpty(port))
                return -1;

            try
            {
                int comicase = port.IndexOf("COM", StringComparison.InvariantCultureIgnoreCase);
                if (comicase < 0)
                    return -1;

                port = port.Substring(comicase + "COM".Length).Replace(":", "");
                // expect from con to the end of port to be a number
                return Convert.ToInt32(port);
            }
            catch
            {
                return -1;
            }
        }

        // --------------------------------------------------------
        // logging used by all read write methods
        protected void logbytes(string text, byte[] data, int nexpected, int nbytes)
        {
            // Builds one log line: port@baud, the direction text, an optional received/expected
            // count, the bytes in hex, then the same bytes as characters; e.g. reading "AB" when 4
            // were asked for gives "COM3@9600 <R  2/4  41 42   AB".
            string sexpected;
            // The count appears only when more than one byte was expected, so single-byte reads
            // such as those ReadIntelHexLine makes log without it.
            if (nexpected > 1)
                sexpected = string.Format("{0}@{1}{2}{3}/{4}  ",
                    PortName, BaudRate, text, nbytes, nexpected);
            else
                sexpected = string.Format("{0}@{1}{2}  ",
                    PortName, BaudRate, text);

            string byteline = "";
            string ascdata = "";
            // Only the first nbytes entries are shown, so callers pass the number actually
            // transferred, not the buffer size.
            for (int i = 0; i < nbytes; i++)
            {
                byteline += string.Format("{0:X02} ", data[i]);
                // Bytes below 32 print as '.', which keeps CR and LF from breaking the log line;
                // bytes 32 and above are cast straight to char.
                if (data[i] >= 32)
                    ascdata += (char)data[i];
                else
                    ascdata += '.';
            }

            sexpected += byteline;
            sexpected += "  ";
            sexpected += ascdata;

            CoreEvents.Log.Add(CoreEvents.CommonEventType.CommsByteData, sexpected, 1);
        }

        // --------------------------------------------------------
        // Read/Write methods for comms with serial port pseudo-devices

        // Read single byte
        public bool Read(out byte data)
        {
            // data is 0 whenever false is returned.
            data = 0x00;

            if (Port == null)
                return false;
            if (!Port.IsOpen)
                return false;

            // Interlock covers only the timeout setting and the read; logging happens after
            // release.
            Interlock.WaitOne();
            int ndata = -1;
            // Any timeout left by another method is replaced with -1, the value the timed reads
            // restore, before this read.
            Port.ReadTimeout = -1;
            try
            {
                // ndata stays -1 if a TimeoutException is raised, and that -1 becomes the false
                // return below.
                ndata = Port.ReadByte();
            }
            catch (TimeoutException e)
            {
                e.GetType();
            }
            Interlock.ReleaseMutex();
            if (ndata == -1)
                return false;
            else
                data = (byte)ndata;

            // log
            if (data >= ' ')
                CoreEvents.Log.Add(CoreEvents.CommonEventType.CommsByteData,
                    string.Format("{0}@{1} <R  {2:X02} '{3}'", PortName, BaudRate, data, data));
            else
                CoreEvents.Log.Add(CoreEvents.CommonEventType.CommsByteData,
                    string.Format("{0}@{1} <R  {2:X02}", PortName, BaudRate, data));
            return true;
        }

        // Write single byte
        public bool Write(byte data)
        {
            // The only false returns are a missing or closed port.
            if (Port == null)
                return false;
            if (!Port.IsOpen)
                return false;

            // Wrapped in a one-element array so the array overload of Port.Write can send it.
            byte[] adata = new byte[1];
            adata[0] = data;

            Interlock.WaitOne();
            Port.WriteTimeout = -1;
            Port.Write(adata, 0, 1);
            Interlock.ReleaseMutex();

            // log
            if (data >= ' ')
                CoreEvents.Log.Add(CoreEvents.CommonEventType.CommsByteData,
                    string.Format("{0}@{1}  W> {2:X02} '{3}'", PortName, BaudRate, data, data));
            else
                CoreEvents.Log.Add(CoreEvents.CommonEventType.CommsByteData,
                    string.Format("{0}@{1}  W> {2:X02}", PortName, BaudRate, data));

            return true;
        }

        // Read
        public bool Read(int nbytes, byte[] data, out int nread)
        {
            nread = 0;

            if (Port == null)
                return false;
            if (!Port.IsOpen)
                return false;
            // A zero count succeeds without touching the port or Interlock.
            if (nbytes == 0)
                return true;

            Interlock.WaitOne();
            Port.ReadTimeout = -1;
            try
            {
                // A single Port.Read call that may return fewer than nbytes; there is no retry, so
                // a short read is reported as false with nread holding the count received.
                nread = Port.Read(data, 0, nbytes);
            }
            catch (TimeoutException e)
            {
                e.GetType();
            }
            Interlock.ReleaseMutex();

            // Logged before the result check, so short reads also appear, shown as nread/nbytes.
            logbytes(" <R  ", data, nbytes, nread);

            if (nread != nbytes)
                return false;

            return true;
        }

        // Write
        public bool Write(int nbytes, byte[] data)
        {
            if (Port == null)
                return false;
            if (!Port.IsOpen)
                return false;
            if (nbytes == 0)
                return true;

            Interlock.WaitOne();
            Port.WriteTimeout = -1;
            // data must hold at least nbytes bytes; the whole block goes out in one Port.Write
            // call.
            Port.Write(data, 0, nbytes);
            Interlock.ReleaseMutex();

            // Both counts passed are nbytes, so the log shows n/n.
            logbytes("  W> ", data, nbytes, nbytes);

            return true;
        }
        public bool WriteWithGaps(int nbytes, byte[] data, int gap)
        {
            if (Port == null)
                return false;
            if (!Port.IsOpen)
                return false;
            if (nbytes == 0)
                return true;

            // Interlock is held for the whole sequence, at least nbytes × gap milliseconds; e.g.
            // 10 bytes with a 5 ms gap hold it for at least 50 ms.
            Interlock.WaitOne();
            Port.WriteTimeout = -1;
            for (int i = 0; i < nbytes; i++)
            {
                // One byte per Port.Write at offset i, each followed by the gap, the last byte
                // included.
                Port.Write(data, i, 1);
                Thread.Sleep(gap);
            }
            Interlock.ReleaseMutex();

            logbytes("  W> ", data, nbytes, nbytes);

            return true;
        }
        /// <summary>
        /// Reads up to nbytes, allowing firsttimeout for the first byte and nexttimeout for each
        /// later one, so nexttimeout bounds the silence between bytes rather than the whole read;
        /// e.g. nbytes 4 with 500 and 50 waits up to 500 for a reply, then stops once a gap exceeds
        /// 50. Returns true only when all nbytes arrive, and nread holds how many did.
        /// </summary>
        public bool ReadWithTimeout(int nbytes, byte[] data, out int nread, int firsttimeout, int nexttimeout)
        {
            nread = 0;

            if (Port == null)
                return false;
            if (!Port.IsOpen)
                return false;
            if (nbytes == 0)
                return true;

            int ndata = -1;

            // wait for first char, but only till the first timout
            Interlock.WaitOne();
            Port.ReadTimeout = firsttimeout;
            try
            {
                ndata = Port.ReadByte();
            }
            catch (TimeoutException e)
            {
                e.GetType();
            }

            // see if there is any data
            if (ndata == -1)
            {
                // The timeout is reset to -1 on this early exit too, before Interlock is released,
                // so the next reader does not get firsttimeout.
                Port.ReadTimeout = -1;
                Interlock.ReleaseMutex();

                // keep out of wraps saying 0
                return false;
            }

            // first byte is ok
            data[0] = (byte)ndata;
            // From here each byte gets nexttimeout; the first byte is already at data[0].
            Port.ReadTimeout = nexttimeout;
            nread = 1;

            while (nread < nbytes)
            {
                // wait for the rest
                ndata = -1;
                try
                {
                    ndata = Port.ReadByte();
                }
                catch (TimeoutException e)
                {
                    e.GetType();
                }
                // A missing byte ends the loop; the bytes already stored stay in data and are
                // counted in nread.
                if (ndata == -1)
                    break;
                data[nread++] = (byte)ndata;
            }

            Port.ReadTimeout = -1;
            Interlock.ReleaseMutex();

            // Only this path logs; the no-first-byte exit above returns without a log entry.
            logbytes(" <R  ", data, nbytes, nread);

            if (nread != nbytes)
                return false;

            return true;
        }
        /// <summary>
        /// Same results as ReadWithTimeout, but the waits are measured by the clock rather than
        /// ReadTimeout: ReadByte is retried, with a sleep of snooze milliseconds after each empty
        /// try, until more than firsttimeout (first byte) or nexttimeout (each later byte)
        /// milliseconds have passed since that wait began.
        /// </summary>
        public bool ReadWithSnooze(int nbytes, byte[] data, out int nread, int firsttimeout, int nexttimeout, int snooze)
        {
            nread = 0;

            if (Port == null)
                return false;
            if (!Port.IsOpen)
                return false;
            if (nbytes == 0)
                return true;

            Interlock.WaitOne();
            // ReadTimeout stays -1 throughout, since the timing comes from the DateTime checks.
            Port.ReadTimeout = -1;

            int ndata = -1;

            // wait for first char, but only till the first timout
            DateTime start = DateTime.Now;
            TimeSpan spent;
            // The do-while makes at least one ReadByte attempt even when firsttimeout is zero or
            // negative.
            do
            {
                try
                {
                    ndata = Port.ReadByte();
                }
                catch (TimeoutException e)
                {
                    e.GetType();
                }
                if (ndata > -1)
                    break;
                // With snooze 0 the retries run back to back with no sleep.
                if (snooze > 0)
                    Thread.Sleep(snooze);
                // The test is <=, so a wait of exactly firsttimeout still gets another try.
                spent = DateTime.Now - start;
            }
            while (spent.TotalMilliseconds <= firsttimeout);

            // see if there is any data
            if (ndata == -1)
            {
                // ReadTimeout was never changed here, so only Interlock needs releasing.
                Interlock.ReleaseMutex();

                // keep out of wraps saying 0
                return false;
            }

            // first byte is ok
            data[0] = (byte)ndata;
            nread = 1;

            while (nread < nbytes)
            {
                // The clock restarts for every byte, so nexttimeout limits each gap, not the
                // total.
                start = DateTime.Now;
                // Reset so that a try ending in TimeoutException counts as no data.
                ndata = -1;
                // wait for next char, but only till the next timout
                do
                {
                    try
                    {
                        ndata = Port.ReadByte();
                    }
                    catch (TimeoutException e)
                    {
                        e.GetType();
                    }
                    if (ndata > -1)
                        break;
                    if (snooze > 0)
                        Thread.Sleep(snooze);
                    spent = DateTime.Now - start;
                }
                while (spent.TotalMilliseconds <= nexttimeout);

                // see if there is any data
                if (ndata == -1)
                {
                    // missed char
                    break;
                }

                data[nread++] = (byte)ndata;
            }

            Interlock.ReleaseMutex();

            logbytes(" <R  ", data, nbytes, nread);

            if (nread != nbytes)
                return false;

            return true;
        }
        /// <summary>
        /// Drains incoming bytes with the same first/next timeout pattern as ReadWithTimeout; the
        /// bytes are kept only so they can be logged, and ndiscarded counts what was consumed, up
        /// to maxbytes. It returns true only when exactly maxbytes were read, so a line that goes
        /// quiet earlier reports false even though its bytes were removed.
        /// </summary>
        public bool ReadAndDiscard(int maxbytes, out int ndiscarded, int firsttimeout, int nexttimeout)
        {
            ndiscarded = 0;

            if (Port == null)
                return false;
            if (!Port.IsOpen)
                return false;
            if (maxbytes == 0)
                return true;

            byte[] data = null;
            int ndata = -1;

            // Sized to maxbytes so logbytes can show every discarded byte.
            data = new byte[maxbytes];

            // wait for first char, but only till the first timout
            Interlock.WaitOne();
            Port.ReadTimeout = firsttimeout;
            try
            {
                ndata = Port.ReadByte();
            }
            catch (TimeoutException e)
            {
                e.GetType();
            }

            // see if there is any data
            if (ndata == -1)
            {
                Port.ReadTimeout = -1;
                Interlock.ReleaseMutex();

                // keep out of wraps saying 0
                return false;
            }

            // first byte is ok
            Port.ReadTimeout = nexttimeout;

            // The first byte counts as discarded before the loop reads the rest.
            ndiscarded = 1;
            if (data != null)
                data[0] = (byte)ndata;
            while (ndiscarded < maxbytes)
            {
                // wait for the rest
                ndata = -1;
                try
                {
                    ndata = Port.ReadByte();
                }
                catch (TimeoutException e)
                {
                    e.GetType();
                }
                if (ndata == -1)
                    break;
                if (data != null)
                    data[ndiscarded] = (byte)ndata;
                ndiscarded++;
            }

            Port.ReadTimeout = -1;
            Interlock.ReleaseMutex();

            // Logged with its own tag so drained bytes can be told apart from normal reads.
            logbytes(" <R+DISCARD ", data, maxbytes, ndiscarded);

            if (maxbytes != ndiscarded)
                return false;

            return true;
        }

        // read a valid frame
        public bool ReadSynchedFrame(byte framebyte, int framesize, byte[] framedata, int maxdiscard, int firsttimeout, int nexttimeout)
        {
            // Hunts for framebyte, then collects framesize bytes starting with it, so framedata[0]
            // is the frame byte; up to maxdiscard non-matching bytes may be skipped first. Returns
            // true only for a complete frame; nothing is logged, and a partial frame is left in
            // framedata.
            if (Port == null)
                return false;
            if (!Port.IsOpen)
                return false;
            if (framesize == 0)
                return true;
            // Rejecting a short buffer up front lets the loop index framedata without further
            // bounds checks.
            if (framedata.Length < framesize)
                return false;

            Interlock.WaitOne();

            // Becomes true once the start byte is seen and never goes back, so later bytes equal
            // to framebyte are stored as data.
            bool waitingforframe = false;
            bool done = false;
            int timeout = firsttimeout;
            int ndata;
            int frameix = 0;
            // Counts skipped bytes; e.g. with maxdiscard 3 the third non-start byte ends the
            // search with false, and with maxdiscard 0 the first one does.
            int frozenix = 0;
            // Each pass sets ReadTimeout: firsttimeout for the very first byte, then nexttimeout
            // for every byte after it, whether skipped or kept.
            while (true)
            {
                // timeout
                Port.ReadTimeout = timeout;

                // wait for next char
                ndata = -1;
                try
                {
                    ndata = Port.ReadByte();
                }
                catch (TimeoutException e)
                {
                    e.GetType();
                }

                // see if there is any data
                if (ndata == -1)
                    break;

                // waiting
                if (!waitingforframe)
                {
                    // if this a frame start
                    if ((byte)ndata == framebyte)
                    {
                        // start of frame
                        waitingforframe = true;
                    }
                    else
                    {
                        // lost?
                        frozenix++;
                        if (frozenix >= maxdiscard)
                            break;
                    }
                }

                // have frame start
                if (waitingforframe)
                {
                    // add the byte to the frame
                    framedata[frameix++] = (byte)ndata;
                    if (frameix >= framesize)
                    {
                        // done
                        done = true;
                        break;
                    }
                }

                // wait for the rest
                timeout = nexttimeout;
            }

            Port.ReadTimeout = -1;
            Interlock.ReleaseMutex();

            // done is set only when frameix reaches framesize; a timeout or too many skipped bytes
            // leaves it false.
            return done;
        }

        // Read
        public bool ReadWithTimeoutUntilChar(int maxbytes, byte[] data, byte terminator, out int nread, int firsttimeout, int nexttimeout)
        {
            nread = 0;

            if (Port == null)
                return false;
            if (!Port.IsOpen)
                return false;
            // maxbytes 0 returns true even though no terminator was read.
            if (maxbytes == 0)
                return true;

            int ndata = -1;

            // wait for first char, but only till the first timout
            Interlock.WaitOne();
            Port.ReadTimeout = firsttimeout;
            try
            {
                ndata = Port.ReadByte();
            }
            catch (TimeoutException e)
            {
                e.GetType();
            }

            // see if there is any data
            if (ndata == -1)
            {
                Port.ReadTimeout = -1;
                Interlock.ReleaseMutex();

                // keep out of wraps saying 0
                return false;
            }

            // first byte is ok
            data[0] = (byte)ndata;
            Port.ReadTimeout = nexttimeout;
            nread = 1;

            // The terminator is stored before the loop test sees it, so it ends up in data and in
            // nread; e.g. "ABC\r\n" with terminator '\n' gives nread 5, and a first byte equal to
            // the terminator ends at nread 1.
            while (nread < maxbytes && ndata != (int)terminator)
            {
                // wait for the rest
                ndata = -1;
                try
                {
                    ndata = Port.ReadByte();
                }
                catch (TimeoutException e)
                {
                    e.GetType();
                }
                if (ndata == -1)
                    break;
                data[nread++] = (byte)ndata;
            }

            Port.ReadTimeout = -1;
            Interlock.ReleaseMutex();

            logbytes(" <R  ", data, maxbytes, nread);

            // Success depends only on the last byte read: filling maxbytes without the terminator,
            // or a gap ending the read early, returns false with nread still set.
            if (ndata != (int)terminator)
                return false;

            return true;
        }

        // write string
        public bool WriteString(string line)
        {
            if (Port == null)
                return false;
            if (!Port.IsOpen)
                return false;
            // A null or empty string counts as written.
            if (line == null || line == "")
                return true;

            Interlock.WaitOne();
            Port.Write(line);
            Interlock.ReleaseMutex();

            // The text is logged as given, so a trailing newline goes into the log line unchanged.
            CoreEvents.Log.Add(CoreEvents.CommonEventType.CommsByteData,
                string.Format("{0}@{1}  WSTR> {2}", PortName, BaudRate, line));

            return true;
        }

        // --------------------------------------------------------
        // Read/Write methods for comms with Intel hex files

        // write Intel Hex terminator line
        public bool WriteIntelHexTerminator()
        {
            // The Intel HEX end-of-file record ":00000001FF" plus CR LF, 13 bytes: length 00,
            // address 0000, type 01, checksum FF.
            byte[] write_data = new byte[]{
                0x3A, // ':'
                0x30, 0x30, // '00'
                0x30, 0x30, 0x30, 0x30, // '0000'
                0x30, 0x31, // '01'
                0x46, 0x46, // 'FF'
                0x0D, 0x0A // CR LF
            };

            // Write takes Interlock again while it is held here, so this nesting depends on the
            // lock letting its owning thread re-enter.
            Interlock.WaitOne();
            Write(13, write_data);
            Interlock.ReleaseMutex();

            return true;
        }

        // Write an Intel Hex line
        public bool WriteIntelHexData(UInt16 address, UInt16 length, byte[] data)
        {
            if (Port == null)
                return false;
            if (!Port.IsOpen)
                return false;
            if (length == 0 || data == null)
                return false;

            string s;
            // 13 fixed characters (':' 1, length 2, address 4, type 2, checksum 2, CR LF 2) plus
            // two hex characters per data byte; e.g. 2 data bytes give a 17-byte line.
            UInt16 linesize = (UInt16)(length * 2 + 13);

            byte[] write_data = new byte[linesize];

            // ':'
            write_data[0] = 0x3A;

            // 2 hex length of line
            s = string.Format("{0:X02}", length);
            // The length field is two hex characters, so the record holds up to 255 (FF) data
            // bytes.
            write_data[1] = (byte)s[0];
            write_data[2] = (byte)s[1];

            // 4 hex address
            s = string.Format("{0:X04}", address);
            write_data[3] = (byte)s[0];
            write_data[4] = (byte)s[1];
            write_data[5] = (byte)s[2];
            write_data[6] = (byte)s[3];

            // 2 hex type
            write_data[7] = (byte)'0';
            // Record type 00, a data record; being zero it adds nothing to the checksum.
            write_data[8] = (byte)'0';

            // data
            uint ix = 9;
            uint jx;
            // The sum covers length, the address high and low bytes and each data byte, wrapping
            // within a byte.
            byte csum = (byte)length;
            csum += (byte)(address & 0x00FF);
            csum += (byte)((address & 0xFF00) >> 8);
            for (jx = 0; jx < length; jx++)
            {
                s = string.Format("{0:X02}", data[jx]);
                write_data[ix++] = (byte)s[0];
                write_data[ix++] = (byte)s[1];
                csum += data[jx];
            }

            // 2 hex checksum
            csum = (byte)(~csum);
            // Two's complement of the byte sum, so all record bytes plus the checksum add to zero
            // mod 256; e.g. length 2, address 0100, data 12 34 sums to 0x49, giving B7 and the
            // line ":020100001234B7".
            csum += 1;
            s = string.Format("{0:X02}", csum);
            write_data[ix++] = (byte)s[0];
            write_data[ix++] = (byte)s[1];

            // CR LF
            write_data[ix++] = 0x0D;
            // Index linesize - 1, the last byte of the buffer.
            write_data[ix] = 0x0A;

            Interlock.WaitOne();
            // data must hold at least length bytes; Write takes Interlock again inside this hold.
            Write(linesize, write_data);
            Interlock.ReleaseMutex();

            return true;
        }
        // Write an Intel Hex segment change
        public bool WriteIntelHex4bitSegmentChange(byte segment)
        {
            if (Port == null)
                return false;
            if (!Port.IsOpen)
                return false;
            // The segment must fit in one hex digit.
            if (segment >= 16)
                return false;

            byte[] write_data = new byte[17];

            byte s1, s2, c1, c2;

            // 2 hex segment
            string sh = string.Format("{0:X02}", segment);
            char c;
            c = sh[0];
            s2 = (byte)sh[1];
            // Swapping nibbles moves the 0–15 value into the high nibble of the first data byte;
            // the data field is that digit followed by "000", so segment 3 is sent as 3000.
            segment = (byte)(((segment & 0xF0) >> 4) | ((segment & 0x0F) << 4));

            // 2 hex checksum
            byte csum = (byte)(0x04 + segment);
            // 0x04 is length 02 plus type 02; e.g. segment 3 sums to 0x04 + 0x30 = 0x34, giving
            // checksum CC and the line ":020000023000CC".
            csum = (byte)(~csum + 1);
            sh = string.Format("{0:X02}", csum);
            c1 = (byte)sh[0];
            c2 = (byte)sh[1];

            write_data[0] = 0x3A; //:
            write_data[1] = 0x30; //0
            write_data[2] = 0x32; //2
            write_data[3] = 0x30; //0
            write_data[4] = 0x30; //0
            write_data[5] = 0x30; //0
            write_data[6] = 0x30; //0
            write_data[7] = 0x30; //0
            // Type 02, the extended segment address record.
            write_data[8] = 0x32; //2
            write_data[9] = s2;   //<hex segment>
            write_data[10] = 0x30;//0
            write_data[11] = 0x30;//0
            write_data[12] = 0x30;//0
            write_data[13] = c1;  //<hex csum>
            write_data[14] = c2;  //<hex csum>
            write_data[15] = 0x0D; //CR
            write_data[16] = 0x0A; //LF

            Interlock.WaitOne();
            Write(17, write_data);
            Interlock.ReleaseMutex();

            return true;
        }
        /// <summary>
        /// Writes a type 04 record, the extended linear address record, whose data is 00 followed
        /// by segment as two hex digits, so only values 0x00 to 0xFF are carried whole.
        /// </summary>
        public bool WriteIntelHex8bitSegmentChange(UInt16 segment)
        {
            if (Port == null)
                return false;
            if (!Port.IsOpen)
                return false;

            byte[] write_data = new byte[17];

            byte s1, s2, c1, c2;

            // 2 hex segment
            string sh = string.Format("{0:X02}", segment);
            s1 = (byte)sh[0];
            s2 = (byte)sh[1];

            // 2 hex checksum
            byte csum = (byte)(0x06 + segment);
            // 0x06 is length 02 plus type 04; e.g. segment 0x12 sums to 0x18, giving checksum E8
            // and the line ":020000040012E8".
            csum = (byte)(~csum + 1);
            sh = string.Format("{0:X02}", csum);
            c1 = (byte)sh[0];
            c2 = (byte)sh[1];

            write_data[0] = 0x3A; //:
            write_data[1] = 0x30; //0
            write_data[2] = 0x32; //2
            write_data[3] = 0x30; //0
            write_data[4] = 0x30; //0
            write_data[5] = 0x30; //0
            write_data[6] = 0x30; //0
            write_data[7] = 0x30; //0
            write_data[8] = 0x34; //4
            write_data[9] = 0x30; //0
            write_data[10] = 0x30;//0
            write_data[11] = s1;   //<hex segment>
            write_data[12] = s2;   //<hex segment>
            write_data[13] = c1;   //<hex csum>
            write_data[14] = c2;  //<hex csum>
            write_data[15] = 0x0D; //CR
            write_data[16] = 0x0A; //LF

            Interlock.WaitOne();
            Write(17, write_data);
            Interlock.ReleaseMutex();

            return true;
        }

        // Read Intel Hex line
        public IntelHex.IntelHexReadResult ReadIntelHexLine(out IntelHex.IntelHexLineType linetype, out byte length, out UInt16 address, byte[] data, UInt16 bytelimit, out byte illegalchar, int firsttimeout, int nexttimeout)
        {
            // Reads one Intel HEX record a character at a time through ReadWithTimeout, stepping a
            // stage machine from ':' through length, address, type, data, checksum and CR LF and
            // decoding the fields as they arrive. Problems are ORed into the result as flags, so
            // one call can report several, such as CheckSumFail together with TimeOut.
            byte datatype = 0x00;
            linetype = IntelHex.IntelHexLineType.Unknown;
            length = 0x00;
            address = 0x0000;
            illegalchar = 0x00;

            if (Port == null)
                return IntelHex.IntelHexReadResult.NoStream;
            if (!Port.IsOpen)
                return IntelHex.IntelHexReadResult.NoStream;
            // bytelimit caps the characters read for the line, not the data bytes; data needs room
            // for length bytes.
            if (data == null || bytelimit == 0)
                return IntelHex.IntelHexReadResult.ParametersInvalid;

            // Interlock is held for the whole line while ReadWithTimeout takes it again for each
            // byte, so the lock must let its owner re-enter.
            Interlock.WaitOne();

            IntelHex.IntelHexReadResult result = IntelHex.IntelHexReadResult.Complete;
            // firsttimeout applies to the first character only; after each accepted character the
            // wait becomes nexttimeout.
            int timeout = firsttimeout;
            UInt16 ix = 0;
            int ndata;
            IntelHex.ReadIntelHexStage stage = IntelHex.ReadIntelHexStage.NotStarted;
            byte csum = 0x00;
            byte i = 0;
            byte checksum = 0;
            string line;
            string linehex = "";
            string lineascii = "";
            string c;
            byte[] cdata = new byte[1];

            // read loop
            while (ReadWithTimeout(1, cdata, out ndata, timeout, 0))
            {
                // On a missed character ReadWithTimeout returns false with ndata 0, which ends the
                // loop and later flags TimeOut.
                if (ndata == 0)
                    break;

                // log chars
                c = string.Format("{0:X02} ", cdata[0]);
                // Every character read is collected in hex and in printable form for the single
                // log entry written after the loop.
                linehex += c;

                if (cdata[0] >= ' ')
                    c = string.Format("{0}", (char)cdata[0]);
                else
                    c = ".";
                lineascii += c;

                // If have start if file, allow legal start of line chars
                // what we expect
                if
                    (
                    (stage == IntelHex.ReadIntelHexStage.NotStarted && cdata[0] == ':')

                    || (cdata[0] == 0x0D || cdata[0] == 0x0A)

                    || ((cdata[0] >= '0' && cdata[0] <= '9'))

                    || ((cdata[0] >= 'a' && cdata[0] <= 'f') || (cdata[0] >= 'A' && cdata[0] <= 'F'))

                    )
                {
                    // check based on expected character
                    switch (stage)
                    {
                        // Only ':' starts a record; any accepted character before it (digit, hex
                        // letter, CR or LF) adds CharsBeforeColon and is skipped.
                        case IntelHex.ReadIntelHexStage.NotStarted:
                            if (cdata[0] == ':')
                                stage = IntelHex.ReadIntelHexStage.Length1stChar;
                            else
                                result |= IntelHex.IntelHexReadResult.CharsBeforeColon;
                            break;
                        case IntelHex.ReadIntelHexStage.Length1stChar:
                            // Each field is built high nibble first: the first digit is decoded
                            // and shifted left 4, and the next digit is added.
                            length = StringUtility.DecodeHexChar(cdata[0]);
                            length = (byte)(length << 4);
                            stage = IntelHex.ReadIntelHexStage.Length2ndChar;
                            break;
                        case IntelHex.ReadIntelHexStage.Length2ndChar:
                            length = (byte)(length + (StringUtility.DecodeHexChar(cdata[0])));
                            // The running sum covers length, both address bytes, type and data,
                            // the same bytes WriteIntelHexData sums.
                            csum += length;
                            stage = IntelHex.ReadIntelHexStage.Address1stChar;
                            break;
                        case IntelHex.ReadIntelHexStage.Address1stChar:
                            address = StringUtility.DecodeHexChar(cdata[0]);
                            address = (UInt16)(address << 4);
                            stage = IntelHex.ReadIntelHexStage.Address2ndChar;
                            break;
                        case IntelHex.ReadIntelHexStage.Address2ndChar:
                            address = (UInt16)(address + (StringUtility.DecodeHexChar(cdata[0])));
                            // The address takes four nibbles with a shift after each of the first
                            // three; e.g. "1A2B" builds 0x1, 0x1A, 0x1A2, 0x1A2B.
                            address = (UInt16)(address << 4);
                            stage = IntelHex.ReadIntelHexStage.Address3rdChar;
                            break;
                        case IntelHex.ReadIntelHexStage.Address3rdChar:
                            address = (UInt16)(address + (StringUtility.DecodeHexChar(cdata[0])));
                            address = (UInt16)(address << 4);
                            stage = IntelHex.ReadIntelHexStage.Address4thChar;
                            break;
                        case IntelHex.ReadIntelHexStage.Address4thChar:
                            address = (UInt16)(address + (StringUtility.DecodeHexChar(cdata[0])));
                            stage = IntelHex.ReadIntelHexStage.Type1stChar;
                            csum += (byte)((address & 0xFF00) >> 8);
                            csum += (byte)(address & 0x00FF);
                            break;
                        case IntelHex.ReadIntelHexStage.Type1stChar:
                            datatype = StringUtility.DecodeHexChar(cdata[0]);
                            datatype <<= 4;
                            stage = IntelHex.ReadIntelHexStage.Type2ndChar;
                            break;
                        case IntelHex.ReadIntelHexStage.Type2ndChar:
                            datatype = (byte)(datatype + (StringUtility.DecodeHexChar(cdata[0])));
                            // Type 01 (end of file) goes straight to the checksum and skips data
                            // whatever the length says.
                            if (datatype == 0x01)
                                stage = IntelHex.ReadIntelHexStage.Checksum1stChar;
                            else
                                stage = IntelHex.ReadIntelHexStage.Data1stChar;
                            csum += datatype;
                            i = 0;
                            break;
                        case IntelHex.ReadIntelHexStage.Data1stChar:
                            // i is the running data byte count, reset to 0 when the type is read.
                            data[i] = StringUtility.DecodeHexChar(cdata[0]);
                            data[i] = (byte)(data[i] << 4);
                            stage = IntelHex.ReadIntelHexStage.Data2ndChar;
                            break;
                        case IntelHex.ReadIntelHexStage.Data2ndChar:
                            data[i] = (byte)(data[i] + (StringUtility.DecodeHexChar(cdata[0])));
                            csum += data[i];
                            i++;
                            // Moves to the checksum once i reaches length.
                            if (i >= length)
                                stage = IntelHex.ReadIntelHexStage.Checksum1stChar;
                            else
                                stage = IntelHex.ReadIntelHexStage.Data1stChar;
                            break;
                        case IntelHex.ReadIntelHexStage.Checksum1stChar:
                            checksum = StringUtility.DecodeHexChar(cdata[0]);
                            checksum = (byte)(checksum << 4);
                            stage = IntelHex.ReadIntelHexStage.Checksum2ndChar;
                            break;
                        case IntelHex.ReadIntelHexStage.Checksum2ndChar:
                            checksum = (byte)(checksum + (StringUtility.DecodeHexChar(cdata[0])));
                            // The sum is turned into its two's complement and compared with the
                            // received checksum; a mismatch is flagged, but the terminator is
                            // still read.
                            csum = (byte)(~csum + 1);
                            if (csum != checksum)
                                result |= IntelHex.IntelHexReadResult.CheckSumFail;
                            stage = IntelHex.ReadIntelHexStage.Terminator1stChar;
                            break;
                        case IntelHex.ReadIntelHexStage.Terminator1stChar:
                            // A record must end with CR then LF; anything else in the first
                            // position sets NotTerminated and in the second PartTerminated, and
                            // either one stops the read.
                            if (cdata[0] == 0x0D)
                                stage = IntelHex.ReadIntelHexStage.Terminator2ndChar;
                            else
                                result |= IntelHex.IntelHexReadResult.NotTerminated;
                            break;
                        case IntelHex.ReadIntelHexStage.Terminator2ndChar:
                            if (cdata[0] == 0x0A)
                                stage = IntelHex.ReadIntelHexStage.Complete;
                            else
                                result |= IntelHex.IntelHexReadResult.PartTerminated;
                            break;
                    }
                }
                else
                {
                    // illegal character
                    illegalchar = cdata[0];
                    // Any character other than a hex digit, CR or LF ends the read, as does a ':'
                    // once a record has begun; the byte is returned in illegalchar.
                    result |= IntelHex.IntelHexReadResult.IllegalCharacter;
                    break;
                }

                // stop the line when have all of it
                if ((result & IntelHex.IntelHexReadResult.NotTerminated) == IntelHex.IntelHexReadResult.NotTerminated
                    || (result & IntelHex.IntelHexReadResult.PartTerminated) == IntelHex.IntelHexReadResult.PartTerminated
                    || stage == IntelHex.ReadIntelHexStage.Complete)
                {
                    break;
                }

                // count up and test for missing <CR><LF> at end of file
                ix++;
                // ix counts characters before the one that completes the line, so the 13-character
                // line ":00000001FF\r\n" reaches ix 12 and needs a bytelimit of at least 13 to
                // avoid OverLimit.
                if (ix >= bytelimit)
                {
                    result |= IntelHex.IntelHexReadResult.OverLimit;
                    break;
                }

                // wait for the rest of the characters
                timeout = nexttimeout;
            }

            // After release, NotStarted is flagged if no ':' was seen and TimeOut if the loop
            // ended on a missed character.
            Interlock.ReleaseMutex();

            // test for nothing in the file
            if (stage == IntelHex.ReadIntelHexStage.NotStarted)
                result |= IntelHex.IntelHexReadResult.NotStarted;

            // test for timeout
            if (ndata == 0)
                result |= IntelHex.IntelHexReadResult.TimeOut;

            // log
            line = string.Format("{0}@{1} RIH[{2}]  ", PortName, BaudRate, ix);
            // Logged as "port@baud RIH[ix]", then the hex and character forms of everything read,
            // including an illegal character.
            line += linehex;
            line += "  '";
            line += lineascii;
            line += "'";
            CoreEvents.Log.Add(CoreEvents.CommonEventType.CommsByteData, line);

            // test for line type
            linetype = IntelHex.IntelHexLineType.Unknown;
            // datatype stays 0 if the type field was never reached, so a line cut short before it
            // reports Data; types other than 00, 01, 02 and 04 report Unknown.
            switch (datatype)
            {
                case 0x00:
                    linetype = IntelHex.IntelHexLineType.Data;
                    break;
                case 0x01:
                    linetype = IntelHex.IntelHexLineType.Terminator;
                    break;
                case 0x02:
                    linetype = IntelHex.IntelHexLineType.Segment4Bit;
                    break;
                case 0x04:
                    linetype = IntelHex.IntelHexLineType.Segment16Bit;
                    break;
            }

            return result;
        }
    }
}
