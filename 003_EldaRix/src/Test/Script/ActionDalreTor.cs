/*
 * Script actions that drive a serial-link device simulator. Each one is built from a script
 * element named by its XmlType and holds its attributes as raw strings, which are parsed only when
 * the typed property is read during Execute. Every Execute first calls base.Execute and then
 * fetches the TestDalreTorSimulator keyed by the action's Device. The get actions copy counters or
 * decoded incoming values into the result. The set actions write fields and send flags on the
 * simulator's outgoing message objects, and the start and stop actions control the simulator and
 * its cleanup.
 */
using System.Xml.Serialization;
using EldaRix.Test.Equipment;
using EldaRix.IO.Serial.ObmenixRs422;

namespace EldaRix.Test.Script
{
    [XmlType("getAceLinkBadIncomingMessageCount")]
    public class GetAceLinkBadIncomingMessageCountAction : TestScriptAction
    {
        public override void Execute(TestContext context)
        {
            base.Execute(context);
            TestDalreTorSimulator sim = this.getdevicekeyedtesthardware<TestDalreTorSimulator>();
            // The result is the sum of the bad-header and bad-CRC counters, so a script cannot
            // tell them apart. For example, 2 bad headers plus 1 bad CRC gives 3.
            SetResult(sim.Simulator.TotalBadHeaderMessagesRecieved + sim.Simulator.TotalBadCrcMessagesRecieved);
        }
    }

    [XmlType("getAceLinkGoodIncomingMessageCount")]
    public class GetAceLinkGoodIncomingMessageCountAction : TestScriptAction
    {
        public override void Execute(TestContext context)
        {
            base.Execute(context);
            TestDalreTorSimulator sim = this.getdevicekeyedtesthardware<TestDalreTorSimulator>();
            SetResult(sim.Simulator.TotalGoodMessagesRecieved);
        }
    }

    [XmlType("getAceLinkIncomingMessageValue")]
    public class GetAceLinkIncomingMessageValueAction : TestScriptAction
    {
        [XmlAttribute("variable")]
        public string varVariable { set; get; }
        /// <summary>
        /// The enum is parsed from the raw attribute string on each read, so a bad name only
        /// surfaces when Execute runs, not when the script loads.
        /// </summary>
        public ObmenixIncomingMessageVariable Variable { get { return GetEnum<ObmenixIncomingMessageVariable>(varVariable); } }
        public override void Execute(TestContext context)
        {
            base.Execute(context);
            TestDalreTorSimulator sim = this.getdevicekeyedtesthardware<TestDalreTorSimulator>();
            double val;
            long err;
            string etxt;
            // The value, error code and error text all come from the simulator's last incoming
            // message and are passed to SetResult unchanged.
            sim.Simulator.IncomingMessage.GetVariableValue(Variable, out val, out err, out etxt);
            SetResult(val, err, etxt);
        }
    }

    [XmlType("getAceLinkTotalIncomingMessageCount")]
    public class GetAceLinkTotalIncomingMessageCountAction : TestScriptAction
    {
        public override void Execute(TestContext context)
        {
            base.Execute(context);
            TestDalreTorSimulator sim = this.getdevicekeyedtesthardware<TestDalreTorSimulator>();
            SetResult(sim.Simulator.TotalMessagesRecieved);
        }
    }

    [XmlType("sendAceLinkAsynchronousMessage")]
    public class SendAceLinkAsynchronousMessageAction : TestScriptAction
    {
        public override void Execute(TestContext context)
        {
            base.Execute(context);
            TestDalreTorSimulator sim = this.getdevicekeyedtesthardware<TestDalreTorSimulator>();
            // A false return from SendNonPeriodic stops the script with an exception instead of
            // recording a result.
            if (!sim.Simulator.SendNonPeriodic())
                throw new TestScriptActionException(this, Context, "Failed to obmenix ace-link send asynchronous message.");
        }
    }

