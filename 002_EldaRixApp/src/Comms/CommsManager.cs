/*
 * Runs device discovery from a CommunicationSettings object and keeps three device lists (ECU
 * devices, interfaces and boot-mode devices), raising specific events and a general
 * HardwareStateChange whenever they change. Start stops any earlier run and builds a
 * DeviceSearchEngine with one entry per enabled serial port, the USB search and each enabled CAN
 * channel; it falls back to Disabled when nothing was added. The constructor and Start both select
 * multi-CAN mode. In that mode the data manager drives communication and raises SyncSearchEvent,
 * and Data_SyncSearchEvent drains the engine's queued events into the device lists before
 * restarting comms. The other mode wires the engine's events directly and marshals them through
 * the core's Invoke calls.
 */
using static CoreEvents;
using EldaRix.App.Data;
using EldaRix.App.Settings;
using EldaRix.IO;
using EldaRix.IO.CAN;
using EldaRix.IO.Serial;
using EldaRix.IO.USB;
using System;
using System.Collections.Generic;
using System.Linq;
using EldaRix.VirtualECUManagement;

namespace EldaRix.App.Comms
{
    public class CommsManager
    {
        #region Properties

        protected CommsManagerStatus m_status;

        public CommsManagerStatus Status
        {
            get { return m_status; }
            // Setting Status always raises StatusChange with the new value, even when it equals
            // the old one; the indicator manager rebuilds its display from this event.
            protected set
            {
                m_status = value;
                if (this.StatusChange != null)
                    this.StatusChange(value);
            }
        }

        public CommunicationSettings Settings { get; protected set; }

        /// <summary>
        /// Holds devices classed as ECUs, which includes CAN interfaces when
        /// ConnectInterfacesAsECUs is set; Stop replaces it with a new list.
        /// </summary>
        public LinkedList<Device> ECUDevices { get; protected set; }

        public LinkedList<Device> BootModeDevices { get; protected set; }

        public LinkedList<Device> Interfaces { get; protected set; }

        #endregion

        #region Events

        public event CommsStatusChangeDelegate StatusChange;

        public event DeviceEventHandler NewECUDeviceDetected;

        public event DeviceEventHandler NewInterfaceDeviceDetected;

        public event DeviceEventHandler NewDeviceInBootModeDetected;

        public event DeviceEventHandler DeviceRemoved;

        /// <summary>
        /// Raised with no arguments after any change to the device lists; listeners re-read the
        /// lists themselves.
        /// </summary>
        public event CommonVoidDelegate HardwareStateChange;

        protected void NotifyHardwareStateChange()
        {
            if (this.HardwareStateChange != null)
                this.HardwareStateChange();
        }

        #endregion

        #region

        /// <summary>
        /// Needs the data manager to exist, since its RealtimeLost event is subscribed here.
        /// </summary>
        public CommsManager()
        {
            if (GarriNex.Core.Data == null)
                throw new Exception("CommsManager() - You must create a Data-Manager object before creating Comms-Manager.");
            this.ECUDevices = new LinkedList<Device>();
            this.Interfaces = new LinkedList<Device>();
            this.BootModeDevices = new LinkedList<Device>();
            m_ismultican = true;

            GarriNex.Core.Data.RealtimeLost += new RealtimeLostHandler(this.Data_RealtimeLost);
        }

        /// <summary>
        /// Null whenever comms is not running; Stop, SyncSearch, HasPendingEvents and
        /// GetAllActiveSearches treat null as "no run in progress".
        /// </summary>
        protected DeviceSearchEngine m_searchengine;

        protected bool m_ismultican;

