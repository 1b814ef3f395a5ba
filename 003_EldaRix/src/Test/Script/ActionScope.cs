/*
 * Script actions for a scope unit. Each looks up a TestScopeUnit by Device through
 * Context.Procedure and throws if none is defined. The actions then set the timebase, run a
 * capture, save samples to CSV, or read the serial number and min, max or mean voltage. The
 * voltage readers share GetScopePropertyBaseAction, which turns optional start and end times in
 * microseconds into sample indices from the scope's reported sample length and data count.
 * Readings go to SetResult and, when a key attribute is given, into a context variable as well.
 */
using System;
using System.Xml.Serialization;
using EldaRix.Test.Equipment;

namespace EldaRix.Test.Script
{
    [XmlType("setScopeTime")]
    public class SetScopeTimeAction : TestScriptAction
    {
        [XmlAttribute("oversample")]
        public string varOverSample { set; get; }
        public bool OverSample { get { return GetBool(varOverSample); } }
        [XmlAttribute("timeus")]
        public string varTimeMicroseconds { set; get; }
        public Double TimeMicroseconds { get { return GetDouble(varTimeMicroseconds); } }
        [XmlAttribute("samples")]
        public string varSamples { set; get; }
        public int Samples { get { return GetDec32(varSamples); } }
        public override void Execute(TestContext context)
        {
            base.Execute(context);
            TestScopeUnit o = Context.Procedure.GetTestEquipment<TestScopeUnit>(Device);
            if (o == null) throw new TestScriptActionException(this, Context, String.Format("Scope device {0} not defined.", Device));
            // SetTimebase receives the parsed time, sample count and oversample flag together; a
            // false return ends the script.
            if (!o.SetTimebase(TimeMicroseconds, Samples, OverSample))
                throw new TestScriptActionException(this, Context, "Could not set required scope timebase.");
        }
    }

    [XmlType("scopeRun")]
    public class ScopeRunAction : TestScriptAction
    {
        [XmlAttribute("chA")]
        public string varChannelA { set; get; }
        public bool ChannelA { get { return GetBool(varChannelA); } }
        [XmlAttribute("chB")]
        public string varChannelB { set; get; }
        public bool ChannelB { get { return GetBool(varChannelB); } }
        [XmlAttribute("abort")]
        public string varAbort { set; get; }
        public bool Abort { get { return GetBool(varAbort); } }
        [XmlAttribute("oversample")]
        public string varOverSample { set; get; }
        public int OverSample { get { return GetDec32(varOverSample); } }
        [XmlAttribute("timeouts")]
        public string varTimeout { set; get; }
        public Double Timeout { get { return GetDouble(varTimeout); } }

        /// <summary>
        /// XmlSerializer runs this constructor and then sets only the attributes present in the
        /// script. These strings are therefore the defaults: abort on failure, channel A on,
        /// channel B off, timeout 10.
        /// </summary>
        public ScopeRunAction()
        {
            varAbort = "true";
            varChannelA = "true";
            varChannelB = "false";
            varOverSample = "1";
            varTimeout = "10";
        }

        public override void Execute(TestContext context)
        {
            base.Execute(context);
            TestScopeUnit o = Context.Procedure.GetTestEquipment<TestScopeUnit>(Device);
            if (o == null) throw new TestScriptActionException(this, Context, String.Format("Scope device {0} not defined.", Device));
            bool success = o.Run(ChannelA, ChannelB, 1, Timeout);
            // With abort set to false, a failed capture is ignored and the script carries on.
            if (!success && Abort)
                throw new TestScriptActionException(this, Context, "Failed to take sample from scope. Either setup was incorrect or scope failed to triggger within timeout.");
        }
    }

    [XmlType("scopeSaveToCSV")]
    public class ScopeSaveToCSVAction : TestScriptAction
    {
        [XmlAttribute("pathname")]
        public string varPathname { set; get; }
        public string Pathname { get { return GetString(varPathname); } }
        public override void Execute(TestContext context)
        {
            base.Execute(context);
            TestScopeUnit o = Context.Procedure.GetTestEquipment<TestScopeUnit>(Device);
            if (o == null) throw new TestScriptActionException(this, Context, String.Format("Scope device {0} not defined.", Device));
            string parsedpathname = Pathname;
            // A false return from SaveToCSV ends the script with an exception.
            if (!o.SaveToCSV(parsedpathname))
                throw new TestScriptActionException(this, Context, "Failed to save sample data to CSV, do you have the file open elsewhere?");
        }
    }

    [XmlType("getScopeSerialNumber")]
    public class GetScopeSerialNumberAction : TestScriptAction
    {
        public override void Execute(TestContext context)
        {
            base.Execute(context);
            TestScopeUnit osc = Context.Procedure.GetTestEquipment<TestScopeUnit>(Device);
            if (osc == null) throw new TestScriptActionException(this, Context, String.Format("Scope device {0} not defined.", Device));

            // The scope's serial number is read fresh on each run and becomes the action's result.
            SetResult(osc.GetSerialNumber());
        }
    }

