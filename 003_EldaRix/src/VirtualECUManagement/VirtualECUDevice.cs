using System;
using System.Collections.Generic;

using EldaRix.IO;
using EldaRix.IO.CAN;
using EldaRix.IO.USB;
using EldaRix.IO.Serial;
using EldaRix.Identifiers;

using EldaRix.EC3;
using EldaRix.EC3.DataModel;

namespace EldaRix.VirtualECUManagement
{
    #region Virtual ECU Device
    /// <summary>
    /// Virtual device class for live/attached CAN and comms based devices.
    /// </summary>
    public class VirtualECUDevice : VirtualECU
    {
        /// <summary>
        /// Allow intermediate unique ids when creating VirtualECUDevices
        /// </summary>
        public static bool AllowIntermediateIds = false;

        protected DeviceClassIdentifier m_identifier;
        protected int m_serialnumber;
        protected string m_billofmaterialsnumber;
        protected string m_longportname;
        protected string m_shortportname;

        #region Props
        public override VirtualECUType Type { get { return VirtualECUType.ECU; } }
        
        public DeviceClassIdentifier Identifier
        {
            get
            {
                // While disconnected, the identity fields captured at the last successful Connect
                // are returned, so a unit keeps its identity between connections.
                if (MasterDevice == null)
                    return m_identifier;

                // While connected, the identifier is rebuilt from the live device on each read and
                // uses the static AllowIntermediateIds, not the flag passed to Connect.
                return new DeviceClassIdentifier(MasterDevice.GetCurrentIdentifier(),AllowIntermediateIds);
            }
        }
        
        public int SerialNumber { get { if (MasterDevice == null) return m_serialnumber; return MasterDevice.GetCurrentSerialNumber(); } }
        
        public string SerialNumberText
        {
            get
            {
                // Unlike SerialNumber, no cached text is kept: a disconnected unit always yields
                // null here.
                if (MasterDevice == null)
                    return null;

                int sn = SerialNumber;
                // Zero and negative serial numbers read as "no serial", giving null. Otherwise the
                // number is zero-padded to eight digits, e.g. 1234 gives "00001234".
                if (sn < 1)
                    return null;

                return string.Format("{0:D08}", sn);
            }
        }
        public string BillOfMaterialsNumber { get { if (MasterDevice == null) return m_billofmaterialsnumber; return MasterDevice.GetCurrentBillOfMaterialNumber(); } }

        public override string AccessPathName
        {
            get
            {
                if (MasterDevice == null)
                    return m_longportname;

                return MasterDevice.GetFriendlyPortName(false);
            }
        }
        public override string AbbreviatedAccessPathName
        {
            get
            {
                if (MasterDevice == null)
                    return m_shortportname;

                return MasterDevice.GetFriendlyPortName(true);
            }
        }

        public bool HasUniqueIdentification
        {
            get
            {
                // A unit counts as uniquely identified only when it has both an identifier and a
                // positive serial number.
                return (Identifier != null) && (SerialNumber > 0);
            }
        }
        #endregion

        #region Base objects
        /// <summary>
        /// The ECU 'connection'
        /// </summary>
        public ECUSystem ECU { get; protected set; }

        public Device MasterDevice { get; protected set; }

        public Device Interface { get; protected set; }

        public event RealtimeLostHandler RealtimeLost;

        #endregion

        #region Connection details

        public VirtualECUDeviceCommsType CommsType { get; protected set; }
        public int CommsChannel { get; protected set; } 

        public DateTime? LastDisconnected { get; protected set; }

        public DateTime? LastConnected { get; protected set; }
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Constructor; creates a new, disconnected virtual ECU device.
        /// </summary>
        public VirtualECUDevice(Ec3Document template):base(template)
        {
            CommsType = VirtualECUDeviceCommsType.None;
            CommsChannel = -1;
            // CommsChannel -1 means no channel is assigned. Disconnect restores the same value.
            Status = VirtualECUStatus.None;
        }
        #endregion

        #region Connect/Disconnect
        /// <summary>
        /// Disconnect from the ECU
        /// </summary>
        public void Disconnect(bool harddisconnect)
        {
            //Close all of the connections to the ECU
            if (ECU != null)
                ECU.CloseAndRemoveAllDevices();
            // The ECU is dropped even when it is already null, so every field below is reset
            // whichever state came before.
            ECU = null;

            MasterDevice = null;
            Interface = null;

            CommsType = VirtualECUDeviceCommsType.None;
            CommsChannel = -1;

            Status = VirtualECUStatus.Disconnected;

            // Only a hard disconnect records the time. Connect calls this with false, so the
            // internal reset it performs leaves LastDisconnected unchanged.
            if (harddisconnect)
                LastDisconnected = DateTime.Now;

            // Data items are refreshed so that they stop showing values from the link that has
            // just closed.
            ForceUpdateDataItems();
        }


