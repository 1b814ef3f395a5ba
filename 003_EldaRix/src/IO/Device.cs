/*
 * Base for devices arranged as a tree. Each Device holds an optional Parent and a SubDevices list,
 * and the recursive helpers walk that list depth first to close, re-status or collect devices.
 * Status tracking keeps the previous value in LastStatus and sets a StatusChanged flag, which
 * callers read and then clear with ValidateStatus. Model and firmware text are cut from fixed
 * positions of Identifier, and the layout differs in boot mode. Subclasses override Open and
 * Close, calling OpenBase to create the Interlock mutex, and raise progress and search events
 * through the On helpers.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace EldaRix.IO
{
	public abstract class Device : RENTEVANObject
	{
		public static bool EnableByteLogging = false;
		public static IntPtr InvalidHandleValue = new IntPtr(-1);
		public readonly Device Parent;
		/// <summary>
		/// Interlock is created anew by each OpenBase call, so it stays null until an Open has run.
		/// m_externalinterlock is a separate mutex that only Lock and Release use.
		/// </summary>
		protected Mutex Interlock;
		public DeviceStatus Status;
		protected DeviceStatus LastStatus;
		protected bool StatusChanged;
		public DeviceFunction Function;
		public LinkedList<Device> SubDevices;
		public bool Reacquire;
		protected bool ReacquireSuspended;
		public string Identifier { get; protected set; }
		public string BootBlockIdentifier { get; protected set; }
		public string SerialNumber { get; protected set; }
		public string BillOfMaterialsNumber { get; protected set; }
		public string FriendlyPortName 
		{
			get
			{
				return GetFriendlyPortName(true);
			}
		}
		public event NewDeviceProgressHandler	NewProgress;
		public event NewSearchStatusHandler		NewSearchStatus;
		public event DeviceEventHandler			AutoSearchAdded;
		public event DeviceEventHandler			AutoSearchRemoved;
		protected Mutex m_externalinterlock = new Mutex(false);
		/// <summary>
		/// Reset runs here, giving a fresh empty SubDevices list and cleared identity strings.
		/// Parent is fixed once and is never reassigned.
		/// </summary>
		public Device(Device parent)
		{
			Parent = parent;
			Reset();
		}
		/// <summary>
		/// Calling this later replaces the SubDevices list without closing the devices in it, so
		/// any open children should be closed first, for example with CloseAndRemoveChildren.
		/// </summary>
		public override void Reset()
		{
			Status = DeviceStatus.None;
			LastStatus = DeviceStatus.None;
			StatusChanged = false;
			Function = DeviceFunction.None;
			Identifier = null;
			BootBlockIdentifier = null;
			SerialNumber = null;
			BillOfMaterialsNumber = null;
			SubDevices = new LinkedList<Device>();
			Reacquire = false;
			ReacquireSuspended = false;
		}
		/// <summary>
		/// This base version only creates the interlock and reports failure. Subclasses return true
		/// once their connection is up.
		/// </summary>
		public virtual bool Open()
		{
			OpenBase();
			return false;
		}
		public void OpenBase()
		{
			Interlock = new Mutex(false);
		}
		public virtual void Close()
		{
		}
		/// <summary>
		/// Closes this device before its children, recursing through the whole subtree.
		/// </summary>
		public virtual void CloseAndCloseChildren()
		{
			Close();
			for(LinkedListNode<Device> device = SubDevices.First;device != null;device = device.Next)
			{
				device.Value.CloseAndCloseChildren();
			}
		}
		/// <summary>
		/// Unlike CloseAndCloseChildren, this leaves the device itself open. Every descendant is
		/// closed, then the direct child list is emptied.
		/// </summary>
		public void CloseAndRemoveChildren()
		{
			for(LinkedListNode<Device> device = SubDevices.First;device != null;device = device.Next)
			{
				device.Value.CloseAndCloseChildren();
			}
			SubDevices.Clear();
		}
		public virtual string GetFriendlyPortName(bool shorten)
		{
			return null;
		}
		/// <summary>
		/// Either an explicit BootMode status counts as boot mode, or an identifier of at least 9
		/// characters whose second character is '8'.
		/// </summary>
		public bool IsBootMode()
		{
			if(Status == DeviceStatus.BootMode)
			{
				return true;
			}
			if(Identifier != null && Identifier.Length >= (0x7 + 2) && Identifier[1] == '8')
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Needs at least 9 characters. Outside boot mode the model is characters 1-3 upper-cased
		/// plus character 4 lower-cased. In boot mode it is "9" followed by characters 2-3
		/// upper-cased. Nine is also the length GetIdentifier in MBETCPIPDevice reads.
		/// </summary>
		public string GetModel()
		{
			if(Identifier == null)
			{
				return null;
			}
			if(Identifier.Length < (0x7 + 2))
			{
				return null;
			}
			if(!IsBootMode())
			{
				return string.Format("{0}{1}", Identifier.Substring(0x1, 0x3).ToUpper(), Identifier.Substring(0x4, 0x1).ToLower());
			}
			return "9" + Identifier.Substring(0x2, 0x2).ToUpper();
		}
		/// <summary>
		/// Uses the same 9-character minimum. Outside boot mode the version is the four characters
		/// 5-8; in boot mode it is the five characters 4-8. Both are lower-cased.
		/// </summary>
		public string GetFirmwareVersion()
		{
			if(Identifier == null)
			{
				return null;
			}
			if(Identifier.Length < (0x7 + 2))
			{
				return null;
			}
			if(!IsBootMode())
			{
				return Identifier.Substring(0x5, 0x4).ToLower();
			}
			return Identifier.Substring(0x4, 0x5).ToLower();
		}
		public DeviceStatus GetStatus()
		{
			return Status;
		}
		public DeviceStatus GetLastStatus()
		{
			return LastStatus;
		}
		public bool HasStatusChanged()
		{
			return StatusChanged;
		}
		public void ValidateStatus()
		{
			StatusChanged = false;
		}
		/// <summary>
		/// Only a real change is recorded. LastStatus takes the old value, and StatusChanged is
		/// raised unless that old value was None, so the first move out of None (as after Reset) is
		/// not flagged. The flag stays set until ValidateStatus clears it.
		/// </summary>
		public void SetStatus(DeviceStatus newstat)
		{
			if(newstat != Status)
			{
				LastStatus = Status;
				if(LastStatus != DeviceStatus.None)
				{
					StatusChanged = true;
				}
				Status = newstat;
			}
		}
		/// <summary>
		/// Listeners receive the status held before the call. The event fires even when the status
		/// did not change.
		/// </summary>
		public void SetNewSearchStatus(DeviceStatus newstatus)
		{
			DeviceStatus oldstatus = Status;
			SetStatus(newstatus);
			if(NewSearchStatus != null)
			{
				NewSearchStatus(this,oldstatus);
			}
		}
		/// <summary>
		/// Children are updated first, so NewSearchStatus fires for the deepest devices before
		/// their parents.
		/// </summary>
		public void SetNewSearchStatusAndChildren(DeviceStatus newstatus)
		{
			for(LinkedListNode<Device> device = SubDevices.First;device != null;device = device.Next)
			{
				device.Value.SetNewSearchStatusAndChildren(newstatus);
			}
			DeviceStatus oldstatus = Status;
			SetStatus(newstatus);
			if(NewSearchStatus != null)
			{
				NewSearchStatus(this,oldstatus);
			}
		}
		public void OnNewSearchStatus(DeviceStatus oldstatus)
		{
			if(NewSearchStatus != null)
			{
				NewSearchStatus(this,oldstatus);
			}
		}
		public void OnNewSearchStatus(Device device,DeviceStatus oldstatus)
		{
			if(NewSearchStatus != null)
			{
				NewSearchStatus(device,oldstatus);
			}
		}
		public void OnAutoSearchDeviceAdded(Device device)
		{
			if(AutoSearchAdded != null)
			{
				AutoSearchAdded(device);
			}
		}
		public void OnAutoSearchDeviceRemoved(Device device)
		{
			if(AutoSearchRemoved != null)
			{
				AutoSearchRemoved(device);
			}
		}
		/// <summary>
		/// Only direct children are updated, and no event is raised.
		/// </summary>
		public void SetStatusAndChildrenStatus(DeviceStatus newstat)
		{
			SetStatus(newstat);
			for(LinkedListNode<Device> device = SubDevices.First;device != null;device = device.Next)
			{
				device.Value.SetStatus(newstat);
			}
		}
		/// <summary>
		/// Walks in pre-order, appending this device before its descendants. Acquired and
		/// Reacquiring always qualify; BootMode qualifies only when includebootmode is true. A null
		/// list returns with nothing done.
		/// </summary>
		public virtual void GetAllAcquiredChildren(LinkedList<Device> acquiredlist,bool includebootmode)
		{
			if(acquiredlist == null)
			{
				return;
			}
			if(Status == DeviceStatus.Acquired || Status == DeviceStatus.Reacquiring || (Status == DeviceStatus.BootMode && includebootmode != false))
			{
				acquiredlist.AddLast(this);
			}
			for(LinkedListNode<Device> device = SubDevices.First;device != null;device = device.Next)
			{
				device.Value.GetAllAcquiredChildren(acquiredlist,includebootmode);
			}
		}
		/// <summary>
		/// Appends the whole subtree in pre-order, this device first.
		/// </summary>
		public virtual void GetAllDevices(LinkedList<Device> list)
		{
			if(list == null)
			{
				return;
			}
			list.AddLast(this);
			for(LinkedListNode<Device> device = SubDevices.First;device != null;device = device.Next)
			{
				device.Value.GetAllDevices(list);
			}
		}
		public string GetCurrentIdentifier()
		{
			return Identifier;
		}
		public string GetCurrentBootBlockIdentifier()
		{
			return BootBlockIdentifier;
		}
		public string GetCurrentSerialNumberString()
		{
			return SerialNumber;
		}
		/// <summary>
		/// Accepts 1 to 99999999. Non-numeric SerialNumber text gives -1 and a null one converts to
		/// 0, so both read as invalid.
		/// </summary>
		public bool IsValidSerialNumberRange
		{
			get 
			{
				int serialnumber = GetCurrentSerialNumber();
				if(serialnumber < 1 || serialnumber > 99999999)
				{
					return false;
				}
				return true;
			}
		}
		/// <summary>
		/// Convert.ToInt32 returns 0 for a null string. It throws for non-numeric or out-of-range
		/// text, and that case becomes -1.
		/// </summary>
		public int GetCurrentSerialNumber()
		{
			try
			{
				return Convert.ToInt32(SerialNumber);
			}
			catch
			{
				return -1;
			}
		}
		public string GetCurrentBillOfMaterialNumber()
		{
			return BillOfMaterialsNumber;
		}
		public bool DoesReacquire()
		{
			return Reacquire;
		}
		public void SetReacquireBehaviour(bool b)
		{
			Reacquire = b;
		}
		/// <summary>
		/// Status is written directly rather than through SetStatus, so LastStatus and
		/// StatusChanged are left untouched. ReacquireSuspended lets ResumeReacquire restore
		/// Reacquiring later.
		/// </summary>
		public void SuspendReacquire()
		{
			if(Status == DeviceStatus.Reacquiring)
			{
				ReacquireSuspended = true;
				Status = DeviceStatus.Acquired;
			}
		}
		/// <summary>
		/// Does nothing unless SuspendReacquire earlier moved the device out of Reacquiring.
		/// </summary>
		void ResumeReacquire()
		{
			if(ReacquireSuspended)
			{
				ReacquireSuspended = false;
				Status = DeviceStatus.Reacquiring;
			}
		}
		protected void OnProgress(TransactionType type,TransactionStage stage,double total,double current)
		{
			if(NewProgress != null)
			{
				NewProgress(this,type,stage,total,current);
			}
		}
		/// <summary>
		/// Logs "Entry " followed by " (", each argument's text preceded by a space, and " )". When
		/// data is null, only "Entry " is logged.
		/// </summary>
		protected void logstartmethod(params object[] data)
		{
			int index;
			string txt;
			System.Text.StringBuilder str = new System.Text.StringBuilder("Entry ");
			if(data != null)
			{
				str.Append(" (");
				for(index = 0;index < data.Length;++index)
				{
					txt = string.Format(" {0}",data[index].ToString());
					str.Append(txt);
				}
				str.Append(" )");
			}
			CoreEvents.Log.Add(CoreEvents.CommonEventType.DeviceCommsNote,str.ToString(),1);
		}
		/// <summary>
		/// Success is logged as a note, and any other result as an error.
		/// </summary>
		protected void logdeviceresult(DeviceResult res)
		{
			CoreEvents.Log.Add((res == DeviceResult.Success) ? CoreEvents.CommonEventType.DeviceCommsNote : CoreEvents.CommonEventType.DeviceCommsError,string.Format("Exit with result {0}",res.ToString()),1);
		}
		/// <summary>
		/// Reads the first eight bytes. If all are ASCII digits, they are copied as the serial
		/// text. Otherwise they are read as a little-endian integer and printed zero-padded to
		/// eight digits: bytes 0x39, 0x30 and six zeros give 0x3039 = 12345, shown as "00012345". A
		/// null array returns false with serialn null.
		/// </summary>
		protected bool translateserialnumber(byte[] data,out string serialn)
		{
			int index;
			bool itsascii;
			ulong serialnumber;
			serialn = null;
			if(data == null)
			{
				return false;
			}
			itsascii = true;
			for(index = 0;index < 8;++index)
			{
				if(data[index] < '0' || data[index] > '9')
				{
					itsascii = false;
					break;
				}
			}
			if(itsascii)
			{
				for(index = 0;index < 8;++index)
				{
					serialn += (char)(data[index]);
				}
				return true;
			}
			serialnumber = 0;
			for(index = 0;index < 8;++index)
			{
				serialnumber |= (ulong)data[index] << (8 * index);
			}
			serialn = string.Format("{0:D08}",(int)serialnumber);
			return true;
		}
		/// <summary>
		/// Each Lock needs one Release, and a Mutex must be released by the same thread that
		/// acquired it.
		/// </summary>
		public void Lock()
		{
			m_externalinterlock.WaitOne();
		}
		public void Release()
		{
			m_externalinterlock.ReleaseMutex();
		}
	}
}
