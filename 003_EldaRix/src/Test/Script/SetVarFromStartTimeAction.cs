using System.Text;
using System.Xml.Serialization;

namespace EldaRix.Test.Script
{
	/// <summary>
	/// The action that given a certain formatting will display the start date/times as required in the report.
	/// </summary>
	[XmlType("setVarFromStartTime")]
	public class SetVarFromStartTimeAction : SetReportFieldBase
	{
		#region Properties

		[XmlAttribute("key")]
		public string varKey { get; set; }

		public string Key
		{
			get { return GetString(varKey); }
		}

		/// <summary>
		/// The fromat type of the start date/time.
		/// </summary>
		[XmlAttribute("type")]
		public string varFormatType { get; set; }

		public DateTimeFormat FormatType
		{
			get { return GetEnum<DateTimeFormat>(varFormatType); }
		}

		#endregion

		#region Overrides

		public override void Execute(TestContext context)
		{
			base.Execute(context);

			StringBuilder sb = new StringBuilder();

			// Every format type currently falls to the default, so FormatType does not change the
			// output.
			switch (FormatType)
			{
			default:
				// Short date and time follow the current culture, so the text differs between
				// machines.
				sb.Append(Context.Procedure.InitialRunTime.ToShortDateString());
				sb.Append(" ");
				sb.Append(Context.Procedure.InitialRunTime.ToShortTimeString());
				break;
			}

			Context.SetValue(Key, sb.ToString());
		}

		#endregion
	}
}
