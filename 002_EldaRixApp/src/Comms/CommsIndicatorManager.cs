/*
 * Turns the comms manager's state, the data manager's connected virtual ECUs and the current
 * project's device list into one indicator status plus a list of display messages. The constructor
 * needs both managers to exist and hooks four of their events, and each of those handlers just
 * calls Update. Update rebuilds Messages first and assigns Status last, so StatusUpdated listeners
 * always read messages that match the new status.
 */
using static CoreEvents;
using EldaRix.App.Data;
using EldaRix.IO;
using System;
using System.Collections.Generic;
using EldaRix.VirtualECUManagement;

namespace EldaRix.App.Comms
{
    public class CommsIndicatorManager
    {
        protected CommsIndicatorStatus m_status;
        public CommsIndicatorStatus Status
        {
            get
            {
                return m_status;
            }
            // The setter raises StatusUpdated on every assignment, even when the value is
            // unchanged, so each Update call notifies listeners once.
            protected set
            {
                m_status = value;
                if (this.StatusUpdated != null)
                    this.StatusUpdated();
            }
        }

        /// <summary>
        /// Update replaces this with a fresh list rather than clearing it, so a reference taken
        /// earlier keeps the old messages.
        /// </summary>
        public LinkedList<string> Messages { get; protected set; }

        public event CommonVoidDelegate StatusUpdated;

        /// <summary>
        /// Throws if the comms or data manager on the shared core has not been created yet, because
        /// their events are subscribed here; the data manager and comms manager must therefore be
        /// built before this class.
        /// </summary>
        public CommsIndicatorManager()
        {
            if (GarriNex.Core.Comms == null)
                throw new Exception("DataManager() - A CommsManager instance must be created before comms-indicator-manager.");

            if (GarriNex.Core.Data == null)
                throw new Exception("DataManager() - A DataManager instance must be created before comms-indicator-manager.");

            this.Messages = new LinkedList<string>();

            GarriNex.Core.Comms.StatusChange += new CommsStatusChangeDelegate(this.Comms_StatusChange);
            GarriNex.Core.Comms.HardwareStateChange += new CommonVoidDelegate(this.Comms_HardwareStateChange);
            GarriNex.Core.Data.VirtualECUReconnected += new DataManager.VirtualECUChangeDelegate(this.Data_VirtualECUReconnected);
            GarriNex.Core.Data.VirtualECUDisconnected += new DataManager.VirtualECUChangeDelegate(this.Data_VirtualECUDisconnected);
        }

        /// <summary>
        /// Recomputes the indicator from scratch and keeps no state between calls other than
        /// Messages and Status.
        /// </summary>
        public void Update()
        {
            LinkedList<VirtualECUDevice> connectedecus = GarriNex.Core.Data.ConnectedECUs;
            LinkedList<Device> connectingecus = GarriNex.Core.Comms.ECUDevices;
            // With a project open, only ECU devices not yet tied to that project count as still
            // connecting; without one, every ECU device the comms manager found counts.
            if (GarriNex.Core.Projects.HasCurrentProject)
            {
                connectingecus = GarriNex.Core.Projects.CurrentProject.GetDevicesNotConnectedToProject(GarriNex.Core.Comms.ECUDevices);
            }

            CommsIndicatorStatus displaystatus = CommsIndicatorStatus.None;
            switch (GarriNex.Core.Comms.Status)
            {
                case CommsManagerStatus.None: displaystatus = CommsIndicatorStatus.None; break;
                case CommsManagerStatus.Disabled: displaystatus = CommsIndicatorStatus.Disabled; break;
                // Stopped and Suspended are both shown as Suspended.
                case CommsManagerStatus.Stopped:
                case CommsManagerStatus.Suspended: displaystatus = CommsIndicatorStatus.Suspended; break;
                // Checked in priority order: any connected virtual ECU wins, then any connecting
                // device, then any interface, otherwise NoDevice. For example, zero connected ECUs
                // and two unconnected devices give Pending, with two lines that end in "...".
                case CommsManagerStatus.Active:
                    if (connectedecus.Count > 0)
                        displaystatus = CommsIndicatorStatus.Connected;
                    else if (connectingecus.Count > 0)
                        displaystatus = CommsIndicatorStatus.Pending;
                    else if (GarriNex.Core.Comms.Interfaces.Count > 0)
                        displaystatus = CommsIndicatorStatus.Interface;
                    else
                        displaystatus = CommsIndicatorStatus.NoDevice;
                    break;
            }

            this.Messages = new LinkedList<string>();
            switch (displaystatus)
            {
                case CommsIndicatorStatus.None: this.Messages.AddLast(GarriNex.GetText("Str_CommsIndicatorStatus_None")); break;
                case CommsIndicatorStatus.Disabled: this.Messages.AddLast(GarriNex.GetText("Str_CommsIndicatorStatus_Disabled")); break;
                case CommsIndicatorStatus.Suspended: this.Messages.AddLast(GarriNex.GetText("Str_CommsIndicatorStatus_Suspended")); break;
                case CommsIndicatorStatus.NoDevice:
                    {
                        this.Messages.AddLast(GarriNex.GetText("Str_CommsIndicatorStatus_NoDevice"));
                        this.addsearchmessages();
                        break;
                    }
                case CommsIndicatorStatus.Interface: this.addinterfaces(); break;
                case CommsIndicatorStatus.Pending: this.addpendingdevices(connectingecus); break;
                // Lists the connected ECU titles first and then the devices still connecting, so
                // one list can mix both kinds.
                case CommsIndicatorStatus.Connected:
                    {
                        this.addconnectedecus(connectedecus);
                        this.addpendingdevices(connectingecus);
                        break;
                    }
                default: break;
            }

            // Assigned only after Messages is complete, because the setter fires StatusUpdated
            // immediately.
            this.Status = displaystatus;
        }

