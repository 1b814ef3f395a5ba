using System.Collections.Generic;
using EldaRix.IO.Serial;
using EldaRix.IO.CAN;
using EldaRix.IO.USB;



namespace EldaRix.IO
{
    /// <summary>
    /// Owns the ECUSystem wrappers for found devices. Stops their transactions and closes their
    /// devices when they are removed.
    /// </summary>
    public class SystemManager
    {
        protected LinkedList<ECUSystem> SystemBus;

        public SystemManager()
        {
            Reset();
        }

        public void Reset()
        {
            RemoveAll();
        }
        /// <summary>
        ///  Removes all systems from the manager and stops all comms.
        /// </summary>
        /// <returns></returns>
        public void RemoveAll()
        {
            if (SystemBus != null)
            {
                for (LinkedListNode<ECUSystem> node = SystemBus.First; node != null; node = node.Next)
                {
                    // Each transaction is stopped before its devices are closed, so no exchange
                    // runs on a closed device.
                    node.Value.StopCurrentTransaction(false);
                    node.Value.CloseAndRemoveAllDevices();
                }
            }
            SystemBus = new LinkedList<ECUSystem>();
        }

        public bool Remove(ECUSystem system)
        {
            if (system == null)
            {
                return false;
            }
            // Only systems held by this manager can be removed.
            LinkedListNode<ECUSystem> node = SystemBus.Find(system);
            if (node == null)
            {
                return false;

            }
            SystemBus.Remove(node);
            system.StopCurrentTransaction(false);
            system.CloseAndRemoveAllDevices();
            return true;
        }

        /// <summary>
        /// Wraps an acquired device like a serial ecu in a system. Also, adds it to the tracking resource list.
        /// </summary>
        /// <param name="ecu">The device to wrap.</param>
        /// <returns></returns>
        public ECUSystem Add(Device ecu, bool allowbootmode)
        {
            if (ecu == null)
            {
                return null;
            }
            // Only Acquired or Reacquiring devices are wrapped. BootMode is also accepted when
            // allowbootmode is true.
            if (ecu.Status != DeviceStatus.Acquired && ecu.Status != DeviceStatus.Reacquiring)
            {
                if (allowbootmode == false || ecu.Status != DeviceStatus.BootMode)
                {
                    return null;
                }
            }
            for (LinkedListNode<ECUSystem> node = SystemBus.First; node != null; node = node.Next)
            {
                // One device belongs to at most one system.
                if (node.Value.HasDevice(ecu) == true)
                {
                    return null;
                }
            }
            ECUSystem system = null;
            // Type checks run in order, so the first matching system type wins. An unmatched
            // device type returns null and nothing is added.
            if (system == null && ecu is EldaRix.IO.Serial.SerialECUDevice)
            {
                system = new EldaRix.IO.Serial.SerialECUSystem();
            }
            if (system == null && ecu is CAN.CANDevice)
            {
                system = new CAN.CANECUSystem();
            }
            if (system == null && ecu is EldaRix.IO.USB.USBDevice)
            {
                system = new EldaRix.IO.USB.USBECUSystem();
            }
            if (system != null)
            {
                // A Reacquiring or BootMode device is marked Acquired as soon as it is wrapped.
                ecu.Status = DeviceStatus.Acquired;
                system.AttachDevice(ecu);
                system.Status = SystemStatus.Ready;
            }
            if (system != null)
            {
                SystemBus.AddLast(system);
            }
            return system;
        }

        /// <summary>
        /// Grabs the active transaction engine to the thread: stops current transaction and sets realtime hold off.
        /// </summary>
        /// <returns>True if the grab was successful.</returns>
        public bool Grab(ECUSystem system)
        {
            if (system == null)
            {
                return false;
            }
            if (system.Status == SystemStatus.None)
            {
                return false;
            }
            // A Ready system has no transaction or realtime to stop, so it counts as grabbed as
            // is.
            if (system.Status == SystemStatus.Ready)
            {
                return true;
            }
            system.StopCurrentTransaction(true);
            system.RealtimeSuspended = true;
            return true;

        }
        /// <summary>
        /// Releases the call to pass control without starting realtime comms.
        /// </summary>
        /// <returns></returns>
        public bool Release(ECUSystem system)
        {
            if (system == null)
            {
                return false;
            }
            // Realtime is restarted only if Grab suspended it. The suspension stays in place if
            // the restart fails.
            if (system.RealtimeSuspended == true)
            {
                if (system.StartRealtime() == true)
                {
                    system.RealtimeSuspended = false;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        #region Protocol Management
        /// <summary>
        /// If realtime comms is active, does nothing. If the system is in any other mode, transaction mode for example, 
        /// it stops a current transaction and enables realtime polling.
        /// </summary>
        /// <returns></returns>
        public bool StartRealtime()
        {
            bool orc = true;
            for (LinkedListNode<ECUSystem> node = SystemBus.First; node != null; node = node.Next)
            {
                // Busy and Realtime systems are left alone. The result is false if any restart
                // fails, but every system is still tried.
                if (node.Value.Status != SystemStatus.Busy && node.Value.Status != SystemStatus.Realtime)
                {
                    orc &= node.Value.StartRealtime();
                }
            }
            return orc;
        }

        /// <summary>
        /// If in realtime mode, it will stop a current transaction and end realtime mode.
        /// Otherwise, has no effect and returns true.
        /// </summary>
        /// <returns></returns>
        public bool StopRealtime()
        {
            bool orc = true;
            for (LinkedListNode<ECUSystem> node = SystemBus.First; node != null; node = node.Next)
            {
                if (node.Value.Status == SystemStatus.Realtime)
                {
                    if (node.Value.StopCurrentTransaction(true) != SystemResult.Success)
                    {
                        orc = false;
                    }
                }
            }
            return orc;
        }
        #endregion


    }
}
