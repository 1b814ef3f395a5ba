using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using EldaRix.Data;
using EldaRix.TextFile.IntelHex;


namespace EldaRix.IO
{
    /// <summary>
    /// Main class for ECUSystems. ALL functionality REQUIRED by MCL will be available in this class, any ECUArchitecture-specific methods will be in the virtual ECUSystem class.
    /// </summary>
    public class ECUSystem
    {
        /// <summary>
        /// This is the list of Devices.
        /// </summary>
        protected LinkedList<Device> Devices = null;
        /// <summary>
        /// This is the thread of the current transaction. If it's useful to have an Identifier, please code one in.
        /// 130730: Why have it protected/private? We should be able to run anything from anywhere, right? Hmm, maybe this goes with StopTransaction, applications can "run something" but they can't "run their own thing"
        /// </summary>
        protected Thread m_currenttransaction = null;
        /// <summary>
        /// This is some value describing the current transaction. For use with notifications in real-time and progress.
        /// </summary>
        protected TransactionType CurrentTransactionType = TransactionType.None;
        /// <summary>
        /// Set to True to stop a transaction in mid-stream.
        /// </summary>
        protected volatile bool StopTransaction = false;
        /// <summary>
        /// This says what the ECU System is doing right now.
        /// </summary>
        public SystemStatus Status = new SystemStatus();
        /// <summary>
        /// Contains the result from the last completed transaction
        /// </summary>
        protected SystemResult m_lasttransactionresult = SystemResult.NoSupport;

        /// <summary>
        /// Property of which Thread is running.
        /// </summary>
        public Thread CurrentTransaction { get { return m_currenttransaction; } }


        /// <summary>
        /// Event for when a new progress update was performed within the ECU system execution.
        /// </summary>
        public event NewSystemProgressHandler NewTransactionProgress = null;
        /// <summary>
        /// Event for when a new record of real-time values is available.
        /// </summary>
        public event NewRealtimeDataHandler NewRealtimeData = null;
        /// <summary>
        /// Event for when the system runs another iteration of real-time.
        /// </summary>
        public NewRealtimeLoopHandler NewRealtimeLoop = null;
        /// <summary>
        /// Event for when the real-time mode of the ECU system has lost connection to the way to retrieve the data.
        /// </summary>
        public event RealtimeLostHandler RealtimeLost = null;
        /// <summary>
        /// Event to handle when the transaction thread stops, so that the appropriate status commands can be started.
        /// </summary>
        public event SystemTransactionCompleteHandler TransactionComplete = null;
        /// <summary>
        /// This specifies what rules the Real-time Request has - what is the fastest time I can get away with for doing this transaction?
        /// </summary>
        protected int PacketSize = 0;
        /// <summary>
        /// Objects all necessary for defining the behaviours of the ECU.
        /// Reading
        /// </summary>
        protected AddressRangeList LoadDataList = new AddressRangeList();
        protected AddressRangeList SendDataList = new AddressRangeList();
        /// <summary>
        /// NOTE: Erasing is by byte(?) groups. The structure within the ECU is required to erase the whole group, so just specify a free-ranging address list based on the groups that need erasing,
        /// rather than checking each byte specifically
        /// By default, this mask erases everything. Clear the mask as required.
        /// </summary>
        public byte EraseCodeCPUMask = 255;
        /// <summary>
        /// Specify which addresses within the core memory boundaries need updating. This updates the SPECIFIC VALUE where the index of the value must be set dependent on the memory range
        /// Return is done by using the realtime object.
        /// </summary>
        public byte SendCodeCPUMask = 255;


        /// <summary>
        /// Listing of all addresses and memory areas that need to be sent to an ECU. Copied out of the HEX file that was provided. This is the Code that needs sending.
        /// </summary>
        protected IntelHexDocument CodeBuffer = new IntelHexDocument();

        /// <summary>
        /// A list of tasks the realtime system does. Also the list holding the copies of the values for displaying and sending
        /// </summary>
        protected LinkedList<RealtimeRequest> RealtimeRequests = new LinkedList<RealtimeRequest>();
        protected LinkedList<RealtimeData> RealtimeDataList = new LinkedList<RealtimeData>();
        /// <summary>
        /// Specify if we should notify on each event for real-time OR if one iteration of the set is good enough
        /// </summary>
        protected bool RealtimeUpdateOnEach = false;
        public bool RealtimeSuspended;
        /// <summary>
        /// A numeric value given to each realtime data object, showing which ones were reported. Used to detect the application not being up-to-date with the realtime data
        /// Check/clear identifier. Non-zero identifies the last value 'pushed', so for as long as the collector is updated, both the system and all interested applications are in sync
        /// </summary>
        public ushort MyRealtimeIndex = 0;
        public ushort CurrentRealtimeIndex = 0;
        /// <summary>
        /// For holding a Reference to which event has reported for real-time. This will be a compact value.
        /// </summary>
        public RealtimeEvent PendingRealtimeEvent = RealtimeEvent.None;
        /// <summary>
        /// This is the timestamp that NotifyNewPendingRealtimeData resends.
        /// </summary>
        public DateTime LastNewRealtimeData;
        /// <summary>
        /// Whether the security code has to be used with this system, and the code itself.
        /// </summary>
        protected bool UseSecurityCode;
        /// <summary>
        /// SetGroupSecurityProperites stores this as given, with no length or null check. Reset
        /// sets it to null and UseSecurityCode to false.
        /// </summary>
        protected string SecurityCode;
        public class VirtualKnobPosition
        {
            /// <summary>
            /// Governs if the virtual knob is available for use or not. The value will not be sent to the ECU until this flag is TRUE.
            /// </summary>
            public bool Active = false;
            protected ushort Position;
            public VirtualKnobPosition()
            {
                Position = 0;
            }
            public ushort DecimalValue
            {
                get { return Position; }
                set { Position = value; }
            }
        }

        public class DataLoggerStatusUpdate
        {
            public bool Valid;
            public byte StatusCode;
            public uint BytesUsed;
            public uint CurrentAddress;
            public bool IsUpdated { get; protected set; }
            public DataLoggerStatusUpdate()
            {
                Valid = false;
                IsUpdated = false;
            }
            public void Update(ECUSystem parent, byte status, uint bytesused, uint currentaddress, bool notify)
            {
                // The first Update after construction or Invalidate always counts as a change,
                // because Valid goes from false to true.
                bool oldvalid = Valid;
                byte oldstatuscode = StatusCode;
                uint oldbytesused = BytesUsed;
                uint oldaddress = CurrentAddress;
                Valid = true;
                CurrentAddress = currentaddress;
                BytesUsed = bytesused;
                StatusCode = status;
                if (oldvalid != Valid || oldstatuscode != StatusCode || oldbytesused != BytesUsed || oldaddress != CurrentAddress)
                {
                    // IsUpdated is latched: any change sets it, and in this class only the
                    // constructor sets it false.
                    IsUpdated = true;
                    if (Updated != null)
                    {
                        // With notify false, the change is still recorded in IsUpdated but Updated
                        // is not raised.
                        if (notify)
                            Updated(parent);
                    }
                }
            }
            public void Invalidate(ECUSystem parent, bool notify)
            {
                bool oldvalid = Valid;
                Valid = false;
                // Updated is raised only when the status was valid before. IsUpdated is left
                // unchanged.
                if (oldvalid != Valid)
                {
                    if (Updated != null)
                        Updated(parent);
                }
            }
            public event SystemEventHandler Updated;
        }

