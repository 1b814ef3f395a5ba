using System;
using System.Collections.Generic;
using EldaRix.Collections;
using EldaRix.Test.Database.Script;

namespace EldaRix.Test.Database
{
	/// <summary>
	/// What a TestRecordDatabase search looks for: the scripts, the run-time range, which results
	/// and which serial, harness and purchase-order numbers (an empty list matches all).
	/// </summary>
	public class TestDatabaseQuery
	{
		public IEnumerable<TestScriptDatabaseItem> SelectedTests { get; set; }
		public bool CentralDatabase { get; set; }
		public bool IncludePasses { get; set; }
		public bool IncludeFails { get; set; }
		public bool IncludeOther { get; set; }
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }
		public SerialNumberList SerialNumbers { get; set; }
		public SerialNumberList HarnessNumbers { get; set; }
		public SerialNumberList PONumbers { get; set; }

		/// <summary>
		/// Starts with no scripts, all dates, no results included and empty number lists.
		/// </summary>
		public TestDatabaseQuery()
		{
			SelectedTests = new LinkedList<TestScriptDatabaseItem>();
			StartDate = DateTime.MinValue;
			EndDate = DateTime.MaxValue;
			SerialNumbers = new SerialNumberList();
			HarnessNumbers = new SerialNumberList();
			PONumbers = new SerialNumberList();
		}
	}
}
