using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using EldaRix.EC3;
using EldaRix.IO;
using EldaRix.Identifiers;
using EldaRix.VirtualECUManagement;

namespace EldaRix.App.Data
{
    /// <summary>
    /// A class for managing devices and realtime communications within the core library framework
    /// </summary>
    public class DataManager : IVirtualECUServer
    {
        #region VIRTUAL ECU CHANGED EVENTS
        /// <summary>
        /// Delegate used for the event-based notification of changes withint the VirtualECU list
        /// </summary>
        /// <param name="vecu">The virtual ECU affected by the list change</param>
        public delegate void VirtualECUChangeDelegate(VirtualECU vecu);


        /// <summary>
        /// Each raiser checks for subscribers and then invokes the event. A subscriber removed on
        /// another thread between the check and the call could make the invoke throw.
        /// </summary>
        public event VirtualECUChangeDelegate VirtualECUAdded;
        protected void OnVirtualECUAdded(VirtualECU vecu)
        {
            if (VirtualECUAdded != null)
            {
                VirtualECUAdded(vecu);
            }
        }
        public event VirtualECUChangeDelegate VirtualECUDisconnected;
        protected void OnVirtualECUDisconnected(VirtualECU vecu)
        {
            if (VirtualECUDisconnected != null)
            {
                VirtualECUDisconnected(vecu);
            }
        }
        public event VirtualECUChangeDelegate VirtualECUReconnected;
        protected void OnVirtualECUReconnected(VirtualECU vecu)
        {
            if (VirtualECUReconnected != null)
            {
                VirtualECUReconnected(vecu);
            }
        }
        public event VirtualECUChangeDelegate VirtualECURemoved;
        protected void OnVirtualECURemoved(VirtualECU vecu)
        {
            if (VirtualECURemoved != null)
            {
                VirtualECURemoved(vecu);
            }
        } 
        #endregion

        /// <summary>
        /// Event raised should a devices realtime comms be lost
        /// </summary>
        public event RealtimeLostHandler RealtimeLost;
        /// <summary>
        /// Event raised should a device be discovered when the comms start as a result of a sync search 
        /// </summary>
        public event Action SyncSearchEvent;

        #region INTERNAL FIELDS

        /// <summary>
        /// A list of VirtualECU objects maintained by the data manager
        /// </summary>
        protected LinkedList<VirtualECU> m_virtualecus;

        /// <summary>
        /// A list of live ECUs running realtime comms
        /// </summary>
        protected LinkedList<VirtualECUDevice> m_livelist;

        /// <summary>
        /// A flag simply indicating that the realtime comms should be aborted (as soon as possible)
        /// </summary>
        protected volatile bool m_cancelcomms;

        /// <summary>
        /// An explicit thread  monitoring the comms
        /// </summary>
        protected Thread m_commsthread; 

        /// <summary>
        /// The ECU whose realtime comms were lost, if any
        /// </summary>
        private ECUSystem m_lostecu;
        #endregion

        #region CONSTRUCTION
        /// <summary>
        /// Constructor for new datamanager objects
        /// </summary>
        public DataManager()
        {
            m_virtualecus = new LinkedList<VirtualECU>();
            m_livelist = new LinkedList<VirtualECUDevice>();
        }
        #endregion

        #region INTERFACE METHODS
        public VirtualECU GetVirtualECU(string key, VirtualECUType type)
        {
            switch (type)
            {
                case VirtualECUType.ECU:
                    return GarriNex.Core.Projects.GetCurrentProjectECUDevice(key);
                    
                case VirtualECUType.BinaryFile:
                case VirtualECUType.ProjectDataBoxFile:
                    // For file types, the first file-based unit whose path matches the key is
                    // returned, or null if none matches. ECU keys are looked up in the current
                    // project instead of this list.
                    IEnumerable<VirtualECUFileBase> matches = from e in m_virtualecus.OfType<VirtualECUFileBase>().Cast<VirtualECUFileBase>()
                            where e.MatchesPath(key)
                            select e;
                    if (matches.Count() == 0) return null;
                    return matches.First();
                    
                default:
                    return null;
            }
        }
        #endregion