        public class ECUCommandFunction
        {
            public ushort Code;
            public byte SerialProceed;
            public string Command;
            public byte SerialConfirm;
            public ushort DefaultTimeout;
            public ECUCommandFunction(ushort code, string str)
            {
                Code = code;
                Command = str;
            }
            /// <summary>
            /// The byte code is widened into the ushort Code. Neither constructor sets
            /// DefaultTimeout, so it stays 0. The other constructor also leaves SerialProceed and
            /// SerialConfirm at 0.
            /// </summary>
            public ECUCommandFunction(byte code, byte proceed, string command, byte confirm)
            {
                Code = code;
                SerialProceed = proceed;
                Command = command;
                SerialConfirm = confirm;
            }
        }

        public class NoEngineSpeedVariable
        {
            public readonly ushort Address;
            public readonly ushort Mask;
            public readonly ushort Target;
            public NoEngineSpeedVariable(ushort address, ushort mask, ushort target)
            {
                Address = address;
                Mask = mask;
                Target = target;
            }
        }

        public VirtualKnobPosition VirtualKnob;
        public DataLoggerStatusUpdate CurrentDataLoggerStatus = null;
        public ECUCommandFunction CurrentFunction = null; 
        public NoEngineSpeedVariable NoEngineSpeedValue = null;

        public HighSpeedTransferProperties CurrentHighSpeedTransfer = null;
        public class HighSpeedTransferProperties
        {
            public readonly uint CANMessageId;      //DEFAULT OBD to fixed address!
            public CANBaudRate BitRate;
            public uint ReadTimeout;
            public int InterReadTime;
            public int? FixedInterReadTime;
            public HighSpeedTransferProperties(uint canid)
            {
                CANMessageId = canid;
                BitRate = CANBaudRate.Default;
                // ReadTimeout starts at 2500 and InterReadTime at 0. FixedInterReadTime stays null
                // until a caller gives it a value.
                ReadTimeout = 2500;
                InterReadTime = 0;
                FixedInterReadTime = null;
            }
        }

        public class DiskLoggerFileReadProperties : HighSpeedTransferProperties
        {
            public uint FileNumber { get; protected set; }
            public string FilePath { get; protected set; }
            public bool IsTestOnly { get; protected set; }
            public int InterReadDelay { get; set; }
            public DiskLoggerFileReadProperties(uint canid, uint filenumber, string filepath, bool istestonly) : base(canid)
            {
                IsTestOnly = istestonly;
                FileNumber = filenumber;
                FilePath = filepath;
                InterReadDelay = 0;
            }
        }

        public class DataLoggerProperties
        {
            public byte Type { get; protected set; }
            public uint Capacity { get; protected set; }
            public byte NumberChannels { get; protected set; }
            public byte NumberConditions { get; protected set; }
            public byte Parameter1 { get; protected set; }
            public byte Parameter2 { get; protected set; }
            public ushort HeaderSize { get; protected set; }

            /// <summary>
            /// Attempt to read the data logger's properties from an ECU System. If the retrieval fails, then a NULL object will be returned.
            /// </summary>
            /// <param name="system">The ECU System to read from.</param>
            /// <returns>NULL if the retrieval failed, PROPERTIES OBJECT if the retrieval succeded.</returns>
            public static DataLoggerProperties GetLoggerProperties(ECUSystem system)
            {
                if (system == null)
                    return null;

                byte type, channels, conditions, param1, param2;
                uint capacity;
                ushort headersize;

                SystemResult result = system.GetDataLoggerProperties(out type, out capacity, out channels, out conditions, out param1, out param2, out headersize);

                // Any result but Success gives null. The base GetDataLoggerProperties returns
                // NoSupport, so on the base class this always yields null.
                if (result != SystemResult.Success)
                    return null;

                DataLoggerProperties props = new DataLoggerProperties();
                props.Type = type;
                props.Capacity = capacity;
                props.NumberChannels = channels;
                props.NumberConditions = conditions;
                props.Parameter1 = param1;
                props.Parameter2 = param2;
                props.HeaderSize = headersize;
                return props;
            }
        }


        /// <summary>
        /// For use when more information is needed about the real-time event (this is called by either new data, or losing the realtime)
        /// </summary>
        public enum RealtimeEvent
        {
            None = 0,           //Nothing newsworthy has happened. Why report this at all?
            NewData = 1,        //The ECU has delivered a fresh batch of realtime data and there is NEW stuff to play with
            Lost = 2           //We've lost the realtime data, we're setting for the same as the normal start/pause!
        };




          
        /// <summary>
        /// This is the signature shared by the virtual transaction routines, so runtransaction can
        /// call one directly in ThisThread mode.
        /// </summary>
        protected delegate SystemResult transactionroutine();






        public SystemResult LastTransactionResult { get { return m_lasttransactionresult; } }





        protected System.Threading.Mutex Interlock = new System.Threading.Mutex();





        /// <summary>
        /// Constructor - also calls Reset(), no point in doing two different things here when the constructor could be called properly.
        /// </summary>
        public ECUSystem()
        {
            // Reset is virtual, so an override runs here before the derived constructor body. The
            // override must not rely on state that body sets up.
            Reset();
        }




        /// <summary>
        /// Reset the system restoring a default system state.
        /// </summary>
        public virtual void Reset()
        {
            //Reset all variables inside the ECUSystem class.
            endtransactionthread(false);

            // The transaction thread is stopped first, and aborted if it takes longer than 2000
            // ms, before the devices it may be using are closed. CloseAndRemoveAllDevices also
            // creates the Devices list. Methods such as GetLastIdentifier and
            // GetFirstDeviceFriendlyPortName dereference that list without a null check.
            CloseAndRemoveAllDevices();
            m_currenttransaction = null;
            CurrentTransactionType = TransactionType.None;
            StopTransaction = false;
            Status = SystemStatus.None;
            m_lasttransactionresult = SystemResult.NoSupport;
            // Reset drops the subscribers to NewTransactionProgress, NewRealtimeData,
            // NewRealtimeLoop and RealtimeLost, so they must subscribe again. TransactionComplete
            // subscribers are kept.
            NewTransactionProgress = null;
            PacketSize = 0;

            LoadDataList = new AddressRangeList();
            SendDataList = new AddressRangeList();
            EraseCodeCPUMask = 255;
            SendCodeCPUMask = 0;

            CodeBuffer = new IntelHexDocument();

            RealtimeRequests = new LinkedList<RealtimeRequest>();
            RealtimeDataList = new LinkedList<RealtimeData>();
            RealtimeUpdateOnEach = false;
            RealtimeSuspended = false;
            MyRealtimeIndex = 0;       //Set back to a default, this marks out an initial point that some people might find useful to have
            CurrentRealtimeIndex = 0;

            UseSecurityCode = false;
            SecurityCode = null;
            NewRealtimeData = null;
            NewRealtimeLoop = null;
            RealtimeLost = null;

            VirtualKnob = null;
            CurrentDataLoggerStatus = null;
            CurrentFunction = null;
            NoEngineSpeedValue = null;
            CurrentHighSpeedTransfer = null;
        }
        public bool HasDevice(Device d)
        {
            if (d == null || Devices == null)
                return false;

            if (Devices.Find(d) != null)
                return true;

            return false;
        }

        public string GetFirstDeviceFriendlyPortName(bool shorten)
        {
            // Devices is assumed to be non-null; Reset creates it through
            // CloseAndRemoveAllDevices.
            if (Devices.Count == 0)
                return null;
            return Devices.First.Value.GetFriendlyPortName(shorten);
        }


        


        /// <summary>
        /// Set the security access bytes array
        /// </summary>
        /// <param name="usessecuritycode">Set to TRUE if we have to use it (as is the case with Modular) or else false (for non-protected CPUs)</param>
        /// <param name="securitycode">The 2-8 character string.</param>
        public void SetGroupSecurityProperites(bool usessecuritycode, string securitycode)
        {
            UseSecurityCode = usessecuritycode;
            SecurityCode = securitycode;
        }


