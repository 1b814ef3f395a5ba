using System;
using System.Collections.Generic;
using System.Text;
using DocumentFormat.OpenXml.Wordprocessing;

namespace EldaRix.Office.Word
{
	/// <summary>
	/// Represents a cell in a <see cref="TableRow"/> of a <see cref="Table"/>.
	/// </summary>
	public class DocTableCell
	{
		private readonly TableCell m_source;
		/// <summary>
		/// Gets the collection of <see cref="DocParagraph"/> in this cell.
		/// </summary>
		public List<DocParagraph> Paragraphs
		{
			get
			{
				List<DocParagraph> paragraphs = new List<DocParagraph>();
				// Descendants includes paragraphs inside nested tables, so their text is also
				// folded into this cell.
				foreach (Paragraph p in m_source.Descendants<Paragraph>())
				{
					paragraphs.Add(new DocParagraph(p));
				}
				return paragraphs;
			}
		}
		/// <summary>
		/// Gets the string text of this cell, by combining all paragraphs.
		/// </summary>
		public String Text
		{
			get {
				// Each read of Text rebuilds the paragraph list through the Paragraphs getter.
				StringBuilder sb = new StringBuilder();
				// Paragraph texts are joined with no separator, so "ab" and "c" read as "abc".
				foreach (DocParagraph p in Paragraphs)
				{
					sb.Append(p.Text);
				}
				return sb.ToString();
			}
		}

		/// <summary>
		/// Creates a new <see cref="DocTableCell"/>.
		/// </summary>
		/// <param name="source"></param>
		public DocTableCell(TableCell source)
		{
			if (source == null)
			{
				throw new ArgumentNullException("Must supply source.");
			}
			m_source = source;
		}
	}
}
