/*
 * Script action that picks which CSV file of the open logged data set later logger actions read,
 * by zero-based position in its file list. It fails if no set is open or the position is outside
 * the list.
 */
using System;
using System.Linq;

using System.Xml.Serialization;

namespace EldaRix.Test.Script
{
   [XmlType("selectLoggedDataSessionOffset")]
   public class SelectLoggedDataSesssionOffsetAction : TestScriptAction
   {
      [XmlAttribute("offset")]
      public string varOffset { get; set; }
      public int Offset { get { return GetDec32(varOffset); } }

      public override void Execute(TestContext context)
      {
         base.Execute(context);

         // A data set must already be open through the openLoggedDataSet action.
         if (Context.Procedure.LoggedDataSet == null)
            throw new TestScriptActionException(this, Context, "Use openLoggedDataSet action to open a data set first.");

         // Valid offsets run from 0 to Count − 1, so with 3 files an offset of 3 is rejected.
         if ((Offset < 0) || (Offset >= Context.Procedure.LoggedDataSet.CSVFiles.Count))
            throw new TestScriptActionException(this, Context, string.Format("Attempt to select CSV file {0} out of range of {1} files.", Offset, Context.Procedure.LoggedDataSet.CSVFiles.Count));

         Context.Procedure.LoggedDataSet.SelectCSVFileOffset(Offset);
      }
   }
}