    [XmlType("setAceLinkLowRateMessage")]
    public class SetAceLinkLowRateMessageAction : TestScriptAction
    {
        [XmlAttribute("send")]
        public string varSend { set; get; }
        public bool Send { get { return GetBool(varSend); } }
        [XmlAttribute("powersetting")]
        public string varPowerSetting { set; get; }
        public ObmenixPowerSettingMode PowerSetting { get { return GetEnum<ObmenixPowerSettingMode>(varPowerSetting); } }
        [XmlAttribute("baro")]
        public string varBaroPressure { set; get; }
        public double BaroPressure { get { return GetDouble(varBaroPressure); } }
        [XmlAttribute("serialnum")]
        public string varSerialNumber { set; get; }
        public double SerialNumber { get { return GetDouble(varSerialNumber); } }
        [XmlAttribute("tailnum")]
        public string varTailNumber { set; get; }
        /// <summary>
        /// GetDecU16 parses the attribute as a decimal 16-bit unsigned value, the type the message
        /// field takes.
        /// </summary>
        public ushort TailNumber { get { return GetDecU16(varTailNumber); } }
        [XmlAttribute("airtemp")]
        public string varAirTemperature { set; get; }
        public double AirTemperature { get { return GetDouble(varAirTemperature); } }
        [XmlAttribute("gpsweek")]
        public string varGPSWeek { set; get; }
        public ushort GPSWeek { get { return GetDecU16(varGPSWeek); } }
        [XmlAttribute("gpstimeofweek")]
        public string varGPSTimeOfWeek { set; get; }
        public double GPSTimeOfWeek { get { return GetDouble(varGPSTimeOfWeek); } }

        public override void Execute(TestContext context)
        {
            base.Execute(context);
            TestDalreTorSimulator sim = this.getdevicekeyedtesthardware<TestDalreTorSimulator>();

            // This flag only controls whether the low-rate message is sent. The fields below are
            // written whether Send is true or false.
            sim.Simulator.SendLowRateMessage = Send; 

            sim.Simulator.LowRateMessage.PowerSettingMode = PowerSetting;
            // Doubles are narrowed to float, which keeps about 7 significant digits. For example,
            // a serial number of 123456789 is stored as 123456792.
            sim.Simulator.LowRateMessage.BaroPressure = (float)BaroPressure;
            sim.Simulator.LowRateMessage.SerialNumber = (float)SerialNumber; // Do this before setting tail number
            sim.Simulator.LowRateMessage.AirVehicleTailNumber = TailNumber;
            sim.Simulator.LowRateMessage.AirTemperature = (float)AirTemperature;
            sim.Simulator.LowRateMessage.GPSWeek = GPSWeek;
            sim.Simulator.LowRateMessage.GPSTimeOfWeek = (float)GPSTimeOfWeek;
        }
    }

    [XmlType("setAceLinkHighRateMessage")]
    public class SetAceLinkHighRateMessageAction : TestScriptAction
    {
        [XmlAttribute("send")]
        public string varSend { set; get; }
        public bool Send { get { return GetBool(varSend); } }
        [XmlAttribute("throttlecommand")]
        public string varThrottleCommand { set; get; }
        public double ThrottleCommand { get { return GetDouble(varThrottleCommand); } }
        [XmlAttribute("throttlereport")]
        public string varThrottleReport { set; get; }
        public double ThrottleReport { get { return GetDouble(varThrottleReport); } }
        [XmlAttribute("busvoltage")]
        public string varBusVoltage { set; get; }
        public double BusVoltage { get { return GetDouble(varBusVoltage); } }

        public override void Execute(TestContext context)
        {
            base.Execute(context);
            TestDalreTorSimulator sim = this.getdevicekeyedtesthardware<TestDalreTorSimulator>();
            // This works the same way as the low-rate action: the send flag and the three float
            // fields are set independently, and nothing is sent here.
            sim.Simulator.SendHighRateMessage = Send;
            sim.Simulator.HighRateMessage.ThrottleCommand = (float)ThrottleCommand;
            sim.Simulator.HighRateMessage.ThrottleReport = (float)ThrottleReport;
            sim.Simulator.HighRateMessage.BusVoltage = (float)BusVoltage;
        }
    }

