/*
 * Script action that builds a LoggerAnalysisDataSet from the logger type, timebase, raw path and
 * CSV file list given in the script XML, and stores it on the procedure as the data set that later
 * logger actions read. Running it again replaces the stored set.
 */
using System.Text;

using System.Xml.Serialization;

using EldaRix.Collections;
using EldaRix.Logging.Onboard;

namespace EldaRix.Test.Script
{
   [XmlType("openLoggedDataSet")]
   public class OpenLoggedDataSetAction : TestScriptAction
   {
		[XmlAttribute("rawpath")]
		public string varRawPath { get; set; }
		public string RawPath { get { return base.GetString(varRawPath); } }

      [XmlAttribute("loggertype")]
      public string varLoggerType { get; set; }
      public DataLoggerType LoggerType { get { return GetEnum<DataLoggerType>(varLoggerType); } }

      [XmlAttribute("timebase")]
      public string varLoggerTimebase { get; set; }
      public DataLoggerTimebase Timebase { get { return GetEnum<DataLoggerTimebase>(varLoggerTimebase); } }

      /// <summary>
      /// Filled from a CSVFiles element holding one File child per CSV path.
      /// </summary>
      [XmlArray("CSVFiles"), XmlArrayItem("File")]
      public SerializableLinkedList<string> CSVFiles { get; set; }

		public override void Execute(TestContext context)
		{
         base.Execute(context);
			// The enum attributes are parsed here through the LoggerType and Timebase getters.
			Context.Procedure.LoggedDataSet = new LoggerAnalysisDataSet(LoggerType, Timebase, RawPath, CSVFiles);
		}
   }
}
