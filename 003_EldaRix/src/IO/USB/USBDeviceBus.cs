/*
 * Enumerates present USB device interfaces of one interface class GUID through the Windows
 * SetupAPI, keeps a child USBDevice for each recognised path, and moves those children between
 * Searching, Acquired, BootMode and Lost as devices appear and disappear. DeviceSearchProcedure is
 * the periodic entry point: it lists paths, marks missing devices Lost, creates or recovers
 * devices for listed paths, opens and identifies Searching devices, and then hands out CAN request
 * records to CAN-capable acquired devices. CAN allocation is grouped by equivalent target speed.
 * Status and auto-search events raised by children are re-raised by this bus.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using EldaRix;
using EldaRix.IO;
using EldaRix.IO.CAN;

namespace EldaRix.IO.USB
{
    public class USBDeviceBus : Device
    {

#region DLL function imports

        /// <summary>
        /// Fields follow the order of the standard USB device descriptor; the multi-byte fields are
        /// the BCD version, vendor and product ids.
        /// </summary>
        protected struct USBDeviceDescriptor
        {
            public byte bLength;
            public byte bDescriptorType;
            public UInt16 bcdUSB;
            public byte bDeviceClass;
            public byte bDeviceSubClass;
            public byte bDeviceProtocol;
            public byte bMaxPacketSize0;
            public UInt16 idVendor;
            public UInt16 idProduct;
            public UInt16 bcdDevice;
            public byte iManufacturer;
            public byte iProduct;
            public byte iSerialNumber;
            public byte bNumConfigurations;
        };

        /// <summary>
        /// Mirrors SetupAPI's SP_DEVICE_INTERFACE_DATA; cbSize must be set to the marshalled struct
        /// size before each enumeration call, which ListUSBDevices does on every pass.
        /// </summary>
        protected struct USBDeviceInterfaceData
        {
            public UInt32 cbSize;
            public Guid InterfaceClassGuid;
            public UInt32 Flags;
            public UIntPtr Reserved;
        };

        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error read the failure code after these SetupAPI
        /// calls, which ListUSBDevices relies on to spot the end of the enumeration.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        protected static extern IntPtr SetupDiGetClassDevs(
             ref System.Guid ClassGuid,
             IntPtr Enumerator,
             IntPtr hWndParent,
             Int32 Flags
             );

        [DllImport("setupapi.dll", SetLastError = true)]
        protected static extern int SetupDiDestroyDeviceInfoList(
               IntPtr DeviceInfoSet
               );

        [DllImport("setupapi.dll", SetLastError = true)]
        protected static extern int SetupDiGetDeviceInterfaceDetailW(
               IntPtr DeviceInfoSet,
               ref USBDeviceInterfaceData DeviceInterfaceData,
               IntPtr DeviceInterfaceDetail,
               UInt32 DeviceInterfaceDetailSize,
               ref UInt32 DeviceInterfaceDetailRequiredSize,
               IntPtr DeviceInfoData
               );

        [DllImport("setupapi.dll", SetLastError = true)]
        protected static extern int SetupDiEnumDeviceInterfaces(
               IntPtr DeviceInfoSet,
               IntPtr DeviceInfoData,
               ref Guid InterfaceClassGuid,
               UInt32 MemberIndex,
               ref USBDeviceInterfaceData DeviceInterfaceData
               );

        [DllImport("kernel32.dll")]
        protected static extern UInt32 GetLastError();

#endregion DLL function imports

        /// <summary>
        /// Interface class GUID passed to ListUSBDevices and stamped on every created child; for
        /// vendor/product 0xFEFE0001 it also selects which USBDevice subclass is built.
        /// </summary>
        public Guid USBClass;

#region Construction and deletion

        /// <summary>
        /// The bus starts in Searching so the owner treats it as needing DeviceSearchProcedure
        /// calls.
        /// </summary>
        public USBDeviceBus(Device parent)
            : base(parent)
        {
            Reset();
            Status = DeviceStatus.Searching;
        }

#endregion Construction and deletion

#region Device base class implementation

        /// <summary>
        /// Returns "USB" whether or not shorten is set.
        /// </summary>
        public override string GetFriendlyPortName(bool shorten)
        {
            return "USB";
        }

#endregion Device base class implementation

#region Static utility methods

        /// <summary>
        /// Reads the four hex digits after "#vid_" into the high 16 bits and the four after
        /// "&amp;pid_" into the low 16 bits, so a path containing "#vid_0be7&amp;pid_0004" yields
        /// 0x0BE70004.
        /// </summary>
        public static bool GetVendorProductFromUSBPath(string path, out UInt32 id)
        {
            id = 0;
            if (path == null || path == "")
                return false;

            int start = path.IndexOf("#vid_", StringComparison.OrdinalIgnoreCase);
            // "#vid_" plus four digits is nine characters, so a match starting later than Length -
            // 9 cannot hold a full id.
            if (start < 0 || start > path.Length - 9)
                return false;
            id = Convert.ToUInt16(path.Substring(start + 5, 4), 16);
            id = id << 16;

            // The pid marker is searched from the start of the string; if it is absent the method
            // returns false while id still holds the vendor bits.
            start = path.IndexOf("&pid_", StringComparison.OrdinalIgnoreCase);
            if (start < 0 || start > path.Length - 9)
                return false;
            id |= Convert.ToUInt16(path.Substring(start + 5, 4), 16);

            return true;
        }

        /// <summary>
        /// Fills pathnamelist with the device path of each present interface of class cls, in
        /// enumeration order; a null list makes it return without touching SetupAPI.
        /// </summary>
        public static void ListUSBDevices(Guid cls, LinkedList<string> pathnamelist)
        {
            if (pathnamelist == null)
                return;
            pathnamelist.Clear();

            IntPtr pHandle = SetupDiGetClassDevs(ref cls, IntPtr.Zero, IntPtr.Zero, 0x12); // DIGCF_PRESENT | DIGCF_DEVICEINTERFACE

            UInt32 inx;
            bool stillinx = false;
            USBDeviceInterfaceData pDI = new USBDeviceInterfaceData();

            inx = 0;
            // Interfaces are requested by increasing index until SetupDiEnumDeviceInterfaces
            // fails; both ERROR_NO_MORE_ITEMS and any other failure end the loop.
            while (stillinx == false)
            {
                pDI = new USBDeviceInterfaceData();
                pDI.cbSize = (UInt32)Marshal.SizeOf(pDI);

                if (SetupDiEnumDeviceInterfaces(pHandle, IntPtr.Zero, ref cls, inx, ref pDI) == 0)
                {
                    if (Marshal.GetLastWin32Error() == 0x103)  //ERROR_NO_MORE_ITEMS
                    {
                        stillinx = true;
                        break;
                    }
                    stillinx = true;
                    break;
                }
                UInt32 sz = 0;

                // The first call passes no buffer and only reports the required size in sz.
                SetupDiGetDeviceInterfaceDetailW(pHandle, ref pDI, IntPtr.Zero, 0, ref sz, IntPtr.Zero);
                IntPtr pdetail = Marshal.AllocCoTaskMem((int)sz);
                int[] cbsz = new int[1];
                // The detail struct's cbSize field must hold the native struct size, 8 on 64-bit
                // and 6 on 32-bit, not the size of the whole buffer.
                if (IntPtr.Size == 8) cbsz[0] = 8; else cbsz[0] = 6;
                Marshal.Copy(cbsz, 0, pdetail, 1);

                if (SetupDiGetDeviceInterfaceDetailW(pHandle, ref pDI, pdetail, sz, ref sz, IntPtr.Zero) != 0)
                {
                    // The path follows the 4-byte cbSize field as UTF-16, so (sz - 4) / 2
                    // characters are copied and trailing NUL characters are trimmed off.
                    char[] cp = new char[(sz - 4) / 2];
                    Marshal.Copy(IntPtr.Add(pdetail, 4), cp, 0, (int)((sz - 4) / 2));
                    string s = new string(cp);
                    s = s.TrimEnd(new char[1]);
                    pathnamelist.AddLast(s);
                }
                // Each detail buffer is freed per interface, and the info list is destroyed once
                // the loop ends.
                Marshal.FreeCoTaskMem(pdetail);
                inx++;
            }
            SetupDiDestroyDeviceInfoList(pHandle);
        }

#endregion Static utility methods

        /// <summary>
        /// Returns true when any device was lost, created, recovered, identified, or when an
        /// acquired child's own search reported work, so the caller can tell whether this pass
        /// changed anything.
        /// </summary>
        public bool DeviceSearchProcedure(LinkedList<CANIdRecord> canrequests)
        {
            bool didsomething = false;

            LinkedList<string> pathnameslist = new LinkedList<string>();
            ListUSBDevices(USBClass, pathnameslist);

            // Loop through all devices in device list.
            // Check for lost devices.
            LinkedListNode<Device> subnode = SubDevices.First;
            while (subnode != null)
            {
                USBDevice usb = (USBDevice)subnode.Value;

                // check if device has been removed from USB
                if (!pathnameslist.Contains(usb.Path) && usb.Status != DeviceStatus.Lost)
                {
                    // Status is set to Lost before synchronising so that
                    // synchronisecanallocationfordevice sees the lost bus and releases every CAN
                    // request held by its children.
                    usb.Close();

                    usb.SetNewSearchStatus(DeviceStatus.Lost);

                    synchronisecanallocationfordevice(usb, canrequests);

                    usb.CloseAndRemoveChildren();
                    didsomething = true;
                    CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceCommsNote, string.Format("Lost USB device {0}", usb.Path));
                }

                subnode = subnode.Next;
            }

            // Loop through device list and check for new devices.
            LinkedListNode<string> namenode = pathnameslist.First;
            while (namenode != null)
            {
                // The path is matched against existing children by exact string comparison.
                USBDevice usb = null;

                // Scan the existing device list for this path
                subnode = SubDevices.First;
                for (; subnode != null; subnode = subnode.Next)
                {
                    usb = (USBDevice)subnode.Value;
                    if (namenode.Value == usb.Path)
                    {
                        break;
                    }
                }

                // Found it
                if (subnode != null && usb != null)
                {
                    if (usb.Status == DeviceStatus.Lost)
                    {
                        // Lost device has been recovered
                    }
                    else
                    {
                        namenode = namenode.Next;
                        continue;
                    }
                }
                // Not found in the device list, so create a new device for it.
                else
                {
                    // Reset because after a scan that finds nothing, usb still holds the last
                    // child visited.
                    usb = null;
                }

                if (usb == null)
                {
                    UInt32 id;
                    // The return value is ignored; an unparsable path leaves id at 0 or with only
                    // vendor bits, which matches neither id below, so no device is made and the
                    // path is looked at again on the next call.
                    GetVendorProductFromUSBPath(namenode.Value, out id);

                    if (id == 0x0BE70004)
                        usb = new EZUSBDevice(this);
                    if (id == 0xFEFE0001)
                    {
                        // Id 0xFEFE0001 is shared by three device types; the bus's class GUID
                        // picks one, with MBEUSBDevice as the fallback.
                        if (USBClass == USBDevice.RENTEVANWinUSBGuid)
                            usb = new RENTEVANWinUSBDevice(this);
                        else if (USBClass == USBDevice.MVeUSBDeviceClass)
                            usb = new MVeUSBDevice(this);
                        else
                            usb = new MBEUSBDevice(this);
                    }

                    if (usb != null)
                    {
                        usb.Path = namenode.Value;
                        usb.ClassGuid = USBClass;
                        usb.NewSearchStatus += new NewSearchStatusHandler(usb_NewSearchStatus);
                        usb.AutoSearchAdded += new DeviceEventHandler(usb_AutoSearchAdded);
                        usb.AutoSearchRemoved += new DeviceEventHandler(usb_AutoSearchRemoved);
                        usb.SetNewSearchStatus(DeviceStatus.Searching);

                        // The index is picked before AddLast so the new device's own default index
                        // is not counted among the taken ones.
                        assignnewbusindex(usb);
                        SubDevices.AddLast(usb);
                        CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsNote, string.Format("Found new USB device {0} {1}", usb.Path, usb.GetType().ToString()));
                        didsomething = true;
                    }
                }
                else
                {
                    usb.SetNewSearchStatus(DeviceStatus.Searching);
                    CoreEvents.Log.Add(CoreEvents.CommonEventType.ECUCommsNote, string.Format("Recovered lost USB device {0} {1}", usb.Path, usb.GetType().ToString()));
                    didsomething = true;
                }

                namenode = namenode.Next;
            }

            // Loop through list of devices that are open or being processed.
            subnode = SubDevices.First;
            while (subnode != null)
            {
                USBDevice usb = (USBDevice)subnode.Value;

                // Skip devices in state other than searching, acquired
                if (usb.Status != DeviceStatus.Searching && usb.Status != DeviceStatus.Acquired)
                {
                    subnode = subnode.Next;
                    continue;
                }

                // Acquired devices run their own search procedure
                if (usb.Status == DeviceStatus.Acquired)
                {
                    // didsomething accumulates across the whole call, so the CAN sync below also
                    // runs when an earlier step in this call did work, not only when this child's
                    // search did.
                    didsomething |= usb.DeviceSearchProcedure();
                    if (didsomething)
                        synchronisecanallocationfordevice(usb, canrequests);

                    subnode = subnode.Next;
                    continue;
                }

                // Open the device so we can get the device info
                if (!usb.Open())
                {
                    CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceCommsError, string.Format("USB device failed to open {0} {1}", usb.Path, usb.GetType().ToString()));
                    subnode = subnode.Next;
                    continue;
                }

                // Switch any EZ-USB based USB to RENTEVAN protocol
                if (usb.GetType().Equals(typeof(EZUSBDevice)))
                {
                    DeviceResult result = ((EZUSBDevice)usb).Zanthic_SwitchToRENTEVAN();
                    if (result != DeviceResult.Success)
                        CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceCommsError, string.Format("EZ-USB device failed to switch to RENTEVAN protocol mode with result: {0}", result.ToString()));
                }

                string idstr;

                // Only a failed identifier aborts identification; the later queries merely log
                // warnings. idstr is reused by those queries, so the identifier is kept in
                // savedidstr for the boot-mode test.
                DeviceResult retval = usb.GetIdentifier(out idstr);
                string savedidstr = idstr;
                if (retval != DeviceResult.Success)
                {
                    CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceCommsError, string.Format("USB device failed to return id with result: {0}", retval.ToString()));
                    usb.Close();
                    subnode = subnode.Next;
                    continue;
                }

                retval = usb.GetBootBlockIdentifier(out idstr);
                if (retval != DeviceResult.Success)
                {
                    CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceCommsWarning, string.Format("USB device failed to return boot block id with result: {0}", retval.ToString()));
                }

                retval = usb.GetSerialNumber(out idstr);
                if (retval != DeviceResult.Success)
                {
                    CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceCommsWarning, string.Format("USB device failed to return serial number with result: {0}", retval.ToString()));
                }

                ulong clas, clasi, clasp, clase;
                retval = usb.GetSupportedClasses(out clas, out clasi, out clasp, out clase);
                if (retval != DeviceResult.Success)
                {
                    CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceCommsWarning, string.Format("USB device failed to return supported classes with result: {0}", retval.ToString()));
                }
                ushort buffersize;
                retval = usb.GetBufferSize(out buffersize);
                if (retval != DeviceResult.Success)
                {
                    CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceCommsWarning, string.Format("USB device failed to return internal buffer size with result: {0}", retval.ToString()));
                }

                // The device type is written straight into usb.Function, which the CAN allocation
                // code later tests for the CANInterface flag.
                retval = usb.GetDeviceType(out usb.Function);

                usb.AssignUSBDeviceFunction();

                // flag end of each step
                didsomething = true;

                // check boot mode first
                if (savedidstr != null && savedidstr.Length > 2)
                {
                    // If first version digit is 8 it is in boot mode.
                    if (savedidstr[1] == '8')
                    {
                        usb.SetNewSearchStatus(DeviceStatus.BootMode);
                        CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceCommsNote, string.Format("Boot mode USB device allocated. {0}", usb.Path));
                    }
                    else
                    {
                        usb.SetNewSearchStatus(DeviceStatus.Acquired);
                        CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceCommsNote, string.Format("USB device allocated. {0}", usb.Path));
                    }
                }

                // Close the interface and move on to the next device
                usb.Close();
                subnode = subnode.Next;
            }

            // Allocate CAN request devices when a USB has connected
            if (canrequests != null)
            {
                // With requests at a single speed every CAN device may serve every request; with
                // several speeds each device gets one speed group. An empty request list yields
                // zero groups, which the multi-speed path ignores.
                LinkedList<CANIdRecord>[] reqs = splitcanrequestsbyspeed(canrequests);
                if (reqs.Length == 1)
                {
                    assigncanrequestsforsinglespeed(canrequests);
                }
                else
                {
                    assigncanrequestsformultispeed(reqs);
                }
            }

            return didsomething;
        }

        /// <summary>
        /// Keeps each CAN child's request record pointing at that child while both the child and
        /// its bus are alive, and releases it otherwise; canrequests is only checked for null or
        /// empty.
        /// </summary>
        protected void synchronisecanallocationfordevice(USBDevice usb, LinkedList<CANIdRecord> canrequests)
        {
            if (usb == null || canrequests == null)
                return;
            // Buses whose Function lacks the CANInterface flag have no CAN children to reconcile.
            if (canrequests.Count == 0 || (usb.Function & DeviceFunction.CANInterface) != DeviceFunction.CANInterface)
                return;

            LinkedListNode<Device> node = usb.SubDevices.First;
            for (; node != null; node = node.Next)
            {
                if (node.Value is CANDevice)
                {
                    CANDevice can = (CANDevice)node.Value;
                    if (usb.Status == DeviceStatus.Lost || can.Status == DeviceStatus.Lost)
                    {
                        can.Request.AllocatedDevice = null;
                        // Only CAN children in Acquired, Reacquiring or BootMode are pushed to
                        // Lost when their bus is lost; children in other states keep their status
                        // but still lose the allocation.
                        if (usb.Status == DeviceStatus.Lost && (can.Status == DeviceStatus.Acquired || can.Status == DeviceStatus.Reacquiring || can.Status == DeviceStatus.BootMode))
                        {
                            can.SetNewSearchStatus(DeviceStatus.Lost);
                        }
                    }
                    else
                        can.Request.AllocatedDevice = can;
                }
            }

            // The second pass runs after all allocations are settled, and reads the next node
            // first so the walk keeps its place if deallocation changes usb.SubDevices.
            node = usb.SubDevices.First;
            while (node != null)
            {
                LinkedListNode<Device> nextnode = node.Next;
                if (node.Value is CANDevice)
                {
                    CANDevice can = (CANDevice)node.Value;
                    if (can.Request.AllocatedDevice == null)
                    {
                        usb.DeallocateSearchForCANDevice(can.Request);
                    }
                }
                node = nextnode;
            }
        }

        /// <summary>
        /// Each unallocated request is offered to every acquired or reacquiring CAN-capable device
        /// in turn, so several devices can be asked to search for the same request.
        /// </summary>
        protected void assigncanrequestsforsinglespeed(LinkedList<CANIdRecord> canrequests)
        {
            if (canrequests == null)
                return;

            // Assign any request records that are not allocated yet.
            LinkedListNode<CANIdRecord> canreq = canrequests.First;
            for (; canreq != null; canreq = canreq.Next)
            {
                if (canreq.Value.AllocatedDevice == null)
                {
                    LinkedListNode<Device> devnode = SubDevices.First;
                    for (; devnode != null; devnode = devnode.Next)
                    {
                        USBDevice usb = (USBDevice)devnode.Value;
                        if (usb.Status == DeviceStatus.Acquired || usb.Status == DeviceStatus.Reacquiring)
                        {
                            if ((usb.Function & DeviceFunction.CANInterface) == DeviceFunction.CANInterface)
                            {
                                usb.AllocateSearchForCANDevice(canreq.Value);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pairs the k-th qualifying device with the k-th speed group and offers it every request
        /// in that group, allocated or not. With two groups and three CAN devices the third gets
        /// nothing; with three groups and one device only the first group is placed.
        /// </summary>
        protected void assigncanrequestsformultispeed(LinkedList<CANIdRecord>[] canrequestlists)
        {
            if (canrequestlists == null)
                return;

            if (canrequestlists.Length < 2)
                return;

            // Assign any request records that are not allocated yet.
            LinkedListNode<CANIdRecord> canreq;
            LinkedListNode<Device> devnode = SubDevices.First;
            USBDevice usb;
            int listtoprocess = 0;
            for (; devnode != null && listtoprocess < canrequestlists.Length; devnode = devnode.Next)
            {
                usb = (USBDevice)devnode.Value;
                if (usb.Status == DeviceStatus.Acquired || usb.Status == DeviceStatus.Reacquiring)
                {
                    if ((usb.Function & DeviceFunction.CANInterface) == DeviceFunction.CANInterface)
                    {
                        canreq = canrequestlists[listtoprocess].First;
                        for (; canreq != null; canreq = canreq.Next)
                        {
                            usb.AllocateSearchForCANDevice(canreq.Value);
                        }

                        listtoprocess++;
                    }
                }
            }
        }

        /// <summary>
        /// Builds one list per distinct speed, in the order speeds first appear, and puts each
        /// request into every list whose speed it is equivalent to. For requests at 500k, 250k,
        /// 500k the result is [two 500k requests] then [one 250k request].
        /// </summary>
        protected LinkedList<CANIdRecord>[] splitcanrequestsbyspeed(LinkedList<CANIdRecord> inputlist)
        {
            int i = 0;
            LinkedList<CANIdRecord>[] split;

            LinkedList<CANBaudRate> speedlist = getlistofcanspeedrequests(inputlist);
            split = new LinkedList<CANIdRecord>[speedlist.Count];
            for (i = 0; i < split.Length; i++)
            {
                split[i] = new LinkedList<CANIdRecord>();
            }

            LinkedListNode<CANBaudRate> speednode = speedlist.First;
            i = 0;
            for (; speednode != null; speednode = speednode.Next)
            {
                LinkedListNode<CANIdRecord> reqnode = inputlist.First;
                for (; reqnode != null; reqnode = reqnode.Next)
                {
                    if (CANDevice.AreCANSpeedsEquivalent(speednode.Value, reqnode.Value.TargetSpeed))
                    {
                        split[i].AddLast(reqnode.Value);
                    }
                }
                i++;
            }

            return split;
        }

        /// <summary>
        /// Collects distinct target speeds in first-seen order, using
        /// CANDevice.AreCANSpeedsEquivalent rather than equality, so equivalent speeds count once;
        /// returns null for a null list.
        /// </summary>
        protected LinkedList<CANBaudRate> getlistofcanspeedrequests(LinkedList<CANIdRecord> canrequests)
        {
            if (canrequests == null)
                return null;

            LinkedListNode<CANBaudRate> speednode;
            LinkedListNode<CANIdRecord> canreq;
            bool match;

            LinkedList<CANBaudRate> output = new LinkedList<CANBaudRate>();

            canreq = canrequests.First;
            for (; canreq != null; canreq = canreq.Next)
            {
                speednode = output.First;
                match = false;
                for (; speednode != null; speednode = speednode.Next)
                {
                    if (CANDevice.AreCANSpeedsEquivalent(speednode.Value, canreq.Value.TargetSpeed))
                    {
                        match = true;
                        break;
                    }
                }

                if (!match)
                {
                    output.AddLast(canreq.Value.TargetSpeed);
                }

            }

            return output;
        }

        /// <summary>
        /// Gives the new device the first free index after the lowest existing one. With no
        /// children it gets 1; indices [1, 2, 4] give 3; [2, 3] give 4, since gaps below the lowest
        /// index are not filled.
        /// </summary>
        protected void assignnewbusindex(USBDevice newusb)
        {
            if (newusb == null)
                return;

            if (SubDevices.Count == 0)
            {
                newusb.BusIndex = 1;
                return;
            }

            // Create a list of existing indicies
            LinkedListNode<Device> node = SubDevices.First;
            USBDevice usb;
            List<int> indexlist = new List<int>();
            for (; node != null; node = node.Next)
            {
                usb = (USBDevice)node.Value;
                indexlist.Add(usb.BusIndex);
            }
            indexlist.Sort();

            // Indices are sorted first so any break in the run from the lowest value is found by
            // comparing neighbours.
            int prevbi = indexlist[0];
            for (int count = 1; count < indexlist.Count; count++)
            {
                if (indexlist[count] != prevbi + 1)
                {
                    newusb.BusIndex = prevbi + 1;
                    return;
                }

                prevbi = indexlist[count];
            }

            newusb.BusIndex = prevbi + 1;
        }

        /// <summary>
        /// Re-raises a child's status change as this bus's own event so listeners attached to the
        /// bus see changes in every child.
        /// </summary>
        void usb_NewSearchStatus(Device dev, DeviceStatus oldstatus)
        {
            OnNewSearchStatus(dev, oldstatus);
        }

        /// <summary>
        /// Forwards a child's auto-search addition to listeners on this bus.
        /// </summary>
        void usb_AutoSearchAdded(Device dev)
        {
            OnAutoSearchDeviceAdded(dev);
        }

        /// <summary>
        /// Forwards a child's auto-search removal to listeners on this bus.
        /// </summary>
        void usb_AutoSearchRemoved(Device dev)
        {
            OnAutoSearchDeviceRemoved(dev);
        }

    }
}
