using System.Xml.Serialization;
using EldaRix.Collections;
using EldaRix.EC3.Data;
using EldaRix.Data;
using EldaRix.IO;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// This handles sending values to maps in the ECU
    /// </summary>
    [XmlType("sendValue")]
    public class SendValueAction : SendTableValuesAction
    {
        #region XML Properties

        /// <summary>
        /// The value to send
        /// </summary>
        [XmlAttribute("value")]
        public string Value { get; set; }

        #endregion

        #region PUBLIC OVERRIDES

        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <param name="context">The context in which to execute.</param>
        public override void Execute(TestContext context)
        {
            // Context is assigned here because the grid is built before base.Execute runs.
            this.Context = context;
            // This wraps the single value as a 1 by 1 table, so the parent's column check passes
            // and the value lands in cell (0,0). Any Rows from XML are replaced.
            this.Rows = new SerializableLinkedList<Row>();
            Row r = new Row();
            r.Columns = new SerializableLinkedList<string>();
            r.Columns.AddLast(this.Value);
            this.Rows.AddLast(r);

            // Just execute the parent
            base.Execute(context);
        }


        #endregion
    }
}
