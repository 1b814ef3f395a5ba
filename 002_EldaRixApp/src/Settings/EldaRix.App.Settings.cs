/*
 * Holds CAN channel and box-file stamp settings that are read from and written to XML. Each stored
 * value is a nullable element that stays null when the element is absent. Typed properties wrap
 * those nullable values, and several chain into each other: UserBaudRate goes through
 * DeviceBaudRate to Speed, and StandardCANChannel and ChannelName are worked out from the transmit
 * and receive ids. Each class has a Merge that overlays only the non-null values of another
 * instance, so a partial settings document can be laid over a complete one. BoxFileControlSettings
 * keeps a list of stamps and looks them up by exact string match.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

using EldaRix.Settings;

namespace EldaRix.App.Settings
{
    [XmlRoot("CANChannelSettings")]
    public class CANChannelSettings : SettingsNode, IComparable<CANChannelSettings>
    {
        [XmlElement("IsEnabled")]
        public bool? Setting_IsEnabled { get; set; }
        [XmlIgnore]
        public bool IsEnabled
        {
            get
            {
                // Throws InvalidOperationException when the IsEnabled element was absent, because
                // the null is cast straight to bool. TransmitId, RecieveId and IsVariableSpeed
                // fall back to a value instead.
                return (bool)Setting_IsEnabled;
            }
            set
            {
                Setting_IsEnabled = value;
            }
        }
        [XmlElement("TransmitId")]
        public int? Setting_TransmitId { get; set; }
        [XmlIgnore]
        public int TransmitId
        {
            get
            {
                // An absent id reads as 0 rather than throwing, so StandardCANChannel and
                // ChannelName can still be read on a node without ids.
                if (Setting_TransmitId == null) return 0;
                else return (int)Setting_TransmitId;
            }
            set
            {
                Setting_TransmitId = value;
            }
        }
        [XmlElement("RecieveId")]
        public int? Setting_RecieveId { get; set; }
        [XmlIgnore]
        public int RecieveId
        {
            get
            {
                if (Setting_RecieveId == null) return 0;
                else return (int)Setting_RecieveId;
            }
            set
            {
                Setting_RecieveId = value;
            }
        }
        [XmlElement("Speed")]
        public int? Setting_Speed { get; set; }
        [XmlIgnore]
        public int Speed //Bits per second
        {
            get
            {
                // Throws when the Speed element was absent, and so do DeviceBaudRate and
                // UserBaudRate, which both read through this getter.
                return (int)Setting_Speed;
            }
            set
            {
                Setting_Speed = value;
            }
        }
        [XmlElement("IsExtendedId")]
        public bool? Setting_IsExtendedId { get; set; }
        [XmlIgnore]
        public bool IsExtendedId
        {
            get
            {
                // Like IsEnabled, this throws when the element was absent. Both Set overloads
                // assign it, so a node filled through Set always has a value.
                return (bool)Setting_IsExtendedId;
            }
            set
            {
                Setting_IsExtendedId = value;
            }
        }
        [XmlElement("VariableSpeed")]
        public bool? Setting_VariableSpeed { get; set; }
        [XmlIgnore]
        public bool IsVariableSpeed
        {
            // An absent VariableSpeed element reads as false.
            get
            {
                if (Setting_VariableSpeed == null) return false;
                else return (bool)Setting_VariableSpeed;
            }
            set
            {
                Setting_VariableSpeed = value;
            }
        }


        /// <summary>
        /// Worked out from the transmit and receive id pair rather than stored. The getter returns
        /// -1 when CANDevice cannot map the pair to a channel number. The setter replaces both ids
        /// with the pair for the given channel, or throws with the ids unchanged when the number
        /// has no mapping.
        /// </summary>
        [XmlIgnore]
        public int StandardCANChannel
        {
            get
            {
                byte channel;
                if (!EldaRix.IO.CAN.CANDevice.CANIdsToRENTEVANChannel((uint)TransmitId, (uint)RecieveId, out channel)) return -1;
                else return channel;
            }
            set
            {
                uint tid, rid;
                if (!EldaRix.IO.CAN.CANDevice.RENTEVANChannelToCANIds((byte)value, out tid, out rid)) throw new Exception("Standard CAN Channel in CAN Settings, illegal channel number to set.");
                TransmitId = (int)tid;
                RecieveId = (int)rid;
            }
        }
        [XmlIgnore]
        public string ChannelName
        {
            get
            {
                int chan = StandardCANChannel;
                // For example, ids 0x7E0 and 0x7E8 that map to no channel give "Tx7E0, Rx7E8",
                // while a pair mapping to channel 2 gives "CAN2".
                if (chan < 0) return string.Format("Tx{0:X}, Rx{1:X}", TransmitId, RecieveId);
                else return string.Format("CAN{0}", chan);
            }
        }
        /// <summary>
        /// Worked out from Speed. Only the exact rates in the table map to a named rate, so Speed
        /// 83333 reads as Default, and setting Default writes 500000 back.
        /// </summary>
        [XmlIgnore]
        public EldaRix.IO.CANBaudRate DeviceBaudRate
        {
            get
            {
                return GetStandardCANBaudRateFromBitsPerSecond(Speed);
            }
            set
            {
                Speed = GetBitsPerSecondFromStandardCANBaudRate(value);
            }
        }
        /// <summary>
        /// Two conversions away from Speed. The user set only has 250, 500 and 1000 kbit/s, so
        /// Speed 125000 reads as Kbits500, and assigning that value back would change Speed to
        /// 500000.
        /// </summary>
        [XmlIgnore]
        public UserCANBaudRate UserBaudRate
        {
            get
            {
                return GetUserBaudRateFromStandardCANBaudRate(DeviceBaudRate);
            }
            set
            {
                DeviceBaudRate = GetStandardCANBaudRateFromUserBaudRate(value);
            }
        }

        /// <summary>
        /// The channel is set first, so an invalid channel number throws before the rate or enabled
        /// flag change. Both overloads always mark the channel as using extended ids.
        /// </summary>
        public void Set(int channelnumber, UserCANBaudRate userrate, bool enabled)
        {
            StandardCANChannel = channelnumber;
            UserBaudRate = userrate;
            IsEnabled = enabled;
            IsExtendedId = true;
        }
        public void Set(int channelnumber, EldaRix.IO.CANBaudRate userrate, bool enabled)
        {
            StandardCANChannel = channelnumber;
            DeviceBaudRate = userrate;
            IsEnabled = enabled;
            IsExtendedId = true;
        }

        /// <summary>
        /// Only exact bit rates are recognised. Any other value, such as 83333, maps to Default.
        /// </summary>
        public static EldaRix.IO.CANBaudRate GetStandardCANBaudRateFromBitsPerSecond(int bits)
        {
            switch (bits)
            {
                case 10000:
                    return EldaRix.IO.CANBaudRate.At10kbps;
                case 20000:
                    return EldaRix.IO.CANBaudRate.At20kbps;
                case 50000:
                    return EldaRix.IO.CANBaudRate.At50kbps;
                case 100000:
                    return EldaRix.IO.CANBaudRate.At100kbps;
                case 125000:
                    return EldaRix.IO.CANBaudRate.At125kbps;
                case 250000:
                    return EldaRix.IO.CANBaudRate.At250kbps;
                case 500000:
                    return EldaRix.IO.CANBaudRate.At500kbps;
                case 750000:
                    return EldaRix.IO.CANBaudRate.At750kbps;
                case 1000000:
                    return EldaRix.IO.CANBaudRate.At1000kbps;
                default:
                    return EldaRix.IO.CANBaudRate.Default;
            }
        }
        /// <summary>
        /// At500kbps has no case of its own and falls into the default, so it returns 500000 along
        /// with Default and any unlisted rate. A round trip from 500000 gives At500kbps and then
        /// 500000 again.
        /// </summary>
        public static int GetBitsPerSecondFromStandardCANBaudRate(EldaRix.IO.CANBaudRate rate)
        {
            switch (rate)
            {
                case EldaRix.IO.CANBaudRate.At10kbps:
                    return 10000;
                case EldaRix.IO.CANBaudRate.At20kbps:
                    return 20000;
                case EldaRix.IO.CANBaudRate.At50kbps:
                    return 50000;
                case EldaRix.IO.CANBaudRate.At100kbps:
                    return 100000;
                case EldaRix.IO.CANBaudRate.At125kbps:
                    return 125000;
                case EldaRix.IO.CANBaudRate.At250kbps:
                    return 250000;
                case EldaRix.IO.CANBaudRate.At750kbps:
                    return 750000;
                case EldaRix.IO.CANBaudRate.At1000kbps:
                    return 1000000;
                default:
                    return 500000;

            }
        }
        /// <summary>
        /// Any user rate other than the three listed falls back to At500kbps.
        /// </summary>
        public static EldaRix.IO.CANBaudRate GetStandardCANBaudRateFromUserBaudRate(UserCANBaudRate userrate)
        {
            switch (userrate)
            {
                case UserCANBaudRate.Kbits250:
                    return EldaRix.IO.CANBaudRate.At250kbps;
                case UserCANBaudRate.Kbits500:
                    return EldaRix.IO.CANBaudRate.At500kbps;
                case UserCANBaudRate.Kbits1000:
                    return EldaRix.IO.CANBaudRate.At1000kbps;
                default:
                    return EldaRix.IO.CANBaudRate.At500kbps;
            }
        }
        public static UserCANBaudRate GetUserBaudRateFromStandardCANBaudRate(EldaRix.IO.CANBaudRate rate)
        {
            switch (rate)
            {
                case EldaRix.IO.CANBaudRate.At250kbps:
                    return UserCANBaudRate.Kbits250;
                case EldaRix.IO.CANBaudRate.At500kbps:
                    return UserCANBaudRate.Kbits500;
                case EldaRix.IO.CANBaudRate.At1000kbps:
                    return UserCANBaudRate.Kbits1000;
                default:
                    return UserCANBaudRate.Kbits500;
            }
        }

        /// <summary>
        /// Two settings compare equal when either their transmit ids or their receive ids match;
        /// otherwise they order by transmit id. For example, Tx 1/Rx 5 against Tx 2/Rx 5 gives 0
        /// through the receive check, while Tx 1/Rx 5 against Tx 2/Rx 6 gives -1. A null argument
        /// throws.
        /// </summary>
        public int CompareTo(CANChannelSettings other)
        {
            if (other == null) throw new Exception("CompareTo() on CANChannelSettings null comparison.");
            if (TransmitId == other.TransmitId) return 0; //Fast return
            if (RecieveId == other.RecieveId) return 0;   //Fast return
            if (TransmitId < other.TransmitId) return -1;
            if (TransmitId > other.TransmitId) return 1;
            return 0;
        }
        /// <summary>
        /// Copies only the fields that are set in other, so a partial XML overlay keeps the local
        /// values for everything it leaves out.
        /// </summary>
        public void Merge(CANChannelSettings other)
        {
            if (other == null) return;

            // Because null means absent, an overlay can never clear a value that is already set
            // here.
            if (other.Setting_IsEnabled != null) Setting_IsEnabled = other.Setting_IsEnabled;
            if (other.Setting_IsExtendedId != null) Setting_IsExtendedId = other.Setting_IsExtendedId;
            if (other.Setting_RecieveId != null) Setting_RecieveId = other.Setting_RecieveId;
            if (other.Setting_Speed != null) Setting_Speed = other.Setting_Speed;
            if (other.Setting_VariableSpeed != null) Setting_VariableSpeed = other.Setting_VariableSpeed;
            if (other.Setting_TransmitId != null) Setting_TransmitId = other.TransmitId;
        }
    }
    [XmlRoot("BoxFileControlSettings")]
    public class BoxFileControlSettings : SettingsNode
    {
        [XmlElement("AllowBoxFileModelMismatch")]
        public bool? Setting_AllowBoxFileModelMismatch { get; set; }
        [XmlIgnore]
        public bool AllowBoxFileModelMismatch
        {
            get
            {
                // Throws when the AllowBoxFileModelMismatch element was absent.
                return (bool)Setting_AllowBoxFileModelMismatch;
            }
            set
            {
                Setting_AllowBoxFileModelMismatch = value;
            }
        }
        [XmlArray("ValidBoxFileStamps")]
        [XmlArrayItem("BoxFileStamp")]
        public EldaRix.Collections.SerializableLinkedList<BoxFileStampSettings> ValidBoxFileStamps { get; set; }

        /// <summary>
        /// Starts with an empty list, so the lookups and Merge below can enumerate it on a node
        /// built in code.
        /// </summary>
        public BoxFileControlSettings()
        {
            ValidBoxFileStamps = new EldaRix.Collections.SerializableLinkedList<BoxFileStampSettings>();
        }
        /// <summary>
        /// True only if some entry with exactly this stamp is permitted, so with duplicate stamps a
        /// single permitted entry is enough. The &amp;&amp; means IsPermitted is read only for
        /// matching entries, and that read throws if such an entry has no IsPermitted element.
        /// </summary>
        public bool IsBoxFileStampPermitted(string stamp)
        {
            var query = from e in ValidBoxFileStamps
                        where e.Stamp == stamp &&
                        e.IsPermitted
                        select e;
            if (query.Count() == 0) return false;
            else return true;
        }
        /// <summary>
        /// Uses a case-sensitive exact match and returns the first such entry, or null when none
        /// matches.
        /// </summary>
        public BoxFileStampSettings GetBoxFileStampSettings(string stamp)
        {
            var query = from e in ValidBoxFileStamps
                        where e.Stamp == stamp
                        select e;
            return query.FirstOrDefault();
        }
        /// <summary>
        /// Updates the first entry with this stamp instead of adding a duplicate. A new stamp is
        /// appended at the end of the list.
        /// </summary>
        public void AddBoxFileStamp(string stamp, bool permitted)
        {
            var query = from e in ValidBoxFileStamps
                        where e.Stamp == stamp
                        select e;

            if (query.Count() != 0)
            {
                query.First().IsPermitted = permitted;
                return;
            }

            var bfss = new BoxFileStampSettings();
            bfss.Stamp = stamp;
            bfss.IsPermitted = permitted;
            ValidBoxFileStamps.AddLast(bfss);
        }

        /// <summary>
        /// Stamps new to this list are appended as the same objects that other holds, not copies,
        /// so later changes made through either settings object show in both. Stamps already
        /// present are merged field by field.
        /// </summary>
        public void Merge(BoxFileControlSettings other)
        {
            if (other == null) return;

            if (other.Setting_AllowBoxFileModelMismatch != null) Setting_AllowBoxFileModelMismatch = other.Setting_AllowBoxFileModelMismatch;

            if (other.ValidBoxFileStamps == null) return;
            for (var n = other.ValidBoxFileStamps.First; n != null; n = n.Next)
            {
                var existing = GetBoxFileStampSettings(n.Value.Stamp);
                if (existing == null) ValidBoxFileStamps.AddLast(n.Value);
                else existing.Merge(n.Value);
            }
        }
    }
    [XmlRoot("BoxFileStampSettings")]
    public class BoxFileStampSettings : SettingsNode
    {
        [XmlElement("Stamp")]
        public string Stamp { get; set; }
        [XmlElement("IsPermitted")]
        public bool? Setting_IsPermitted { get; set; }
        [XmlIgnore]
        public bool IsPermitted
        {
            get
            {
                // Throws when the IsPermitted element was absent. AddBoxFileStamp always sets it
                // on the entries it creates.
                return (bool)Setting_IsPermitted;
            }
            set
            {
                Setting_IsPermitted = value;
            }
        }

        public void Merge(BoxFileStampSettings other)
        {
            if (other == null) return;
            // A stamp that other leaves out keeps the local one. When called from
            // BoxFileControlSettings.Merge the stamps already match, so only IsPermitted can
            // change.
            if (other.Stamp != null) Stamp = other.Stamp;
            if (other.Setting_IsPermitted != null) Setting_IsPermitted = other.Setting_IsPermitted;
        }
    }
}