        /// <summary>
        /// Return all code buffer memory to the app. Clean the slate.
        /// </summary>
        public void ClearCodeBuffer()
        {
            CodeBuffer = new IntelHexDocument();
        }

        /// <summary>
        /// Fill the code buffer with valid information from a source file or stream. Previous contents will not be lost.
        /// </summary>
        /// <param name="filename">The file to open and extract from.</param>
        /// <param name="clearexisting">Set to TRUE to make sure you don't have contents overlap.</param>
        /// <returns>IF all contents extracted OK, then what the function returns is TRUE. False on any file/parsing error.</returns>
        public bool AddCodeToBuffer(string filename, bool clearexisting)
        {
            // Clearing is skipped when the buffer is already empty. Without clearexisting,
            // imported records are added to the existing contents.
            if(clearexisting && CodeBuffer.Blocks.Count > 0)
                ClearCodeBuffer();


            IntelHexReadResult result = CodeBuffer.Import(filename, null, true, 0);
            // Any import result other than Complete gives false. The buffer is not restored here.
            if (result != IntelHexReadResult.Complete)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fill the code buffer with valid information from a source file or stream. Previous contents will not be lost.
        /// </summary>
        /// <param name="file">The file to open and extract from.</param>
        /// <param name="clearexisting">Set to TRUE to make sure you don't have contents overlap.</param>
        /// <returns>IF all contents extracted OK, then what the function returns is TRUE. False on any file/parsing error.</returns>
        public bool AddCodeToBuffer(System.IO.Stream file, bool clearexisting)
        {
            if (clearexisting && CodeBuffer.Blocks.Count > 0)
                ClearCodeBuffer();

            IntelHexReadResult result = CodeBuffer.Import(file, null, true, 0);
            if (result != IntelHexReadResult.Complete)
            {
                return false;
            }
            return true;
        }

        public bool AddCodeToBuffer(IntelHexDocument doc, bool clearexisting)
        {
            if (clearexisting && CodeBuffer.Blocks.Count > 0)
                ClearCodeBuffer();

            return CodeBuffer.AddIntelHexDocument(doc);
        }

        /// <summary>
        /// Erase the data buffer and start from scratch.
        /// </summary>
        public void ClearLoadDataList()
        {
            LoadDataList = new AddressRangeList();
        }
        public bool LoadAddressRange(AddressRange address)
        {
            if (address == null)
                return false;
            if (!LoadDataList.Add(address,AddressRangeFlags.AllocateData|AddressRangeFlags.Optimise|AddressRangeFlags.Sort))
                return false;
            return true;
        }
        public bool LoadAddressRanges(AddressRangeList addresses)
        {
            if (addresses == null)
                return false;
            if (!LoadDataList.Add(addresses,AddressRangeFlags.AllocateData|AddressRangeFlags.Optimise|AddressRangeFlags.Sort))
                return false;
            return true;
        }

        /// <summary>
        /// Return the size of the LoadDataList (in octets), or zero if the ranges have overflowed
        /// </summary>
        /// <returns></returns>
        public int GetLoadDataListSize()
        {    
            return LoadDataList.GetSummedLength();
        }

        /// <summary>
        /// Return the size of the SendDataList (in octets)
        /// </summary>
        /// <returns></returns>
        public int GetSendDataListSize()
        {
            return SendDataList.GetSummedLength();
        }

        /// <summary>
        /// Clear anything registered for reading in the SendData.
        /// </summary>
        public void ClearSendDataList()
        {
            SendDataList = new AddressRangeList();
        }
        public bool SendAddressRange(AddressRange address,Blob data, uint startcelloffset)
        {
            if (address == null)
                return false;
            // The range is registered before the data is saved, so a false return from
            // SaveFromBlob leaves the range in SendDataList. With data null, only the range is
            // registered, and its contents can be set later through SetDataToSend.
            if (!SendDataList.Add(address,AddressRangeFlags.AllocateData|AddressRangeFlags.Optimise|AddressRangeFlags.Sort))
                return false;
            if (data != null)
            {
                if (!SendDataList.SaveFromBlob(address, data, startcelloffset, true))
                    return false;
            }
            return true;
        }
        public bool SendAddressRanges(AddressRangeList addresses, Blob data, uint startcelloffset)
        {
            if (addresses == null)
                return false;
            if (!SendDataList.Add(addresses,AddressRangeFlags.AllocateData|AddressRangeFlags.Optimise|AddressRangeFlags.Sort))
                return false;
            if (data != null)
            {
                if (!SendDataList.SaveFromBlob(addresses, data, startcelloffset, true))
                    return false;
            }
            return true;
        }

        public bool GetLoadedData(Blob blob, AddressRange address, uint startcelloffset)
        {
            if (blob == null || address == null)
                return false;
            if (!LoadDataList.LoadToBlob(address, blob, startcelloffset, true))
                return false;
            return true;
        }
        public bool GetLoadedData(Blob blob , AddressRangeList addresses, uint startcelloffset)
        {
            if (blob == null || addresses == null)
                return false;
            if (!LoadDataList.LoadToBlob(addresses, blob, startcelloffset, true))
                return false;
            return true;
        }

        //THIS does the job of SendAddressRange, it's more specific.
        public bool SetDataToSend(Blob blob, AddressRange address, uint startcelloffset)
        {
            if (blob == null || address == null)
                return false;
            // Unlike SendAddressRange, this does not add the range to SendDataList.
            if (!SendDataList.SaveFromBlob(address, blob, startcelloffset, true))
                return false;
            return true;
        }
        public bool SetDataToSend(Blob blob, AddressRangeList addresses, uint startcelloffset)
        {
            if (blob == null || addresses == null)
                return false;
            if (!SendDataList.SaveFromBlob(addresses, blob, startcelloffset, true))
                return false;
            return true;
        }


        /// <summary>
        /// Search (linear) for any RealtimeRequest where the argument matches.
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        protected RealtimeRequest getclientfromtarget(Blob t)
        {
            if (t == null)
                return null;
            for (LinkedListNode<RealtimeRequest> rr_s = RealtimeRequests.First; rr_s != null; rr_s = rr_s.Next)
            {
                // Targets are compared with ==. AddRealtime refuses a duplicate target, so at most
                // one request matches.
                if(rr_s.Value.Target == t)
                {
                    return rr_s.Value;
                }
            }
            return null;
        }

        public RealtimeRequest AddRealtime(Blob target, AddressRangeList addresses, ushort cyclepriority, bool active)
        {
            // Requests are only added while realtime is not running, because
            // createrealtimedatalist builds the running list from them. Every failure returns
            // null: running, a null argument, a duplicate target, or Create refusing.
            if (Status == SystemStatus.Realtime)
                return null;
            if (target == null || addresses == null)
                return null;
            //Check to see that the target doesn't already exist
            if (getclientfromtarget(target) != null)
                return null;

            //Try to actually create the object.
            RealtimeRequest op = new RealtimeRequest(this);
            if (!op.Create(target, addresses, cyclepriority, active))
                return null;

            //Append to the linked list, of course. But who is going to collect and destroy all this afterwards?
            RealtimeRequests.AddLast(op);
            return op;
        }

        public RealtimeRequest AddRealtime(Blob target, AddressRange address, ushort cyclepriority, bool active)
        {
            // This overload follows the same rules as the list overload.
            if (Status == SystemStatus.Realtime)
                return null;
            if (target == null || address == null)
                return null;
            //Check to see that the target doesn't already exist
            if (getclientfromtarget(target) != null)
                return null;

            //Try to actually create the object.
            RealtimeRequest op = new RealtimeRequest(this);
            if (!op.Create(target, address, cyclepriority, active))
                return null;

            //Append to the linked list, of course. But who is going to collect and destroy all this afterwards?
            RealtimeRequests.AddLast(op);
            return op;
        }

        public bool RemoveRealtime(Blob target)
        {
            if (Status == SystemStatus.Realtime)
                return false;
            if (target == null)
                return false;

            RealtimeRequest rr = getclientfromtarget(target);
            if (rr == null)
                return false;
            // getclientfromtarget has already found the request, so Find only supplies its node.
            LinkedListNode<RealtimeRequest> node = RealtimeRequests.Find(rr);
            
            if (node == null)
                return false;
            RealtimeRequests.Remove(node);
            return true;
        }

        /// <summary>
        /// NOTE: You can't do this while the real-time system(s) are running! Stop first!
        /// </summary>
        public void RemoveAllRealtime()
        {
            if (Status == SystemStatus.Realtime)
                return;
            RealtimeRequests.Clear();
        }

        /// <summary>
        /// Set the state of the specified realtime object then update the reader to include it. This can only be done when neither transaction nor real-time is running (although console apps can
        /// always get away with it).
        /// </summary>
        /// <param name="target"></param>
        /// <param name="active"></param>
        public void SetRealtimeActiveState(Blob target, bool active)
        {
            // Unlike AddRealtime, there is no Status check here. The request is changed in place,
            // and the RealtimeData list is rebuilt only by CreateRealtimeDataList. A null or
            // unknown target is a no-op.
            RealtimeRequest rr = getclientfromtarget(target);
            if (rr == null)
                return;
            rr.Active = active;
        }

        //Was SetRealtimeOrder, now changed, it was wrong.
        public void SetRealtimeCyclePriority(Blob target, ushort cyclepriority)
        {
            // This follows the same rules as SetRealtimeActiveState: no Status check, and unknown
            // targets are ignored.
            RealtimeRequest rr = getclientfromtarget(target);
            if (rr == null)
                return;
            rr.CyclePriority = cyclepriority;
        }


        /// <summary>
        /// Erase all realtime lists.
        /// </summary>
        protected void destroyrealtimedata()
        {
            RealtimeDataList.Clear();
        }

        /// <summary>
        /// This is the override point for systems that need word alignment; the base builds
        /// byte-aligned items. StartRealtime and RunRealtimeOnce ignore the return value.
        /// </summary>
        protected virtual bool CreateRealtimeDataList()
        {
            //Default underlying realtime request object that goes out (1 byte per 'run') is BYTE ALIGNED.
            //Quick Daq is WORD ALIGNED (must be WORD STARTS ARE THEY??? I THINK).
            //Make Daq is BYTE aligned.
            return createrealtimedatalist(false);
        }
        /// <summary>
        /// Take all RealtimeRequest items and create a list of RealtimeData items. Anytime one item cannot be merged with its neighbours, it just gets started as its own.
        /// NOTE: Call when RUNNING is FALSE!
        /// </summary>
        protected bool createrealtimedatalist(bool forcewordaligned)
        {
            //CHECK for bad states.
            if (Status == SystemStatus.Realtime)
                return false;

            //Wipe the current set or we'll get double-shots!
            destroyrealtimedata();

            //It should be impossible for the same object to attempt to get added to more than one (or zero) RealtimeData items, as specified in the RealtimeData.Create() function
            for (LinkedListNode<RealtimeRequest> rr_s = RealtimeRequests.First; rr_s != null; rr_s = rr_s.Next)
            {
                // Each request joins the first existing item, in list order, that accepts it.
                // Items are never merged with each other afterwards, so the grouping depends on
                // the order of RealtimeRequests.
                RealtimeRequest item = rr_s.Value;
                //For each (as it appears in the linked list), check to see if we can start a new RealtimeData space with the item, or throw it into an existing one.
                bool joinedsomewhere = false;
                for(LinkedListNode<RealtimeData> rd_s = RealtimeDataList.First;rd_s!=null;rd_s=rd_s.Next)
                {
                    RealtimeData existing = rd_s.Value;
                    if(existing.Join(item, forcewordaligned))
                    {
                        joinedsomewhere = true;
                        break;
                    }
                }
                if (joinedsomewhere)
                    continue;

                //This round-about method is required becuase we need the existing item to pass down the address space and the byte-range-start point.
                RealtimeData nnew = new RealtimeData();
                // A request that can neither join an item nor create one is skipped silently, and
                // the method still returns true. A true result does not mean every request will be
                // read.
                if (!nnew.Create(item, forcewordaligned))
                    continue;

                //The only instances when we appear to fail here is if it already exists on a list, and why should that happen?
                //Intercolate the new item in place into the linked list. As we are processing the RealtimeRequest items as they appear in the list, not in any apparent order of the new list.
                //we need to find out where it goes by checking the rules, the newer items HAVE to go in numerical (lower to higher address) order so that values can be mapped correctly!
                //This finishes the algorithm with a list of 'running' items, each one merged as much as possible, and ready to throw at the OS.
                LinkedListNode<RealtimeData> myloc;
                // The new item is inserted before the first item that IsAfter it, keeping the list
                // in the order IsAfter defines, and appended when there is none. Example: with
                // list [P, Q] where only Q.IsAfter(R) holds, the list becomes [P, R, Q].
                for(myloc = RealtimeDataList.First;myloc!=null;myloc=myloc.Next)
                {
                    RealtimeData test = myloc.Value;
                    if (test.IsAfter(nnew))
                        break;
                }
                if(myloc==null)
                {
                    RealtimeDataList.AddLast(nnew);
                }
                else
                {
                    RealtimeDataList.AddBefore(myloc, nnew);
                }
                //DONE! Next in linked list.
            }
            return true;
        }

        public void Close()
        {
            if (Devices == null)
                return;
            for (LinkedListNode<Device> Map = Devices.First; Map != null; Map = Map.Next)
            {
                // Devices stay attached; only CloseAndRemoveAllDevices empties the list.
                Map.Value.Close();
            }
        }

        public bool ReOpen()
        {
            // The value starts true and is ANDed with each Open, so the result is true only when
            // every device opened. It is also true when there are no devices.
            bool failures = true;
            if (Devices != null)
            {
                for (LinkedListNode<Device> Map = Devices.First; Map != null; Map = Map.Next)
                {
                    // &= does not short-circuit, so every device is opened even after one fails.
                    failures &= Map.Value.Open();
                }
            }
            return failures;
        }


        /// <summary>
        /// Close and remove all attached Devices from an ECUSystem.
        /// </summary>
        public void CloseAndRemoveAllDevices()
        {
            if (Devices != null)
            {
                for (LinkedListNode<Device> Map = Devices.First; Map != null; Map = Map.Next)
                {
                    Map.Value.Close();
                }
            }

            //May as well kick everything and start again (need to do this anyway)
            Devices = new LinkedList<Device>();
            // Status goes back to None whatever it was, Realtime included. Reset stops any
            // transaction thread before calling this.
            Status = SystemStatus.None;
        }
        /// <summary>
        /// Attach a device to this system
        /// </summary>
        /// <param name="dev">The selected Device, please ensure that the Device is open first!</param>
        public void AttachDevice(Device dev)
        {
            // Devices is null only before the first Reset.
            if (Devices == null || dev == null)
                return;
            if (Devices.Contains(dev))
                return;
            // The first device attached becomes the primary device used by GetPrimaryDevice and
            // the GetLast methods. Adding the same device again is ignored.
            Devices.AddLast(dev);
        }

        /// <summary>
        /// NULL if no primary device in system
        /// </summary>
        /// <returns></returns>
        public Device GetPrimaryDevice()
        {
            if (Devices == null)
                return null;
            if (Devices.Count == 0)
                return null;
            return Devices.First.Value;
        }





        /// <summary>
        /// Sort of a helper function for mapping, make the SystemResult from the information that Devices and ECU Systems provide.
        /// 130610: Additions
        /// </summary>
        /// <param name="r">Device result code</param>
        /// <returns>Suitable mapping of the Device's result code</returns>
        public SystemResult SystemResultFromDeviceResult(DeviceResult r)
        {
            SystemResult ret = SystemResult.Success;
            ret = SystemResult.Success;
            // Each test needs every bit of the device flag, and all matching flags are ORed into
            // the result. Several device flags share one system flag, so the device code cannot be
            // recovered from the result. ShortResponse, InvalidResponse, LongResponse and Echo all
            // give BadResponse; PortBusy and Busy give DeviceBusy; NoSupport and Stub give
            // NoSupport. Secondary maps to Layer1Error, Tertiary to Layer2Error and NoDataPending
            // to Ignored.
            if ((r & DeviceResult.NoPort) == DeviceResult.NoPort)
                ret |= SystemResult.NoPort;
            if ((r & DeviceResult.NoResponse) == DeviceResult.NoResponse)
                ret |= SystemResult.NoResponse;
            if ((r & DeviceResult.PortBusy) == DeviceResult.PortBusy)
                ret |= SystemResult.DeviceBusy;
            if ((r & DeviceResult.ShortResponse) == DeviceResult.ShortResponse)
                ret |= SystemResult.BadResponse;
            if ((r & DeviceResult.InvalidResponse) == DeviceResult.InvalidResponse)
                ret |= SystemResult.BadResponse;
            if ((r & DeviceResult.LongResponse) == DeviceResult.LongResponse)
                ret |= SystemResult.BadResponse;
            if ((r & DeviceResult.Echo) == DeviceResult.Echo)
                ret |= SystemResult.BadResponse;
            if ((r & DeviceResult.NoSupport) == DeviceResult.NoSupport)
                ret |= SystemResult.NoSupport;
            if ((r & DeviceResult.ParametersInvalid) == DeviceResult.ParametersInvalid)
                ret |= SystemResult.InvalidParameters;
            if ((r & DeviceResult.PortStreaming) == DeviceResult.PortStreaming)
                ret |= SystemResult.PortStreaming;
            if ((r & DeviceResult.SecurityLocked) == DeviceResult.SecurityLocked)
                ret |= SystemResult.SecurityLocked;
            if ((r & DeviceResult.PINCoded) == DeviceResult.PINCoded)
                ret |= SystemResult.PINCoded;
            if ((r & DeviceResult.Busy) == DeviceResult.Busy)
                ret |= SystemResult.DeviceBusy;
            if ((r & DeviceResult.Overflow) == DeviceResult.Overflow)
                ret |= SystemResult.Overflow;
            if ((r & DeviceResult.TimeOut) == DeviceResult.TimeOut)
                ret |= SystemResult.TimeOut;
            if ((r & DeviceResult.NoDataPending) == DeviceResult.NoDataPending)
                ret |= SystemResult.Ignored;
            if ((r & DeviceResult.Secondary) == DeviceResult.Secondary)
                ret |= SystemResult.Layer1Error;
            if ((r & DeviceResult.Tertiary) == DeviceResult.Tertiary)
                ret |= SystemResult.Layer2Error;
            if ((r & DeviceResult.Stub) == DeviceResult.Stub)
                ret |= SystemResult.NoSupport;

            return ret;
        }



        /// <summary>
        /// Start any new transaction thread. All other transaction threads will stop. Thread dies when done. Lots of helpful variables are set end, obviously, StopTransaction is expected to be done quite often...
        /// </summary>
        /// <param name="transaction">What kind of transaction to setup.</param>
        /// <param name="highestpriority">Should the transaction thread take precidence over the realtime thread? Useful for erasing maybe.</param>
        /// <param name="startnow">Actually start this thread (no?)</param>
        protected bool starttransactionthread(TransactionType transaction,bool highestpriority, bool startnow)
        {
            //Cannot start if there's already something there.
            if (m_currenttransaction != null || CurrentTransactionType != TransactionType.None)
                return false;
            //Default the result code, even if it never gets there, it needs to be something useful for the app.
            m_lasttransactionresult = SystemResult.ThreadCouldntStart;
            //Reset all the appropriate variables to ensure that the Thread will start correctly.
            
            CurrentTransactionType = transaction;
            // StopTransaction is cleared for each new thread. waitforendtransaction leaves it true
            // after a timed stop.
            StopTransaction = false;

            //Configure and initialise the thread object
            m_currenttransaction = new Thread(threadentry);
            m_currenttransaction.Name ="MCLIO-SysTrans";
            m_currenttransaction.Priority = (highestpriority ? ThreadPriority.Highest : ThreadPriority.Normal);

            //Start the thread
            if (startnow)
                m_currenttransaction.Start();
            // True means the thread is registered, whether or not it was started.
            return true;
        }

        /// <summary>
        /// Attempt to stop any current ongoing transaction and kill the thread if it won't respond to the condition.
        /// </summary>
        protected void endtransactionthread(bool doevents)
        {
            waitforendtransaction(doevents,2000);
        }
        protected void waitforendtransaction(bool doevents, int timeout)
        {
            // A thread that was never started, or has already finished, is cleared without being
            // signalled. Both paths set Status to Ready whatever the transaction's result was.
            if (m_currenttransaction == null)
                return;
            if (!m_currenttransaction.IsAlive)
            {
                Status = SystemStatus.Ready;
                m_currenttransaction = null;
                CurrentTransactionType = TransactionType.None;
                return;
            }
            CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsNote, "Stopping transaction.");

            //Cancel the thread if it is still running after a brief moment (rather than nothing at all, in case it relies on having SOME data streamed to it)
            if (timeout != Timeout.Infinite)
                StopTransaction = true;

            //If the SystemResult is in some way out-of-step with the rest of the system, we want to bail because we don't know what the connection
            //Device is doing when we ask it to stop - a POSSIBILITY is that it will "continue going" otherwise.

            //Don't do DoEvents or their events will enter into our thread... A funky(sp?) behaviour.
            m_currenttransaction.Join(timeout);
            // The thread is aborted after the grace period (2000 ms when called through
            // endtransactionthread) and is given up to 1000 ms more to unwind. A realtime thread
            // closes the primary device in its abort handler. The state below is cleared even if
            // the thread is still alive after that second join.
            if (m_currenttransaction.IsAlive)
            {
                m_currenttransaction.Abort();
                m_currenttransaction.Join(1000);
            }

            Status = SystemStatus.Ready;
            m_currenttransaction = null;
            CurrentTransactionType = TransactionType.None;
        }

