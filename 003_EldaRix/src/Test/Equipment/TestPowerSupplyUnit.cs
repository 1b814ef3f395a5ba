using System.Collections.Generic;
using System.Text;

using EldaRix.IO;
using EldaRix.IO.Ethernet;
using EldaRix.IO.ModBus;
using EldaRix.IO.Serial;
using EldaRix.IO.Serial.TestEquipment;

namespace EldaRix.Test.Equipment
{
    /// <summary>
    /// Base class for equipment that acts as a DC power supply unit. This class is not designed to be
    /// directly instantiated. Instead, sub-classes will be created for specific
    /// equipment models.
    /// </summary>
    public abstract class TestPowerSupplyUnit : TestEquipment
    {
        public TestPowerSupplyUnit(string key, bool oninit) : base(key, oninit)
        {

        }

        /// <summary>
        /// Set the unit on or off.
        /// </summary>
        /// <param name="on"></param>
        /// <returns></returns>
        public virtual bool SetOnOff(bool on)
        {
            return false;
        }

        /// <summary>
        /// Set the voltage.
        /// </summary>
        /// <param name="volts"></param>
        /// <returns></returns>
        public virtual bool SetVoltage(double volts)
        {
            return false;
        }

        /// <summary>
        /// Set the current limit.
        /// </summary>
        /// <param name="amps"></param>
        /// <returns></returns>
        public virtual bool SetCurrentLimit(double amps)
        {
            return false;
        }

        /// <summary>
        /// Get the measured output voltage; returns Zero if command failed.
        /// </summary>
        /// <returns></returns>
        public virtual double GetMeasuredVoltage()
        {
            return 0.0;
        }

        /// <summary>
        /// Get the measured output current; returns Zero if command failed.
        /// </summary>
        /// <returns></returns>
        public virtual double GetMeasuredCurrent()
        {
            return 0.0;
        }

    }

    /// <summary>
    /// Compound TestEquipment to handle multiple DC PSUs under one umbrella.
    /// </summary>
    public class TestPowerSupplyUnitArray : TestPowerSupplyUnit
    {
        public readonly LinkedList<TestPowerSupplyUnit> Units;

        public readonly bool InParallel;

        public TestPowerSupplyUnitArray(string key, bool parallel, bool oninit) : base(key, oninit)
        {
            Units = new LinkedList<TestPowerSupplyUnit>();
            InParallel = parallel;
        }

        public void AddPSU(TestPowerSupplyUnit psu)
        {
            // Null units are ignored, so Units never holds null entries.
            if (psu != null)
            {
                Units.AddLast(psu);
            }
        }

        public override void Close()
        {
            foreach (TestPowerSupplyUnit e in Units)
            {
                e.Close();
            }
        }

        public override string GetIdentifier()
        {
            StringBuilder sb = new StringBuilder();
            foreach (TestPowerSupplyUnit unit in Units)
            {
                if (sb.Length > 0)
                    sb.Append("; ");

                sb.Append(unit.GetIdentifier());
            }

            // Units are joined with "; " in list order; the combined string is cached like a
            // single unit's identifier.
            CurrentIdentifier = sb.ToString();

            return CurrentIdentifier;
        }

        public override double GetMeasuredCurrent()
        {
            double total = 0;
            if (Units.Count > 0)
            {
                foreach (TestPowerSupplyUnit unit in Units)
                {
                    total += unit.GetMeasuredCurrent();
                }

                // A series stack shares one current, so the sum is averaged; in parallel the unit
                // currents add. Averaging on an empty list is avoided by the Count check.
                if (InParallel == false)
                {
                    total /= Units.Count;
                }
            }
            return total;
        }

        public override double GetMeasuredVoltage()
        {
            double total = 0;
            if (Units.Count > 0)
            {
                foreach (TestPowerSupplyUnit unit in Units)
                {
                    total += unit.GetMeasuredVoltage();
                }

                // A parallel bank shares one voltage, so the sum is averaged; in series the unit
                // voltages add. Averaging on an empty list is avoided by the Count check.
                if (InParallel == true)
                {
                    total /= Units.Count;
                }
            }
            return total;
        }