    /// <summary>
    /// Scripts must use the XmlType name, which differs from the class name.
    /// </summary>
    [XmlType("setAceLinkAsynchronousRateMessage")]
    public class SetAceLinkAsynchronousMessageAction : TestScriptAction
    {
        [XmlAttribute("ignitioncheckmode")]
        public string varIgnitionCheckMode { set; get; }
        public ObmenixIgnitionCheckMode IgnitionCheckMode { get { return GetEnum<ObmenixIgnitionCheckMode>(varIgnitionCheckMode); } }
        [XmlAttribute("enginekillmode")]
        public string varEngineKillMode { set; get; }
        public ObmenixEngineKillMode EngineKillMode { get { return GetEnum<ObmenixEngineKillMode>(varEngineKillMode); } }

        public override void Execute(TestContext context)
        {
            base.Execute(context);
            TestDalreTorSimulator sim = this.getdevicekeyedtesthardware<TestDalreTorSimulator>();
            // These only set fields on the non-periodic message. Sending is a separate step,
            // sendAceLinkAsynchronousMessage, which calls SendNonPeriodic.
            sim.Simulator.NonPeriodMessage.IgnitionCheckMode = IgnitionCheckMode;
            sim.Simulator.NonPeriodMessage.EngineKillMode = EngineKillMode;
        }
    }

    [XmlType("startAceLinkSimulator")]
    public class StartAceLinkSimulatorAction : TestScriptAction
    {
        /// <summary>
        /// This is a plain enum field bound by XmlSerializer, unlike the string-backed attributes.
        /// An unknown protocol name therefore fails when the script is deserialized, not in
        /// Execute.
        /// </summary>
        [XmlAttribute("protocol")]
        public DalreTorProtocol Protocol;
	
        public override void Execute(TestContext context)
        {
            base.Execute(context);
            TestDalreTorSimulator sim = this.getdevicekeyedtesthardware<TestDalreTorSimulator>();

            // A failed start throws before ManageCleanup, so a cleanup is set up only when the
            // simulator actually started.
            if (!sim.Simulator.Start(Protocol))
                throw new TestScriptActionException(this, Context, "Could not start the Ace-Link simulator. Wrong port?");

            // ShouldCleanup and getCleanupAction below supply the cleanup: a stop action for the
            // same device.
            ManageCleanup();
        }

        [XmlIgnore]
        public override bool ShouldCleanup { get { return true; } }
        protected override TestScriptAction getCleanupAction()
        {
            // Copying Device into varDevice makes the cleanup stop the same simulator this action
            // started.
            return new StopAceLinkSimulatorAction() { varDevice = Device };
        }

        public override bool MatchesForCleanup(TestScriptAction other)
        {
            //we dont enable cleanup for this action, its started by the script where the port is open.
            return false;
        }
    }

    [XmlType("stopAceLinkSimulator")]
    public class StopAceLinkSimulatorAction : TestScriptAction
    {
        public override void Execute(TestContext context)
        {
            base.Execute(context);
            TestDalreTorSimulator sim = this.getdevicekeyedtesthardware<TestDalreTorSimulator>();
            sim.Simulator.Stop();
            // Stop also calls ManageCleanup. Through MatchesForCleanup it is paired with any other
            // stop action on the same device, including the one made by getCleanupAction.
            ManageCleanup();
        }

        public override bool MatchesForCleanup(TestScriptAction other)
        {
            // Both checks must pass. A stop action for a different device does not match.
            if (other is StopAceLinkSimulatorAction)
                if (other.Device == Device)
                    return true;
            return false;
        }
    }
}
