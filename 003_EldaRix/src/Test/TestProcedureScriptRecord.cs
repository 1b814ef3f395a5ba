/*
 * Records where a test procedure script came from: its path, whether it is a package, the package
 * issue, and the file's last write time captured when the record is built.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using EldaRix.Collections;

namespace EldaRix.Test
{
	[global::System.Xml.Serialization.XmlRootAttribute("TestProcedureScriptRecord")]
	public class TestProcedureScriptRecord
	{
		[XmlAttribute("package")]
		public bool IsPackage { get; set; }

		[XmlAttribute("path")]
		public string Pathname { get; set; }

		[XmlAttribute("packageissue")]
		public int PackageIssue { get; set; }	// package issue when PackageProcedureRecord was created

		[XmlAttribute("filedate")]
		public DateTime FileDate { get; set; }


		protected TestProcedureScriptRecord()
		{
		}
		public TestProcedureScriptRecord(bool ispackage, string pathname, int packageissue)
		{
			IsPackage = ispackage;
			Pathname = pathname;
			PackageIssue = packageissue;

			// If the file does not exist, FileDate keeps its DateTime default and no exception is
			// raised.
			if (File.Exists(pathname))
				FileDate = File.GetLastWriteTime(pathname);
		}
	}


}