        /// <summary>
        /// Attempt to connect to the specified device
        /// </summary>
        public bool Connect(Device dev, TimeSpan cacheexpirytime)
        {
            return Connect(dev, cacheexpirytime, false);
        }
        /// <summary>
        /// Attempt to connect to the specified device
        /// </summary>
        public bool Connect(Device dev, TimeSpan cacheexpirytime,bool allowIntermediateIds)
        {
            //Force a disconnect
            Disconnect(false);

            //Ensure device is non-zero
            if (dev == null)
                return false;

            //Ensure device is in the acquired state
            if ((dev.Status != DeviceStatus.Acquired) && (dev.Status != DeviceStatus.Reacquiring))
                return false;

            //Comms-based ECUs are connected based on comm channel type.
            if (dev is SerialECUDevice)
            {
                // The device type checks below are separate ifs, not else-ifs. A device that
                // matches more than one takes the ECU system and channel from the last match.
                ECU = new SerialECUSystem();
                CommsType = VirtualECUDeviceCommsType.Serial;
                
                SerialDevice sdev = dev as SerialECUDevice;
                // The channel is the port number parsed from the serial port name.
                CommsChannel = SerialDevice.SerialPortNumberFromName(sdev.PortName);
            }

            

            if (dev is MBEUSBDevice)
            {
                ECU = new USBECUSystem();
                CommsType = VirtualECUDeviceCommsType.USB;
                
                USBDevice usb = dev as USBDevice;
                CommsChannel = usb.BusIndex;
            }
            
            if (dev is CANDevice)
            {
                CANDevice ccand = dev as CANDevice;
                
                //Connect to the appropriate 'local' broker to service any other type of device
                ECU = new CANECUSystem();
                
                CommsType = VirtualECUDeviceCommsType.CAN;
                
                byte chan;
                // The channel is set only when the device reports one. Otherwise it keeps the -1
                // written by the Disconnect above.
                if (ccand.GetRENTEVANChannel(out chan))
                    CommsChannel = chan;            
            }

            //Check for failure to connect
            if (ECU == null)
                return false;

            //Master device, the 'original connected device'
            ECU.AttachDevice(dev);
            // MasterDevice is set only after the ECU system has taken the device, so the identity
            // properties begin reading live values only from this point.
            MasterDevice = dev;

            //Initialize the identifier and serial number
            ECU.Status = SystemStatus.Ready;

            // Identity and port names are copied here so that the properties can still return them
            // once Disconnect clears MasterDevice.
            m_identifier = new DeviceClassIdentifier(MasterDevice.GetCurrentIdentifier(),allowIntermediateIds);
            m_serialnumber = MasterDevice.GetCurrentSerialNumber();
            m_billofmaterialsnumber = MasterDevice.GetCurrentBillOfMaterialNumber();

            m_longportname = MasterDevice.GetFriendlyPortName(false);
            m_shortportname = MasterDevice.GetFriendlyPortName(true);
            
            //Retrieve the interface (if there is one)
            if (dev is MBECANDevice)
            {
                MBECANDevice mbecand = dev as MBECANDevice;
                Interface = mbecand.GetInterface();
            }            

            //Hook up the events for realtime data transfer
            ECU.NewRealtimeData += delegate(ECUSystem ecu, DateTime timestamp)
            {                
                // Each realtime sample asks every data item to check whether it needs refreshing
                // for that timestamp.
                var node = m_dataitems.First;
                while (node != null)
                {
                   node.Value.CheckForUpdate(timestamp);
                   node = node.Next;
                }
            };
            ECU.RealtimeLost += new RealtimeLostHandler(ECU_RealtimeLost);

            //Check the cache expiry state
            if (Cache != null)            
            {
                // The cache is cleared on the first connect, and on a later connect when more than
                // cacheexpirytime has passed since the previous connect. For example, with a 10
                // minute expiry a reconnect after 15 minutes clears it.
                if (!LastConnected.HasValue)            
                    ClearCache();
                else
                {
                    TimeSpan elapsedTime = DateTime.Now - LastConnected.Value;
                    if (elapsedTime > cacheexpirytime)
                        ClearCache();                
                }
            }

            // Without a template the unit is attached but reported as None, not Connected.
            Status = HasTemplate ? VirtualECUStatus.Connected : VirtualECUStatus.None;
            // LastConnected is updated only after the expiry check above, so that check measures
            // the gap since the previous connect.
            LastConnected = DateTime.Now;
            
            // The load list is cleared first, and then the earlier requests are queued again, so a
            // reconnect fetches current data into the template.
            BeginLoadRequests();

            //Re-request any previous data - it might be a reconnect in which case
            //we want current data in this template        
            ReRequestToLoad();
            return true;
        }
        #endregion            

        #region Connection Status

        /// <summary>
        /// Answer true IIF the specified device (reference equality) is
        /// required to servce this virtual device.
        /// </summary>
        public bool DependsOnDevice(Device dev)
        {
            //Check for 'null' device
            if (dev == null)            
                return false;            
            
            //Check to see If the specified device is the interface
            if (ReferenceEquals(Interface, dev))            
                return true;            

            //Use the container function to check if the ECU contains the device
            if (ECU != null)            
                return ECU.HasDevice(dev);            

            // A unit with no ECU system depends on no device other than its interface.
            return false;
        }


