namespace EldaRix.Settings
{
	/// <summary>
	/// Base of every persisted settings class. Each node is XML-serialisable on its own and
	/// carries its values as nullable Setting_ properties, so a node read from a higher-level
	/// file holds only what that file sets, and the deriving class's Merge copies those values
	/// over a lower level.
	/// </summary>
	public abstract class SettingsNode
	{
	}
}