        public override bool IsOpen
        {
            get
            {
                // An empty array reports closed rather than vacuously open.
                if (Units.Count > 0)
                {
                    bool all_on = true;
                    foreach (TestPowerSupplyUnit unit in Units)
                    {
                        // Every unit is queried even after one reports closed; the result is true
                        // only when all are open.
                        all_on &= unit.IsOpen;
                    }
                    return all_on;
                }
                return false;
            }
        }

        public override void Reset()
        {
            foreach (TestPowerSupplyUnit e in Units)
            {
                e.Reset();
            }
        }

        public override bool SetCurrentLimit(double amps)
        {
            // An empty array reports failure so a caller never believes an output was set.
            if (Units.Count > 0)
            {
                bool all_on = true;
                foreach (TestPowerSupplyUnit unit in Units)
                {
                    // The limit goes to each unit unchanged, so for parallel units the total
                    // capability is the per-unit limit times the count.
                    all_on &= unit.SetCurrentLimit(amps);
                }
                return all_on;
            }
            return false;
        }

        public override bool SetOnOff(bool on)
        {
            if (Units.Count > 0)
            {
                bool all_on = true;
                foreach (TestPowerSupplyUnit unit in Units)
                {
                    // Every unit is switched even if an earlier one fails; the result is true only
                    // when all succeed.
                    all_on &= unit.SetOnOff(on);
                }
                return all_on;
            }
            return false;
        }

        public override bool SetVoltage(double volts)
        {
            if (Units.Count > 0)
            {
                bool all_on = true;
                foreach (TestPowerSupplyUnit unit in Units)
                {
                    all_on &= unit.SetVoltage(volts);
                }
                return all_on;
            }
            return false;
        }
    }

    /// <summary>
    /// A test power supply unit from Thurlby Thandar that connects via RS232. Any serial
    /// port device can be used; as long as serial traffic can be read and written,
    /// this driver is compatible with the device.
    /// </summary>
    public class TestTTISerialPowerSupply : TestPowerSupplyUnit
    {
        public ThurlbyThandarPowerSupplyUnit Device { get; protected set; }

        public TestTTISerialPowerSupply(string key, bool oninit) : base(key, oninit)
        {
            Device = new ThurlbyThandarPowerSupplyUnit();
        }

        public override bool Open(int port)
        {
            Port = Device.PortName = SerialDevice.SerialPortNameFromNumber(port);

            if (Device.Open(9600) == false)
                return false;

            // Note the device identifier.
            CurrentIdentifier = Device.GetIdentifier();
            // A device that opens but does not answer the identity query is closed again and
            // treated as absent.
            if (CurrentIdentifier == null)
            {
                Device.Close();
                return false;
            }

            IsOpen = true;

            base.Open();
            return true;
        }

        public override void Close()
        {
            Device.Close();

            base.Close();

            IsOpen = false;
        }

        public override bool SetOnOff(bool on)
        {
            // Device commands give no status, so true only means the command was sent while open.
            if (IsOpen == false)
                return false;

            if (on == true)
            {
                Device.SwitchOn();
            }
            else
            {
                Device.SwitchOff();
            }

            return true;
        }

        public override bool SetVoltage(double volts)
        {
            if (IsOpen == false)
                return false;

            Device.SetVoltage(volts);

            return true;
        }

        public override bool SetCurrentLimit(double amps)
        {
            if (IsOpen == false)
                return false;

            Device.SetCurrentLimit(amps);

            return true;
        }

        public override double GetMeasuredVoltage()
        {
            if (IsOpen == false)
                return 0.0;

            double? v = Device.GetOutputVoltage();
            // A failed read collapses to 0.0, which cannot be told apart from a genuine zero
            // output.
            if (v == null)
                return 0.0;
            else
                return (double)v;
        }