        /// <summary>
        /// Calls Stop first so a previous engine and its sync handler are released before a new
        /// engine is built. A null settings object leaves comms Disabled without storing it, so
        /// Settings keeps its previous value.
        /// </summary>
        public void Start(CommunicationSettings settings)
        {
            this.Stop();
            if (settings == null)
            {
                this.Status = CommsManagerStatus.Disabled;
                return;
            }

            //collect search elements
            m_ismultican = true;

            bool searchadded;
            // align is the inverse of the multi-CAN flag, so with m_ismultican true every search
            // below is added with align false.
            bool align = (m_ismultican ? (false) : (true));
            searchadded = false;

            //create finder
            this.Settings = settings;
            m_searchengine = new DeviceSearchEngine(m_ismultican);

            if (this.Settings.HasSerialCommsActiveSearch)
            {
                for (LinkedListNode<SerialPortSettings> node = this.Settings.SerialPorts.First; node != null; node = node.Next)
                {
                    if (node.Value.IsEnabled)
                    {
                        m_searchengine.AddSerialECUSearch(node.Value.Name, align, false);
                        searchadded = true;
                    }
                }

            }

            if (this.Settings.HasUSBCommsActiveSearch)
            {
                m_searchengine.AddUSBSearch(false);
                searchadded = true;
            }

            if (this.Settings.HasCANCommsActiveSearch)
            {
                for (LinkedListNode<CANChannelSettings> node = this.Settings.CANChannels.First; node != null; node = node.Next)
                {
                    if (node.Value.IsEnabled)
                    {
                        // The channel number is narrowed to a byte for the search engine.
                        m_searchengine.AddAutoUSBCANSearch((byte)node.Value.StandardCANChannel, node.Value.DeviceBaudRate, align, false);
                        searchadded = true;
                    }
                }
            }

            // If no enabled port, USB search or channel was added, there is nothing to look for,
            // so the engine is dropped and Status becomes Disabled instead of Active.
            if (!searchadded)
            {
                m_searchengine = null;
                this.Status = CommsManagerStatus.Disabled;
                return;
            }

            // In multi-CAN mode the engine's events are not subscribed; results are read from its
            // PendingEvents queue when the data manager raises SyncSearchEvent.
            if (!m_ismultican)
            {
                //hook up events
                m_searchengine.NewDeviceFound += new DeviceEventHandler(this.m_searchengine_NewDeviceFound);
                m_searchengine.NewBootDeviceFound += new DeviceEventHandler(this.m_searchengine_NewBootDeviceFound);
                m_searchengine.DeviceLost += new DeviceEventHandler(m_searchengine_DeviceLost);
                m_searchengine.AutoSearchAdded += new DeviceEventHandler(m_searchengine_AutoSearchAdded);
                m_searchengine.AutoSearchRemoved += new DeviceEventHandler(m_searchengine_AutoSearchRemoved);
                //start search
                m_searchengine.StartSearch();
            }
            else
            {
                // multi-can multithreaded searches
                GarriNex.Core.Data.SyncSearchEvent += new Action(this.Data_SyncSearchEvent);
                GarriNex.Core.Data.StartComms();
            }

            this.Status = CommsManagerStatus.Active;
        }

        /// <summary>
        /// Does nothing when no engine exists, so a Disabled status is left as it is. Status
        /// becomes Stopped before searching halts, and the device lists are then replaced with
        /// empty ones without raising DeviceRemoved for each device.
        /// </summary>
        public void Stop()
        {
            if (m_searchengine == null)
                return;

            this.Status = CommsManagerStatus.Stopped;
            if (!m_ismultican)
                m_searchengine.StopSearch();
            else
                GarriNex.Core.Data.StopComms();
            // Start subscribes the sync handler again, so it is taken off here.
            GarriNex.Core.Data.SyncSearchEvent -= new Action(this.Data_SyncSearchEvent);
            m_searchengine = null;
            this.ECUDevices = new LinkedList<Device>();
            this.BootModeDevices = new LinkedList<Device>();
            this.Interfaces = new LinkedList<Device>();
        }

        /// <summary>
        /// Acts only when Active; unlike Stop, it keeps the engine and the device lists so Resume
        /// can continue.
        /// </summary>
        public void Suspend()
        {
            if (this.Status != CommsManagerStatus.Active)
                return;
            if (!m_ismultican)
                m_searchengine.StopSearch();
            else
                GarriNex.Core.Data.StopComms();
            this.Status = CommsManagerStatus.Suspended;
        }

        /// <summary>
        /// Runs a single search pass, but only in multi-CAN mode and only when an engine exists
        /// that is not already running.
        /// </summary>
        public void SyncSearch()
        {
            if (m_searchengine != null && !m_searchengine.IsRunning && m_ismultican)
                m_searchengine.SearchOnce();
        }

