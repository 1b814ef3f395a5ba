using System.Xml.Serialization;

using EldaRix.Office.Word;

namespace EldaRix.Test.Script
{
	/// <summary>
	/// Base of the actions that fill a field of the report opened by createReport for the same
	/// device. A field is a bookmark of the report's Word template.
	/// </summary>
	public abstract class SetReportFieldBase : TestScriptAction
	{
		/// <summary>
		/// Replaces the text of the field in the device's open report.
		/// </summary>
		protected void setreportfield(string field, string text)
		{
			WordDocument report;
			if (!Context.Procedure.Reports.TryGetValue(Device ?? string.Empty, out report))
			{
				throw new TestScriptActionException(this, Context,
					string.Format("No open report could be found for device {0}. Use createReport first.", Device));
			}

			if (!report.ReplaceBookmarkText(field, text ?? string.Empty))
			{
				throw new TestScriptActionException(this, Context,
					string.Format("The report has no field {0}.", field));
			}
		}
	}

	/// <summary>
	/// Sets a report field to the given text.
	/// </summary>
	[XmlType("setReportField")]
	public class SetReportFieldAction : SetReportFieldBase
	{
		#region Properties

		[XmlAttribute("field")]
		public string varField { get; set; }

		public string Field
		{
			get { return GetString(varField); }
		}

		[XmlAttribute("value")]
		public string varValue { get; set; }

		public string Value
		{
			get { return GetString(varValue); }
		}

		#endregion

		#region Overrides

		public override void Execute(TestContext context)
		{
			base.Execute(context);

			setreportfield(Field, Value);
		}

		#endregion
	}

	/// <summary>
	/// Sets a report field to the result text of a test item, by default the current one.
	/// </summary>
	[XmlType("setReportFieldFromResult")]
	public class SetReportFieldFromResultAction : SetReportFieldBase
	{
		#region Properties

		[XmlAttribute("field")]
		public string varField { get; set; }

		public string Field
		{
			get { return GetString(varField); }
		}

		[XmlAttribute("test")]
		public string varTest { get; set; }

		public string Test
		{
			get { return GetString(varTest); }
		}

		#endregion

		#region Overrides

		public override void Execute(TestContext context)
		{
			base.Execute(context);

			TestItem item = StringUtility.HasContent(Test) ? Context.Procedure.GetTest(Test) : Context.Item;
			if (item == null)
			{
				throw new TestScriptActionException(this, Context, "No test to take the result from.");
			}

			setreportfield(Field, item.ActualResultText);
		}

		#endregion
	}

	/// <summary>
	/// Sets a report field to the value of a variable.
	/// </summary>
	[XmlType("setReportFieldFromVar")]
	public class SetReportFieldFromVarAction : SetReportFieldBase
	{
		#region Properties

		[XmlAttribute("field")]
		public string varField { get; set; }

		public string Field
		{
			get { return GetString(varField); }
		}

		[XmlAttribute("key")]
		public string varKey { get; set; }

		public string Key
		{
			get { return GetString(varKey); }
		}

		#endregion

		#region Overrides

		public override void Execute(TestContext context)
		{
			base.Execute(context);

			setreportfield(Field, Context.GetValue(Key));
		}

		#endregion
	}
}
