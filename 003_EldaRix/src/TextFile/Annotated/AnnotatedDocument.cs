/*
 * Splits a text stream into tokens line by line, using the comment style chosen in CommentStyle.
 * Comments are dropped, quoted text becomes literal tokens, and unbalanced comment markers or
 * unclosed quotes are recorded as errors with their line numbers. Read(Stream) replaces
 * DocumentTokens and DocumentErrors on every call, so CommentStyle must be set before reading.
 * Read(string) wraps it for a file path and turns any exception into false. ToString lists the
 * tokens, one per line.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace EldaRix.TextFile.Annotated
{
	/// <summary>
	/// Summary description for AnnotatedDocument.
	/// </summary>
	public class AnnotatedDocument
	{
		/// <summary>
		/// Both lists are rebuilt by each Read, so references held from an earlier read keep the
		/// old results.
		/// </summary>
		public LinkedList<AnnotatedDocumentToken> DocumentTokens;
		public LinkedList<AnnotatedDocumentError> DocumentErrors;
		/// <summary>
		/// Defaults to CStyle in the constructor and is read only once, at the start of Read.
		/// </summary>
		public AnnotatedDocumentCommentStyle CommentStyle;
		
		#region constructors
		
		public AnnotatedDocument()
		{
			DocumentTokens = new LinkedList<AnnotatedDocumentToken>();
			DocumentErrors = new LinkedList<AnnotatedDocumentError>();
			CommentStyle = AnnotatedDocumentCommentStyle.CStyle;
		}
		
		#endregion
		
		/// <summary>
		/// Returns true whenever the stream can be read to the end; problems in the text go to
		/// DocumentErrors rather than the return value.
		/// </summary>
		public virtual bool Read(Stream stream)
		{
			StreamReader reader = new StreamReader(stream);
			
			string line, stringcomment, stringcommentblockopen, stringcommentblockclose;
			AnnotatedDocumentCommentStyle commentstyle;
			string [] commentdelimiters;
			
			
			commentstyle = CommentStyle;
			
			// Each style adds its comment markers to the split delimiters, and the loop below
			// expects every delimiter to come back as a token of its own so it can be matched by
			// equality.
			switch(commentstyle)
			{
				case AnnotatedDocumentCommentStyle.InlineOnlyWithSemiColon:
					commentdelimiters = new string [] {" ", "\t", "\"", ";"};
					stringcomment = ";";
					stringcommentblockclose = null;
					stringcommentblockopen = null;
					break;
				case AnnotatedDocumentCommentStyle.InlineOnlyWithHash:
					commentdelimiters = new string [] {" ", "\t", "\"", "#"};
					stringcomment = "#";
					stringcommentblockclose = null;
					stringcommentblockopen = null;
					break;
				case AnnotatedDocumentCommentStyle.InlineOnlyCStyle:
					commentdelimiters = new string [] {" ", "\t", "\"", "//"};
					stringcomment = "//";
					stringcommentblockclose = null;
					stringcommentblockopen = null;
					break;
				case AnnotatedDocumentCommentStyle.CStyle:
					commentdelimiters = new string [] {" ", "\t", "\"", "//", "/*", "*/"};
					stringcomment = "//";
					stringcommentblockopen = "/*";
					stringcommentblockclose = "*/";
					break;
				case AnnotatedDocumentCommentStyle.BlockOnlyCStyle:
					commentdelimiters = new string [] {" ", "\t", "\"", "/*", "*/" };
					stringcomment = null;
					stringcommentblockopen = "/*";
					stringcommentblockclose = "*/";
					break;
				// Unknown styles strip no comments; only whitespace and quotes split the text.
				default:
					commentdelimiters = new string [] {" ", "\t", "\""};
					stringcommentblockclose = null;
					stringcommentblockopen = null;
					stringcomment = null;
					break;
			}
			
			
			DocumentTokens = new LinkedList<AnnotatedDocumentToken>();
			DocumentErrors = new LinkedList<AnnotatedDocumentError>();
			int linenumber = 1;
			
			// A block comment stays open across lines, while a string literal is forced closed at
			// the end of each line.
			bool isincommentblock = false;
			bool isinstringliteral = false;
			
			while( (line = reader.ReadLine() ) != null)
			{
				line = line.Trim();
				LinkedList<string> tokens = StringUtility.Split(line, commentdelimiters, true, false);
				
				LinkedListNode<string> node;
				for(node = tokens.First; node != null; node = node.Next)
				{
					// Inside a literal, every token up to the next quote, comment markers
					// included, is appended to the literal token created when the quote opened.
					if ( isinstringliteral ) {
						if ( node.Value == "\"") {
							isinstringliteral = false;
							continue;
						}
						else {
							DocumentTokens.Last.Value.Content += node.Value;
							continue;
						}
					}
					// A quote opens a literal only outside a block comment; the empty token is
					// filled by the branch above.
					if (node.Value == "\"" && !isincommentblock)
					{
						isinstringliteral = true;
						DocumentTokens.AddLast( new AnnotatedDocumentToken( "", true, linenumber));
						continue;
					}
						
					// Everything inside a block comment is skipped until the close marker, and the
					// rest of that line is then tokenized normally.
					if ( isincommentblock )
					{
						if (stringcommentblockclose != null   &&  node.Value == stringcommentblockclose) 
						{
							isincommentblock = false;
						}
						continue;
					}
					
					// A close marker with no open block is recorded as an error, and the rest of
					// the line is dropped.
					if (stringcommentblockclose != null  &&  node.Value == stringcommentblockclose)
					{
						DocumentErrors.AddLast(new AnnotatedDocumentError(AnnotatedDocumentErrorType.CommentClosedWithoutOpening, linenumber));
						break;
					}					

					// A line comment drops the rest of the line, including any later block
					// markers.
					if (stringcomment != null  &&  node.Value == stringcomment) break;
					
					if (stringcommentblockopen != null && node.Value == stringcommentblockopen)
					{
						isincommentblock = true;
						continue;
					}
				
					// Whitespace delimiters trim to empty strings here and are not kept as tokens.
					node.Value = node.Value.Trim();
					if ( node.Value != null && node.Value != "")
					{
						DocumentTokens.AddLast(new AnnotatedDocumentToken( node.Value, linenumber));
					}
				}
				// A literal cannot span lines, so for input such as "abc with no closing quote the
				// partial token is kept and an error is logged.
				if (isinstringliteral) {
						DocumentErrors.AddLast(new AnnotatedDocumentError(AnnotatedDocumentErrorType.StringLiteralNotClosed, linenumber));
						isinstringliteral = false;
					}

				
				linenumber++;
			}
			
			if ( isincommentblock )
			{
				DocumentErrors.AddLast(new AnnotatedDocumentError(AnnotatedDocumentErrorType.CommentNotClosed, linenumber));
			}
			
			return true;
		}
		
		/// <summary>
		/// The file is opened for reading only and closed after a successful read; any exception,
		/// such as a missing file, gives false.
		/// </summary>
		public virtual bool Read(string filename)
		{
			try
			{
				FileStream stream = new FileStream(filename, FileMode.Open);
				
				bool ok = Read(stream);
				
				stream.Close();
				return ok;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Joins each token's own ToString, so literal tokens appear inside quotes.
		/// </summary>
		public override string ToString()
		{
			string ret;
			ret = "";
			
			LinkedListNode<AnnotatedDocumentToken> nodeptr;
			
			for(nodeptr = DocumentTokens.First; nodeptr != null; nodeptr = nodeptr.Next)
			{
				ret += nodeptr.Value.ToString();
				ret += '\n';
			}
			
			return ret;
		}
	}
}