        public override double GetMeasuredCurrent()
        {
            if (IsOpen == false)
                return 0.0;

            double? v = Device.GetOutputCurrent();
            if (v == null)
                return 0.0;
            else
                return (double)v;
        }
    }

    /// <summary>
    /// A test power supply unit from EA that connects via a USB-RS232 conversion
    /// interface. As long as serial traffic can be read and written, 
    /// this driver is compatible with the device.
    /// </summary>
    public class TestEAPS2000USBPowerSupply : TestPowerSupplyUnit
    {
        public EAPS2000PowerSupply Device { get; protected set; }

        public TestEAPS2000USBPowerSupply(string key, bool oninit) : base(key, oninit)
        {
            Device = new EAPS2000PowerSupply();
        }

        public override bool Open(int port)
        {
            Port = Device.PortName = SerialDevice.SerialPortNameFromNumber(port);

            if (Device.Open(115200, EldaRix.Win32.Parity.Odd) == false)
                return false;

            // Note the device identifier.
            CurrentIdentifier = Device.GetIdentifier();
            if (CurrentIdentifier == null)
            {
                Device.Close();
                return false;
            }

            IsOpen = true;

            base.Open();
            return true;
        }

        public override void Close()
        {
            Device.Close();

            base.Close();

            IsOpen = false;
        }

        public override bool SetOnOff(bool on)
        {
            // Channel 0 is used for every call.
            return Device.SwitchOnOff(0, on);
        }

        public override bool SetVoltage(double volts)
        {
            return Device.SetVoltage(0, volts);
        }

        public override bool SetCurrentLimit(double amps)
        {
            return Device.SetCurrentLimit(0, amps);
        }

        public override double GetMeasuredVoltage()
        {
            return Device.GetOutputVoltage(0);
        }

        public override double GetMeasuredCurrent()
        {
            return Device.GetOutputCurrent(0);
        }
    }

    /// <summary>
    /// A test power supply unit from EA that is controlled via MODBUS.
    /// </summary>
    public abstract class TestEAPS9500PowerSupplyBase : TestPowerSupplyUnit
    {
        /// <summary>
        /// MODBUS port; set by the sub-class when opened.
        /// </summary>
        protected IPort m_port;

        /// <summary>
        /// The maximum voltage as identified by the device during open().
        /// </summary>
        public double MaxVoltage { get; protected set; }

        /// <summary>
        /// The maximum current as identified by the device during open().
        /// </summary>
        public double MaxCurrent { get; protected set; }

        public TestEAPS9500PowerSupplyBase(string key, bool oninit) : base(key, oninit)
        {
        }

        bool switchtoremote()
        {
            // Coil 402 selects remote control; it is written before each set or read so the unit
            // stays under remote control.
            return setcoil(402, true);
        }

        bool switchtolocal()
        {
            return setcoil(402, false);
        }

        bool setcoil(ushort reg, bool val)
        {
            if (IsOpen == false)
                return false;

            byte[] command = ModBusRTUUtil.WriteCoil(reg, val);
            m_port.Write(command, 0, command.Length);

            // A single Read is assumed to return the whole reply; a reply split across reads fails
            // the result check.
            byte[] data = new byte[64];
            int count = m_port.Read(data, 0, data.Length);
            ModBusRTUUtil.Result r = ModBusRTUUtil.GetWriteCoil(data, count);
            return r == ModBusRTUUtil.Result.Success;
        }

        bool setu16(ushort reg, ushort val)
        {
            if (IsOpen == false)
                return false;

            byte[] command = ModBusRTUUtil.WriteRegister(reg, val);
            m_port.Write(command, 0, command.Length);

            byte[] data = new byte[64];
            int count = m_port.Read(data, 0, data.Length);
            ModBusRTUUtil.Result r = ModBusRTUUtil.GetWriteRegister(data, count);
            return r == ModBusRTUUtil.Result.Success;
        }