        #region VIRTUAL ECU MANAGEMENT
        /// <summary>
        /// Creates a VirtualECUDevice from a template and maintains it within the virtual ECU list
        /// </summary>
        /// <param name="template">The template for the virtual ECU</param>
        /// <returns>The virtual ECU entry</returns>
        public VirtualECUDevice CreateVirtualECUDevice(Ec3Document template)
        {
            if (template == null) return null;

            // The handler is attached before the unit is added and before the added event is
            // raised, so subscribers always see a unit that is already wired up.
            VirtualECUDevice vecud = new VirtualECUDevice(template);
            vecud.NameServer = GarriNex.Core;
            vecud.RealtimeLost += new RealtimeLostHandler(DataManager_RealtimeLost);
            m_virtualecus.AddLast(vecud);
            OnVirtualECUAdded(vecud);

            return vecud;
        }

        /// <summary>
        /// Removes all virtual ECUs from the internally maintainedlist
        /// </summary>
        public void RemoveAllVirtualECUs()
        {
            // Every unit is disconnected softly, and no removed events are raised, because notify
            // is false. The list is then replaced as well, which also drops anything added by a
            // callback during the walk.
            for (LinkedListNode<VirtualECU> vecuNode = m_virtualecus.First; (vecuNode != null); ) {
                LinkedListNode<VirtualECU> localNext = vecuNode.Next;
                RemoveVirtualECU(vecuNode.Value, false);
                vecuNode = localNext;
            }
            m_virtualecus = new LinkedList<VirtualECU>();
        }

