/*
 * Declares one command class for each SIG_ and SCO_ script command. Each class derives from
 * LegacyTestScriptDeviceKeyedCommand and reports a fixed CommandId, Usage category and
 * MinimumParameters. Commands that carry arguments override ReadFromDefinition: the base parses
 * first, the override stops with false if the base fails, and otherwise it pulls its own values in
 * a fixed order through the inherited read helpers into public properties. Those properties carry
 * XmlAttribute names so a parsed command can also go to and from XML, while the three metadata
 * properties are XmlIgnore and stay out of it. In every class, MinimumParameters is one more than
 * the number of values its own override reads.
 */
using System.Xml;
using System.Xml.Serialization;

using EldaRix.Document.SourceText;

namespace EldaRix.Test.Legacy
{
/// <summary>
/// LegacyTest_SIG_Reset type.
/// </summary>
public class
LegacyTest_SIG_Reset
: LegacyTestScriptDeviceKeyedCommand
{
/// <summary>
/// Each class in this file returns its own distinct LegacyTestCommandId, which is what ties the
/// class to one script command; XmlIgnore keeps this computed value out of serialized XML.
/// </summary>
[XmlIgnore]public override LegacyTestCommandId CommandId { get {return LegacyTestCommandId.SIG_Reset; } }
/// <summary>
/// SIG_Reset is filed as HardwareSetup, the same as SwitchToRemote and SwitchToLocal, while
/// SendCommand, SetFunction, SwitchOn and SwitchOff are HardwareCommand.
/// </summary>
[XmlIgnore]public override LegacyTestCommandUsage Usage { get {return LegacyTestCommandUsage.HardwareSetup;} }
/// <summary>
/// A count of 1 goes with a class that inherits ReadFromDefinition unchanged, so it reads no values
/// of its own beyond what the base consumes.
/// </summary>
[XmlIgnore]public override int MinimumParameters { get { return 1; } }
}




/// <summary>
/// LegacyTest_SIG_SendCommand type.
/// </summary>
public class
LegacyTest_SIG_SendCommand
: LegacyTestScriptDeviceKeyedCommand
{
/// <summary>
/// Same id/usage/count triple as every class here; only the values differ, and nothing else in the
/// class refers to them.
/// </summary>
[XmlIgnore]public override LegacyTestCommandId CommandId { get {return LegacyTestCommandId.SIG_SendCommand; } }
[XmlIgnore]public override LegacyTestCommandUsage Usage { get {return LegacyTestCommandUsage.HardwareCommand;} }
/// <summary>
/// Two: the one value read in the override below plus the one the base accounts for.
/// </summary>
[XmlIgnore]public override int MinimumParameters { get { return 2; } }
/// <summary>
/// Serialized as the XML attribute "command"; as an auto-property string it stays null until
/// ReadFromDefinition or XML deserialization assigns it.
/// </summary>
[XmlAttribute("command")]public string CommandString { get; set; }

/// <summary>
/// Follows the pattern shared by every argument-taking class here: base first, early false on
/// failure, then the command's own values in order, then true.
/// </summary>
public override bool
ReadFromDefinition(VeldeVoDocumentAttribute a)
{
	// The base must run first so that whatever it consumes comes before this command's own value;
	// on failure the method returns before any read, so CommandString keeps its earlier value.
	if(!base.ReadFromDefinition(a))
	{
		return false;
	}

// The read helpers take no argument, so which definition value lands here depends only on how many
// reads happened before this one.
CommandString = readstring();

	return	true;
}
}




/// <summary>
/// LegacyTest_SIG_SetFunction type.
/// </summary>
public class
LegacyTest_SIG_SetFunction
: LegacyTestScriptDeviceKeyedCommand
{
[XmlIgnore]public override LegacyTestCommandId CommandId { get {return LegacyTestCommandId.SIG_SetFunction; } }
[XmlIgnore]public override LegacyTestCommandUsage Usage { get {return LegacyTestCommandUsage.HardwareCommand;} }
/// <summary>
/// Five: frequency, amplitude, offset and waveform read below, plus one for the base.
/// </summary>
[XmlIgnore]public override int MinimumParameters { get { return 5; } }
[XmlAttribute("frequency")]public double Frequency { get; set; }
/// <summary>
/// The property is Amplitude but the XML attribute is "level", so serialized documents use "level";
/// renaming the attribute would change the XML form, renaming the property would not.
/// </summary>
[XmlAttribute("level")]public double Amplitude { get; set; }
[XmlAttribute("offset")]public double Offset { get; set; }
/// <summary>
/// Uses the attribute name "type", which SCO_Open also uses for a different enum; they live on
/// different classes, so the names do not collide.
/// </summary>
[XmlAttribute("type")]public LegacyTestRigSIGWaveform WaveformType { get; set; }

public override bool
ReadFromDefinition(VeldeVoDocumentAttribute a)
{
	if(!base.ReadFromDefinition(a))
	{
		return false;
	}

// Frequency, amplitude and offset are read in that order; swapping two of these lines would swap
// which definition value each property receives, with no error because all three are doubles.
Frequency = readdouble();
Amplitude = readdouble();
Offset = readdouble();
// The waveform is read last, through a reader that yields LegacyTestRigSIGWaveform directly
// instead of a number.
WaveformType = readlegacysigwaveform();

	return	true;
}
}




/// <summary>
/// LegacyTest_SIG_SwitchOn type.
/// </summary>
public class
LegacyTest_SIG_SwitchOn
: LegacyTestScriptDeviceKeyedCommand
{
[XmlIgnore]public override LegacyTestCommandId CommandId { get {return LegacyTestCommandId.SIG_SwitchOn; } }
/// <summary>
/// SwitchOn and SwitchOff are HardwareCommand, unlike the remote/local switches below, which are
/// HardwareSetup, although all of them take no arguments of their own.
/// </summary>
[XmlIgnore]public override LegacyTestCommandUsage Usage { get {return LegacyTestCommandUsage.HardwareCommand;} }
[XmlIgnore]public override int MinimumParameters { get { return 1; } }
}




/// <summary>
/// LegacyTest_SIG_SwitchOff type.
/// </summary>
public class
LegacyTest_SIG_SwitchOff
: LegacyTestScriptDeviceKeyedCommand
{
/// <summary>
/// Mirrors SwitchOn except for its id; both inherit ReadFromDefinition unchanged.
/// </summary>
[XmlIgnore]public override LegacyTestCommandId CommandId { get {return LegacyTestCommandId.SIG_SwitchOff; } }
[XmlIgnore]public override LegacyTestCommandUsage Usage { get {return LegacyTestCommandUsage.HardwareCommand;} }
[XmlIgnore]public override int MinimumParameters { get { return 1; } }
}




/// <summary>
/// LegacyTest_SIG_SwitchToRemote type.
/// </summary>
public class
LegacyTest_SIG_SwitchToRemote
: LegacyTestScriptDeviceKeyedCommand
{
[XmlIgnore]public override LegacyTestCommandId CommandId { get {return LegacyTestCommandId.SIG_SwitchToRemote; } }
/// <summary>
/// SwitchToRemote and SwitchToLocal share HardwareSetup and a count of 1 and differ only in
/// CommandId.
/// </summary>
[XmlIgnore]public override LegacyTestCommandUsage Usage { get {return LegacyTestCommandUsage.HardwareSetup;} }
[XmlIgnore]public override int MinimumParameters { get { return 1; } }
}




/// <summary>
/// LegacyTest_SIG_SwitchToLocal type.
/// </summary>
public class
LegacyTest_SIG_SwitchToLocal
: LegacyTestScriptDeviceKeyedCommand
{
[XmlIgnore]public override LegacyTestCommandId CommandId { get {return LegacyTestCommandId.SIG_SwitchToLocal; } }
[XmlIgnore]public override LegacyTestCommandUsage Usage { get {return LegacyTestCommandUsage.HardwareSetup;} }
[XmlIgnore]public override int MinimumParameters { get { return 1; } }
}




/// <summary>
/// LegacyTest_SCO_Open type.
/// </summary>
public class
LegacyTest_SCO_Open
: LegacyTestScriptDeviceKeyedCommand
{
/// <summary>
/// The SCO_ classes start here; they use the same base class and read helpers as the SIG_ ones.
/// </summary>
[XmlIgnore]public override LegacyTestCommandId CommandId { get {return LegacyTestCommandId.SCO_Open; } }
[XmlIgnore]public override LegacyTestCommandUsage Usage { get {return LegacyTestCommandUsage.HardwareSetup;} }
/// <summary>
/// Two: the scope type read below plus one for the base.
/// </summary>
[XmlIgnore]public override int MinimumParameters { get { return 2; } }
/// <summary>
/// Serialized as "type"; holds whatever LegacyTestRigScopeType value the reader returns.
/// </summary>
[XmlAttribute("type")]public LegacyTestRigScopeType ScopeType { get; set; }

public override bool
ReadFromDefinition(VeldeVoDocumentAttribute a)
{
	if(!base.ReadFromDefinition(a))
	{
		return false;
	}

// Read through a dedicated reader that returns the scope-type enum rather than a string or number.
ScopeType = readlegacytestrigscopetype();

	return	true;
}
}




/// <summary>
/// LegacyTest_SCO_Reset type.
/// </summary>
public class
LegacyTest_SCO_Reset
: LegacyTestScriptDeviceKeyedCommand
{
[XmlIgnore]public override LegacyTestCommandId CommandId { get {return LegacyTestCommandId.SCO_Reset; } }
[XmlIgnore]public override LegacyTestCommandUsage Usage { get {return LegacyTestCommandUsage.HardwareSetup;} }
/// <summary>
/// Reset, Close and Calibrate below take no arguments of their own and are all HardwareSetup.
/// </summary>
[XmlIgnore]public override int MinimumParameters { get { return 1; } }
}




/// <summary>
/// LegacyTest_SCO_Close type.
/// </summary>
public class
LegacyTest_SCO_Close
: LegacyTestScriptDeviceKeyedCommand
{
[XmlIgnore]public override LegacyTestCommandId CommandId { get {return LegacyTestCommandId.SCO_Close; } }
[XmlIgnore]public override LegacyTestCommandUsage Usage { get {return LegacyTestCommandUsage.HardwareSetup;} }
[XmlIgnore]public override int MinimumParameters { get { return 1; } }
}




/// <summary>
/// LegacyTest_SCO_Calibrate type.
/// </summary>
public class
LegacyTest_SCO_Calibrate
: LegacyTestScriptDeviceKeyedCommand
{
[XmlIgnore]public override LegacyTestCommandId CommandId { get {return LegacyTestCommandId.SCO_Calibrate; } }
[XmlIgnore]public override LegacyTestCommandUsage Usage { get {return LegacyTestCommandUsage.HardwareSetup;} }
[XmlIgnore]public override int MinimumParameters { get { return 1; } }
}




/// <summary>
/// LegacyTest_SCO_SetVoltsPerDivision type.
/// </summary>
public class
LegacyTest_SCO_SetVoltsPerDivision
: LegacyTestScriptDeviceKeyedCommand
{
[XmlIgnore]public override LegacyTestCommandId CommandId { get {return LegacyTestCommandId.SCO_SetVoltsPerDivision; } }
[XmlIgnore]public override LegacyTestCommandUsage Usage { get {return LegacyTestCommandUsage.HardwareSetup;} }
[XmlIgnore]public override int MinimumParameters { get { return 2; } }
/// <summary>
/// Serialized as "voltsperdiv"; the value is stored exactly as read, with no range check in this
/// class.
/// </summary>
[XmlAttribute("voltsperdiv")]public double VoltsPerDivision { get; set; }

public override bool
ReadFromDefinition(VeldeVoDocumentAttribute a)
{
	if(!base.ReadFromDefinition(a))
	{
		return false;
	}

// The only value read after the base, matching MinimumParameters of 2.
VoltsPerDivision = readdouble();

	return	true;
}
}




/// <summary>
/// LegacyTest_SCO_SetMillisecondsPerDivision type.
/// </summary>
public class
LegacyTest_SCO_SetMillisecondsPerDivision
: LegacyTestScriptDeviceKeyedCommand
{
[XmlIgnore]public override LegacyTestCommandId CommandId { get {return LegacyTestCommandId.SCO_SetMillisecondsPerDivision; } }
[XmlIgnore]public override LegacyTestCommandUsage Usage { get {return LegacyTestCommandUsage.HardwareSetup;} }
[XmlIgnore]public override int MinimumParameters { get { return 2; } }
/// <summary>
/// Milliseconds and microseconds per division are separate commands with separate ids, each holding
/// a plain double, rather than one value with a unit.
/// </summary>
[XmlAttribute("msperdiv")]public double MillisecondsPerDivision { get; set; }

public override bool
ReadFromDefinition(VeldeVoDocumentAttribute a)
{
	if(!base.ReadFromDefinition(a))
	{
		return false;
	}

// Stored as read; for example, a definition value of 0.5 gives MillisecondsPerDivision 0.5 with no
// conversion.
MillisecondsPerDivision = readdouble();

	return	true;
}
}




/// <summary>
/// LegacyTest_SCO_SetMicrosecondsPerDivision type.
/// </summary>
public class
LegacyTest_SCO_SetMicrosecondsPerDivision
: LegacyTestScriptDeviceKeyedCommand
{
[XmlIgnore]public override LegacyTestCommandId CommandId { get {return LegacyTestCommandId.SCO_SetMicrosecondsPerDivision; } }
[XmlIgnore]public override LegacyTestCommandUsage Usage { get {return LegacyTestCommandUsage.HardwareSetup;} }
[XmlIgnore]public override int MinimumParameters { get { return 2; } }
/// <summary>
/// Serialized as "usperdiv"; compared with the millisecond variant, only the id and attribute name
/// differ.
/// </summary>
[XmlAttribute("usperdiv")]public double MicrosecondsPerDivision { get; set; }

public override bool
ReadFromDefinition(VeldeVoDocumentAttribute a)
{
	if(!base.ReadFromDefinition(a))
	{
		return false;
	}

MicrosecondsPerDivision = readdouble();

	return	true;
}
}




/// <summary>
/// LegacyTest_SCO_SetTriggerLevel type.
/// </summary>
public class
LegacyTest_SCO_SetTriggerLevel
: LegacyTestScriptDeviceKeyedCommand
{
[XmlIgnore]public override LegacyTestCommandId CommandId { get {return LegacyTestCommandId.SCO_SetTriggerLevel; } }
[XmlIgnore]public override LegacyTestCommandUsage Usage { get {return LegacyTestCommandUsage.HardwareSetup;} }
[XmlIgnore]public override int MinimumParameters { get { return 2; } }
/// <summary>
/// Serialized as "trigpercent"; nothing here limits it, so a value such as 150 is stored unchanged.
/// </summary>
[XmlAttribute("trigpercent")]public double TriggerLevelPercent { get; set; }

public override bool
ReadFromDefinition(VeldeVoDocumentAttribute a)
{
	if(!base.ReadFromDefinition(a))
	{
		return false;
	}

TriggerLevelPercent = readdouble();

	return	true;
}
}




/// <summary>
/// LegacyTest_SCO_SetTriggerMode type.
/// </summary>
public class
LegacyTest_SCO_SetTriggerMode
: LegacyTestScriptDeviceKeyedCommand
{
[XmlIgnore]public override LegacyTestCommandId CommandId { get {return LegacyTestCommandId.SCO_SetTriggerMode; } }
[XmlIgnore]public override LegacyTestCommandUsage Usage { get {return LegacyTestCommandUsage.HardwareSetup;} }
/// <summary>
/// Four: mode, channel and edge read below, plus one for the base.
/// </summary>
[XmlIgnore]public override int MinimumParameters { get { return 4; } }
[XmlAttribute("mode")]public LegacyTestRigScopeTriggerMode Mode { get; set; }
/// <summary>
/// Channel is the only int in this file and is read with readint, so a definition value that is not
/// a whole number depends on how that helper handles it.
/// </summary>
[XmlAttribute("channel")]public int Channel { get; set; }
[XmlAttribute("edge")]public LegacyTestRigScopeTriggerEdge Edge { get; set; }

public override bool
ReadFromDefinition(VeldeVoDocumentAttribute a)
{
	if(!base.ReadFromDefinition(a))
	{
		return false;
	}

// Mode, channel and edge are read in that order; reordering these lines would change which
// definition value each gets.
Mode = readlegacytestrigscopetriggermode();
Channel = readint();
// Edge comes from its own enum reader, as does Mode above.
Edge = readlegacytestrigscopetriggeredge();

	return	true;
}
}




/// <summary>
/// LegacyTest_SCO_Sample type.
/// </summary>
public class
LegacyTest_SCO_Sample
: LegacyTestScriptDeviceKeyedCommand
{
[XmlIgnore]public override LegacyTestCommandId CommandId { get {return LegacyTestCommandId.SCO_Sample; } }
/// <summary>
/// Sample and BeginSample are both Measure with no arguments of their own; only their ids tell them
/// apart.
/// </summary>
[XmlIgnore]public override LegacyTestCommandUsage Usage { get {return LegacyTestCommandUsage.Measure;} }
[XmlIgnore]public override int MinimumParameters { get { return 1; } }
}




/// <summary>
/// LegacyTest_SCO_BeginSample type.
/// </summary>
public class
LegacyTest_SCO_BeginSample
: LegacyTestScriptDeviceKeyedCommand
{
[XmlIgnore]public override LegacyTestCommandId CommandId { get {return LegacyTestCommandId.SCO_BeginSample; } }
[XmlIgnore]public override LegacyTestCommandUsage Usage { get {return LegacyTestCommandUsage.Measure;} }
[XmlIgnore]public override int MinimumParameters { get { return 1; } }
}




/// <summary>
/// LegacyTest_SCO_CheckMaximum type.
/// </summary>
public class
LegacyTest_SCO_CheckMaximum
: LegacyTestScriptDeviceKeyedCommand
{
[XmlIgnore]public override LegacyTestCommandId CommandId { get {return LegacyTestCommandId.SCO_CheckMaximum; } }
[XmlIgnore]public override LegacyTestCommandUsage Usage { get {return LegacyTestCommandUsage.Test;} }
/// <summary>
/// The three Check commands that follow are Test, each taking a minimum and maximum.
/// </summary>
[XmlIgnore]public override int MinimumParameters { get { return 3; } }
[XmlAttribute("min")]public double Minimum { get; set; }
/// <summary>
/// Minimum and Maximum use the attribute names "min" and "max", which every min/max pair in this
/// file reuses on its own class.
/// </summary>
[XmlAttribute("max")]public double Maximum { get; set; }

public override bool
ReadFromDefinition(VeldeVoDocumentAttribute a)
{
	if(!base.ReadFromDefinition(a))
	{
		return false;
	}

// Minimum is read before Maximum, and nothing here checks that Minimum is not above Maximum; for
// example, 5 then 2 are stored as given.
Minimum = readdouble();
Maximum = readdouble();

	return	true;
}
}




/// <summary>
/// LegacyTest_SCO_CheckMinimum type.
/// </summary>
public class
LegacyTest_SCO_CheckMinimum
: LegacyTestScriptDeviceKeyedCommand
{
[XmlIgnore]public override LegacyTestCommandId CommandId { get {return LegacyTestCommandId.SCO_CheckMinimum; } }
[XmlIgnore]public override LegacyTestCommandUsage Usage { get {return LegacyTestCommandUsage.Test;} }
/// <summary>
/// Same shape as CheckMaximum: two values plus one for the base.
/// </summary>
[XmlIgnore]public override int MinimumParameters { get { return 3; } }
[XmlAttribute("min")]public double Minimum { get; set; }
[XmlAttribute("max")]public double Maximum { get; set; }

public override bool
ReadFromDefinition(VeldeVoDocumentAttribute a)
{
	if(!base.ReadFromDefinition(a))
	{
		return false;
	}

// Reads in the same min-then-max order as CheckMaximum, so a definition is written the same way
// for both.
Minimum = readdouble();
Maximum = readdouble();

	return	true;
}
}




/// <summary>
/// LegacyTest_SCO_CheckPeakToPeak type.
/// </summary>
public class
LegacyTest_SCO_CheckPeakToPeak
: LegacyTestScriptDeviceKeyedCommand
{
[XmlIgnore]public override LegacyTestCommandId CommandId { get {return LegacyTestCommandId.SCO_CheckPeakToPeak; } }
/// <summary>
/// PeakToPeak is Test like CheckMaximum and CheckMinimum, whereas the state checks below are
/// Analysis.
/// </summary>
[XmlIgnore]public override LegacyTestCommandUsage Usage { get {return LegacyTestCommandUsage.Test;} }
[XmlIgnore]public override int MinimumParameters { get { return 3; } }
[XmlAttribute("min")]public double Minimum { get; set; }
[XmlAttribute("max")]public double Maximum { get; set; }

public override bool
ReadFromDefinition(VeldeVoDocumentAttribute a)
{
	if(!base.ReadFromDefinition(a))
	{
		return false;
	}

// Same two reads as the other min/max checks.
Minimum = readdouble();
Maximum = readdouble();

	return	true;
}
}




/// <summary>
/// LegacyTest_SCO_CheckHighState type.
/// </summary>
public class
LegacyTest_SCO_CheckHighState
: LegacyTestScriptDeviceKeyedCommand
{
[XmlIgnore]public override LegacyTestCommandId CommandId { get {return LegacyTestCommandId.SCO_CheckHighState; } }
/// <summary>
/// The High, Middle and Low state checks share Usage Analysis, a count of 3 and the min/max reads.
/// </summary>
[XmlIgnore]public override LegacyTestCommandUsage Usage { get {return LegacyTestCommandUsage.Analysis;} }
[XmlIgnore]public override int MinimumParameters { get { return 3; } }
[XmlAttribute("min")]public double Minimum { get; set; }
[XmlAttribute("max")]public double Maximum { get; set; }

public override bool
ReadFromDefinition(VeldeVoDocumentAttribute a)
{
	if(!base.ReadFromDefinition(a))
	{
		return false;
	}

// Minimum then Maximum, stored without validation.
Minimum = readdouble();
Maximum = readdouble();

	return	true;
}
}




/// <summary>
/// LegacyTest_SCO_CheckMiddleState type.
/// </summary>
public class
LegacyTest_SCO_CheckMiddleState
: LegacyTestScriptDeviceKeyedCommand
{
[XmlIgnore]public override LegacyTestCommandId CommandId { get {return LegacyTestCommandId.SCO_CheckMiddleState; } }
[XmlIgnore]public override LegacyTestCommandUsage Usage { get {return LegacyTestCommandUsage.Analysis;} }
[XmlIgnore]public override int MinimumParameters { get { return 3; } }
[XmlAttribute("min")]public double Minimum { get; set; }
[XmlAttribute("max")]public double Maximum { get; set; }

public override bool
ReadFromDefinition(VeldeVoDocumentAttribute a)
{
	if(!base.ReadFromDefinition(a))
	{
		return false;
	}

// Identical read sequence to CheckHighState; only CommandId differs.
Minimum = readdouble();
Maximum = readdouble();

	return	true;
}
}




/// <summary>
/// LegacyTest_SCO_CheckLowState type.
/// </summary>
public class
LegacyTest_SCO_CheckLowState
: LegacyTestScriptDeviceKeyedCommand
{
[XmlIgnore]public override LegacyTestCommandId CommandId { get {return LegacyTestCommandId.SCO_CheckLowState; } }
[XmlIgnore]public override LegacyTestCommandUsage Usage { get {return LegacyTestCommandUsage.Analysis;} }
[XmlIgnore]public override int MinimumParameters { get { return 3; } }
[XmlAttribute("min")]public double Minimum { get; set; }
[XmlAttribute("max")]public double Maximum { get; set; }

public override bool
ReadFromDefinition(VeldeVoDocumentAttribute a)
{
	if(!base.ReadFromDefinition(a))
	{
		return false;
	}

// Identical read sequence to the other state checks.
Minimum = readdouble();
Maximum = readdouble();

	return	true;
}
}




/// <summary>
/// LegacyTest_SCO_CheckPercentAboveVoltage type.
/// </summary>
public class
LegacyTest_SCO_CheckPercentAboveVoltage
: LegacyTestScriptDeviceKeyedCommand
{
[XmlIgnore]public override LegacyTestCommandId CommandId { get {return LegacyTestCommandId.SCO_CheckPercentAboveVoltage; } }
[XmlIgnore]public override LegacyTestCommandUsage Usage { get {return LegacyTestCommandUsage.Analysis;} }
/// <summary>
/// Four: threshold, minimum and maximum read below, plus one for the base.
/// </summary>
[XmlIgnore]public override int MinimumParameters { get { return 4; } }
/// <summary>
/// The property is Threshold but the XML attribute is "volts".
/// </summary>
[XmlAttribute("volts")]public double Threshold { get; set; }
[XmlAttribute("min")]public double Minimum { get; set; }
[XmlAttribute("max")]public double Maximum { get; set; }

public override bool
ReadFromDefinition(VeldeVoDocumentAttribute a)
{
	if(!base.ReadFromDefinition(a))
	{
		return false;
	}

// The threshold is read before the min/max pair; for example, arguments 2.5, 40, 60 after the
// base's give Threshold 2.5, Minimum 40 and Maximum 60.
Threshold = readdouble();
Minimum = readdouble();
Maximum = readdouble();

	return	true;
}
}




/// <summary>
/// LegacyTest_SCO_CheckPercentBelowVoltage type.
/// </summary>
public class
LegacyTest_SCO_CheckPercentBelowVoltage
: LegacyTestScriptDeviceKeyedCommand
{
[XmlIgnore]public override LegacyTestCommandId CommandId { get {return LegacyTestCommandId.SCO_CheckPercentBelowVoltage; } }
[XmlIgnore]public override LegacyTestCommandUsage Usage { get {return LegacyTestCommandUsage.Analysis;} }
/// <summary>
/// Same count and read order as CheckPercentAboveVoltage; only CommandId differs.
/// </summary>
[XmlIgnore]public override int MinimumParameters { get { return 4; } }
[XmlAttribute("volts")]public double Threshold { get; set; }
[XmlAttribute("min")]public double Minimum { get; set; }
[XmlAttribute("max")]public double Maximum { get; set; }

public override bool
ReadFromDefinition(VeldeVoDocumentAttribute a)
{
	if(!base.ReadFromDefinition(a))
	{
		return false;
	}

// Threshold, then Minimum, then Maximum, as in the Above variant.
Threshold = readdouble();
Minimum = readdouble();
Maximum = readdouble();

	return	true;
}
}




/// <summary>
/// LegacyTest_SCO_CheckPercentBetweenVoltages type.
/// </summary>
public class
LegacyTest_SCO_CheckPercentBetweenVoltages
: LegacyTestScriptDeviceKeyedCommand
{
[XmlIgnore]public override LegacyTestCommandId CommandId { get {return LegacyTestCommandId.SCO_CheckPercentBetweenVoltages; } }
[XmlIgnore]public override LegacyTestCommandUsage Usage { get {return LegacyTestCommandUsage.Analysis;} }
/// <summary>
/// Five: two thresholds and the min/max pair, plus one for the base.
/// </summary>
[XmlIgnore]public override int MinimumParameters { get { return 5; } }
/// <summary>
/// The two thresholds serialize as "minvolts" and "maxvolts", separate from the "min" and "max"
/// pair below.
/// </summary>
[XmlAttribute("minvolts")]public double MinThreshold { get; set; }
[XmlAttribute("maxvolts")]public double MaxThreshold { get; set; }
[XmlAttribute("min")]public double Minimum { get; set; }
[XmlAttribute("max")]public double Maximum { get; set; }

public override bool
ReadFromDefinition(VeldeVoDocumentAttribute a)
{
	if(!base.ReadFromDefinition(a))
	{
		return false;
	}

// Both thresholds come before the min/max pair; for example, 1, 3, 10, 20 give MinThreshold 1,
// MaxThreshold 3, Minimum 10, Maximum 20. No ordering check is applied to either pair.
MinThreshold = readdouble();
MaxThreshold = readdouble();
Minimum = readdouble();
Maximum = readdouble();

	return	true;
}
}




/// <summary>
/// LegacyTest_SCO_ShowGraph type.
/// </summary>
public class
LegacyTest_SCO_ShowGraph
: LegacyTestScriptDeviceKeyedCommand
{
[XmlIgnore]public override LegacyTestCommandId CommandId { get {return LegacyTestCommandId.SCO_ShowGraph; } }
/// <summary>
/// ShowGraph is the only UserInterface command here and takes no arguments of its own.
/// </summary>
[XmlIgnore]public override LegacyTestCommandUsage Usage { get {return LegacyTestCommandUsage.UserInterface;} }
[XmlIgnore]public override int MinimumParameters { get { return 1; } }
}




/// <summary>
/// LegacyTest_SCO_SampleAndSaveData type.
/// </summary>
public class
LegacyTest_SCO_SampleAndSaveData
: LegacyTestScriptDeviceKeyedCommand
{
[XmlIgnore]public override LegacyTestCommandId CommandId { get {return LegacyTestCommandId.SCO_SampleAndSaveData; } }
/// <summary>
/// Usage EndMeasureAndSaveData sets this command apart from Sample and BeginSample, which are
/// Measure.
/// </summary>
[XmlIgnore]public override LegacyTestCommandUsage Usage { get {return LegacyTestCommandUsage.EndMeasureAndSaveData;} }
[XmlIgnore]public override int MinimumParameters { get { return 2; } }
/// <summary>
/// Serialized as "path"; holds the string exactly as readstring returns it, with no checks in this
/// class.
/// </summary>
[XmlAttribute("path")]public string Pathname { get; set; }

public override bool
ReadFromDefinition(VeldeVoDocumentAttribute a)
{
	if(!base.ReadFromDefinition(a))
	{
		return false;
	}

// Single read after the base, matching MinimumParameters of 2.
Pathname = readstring();

	return	true;
}
}




/// <summary>
/// LegacyTest_SCO_SampleIgnitionPulse type.
/// </summary>
public class
LegacyTest_SCO_SampleIgnitionPulse
: LegacyTestScriptDeviceKeyedCommand
{
[XmlIgnore]public override LegacyTestCommandId CommandId { get {return LegacyTestCommandId.SCO_SampleIgnitionPulse; } }
/// <summary>
/// EndMeasureAndAnalyze is used only by this command in this file.
/// </summary>
[XmlIgnore]public override LegacyTestCommandUsage Usage { get {return LegacyTestCommandUsage.EndMeasureAndAnalyze;} }
/// <summary>
/// Eleven: nine doubles and one bool read below, plus one for the base; this is the largest count
/// in the file.
/// </summary>
[XmlIgnore]public override int MinimumParameters { get { return 11; } }
[XmlAttribute("offmin")]public double OffStateMin { get; set; }
[XmlAttribute("offmax")]public double OffStateMax { get; set; }
[XmlAttribute("onmin")]public double OnStateMin { get; set; }
[XmlAttribute("onmax")]public double OnStateMax { get; set; }
[XmlAttribute("flybackmin")]public double FlybackStateMin { get; set; }
[XmlAttribute("flybackmax")]public double FlybackStateMax { get; set; }
/// <summary>
/// FlybackStateTime is the only non-min/max double among these properties and sits between the
/// flyback pair and the clamp pair.
/// </summary>
[XmlAttribute("flybacktime")]public double FlybackStateTime { get; set; }
[XmlAttribute("clampmin")]public double ClampStateMin { get; set; }
[XmlAttribute("clampmax")]public double ClampStateMax { get; set; }
[XmlAttribute("verbose")]public bool Verbose { get; set; }

public override bool
ReadFromDefinition(VeldeVoDocumentAttribute a)
{
	if(!base.ReadFromDefinition(a))
	{
		return false;
	}

// Values are read as off pair, on pair, flyback pair, flyback time, clamp pair, then verbose;
// inserting or moving a read shifts every value after it into the wrong property.
OffStateMin = readdouble();
OffStateMax = readdouble();
OnStateMin = readdouble();
OnStateMax = readdouble();
FlybackStateMin = readdouble();
FlybackStateMax = readdouble();
// Read after FlybackStateMax and before ClampStateMin, matching the property order above.
FlybackStateTime = readdouble();
ClampStateMin = readdouble();
ClampStateMax = readdouble();
// Verbose is read last and through readbool, so it is the final argument of this command's
// definition.
Verbose = readbool();

	return	true;
}
}


}
