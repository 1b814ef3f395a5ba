/*
 * Records and writes ECU serial numbers. One action registers the current item's value as a target
 * serial number when it lies between 1 and 99,999,999. The others share a helper that writes a
 * 32-bit serial either into a named byte map of the ECU template, least significant byte first, or
 * through the ECU system's SetSerialNumber when no map is named. setECUSerialNumber registers the
 * value as a target only after a successful write.
 */
using System;
using System.Xml.Serialization;

using EldaRix.EC3.Data;
using EldaRix.IO;
using EldaRix.Test.Equipment;

namespace EldaRix.Test.Script
{
    [XmlType("storeSerialNumberFromCurrentTest")]
    public class StoreSerialNumberFromCurrentTestAction : TestScriptAction
    {
        public override void Execute(TestContext context)
        {
            base.Execute(context);

            // Values outside 1 to 99,999,999, such as 0 or 100,000,000, are skipped without any
            // result or error. The int cast drops any fraction, so 12.7 is stored as 12.
            if ((Context.Item.ActualDecimalValue >= 1) && (Context.Item.ActualDecimalValue <= 99999999))
            {
                Context.Procedure.AddTargetSerialNumber((int)Context.Item.ActualDecimalValue, this.Device);
            }
        }
    }
}

namespace EldaRix.Test.Script
{
    public abstract class SetSerialNumberActionBase : TestScriptAction
    {
        [XmlAttribute("map")]
        public string varTargetMap { get; set; }
        public string TargetMap { get { return GetString(varTargetMap); } }

        /// <summary>
        /// Returns Success once the map path has reached SendTable, or otherwise the ECU system's
        /// own result.
        /// </summary>
        protected SystemResult setserialnumber(TestECUSystem iecu, UInt32 n)
        {
            SystemResult iresult;

            ECUTable itable = null;
            var imap = this.TargetMap;
            // A map name that is missing, empty or only whitespace falls through to the system
            // call. That branch dereferences iecu without the null check below, so callers must
            // pass a non-null ECU.
            if (imap != null)
                imap = imap.Trim();
            if (!string.IsNullOrEmpty(imap))
            {
                if (iecu == null)
                    throw new TestScriptActionException(this, Context, "Device " + this.Device + " not found.");

                itable = getecutable(iecu, imap);
                if (itable == null)
                    throw new TestScriptActionException(this, Context, "Serial number base map not found in template file.");
                // The map must hold at least four one-byte cells for the four serial bytes; any
                // cells past the fourth are left unchanged.
                if (itable.BytesPerCell != 1)
                    throw new TestScriptActionException(this, Context, "Serial number base map not a byte map.");
                if (itable.NumberBytes < 4)
                    throw new TestScriptActionException(this, Context, "Serial number base map must be at least 4 bytes long.");

                // The value is split least significant byte first: 0x12345678 becomes 0x78, 0x56,
                // 0x34, 0x12 in cells 0 to 3.
                itable.SetRawCell(0, (byte)(n & 0xFF));
                itable.SetRawCell(1, (byte)((n >> 8) & 0xFF));
                itable.SetRawCell(2, (byte)((n >> 16) & 0xFF));
                itable.SetRawCell(3, (byte)((n >> 24) & 0xFF));

                Context.Procedure.SendTable(iecu, itable);

                iresult = SystemResult.Success;
            }
            else
            {
                iresult = iecu.System.SetSerialNumber(n);
            }

            return iresult;
        }
    }
}

namespace EldaRix.Test.Script
{
    [XmlType("setECUSerialNumber")]
    public class SetECUSerialNumberAction : SetSerialNumberActionBase
    {
        #region Xml URL
        [XmlAttribute("value")]
        public string varValue { get; set; }
        /// <summary>
        /// Parsed each time it is read, so the value written and the value registered below come
        /// from the same attribute.
        /// </summary>
        public UInt32 Value { get { return GetDecU32(varValue); } }
        #endregion ;		

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            var iecu = getdevicekeyasECU();
            if (iecu == null)
                throw new TestScriptActionException(this, Context, "Device " + Device + " not found.");

            var iresult = setserialnumber(iecu, Value);

            if (iresult == SystemResult.Success)
            {
                SetAsDone();

                // Register serial number as a target one.
                Context.Procedure.AddTargetSerialNumber((int)Value, this.Device);
            }
            else
            {
                // On failure the SystemResult name becomes the failure text, and no target serial
                // number is registered.
                SetResult(TestFunctionStatus.Fail, iresult.ToString());
            }
        }
    }
}
