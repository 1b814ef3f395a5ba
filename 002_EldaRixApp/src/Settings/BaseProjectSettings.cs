using EldaRix.Settings;

namespace EldaRix.App.Settings
{

	/// <summary>
	/// A Project is an area above a instance of an ECU settings, that defines the
	/// hardware/config settings that we must to establish to get good
	/// communications link. One main one, is the baudrate, but may use
	/// a hardware selection (like J2534, KWP2000 etc).
	/// </summary>
	public abstract class BaseProjectSettings : SettingsNode
	{

	}

}
