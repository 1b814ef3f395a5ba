using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Win32;
using EldaRix.Settings;

namespace EldaRix.App.Settings
{
	/// <summary>
	/// This is the application settings served up to the host program, normally through an autoloading application object.
	/// </summary>
	[XmlRoot("GlobalApplicationSettings")]
	public class GlobalApplicationSettings : SettingsNode
	{
		/// <summary>
		/// These paths come from the registry at startup, so XML does not carry them and a saved
		/// file cannot override the installation layout.
		/// </summary>
		[XmlIgnore]	// read and calculated, may not be written back out at current level.
		public string ProgramFilesFolder { get; set; }
		[XmlIgnore]	// read and calculated, may not be written back out at current level.
		public string BaseUserFolder { get; set; }
		[XmlIgnore]
		public string BaseProjectsFolder { get; set; }
		[XmlIgnore]
		public string ApplicationDataFolder { get; set; }
		[XmlIgnore]
		public string ApplicationTitle { get; set; }
		[XmlIgnore]
		public string InstallVersionString { get; set; }
		[XmlIgnore]
		public string ApplicationVersionString { get; set; }
		[XmlIgnore]	// read and calculated, may not be written back out at current level.
		public string InstallDateTime { get; set; }


		/// <summary>
		/// If false we swallow errors in template conversion (to default value) and continue.
		/// If true, display a message to let the user know that they are using invalid/unavailable
		/// settings
		/// </summary>
		[XmlElement("WarnOnTemplateConversionErrors")]
		public Nullable<bool> Setting_WarnOnTemplateConversionErrors { get; set; }
		/// <summary>
		/// This wrapper throws InvalidOperationException while the nullable setting is unset, so
		/// defaults have to be filled in or merged before it is read.
		/// </summary>
		[XmlIgnore]
		public bool WarnOnTemplateConversionErrors
		{
			// Reading this before any level has supplied a value throws, rather than quietly
			// returning false.
			get { return Setting_WarnOnTemplateConversionErrors.Value; }
			set { Setting_WarnOnTemplateConversionErrors = value; }
		}

		/// <summary>
		/// If we have some log data, that has no checksums, discard it if it is this
		/// old or older; it is best to not use such older logs because the hardware has not
		/// been designed to confirm their integrity.
		/// If we are attempting to deal with data that has no checksums (but is supposed to),
		/// discard it if it is older than this.
		/// </summary>
		[XmlElement("ChecksumlessDataExpiryTime")]
		public string Setting_ChecksumlessDataExpiryTime { get; set; }
		/// <summary>
		/// This typed view is not serialized; only the Setting_ duration string goes to XML, so
		/// an absent element means "not set at this level".
		/// </summary>
		[XmlIgnore]
		public TimeSpan ChecksumlessDataExpiryTime
		{
			// This throws if no settings level supplied an expiry time.
			get { return XmlConvert.ToTimeSpan(Setting_ChecksumlessDataExpiryTime); }
			set { Setting_ChecksumlessDataExpiryTime = XmlConvert.ToString(value); }
		}

		/// <summary>
		/// If we have some log data, that has checksums, we may discard it if it is this
		/// old or older; we trust hardware checksums to confirm the validity of the log
		/// more than an age constraint
		/// </summary>
		[XmlElement("ChecksummedDataExpiryTime")]
		public string Setting_ChecksummedDataExpiryTime { get; set; }
		[XmlIgnore]
		public TimeSpan ChecksummedDataExpiryTime
		{
			// This throws if no settings level supplied an expiry time.
			get { return XmlConvert.ToTimeSpan(Setting_ChecksummedDataExpiryTime); }
			set { Setting_ChecksummedDataExpiryTime = XmlConvert.ToString(value); }
		}

		/// <summary>
		/// Merge the given settings (from higher level settings file) into this instance.
		/// We can modify this to the level of merge detail or object interchangabiity we want.
		/// </summary>
		public void Merge(GlobalApplicationSettings other)
		{
			// A null higher level leaves every value at this level unchanged.
			if (other == null)
			{	// some fundamental limit that we do not test or modify.
				return;
			}

			// basic simple settings properties to merge
			if (other.Setting_WarnOnTemplateConversionErrors.HasValue)
				Setting_WarnOnTemplateConversionErrors = other.Setting_WarnOnTemplateConversionErrors;

			// Only values present in the higher-level file overwrite this level, so an omitted
			// element keeps the lower-level value.
			if (other.Setting_ChecksumlessDataExpiryTime != null)
				Setting_ChecksumlessDataExpiryTime = other.Setting_ChecksumlessDataExpiryTime;

			if (other.Setting_ChecksummedDataExpiryTime != null)
				Setting_ChecksummedDataExpiryTime = other.Setting_ChecksummedDataExpiryTime;

		}




		/// <summary>
		/// Load 'static' installation settings (specifically, where the user
		/// data and program files are installed).
		/// This should not be part of a merge-during-read-cascade, but rather
		/// stand alone in the selection of appserach settings.
		/// </summary>
		/// <returns>successful</returns>
		public bool LoadStaticInstallationSettingsFromRegistry(string appkey)
		{
			// A false return means nothing was read from the registry and the folder properties
			// keep their previous values.
			if (string.IsNullOrEmpty(appkey))
				return false;

			RegistryKey reg = RegistryUtility.OpenLocalMachineSoftware(appkey);
			// The key is only read. A missing key fails the load without touching any property.
			if (reg == null)
				return false;

			// mandatory values

			// note - two AppSearch settings classes (this one and also one of the same name in ECUParameters.dll) both register
			// their settings here, so there are two with these same names, but different values.
			// This version takes a higher priority for installation/data directories.
			// BaseUserFolder - personal subfolder created at install - user_directory
			BaseUserFolder = RegistryUtility.GetStringValue(reg, "UserFolder");
			// ProgramFilesFolder - program files folder of the installation - app_directory
			ProgramFilesFolder = RegistryUtility.GetStringValue(reg, "ProgramFolder");

			// Both folders must exist on disk. On an early return here the two folder properties
			// are already assigned but the rest are not.
			if (!Directory.Exists(BaseUserFolder)) return false;
			if (!Directory.Exists(ProgramFilesFolder)) return false;

			// we copy UserPath to here - but we may overrride this below from the system setting (at the same time, we can override the
			// other desktop directory settings we are also copy from the user path).
			ApplicationDataFolder = BaseUserFolder;

			// The following values are only applied when present, so each default set earlier
			// survives when its registry value is absent.
			string s = null;

			s = RegistryUtility.GetStringValue(reg, "SettingsFolder");
			if (s != null) ApplicationDataFolder = s;

			// optional values (but always filled in)

			s = RegistryUtility.GetStringValue(reg, "InstallVersion");
			if (s != null) InstallVersionString = s ;
			
			string installdate = RegistryUtility.GetStringValue(reg, "InstallDate");
			string installtime = RegistryUtility.GetStringValue(reg, "InstallTime");
			// With both values present this gives a string such as "01/02/2020 10:30". If either
			// value is null, that part is left empty.
			InstallDateTime = string.Format("{0} {1}", installdate, installtime);

			// The key is closed only on the success path. The early returns above leave it open.
			reg.Close();
			return true;
		}


	}

}
