/*
 * A read-only view over an Open XML paragraph that exposes its plain text, its numbering flag, its
 * style id and a heading level parsed from that style.
 */
using System;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace EldaRix.Office.Word
{
	public class DocParagraph
	{
		public String Text 
		{ 
			get 
			{
				return m_source.InnerText;
			}
		}
		/// <summary>
		/// True only when the paragraph properties, the numbering properties and a numbering id are
		/// all present; if any of them is missing, the result is false.
		/// </summary>
		public Boolean IsNumbered
		{
			get
			{
				if (m_source.ParagraphProperties == null)
					return false;
				if (m_source.ParagraphProperties.NumberingProperties == null)
					return false;
				return m_source.ParagraphProperties.NumberingProperties.NumberingId != null;
			}
		}
		/// <summary>
		/// Null when the paragraph has no properties or no style element.
		/// </summary>
		public String StyleId
		{
			get
			{
				if (m_source.ParagraphProperties == null)
					return null;
				if (m_source.ParagraphProperties.ParagraphStyleId == null)
					return null;
				return m_source.ParagraphProperties.ParagraphStyleId.Val;
			}
		}
		public Int32 HeadingLevel
		{
			get
			{
				String styleid = StyleId;
				if (styleid == null)
					return 0;
				// The level is the number after "Heading", for example Heading2 gives 2. A
				// non-numeric suffix and a bare "Heading" give 0.
				int level;
				if (styleid.StartsWith("Heading") && Int32.TryParse(styleid.Substring(7), out level))
					return level;
				return 0;
			}
		}
		/// <summary>
		/// The getters read the wrapped paragraph on each call, so they see any later edits to it.
		/// </summary>
		public DocParagraph(Paragraph source)
		{
			if (source == null)
				throw new ArgumentNullException("No source");
			m_source = source;
		}
		private Paragraph m_source;
	}
}
