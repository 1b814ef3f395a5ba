/*
 * Records one ASAP2-level problem, such as a keyword missing its name, together with the line of
 * the token that caused it.
 */
using System;
namespace EldaRix.TextFile.Annotated
{
	/// <summary>
	/// Summary description for Asap2DocumentError.
	/// </summary>
	public class Asap2DocumentError
	{
		public readonly Asap2DocumentErrorType Type;
		public readonly int LineNumber;
		
		#region constructors
		
		public Asap2DocumentError(Asap2DocumentErrorType type, int linenumber)
		{
			Type = type;
			LineNumber = linenumber;
		}
		
		#endregion
	}
}