        /// <summary>
        /// This starts various procedures, waits for it to finish, then exits. Also handles all the exception catching stuff so Aborting doesn't leave a running thread, a weird situation.
        /// </summary>
        protected void threadentry()
        {
            // This value is preset so that a transaction type with no case below, None included,
            // ends with ThreadCouldntStart.
            m_lasttransactionresult = SystemResult.ThreadCouldntStart;
            try
            {
                //Get on with the routine.
                switch (CurrentTransactionType)
                {
                    case TransactionType.EraseCode:
                        m_lasttransactionresult = erasecode();
                        break;

                    case TransactionType.EraseData:
                        m_lasttransactionresult = erasedata();
                        break;

                    case TransactionType.LoadData:
                        m_lasttransactionresult = loaddata();
                        break;

                    case TransactionType.Realtime:
                        m_lasttransactionresult = realtime(false);
                        break;

                    case TransactionType.SendCode:
                        m_lasttransactionresult = sendcode();
                        break;
                    case TransactionType.SendCommand:
                        m_lasttransactionresult = sendcommand();
                        break;
                    case TransactionType.SendData:
                        m_lasttransactionresult = senddata();
                        break;

                    case TransactionType.LoadDataHighSpeed:
                        m_lasttransactionresult = loaddatahighspeed();
                        break;
                    case TransactionType.LoadDiskLoggerFile:
                        m_lasttransactionresult = loaddiskloggerfile();
                        break;
                }
            }
            //This catch statement along with .Start(), .Join() and .Abort() stop a thread from running incorrectly when exceptions occur. But IT NEEDS TO BE HERE, and NOT in the
            //functions that call this one, because Try..Catch refuses to work if everything is run on separate threads. (as above) :/
            catch (ThreadAbortException e)
            {
                // The transaction type is still set at this point, so the realtime test below sees
                // the type that was started.
                e.GetType();
                //Cleanup the port situation.
                //Only other exception that can happen is NOT catchable, a problem with the PC's system, forget it.

                //ThreadAbortException is part of the process, it means: "Stop what you're doing, and exit the thread organically as if it had all gone wrong."
                //We don't want it to go wrong, but we HAVE disabled realtime and we may need to clear some things up.

                if (CurrentTransactionType == TransactionType.Realtime)
                {
                    // Only realtime is handled specially on abort: the primary device is closed
                    // and the run counts as Success. An aborted transaction of any other type
                    // keeps ThreadCouldntStart, because its routine never returned.
                    // ThreadAbortException is raised again by the runtime when this catch block
                    // ends.
                    Device dev = GetPrimaryDevice();

                    //Force a closure of the device so that it doesn't cause problems for the writer / reader functions that work on the objects (when the object is destroyed)
                    if (dev != null)
                    {
                        dev.Close();
                    }
                    m_lasttransactionresult = SystemResult.Success;
                    logsystemresult(SystemResult.Success);

                }
            }
            finally
            {
                //Whatever happens down here, it invokes the end of the thread.

                //Don't restart realtime after a certain number of failures and say realtime error or not...
                //This part is done by the calling function

                if (TransactionComplete != null)
                {
                    // This is raised on the transaction thread, after an abort as well, while
                    // CurrentTransactionType is still set. The state is cleared later, by
                    // waitforendtransaction or CompleteAsynchronousTransaction. Exceptions other
                    // than ThreadAbortException are not caught above, but this block still runs
                    // before they leave the thread.
                    TransactionComplete(this, CurrentTransactionType);
                }
            }
        }