        ushort? getu16(ushort reg)
        {
            if (IsOpen == false)
                return null;

            byte[] command = ModBusRTUUtil.ReadRegister(reg, 1);
            m_port.Write(command, 0, command.Length);

            byte[] data = new byte[64];
            int count = m_port.Read(data, 0, data.Length);
            ushort r;
            ModBusRTUUtil.Result rr = ModBusRTUUtil.GetRegisterU16(data, count, out r);
            if (rr == ModBusRTUUtil.Result.Success)
                return r;
            else
                return null;

        }

        double? getfloat(ushort reg)
        {
            if (IsOpen == false)
                return null;

            // A float occupies two 16-bit registers.
            byte[] command = ModBusRTUUtil.ReadRegister(reg, 2);
            m_port.Write(command, 0, command.Length);

            byte[] data = new byte[64];
            int count = m_port.Read(data, 0, data.Length);
            double r;
            ModBusRTUUtil.Result rr = ModBusRTUUtil.GetRegisterFloat(data, count, out r);
            if (rr == ModBusRTUUtil.Result.Success)
                return r;
            else
                return null;
        }

        string getstring(ushort reg, ushort wordCount)
        {
            if (IsOpen == false)
                return null;

            byte[] command = ModBusRTUUtil.ReadRegister(reg, wordCount);
            m_port.Write(command, 0, command.Length);

            // Larger buffer because a string read can span up to wordCount registers.
            byte[] data = new byte[128];
            int count = m_port.Read(data, 0, data.Length);
            string r;
            ModBusRTUUtil.Result rr = ModBusRTUUtil.GetRegisterString(data, count, out r);
            if (rr == ModBusRTUUtil.Result.Success)
                return r;
            else
                return null;
        }

        public override bool Open()
        {
            // base.Open runs before the port is probed; the caller must already have set m_port
            // and IsOpen, since every register helper returns failure while IsOpen is false.
            base.Open();

            // Limits are cleared first so a failed open leaves SetVoltage and SetCurrentLimit
            // refusing to act.
            MaxVoltage = 0.0;
            MaxCurrent = 0.0;

            // Switch to remote control mode
            switchtoremote();

            // Read the name of the power supply.
            CurrentIdentifier = getstring(1, 20);

            // Read the voltage and curent limits.
            double? max_voltage = getfloat(121);
            double? max_current = getfloat(123);
            // Either limit unreadable fails the open, since every setpoint and readback scale
            // depends on both.
            if (max_voltage == null || max_current == null)
                return false;

            // Validate the limits; the following are guessed from the range of 
            // devices we have seen in the past (0-750V, and 0-60A)
            if (max_voltage == 0.0
                || max_current == 0)
                return false;
            // Accepted range is 40..750 V and 4..60 A; anything else is taken as a bad or unknown
            // reply.
            if (max_voltage < 40.0 || max_voltage > 750.0)
                return false;
            if (max_current < 4.0 || max_current > 60.0)
                return false;

            MaxVoltage = (double)max_voltage;
            MaxCurrent = (double)max_current;

            return true;
        }

        public override void Close()
        {
            // Hand the unit back to local control before the port is closed.
            switchtolocal();

            base.Close();
        }

        public override bool SetOnOff(bool on)
        {
            switchtoremote();
            return setcoil(405, on);
        }

        public override bool SetVoltage(double volts)
        {
            // MaxVoltage stays 0.0 until Open validates it, which also keeps the division below
            // from running on zero.
            if (IsOpen == false || MaxVoltage == 0.0)
                return false;

            switchtoremote();

            // Scale to the device's 0..52428 setpoint range relative to MaxVoltage read during
            // Open; e.g. 30 V on a 60 V unit gives 30/60*52428 = 26214. Values outside the range
            // are clamped, so negative or over-range requests never wrap when cast to ushort.
            double v = volts / MaxVoltage * (double)52428.0;
            if (v < 0.0)
                v = 0.0;
            if (v > (double)52428.0)
                v = (double)52428.0;

            return setu16(500, (ushort)v);
        }

