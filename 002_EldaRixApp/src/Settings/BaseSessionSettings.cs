using EldaRix.IO;
using System.Xml.Serialization;
using EldaRix.Settings;

namespace EldaRix.App.Settings
{
	/// <summary>
	/// This is a class which compartmentalises some of the (formerly 'middle/upper level' settings into
	/// a session like format.
	/// Normally those modifications would be made at the module level, stored offline, and the conclusion of
	/// the session, with appropriate logic, the working settings would be saved back at the 'middle' level.
	/// This is the abstract class the application variants derive from to permit compatibility with each other.
	/// </summary>
	public abstract class BaseSessionSettings : SettingsNode
	{
		/// <summary>
		/// A null value means "not set at this level", which is what lets Merge skip it.
		/// </summary>
		[XmlElement("CurrentProjectPathname")]
		public string CurrentProjectPathname { get; set; }

		/// <summary>
		/// Merge other settings into these settings.
		/// This is not currently part of a cascade (load/save) like the
		/// other settings types, so this routine is only called explicitly
		/// from the full-cascade top-level settings.
		/// </summary>
		/// <param name="other"></param>
		public virtual void Merge(BaseSessionSettings other)
		{
			// The other instance must not be null, because this method dereferences it without
			// checking. A non-null path at the higher level replaces this one.
			if (other.CurrentProjectPathname != null)
				CurrentProjectPathname = other.CurrentProjectPathname;
		}



	}

}