        /// <summary>
        /// Architecture-specific transaction routines. The base system supports none of them.
        /// </summary>
        /// <returns></returns>
        protected virtual SystemResult erasecode()
        {
            // All the base routines return NoSupport. When run through threadentry, that value
            // becomes LastTransactionResult.
            return SystemResult.NoSupport;
        }
        protected virtual SystemResult erasedata()
        {
            return SystemResult.NoSupport;
        }
        protected virtual SystemResult loaddata()
        {
            return SystemResult.NoSupport;
        }
        protected virtual SystemResult realtime(bool runonce)
        {
            return SystemResult.NoSupport;
        }
        protected virtual SystemResult sendcode()
        {
            return SystemResult.NoSupport;
        }
        protected virtual SystemResult sendcommand()
        {
            return SystemResult.NoSupport;
        }
        protected virtual SystemResult senddata()
        {
            return SystemResult.NoSupport;
        }
        protected virtual SystemResult loaddatahighspeed()
        {
            return SystemResult.NoSupport;
        }
        protected virtual SystemResult loaddiskloggerfile()
        {
            return SystemResult.NoSupport;
        }

        /// <summary>
        /// Run a transaction routine on this thread or on a transaction thread, as the mode asks for.
        /// </summary>
        /// <param name="mode">How to run the routine.</param>
        /// <param name="routine">The routine to run when running on this thread.</param>
        /// <param name="type">The transaction type for the transaction thread.</param>
        /// <param name="highestpriority">Run the transaction thread with the highest priority.</param>
        /// <returns>SystemBusy if a transaction is already there, else the result for the chosen mode.</returns>
        protected SystemResult runtransaction(TransactionRunMode mode, transactionroutine routine, TransactionType type, bool highestpriority)
        {
            // This is the same busy test as starttransactionthread. Checking it here makes a busy
            // system report SystemBusy rather than ThreadCouldntStart, and also refuses ThisThread
            // mode while a thread is registered.
            if (m_currenttransaction != null || CurrentTransactionType != TransactionType.None)
                return SystemResult.SystemBusy;

            SystemResult result = SystemResult.ThreadCouldntStart;
            switch (mode)
            {
                // The routine runs directly on the caller's thread. CurrentTransactionType stays
                // None, LastTransactionResult is not updated and TransactionComplete is not
                // raised. StopTransaction is not reset either, so a routine that reads it sees
                // whatever value the last stopped thread left, which can be true.
                case TransactionRunMode.ThisThread:
                    result = routine();
                    break;
                // The wait uses an infinite timeout, so StopTransaction is not set and the caller
                // blocks until the routine returns on its own. TransactionComplete is raised on
                // the worker thread before this wait ends, and Status is then set to Ready.
                case TransactionRunMode.NewThreadWaitToComplete:
                    if (starttransactionthread(type, highestpriority, true))
                    {
                        waitforendtransaction(false, -1);
                        result = m_lasttransactionresult;
                    }
                    break;
                case TransactionRunMode.NewThreadWaitAndDoEvents:
                    if (starttransactionthread(type, highestpriority, true))
                    {
                        waitforendtransaction(true, -1);
                        result = m_lasttransactionresult;
                    }
                    break;
                // Success here means only that the thread started. The real outcome reaches
                // LastTransactionResult when the routine returns; until then it reads
                // ThreadCouldntStart. The transaction stays registered after the thread ends.
                // StopCurrentTransaction or CompleteAsynchronousTransaction must be called before
                // any other transaction, including realtime, can start.
                case TransactionRunMode.NewThreadAndReturn:
                    if (starttransactionthread(type, highestpriority, true))
                        result = SystemResult.Success;
                    break;
                // The thread is created and registered but not started, and the result stays
                // ThreadCouldntStart even when creation succeeded. Until the caller starts
                // CurrentTransaction or the state is cleared, every other transaction is refused
                // as busy. waitforendtransaction on this unstarted thread finds IsAlive false and
                // just clears the state.
                case TransactionRunMode.NewThreadButDontStart:
                    starttransactionthread(type, highestpriority, false);
                    break;
            }
            return result;
        }


