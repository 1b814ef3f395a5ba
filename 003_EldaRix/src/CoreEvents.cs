/*
 * Provides one process-wide logger, reached through Log. It filters events by category, level and
 * security, formats each accepted event as a tab-separated line, and writes that line to a TSV
 * file, the console or both. The public Add overloads differ only in how they pick category, level
 * and security: explicitly, from a CommonEventType, or fixed as a general public note. Each
 * overload then calls the private add with a stack offset, so the Caller column names the code
 * that called Add. The Detail flags decide which columns appear, so Detail should be set before
 * StartTSVFile to keep the header aligned with later rows.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

    public sealed class CoreEvents {
        /// <summary>
        /// Shortcuts that Add(CommonEventType, string, int) maps to fixed category, level and
        /// security triples; None and unlisted values log nothing.
        /// </summary>
        public enum CommonEventType {
            None,
            PublicNote,
            PublicWarning,
            PublicError,
            DeviceCommsNote,
            DeviceCommsWarning,
            DeviceCommsError,
            DeviceCommsSecretNote,
            ECUCommsNote,
            ECUCommsWarning,
            ECUCommsError,
            ECUCommsSecretNote,
            DeviceSearchNote,
            DeviceSearchWarning,
            DeviceSearchError,
            CommsByteData,
        }

        #region General_Functionality_Enums
        [Flags]
        public enum LoggerType {
            None = 0x00,
            Debugger = 0x01,
            TSVFile = 0x02,
            Console = 0x04,
        }

        /// <summary>
        /// All covers the five column flags. Columns always appear in the order Time, Category,
        /// Level, Thread, Caller, whatever the flag values are.
        /// </summary>
        [Flags]
        public enum LoggerDetail {
            None = 0x00,
            Time = 0x01,
            Category = 0x02,
            Level = 0x04,
            Caller = 0x08,
            Thread = 0x10,
            All = Time | Category | Level | Thread | Caller,
        }

        [Flags]
        public enum EventCategory {
            None = 0x00,
            General = 0x01,
            Comms = 0x02,
            UserAction = 0x04,
            All = General | Comms | UserAction,
        }

        /// <summary>
        /// An event may combine several bits, for example Note with Low. The overloads differ in
        /// whether every bit or just one of them must be enabled in Levels.
        /// </summary>
        [Flags]
        public enum EventLevel {
            None = 0x00,
            Note = 0x01,
            Warning = 0x02,
            Error = 0x04,
            Data = 0x08,
            Low = 0x10,
            Medium = 0x20,
            High = 0x40,
            Search = 0x80,
            All = Note | Warning | Error | Data | Low | Medium | High | Search,
        }

        /// <summary>
        /// Compared by numeric order rather than as flags: an event is dropped when its value
        /// exceeds the configured Security. The default, Public, therefore drops Private and Secret
        /// events.
        /// </summary>
        public enum EventSecurity {
            None = 0x00,
            Public = 0x01,		//!< Added to protocol file regardless of security level.
            Private = 0x02,
            Secret = 0x03,
        }
        #endregion


        /// <summary>
        /// Guards both the lazy creation of the instance and each write in add, so two events
        /// logged through this class do not interleave their output.
        /// </summary>
        private static object syncRoot = new object();

        /// <summary>
        /// Marked volatile so that the unlocked first null check in Log sees a fully published
        /// instance.
        /// </summary>
        private static volatile CoreEvents instance;


        private StreamWriter m_tsvfilewriter = null;



        #region Singleton

        /// <summary>
        /// Double-checked creation: the outer test skips the lock once the instance exists. The
        /// inner test stops two threads that both saw null from each creating an instance.
        /// </summary>
        public static CoreEvents Log {
            get {
                if (instance == null) {
                    lock (syncRoot) {
                        if (instance == null) {
                            instance = new CoreEvents();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// The reference point for the Time column, set once when the instance is created.
        /// </summary>
        public DateTime StartTime { get; private set; }

        /// <summary>
        /// Changed only through the Start and Stop methods; while it is None, every Add returns at
        /// once.
        /// </summary>
        public LoggerType Output { get; private set; }

        public LoggerDetail Detail { get; set; }

        public EventSecurity Security { get; set; }

        public EventCategory Categories { get; set; }

        public EventLevel Levels { get; set; }

        #endregion Singleton

        /// <summary>
        /// Accepts every category and level, but only Public and None security. Output and Detail
        /// start as None, so nothing is logged until an output is started, and rows then hold only
        /// the message.
        /// </summary>
        private CoreEvents() {
            StartTime = DateTime.Now;

            Categories = EventCategory.All;
            Security = EventSecurity.Public;
            Levels = EventLevel.All;
        }

        /// <summary>
        /// Closes an open TSV file when the singleton is finalized.
        /// </summary>
        ~CoreEvents() {
            StopTSVFile();
        }

        #region Control Output

        /// <summary>
        /// Clears every output flag but leaves an open TSV writer in place. The file is closed only
        /// by StopTSVFile or the next StartTSVFile.
        /// </summary>
        public void StopOutput() {
            Output = LoggerType.None;
        }

        public void StartDebugger() {
            Output |= LoggerType.Debugger;
        }

        public void StartConsole() {
            Output |= LoggerType.Console;
        }

        public void StopDebugger() {
            Output &= ~LoggerType.Debugger;
        }

        /// <summary>
        /// Closes any previous file first, then opens the new one, replacing an existing file of
        /// that name. It writes a header row built from the current Detail flags, in the same
        /// column order as add, followed by a blank line. Any exception is swallowed; when opening
        /// fails, the TSVFile flag stays clear.
        /// </summary>
        public void StartTSVFile(string pathname) {
            try {
                StopTSVFile();
                m_tsvfilewriter = new StreamWriter(pathname);
                // Each line is flushed as it is written, so the file is complete up to the last
                // event even if it is never closed.
                m_tsvfilewriter.AutoFlush = true;

                StringBuilder sb = new StringBuilder();
                // The leading tab leaves the first column empty, matching the rows that add
                // writes.
                sb.Append("\t");

                if ((Detail & LoggerDetail.Time) == LoggerDetail.Time) {
                    sb.Append("Time (mm:ss.ms)");
                    sb.Append("\t");
                }

                if ((Detail & LoggerDetail.Category) == LoggerDetail.Category) {
                    sb.Append("Category");
                    sb.Append("\t");
                }

                if ((Detail & LoggerDetail.Level) == LoggerDetail.Level) {
                    sb.Append("Type & Subset");
                    sb.Append("\t");
                }

                if ((Detail & LoggerDetail.Thread) == LoggerDetail.Thread) {
                    sb.Append("Thread");
                    sb.Append("\t");
                }

                if ((Detail & LoggerDetail.Caller) == LoggerDetail.Caller) {
                    sb.Append("Caller");
                    sb.Append("\t");
                }

                sb.Append("Message");

                m_tsvfilewriter.WriteLine(sb.ToString());
                m_tsvfilewriter.WriteLine();

                Output |= LoggerType.TSVFile;
            } catch {
            }
        }

        /// <summary>
        /// Errors from Close are swallowed. The writer reference and the TSVFile flag are cleared
        /// either way, so calling this with no file open only clears them.
        /// </summary>
        public void StopTSVFile() {
            try {
                if (m_tsvfilewriter != null) {
                    m_tsvfilewriter.Close();
                }
            } catch {
            }

            m_tsvfilewriter = null;

            Output &= ~LoggerType.TSVFile;
        }
        #endregion

        /// <summary>
        /// Builds the line outside the lock and writes it inside. Callers have already applied the
        /// filters, so this method does no filtering of its own.
        /// </summary>
        private void add(
            EventCategory category,
            EventLevel level,
            EventSecurity security,
            string message,
            int stackoffset) {

            StringBuilder sb = new StringBuilder();
            sb.Append("\t");

            if ((Detail & LoggerDetail.Time) == LoggerDetail.Time) {
                // Elapsed time since StartTime, as TimeSpan text; for example, 65.25 seconds gives
                // 00:01:05.2500000.
                sb.Append((DateTime.Now - StartTime).ToString());
                sb.Append("\t");
            }

            if ((Detail & LoggerDetail.Category) == LoggerDetail.Category) {
                sb.Append(category.ToString());
                sb.Append("\t");
            }

            if ((Detail & LoggerDetail.Level) == LoggerDetail.Level) {
                // A flags enum prints every set bit, so a DeviceCommsNote event shows "Note, Low".
                sb.Append(level.ToString());
                sb.Append("\t");
            }

            if ((Detail & LoggerDetail.Thread) == LoggerDetail.Thread) {
                sb.Append("<");
                // An unnamed thread has a null name, which appends nothing, so the column shows
                // <>.
                sb.Append(Thread.CurrentThread.Name);
                sb.Append(">");
                sb.Append("\t");
            }

            if ((Detail & LoggerDetail.Caller) == LoggerDetail.Caller) {
                // Frame 0 is add itself and frame 1 is the public Add, so an offset of 2 names the
                // method that called Add. Each extra wrapper between the caller and add needs one
                // more.
                StackTrace st = new StackTrace(false);
                StackFrame frame = st.GetFrame(stackoffset);
                MethodBase method = frame.GetMethod();
                sb.Append(method.DeclaringType.Name);
                sb.Append(".");
                sb.Append(method.Name);
                sb.Append("\t");
            }

            sb.Append(message);

            lock (syncRoot) {
                // Output is re-read under the lock, since another thread may have stopped output
                // after the caller's check. The file is written whenever a writer exists; the
                // console is written only when its flag is set.
                if (Output != LoggerType.None) {
                    string tolog = sb.ToString();

                    if (m_tsvfilewriter != null) {
                        m_tsvfilewriter.WriteLine(tolog);
                    }

                    if ((Output & LoggerType.Console) == LoggerType.Console) {
                        Console.WriteLine(tolog);
                    }
                }
            }
        }

        #region Categorised_Functions
        public void Add(
            EventCategory category,
            EventLevel level,
            EventSecurity security,
            string message,
            int stackoffset) {
            if (Output == LoggerType.None) {
                return;
            }


            if ((category & Categories) == 0) {
                return;
            }

            // Unlike the other overloads, this one accepts an event when any one of its level bits
            // is enabled. With Levels = Note | Warning | Error, a Note | Low event passes here but
            // is dropped by Add(CommonEventType, string).
            if ((level & Levels) == 0) {
                return;
            }

            // Ordered as Public = 1, Private = 2, Secret = 3, so with Security = Private a Secret
            // event is skipped and a Public one is kept.
            if (security > Security) {
                return;
            }

            // Adds 2 for the frames of add and this method to the number of wrapper frames the
            // caller reports.
            add(category, level, security, message, 2 + stackoffset);
        }

        public void Add(
            EventCategory category,
            EventLevel level,
            EventSecurity security,
            string message) {
            if (Output == LoggerType.None) {
                return;
            }

            if ((category & Categories) == 0) {
                return;
            }

            // Every bit of level must be enabled in Levels, not just one of them.
            if ((level & Levels) != level) {
                return;
            }

            if (security > Security) {
                return;
            }

            add(category, level, security, message, 2);
        }

        public void Add(CommonEventType type, string message, int stackoffset) {
            if (Output == LoggerType.None) {
                return;
            }

            EventCategory category;
            EventLevel level;
            EventSecurity security;

            // Every type except the three Public ones maps to the Comms category. The secret notes
            // and CommsByteData carry Secret security, so the default Public setting drops them.
            switch (type) {
                case CommonEventType.None:
                    return;

                case CommonEventType.PublicNote:
                    category = EventCategory.General;
                    level = EventLevel.Note;
                    security = EventSecurity.Public;
                    break;

                case CommonEventType.PublicWarning:
                    category = EventCategory.General;
                    level = EventLevel.Warning;
                    security = EventSecurity.Public;
                    break;

                case CommonEventType.PublicError:
                    category = EventCategory.General;
                    level = EventLevel.Error;
                    security = EventSecurity.Public;
                    break;

                case CommonEventType.DeviceCommsNote:
                    category = EventCategory.Comms;
                    level = EventLevel.Note | EventLevel.Low;
                    security = EventSecurity.Public;
                    break;

                case CommonEventType.DeviceCommsWarning:
                    category = EventCategory.Comms;
                    level = EventLevel.Warning | EventLevel.Low;
                    security = EventSecurity.Public;
                    break;

                case CommonEventType.DeviceCommsError:
                    category = EventCategory.Comms;
                    level = EventLevel.Error | EventLevel.Low;
                    security = EventSecurity.Public;
                    break;

                case CommonEventType.DeviceCommsSecretNote:
                    category = EventCategory.Comms;
                    level = EventLevel.Note | EventLevel.Low;
                    security = EventSecurity.Secret;
                    break;

                case CommonEventType.ECUCommsNote:
                    category = EventCategory.Comms;
                    level = EventLevel.Note | EventLevel.Medium;
                    security = EventSecurity.Public;
                    break;

                case CommonEventType.ECUCommsWarning:
                    category = EventCategory.Comms;
                    level = EventLevel.Warning | EventLevel.Medium;
                    security = EventSecurity.Public;
                    break;

                case CommonEventType.ECUCommsError:
                    category = EventCategory.Comms;
                    level = EventLevel.Error | EventLevel.Medium;
                    security = EventSecurity.Public;
                    break;

                case CommonEventType.ECUCommsSecretNote:
                    category = EventCategory.Comms;
                    level = EventLevel.Note | EventLevel.Medium;
                    security = EventSecurity.Secret;
                    break;

                case CommonEventType.DeviceSearchNote:
                    category = EventCategory.Comms;
                    level = EventLevel.Note | EventLevel.Low | EventLevel.Search;
                    security = EventSecurity.Public;
                    break;

                case CommonEventType.DeviceSearchWarning:
                    category = EventCategory.Comms;
                    level = EventLevel.Warning | EventLevel.Low | EventLevel.Search;
                    security = EventSecurity.Public;
                    break;

                case CommonEventType.DeviceSearchError:
                    category = EventCategory.Comms;
                    level = EventLevel.Error | EventLevel.Low | EventLevel.Search;
                    security = EventSecurity.Public;
                    break;

                case CommonEventType.CommsByteData:
                    category = EventCategory.Comms;
                    level = EventLevel.Note | EventLevel.Data;
                    security = EventSecurity.Secret;
                    break;

                default:
                    return;
            }

            if ((category & Categories) == 0) {
                return;
            }

            // All level bits must be enabled; for example, DeviceSearchNote needs Note, Low and
            // Search in Levels.
            if ((level & Levels) != level) {
                return;
            }

            if (security > Security) {
                return;
            }

            add(category, level, security, message, 2 + stackoffset);
        }

        /// <summary>
        /// Passes 1 because this wrapper adds one more frame between the caller and add.
        /// </summary>
        public void Add(CommonEventType type, string message) {
            Add(type, message, 1);
        }

        /// <summary>
        /// Fixed to a general public note, so the security test drops it only when Security is
        /// None.
        /// </summary>
        public void Add(string message, int stackoffset) {
            if (Output == LoggerType.None) {
                return;
            }

            if ((EventCategory.General & Categories) == 0) {
                return;
            }

            if ((EventLevel.Note & Levels) != EventLevel.Note) {
                return;
            }

            if (EventSecurity.Public > Security) {
                return;
            }

            add(EventCategory.General, EventLevel.Note, EventSecurity.Public, message, 2 + stackoffset);
        }

        /// <summary>
        /// Same as the overload above but with no wrapper frames, so it passes 2 directly.
        /// </summary>
        public void Add(string message) {
            if (Output == LoggerType.None) {
                return;
            }

            if ((EventCategory.General & Categories) == 0) {
                return;
            }

            if ((EventLevel.Note & Levels) != EventLevel.Note) {
                return;
            }

            if (EventSecurity.Public > Security) {
                return;
            }

            add(EventCategory.General, EventLevel.Note, EventSecurity.Public, message, 2);
        }
        #endregion

    }