        public override bool SetTemplate(Ec3Document template)
        {
            if (!base.SetTemplate(template))
                return false;
            // A successful template change also sets the connection status of an attached device
            // that is not Live.
            if ((ECU == null) || (Status == VirtualECUStatus.Live))
                return true;
            if (template != null)
                Status = VirtualECUStatus.Connected;
            else
                Status = VirtualECUStatus.None;
            return true;
        }
        #endregion

        #region Realtime
        public bool StartRealtime()
        {
            return StartRealtime(false);
        }
        public bool StartRealtime(bool manageexternal)
        {
            //Check for live data capability

            if (ECU == null)
                return false;

            // Realtime can start only from Ready, so a second start while already in realtime
            // returns false.
            if (ECU.Status != SystemStatus.Ready)
                return false;

            //Refresh device
            if (MasterDevice.Status == DeviceStatus.Reacquiring)
                MasterDevice.Status = DeviceStatus.Acquired;

            // With manageexternal the realtime stream is run by the caller, and only the status is
            // changed here.
            if (!manageexternal)
            {
                bool success = ECU.StartRealtime();

                if (success)
                    Status = VirtualECUStatus.Live;

                return success;
            }
            else
            {
                Status = VirtualECUStatus.Live;
                return true;
            }
            
        }


        private void ECU_RealtimeLost(ECUSystem ecu)
        {
            //Forward the event
            if (RealtimeLost != null)
                RealtimeLost(ecu);
        }
                
        public void StopRealtime()
        {
            StopRealtime(false);
        }
        public void StopRealtime(bool manageexternal)
        {
            //Check for live data capability
            if (ECU == null)
                return;

            if (!manageexternal)
            {
                // Stopping while not in realtime does nothing. With manageexternal the status is
                // reset whatever state the ECU is in.
                if (ECU.Status != SystemStatus.Realtime)
                    return;
                ECU.StopCurrentTransaction(true);
            }

            Status = VirtualECUStatus.Connected;
        }
        #endregion

        #region Data Load/Save

        public override void BeginLoadRequests()
        {
            //Check for connected
            if (!IsConnected)
                return;
            ECU.ClearLoadDataList();
        }

        public override bool RequestToLoad(Data.Blob data, AddressRange address, bool ischannel)
        {
            //Check for connected
            if (!IsConnected)
                return false;

            //Check for realtime
            if (ischannel)
            {
                // Channel requests are added to the realtime set and never go to the cache or to a
                // range load.
                if (ECU.AddRealtime(data, address, 0, true) == null)
                    return false;
                return true;
            }


            //Use 'cached load' for any request that is a chipfile address
            //and a cache is available
            if ((Cache != null) && (address.GetDataClass() == DataClass.Chipfile))
                return Cache.LoadBlob(data, address, 0);
            else
                return ECU.LoadAddressRange(address);
        }


        public override bool LoadData()
        {
            //Check for connected
            if (!IsConnected)
                return false;

            //Check to see if live
            if (Status == VirtualECUStatus.Live)
                return false;

            // This blocks until the load transaction on its own thread has finished.
            SystemResult result = ECU.LoadData(TransactionRunMode.NewThreadWaitToComplete);
            if (result != SystemResult.Success)
                return false;

            return true;
        }

        /// <summary>
        /// Copies what the load brought from the unit into the data items that asked for it; all
        /// of them get the same update time.
        /// </summary>
        public override void CompleteLoadData()
        {
            DateTime now = DateTime.Now;
            for (LinkedListNode<DataItem> enode = m_dataitems.First; enode != null; enode = enode.Next)
            {
                DataItem item = enode.Value;
                if (item.LoadPending && !item.UseAsChannel && ECU.GetLoadedData(item.RawData, item.Definition.GetAddressRange(false), 0))
                    item.OnUpdate(now);
            }
        }

        public override void BeginSaveRequests()
        {
            //Check for connected
            if (!IsConnected)
                return;
            ECU.ClearSendDataList();
        }

        public override bool RequestToSave(Data.Blob data, AddressRange address)
        {
            //Check for connected
            if (!IsConnected)
                return false;

            //Use 'cached save' for any request that is a chipfile address
            //and a cache is available
            if ((Cache != null) && (address.GetDataClass() == DataClass.Chipfile))
            {
                // Chipfile data is written to the cache first. A cache failure stops the send, so
                // the cache and the unit never take different data from the same request.
                if (!Cache.SaveBlob(data, address, 0))
                    return false;
            }
            return ECU.SendAddressRange(address, data, 0);
        }

        public override bool SaveData()
        {
            //Check for connected
            if (!IsConnected)
                return false;

            //Check to see if live
            if (Status == VirtualECUStatus.Live)
                return false;

            SystemResult result = ECU.SendData(TransactionRunMode.NewThreadWaitToComplete);
            if (result != SystemResult.Success)
                return false;

            return true;
        }       
        #endregion
    }
    #endregion
}