        /// <summary>
        /// Adds one "searching on" line for each search entry the comms manager reports as
        /// currently Searching; it adds nothing when no search engine exists.
        /// </summary>
        protected void addsearchmessages()
        {
            LinkedList<Device> searches = GarriNex.Core.Comms.GetAllActiveSearches();
            for (LinkedListNode<Device> node = searches.First; node != null; node = node.Next)
            {
                String msg = string.Format("{0} {1}", GarriNex.GetText("Str_CommsIndicatorStatus_SearchingOn"), node.Value.GetFriendlyPortName(false));
                this.Messages.AddLast(msg);
            }
        }

        /// <summary>
        /// Builds one line per interface device from the CAN interface label, a linking word and
        /// the port's friendly name.
        /// </summary>
        protected void addinterfaces()
        {
            LinkedList<Device> interfaces = GarriNex.Core.Comms.Interfaces;
            for (LinkedListNode<Device> node = interfaces.First; node != null; node = node.Next)
            {
                String msg = string.Format("{0} {1} {2}",
                    GarriNex.GetText("Str_CommsIndicatorStatus_CANInterface"),
                    GarriNex.GetText("Str_CommsIndicatorStatus_OnLinkWord"),
                    node.Value.GetFriendlyPortName(false));
                this.Messages.AddLast(msg);
            }
        }

        /// <summary>
        /// A null list adds nothing; otherwise each device yields its current identifier followed
        /// by "...".
        /// </summary>
        protected void addpendingdevices(LinkedList<Device> devices)
        {
            if (devices == null)
                return;

            for (LinkedListNode<Device> node = devices.First; node != null; node = node.Next)
            {
                String msg = string.Format("{0}...", node.Value.GetCurrentIdentifier());
                this.Messages.AddLast(msg);
            }
        }

        protected void addconnectedecus(LinkedList<VirtualECUDevice> connectedecus)
        {
            if (connectedecus == null)
                return;

            for (LinkedListNode<VirtualECUDevice> node = connectedecus.First; node != null; node = node.Next)
            {
                this.Messages.AddLast(GarriNex.Core.GetVirtualECUTitle(node.Value, false));
            }
        }

        /// <summary>
        /// All four event handlers ignore their arguments and rebuild the whole indicator.
        /// </summary>
        void Comms_StatusChange(CommsManagerStatus newstatus)
        {
            this.Update();
        }

        void Comms_HardwareStateChange()
        {
            this.Update();
        }

        void Data_VirtualECUDisconnected(VirtualECU vecu)
        {
            this.Update();
        }

        void Data_VirtualECUReconnected(VirtualECU vecu)
        {
            this.Update();
        }
    }
}