        /// <summary>
        /// Standard form of virtual functions below that provides simple string returns rather than explicit PreviouslyIdentified type calls.
        /// </summary>
        /// <returns></returns>
        public virtual string GetLastIdentifier()
        {
            //Stock method, do not change
            if (Devices.First == null)
                return null;
            // This reads the primary (first) device only.
            return Devices.First.Value.GetCurrentIdentifier();
        }
        /// <summary>
        /// Standard form of virtual functions below that provides simple string returns rather than explicit PreviouslyIdentified type calls.
        /// </summary>
        /// <returns></returns>
        public virtual string GetLastBootBlockIdentifier()
        {
            //Stock method, do not change
            if (Devices.First == null)
                return null;
            return Devices.First.Value.GetCurrentBootBlockIdentifier();
        }
        /// <summary>
        /// Standard form of virtual functions below that provides simple string returns rather than explicit PreviouslyIdentified type calls.
        /// </summary>
        /// <returns></returns>
        public virtual string GetLastSerialNumber()
        {
            //Stock method, do not change
            if (Devices.First == null)
                return null;
            return Devices.First.Value.GetCurrentSerialNumberString();
        }
        /// <summary>
        /// Standard form of virtual functions below that provides simple string returns rather than explicit PreviouslyIdentified type calls.
        /// </summary>
        /// <returns></returns>
        public virtual string GetLastBillOfMaterialsNumber()
        {
            //Stock method, do not change
            if (Devices.First == null)
                return null;
            return Devices.First.Value.GetCurrentBillOfMaterialNumber();
        }

