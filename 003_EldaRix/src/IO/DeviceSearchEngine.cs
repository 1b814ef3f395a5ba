/*
 * Discovers ECUs and interfaces by repeatedly polling a list of root devices (serial ECU ports and
 * USB buses) kept in DeviceBus. The polling runs either on a background thread started by
 * StartSearch or as a single pass through SearchOnce. Each pass skips devices already Acquired or
 * in BootMode. It probes serial ports directly in handleserialsearch and passes the shared
 * CANRequests list to each USB bus through handleusbsearch. Serial status changes and USB bus
 * status reports become NewDeviceFound, NewBootDeviceFound or DeviceLost. These are raised at
 * once, or in sync mode queued in PendingEvents for the caller to drain. The Add methods must
 * populate DeviceBus before a search finds anything, and the query methods walk the resulting
 * device tree.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;

namespace EldaRix.IO
{
    /// <summary>
    /// Acts as the root of the device tree: it is built with a null base argument, its children are
    /// the entries of DeviceBus, and the overridden tree queries simply walk those entries.
    /// </summary>
    public class DeviceSearchEngine : Device
    {
        #region Thread Management

        /// <summary>
        /// This thread iterates through all known devices checking connection and status changes.
        /// </summary>
        protected Thread SearchThread;

        /// <summary>
        /// Set to request the search thread to finish.
        /// </summary>
        private volatile bool m_stopsearch;

        /// <summary>
        /// A search thread that was asked to stop and may still be finishing its pass.
        /// </summary>
        private Thread m_stoppingthread;

        #endregion

        #region Search Engine Management

        /// <summary>
        /// The list of device interfaces. Used to search for devices.
        /// This is a tree inheritance. Root devices can be Serial ECU Ports, USB Device Bus, or Ethernet Addresses.
        /// Leave devices are discovered ECUS or interfaces.
        /// </summary>
        protected LinkedList<Device> DeviceBus;

        /// <summary>
        /// A list of possible id's for the target system use in USB CAN searches.
        /// </summary>
        protected LinkedList<EldaRix.IO.CAN.CANIdRecord> CANRequests;
        #endregion

        #region Device Events
        /// <summary>
        /// Notification of a new device being added. Device is Status.Acquired.
        /// </summary>
        public event DeviceEventHandler NewDeviceFound;
        /// <summary>
        /// Notification of a new device being added. Device is Status.BootMode.
        /// </summary>
        public event DeviceEventHandler NewBootDeviceFound;
        /// <summary>
        /// Notification of a device disconnected. Device is Status.Lost;
        /// </summary>
        public event DeviceEventHandler DeviceLost;

        /// <summary>
        /// Notification that at least one device has changed status.
        /// </summary>
        public event DeviceEventHandler SearchStatusChanged;

        /// <summary>
        /// Tracking value to easily understand if the thread is looping correctly.
        /// </summary>
        public int LoopCounter { get; protected set; }
        #endregion

        #region Operation


        /// <summary>
        /// Are events to be generated during sync accessor function calls or immediately in thread.
        /// </summary>
        public bool InSyncMode { get; protected set; }
        /// <summary>
        /// The list of Events to be exported through a manual function call.
        /// </summary>
        public LinkedList<SyncEvent> PendingEvents { get; protected set; }

        /// <summary>
        /// Replaces the list rather than emptying it, so a reference the caller took to the old
        /// PendingEvents keeps its events while new ones go to the fresh list.
        /// </summary>
        public void ClearPendingEvents() { PendingEvents = new LinkedList<SyncEvent>(); }
        #endregion

        #region Construction
        /// <summary>
        /// Sets up event handlers
        /// </summary>
        public DeviceSearchEngine()
            : base(null)
        {
            // Reset runs before InSyncMode is set; its StopSearch call returns at once here
            // because SearchThread is still null.
            Reset();
            InSyncMode = false;
        }

        public DeviceSearchEngine(bool syncmode)
            : base(null)
        {
            Reset();
            // With syncmode true, StartSearch refuses to start a thread, so searching happens only
            // through SearchOnce and events collect in PendingEvents.
            InSyncMode = syncmode;
        }
        /// <summary>
        /// Resets to a brand new class.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            // The search thread is asked to stop before DeviceBus is torn down, so the loop is not
            // walking the list while its nodes are closed.
            StopSearch();
            if (DeviceBus != null)
            {
                for (LinkedListNode<Device> node = DeviceBus.First; node != null; node = node.Next)
                {
                    // Each existing root device is closed together with its children before the
                    // list is replaced by an empty one.
                    node.Value.CloseAndRemoveChildren();
                }
            }
            DeviceBus = new LinkedList<Device>();
            CANRequests = new LinkedList<CAN.CANIdRecord>();
            // Clearing the events drops every subscriber, so handlers must be attached again after
            // any Reset.
            NewDeviceFound = null;
            NewBootDeviceFound = null;
            DeviceLost = null;
            SearchStatusChanged = null;
            PendingEvents = new LinkedList<SyncEvent>();
        }
        #endregion

        #region Search Adds
        /// <summary>
        /// Adds a serial port to be interrogated for serial ecu's
        /// </summary>
        /// <param name="portn"></param>
        /// <param name="reacquire"></param>
        public Serial.SerialECUDevice AddSerialECUSearch(byte portn, bool reacquire, bool failifexists)
        {
            // For example portn 3 gives "COM3", which the string overload then normalises and
            // checks for duplicates.
            string Name = string.Format("COM{0}", portn);
            return AddSerialECUSearch(Name, reacquire, failifexists);
        }
        /// <summary>
        /// Adds a serial port to be interrogated for serial ecu's
        /// </summary>
        /// <param name="port"></param>
        /// <param name="reacquire"></param>
        public Serial.SerialECUDevice AddSerialECUSearch(string port, bool reacquire, bool failifexists)
        {
            port = Serial.SerialDevice.NormaliseSerialPortName(port);
            // A name that normalises to null or empty is rejected with null, and nothing is added.
            if (port == null || port == "")
            {
                return null;
            }

            for (LinkedListNode<Device> node = DeviceBus.First; node != null; node = node.Next)
            {
                // Only SerialECUDevice entries, which this method adds, are compared as
                // duplicates here.
                if (node.Value is Serial.SerialECUDevice)
                {
                    if (((Serial.SerialDevice)node.Value).PortName == port)
                    {
                        // With failifexists true a duplicate gives null, so a null result then
                        // means either a bad port name or an existing entry.
                        if (failifexists == false)
                        {
                            return (Serial.SerialECUDevice)node.Value;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }
            Serial.SerialECUDevice ecu = new Serial.SerialECUDevice(this);
            ecu.PortName = port;
            // New entries start as Searching so the next pass probes them; Reacquire later chooses
            // Reacquiring over Acquired when the device identifies itself.
            ecu.Status = DeviceStatus.Searching;
            ecu.Reacquire = reacquire;
            DeviceBus.AddLast(ecu);
            return ecu;
        }

        /// <summary>
        /// Adds a usb class I/O channel to interrogation for compatible devices.
        /// USB Class defaults to standard bulk transfer comms channel.
        /// </summary>
        /// <param name="failifexists"></param>
        /// <returns></returns>
        public USB.USBDeviceBus AddUSBSearch(bool failifexists)
        {
            // Uses USBDevice.ActiveDriver as the USB class GUID.
            return AddUSBSearch(USB.USBDevice.ActiveDriver, failifexists);
        }

        /// <summary>
        /// Adds a usb class I/O channel to interrogation for compatible devices.
        /// </summary>
        /// <param name="usbclassguid"></param>
        /// <param name="failifexists"></param>
        /// <returns></returns>
        public USB.USBDeviceBus AddUSBSearch(Guid usbclassguid, bool failifexists)
        {
            for (LinkedListNode<Device> node = DeviceBus.First; node != null; node = node.Next)
            {
                // Matches the exact type, so a subclass of USBDeviceBus is never treated as a
                // duplicate, unlike the serial check above, which uses "is".
                if (node.Value.GetType() == typeof(USB.USBDeviceBus))
                {
                    if (((USB.USBDeviceBus)node.Value).USBClass == usbclassguid)
                    {
                        if (failifexists == false)
                        {
                            return (USB.USBDeviceBus)node.Value;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }
            USB.USBDeviceBus devusbbus = new USB.USBDeviceBus(this);
            devusbbus.USBClass = usbclassguid;
            // These subscriptions route the bus's status reports into this engine's events, and
            // its auto-search add and remove notices into the base class handlers below.
            devusbbus.NewSearchStatus += new NewSearchStatusHandler(usbbus_NewSearchStatus);
            devusbbus.AutoSearchAdded += new DeviceEventHandler(usbbus_AutoSearchAdded);
            devusbbus.AutoSearchRemoved += new DeviceEventHandler(usbbus_AutoSearchRemoved);
            DeviceBus.AddLast(devusbbus);
            return devusbbus;
        }

        /// <summary>
        /// Forwards the bus notice to the inherited OnAutoSearchDeviceAdded.
        /// </summary>
        void usbbus_AutoSearchAdded(Device dev)
        {
            OnAutoSearchDeviceAdded(dev);
        }

        void usbbus_AutoSearchRemoved(Device dev)
        {
            // Forwards the bus notice to the inherited OnAutoSearchDeviceRemoved.
            OnAutoSearchDeviceRemoved(dev);
        }

        /// <summary>
        /// Add a transmit and receive id pair to interogate a CAN bus for compatible devices.
        /// </summary>
        /// <param name="txid"></param>
        /// <param name="rxid"></param>
        /// <param name="reacquire"></param>
        /// <returns></returns>
        public bool AddAutoUSBCANSearch(uint txid, uint rxid, CANBaudRate speed, bool reacquire, bool failifexists)
        {
            // A duplicate needs the same transmit id, receive id and speed; the same id pair at
            // another speed becomes a separate record.
            for (LinkedListNode<EldaRix.IO.CAN.CANIdRecord> node = CANRequests.First; node != null; node = node.Next)
            {
                if (node.Value.TransmitId == txid && node.Value.RecieveId == rxid && node.Value.TargetSpeed == speed)
                {
                    // Returns true for an existing record when failifexists is false, so true does
                    // not mean a new record was added.
                    if (failifexists == false)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            EldaRix.IO.CAN.CANIdRecord rec = new EldaRix.IO.CAN.CANIdRecord();
            rec.SetIds(txid, rxid);
            rec.Reacquire = reacquire;
            rec.TargetSpeed = speed;
            // Records are not tied to any bus; every USB bus receives the whole list on each pass
            // through handleusbsearch.
            CANRequests.AddLast(rec);
            return true;

        }
        /// <summary>
        /// Converts RENTEVAN channel id's to transmit receive pairs.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="speed"></param>
        /// <param name="reacquire"></param>
        /// <returns></returns>
        public bool AddAutoUSBCANSearch(byte channel, CANBaudRate speed, bool reacquire, bool failifexists)
        {
            uint id1, id2;
            // A channel that RENTEVANChannelToCANIds rejects gives false, and no record is added.
            if (CAN.CANDevice.RENTEVANChannelToCANIds(channel, out id1, out id2) == false)
            {
                return false;
            }
            return AddAutoUSBCANSearch(id1, id2, speed, reacquire, failifexists);
        }




        #endregion

        #region Search Thread and Tools




        /// <summary>
        /// Starts the search thread for all added device interfaces.
        /// </summary>
        public void StartSearch()
        {
            // A running thread makes the call a no-op, so at most one loop is started from here.
            if (SearchThread != null)
            {
                return;
            }

            // In sync mode no thread is ever started; callers drive passes with SearchOnce
            // instead.
            if (InSyncMode)
            {
                return;
            }
            // LoopCounter restarts at zero for each new thread.
            LoopCounter = 0;
            SearchThread = new Thread(new ThreadStart(devicesearchloop));
            SearchThread.Name = "MCLIO-Search";
            // A background thread does not keep the process alive on exit.
            SearchThread.IsBackground = true;
            // A thread left by StopSearch may still be finishing its pass. Joining it first
            // (except from that thread itself, which would wait on itself forever) keeps two loops
            // from walking DeviceBus at once.
            if (m_stoppingthread != null && m_stoppingthread != Thread.CurrentThread)
            {
                m_stoppingthread.Join();
            }
            m_stoppingthread = null;
            // The flag is cleared only after the old thread has ended; clearing it earlier would
            // let that thread carry on looping alongside the new one.
            m_stopsearch = false;
            SearchThread.Start();
        }

        /// <summary>
        /// Returns true if the search thread is running.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                
                // Reflects only whether SearchThread is set: after StopSearch it reports false
                // even while the old thread is still finishing its pass.
                if (SearchThread == null)
                {
                    return false;
                }
                return true;

                
            }
        }


        /// <summary>
        /// Orders termination of the search thread.
        /// </summary>
        public void StopSearch()
        {
            if (SearchThread == null)
            {
                return;
            }
            // The volatile flag is read by the outer loop and by the per-device loop in
            // DeviceSearchProcedure, so a pass ends at the next device boundary.
            m_stopsearch = true;
            Console.WriteLine(String.Format("STOP SEARCH from {0}",System.Threading.Thread.CurrentThread.Name));
            // Waits at most 100 ms. A pass sleeps 50 to 250 ms per device and does port I/O, so it
            // can take longer; the thread is therefore kept in m_stoppingthread for the next
            // StartSearch to join.
            SearchThread.Join(100);
            m_stoppingthread = SearchThread;
            SearchThread = null;

        }

        public void SearchOnce()
        {
            // Does nothing while the thread runs. Between StopSearch and the next StartSearch
            // m_stopsearch stays true, so a pass run from here visits no devices.
            if (SearchThread != null)
            {
                return;
            }
            DeviceSearchProcedure();
        }

        /// <summary>
        /// Search Thread Main
        /// </summary>
        protected void devicesearchloop()
        {
            try
            {
                // Each iteration is one pass over DeviceBus; LoopCounter also counts a pass cut
                // short by a stop request.
                while (m_stopsearch == false)
                {
                    DeviceSearchProcedure();
                    LoopCounter++;
                    Console.WriteLine("SEARCH---");
                    
                }

            }
            catch (ThreadAbortException e)
            {
                Type t = e.GetType();
            }
            finally
            {
                // On exit every root device and its children are closed but not removed, so a
                // later StartSearch can probe the same entries again.
                for (LinkedListNode<Device> node = DeviceBus.First; node != null; node = node.Next)
                {
                    node.Value.CloseAndCloseChildren();
                }
            }
        }


        /// <summary>
        /// Explicitly does a search of all active devices.
        /// </summary>
        protected void DeviceSearchProcedure()
        {
            //check status of current Device Interfaces
            LinkedListNode<Device> node;
            // Gathers whether any device changed during the pass, so SearchStatusChanged fires at
            // most once per pass.
            bool busychange = false;
            // The node is advanced by hand at each branch, and the loop ends early once a stop is
            // requested, leaving later devices unvisited.
            for (node = DeviceBus.First; node != null && m_stopsearch == false; )
            {
                // Acquired and BootMode devices are not probed again; Reacquiring ones are, and
                // that is how a lost device is detected. The 250 ms sleep paces the loop even when
                // every device is settled.
                if (node.Value.Status == DeviceStatus.Acquired || node.Value.Status == DeviceStatus.BootMode)
                {
                    Thread.Sleep(250);
                    node = node.Next;
                    continue;
                }

                // Exact type match: only SerialECUDevice itself is probed here.
                if (node.Value.GetType() == typeof(Serial.SerialECUDevice))
                {
                    if (handleserialsearch((Serial.SerialECUDevice)node.Value) == true)
                    {
                        busychange = true;
                        // The event follows the new status: Acquired and Reacquiring both raise
                        // NewDeviceFound. Statuses such as Unknown or Echo set busychange but
                        // raise nothing. A Reacquiring device that stays Reacquiring returns
                        // false, so NewDeviceFound is not repeated each pass.
                        switch (node.Value.Status)
                        {
                            case DeviceStatus.Acquired:
                            case DeviceStatus.Reacquiring:
                                // Outside sync mode the handlers run on whichever thread runs the
                                // pass, which is the search thread when started by StartSearch.
                                if (InSyncMode == false)
                                {
                                    if (NewDeviceFound != null)
                                    {
                                        NewDeviceFound(node.Value);
                                    }
                                }
                                else
                                {
                                    PendingEvents.AddLast(new SyncEvent(EventType.NewDeviceFound, node.Value));
                                }
                                break;
                            case DeviceStatus.BootMode:
                                if (InSyncMode == false)
                                {
                                    if (NewBootDeviceFound != null)
                                    {
                                        NewBootDeviceFound(node.Value);
                                    }
                                }
                                else
                                {
                                    PendingEvents.AddLast(new SyncEvent(EventType.NewBootDeviceFound, node.Value));
                                }
                                break;
                            case DeviceStatus.Lost:
                                if (InSyncMode == false)
                                {
                                    if (DeviceLost != null)
                                    {
                                        DeviceLost(node.Value);
                                    }
                                }
                                else
                                {
                                    PendingEvents.AddLast(new SyncEvent(EventType.DeviceLost, node.Value));
                                }
                                break;

                        }
                    }
                }
                // USB bus status changes reach the events through usbbus_NewSearchStatus, not
                // through this switch.
                if (node.Value.GetType() == typeof(USB.USBDeviceBus))
                {
                    if (handleusbsearch((USB.USBDeviceBus)node.Value) == true)
                    {
                        busychange = true;
                    }

                }
                // A 50 ms pause between devices spreads the port traffic across the pass.
                Thread.Sleep(50);
                node = node.Next;

            }

            // SearchStatusChanged is raised directly even in sync mode; only the three device
            // events are queued.
            if (busychange == true && SearchStatusChanged != null)
            {
                SearchStatusChanged(this);
            }

        }



        /// <summary>
        /// Handles pinging for a device in a serial port and the setting of appropriate permissions
        /// </summary>
        /// <param name="dev">Device to be handled.</param>
        /// <returns>True if there was a port status change (that required a device list refresh).</returns>
        protected bool handleserialsearch(Serial.SerialECUDevice dev)
        {
            if (dev == null)
            {
                return false;
            }
            DeviceResult outcome;
            string result;
            string id;
            // The status before probing is kept so the result can report whether this probe
            // changed it.
            DeviceStatus prevstatus = dev.Status;

            //open the port
            //search for device

            if (dev.Open(4800) == false)
            {
                // A port that cannot be opened at 4800 baud becomes NoPort. The warning is logged
                // on every pass, but only the first failure reports a change.
                dev.SetStatus(DeviceStatus.NoPort);
                CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceSearchWarning, string.Format("Couldn't open port for serial ECU search: {0}", dev.GetFriendlyPortName(false)));
                if (dev.Status != prevstatus)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            // The identifier outcome decides every status below, and the port stays open until the
            // single Close at the end.
            outcome = dev.GetIdentifier(out id);
            if (outcome == DeviceResult.Success)
            {
                bool validdevcode = false;
                // A valid id is exactly 9 characters beginning with '#' and then '9' or '8'; for
                // example an id starting "#9" leads to Acquired or Reacquiring, and one starting
                // "#8" leads to BootMode.
                if (id.Length == 9 && id[0] == '#')
                {
                    if (id[1] == '9' || id[1] == '8')
                    {
                        validdevcode = true;
                    }
                }
                if (validdevcode == false)
                {
                    dev.SetStatus(DeviceStatus.Unknown);
                    CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceSearchWarning, string.Format("Invalid id returned for serial ECU search: {0} {1}", dev.GetFriendlyPortName(false), id));
                }
                else
                {
                    // Serial number and boot block are read only when the device is not already
                    // Reacquiring; their out values are not used here.
                    if (dev.Status != DeviceStatus.Reacquiring)
                    {
                        //populate with serial number and bootblock
                        dev.GetSerialNumber(out result);
                        dev.GetBootBlockIdentifier(out result);
                    }
                    dev.Function = DeviceFunction.ECU;

                    if (id[1] == '9')
                    {
                        // Entries with Reacquire set become Reacquiring, so they keep being probed
                        // on every pass instead of being skipped as Acquired.
                        dev.SetStatus(dev.Reacquire ? DeviceStatus.Reacquiring : DeviceStatus.Acquired);
                        CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceSearchNote, string.Format("Found Serial ECU {0} on port {1}", id, dev.GetFriendlyPortName(false)));
                    }
                    else
                    {
                        dev.SetStatus(DeviceStatus.BootMode);
                        CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceSearchNote, string.Format("Found Serial ECU in BOOT MODE {0} on port {1}", id, dev.GetFriendlyPortName(false)));
                    }
                }


            }
            else
            {
                // Failure outcomes are tested as flags in turn, and later matches overwrite
                // earlier ones: an outcome with both ShortResponse and PortBusy ends as PortBusy.
                // NoResponse is compared for equality, so it applies only when no other flag is
                // set.
                if (outcome == DeviceResult.NoResponse)
                {
                    dev.SetStatus(DeviceStatus.Searching);
                }
                if ((outcome & DeviceResult.ShortResponse) == DeviceResult.ShortResponse)
                {
                    dev.SetStatus(DeviceStatus.Unknown);
                    CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceSearchWarning, string.Format("Incomplete response for id, serial ECU search: {0}", dev.GetFriendlyPortName(false)));
                }
                if ((outcome & DeviceResult.Echo) == DeviceResult.Echo)
                {
                    dev.SetStatus(DeviceStatus.Echo);
                    CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceSearchWarning, string.Format("Echo recieved for id request, serial ECU search: {0}", dev.GetFriendlyPortName(false)));
                }

                if ((outcome & DeviceResult.InvalidResponse) == DeviceResult.InvalidResponse)
                {
                    dev.SetStatus(DeviceStatus.Unknown);
                    CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceSearchWarning, string.Format("Invalid response for id, serial ECU search: {0}", dev.GetFriendlyPortName(false)));
                }

                if ((outcome & DeviceResult.PortBusy) == DeviceResult.PortBusy)
                {
                    dev.SetStatus(DeviceStatus.PortBusy);
                    CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceSearchWarning, string.Format("Port busy during request for id, serial ECU search: {0}", dev.GetFriendlyPortName(false)));
                }
                if ((outcome & DeviceResult.PortStreaming) == DeviceResult.PortStreaming)
                {
                    dev.SetStatus(DeviceStatus.PortBusy);
                    CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceSearchWarning, string.Format("Request for id caused port to stream? {0}", dev.GetFriendlyPortName(false)));
                }


                // Any failure while the device was Reacquiring ends as Lost, overriding the
                // statuses set above; that change is what produces DeviceLost.
                if (prevstatus == DeviceStatus.Reacquiring)
                {
                    dev.SetStatus(DeviceStatus.Lost);
                    CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceSearchWarning, string.Format("Lost serial ECU during reacquire on port {0}", dev.GetFriendlyPortName(false)));
                }

            }

            // The port is closed after every probe, successful or not, so it is held only for the
            // length of one probe.
            dev.Close();
            if (dev.Status != prevstatus)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        protected bool handleusbsearch(USB.USBDeviceBus dev)
        {
            if (dev == null)
            {
                return false;
            }
            // The bus performs its own search against the whole CAN id list and reports whether
            // anything changed, which only sets busychange.
            return dev.DeviceSearchProcedure(CANRequests);
        }

        /// <summary>
        /// Maps a USB bus status report onto the same events as the serial path; oldstatus is not
        /// consulted, and statuses other than the four handled raise nothing.
        /// </summary>
        protected void usbbus_NewSearchStatus(Device dev, DeviceStatus oldstatus)
        {
            if (dev == null)
            {
                return;
            }
            switch (dev.Status)
            {
                case DeviceStatus.Acquired:
                case DeviceStatus.Reacquiring:

                    if (InSyncMode == false)
                    {
                        if (NewDeviceFound != null)
                        {
                            NewDeviceFound(dev);
                        }
                    }
                    else
                    {
                        PendingEvents.AddLast(new SyncEvent(EventType.NewDeviceFound, dev));
                    }
                    break;
                case DeviceStatus.BootMode:
                    if (InSyncMode == false)
                    {
                        if (NewBootDeviceFound != null)
                        {
                            NewBootDeviceFound(dev);
                        }
                    }
                    else
                    {
                        PendingEvents.AddLast(new SyncEvent(EventType.NewBootDeviceFound, dev));
                    }
                    break;
                case DeviceStatus.Lost:
                    if (InSyncMode == false)
                    {
                        if (DeviceLost != null)
                        {
                            DeviceLost(dev);
                        }
                    }
                    else
                    {
                        PendingEvents.AddLast(new SyncEvent(EventType.DeviceLost, dev));
                    }
                    break;

            }

        }
        #endregion


        #region Device tree queries, getters, and selectors

        /// <summary>
        /// Returns the first device of the specified type.
        /// </summary>
        /// <typeparam name="T">Type of device to search for.</typeparam>
        /// <returns>First device of type, null if not found.</returns>
        public T GetFirstDeviceOfType<T>()
            where T : Device
        {

               // Only root entries of DeviceBus are checked, by exact type, so asking for a base
               // type finds nothing unless an entry is exactly that type.
               for (LinkedListNode<Device> node = DeviceBus.First; node != null; node = node.Next)
                {
                    if (node.Value.GetType() == typeof(T))
                    {
                        return node.Value as T;
                    }
                }
            
            return null;
        }



        /// <summary>
        /// A null list is ignored; otherwise each root adds its own acquired descendants in
        /// DeviceBus order.
        /// </summary>
        public override void GetAllAcquiredChildren(LinkedList<Device> acquiredlist, bool includebootmode)
        {
            if (acquiredlist == null)
            {
                return;
            }
            for (LinkedListNode<Device> node = DeviceBus.First; node != null; node = node.Next)
            {
                node.Value.GetAllAcquiredChildren(acquiredlist, includebootmode);
            }
        }


        /// <summary>
        /// A null list is ignored; otherwise each root adds itself and its descendants as its own
        /// GetAllDevices does.
        /// </summary>
        public override void GetAllDevices(LinkedList<Device> list)
        {
            if (list == null)
            {
                return;
            }

            for (LinkedListNode<Device> node = DeviceBus.First; node != null; node = node.Next)
            {
                node.Value.GetAllDevices(list);
            }
        }

        /// <summary>
        /// Searches through the Acquired device populations and provides the serial ecu from the specified com port number, or null.
        /// </summary>
        /// <param name="nport"></param>
        /// <returns></returns>
        public Serial.SerialECUDevice GetAcquiredSerialECUDevice(int nport, bool includebootmode)
        {
            LinkedList<Device> acquired = new LinkedList<Device>();
            GetAllAcquiredChildren(acquired, includebootmode);
            IEnumerable<Serial.SerialECUDevice> serdevices = acquired.OfType<Serial.SerialECUDevice>();
            if (serdevices == null)
            {
                return null;
            }
            // Builds "COMn:" and normalises it, so for example nport 5 is compared in the same
            // form AddSerialECUSearch stored.
            string portname = Serial.SerialDevice.NormaliseSerialPortName(string.Format("COM{0}:", nport));
            IEnumerable<Serial.SerialECUDevice> ecudevs = serdevices.Where((e) =>
                {
                    return e.PortName == portname;
                });
            if (ecudevs == null)
            {
                return null;
            }
            // The first match in tree order is returned, or null when the port has no acquired
            // ECU.
            if (ecudevs.Count() == 0)
            {
                return null;
            }
            return ecudevs.First();
        }
        /// <summary>
        /// Searchs through the Aqcuired device populations and provides the specific ecu on the CAN bus or null.
        /// </summary>
        /// <param name="nchannel"></param>
        /// <returns></returns>
        public EldaRix.IO.CAN.MBECANDevice GetAcquiredCANECUDevice(int nchannel, CANBaudRate speed, bool includebootmode)
        {
            LinkedList<Device> acquired = new LinkedList<Device>();
            GetAllAcquiredChildren(acquired, includebootmode);
            IEnumerable<CAN.MBECANDevice> candevices = acquired.OfType<CAN.MBECANDevice>();
            if (candevices == null)
            {
                return null;
            }
            // The channel and speed are turned into a CANIdRecord, and each acquired MBECANDevice
            // is tested against it with MatchesCANRequest.
            CAN.CANIdRecord rec = CAN.CANIdRecord.GetRecordForMBECAN((byte)nchannel, speed);
            IEnumerable<CAN.MBECANDevice> ecudevs = candevices.Where((e) =>
            {
                return e.MatchesCANRequest(rec);
            });

            if (ecudevs == null)
            {
                return null;
            }
            if (ecudevs.Count() == 0)
            {
                return null;
            }
            return ecudevs.First();
        }
        /// <summary>
        /// Searches through the Acquired device population and provides the first USB ECU available or null.
        /// </summary>
        /// <returns></returns>
        public USB.MBEUSBDevice GetFirstAcquiredUSBDevice(bool includebootmode)
        {
            LinkedList<Device> acquired = new LinkedList<Device>();
            GetAllAcquiredChildren(acquired, includebootmode);
            IEnumerable<USB.MBEUSBDevice> usbdevices = acquired.OfType<USB.MBEUSBDevice>();

            if (usbdevices == null)
            {
                return null;
            }
            if (usbdevices.Count() == 0)
            {
                return null;
            }
            // Returns the first acquired MBEUSBDevice in tree order, whatever its Function.
            return usbdevices.First();
        }

        /// <summary>
        /// Searches through the Acquired device population and provides the first USB ECU available or null.
        /// </summary>
        /// <returns></returns>
        public USB.MBEUSBDevice GetFirstAcquiredUSBDeviceOrInterface(bool includebootmode, bool ecuOnly)
        {
            LinkedList<Device> acquired = new LinkedList<Device>();
            GetAllAcquiredChildren(acquired, includebootmode);
            IEnumerable<USB.MBEUSBDevice> devices = acquired.OfType<USB.MBEUSBDevice>();

            if (devices == null)
            {
                return null;
            }
            if (devices.Count() == 0)
            {
                return null;
            }
            // With ecuOnly false the first device is returned whatever its Function; with it true
            // only the first whose Function is ECU, or null if none.
            if (ecuOnly == false)
            {
                return devices.First();
            }
            else
            {
                foreach (USB.MBEUSBDevice dev in devices)
                {
                    if (ecuOnly == true)
                    {
                        if (dev.Function == DeviceFunction.ECU)
                        {
                            return dev;
                        }
                    }
                }
                return null;
            }
        }
        #endregion

        #region Nested Classes
        /// <summary>
        /// Pairs an event type with the device it concerns, so sync-mode callers can replay events
        /// taken from PendingEvents.
        /// </summary>
        public class SyncEvent
        {
            public EventType Type { get; protected set; }
            public Device Device { get; protected set; }

            public SyncEvent(EventType type, Device dev)
            {
                // A null device throws, so every queued event carries a device.
                if (dev == null)
                {
                    throw new ArgumentNullException("Device cannot be null.");
                }
                Type = type;
                Device = dev;
            }
        }

        /// <summary>
        /// None is never queued by this class; only the other three values are produced.
        /// </summary>
        public enum EventType
        {
            None = 0,
            NewDeviceFound,
            NewBootDeviceFound,
            DeviceLost
        }
        #endregion
    }


}
