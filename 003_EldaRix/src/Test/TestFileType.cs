using System.Linq;

namespace EldaRix.Test
{
	public enum TestFileType
	{
		Base,					// Base template - in this case, the unedited package template file.
		/// <summary>
		/// Unlike every other member, this one names a directory, not a file.
		/// </summary>
		Templates,				// Templates directory - note if this is specified, 
								// the name is the name of the directory itself, and NOT the name of a file within that directory!
		BoxFileSource,			// Source box file used for CodeFileTarget processing (if performed)
		DataFileSource,			// Calibration template for DataFileTarget (parameter) processing
		CodeFileSource,			// Code file template for CodeFileTarget (code) processing
		CodeFileTarget,			// Generated code file _after_ CodeFileTarget (code) processing
		TableFileSource,		// Cal/Dev table source (3rd party)
		GenericOutput,			// Test editor log, either from scripting or legacy code, or debugging.
		LogFileOutput			// Test run log file
	}
}