        public virtual SystemResult GetIdentifier(out string id)
        {
            id = null;
            return SystemResult.NoSupport;
        }

        public virtual SystemResult GetSerialNumber(out string serial)
        {
            serial = null;
            return SystemResult.NoSupport;
        }

        public virtual SystemResult GetBootBlockIdentifier(out string id)
        {
            id = null;
            return SystemResult.NoSupport;
        }

        public virtual SystemResult GetBillOfMaterialsNumber(out string bom)
        {
            bom = null;
            return SystemResult.NoSupport;
        }


        /// <summary>
        /// Set the system serial number by string.
        /// </summary>
        /// <param name="serial">Serial number to set.</param>
        /// <returns></returns>
        public virtual SystemResult SetSerialNumber(string serial)
        {
            return SystemResult.NoSupport;
        }
        /// <summary>
        /// Set the system serial number by numeric value.
        /// </summary>
        /// <param name="serial">Serial number to set.</param>
        /// <returns></returns>
        public virtual SystemResult SetSerialNumber(uint serial)
        {
            return SystemResult.NoSupport;
        }
        /// <summary>
        /// Set the system bill of materials number.
        /// </summary>
        /// <param name="bom">BOM number to set.</param>
        /// <returns></returns>
        public virtual SystemResult SetBillOfMaterialsNumber(string bom)
        {
            return SystemResult.NoSupport;
        }







        /// <summary>
        /// Set the realtime clock of the system for as long as power is present (UTC time).
        /// </summary>
        /// <param name="year">4-digit year</param>
        /// <param name="month">0-based day</param>
        /// <param name="day">0-based day</param>
        /// <param name="hour">24-hour clock hour</param>
        /// <param name="minute">Minute</param>
        /// <param name="second">Second</param>
        /// <param name="millisecond">Millisecondv</param>
        /// <returns></returns>
        public virtual SystemResult SetRealtimeClock(ushort year, byte month, byte day, byte hour, byte minute, byte second, ushort millisecond)
        {
            return SystemResult.NoSupport;
        }


        
        public virtual SystemResult SendCommandDirect(ushort specialcode, byte proceedcode, string commandstring, byte confirmcode, uint timeout)
        { return SystemResult.NoSupport; }


        public virtual SystemResult SetSecurityCode(string code)
        {
            return SystemResult.NoSupport;
        }

        public virtual SystemResult GetSecurityCode(out string code)
        {
            code = null;
            return SystemResult.NoSupport;
        }
        public virtual SystemResult SendLockCode(string code)
        {
            return SystemResult.NoSupport;
        }

        /// <summary>
        /// Get a single Realtime value. WARNING: Realtime must not be running. Block until the value has transmitted, only used for certain lookups like engine-speed (complex ones)
        /// </summary>
        /// <param name="address">16-bit NATIVE address</param>
        /// <param name="data">Return data - cannot have nbytes set with this call, 16-bit native reads only</param>
        /// <returns></returns>
        public virtual SystemResult Get16bitRealtime(ushort address, out ushort data)
        {
            data = 0;
            return SystemResult.NoSupport;
        }

        public virtual SystemResult GetRealtimeValue(ushort address, byte nbytes, out uint data)
        {
            data = 0;
            return SystemResult.NoSupport;
        }

        public virtual bool IsEngineRunning()
        {
            return false;
        }
        
        public virtual SystemResult UnlockProtectedData()
        {
            return SystemResult.NoSupport;
        }

        public virtual SystemResult LockProtectedData()
        {
            return SystemResult.NoSupport;
        }

        public virtual SystemResult ReadDiskLoggerFileHeader(uint nfile, byte[] header)
        {
            return SystemResult.NoSupport;
        }

        public virtual SystemResult GetDataLoggerProperties(out byte type, out uint capacity, out byte channels, out byte conditions, out byte parameter1, out byte parameter2, out ushort headersize)
        {
            type = 0;
            capacity = 0;
            channels = 0;
            conditions = 0;
            parameter1 = 0;
            parameter2 = 0;
            headersize = 0;
            return SystemResult.NoSupport;
        }

        public virtual SystemResult GetLoggingSystemStatus(out byte status, out uint bytesused, out uint currentaddress)
        {
            status = 0;
            bytesused = 0;
            currentaddress = 0;
            return SystemResult.NoSupport;
        }
        public virtual SystemResult StartLogging() { return SystemResult.NoSupport; }
        public virtual SystemResult StopLogging() { return SystemResult.NoSupport; }
        public virtual SystemResult ClearLogging() { return SystemResult.NoSupport; }





        /// <summary>
        /// Run an 'instant' erase code command using the runtransaction mode.
        /// </summary>
        /// <param name="mode">Mode to use</param>
        /// <returns></returns>
        public SystemResult EraseCode(TransactionRunMode mode)
        {
            // LoadData, SendCode, SendData, LoadDataHighSpeed and LoadDiskLoggerFile run their
            // thread at Highest priority. EraseCode, EraseData and SendCommand run at Normal.
            return runtransaction(mode, erasecode, TransactionType.EraseCode, false);
        }

        /// <summary>
        /// Run a data erase routine.
        /// </summary>
        /// <param name="mode">Use this run mode.</param>
        /// <returns></returns>
        public SystemResult EraseData(TransactionRunMode mode)
        {
            return runtransaction(mode, erasedata, TransactionType.EraseData, false);
        }

        /// <summary>
        /// Run a read-from-device transaction.
        /// </summary>
        /// <param name="mode">Use this run mode.</param>
        /// <returns></returns>
        public SystemResult LoadData(TransactionRunMode mode)
        {
            return runtransaction(mode, loaddata, TransactionType.LoadData, true);
        }

        /// <summary>
        /// Special real-time start. Don't use when ANY OTHER transaction is running!
        /// </summary>
        /// <returns></returns>
        public bool StartRealtime()
        {
            //Return: TRUE if no errors starting the system, FALSE otherwise.
            if (m_currenttransaction != null || CurrentTransactionType != TransactionType.None)
                return false;

            //Check to see if the system is going to start with nothing at all! This would be a bad thing, I am sure!
            //NOTE: This really needs to be the case, since everything else is predicated on there being SOMETHING to do!
            if (RealtimeRequests.Count == 0)
                return true;

            //Create defined lists of realtime events that go with the requests
            CreateRealtimeDataList();
            //Make sure no bogus event is sent to it when it WAKES.
            PendingRealtimeEvent = RealtimeEvent.None;
            //Start the thread, the transaction type is irrelevant, but it's nice to know what the system is doing!
            if (!starttransactionthread(TransactionType.Realtime, false, true))
                return false;
            // Status is set only after the thread has started. That Status is what makes
            // AddRealtime, RemoveRealtime, RemoveAllRealtime and createrealtimedatalist refuse to
            // run. With no requests, the method returns true without starting anything or changing
            // Status.
            Status = SystemStatus.Realtime;
            return true;
        }
        /// <summary>
        /// Special real-time call to run once and return, rather than start a list passively.
        /// </summary>
        /// <returns></returns>
        public bool RunRealtimeOnce()
        {
            //Return: TRUE if no errors starting the system, FALSE otherwise.
            if (m_currenttransaction != null || CurrentTransactionType != TransactionType.None)
                return false;

            //Check to see if the system is going to start with nothing at all! This would be a bad thing, I am sure!
            //NOTE: This really needs to be the case, since everything else is predicated on there being SOMETHING to do!
            if (RealtimeRequests.Count == 0)
                return true;

            //Create defined lists of realtime events that go with the requests
            CreateRealtimeDataList();

            // This runs on the caller's thread without registering a transaction or setting Status
            // to Realtime, so request changes are not blocked during this call. Any result other
            // than Success becomes false.
            if (realtime(true) != SystemResult.Success)
                return false;
            return true;
        }