        /// <summary>
        /// Removes a virtual ECU from the internally maintained list
        /// </summary>
        /// <param name="vecu">The virtual ECU to remove</param>
        /// <returns>True if the virtual ECU was found and removed otherwise false</returns>
        public bool RemoveVirtualECU(VirtualECU vecu, bool notify)
        {
            if (vecu == null) return false;

            // Contains and Remove each do a linear search, so removal costs O(n). Only the first
            // occurrence of a duplicate is removed.
            if (m_virtualecus.Contains(vecu))
            {
                m_virtualecus.Remove(vecu);

                if (vecu is VirtualECUDevice)
                {
                    VirtualECUDevice vecud = vecu as VirtualECUDevice;
                    // The disconnect is soft, so the physical link to the device stays open.
                    vecud.Disconnect(false);
                }

                if (notify)
                {
                    OnVirtualECURemoved(vecu);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Re-connects a disconnected virtual ECU device
        /// </summary>
        /// <param name="vecu">The virtual ECU object to re-connect</param>
        /// <param name="dev">The device on which it is to be connected (normally the device it was originally connected on)</param>
        /// <returns>True if the connection succeeded, otherwise false</returns>
        public bool ReconnectVirtualECUDevice(VirtualECUDevice vecu, Device dev)
        {         
            if ((vecu == null) || (dev == null)) return false;

            // Only units held in this list can be reconnected. The reconnected event is raised
            // only when Connect succeeds.
            if (!m_virtualecus.Contains(vecu)) return false;

            if (!vecu.Connect(dev, GarriNex.Core.Settings.ChecksumlessDataExpiryTime)) return false;

            OnVirtualECUReconnected(vecu);
            return true;
        }

        /// <summary>
        /// Disconnects all VirtualECU objects that are connected to a device
        /// </summary>
        /// <returns>True if disconnection occurred for at least one VirtualECU, otherwise false</returns>
        public bool DisconnectAllDevices()
        {
            bool disconnected = false;

            // The next node is saved before the body runs because the current node may be removed
            // from m_virtualecus. A removed node's Next is null, so reading it afterwards would
            // stop the walk early.
            for (LinkedListNode<VirtualECU> vecuNode = m_virtualecus.First; (vecuNode != null); ) {
                LinkedListNode<VirtualECU> localNext = vecuNode.Next;

                if (vecuNode.Value is VirtualECUDevice) {
                    VirtualECUDevice vecud = vecuNode.Value as VirtualECUDevice;
                    vecud.Disconnect(false);
                    disconnected = true;

                    // Units with no template are dropped from the list entirely, while templated
                    // units stay in it and are only reported as disconnected.
                    if (!vecud.HasTemplate) {
                        m_virtualecus.Remove(vecud);
                        OnVirtualECURemoved(vecud);
                    } else {
                        OnVirtualECUDisconnected(vecud);
                    }
                }

                vecuNode = localNext;
            }

            return disconnected;
        }

        /// <summary>
        /// Gets a list of all VirtualECU's that have connected via a given device
        /// </summary>
        /// <param name="dev">The device to search (by reference) for</param>
        /// <returns>A list of all the VirtualECU objects that depend on the supplied device</returns>
        public LinkedList<VirtualECU> GetVirtualECUsUsingDevice(Device dev)
        {
            LinkedListNode<VirtualECU> vecuNode;
            LinkedList<VirtualECU> result = new LinkedList<VirtualECU>();

            for (vecuNode = m_virtualecus.First; (vecuNode!=null); vecuNode=vecuNode.Next)
            {
                if (vecuNode.Value is VirtualECUDevice) 
                {
                    VirtualECUDevice vecud = vecuNode.Value as VirtualECUDevice;

                    if (vecud.DependsOnDevice(dev))
                    {
                        result.AddLast(vecud);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Disconnects a list of VirtualECU's from the ECU's underlying device
        /// </summary>
        /// <param name="vecus">List of VirtualECU objects to disconnect</param>
        /// <param name="harddisconnect">True to disconnect the physical connection to the device</param>
        /// <returns>True if disconnection occurred for at least one VirtualECU, otherwise false</returns>
        public bool DisconnectVirtualECUs(LinkedList<VirtualECU> vecus, bool harddisconnect)
        {
            // Throws if vecus is null. An empty list returns false without doing anything.
            if (vecus.Count == 0) return false;

            bool disconnected = false;

            for (LinkedListNode<VirtualECU> vecuNode = vecus.First; (vecuNode != null); vecuNode=vecuNode.Next)
            {
                if (vecuNode.Value is VirtualECUDevice)
                {
                    VirtualECUDevice vecud = vecuNode.Value as VirtualECUDevice;
                    vecud.Disconnect(harddisconnect);
                    disconnected = true;
                    // m_virtualecus.Remove does nothing if the unit is not in the list, but the
                    // removed event is still raised.
                    if (!vecud.HasTemplate)
                    {
                        m_virtualecus.Remove(vecud);
                        OnVirtualECURemoved(vecud);
                    }
                    else
                    {
                        OnVirtualECUDisconnected(vecud);
                    }
                }
            }

            return disconnected;
        }


        /// <summary>
        /// Disconnects all VirtualECu's associated with a given device
        /// </summary>
        /// <param name="dev">The device to search by reference for</param>
        /// <param name="harddisconnect">True to disconnect the pyhsical connection to the device</param>
        /// <returns>True if one or more VirutalECU was disconnected, otherise false</returns>
        public bool DisconnectVirtualECUsUsingDevice(Device dev, bool harddisconnect)
        {
            LinkedList<VirtualECU> vecus = GetVirtualECUsUsingDevice(dev);
            return DisconnectVirtualECUs(vecus, harddisconnect);
        }

        /// <summary>
        /// Gets the list of ECUs that are actively connected, via a device, to an object in the 
        /// virtual ECU list
        /// </summary>
        public LinkedList<VirtualECUDevice> ConnectedECUs
        {
            get
            {
                // Builds a new list on every access, so callers can change it without affecting
                // m_virtualecus.
                return new LinkedList<VirtualECUDevice>(
                    from e in (m_virtualecus.OfType<VirtualECUDevice>())
                    where e.IsConnected
                    select e);
            }
        }

        /// <summary>
        /// Will return a VirtualECUDevice with the unique identification infomation supplied, 
        /// that maybe or may not be connected to a device
        /// </summary>
        /// <param name="identifier">The identifier</param>
        /// <param name="serialnumber">The serial number</param>
        /// <returns>The desired VirtualECUDevice object, if present, otherwise null</returns>
        public VirtualECUDevice GetVirtualECUDeviceFromUniqueId(DeviceClassIdentifier identifier, int serialnumber)
        {
            // A negative serial number never matches, and it returns null without searching. When
            // several units match, the first in list order is returned.
            if ((identifier == null) || (serialnumber < 0)) return null;

            for (LinkedListNode<VirtualECU> vecuNode=m_virtualecus.First; (vecuNode != null); vecuNode=vecuNode.Next) 
            {
                if (vecuNode.Value is VirtualECUDevice)
                {
                    VirtualECUDevice vecud = vecuNode.Value as VirtualECUDevice;
                    // HasUniqueIdentification is tested first, so Identifier and SerialNumber are
                    // only read on units that report an identity.
                    if ( vecud.HasUniqueIdentification &&
                         vecud.Identifier.IsEqual(identifier) && (vecud.SerialNumber == serialnumber))
                    {
                        return vecud;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Re-templates a virtual ECU with the new template supplied. This normal will cause a 
        /// realtime comms restart event
        /// </summary>
        /// <param name="vecud">The virtual ECU entry to re-template</param>
        /// <param name="template">The new template to give it</param>
        /// <returns>True if successful, otherwise false</returns>
        public bool ReTemplateVirtualECU(VirtualECUDevice vecud, Ec3Document template)
        {
            if ((vecud == null) || (template == null)) return false;

            if (vecud.SetTemplate(template))
            {
                return true;
            }
            return false;
        }
        #endregion

        #region COMMS MANAGEMENT
        /// <summary>
        /// A delegate used to invoke a realtime loss on the UI thread
        /// </summary>
        /// <param name="ecu">The ECU that was lost</param>
        private delegate void realtimelossdelegate(ECUSystem ecu);

        /// <summary>
        /// Starts a new thread running realtime calls with all devices that are actively connected
        /// </summary>
        protected void startcomms()
        {
            foreach (VirtualECUDevice vecud in m_livelist)
            {
                vecud.StartRealtime(true);
            }

            // Realtime is started on every live unit before the thread exists, so the first pass
            // of the loop finds them all running. The cancel flag is cleared before Start, because
            // a flag still set by the last stopcomms would make the new loop exit at once.
            m_commsthread = new Thread(runcomms);
            m_cancelcomms = false;
            m_lostecu = null;
            m_commsthread.Start();
        }

        public int RunCount { get; protected set; }


        

        /// <summary>
        /// Runs the main realtime comms loop, this should normally be explicitly thread, with the cancel field
        /// set to stop
        /// </summary>
        protected void runcomms()
        {
            // Cleared here as well as in startcomms, so a loss left over from an earlier run
            // cannot trigger the loss timer.
            m_lostecu = null;

            RunCount++;

            while (!m_cancelcomms)
            {
                if (GarriNex.Core.Comms.HasPendingEvents)
                {
                    // A device search is pending, so the loop hands off to a one-shot 10 ms timer
                    // and returns. StopComms joins the comms thread, so calling it from inside
                    // this thread would wait on itself; the timer runs it from outside once the
                    // thread has ended.
                    System.Timers.Timer stimer = new System.Timers.Timer(10);
                    stimer.Elapsed += m_searchtimer_Elapsed;
                    stimer.AutoReset = false;
                    stimer.Start();
                    return;
                }

                GarriNex.Core.Comms.SyncSearch();

                // The cancel flag is checked on every unit, so a stop request does not wait for
                // the rest of the list to be polled.
                for (LinkedListNode<VirtualECUDevice> cnode = m_livelist.First; (cnode != null) && !m_cancelcomms; cnode = cnode.Next)
                {
                    if (cnode.Value.ECU != null)
                    {
                        // A failed poll ends the whole loop, not just this unit. The remaining
                        // units are skipped and the loss is reported after the loop.
                        if (!cnode.Value.ECU.RunRealtimeOnce())
                        {
                            m_lostecu = cnode.Value.ECU;
                            break;
                        }
                        // The flag is checked again here because RunRealtimeOnce can take a while
                        // and a stop may have been requested meanwhile.
                        if (!m_cancelcomms && (cnode.Value.ECU.PendingRealtimeEvent == ECUSystem.RealtimeEvent.NewData))
                        {
                            cnode.Value.ECU.NotifyNewPendingRealtimeData();
                        }
                        if ((cnode.Value.ECU.CurrentDataLoggerStatus != null) && (!m_cancelcomms))
                        {
                            if (cnode.Value.ECU.CurrentDataLoggerStatus.IsUpdated)
                            {
                                cnode.Value.ECU.CurrentDataLoggerStatus.Invalidate(cnode.Value.ECU, true);
                            }
                        }
                    }
                }

                if (m_lostecu != null)
                {
                    break;
                }
                // Sleep(0) yields the rest of the time slice to other ready threads. It adds no
                // delay, so polling is as fast as the devices answer.
                Thread.Sleep(0);
            }

            // A lost ECU is reported through a one-shot 50 ms timer rather than directly. The loss
            // handler calls StopComms, which joins this thread and must not run on it.
            if (m_lostecu != null)
            {
                System.Timers.Timer tmr = new System.Timers.Timer(50.0);
                tmr.Elapsed += m_losstimer_Elapsed;
                tmr.AutoReset = false;
                tmr.Start();
            }
        }

        /// <summary>
        /// Runs on a timer thread once the comms loop has returned because the device layer has
        /// pending events. The stop and the event are marshalled to the application thread, and
        /// nothing is done if comms were cancelled in the meantime.
        /// </summary>
        void m_searchtimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!m_cancelcomms)
            {
                GarriNex.BeginInvoke(new Action(() =>
                {
                    StopComms();
                    if (SyncSearchEvent != null)
                    {
                        SyncSearchEvent();
                    }
                }), new object[0]);
            }
        }

        /// <summary>
        /// Reads m_lostecu when the lambda runs on the application thread, not when the timer
        /// fires. A startcomms call in between resets the field to null, so the handler can receive
        /// null.
        /// </summary>
        void m_losstimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!m_cancelcomms)
            {
                GarriNex.BeginInvoke(new Action(() => 
                {
                    handlerealtimeloss(m_lostecu);
                }), new object[0]);
            }
        }

        /// <summary>
        /// Stops the currently running realtime comms, should this be in progress, and waits
        /// for that thread to finish
        /// </summary>
        protected void stopcomms()
        {
            // Setting the cancel flag before the join lets the loop leave at its next check. The
            // join waits for the current pass to finish, including a RunRealtimeOnce call already
            // in progress. Realtime is stopped on each unit only after the thread has ended, so
            // the loop never polls a stopped unit.
            if (m_commsthread != null)
            {
                m_cancelcomms = true;
                if (m_commsthread.IsAlive) m_commsthread.Join();
                m_commsthread = null;
                foreach (VirtualECUDevice vecud in m_livelist)
                {
                    vecud.StopRealtime(true);
                }
            }
        }

        /// <summary>
        /// Determines if all VirtualECU objects that are physical connected to a device are
        /// running realtime comms
        /// </summary>
        /// <returns>True if all devices are using realtime comms, otherwise false</returns>
        protected bool areallecuslive()
        {
            LinkedList<VirtualECUDevice> actconnected = ConnectedECUs;

            // Comparing the counts first skips the membership scan when a unit was added or
            // dropped. The scan that follows is O(n²), which is fine for short lists.
            if (m_livelist.Count != actconnected.Count)
            {
                return false;
            }

            for (LinkedListNode<VirtualECUDevice> cnode = actconnected.First; (cnode != null); cnode=cnode.Next)
            {
                if (!m_livelist.Contains(cnode.Value))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Starts realtimes comms with all VirtualECU's that are actively connected
        /// </summary>
        /// <returns>True</returns>
        public bool StartComms()
        {
            // The new live list is a snapshot of units connected at this moment. Units that
            // connect later are not polled until StartComms runs again.
            StopComms();
            m_livelist = new LinkedList<VirtualECUDevice>(ConnectedECUs.ToArray());

            startcomms();
            return true;
        }

        /// <summary>
        /// Starts realtime comms with a VirtualECU (that might or might not already be present in the 
        /// running list. A new list created to reflect this addition
        /// </summary>
        /// <param name="ecu">The VirtualECU to add to the realtime comms loop</param>
        /// <returns>True if started, otherwise false</returns>
        public bool StartComms(VirtualECUDevice ecu)
        {
            // If the unit is already polled, this returns true without restarting the loop.
            if (m_livelist.Contains(ecu))
            {
                return true;
            }
            // The running thread iterates m_livelist, so it must be stopped before the list
            // changes. stopcomms is used rather than StopComms because StopComms would replace the
            // list with an empty one.
            stopcomms();
            m_livelist.AddLast(ecu);
            startcomms();          
            return true;
        }

        /// <summary>
        /// Stops all realtime comms, should they be currently operating
        /// </summary>
        public void StopComms()
        {
            stopcomms();
            m_livelist = new LinkedList<VirtualECUDevice>();
        }

        /// <summary>
        /// Stops comms with a given virtual ECU device. If other VirtualECUDevice objects
        /// are present then realtime comms are restarted without the supplied device.
        /// </summary>
        /// <param name="ecu">The VirtualECUDevice to stop communicating with</param>
        public void StopComms(VirtualECUDevice ecu)
        {
            if (!m_livelist.Contains(ecu)) 
                return;

            // The thread is stopped before removal because it walks m_livelist. If this was the
            // last unit, comms stay stopped.
            stopcomms();

            m_livelist.Remove(ecu);
            if (m_livelist.Count > 0)
            {
                startcomms();
            }
        }

        void DataManager_RealtimeLost(ECUSystem ecu)
        {
        }

        /// <summary>
        /// Do some realtime loss processing, should an ECUSystem loose the realtime comms
        /// </summary>
        /// <param name="ecu">The ECU that was lost</param>
        private void handlerealtimeloss(ECUSystem ecu)
        {
            StopComms();
            if (RealtimeLost != null)
            {
                RealtimeLost(ecu);
            }
        }

        
        #endregion
    }
}
