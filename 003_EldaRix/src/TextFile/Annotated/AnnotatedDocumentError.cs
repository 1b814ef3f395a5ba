/*
 * Records one problem found by the base tokenizer, pairing its error type with the line where it
 * was detected; both values are fixed once built.
 */
using System;
namespace EldaRix.TextFile.Annotated
{
	/// <summary>
	/// Summary description for AnnotatedDocumentError.
	/// </summary>
	public class AnnotatedDocumentError
	{
		public readonly AnnotatedDocumentErrorType Type;
		public readonly int LineNumber;
		
		#region constructors
		
		public AnnotatedDocumentError(AnnotatedDocumentErrorType type, int linenumber)
		{
			Type = type;
			LineNumber = linenumber;
		}
		
		#endregion
	}
}
