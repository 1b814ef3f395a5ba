/*
 * Turns the rows and columns given in the script XML into a grid of cell strings, sizing each
 * value to the target ECU table's cell format, writes the grid into that table starting at the
 * first cell, and then sends the table to the device through the procedure. Every row must hold
 * the same number of columns, which getnumberofcolumns checks before the grid is built. A failure
 * while building or storing the grid is rethrown as a TestScriptActionException that keeps only
 * the original message. SendValueAction uses this same path with one row holding one value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using EldaRix.Collections;
using EldaRix.EC3.Data;
using EldaRix.Data;
using EldaRix.IO;
using EldaRix.Test.Equipment;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// This handles sending values to maps in the ECU
    /// </summary>
    [XmlType("sendTableValues")]
    public class SendTableValuesAction : TestScriptAction
    {
        #region XML Properties

        /// <summary>
        /// The map key to send to
        /// </summary>
        [XmlAttribute("key")]
        public string varKey { get; set; }

        /// <summary>
        /// The map key to send to
        /// </summary>
        public string Key
        {
            get
            {
                return GetString(varKey);
            }
        }

        /// <summary>
        /// A list of rows from the file to parse
        /// </summary>
        [XmlArrayItem("row")]
        [XmlArray("rows")]
        public SerializableLinkedList<Row> Rows;

        /// <summary>
        /// A representation of a row
        /// </summary>
        public class Row
        {
            /// <summary>
            /// A list of columns in that row
            /// </summary>
            [XmlArrayItem("value")]
            [XmlArray("columns")]
            public SerializableLinkedList<string> Columns;
        }

        /// <summary>
        /// The format of the values provided
        /// </summary>
        [XmlAttribute("format")]
        public string varDataStringFormat { get; set; }

        /// <summary>
        /// The format of the values provided
        /// </summary>
        public DataStringFormat CellFormat
        {
            get
            {
                return GetEnum<DataStringFormat>(varDataStringFormat);
            }
        }

        #endregion

        #region PRIVATE UTILITY

        /// <summary>
        /// Gets the specified number of columns in this file.
        /// </summary>
        /// <returns>The number of columns.</returns>
        protected int getnumberofcolumns()
        {
            // The first row sets the expected column count, and any later row with a different
            // count returns -1. Rows of 3, 3 and 2 columns give -1, and an empty Rows gives 0.
            int cols = 0;
            for (LinkedListNode<Row> current = Rows.First; current != null; current = current.Next)
            {
                if (current == Rows.First)
                {
                    cols = current.Value.Columns.Count;
                }
                else if (current.Value.Columns.Count != cols)
                {
                    return -1;
                }
            }
            return cols;
        }

        #endregion

        #region PUBLIC OVERRIDES

        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <param name="context">The context in which to execute.</param>
        public override void Execute(TestContext context)
        {
            base.Execute(context);

            TestECUSystem dev = this.getdevicekeyasECU();
            if (dev == null)
            {
                throw new TestScriptActionException(this, Context, "Device " + Device + " not found.");
            }

            // The table is looked up by the resolved Key, and a null result is reported as a
            // missing map.
            ECUTable table = getecutable(dev, this.Key);
            if (table == null)
            {
                throw new TestScriptActionException(this, Context, "Map " + this.Key + " not found.");
            }

            try
            {
                int numcols = this.getnumberofcolumns();
                // A result of 0 (no rows or an empty first row) or -1 (rows of unequal length)
                // ends here. The bare exception is caught below and rethrown with its default
                // message.
                if (numcols < 1)
                {
                    throw new Exception();
                }

                // The grid is indexed [column, row], so 2 rows of 3 values make a 3 by 2 array.
                // SetValues receives it in this order.
                string[,] cells = new string[numcols, this.Rows.Count];

                LinkedListNode<Row> currentRow = this.Rows.First;
                for (int r = 0; r < this.Rows.Count; r++)
                {
                    LinkedListNode<string> currentCol = currentRow.Value.Columns.First;
                    // currentCol moves forward with c, and every row has numcols entries because
                    // of the check above, so Next is not null inside the loop.
                    for (int c = 0; c < numcols; c++, currentCol = currentCol.Next)
                    {
                        switch (this.CellFormat)
                        {
                            case DataStringFormat.Decimal:
                                int dec32 = this.GetDec32(currentCol.Value);
                                // The mask keeps only the low bytes of the table's cell width. For
                                // example, -1 in a 1-byte cell becomes 255. For any other
                                // BytesPerCell value the number is left unmasked.
                                switch (table.BytesPerCell)
                                {
                                    case 1:
                                        dec32 &= 0x000000FF;
                                        break;
                                    case 2:
                                        dec32 &= 0x0000FFFF;
                                        break;
                                    case 3:
                                        dec32 &= 0x00FFFFFF;
                                        break;
                                }
                                cells[c, r] = dec32.ToString();
                                break;
                            case DataStringFormat.Hexadecimal:
                                long lng = this.GetHex64(currentCol.Value);
                                switch (table.BytesPerCell)
                                {
                                    case 1:
                                        lng &= 0x00000000000000FF;
                                        break;
                                    case 2:
                                        lng &= 0x000000000000FFFF;
                                        break;
                                    case 3:
                                        lng &= 0x0000000000FFFFFF;
                                        break;
                                }
                                // The value is written as uppercase hex with no prefix, so 0x1234
                                // in a 1-byte cell becomes "34".
                                cells[c, r] = lng.ToString("X");
                                break;
                            default:
                                // For other formats, numeric tables get the value parsed as a
                                // double and turned back into a string, while text-based tables
                                // get the resolved string unchanged.
                                if (!table.IsTextBased)
                                {
                                    cells[c, r] = GetDouble(currentCol.Value).ToString();
                                }
                                else
                                {
                                    cells[c, r] = GetString(currentCol.Value);
                                }
                                break;
                        }
                    }
                    currentRow = currentRow.Next;
                }

                bool changed;
                // A false result becomes an exception, so a failed store is reported through the
                // same catch as a parse failure.
                if (!table.SetValues(0, 0, cells, this.CellFormat, out changed))
                {
                    throw new Exception();
                }

            }
            catch (Exception excep)
            {
                // The original exception type and stack are dropped, and the caller gets a
                // script-action exception carrying only the message.
                throw new TestScriptActionException(this, Context, excep.Message);
            }


            // Now send the table
            Context.Procedure.SendTable(dev, table);
				
	    		// This is reached only after SendTable returns, so if the grid fails to build or
	    		// store, the action is not marked done.
	    		SetAsDone();

        }

        #endregion
    }
}
