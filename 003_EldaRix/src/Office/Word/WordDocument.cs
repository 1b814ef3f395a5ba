/*
 * Wraps a WordprocessingML package, either a new document on a temp file or an existing file, and
 * gives access to its top-level paragraphs and tables along with a few edits. The constructor
 * opens the package, caches the main part, document, body and numbering through gotoRoot, and then
 * indexes bookmarks and hyperlinks from opened files. NewParagraph appends text and makes it the
 * current paragraph, which the paragraph-property helpers then act on. The bookmark and hyperlink
 * replacers rely on the indexes built at construction. Save and SaveAs refresh the cached parts,
 * and Dispose releases the package.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace EldaRix.Office.Word
{
	using Document = DocumentFormat.OpenXml.Wordprocessing.Document;

	public class WordDocument : IDisposable
	{
		public String Pathname { get { return m_path; } }
		private String m_path;
		private WordprocessingDocument m_package;
		private MainDocumentPart m_maindocpart;
		private Document m_document;
		private Body m_body;
		private Numbering m_mainNumbering;
		private Paragraph m_currentParagraph;
		private ParagraphProperties m_paraprop;
		private Dictionary<String, BookmarkStart> m_Bookmarks;
		private Dictionary<String, DocHyperlink> m_Hyperlinks;
		/// <summary>
		/// A null path creates a document on a new temp file with an empty body. Otherwise the file
		/// is opened, and it is writable only when editable is true. The bookmark and hyperlink
		/// indexes stay empty for new documents.
		/// </summary>
		public WordDocument(String inputPath = null, Boolean editable = false)
		{
			if (inputPath == null)
			{
				m_path = Path.GetTempFileName();
				m_package = WordprocessingDocument.Create(m_path, WordprocessingDocumentType.Document);
				m_package.AddMainDocumentPart();
				m_package.MainDocumentPart.Document = new Document { Body = new Body() };
			}
			else
			{
				m_path = inputPath;
				m_package = WordprocessingDocument.Open(m_path, editable);
			}
			this.gotoRoot();
		
			//Load the bookmarks.
			m_Bookmarks = new Dictionary<string, BookmarkStart>();
			if (inputPath != null)
			{
				var lbookmarks = m_maindocpart.RootElement.Descendants<BookmarkStart>();
				foreach (var bookmark in lbookmarks)
				{
					// When two bookmarks share a name, the later one replaces the earlier one in
					// the index.
					m_Bookmarks[bookmark.Name] = bookmark;
				}
			}

			//Load the hyperlinks.
			m_Hyperlinks = new Dictionary<string, DocHyperlink>();
			if (inputPath != null)
			{
				var lhyperlinks = m_maindocpart.RootElement.Descendants<Hyperlink>();
				foreach (var link in lhyperlinks)
				{
					// Links are keyed by relationship id. A link whose id matches no hyperlink
					// relationship of the main part is left out.
					var relationship = m_maindocpart.HyperlinkRelationships.Where(a => a.Id == link.Id).FirstOrDefault();
	
					if(relationship != null)
						m_Hyperlinks[link.Id] = new DocHyperlink(link, relationship);
				}
			}
		}
		/// <summary>
		/// Create a new word document.
		/// </summary>
		public static WordDocument New()
		{
			// Any exception during creation yields null instead of propagating, and Open behaves
			// the same way.
			try
			{
				return new WordDocument(null);
			}
			catch
			{
				return null;
			}
		}
		/// <summary>
		/// Open an existing Word document.
		/// </summary>
		public static WordDocument Open(String pathname, Boolean edit = false)
		{

			try
			{
				return new WordDocument(pathname, edit);
			}
			catch
			{
				return null;
			}
		}
		public void Dispose()
		{
			m_package.Dispose();
		}
		/// <summary>
		/// List of paragraphs in the document.
		/// </summary>
		public List<DocParagraph> Paragraphs
		{
			get
			{
				List<DocParagraph> lpars = new List<DocParagraph>();
				// Only direct children of the body are listed, so paragraphs inside tables or
				// other containers are not included. Each call builds a new list.
				foreach (var paragraph in m_body.ChildElements.OfType<Paragraph>())
				{
					lpars.Add(new DocParagraph(paragraph));
				}
				return lpars;
			}
		}
		/// <summary>
		/// List of tables in the document.
		/// </summary>
		public List<DocTable> Tables
		{
			get
			{
				List<DocTable> ltabs = new List<DocTable>();
				// Likewise, only tables that are direct children of the body are listed.
				foreach (var table in m_body.ChildElements.OfType<Table>())
				{
					ltabs.Add(new DocTable(table));
				}
				return ltabs;
			}
		}
		/// <summary>
		/// Re-reads the cached parts from the current package and clears the current paragraph. It
		/// must run again whenever the package object changes.
		/// </summary>
		private void gotoRoot()
		{
			m_maindocpart = m_package.MainDocumentPart;
			m_document = m_maindocpart.Document;
			m_body = m_document.Body;
			if(m_maindocpart.NumberingDefinitionsPart != null)
				m_mainNumbering = m_maindocpart.NumberingDefinitionsPart.Numbering;
			else
				m_mainNumbering = null;
			m_currentParagraph = null;
		}
		/// <summary>
		/// Returns null when there is no current paragraph. Otherwise it inserts an empty
		/// properties element as the first child if none exists, caches it in m_paraprop and
		/// returns it.
		/// </summary>
		private ParagraphProperties getCurrentParagraphProps()
		{
			if (m_currentParagraph == null)
				return null;
			if (m_currentParagraph.Elements<ParagraphProperties>().Count() == 0)
				m_currentParagraph.PrependChild<ParagraphProperties>(new ParagraphProperties());
			m_paraprop = m_currentParagraph.Elements<ParagraphProperties>().First();
			return m_paraprop;
		}
		public void NewParagraph(String content)
		{
			m_currentParagraph = new Paragraph();
			m_currentParagraph.Append(
				new Run(
					new Text(content)
					)
			);
			m_body.Append(m_currentParagraph);
		}
		/// <summary>
		/// Clamps the level to the range 0–9 and makes sure the current paragraph has a properties
		/// element. It does nothing when there is no current paragraph.
		/// </summary>
		public void SetCurrentParagraphLevel(Int32 level)
		{
			if (m_currentParagraph == null)
				return;
			if (level < 0)
				level = 0;
			if (level > 9)
				level = 9;
			getCurrentParagraphProps();
		}
		/// <summary>
		/// Get the numbering for a paragraph.
		/// </summary>
		/// <param name="p"></param>
		/// <returns></returns>
		private String getNumberingForParagraph(Paragraph p)
		{
			// locate the identifier for it.
			NumberingId numId = p.ParagraphProperties.NumberingProperties.NumberingId;
			// The paragraph must carry numbering properties, because they are read before this
			// check. The lookup goes from numbering id to instance, then to the abstract
			// definition, then to its start value, and returns null at any missing step.
			if(m_mainNumbering == null)
				return null;
			// locate the instance defintion.
			NumberingInstance instance = m_mainNumbering.Descendants<NumberingInstance>().FirstOrDefault(tag => (int)tag.NumberID == (int)numId.Val);
			if (instance == null)
				return null;
			// get the abstract numbering.
			AbstractNumId absNumId = instance.GetFirstChild<AbstractNumId>();
			//Locate the abstract definition
			AbstractNum absNumInstance = m_mainNumbering.OfType<AbstractNum>().FirstOrDefault(tag => (int)tag.AbstractNumberId == (int)absNumId.Val);

			if (absNumInstance == null)
				return null;

			// find the value.
			StartNumberingValue value = absNumInstance.OfType<StartNumberingValue>().FirstOrDefault();
			if (value == null)
				return null;
			return value.Val.ToString();
		}
		/// <summary>
		/// Save the document.
		/// </summary>
		public Boolean Save()
		{
			try
			{
				m_package.Save();
				gotoRoot();
				return true;
			}
			catch
			{
				return false;
			}
		}
		public Boolean SaveAs(String pathname)
		{
			try
			{
				// The package returned by SaveAs replaces the one held, so later edits and saves
				// go to the new file.
				m_package = m_package.SaveAs(pathname) as WordprocessingDocument;
				gotoRoot();
				return true;
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// Replace the text for a bookmarked item.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="text"></param>
		public Boolean ReplaceBookmarkText(String key, String text)
		{
			if (!m_Bookmarks.ContainsKey(key))
				return false;
			// Takes the next sibling Run after the bookmark start and overwrites only its first
			// Text element. Returns false when the key is unknown or no Run follows.
			Run r = m_Bookmarks[key].NextSibling<Run>();
			if (r == null)
				return false;
			r.GetFirstChild<Text>().Text = text;
			return true;
		}
		public IEnumerable<DocHyperlink> GetAllLinks()
		{
			// Returns a copied array, so later changes to the index do not alter it.
			return m_Hyperlinks.Values.ToArray();
		}
		public void ReplaceHyperlink(String id, String text)
		{
			if (!m_Hyperlinks.ContainsKey(id))
				return;
			DocHyperlink idlink = m_Hyperlinks[id];
			// Replaces the whole hyperlink element with a plain run, keeping a deep clone of the
			// first run formatting found inside it. Unknown ids are ignored.
			OpenXmlElement links = idlink.Source.Parent;
			RunProperties props = idlink.Source.Descendants<RunProperties>().FirstOrDefault();
			Run run;
			if (props != null)
			{
				var llink = props.CloneNode(true) as RunProperties;
				run = new Run(llink, new Text(text));
			}
			else
			{
				run = new Run(new Text(text));
			}
			links.ReplaceChild(run, idlink.Source);
		}
	}
}