        /// <summary>
        /// Stop any ongoing transaction or realtime, wait for it to end (IF doevents, use DoEvents while doing so), and return the result code of the transaction.
        /// </summary>
        /// <param name="doevents"></param>
        /// <returns></returns>
        public SystemResult StopCurrentTransaction(bool doevents)
        {
            // Ignored is returned only when nothing is registered. A registered thread that has
            // already finished is still cleared here, and its result is returned.
            if (m_currenttransaction == null || CurrentTransactionType == TransactionType.None)
                return SystemResult.Ignored;
            endtransactionthread(doevents);
            Status = SystemStatus.Ready;
            return m_lasttransactionresult;
        }

        /// <summary>
        /// This clears the transaction state without checking whether the thread has ended. Call it
        /// only after TransactionComplete has fired or the thread is known to have finished.
        /// Otherwise a second transaction can start while the first is still running, and the
        /// reference to the first thread is lost, so waitforendtransaction can no longer join or
        /// abort it.
        /// </summary>
        public void CompleteAsynchronousTransaction()
        {
            Status = SystemStatus.Ready;
            m_currenttransaction = null;
            CurrentTransactionType = TransactionType.None;
        }

        /// <summary>
        /// Run a code send routine, generates Progress messages specific to sending code. Assumes no current transaction is running.
        /// </summary>
        /// <param name="mode">Run in blocking mode (COMPLETE THIS TRANSACTION THEN RETURN) or NON-BLOCKING (return then have the async system return a message, for GUIs primarily).</param>
        /// <returns>Often SUCCESS if thread created successfully in async modes, ALWAYS a specific message in sync mode.</returns>
        public SystemResult SendCode(TransactionRunMode mode)
        {
            return runtransaction(mode, sendcode, TransactionType.SendCode, true);
        }

        public SystemResult SendCommand(TransactionRunMode mode)
        {
            return runtransaction(mode, sendcommand, TransactionType.SendCommand, false);
        }
        /// <summary>
        /// Run a data send routine, generates Progress messages specific to sending data. Assumes no current transaction is running.
        /// </summary>
        /// <param name="mode">Run in blocking mode (COMPLETE THIS TRANSACTION THEN RETURN) or NON-BLOCKING (return then have the async system return a message, for GUIs primarily).</param>
        /// <returns>Often SUCCESS if thread created successfully in async modes, ALWAYS a specific message in sync mode.</returns>
        public SystemResult SendData(TransactionRunMode mode)
        {
            return runtransaction(mode, senddata, TransactionType.SendData, true);
        }
        public SystemResult LoadDataHighSpeed(TransactionRunMode mode)
        {
            return runtransaction(mode, loaddatahighspeed, TransactionType.LoadDataHighSpeed, true);
        }
        public SystemResult LoadDiskLoggerFile(TransactionRunMode mode)
        {
            return runtransaction(mode, loaddiskloggerfile, TransactionType.LoadDiskLoggerFile, true);
        }




        /// <summary>
        /// Report some information about how a transaction thread is doing.
        /// </summary>
        /// <param name="type">The current routine running</param>
        /// <param name="stage">What in THAT section is the thread doing?</param>
        /// <param name="total">Total progress expected (used to get a percentage)</param>
        /// <param name="current">The total progress currently reported.</param>
        protected void OnProgress(TransactionType type, TransactionStage stage, double total, double current)
        {
            // Handlers run synchronously on the calling thread, normally the transaction thread. A
            // UI handler must marshal to its own thread.
            if (NewTransactionProgress != null)
            {
                //With Delegate.Invoke, all the usual thread-language and locking calls aren't done automatically, so this gives us complete control over the messaging system.
                NewTransactionProgress(this, type, stage, total,current);
            }
        }

        /// <summary>
        /// Report that fresh Real-time data has arrived, with the given timestamp
        /// </summary>
        /// <param name="timestamp">The time the data reached the computer.</param>
        protected void OnNewRealtimeData(DateTime timestamp)
        {
            // Like progress, this is raised on the thread that calls it, with no marshalling.
            if (NewRealtimeData != null)
            {
                NewRealtimeData(this, timestamp);
            }
        }

        /// <summary>
        /// When the realtime loop is "suspended" then the new data events don't actually get reported, this function can be called to send the pending event if there is one.
        /// This is useful for "if there is a new data packet, then report it after a long action has ended".
        /// </summary>
        public void NotifyNewPendingRealtimeData()
        {
            // PendingRealtimeEvent is not cleared here, so each call resends the same
            // LastNewRealtimeData timestamp until the event is changed elsewhere.
            if (PendingRealtimeEvent == RealtimeEvent.NewData)
            {
                if (NewRealtimeData != null)
                    NewRealtimeData(this, LastNewRealtimeData);
            }
        }

        /// <summary>
        /// Report that the device and device port have been lost and cannot be restored in realtime mode.
        /// </summary>
        protected void OnRealtimeLost()
        {
            if (RealtimeLost != null)
            {
                RealtimeLost(this);
            }
        }





        /// <summary>
        /// Log an Entry event of a societal function within an ECUSystem, specify as many string parameters as passed into the final thing.
        /// </summary>
        /// <param name="data"></param>
        protected void logstartmethod(params object[] data)
        {
            int cl;
            StringBuilder sb = new StringBuilder("Entry ");
            // Every element of data must be non-null, because ToString is called on each one.
            // Example: logstartmethod(3, "A") logs "Entry  ( 3 A )", where "Entry " followed by "
            // (" gives two spaces.
            if (data != null)
            {
                sb.Append(" (");
                for (cl = 0; cl < data.Length; cl++)
                {
                    string str = string.Format(" {0}", data[cl].ToString());
                    sb.Append(str);
                }
                sb.Append(" )");
            }
            CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsNote, sb.ToString(), 1);
        }
        protected void logsystemresult(SystemResult res)
        {
            CoreEvents.Log.Add(res == SystemResult.Success ? CoreEvents.CommonEventType.ECUCommsNote : CoreEvents.CommonEventType.ECUCommsError, string.Format("Exit with result {0}", res.ToString()), 1);
        }

        /// <summary>
        /// A standard form of error handling, allowing data to be passed back as per the C convention.
        /// </summary>
        /// <param name="result">The result that the function OUGHT to have returned.</param>
        /// <param name="store">The datum to set EQUALLY with result.</param>
        /// <param name="dev">The device to close. NULL to ignore this action.</param>
        /// <param name="text">Text to precede the 'result' dump.</param>
        /// <returns></returns>
        protected SystemResult commonerror(SystemResult result, out SystemResult store, Device dev = null, string text = null)
        {
            //What this really does: Abort the current function cleanly with a dump on the log of what went wrong. Used to change the UI too many times in the past.
            store = result;
            // The result is returned unchanged so a routine can end with return commonerror(...).
            // store receives the same value, and dev is closed before logging. A null text is
            // formatted as empty, so the message then starts with a space.
            if (dev != null)
            {
                dev.Close();
            }
            CoreEvents.Log.Add(result == SystemResult.Success ? CoreEvents.CommonEventType.ECUCommsNote : CoreEvents.CommonEventType.ECUCommsError, string.Format("{0} {1}", text, result.ToString()), 1);
            return result;
        }


    }
}
