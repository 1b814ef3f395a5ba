using System;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

namespace EldaRix.Test.Script
{
	/// <summary>
	/// The action that takes a group matched by a regular expression in a source variable and stores it in a variable.
	/// </summary>
	[XmlType("setVarFromVarRegEx")]
	public class SetVarFromVarRegExAction : TestScriptAction
	{
		#region Properties

		[XmlAttribute("key")]
		public string varKey { get; set; }

		public string Key
		{
			get { return GetString(varKey); }
		}

		[XmlAttribute("source")]
		public string varSource { get; set; }

		public string Source
		{
			get { return GetString(varSource); }
		}

		/// <summary>
		/// The regular expression.
		/// </summary>
		[XmlAttribute("regex")]
		public string varRegExp { get; set; }

		public string RegExp
		{
			get { return GetString(varRegExp); }
		}

		/// <summary>
		/// The group to take the value from.
		/// </summary>
		[XmlAttribute("group")]
		public string varGroup { get; set; }

		public int Group
		{
			get { return GetDec32(varGroup); }
		}

		[XmlAttribute("numberize")]
		public string varNumberize { get; set; }

		public bool Numberize
		{
			get { return GetBool(varNumberize); }
		}

		[XmlAttribute("offset")]
		public string varOffset { get; set; }

		public int Offset
		{
			get { return GetDec32(varOffset); }
		}

		#endregion

		#region Overrides

		public override void Execute(TestContext context)
		{
			base.Execute(context);

			//
			// Create the regular expression.
			//

			Regex re = null;

			try
			{
				// A bad pattern becomes a script error carrying the parser's message.
				re = new Regex(RegExp);
			}

			catch (Exception ex)
			{
				throw new TestScriptActionException(this, Context, string.Format("Cannot create regular expression {0} with message {1}.", RegExp, ex.Message));
			}

			string value = Context.GetValue(Source);

			// Only the first match in the source variable is used.
			Match m = re.Match(value);

			if (!m.Success)
			{
				throw new TestScriptActionException(this, Context, string.Format("String {0} is not of the required form {1}.", value, RegExp));
			}

			// Group 0 is the whole match, so asking for group 2 needs at least three groups.
			if (Group >= m.Groups.Count)
			{
				throw new TestScriptActionException(this, Context, string.Format("String {0} matches required form {1} but doesn't have {2} groups.", value, RegExp, Group + 1));
			}

			//
			// Get the value from the regular expression.
			// 

			string valueObtained = m.Groups[Group].Value;

			// Form the value obtained into a number, if requested.

			if (Numberize)
			{
				bool done = false;

				if (valueObtained != null)
				{
					valueObtained = valueObtained.Trim().ToUpperInvariant();

					// Only a single letter converts, after trimming and upper-casing.
					if (valueObtained.Length == 1 && valueObtained[0] >= 'A' && valueObtained[0] <= 'Z')
					{
						// Letters count from zero plus Offset; e.g. "c" with Offset 1 gives "2".
						valueObtained = (valueObtained[0] - 'A' + Offset).ToString();

						done = true;
					}
				}

				//
				// Only a single letter can be converted.
				// 

				if (!done)
				{
					throw new TestScriptActionException(this, Context, string.Format("String {0} could not be converted to a number as it needs to be a single letter.", valueObtained));
				}
			}

			Context.SetValue(Key, valueObtained);
		}

		#endregion
	}
}