        /// <summary>
        /// True only when an engine exists, multi-CAN mode is on and at least one queued event is
        /// waiting.
        /// </summary>
        public bool HasPendingEvents
        {
            get
            {
                if (m_searchengine == null)
                    return false;
                if (!m_ismultican)
                    return false;

                if (m_searchengine.PendingEvents.Count > 0)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// From Stopped it runs Start again with the stored settings; from Suspended it restarts
        /// the same engine or comms; any other status is ignored.
        /// </summary>
        public void Resume()
        {
            if (this.Status == CommsManagerStatus.Stopped)
            {
                this.Start(this.Settings);
                return;
            }

            if (this.Status != CommsManagerStatus.Suspended)
                return;
            if (!m_ismultican)
                m_searchengine.StartSearch();
            else
                GarriNex.Core.Data.StartComms();
            this.Status = CommsManagerStatus.Active;
        }

        /// <summary>
        /// Refuses to run while Active or Suspended, and clears only the ECU and interface lists,
        /// without raising events.
        /// </summary>
        public void ClearAllDevices()
        {
            if (this.Status == CommsManagerStatus.Active || this.Status == CommsManagerStatus.Suspended)
                throw new Exception("ClearAllDevices() called with active comms.");
            this.ECUDevices.Clear();
            this.Interfaces.Clear();
        }

        void m_searchengine_AutoSearchRemoved(Device dev)
        {
            GarriNex.Invoke(new DeviceEventHandler(this.AutoSearchRemoved), new object[] { dev });
        }

        void m_searchengine_AutoSearchAdded(Device dev)
        {
            GarriNex.Invoke(new DeviceEventHandler(this.AutoSearchAdded), new object[] { dev });
        }

        /// <summary>
        /// Lost devices are posted with BeginInvoke, whereas the other engine events go through
        /// Invoke.
        /// </summary>
        void m_searchengine_DeviceLost(Device dev)
        {
            GarriNex.BeginInvoke(new DeviceEventHandler(this.DeviceLost), new object[] { dev });
        }

        void m_searchengine_NewBootDeviceFound(Device dev)
        {
            GarriNex.Invoke(new DeviceEventHandler(this.DeviceInBootMode), new object[] { dev });
        }

        void m_searchengine_NewDeviceFound(Device dev)
        {
            GarriNex.Invoke(new DeviceEventHandler(this.DeviceFound), new object[] { dev });
        }

        /// <summary>
        /// A realtime loss on an ECU system is treated as losing that system's primary device.
        /// </summary>
        void Data_RealtimeLost(ECUSystem ecu)
        {
            if (ecu == null)
                return;
            this.DeviceLost(ecu.GetPrimaryDevice());
        }

        /// <summary>
        /// With no engine or an empty queue this only restarts comms. Otherwise it handles each
        /// queued event in order, clears the queue and restarts comms.
        /// </summary>
        private void Data_SyncSearchEvent()
        {
            if (m_searchengine == null)
            {
                GarriNex.Core.Data.StartComms();
                return;
            }
            if (m_searchengine.PendingEvents.Count == 0)
            {
                m_searchengine.ClearPendingEvents();
                GarriNex.Core.Data.StartComms();
                return;
            }

            System.Console.WriteLine("data_syncsearceevnt()");
            for (LinkedListNode<DeviceSearchEngine.SyncEvent> node = m_searchengine.PendingEvents.First; node != null; node = node.Next)
            {
                switch (node.Value.Type)
                {
                    case DeviceSearchEngine.EventType.NewDeviceFound:
                        {
                            System.Console.WriteLine("data_syncsearceevnt() - new device");
                            m_searchengine_NewDeviceFound(node.Value.Device);
                            break;
                        }
                    case DeviceSearchEngine.EventType.NewBootDeviceFound: m_searchengine_NewBootDeviceFound(node.Value.Device); break;
                    // DeviceLost is called directly here rather than through BeginInvoke.
                    case DeviceSearchEngine.EventType.DeviceLost: this.DeviceLost(node.Value.Device); break;
                    default: break;
                }

                // On shutdown the loop stops at once, leaving the queue uncleared and comms not
                // restarted.
                if (GarriNex.Core.IsShutdown)
                    return;
            }

            m_searchengine.ClearPendingEvents();
            GarriNex.Core.Data.StartComms();
        }

        #endregion

        #region Device handling

        /// <summary>
        /// A device found again after boot mode is first taken off the boot list. The Contains
        /// check ignores duplicates, so the found events and HardwareStateChange fire once per
        /// device.
        /// </summary>
        protected void DeviceFound(Device dev)
        {
            this.BootModeDevices.Remove(dev);

            bool align = isecutypedevice(dev);
            LinkedList<Device> t = (align ? (this.ECUDevices) : (this.Interfaces));
            if (!t.Contains(dev))
            {
                t.AddLast(dev);
                if (align)
                {
                    Log.Add(CommonEventType.DeviceSearchNote, "ECU-TYPE DEVICE FOUND!");
                    if (this.NewECUDeviceDetected != null)
                        this.NewECUDeviceDetected(dev);
                }
                else
                {
                    Log.Add(CommonEventType.DeviceSearchNote, "INTERFACE-TYPE DEVICE FOUND!");
                    if (this.NewInterfaceDeviceDetected != null)
                        this.NewInterfaceDeviceDetected(dev);
                }
                this.NotifyHardwareStateChange();
            }
        }

        /// <summary>
        /// A null device is classed as not an ECU. A device with the CANInterface flag counts as an
        /// ECU only when ConnectInterfacesAsECUs is true, and every other device counts as an ECU.
        /// </summary>
        protected bool isecutypedevice(Device dev)
        {
            if (dev == null)
                return false;

            if ((dev.Function & DeviceFunction.CANInterface) == DeviceFunction.CANInterface
                && this.Settings.ConnectInterfacesAsECUs == false)
                return false;

            return true;
        }

        /// <summary>
        /// A device already in boot mode is ignored. One that was listed as an ECU is first handled
        /// as lost, so DeviceRemoved fires before NewDeviceInBootModeDetected.
        /// </summary>
        protected void DeviceInBootMode(Device dev)
        {
            if (this.BootModeDevices.Contains(dev))
                return;
            if (this.ECUDevices.Contains(dev))
                this.DeviceLost(dev);

            Log.Add(CommonEventType.DeviceSearchNote, "DEVICE IN BOOT RECOVERY MODE FOUND!");
            this.BootModeDevices.AddLast(dev);

            if (this.NewDeviceInBootModeDetected != null)
                this.NewDeviceInBootModeDetected(dev);

            this.NotifyHardwareStateChange();
        }

        protected void AutoSearchAdded(Device dev)
        {
            //no impl
        }

        protected void AutoSearchRemoved(Device dev)
        {
            //no impl
        }

        /// <summary>
        /// Removes the device from all three lists and raises DeviceRemoved and HardwareStateChange
        /// even when the device was in none of them.
        /// </summary>
        protected void DeviceLost(Device dev)
        {
            this.ECUDevices.Remove(dev);
            this.Interfaces.Remove(dev);
            this.BootModeDevices.Remove(dev);

            if (this.DeviceRemoved != null)
                this.DeviceRemoved(dev);

            this.NotifyHardwareStateChange();
        }

        /// <summary>
        /// Null and USB devices are ignored. For any other device, comms is stopped and the
        /// matching serial port or CAN channel setting is switched off. Comms is not restarted
        /// here, so a later Start or Resume picks up the changed settings.
        /// </summary>
        public void DisableDevicePort(Device dev)
        {
            if (dev == null)
                return;

            if (dev is USBDevice)
                return;

            this.Stop();

            if (dev is SerialDevice)
            {
                SerialDevice serial = dev as SerialDevice;
                SerialPortSettings port = this.Settings.GetSerialPortSettings(serial.PortName);
                if (port != null)
                    port.IsEnabled = false;
            }

            if (dev is CANDevice)
            {
                CANDevice can = dev as CANDevice;
                CANChannelSettings channel = this.Settings.GetCANChannelSettings(can.Request);
                if (channel != null)
                    channel.IsEnabled = false;
            }
        }

        /// <summary>
        /// Collects every device known to the engine and keeps only those whose status is
        /// Searching.
        /// </summary>
        public LinkedList<Device> GetAllActiveSearches()
        {
            LinkedList<Device> result = new LinkedList<Device>();
            if (m_searchengine == null)
                return result;

            LinkedList<Device> allchildren = new LinkedList<Device>();
            m_searchengine.GetAllDevices(allchildren);

            // Only search entries whose status is Searching are returned. Without an engine the
            // result is an empty list.
            foreach (Device d in allchildren)
                if (d.Status == DeviceStatus.Searching)
                    result.AddLast(d);

            return result;
        }

        #endregion

    }
}
