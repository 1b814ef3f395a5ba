/*
 * Script actions for a Nano test board: connecting to it, reading its identifier, and sending it a
 * numbered request with a parameter. The connect action registers the board through
 * Context.Procedure, and the other two fetch it by Device name and record that device on the
 * current item. The request action turns the 32-bit reply into a result according to the action's
 * result format, decimal by default.
 */
using System;
using System.Xml.Serialization;
using EldaRix.IO.Serial;
using EldaRix.IO.Serial.TestEquipment;
using EldaRix.Test.Equipment;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// Connects the board named by Device on a decimal port number; the last argument tells the
    /// procedure whether this runs in the Init phase.
    /// </summary>
    [XmlType("connectToNano")]
    public class ConnectToNanoAction: TestScriptAction
    {
        [XmlAttribute("port")]
        public string varPort { get; set; }
        public Int32 Port
        {
            get
            {
                return GetDec32(varPort);
            }
        }

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            TestEquipment nc = Context.Procedure.ConnectToNano(Device, Port, Context.Phase == TestProcedurePhase.Init);

            // Results are recorded only when there is a current item, so outside an item a failed
            // connection leaves no trace here; on success the board's identifier is recorded
            // before the pass status.
            if (Context.Item != null)
            {
                if (nc != null)
                {
                    SetResult(nc.CurrentIdentifier);
                }
                SetResult(nc != null ? TestFunctionStatus.Pass : TestFunctionStatus.Fail);
            }
        }
    }

    /// <summary>
    /// Reads the identifier from the board named by Device and stores it as the result; an empty or
    /// null identifier throws.
    /// </summary>
    [XmlType("nanoGetIdentifier")]
    public class NanoGetIdentifierAction : TestScriptAction
    {
        public override void Execute(TestContext context)
        {
            base.Execute(context);

            TestNanoBoard nano = gettesthardware<TestNanoBoard>(Device);
            if (context.Item != null) context.Item.Device = Device;
            
            string id = nano.GetIdentifier();
            if (string.IsNullOrEmpty(id))
            {
                throw new TestScriptActionException(this, Context, string.Format("Nano get identifier failed for device {0}.", Device));
            }
            SetResult(id);
        }
    }

    /// <summary>
    /// Sends a request id and a parameter, both decimal 16-bit values, to the board and converts
    /// the 32-bit reply according to the result format.
    /// </summary>
    [XmlType("nanoSend")]
    public class NanoSendAction : TestScriptAction
    {
        [XmlAttribute("id")]
        public string varRequestId { get; set; }
        public UInt16 RequestId
        {
            get
            {
                return GetDecU16(varRequestId);
            }
        }

        [XmlAttribute("param")]
        public string varRequestParameter { get; set; }
        public UInt16 RequestParameter
        {
            get
            {
                return GetDecU16(varRequestParameter);
            }
        }

        /// <summary>
        /// The result format defaults to decimal.
        /// </summary>
        public NanoSendAction() : base()
        {
            varFormat = "Decimal";
        }

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            TestNanoBoard nano = gettesthardware<TestNanoBoard>(Device);
            if (context.Item != null) context.Item.Device = Device;
            
            UInt32 data;
            // On a response other than OK, the value returned in data is reported as the error
            // code.
            NanoBoard.Response resp = nano.DoRequest(RequestId, RequestParameter, out data);
            if (resp != NanoBoard.Response.OK)
            {
                throw new TestScriptActionException(this, Context, string.Format("Nano request failed for device {0} with response {1} and error code {2}.", Device, resp.ToString(), data.ToString()));
            }
            
            // The reply is split low byte first, e.g. 0x41424344 gives 44 43 42 41.
            byte[] data_bytes = new byte[4];
            data_bytes[0] = (byte)(data & 0xFF);
            data_bytes[1] = (byte)(data >> 8);
            data_bytes[2] = (byte)(data >> 16);
            data_bytes[3] = (byte)(data >> 24);

            switch (Format)
            {
                case TestResultFormat.Decimal:
                    // Rebuilding the bytes in int arithmetic treats the reply as signed, so
                    // 0xFFFFFFFE becomes -2.
                    Int32 conv = data_bytes[0] + (data_bytes[1] << 8) + (data_bytes[2] << 16) + (data_bytes[3] << 24);
                    SetResult(conv);
                    break;
                case TestResultFormat.Scaled:
                    // Scaled format reinterprets the four bytes as a single-precision float before
                    // truncating it with 5 as the digit argument.
                    SetResult(Maths.Truncate(BitConverter.ToSingle(data_bytes, 0), 5, false));
                    break;
                case TestResultFormat.Text:
                    // Text format turns each byte into one character, low byte first, so
                    // 0x41424344 gives "DCBA".
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    sb.Append((char)data_bytes[0]);
                    sb.Append((char)data_bytes[1]);
                    sb.Append((char)data_bytes[2]);
                    sb.Append((char)data_bytes[3]);
                    SetResult(sb.ToString());
                    break;
                default:
                    // Any other format stores the reply as an unsigned value.
                    SetResult(data);
                    break;
            }
        }
    }
}
