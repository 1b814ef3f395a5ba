/*
 * Simulates the device end of an OBMENIX serial link. Once started, a 50 ms timer writes the
 * high-rate message on every tick and the low-rate message on every fourth tick. Meanwhile a
 * background thread reads fixed-size incoming frames, checks their header and CRC, counts the
 * results and raises NewMessageRecieved. Both paths share the port and the message objects, and a
 * write mutex keeps one frame from being written inside another. Callers can take the same mutex
 * through BeginMessageUpdate/EndMessageUpdate, or send the non-periodic message with
 * SendNonPeriodic. Start must run before either of these, because it creates the mutex, the
 * incoming message, the thread and the timer.
 */
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace EldaRix.IO.Serial.ObmenixRs422
{
    /// <summary>
    /// OBMENIX AceLink Device Simulator Class
    /// </summary>
    public class DalreTorSimulator : SerialDevice
    {
        #region Crc Generation

        /// <summary>
        /// Lookup table with one 16-bit term per byte value; the static constructor fills it once
        /// and GetMessageCrc reads it.
        /// </summary>
        protected static ushort[] CrcTable;

        static DalreTorSimulator()
        {
            CrcTable = new ushort[256];

            for (ushort i = 0; i < 256; i++)
            {
                // For byte value i, h folds the low nibble into the high nibble and keeps 8 bits,
                // and the entry XORs h shifted left 8, left 3 and right 4. For i = 1, h = 0x11 and
                // the entry is 0x1100 ^ 0x88 ^ 0x01 = 0x1189.
                ushort h = (ushort)((i ^ (i << 4)) & 0xFF);

                CrcTable[i] = (ushort)((h << 8) ^ (h << 3) ^ (h >> 4));
            }
        }

        /// <summary>
        /// Computes a 16-bit CRC over the first nbytes bytes of message, starting from 0. An nbytes
        /// of 0 returns 0, and an nbytes past the array length throws IndexOutOfRangeException.
        /// </summary>
        public static ushort GetMessageCrc(byte[] message, ushort nbytes)
        {
            ushort nindex;
            ushort wcrc = 0;

            for (nindex = 0; nindex < nbytes; nindex++)
            {
                // Each byte is XORed with the low byte of the running CRC to pick a table entry,
                // which is XORed into the CRC shifted right by 8. The single byte 0x01, from a CRC
                // of 0, picks index 1 and gives 0x1189.
                wcrc = (ushort)((wcrc >> 8) ^ CrcTable[message[nindex] ^ ((byte)(wcrc))]);
            }

            return wcrc;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Outgoing buffers written by the timer and by SendNonPeriodic. Their setters refresh the
        /// CRC, so a change goes out on the next write of that message.
        /// </summary>
        public ObmenixLowRatePeriodicMessage LowRateMessage;

        public ObmenixHighRatePeriodicMessage HighRateMessage;

        public ObmenixNonPeriodicMessage NonPeriodMessage;

        /// <summary>
        /// The receive thread clears and refills this for each frame. Handlers run on that thread
        /// before the next read, so the data holds still while a handler runs, but not afterwards.
        /// </summary>
        public ObmenixIncomingMessage IncomingMessage;

        /// <summary>
        /// Both flags are read on every timer tick, so clearing one stops that message without
        /// stopping the timer.
        /// </summary>
        public bool SendLowRateMessage;

        public bool SendHighRateMessage;

        /// <summary>
        /// Total Messages Recieved
        /// </summary>
        public int TotalMessagesRecieved { get; protected set; }

        /// <summary>
        /// Total Good Messages Recieved
        /// </summary>
        public int TotalGoodMessagesRecieved { get; protected set; }

        /// <summary>
        /// Total Bad Header Messages Recieved
        /// </summary>
        public int TotalBadHeaderMessagesRecieved { get; protected set; }

        /// <summary>
        /// Total Bad Crc Messages Recieved
        /// </summary>
        public int TotalBadCrcMessagesRecieved { get; protected set; }

        #endregion

        #region Protected Attributes

        protected DalreTorProtocol m_protocol;

        protected Timer m_periodictimer;

        protected Thread m_recievethread;

        /// <summary>
        /// Counts timer ticks since Start; the low-rate message goes out whenever it is a multiple
        /// of 4.
        /// </summary>
        protected int m_framecounter;

        /// <summary>
        /// Loop condition of the receive thread; Start sets it true before starting the thread, and
        /// Stop sets it false.
        /// </summary>
        protected bool m_keeprunning;

        /// <summary>
        /// Serialises port writes between the timer, SendNonPeriodic and any caller holding it
        /// through BeginMessageUpdate; created in Start.
        /// </summary>
        protected System.Threading.Mutex m_writemutex;

        #endregion

        /// <summary>
        /// Passes null to the base and builds the three outgoing messages, whose constructors set
        /// their headers and CRC; nothing is opened until Start.
        /// </summary>
        public DalreTorSimulator()
            : base(null)
        {
            LowRateMessage = new ObmenixLowRatePeriodicMessage();
            HighRateMessage = new ObmenixHighRatePeriodicMessage();
            NonPeriodMessage = new ObmenixNonPeriodicMessage();

            SendLowRateMessage = true;
            SendHighRateMessage = true;
        }

        ~DalreTorSimulator()
        {
            Stop();
        }

        /// <summary>
        /// Uses RevisionJ, which gives a 53-byte incoming frame.
        /// </summary>
        public bool Start()
        {
            return Start(DalreTorProtocol.RevisionJ);
        }

        /// <summary>
        /// Calls Stop first, so calling Start again ends the earlier thread and timer before
        /// creating new ones. Returns false, with nothing started, if Open fails.
        /// </summary>
        public bool Start(DalreTorProtocol protocol)
        {
            Stop();

            if (!Open(38400))
            {
                return false;
            }

            TotalMessagesRecieved = 0;
            TotalGoodMessagesRecieved = 0;
            TotalBadHeaderMessagesRecieved = 0;
            TotalBadCrcMessagesRecieved = 0;

            // The mutex and the incoming message are created before the thread and the timer
            // start, because the receive loop and the timer handler use them at once.
            m_writemutex = new Mutex();

            m_protocol = protocol;

            IncomingMessage = new ObmenixIncomingMessage(protocol);

            m_recievethread = new Thread(recievemessageprocedure);

            // Set before the thread starts, so its loop does not see a false left by an earlier
            // Stop.
            m_keeprunning = true;

            m_recievethread.Start();

            // Reset before the timer starts, so the first tick sees 0 and also sends the low-rate
            // frame.
            m_framecounter = 0;

            // A 50 ms interval sends high-rate frames about 20 times a second and low-rate frames
            // about every 200 ms.
            m_periodictimer = new Timer(50);

            m_periodictimer.Elapsed += new ElapsedEventHandler(m_periodictimer_Elapsed);

            m_periodictimer.Start();

            return true;
        }

        /// <summary>
        /// Ends the receive thread, then the timer, drops the mutex and closes the port. Each step
        /// is skipped when its object is already null, so Stop can run repeatedly and before any
        /// Start.
        /// </summary>
        public void Stop()
        {
            if (m_recievethread != null)
            {
                m_keeprunning = false;

                m_recievethread.Abort();

                m_recievethread.Join();

                m_recievethread = null;
            }

            if (m_periodictimer != null)
            {
                m_periodictimer.Stop();

                // System.Timers.Timer.Stop does not wait for an Elapsed handler already running,
                // so this pause gives such a write time to finish before Dispose and Close.
                System.Threading.Thread.Sleep(500);

                m_periodictimer.Dispose();

                m_periodictimer = null;
            }

            if (m_writemutex != null)
            {
                m_writemutex = null;
            }

            Close();
        }

        /// <summary>
        /// Writes the non-periodic message once, under the write mutex so it cannot land inside a
        /// periodic frame. Returns false when the port is closed.
        /// </summary>
        public bool SendNonPeriodic()
        {
            if (!Port.IsOpen)
            {
                return false;
            }

            m_writemutex.WaitOne();

            Write(NonPeriodMessage.MessageSize, NonPeriodMessage.DataBytes);

            m_writemutex.ReleaseMutex();

            return true;
        }

        /// <summary>
        /// Holds the write mutex so several fields can change with no periodic frame sent between
        /// them. It must be paired with EndMessageUpdate on the same thread, because only the
        /// thread that owns a Mutex can release it.
        /// </summary>
        public void BeginMessageUpdate()
        {
            m_writemutex.WaitOne();
        }

        public void EndMessageUpdate()
        {
            m_writemutex.ReleaseMutex();
        }

        #region New Message Handling

        /// <summary>
        /// New Message Event Handler
        /// </summary>
        public event CommonVoidDelegate NewMessageRecieved;

        #endregion

        #region Message Handling Functions

        /// <summary>
        /// Polls the port until Stop. Once more bytes than one frame are buffered, it reads a frame
        /// into IncomingMessage.
        /// </summary>
        protected void recievemessageprocedure()
        {
            try
            {
                while (m_keeprunning)
                {
                    if (Port.BytesToRead > IncomingMessage.MessageSize)
                    {
                        IncomingMessage.Clear();

                        ReadSynchedFrame(150, IncomingMessage.MessageSize, IncomingMessage.DataBytes, IncomingMessage.MessageSize, 0, 0);

                        TotalMessagesRecieved++;

                        bool headerok = IncomingMessage.IsHeaderCorrect;

                        bool crcok = IncomingMessage.IsCrcCorrect;

                        if (headerok && crcok)
                        {
                            TotalGoodMessagesRecieved++;
                        }
                        else
                        {
                            // A frame with both a bad header and a bad CRC adds to both bad
                            // counters, so the two can sum to more than the total minus the good
                            // count.
                            if (!headerok)
                            {
                                TotalBadHeaderMessagesRecieved++;
                            }

                            if (!crcok)
                            {
                                TotalBadCrcMessagesRecieved++;
                            }
                        }

                        // Raised for every frame read, good or bad, on the receive thread.
                        if (NewMessageRecieved != null)
                        {
                            NewMessageRecieved();
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread every 50 ms. Each write takes the mutex separately, so a
        /// caller in BeginMessageUpdate can delay a frame but not split it.
        /// </summary>
        private void m_periodictimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (SendHighRateMessage)
            {
                m_writemutex.WaitOne();

                Write(HighRateMessage.MessageSize, HighRateMessage.DataBytes);

                m_writemutex.ReleaseMutex();
            }

            // Ticks 0, 4, 8 and so on send the low-rate frame straight after the high-rate one.
            if (SendLowRateMessage && ((m_framecounter % 4) == 0))
            {
                m_writemutex.WaitOne();

                Write(LowRateMessage.MessageSize, LowRateMessage.DataBytes);

                m_writemutex.ReleaseMutex();
            }

            m_framecounter++;
        }

        #endregion
    }
}
