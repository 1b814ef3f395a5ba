/*
 * Lets XML test scripts drive bench power supplies: connect an array of supplies, set voltage and
 * current limit, read measured voltage and current, and abort when the current is out of range.
 * Each action is read from an XML element. Its raw attribute strings sit in var-prefixed
 * properties and are converted on every read through the TestScriptAction helpers. Every Execute
 * calls base.Execute first and then works through the Context property rather than its parameter.
 * Each single-supply action finds its TestPowerSupplyUnit by the Device key and throws
 * TestScriptActionException when none is registered.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

using EldaRix.Collections;
using EldaRix.EC3.Data;
using EldaRix.Test.Equipment;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// One Unit entry of a connectPSUArray element. Its typed getters resolve through Parent, so
    /// Parent must be assigned, which ConnectPSUArrayAction.PostRead does, before Port, Type or
    /// Address are read; while Parent is still null they throw NullReferenceException.
    /// </summary>
    [XmlRoot("PSUConfig")]
    public class PSUConfig
    {
        #region Xml PSUConfig
        [XmlAttribute("port")]
        public string varPort { get; set; }
        /// <summary>
        /// Converted from the raw string on each access; nothing is cached.
        /// </summary>
        public int Port { get { return Parent.GetDec32(varPort); } }
        [XmlAttribute("type")]
        public string varType { get; set; }
        public PSUType Type { get { return Parent.GetEnum<PSUType>(varType); } }
        [XmlAttribute("url")]
        public string varAddress { get; set; }
        public string Address { get { return Parent.GetString(varAddress); } }
        /// <summary>
        /// Kept out of serialization; it is a runtime back-reference set after the script is read.
        /// </summary>
        [XmlIgnore]
        public TestScriptAction Parent { get; set; }
     #endregion
    }

    /// <summary>
    /// Connects several supplies under one Device key and, when there is a current item, records
    /// whether a device came back.
    /// </summary>
    [XmlType("connectPSUArray")]
    public class ConnectPSUArrayAction : TestScriptAction
    {
        #region Xml setpsuarray
        [XmlArray("Units")]
        [XmlArrayItem("Unit")]
        public SerializableLinkedList<PSUConfig> Units { get; set; }
        [XmlAttribute("parallel")]
        public string varParallel { get; set; }
        public bool Parallel { get { return GetBool(varParallel); } }
        #endregion

        public ConnectPSUArrayAction()
        {
            // Units starts as an empty list, so a script without a Units element still gives
            // PostRead a list to iterate.
            this.Units = new SerializableLinkedList<PSUConfig>();
        }

        public override void PostRead(TestScript script)
        {
            base.PostRead(script);

            // Each unit is linked to this action so its getters can use the action's conversion
            // helpers.
            foreach (var unit in this.Units)
            {
                unit.Parent = this;
            }
        }

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            // The last argument is true only while the procedure is in its Init phase; Parallel
            // comes from the parallel attribute.
            TestEquipment device = Context.Procedure.ConnectToPSUArray(Device, Units, Parallel, Context.Phase == TestProcedurePhase.Init);

            // Without a current item no result is recorded, and a null device goes unreported.
            if (Context.Item != null)
            {
                this.SetResult(device != null ? TestFunctionStatus.Pass : TestFunctionStatus.Fail);
            }
        }
    }
}

namespace EldaRix.Test.Script
{
    [XmlType("setPSUVoltage")]
    public class SetPSUVoltageAction : TestScriptAction
    {
        #region Xml URL
        [XmlAttribute("volts")]
        public string varVolts { get; set; }
        public double Volts { get { return GetDouble(varVolts); } }
        #endregion ;		

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            var ipsu = Context.Procedure.GetTestEquipment<TestPowerSupplyUnit>(this.Device);
            if (ipsu == null)
                throw new TestScriptActionException(this, Context, string.Format("PSU {0} not defined.", this.Device));

            // SetVoltage returning false is turned into a script error; the volts attribute is
            // parsed here, at execution time.
            if (!ipsu.SetVoltage(this.Volts))
                throw new TestScriptActionException(this, Context, string.Format("Failed PSU {0} command. Check connection with PSU.", this.Device));
        }
    }
}

namespace EldaRix.Test.Script
{
    [XmlType("setPSUCurrentLimit")]
    public class SetPSUCurrentLimitAction : TestScriptAction
    {
        #region Xml URL
        [XmlAttribute("amps")]
        public string varAmps { get; set; }
        public double Amps { get { return GetDouble(varAmps); } }
        #endregion ;		

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            var ipsu = Context.Procedure.GetTestEquipment<TestPowerSupplyUnit>(this.Device);
            if (ipsu == null)
                throw new TestScriptActionException(this, Context, string.Format("PSU {0} not defined.", this.Device));

            // Same pattern as setPSUVoltage: a false return from SetCurrentLimit aborts the step
            // with a connection message.
            if (!ipsu.SetCurrentLimit(this.Amps))
                throw new TestScriptActionException(this, Context, string.Format("Failed PSU {0} command. Check connection with PSU.", this.Device));
        }
    }
}

namespace EldaRix.Test.Script
{
    [XmlType("getPSUMeasuredVoltage")]
    public class GetPSUMeasuredVoltageAction : TestScriptAction
    {
        public override void Execute(TestContext context)
        {
            base.Execute(context);

            var ipsu = Context.Procedure.GetTestEquipment<TestPowerSupplyUnit>(this.Device);
            if (ipsu == null)
                throw new TestScriptActionException(this, Context, string.Format("PSU {0} not defined.", this.Device));

            // The reading is passed through Maths.Truncate with 3 and false before being stored as
            // the result in volts.
            var ivoltage = Maths.Truncate(ipsu.GetMeasuredVoltage(), 3, false);

            this.SetResult(ivoltage);
            this.SetUnit("V");
        }
    }
}

namespace EldaRix.Test.Script
{
    [XmlType("getPSUMeasuredCurrent")]
    public class GetPSUMeasuredCurrentAction : TestScriptAction
    {
        #region Xml URL		
        [XmlAttribute("min")]
        public string varMinimum { get; set; }
        /// <summary>
        /// A missing min or max attribute gives null, which means no bound on that side.
        /// </summary>
        public double? Minimum { get {return varMinimum == null ? (double?)null : GetDouble(varMinimum); } }
        [XmlAttribute("max")]
        public string varMaximum { get; set; }
        public double? Maximum { get { return varMaximum == null ? (double?)null : GetDouble(varMaximum); } }
        [XmlAttribute("ms")]
        public string varTimeout { get; set; }
        public int Timeout { get { return GetDec32(varTimeout); } }
        [XmlAttribute("avg")]
        public string varAverage { get; set; }
        public int? Average { get { return varAverage == null ? (int?)null : GetDec32(varAverage); } }
        #endregion ;

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            var ipsu = Context.Procedure.GetTestEquipment<TestPowerSupplyUnit>(this.Device);
            if (ipsu == null)
                throw new TestScriptActionException(this, Context, string.Format("PSU {0} not defined.", this.Device));

            // When at least one bound is set, polling runs as a do-while, so there is always at
            // least one reading, even with ms of 0. It stops once the reading is inside the bounds
            // or Timeout milliseconds have passed, with no pause between readings. For example,
            // with min 0.5, max 1.0 and ms 2000, readings of 0.2 and 0.4 keep it looping and 0.7
            // ends it. Timeout is parsed only on this path.
            if (this.Minimum != null || this.Maximum != null)
            {
                var columeout = DateTime.Now;

                double icurrentmeasured;
                bool izerocurrentok, ifullcurrentok;

                do
                {
                    icurrentmeasured = ipsu.GetMeasuredCurrent();

                    izerocurrentok = true;
                    if (this.Minimum != null && icurrentmeasured < this.Minimum)
                        izerocurrentok = false;

                    ifullcurrentok = true;
                    if (this.Maximum != null && icurrentmeasured > this.Maximum)
                        ifullcurrentok = false;
                }
                while ((izerocurrentok == false || ifullcurrentok == false) && (DateTime.Now - columeout).TotalMilliseconds < this.Timeout);
            }

            // The wait above never fails the step; whether or not the bounds were met, the stored
            // result comes from fresh readings taken below.
            var iaverage = 0;
            if (this.Average != null)
                iaverage = (int)this.Average;

            double icurrent;

            // A missing avg, or a value of 0 or 1, gives a single reading.
            if (iaverage < 2)
            {
                icurrent = Maths.Truncate(ipsu.GetMeasuredCurrent(), 3, false);
            }
            else
            {
                icurrent = 0;
                // Averages avg readings. For example, avg 4 with readings 1.0, 1.2, 1.1 and 1.3
                // sums to 4.6 and gives 1.15 before truncation.
                for (var icount = 0; icount < iaverage; icount++)
                    icurrent = icurrent + ipsu.GetMeasuredCurrent();

                icurrent = Maths.Truncate(icurrent / iaverage, 3, false);
            }

            this.SetResult(icurrent);
            this.SetUnit("A");
        }
    }

    /// <summary>
    /// Reads the current once and throws if it lies outside the range, which stops the script at
    /// this step.
    /// </summary>
    [XmlType("abortIfPSUMeasuredCurrentOutOfRange")]
    public class AbortIfPSUMeasuredCurrentOutOfRangeAction : TestScriptAction
    {
        #region Xml URL		
        [XmlAttribute("min")]
        public string varMinimum { get; set; }
        public double Minimum { get { return GetDouble(varMinimum); } }
        [XmlAttribute("max")]
        public string varMaximum { get; set; }
        public double Maximum { get { return GetDouble(varMaximum); } }
        #endregion ;

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            var ipsu = Context.Procedure.GetTestEquipment<TestPowerSupplyUnit>(this.Device);
            if (ipsu == null)
                throw new TestScriptActionException(this, Context, string.Format("PSU {0} not defined.", this.Device));

            var icurrentmeasured = ipsu.GetMeasuredCurrent();
            // The raw reading is stored before the check, so it is recorded even when the step
            // aborts; unlike getPSUMeasuredCurrent it is not truncated.
            this.SetResult(icurrentmeasured);

            // Min and Max let the bounds be given in either order; min 2 with max 1 still checks
            // the range 1 to 2.
            var iminimum = Math.Min(this.Minimum, this.Maximum);
            var imaximum = Math.Max(this.Minimum, this.Maximum);

            if (icurrentmeasured < iminimum || icurrentmeasured > imaximum)
            {
                throw new TestScriptActionException(this, Context, string.Format("Measured PSU Current {0} outside of {1} to {2} range. Aborting.", icurrentmeasured, iminimum, imaximum));
            }
        }
    }
}
