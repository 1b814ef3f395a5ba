namespace EldaRix.Test.Database.Script
{
	/// <summary>
	/// A test script whose records can be searched: Key names its record folder and files.
	/// </summary>
	public class TestScriptDatabaseItem
	{
		public string Key { get; set; }
		public string Title { get; set; }
		public TestScriptItemType Type { get; set; }
	}
}
