using System;
using System.Text;
using System.Xml.Serialization;
using EldaRix.EC3.Data;
using EldaRix.Test.Equipment;
using EldaRix.IO;
using EldaRix.Data;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// Defines a test script action that gets a value at  a cell in a table from an ECU.
    /// </summary>
    [XmlType("getValue")]
    public class GetValueAction : TestScriptAction
    {
        #region XML Sourced Properties

        [XmlAttribute("key")]
        public string varKey { get; set; }
        /// <summary>
        /// The key to access the ECUTable which is to be loaded.
        /// </summary>
        public string Key { get { return this.GetString(varKey); } }

        [XmlAttribute("x")]
        public string varX { get; set; }
        /// <summary>
        /// The x-index into which the cell is to be loaded.
        /// </summary>
        public uint X { get { return this.GetDecU32(varX); } }

        [XmlAttribute("y")]
        public string varY { get; set; }
        /// <summary>
        /// The y-index into which the cell is to be loaded (or 0 if not specified).
        /// </summary>
        public uint Y { get { return this.GetDecU32(varY); } }

        #endregion

        #region Action methods

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            TestECUSystem s = getdevicekeyasECU();
            if (s == null)
                throw new TestScriptActionException(this, Context, "Device " + Device + " not found.");

            EC3.Data.ECUTable t = getecutable(s, this.Key);

            if (t == null)
                throw new TestScriptActionException(this, Context, "Map " + Key + "not found.");


            // The table is read from the ECU first, so the cell reflects the unit's current
            // contents.
            Context.Procedure.LoadTable(s, t);

            // Formats other than the three below keep Default.
            DataStringFormat fo = DataStringFormat.Default;

            switch (this.Format)
            {
                case TestResultFormat.Binary:
                    fo = DataStringFormat.Binary;
                    break;

                case TestResultFormat.Decimal:
                    fo = DataStringFormat.Decimal;
                    break;

                case TestResultFormat.Hexadecimal:
                    fo = DataStringFormat.Hexadecimal;
                    break;
            }

            // Y defaults to 0 through GetDecU32 when omitted, which covers one-dimensional tables.
            EldaRix.Data.DataCell c = t.GetCell(X, Y, fo);

            // truncate the scaled value to the decimal places defined by the output axis scaling.
            if (t.Definition.OutputAxis != null)
            {
                int dp;
                if (c.Scaled != null && t.Definition.OutputAxis.IsScalingDefined)
                {
                    dp = t.Definition.OutputAxis.Scaling.MaximumDecimalPlaces;
                    // Explicit decimal places take priority over the scaling's maximum.
                    if (t.Definition.OutputAxis.Scaling.DecimalPlaces != null)
                        dp = t.Definition.OutputAxis.Scaling.DecimalPlaces.Value;

                    // The scaled value is truncated, not rounded; e.g. 12.3456 with 2 places gives
                    // 12.34.
                    c.Scaled = Maths.Truncate(c.Scaled.Value, dp, true);
                }
            }

            SetResult(c);
        }

        #endregion
    }
}
