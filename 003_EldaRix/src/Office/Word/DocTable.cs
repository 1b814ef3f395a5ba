/*
 * Wraps an Open XML table and builds a fresh list of row wrappers on each Rows call. It can also
 * test whether the table's text starts with a given prefix.
 */
using System;
using System.Collections.Generic;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace EldaRix.Office.Word
{
	public class DocTable
	{
		public List<DocTableRow> Rows
		{
			get
			{
				List<DocTableRow> lrows = new List<DocTableRow>();
				// Elements takes only this table's own rows, not those of nested tables.
				foreach (var row in m_source.Elements<TableRow>())
				{
					lrows.Add(new DocTableRow(row));
				}
				return lrows;
			}
		}
		private readonly Table m_source;
		public DocTable(Table source)
		{
			if (source == null)
				throw new ArgumentNullException("Must supply source.");
			m_source = source;
		}
		/// <summary>
		/// InnerText joins the text of every cell, including nested tables. This StartsWith
		/// overload compares using the current culture.
		/// </summary>
		public Boolean StartsWithInnerText(String input)
		{
			return m_source.InnerText.StartsWith(input);
		}
	}
}
