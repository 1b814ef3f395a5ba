using System.Globalization;

namespace EldaRix.Test.Database.Record
{
	/// <summary>
	/// One test item's stored result within a TestRecord. Repeats of one measurement are
	/// consolidated under ConsolidatedKey, the newest item carrying the lowest and highest
	/// numeric results seen.
	/// </summary>
	public class TestItemRecord
	{
		public TestRecord Record { get; protected set; }

		public string Key { get; set; }
		public string Title { get; set; }
		public string ActualResult { get; set; }
		public string ExpectedResult { get; set; }
		public string Status { get; set; }
		public string Unit { get; set; }
		public string Device { get; set; }
		public string ConsolidatedKey { get; set; }

		public double? MinSeen { get; protected set; }
		public double? MaxSeen { get; protected set; }

		public TestItemRecord(TestRecord record)
		{
			Record = record;
		}

		/// <summary>
		/// Starts the range at this item's own result; a result that is not a number leaves both
		/// ends null.
		/// </summary>
		public void InitializeMinMax()
		{
			double value;
			if (double.TryParse(ActualResult, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				MinSeen = value;
				MaxSeen = value;
			}
			else
			{
				MinSeen = null;
				MaxSeen = null;
			}
		}

		/// <summary>
		/// Takes over the range of the item this one replaces, widened by this item's result.
		/// </summary>
		public void Consolidate(TestItemRecord previous)
		{
			InitializeMinMax();
			if (previous == null)
				return;
			if (previous.MinSeen.HasValue && (!MinSeen.HasValue || previous.MinSeen.Value < MinSeen.Value))
				MinSeen = previous.MinSeen;
			if (previous.MaxSeen.HasValue && (!MaxSeen.HasValue || previous.MaxSeen.Value > MaxSeen.Value))
				MaxSeen = previous.MaxSeen;
		}
	}
}