    public abstract class GetScopePropertyBaseAction : TestScriptAction
    {
        [XmlAttribute("channel")]
        public string varChannel { set; get; }
        public int Channel { get { return GetDec32(varChannel); } }
        [XmlAttribute("key")]
        public string varKey { set; get; }
        public string Key { get { return GetString(varKey); } }
        [XmlAttribute("startus")]
        public string varStartTime { set; get; }
        /// <summary>
        /// A missing attribute gives null, meaning no bound. GetDouble is only called when the
        /// attribute is present.
        /// </summary>
        public Double? StartTime { get { return varStartTime != null ? GetDouble(varStartTime) : (Double?)null; } }
        [XmlAttribute("endus")]
        public string varEndTime { set; get; }
        public Double? EndTime { get { return varEndTime != null ? GetDouble(varEndTime) : (Double?)null; } }
        /// <summary>
        /// This maps a time to a sample index by its fraction of the total sample length. For
        /// example, 250 us on a 1000 us capture of 5000 samples gives 0.25 * 5000 = 1250. A null
        /// time stays null, and no clamping to the data range is done here.
        /// </summary>
        protected int? getPoint(Double? time, TestScopeUnit osc)
        {
            if (time == null) return null;
            double tus = osc.GetSampleLengthMicroseconds();
            int nsamp = osc.GetSampleDataLength();
            double frac = (double)time / tus;
            double dpoint = nsamp * frac;
            // The cast truncates toward zero, so 1250.9 becomes index 1250.
            int ipoint = (int)dpoint;
            return ipoint;
        }
    }

    [XmlType("getScopeMinVoltage")]
    public class GetScopeMinVoltageAction : GetScopePropertyBaseAction
    {
        public override void Execute(TestContext context)
        {
            base.Execute(context);
            TestScopeUnit osc = Context.Procedure.GetTestEquipment<TestScopeUnit>(Device);
            if (osc == null) throw new TestScriptActionException(this, Context, String.Format("Scope device {0} not defined.", Device));

            // Null start or end indices are passed through as null. A null result is treated as
            // having no samples to read.
            Double? minv = osc.GetMinVolts(Channel, getPoint(StartTime, osc), getPoint(EndTime, osc));
            if (minv == null) throw new TestScriptActionException(this, Context, "Failed to read minimum scope voltage, no samples to read.");

            SetResult((Double)minv, 3);

            // The value is stored with Double's default ToString, so the saved text follows the
            // current culture's formatting.
            if (Key != null)
                Context.SetValue(Key, minv.ToString());
        }
    }

    [XmlType("getScopeMaxVoltage")]
    public class GetScopeMaxVoltageAction : GetScopePropertyBaseAction
    {
        public override void Execute(TestContext context)
        {
            base.Execute(context);
            TestScopeUnit osc = Context.Procedure.GetTestEquipment<TestScopeUnit>(Device);
            if (osc == null) throw new TestScriptActionException(this, Context, String.Format("Scope device {0} not defined.", Device));

            Double? minv = osc.GetMaxVolts(Channel, getPoint(StartTime, osc), getPoint(EndTime, osc));
            if (minv == null) throw new TestScriptActionException(this, Context, "Failed to read maximum scope voltage, no samples to read.");

            SetResult((Double)minv, 3);

            if (Key != null)
                Context.SetValue(Key, minv.ToString());
        }
    }

    [XmlType("getScopeMeanVoltage")]
    public class GetScopeMeanVoltageAction : GetScopePropertyBaseAction
    {
        [XmlAttribute("std")]
        public string varStdDevKey { set; get; }
        public string StdDevKey { get { return GetString(varStdDevKey); } }
        public override void Execute(TestContext context)
        {
            base.Execute(context);
            TestScopeUnit osc = Context.Procedure.GetTestEquipment<TestScopeUnit>(Device);
            if (osc == null) throw new TestScriptActionException(this, Context, String.Format("Scope device {0} not defined.", Device));

            Double stdev;
            // The standard deviation comes back through the out parameter alongside the mean.
            Double? minv = osc.GetMeanVolts(Channel, getPoint(StartTime, osc), getPoint(EndTime, osc), out stdev);
            if (minv == null) throw new TestScriptActionException(this, Context, "Failed to read maximum scope voltage, no samples to read.");

            SetResult((Double)minv, 3);

            if (Key != null)
                Context.SetValue(Key, minv.ToString());

            // The std attribute is optional and is independent of key, so either value can be
            // stored without the other.
            if (StdDevKey != null)
                Context.SetValue(StdDevKey, stdev.ToString());
        }
    }
}