        public override bool SetCurrentLimit(double amps)
        {
            if (IsOpen == false || MaxCurrent == 0.0)
                return false;

            switchtoremote();

            // Same scaling as the voltage setpoint but against MaxCurrent; e.g. 5 A on a 20 A unit
            // gives 5/20*52428 = 13107.
            double v = amps / MaxCurrent * (double)52428.0;
            if (v < 0.0)
                v = 0.0;
            if (v > (double)52428.0)
                v = (double)52428.0;

            return setu16(501, (ushort)v);
        }

        public override double GetMeasuredVoltage()
        {
            if (IsOpen == false)
                return 0.0;

            switchtoremote();

            ushort? u = getu16(507);
            if (u == null)
                return 0.0;

            // Readback spans the full 0..65535 range, mapped to 1.25 times the nominal maximum;
            // e.g. a reading of 52428 on a 60 V unit gives 52428/65535*75 = about 60 V, so the
            // setpoint and readback scales agree at nominal.
            return ((double)u / 65535.0 * (MaxVoltage * 1.25));
        }

        public override double GetMeasuredCurrent()
        {
            if (IsOpen == false)
                return 0.0;

            switchtoremote();

            ushort? u = getu16(508);
            if (u == null)
                return 0.0;

            // Same 1.25 headroom mapping as the voltage readback, applied to MaxCurrent.
            return ((double)u / 65535.0 * (MaxCurrent * 1.25));
        }

    }

    /// <summary>
    /// A test power supply unit that connects via a USB-RS232 conversion interface
    /// and is derived from EA's EAPS-9500 design.
    /// </summary>
    public class TestEAPS9500USBPowerSupply : TestEAPS9500PowerSupplyBase
    {
        Win32SerialPort m_serialport;

        public TestEAPS9500USBPowerSupply(string key, bool oninit) : base(key, oninit)
        {
        }

        public override bool Open(int port)
        {
            m_serialport = new Win32SerialPort(SerialDevice.SerialPortNameFromNumber(port),
                38400,
                EldaRix.Win32.Parity.None, 8);
            m_port = m_serialport;

            if (m_serialport.TryOpen() == false)
                return false;

            // IsOpen must be true before base.Open, because the register helpers it uses refuse to
            // talk otherwise.
            IsOpen = true;

            IsOpen = base.Open();
            if (IsOpen == false)
            {
                // On a failed open the serial port is closed and the port references are dropped.
                m_serialport.Close();
                m_serialport = null;
                m_port = null;
            }

            return IsOpen;
        }

        public override void Close()
        {
            // base.Close sends the switch-to-local command, so it has to run while the port is
            // still open.
            base.Close();

            m_serialport?.Close();

            IsOpen = false;
        }
    }

    /// <summary>
    /// A test power supply unit that connects via an Ethernet or wifi network
    /// through a TCP port and is derived from EA's EAPS-9500 design.
    /// </summary>
    public class TestEAPS9500NetworkPowerSupply : TestEAPS9500PowerSupplyBase
    {
        TCPPort m_netport;

        public TestEAPS9500NetworkPowerSupply(string key, bool oninit) : base(key, oninit)
        {
        }

        /// <summary>
        /// Open the device over a TCP connection.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public bool Open(string address, int port)
        {
            // Any port number below 80 is replaced with 5025.
            if (port < 80)
                port = 5025; // Standard SCPI port, if port number not set.

            m_netport = new TCPPort(address, port);
            m_port = m_netport;
            // Lets the TCP port reconnect when writing after the link drops.
            m_netport.ReOpenForWrite = true;

            if (m_netport.Open() == false)
                return false;

            IsOpen = true;

            IsOpen = base.Open();
            if (IsOpen == false)
            {
                m_netport.Close();
                m_netport = null;
                m_port = null;
            }

            return IsOpen;
        }

        public override void Close()
        {
            // The local-control command must go out before the TCP link closes.
            base.Close();

            m_netport?.Close();

            IsOpen = false;
        }
    }
}
