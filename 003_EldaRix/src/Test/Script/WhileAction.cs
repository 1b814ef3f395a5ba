using System;
using System.Xml.Serialization;

namespace EldaRix.Test.Script
{
	/// <summary>
	/// Repeats the actions while the value holds, until the optional timeout in seconds.
	/// </summary>
	[XmlType("while")]
	public class WhileAction : TestScriptAction
	{
		#region Properties

		[XmlAttribute("value")]
		public string varValue { get; set; }

		public bool Value
		{
			get { return GetBool(varValue); }
		}

		/// <summary>
		/// Read from the timeout attribute, in the same way as value.
		/// </summary>
		[XmlAttribute("timeout")]
		public string varTimeout { get; set; }

		public double Timeout
		{
			get { return GetDouble(varTimeout); }
		}

		[XmlElement("Do")]
		public TestScriptActionCollection Actions { get; set; }

		#endregion

		#region Overrides

		public override void Execute(TestContext context)
		{
			base.Execute(context);

			DateTime startTime = DateTime.Now;

			bool loop = Value;

			// Value is re-read after each pass, so actions that change its variable can end the
			// loop.
			while (loop)
			{
				// Actions is not null-checked here, unlike in PostRead.
				Actions.Execute(Context);

				// A timeout of zero or less means no limit; the check comes after the body, so it
				// always runs at least once when Value holds.
				if (Timeout > 0)
				{
					DateTime now = DateTime.Now;

					if ((now - startTime).TotalSeconds > Timeout)
					{
						break;
					}
				}

				loop = Value;
			}
		}

		public override void PostRead(TestScript script)
		{
			base.PostRead(script);

			if (Actions != null)
			{
				Actions.PostRead(script);
			}
		}

		#endregion
	}
}
