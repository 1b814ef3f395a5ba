using System;
using System.Collections.Generic;
using DocumentFormat.OpenXml.Wordprocessing;

namespace EldaRix.Office.Word
{
	/// <summary>
	/// Represents a row in a <see cref="DocumentFormat.OpenXml.Wordprocessing.Table"/>.
	/// </summary>
	public class DocTableRow
	{
		private readonly TableRow m_source;
		/// <summary>
		/// Gets the collection of <see cref="DocTableCell"/> in this row.
		/// </summary>
		public List<DocTableCell> Cells
		{
			get
			{
				// A new list of new wrappers is built on every read; cache the result when
				// indexing repeatedly.
				List<DocTableCell> cells = new List<DocTableCell>();
				// Only direct child cells are taken, so cells of any table nested inside this row
				// do not appear here among this row's own cells.
				foreach (TableCell c in m_source.Elements<TableCell>())
				{
					cells.Add(new DocTableCell(c));
				}
				return cells;
			}
		}

		/// <summary>
		/// Creates a new <see cref="DocTableRow"/> from the specified source.
		/// </summary>
		/// <param name="source"></param>
		public DocTableRow(TableRow source)
		{
			if (source == null)
			{
				throw new ArgumentNullException("Must supply source.");
			}
			m_source = source;
		}
	}
}
