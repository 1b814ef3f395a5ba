/*
 * Turns the base tokenizer's output into typed ASAP2 tokens. Read(Stream) clears its own lists,
 * runs the base read, and then classifies each token with one token of lookahead. /begin and /end
 * are paired with the name that follows, and /include is replaced by the tokens of the named file,
 * which a fresh instance reads. Errors from both levels of included files are merged into this
 * document's lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EldaRix.Expressions;
using EldaRix.TextFile.Annotated;

namespace EldaRix.TextFile.Annotated
{
	/// <summary>
	/// Summary description for Asap2Document.
	/// Processes standard ASCII ASAP2 documents (aml and a2l).
	/// </summary>
	public class Asap2TextDocument : AnnotatedDocument
	{
		/// <summary>
		/// Rebuilt by each Read, in document order, with included files' tokens placed where their
		/// /include stood.
		/// </summary>
		public LinkedList<Asap2TextDocumentToken> Asap2Tokens;
		public LinkedList<Asap2DocumentError> Asap2DocumentErrors;

		#region constructors

		public Asap2TextDocument() :
			base()
		{
			Asap2Tokens = new LinkedList<Asap2TextDocumentToken>();
			Asap2DocumentErrors = new LinkedList<Asap2DocumentError>();
		}

		#endregion

		public override bool Read(Stream stream)
		{
			// Cleared before the base read so that a second Read does not append to the first.
			Asap2Tokens = new LinkedList<Asap2TextDocumentToken>();
			Asap2DocumentErrors = new LinkedList<Asap2DocumentError>();

			if (!base.Read(stream)) return false;

			return readasap2tokens();
		}

		/// <summary>
		/// Walks DocumentTokens with one token of lookahead. Keywords that take a name consume two
		/// tokens and emit at most one, save /include, which emits the included file's tokens; when
		/// the name is invalid the following token is still skipped.
		/// </summary>
		protected bool readasap2tokens()
		{
			LinkedListNode<AnnotatedDocumentToken> nodeptr;
			nodeptr = DocumentTokens.First;

			Asap2TextTokenType tokentype, nexttokentype;
			string stringvalue, nextstringvalue;
			long intvalue, nextintvalue;
			double realvalue, nextrealvalue;
			// The lookahead values are assigned only when a next token exists, so they start as
			// defaults.
			nexttokentype = Asap2TextTokenType.None;
			stringvalue = nextstringvalue = null;
			intvalue = nextintvalue = 0;
			realvalue = nextrealvalue = 0;

			while (nodeptr != null)
			{
				tokentype = validatetokentype(nodeptr.Value, out stringvalue, out intvalue, out realvalue);

				// The lookahead is reset every step, so a /begin at the very end sees None and is
				// reported as missing its name.
				nexttokentype = Asap2TextTokenType.None;
				if (nodeptr.Next != null)
				{
					nexttokentype = validatetokentype(nodeptr.Next.Value, out nextstringvalue, out nextintvalue, out nextrealvalue);
				}

				switch (tokentype)
				{
					case Asap2TextTokenType.StartElement:
					case Asap2TextTokenType.EndElement:
						// Only a plain String counts as a name; for "/begin MEASUREMENT" one
						// StartElement token with content MEASUREMENT is stored at the /begin
						// line.
						if (nexttokentype != Asap2TextTokenType.String)
						{
							if (tokentype == Asap2TextTokenType.StartElement)
							{
								Asap2DocumentErrors.AddLast(new Asap2DocumentError(Asap2DocumentErrorType.StartOfElementWithoutName, nodeptr.Value.LineNumber));
							}
							else
							{
								Asap2DocumentErrors.AddLast(new Asap2DocumentError(Asap2DocumentErrorType.EndOfElementWithoutName, nodeptr.Value.LineNumber));
							}
						}
						else
						{
                            Asap2Tokens.AddLast(new Asap2TextDocumentToken(tokentype, nextstringvalue, nodeptr.Value.LineNumber));
						}
						// The keyword and the token after it are consumed together, even when that
						// token was not a valid name.
						nodeptr = nodeptr.Next;
						if (nodeptr != null)
						{
							nodeptr = nodeptr.Next;
						}

						break;

					case Asap2TextTokenType.IncludeFile:
						// Unlike element names, a quoted path is accepted, so /include "x.aml"
						// opens x.aml, a relative path being resolved by FileStream against the
						// current directory.
						if (nexttokentype != Asap2TextTokenType.String && nexttokentype != Asap2TextTokenType.StringLiteral)
						{
							Asap2DocumentErrors.AddLast(new Asap2DocumentError(Asap2DocumentErrorType.IncludeWithOutName, nodeptr.Value.LineNumber));
						}
						else
						{
							// The new instance has the default CStyle comments, whatever
							// CommentStyle this document uses.
							Asap2TextDocument doc = new Asap2TextDocument();

							// Read(string) calls the overridden Read(Stream), so the included file
							// is fully converted, including its own /include lines.
							if (!doc.Read(nextstringvalue))
							{
								Asap2DocumentErrors.AddLast(new Asap2DocumentError(Asap2DocumentErrorType.IncludeFileFailedToOpen, nodeptr.Value.LineNumber));
							}
							else
							{
								// The included tokens and errors take the place of the /include line,
								// keeping the line numbers of the included file.
								foreach (Asap2TextDocumentToken token in doc.Asap2Tokens) Asap2Tokens.AddLast(token);
								foreach (Asap2DocumentError error in doc.Asap2DocumentErrors) Asap2DocumentErrors.AddLast(error);
								// Tokenizer errors from the included file are merged too, keeping
								// that file's line numbers.
								foreach (AnnotatedDocumentError error in doc.DocumentErrors) DocumentErrors.AddLast(error);
							}

						}
						nodeptr = nodeptr.Next;
						if (nodeptr != null)
						{
							nodeptr = nodeptr.Next;
						}

						break;

					// Number tokens keep the parsed double from Validator in NumericValue; the
					// integer output is not carried over.
					case Asap2TextTokenType.Number:
                        Asap2Tokens.AddLast(new Asap2TextDocumentToken(tokentype, stringvalue, realvalue, nodeptr.Value.LineNumber));
						nodeptr = nodeptr.Next;
						break;

					// Strings, literals and hex numbers keep only their text, so their
					// NumericValue stays 0.
					default:
                        Asap2Tokens.AddLast(new Asap2TextDocumentToken(tokentype, stringvalue, nodeptr.Value.LineNumber));
						nodeptr = nodeptr.Next;
						break;
				}


			}
			return true;
		}

		/// <summary>
		/// Classifies one token through Validator. Null gives None; quoted text, whose quotes the
		/// base reader has removed, is StringLiteral. /begin, /end and /include match
		/// case-insensitively; any other non-numeric text is String.
		/// </summary>
		protected Asap2TextTokenType validatetokentype(AnnotatedDocumentToken texttoken, out string stringdata, out long intdata, out double doubledata)
		{
			stringdata = null;
			intdata = 0;
			doubledata = 0;
			if (texttoken == null) return Asap2TextTokenType.None;
			if (texttoken.IsLiteral)
			{
				stringdata = texttoken.Content;
				return Asap2TextTokenType.StringLiteral;
			}

			ValidationValueType valueType;
			Asap2TextTokenType tokenType;
			// The default is reached only for text that Validator reports as none of the numeric
			// or literal kinds.
			tokenType = Asap2TextTokenType.String;
			valueType = Validator.GetValueType(texttoken.Content, out stringdata, out intdata, out doubledata);
			switch (valueType)
			{
			case ValidationValueType.StringLiteral:
				tokenType = Asap2TextTokenType.StringLiteral;
				break;
			case ValidationValueType.Integer:
			case ValidationValueType.Real:
				tokenType = Asap2TextTokenType.Number;
				break;
			case ValidationValueType.CStyleHexadecimal:
				tokenType = Asap2TextTokenType.HexNumber;
				break;
			default:
                tokenType = Asap2TextTokenType.String;
                // The comparisons ignore case, so /BEGIN and /Begin are also start keywords; at
                // most one of the three can match.
                if (String.Compare(stringdata, "/begin", true) == 0)
                {
                    tokenType = Asap2TextTokenType.StartElement;
                }
                if (String.Compare(stringdata, "/end", true) == 0)
                {
                    tokenType = Asap2TextTokenType.EndElement;
                }
                if (String.Compare(stringdata, "/include", true) == 0)
                {
                    tokenType = Asap2TextTokenType.IncludeFile;
                }
					break;
			}

			
			return tokenType;
		}
		/// <summary>
		/// Lists the typed ASAP2 tokens rather than the raw base tokens, one per line.
		/// </summary>
		public override string ToString()
		{
			string ret;
			ret = "";
			
			LinkedListNode<Asap2TextDocumentToken> nodeptr;
			
			for(nodeptr = Asap2Tokens.First; nodeptr != null; nodeptr = nodeptr.Next)
			{
				ret += nodeptr.Value.ToString();
				ret += '\n';
			}
			
			return ret;
		}
		
	}
}
