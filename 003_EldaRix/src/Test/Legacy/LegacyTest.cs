/*
 * Defines the legacy test-script commands as small classes on LegacyTestScriptCommand or
 * LegacyTestScriptDeviceKeyedCommand, and each concrete one reports a fixed command id, a usage
 * category and a minimum parameter count, either itself or through its base. Commands that carry
 * values override ReadFromDefinition: they first let the base read the definition, return false if
 * the base does, and then fill public properties through the base's typed readers in a fixed
 * order. The same properties carry XmlSerializer attributes, so a parsed command can be written
 * out as XML and read back. The identity properties are marked XmlIgnore because the type alone
 * supplies them. The relay commands share an abstract base that also merges relay lists.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace EldaRix.Test.Legacy
{
	/// <summary>
	/// Control command with one text value, the report, which is read from the definition as a
	/// string.
	/// </summary>
	public class LegacyTest_AddReportOnFail : LegacyTestScriptCommand
	{
		/// <summary>
		/// The id, usage and minimum count are fixed by the class, so they are kept out of the XML;
		/// every command below repeats this pattern.
		/// </summary>
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.AddReportOnFail; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Control; } }
		[XmlIgnore]
		public override int MinimumParameters { get { return 1; } }

		/// <summary>
		/// Written as the report attribute; it stays null until ReadFromDefinition or
		/// deserialization sets it.
		/// </summary>
		[XmlAttribute("report")]
		public string ReportText { get; set; }

		public override bool ReadFromDefinition(EldaRix.Document.SourceText.VeldeVoDocumentAttribute a)
		{
			// The base call runs first; if it rejects the definition, the method returns false
			// before ReportText is touched, so the property keeps whatever it held before.
			if (!base.ReadFromDefinition(a))
				return false;

			ReportText = this.readstring();

			return true;
		}
	}

	/// <summary>
	/// The only command here with Test usage; it holds two integers read with readhex.
	/// </summary>
	public class LegacyTest_BitTest : LegacyTestScriptCommand
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.BitTest; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Test; } }
		[XmlIgnore]
		public override int MinimumParameters { get { return 2; } }

		[XmlAttribute("mask")]
		public int Mask { get; set; }
		[XmlAttribute("target")]
		public int Target { get; set; }

		public override bool ReadFromDefinition(EldaRix.Document.SourceText.VeldeVoDocumentAttribute a)
		{
			if (!base.ReadFromDefinition(a))
				return false;

			// The order of these calls decides which value lands in which property: the mask
			// first, then the target.
			Mask = this.readhex();
			Target = this.readhex();

			return true;
		}
	}

	/// <summary>
	/// ClearInvalidResult, ClearInvalidMode and UpdateMasterFlag take no parameters and keep the
	/// base ReadFromDefinition, so their id alone carries their meaning.
	/// </summary>
	public class LegacyTest_ClearInvalidResult : LegacyTestScriptCommand
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.ClearInvalidResult; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Control; } }
		[XmlIgnore]
		public override int MinimumParameters { get { return 0; } }
	}

	public class LegacyTest_ClearInvalidMode : LegacyTestScriptCommand
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.ClearInvalidMode; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Control; } }
		[XmlIgnore]
		public override int MinimumParameters { get { return 0; } }
	}

	public class LegacyTest_UpdateMasterFlag : LegacyTestScriptCommand
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.UpdateMasterFlag; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Control; } }
		[XmlIgnore]
		public override int MinimumParameters { get { return 0; } }
	}

	/// <summary>
	/// Paired by name with End_OnTestCondition below, which holds no data of its own.
	/// </summary>
	public class LegacyTest_OnTestCondition : LegacyTestScriptCommand
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.OnTestCondition; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Control; } }
		[XmlIgnore]
		public override int MinimumParameters { get { return 2; } }

		/// <summary>
		/// Written as an XML attribute; under XmlSerializer's default enum handling the value
		/// appears as its member name.
		/// </summary>
		[XmlAttribute("compare")]
		public LegacyTestSimpleComparison Compare { get; set; }
		[XmlAttribute("condition")]
		public string Condition { get; set; }

		public override bool ReadFromDefinition(EldaRix.Document.SourceText.VeldeVoDocumentAttribute a)
		{
			if (!base.ReadFromDefinition(a))
				return false;

			// The comparison is read before the condition text; swapping these lines would hand
			// the definition's first value to the wrong reader.
			Compare = this.readlegacytestsimplecomparison();
			Condition = this.readstring();

			return true;
		}
	}

	public class LegacyTest_End_OnTestCondition : LegacyTestScriptCommand
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.End_OnTestCondition; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Control; } }
		[XmlIgnore]
		public override int MinimumParameters { get { return 0; } }
	}

	/// <summary>
	/// Holds one bool read from the definition; End_OnMainFlag below matches it by name and has no
	/// data.
	/// </summary>
	public class LegacyTest_OnMainFlag : LegacyTestScriptCommand
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.OnMainFlag; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Control; } }
		[XmlIgnore]
		public override int MinimumParameters { get { return 1; } }

		[XmlAttribute("value")]
		public bool FlagValue { get; set; }

		public override bool ReadFromDefinition(EldaRix.Document.SourceText.VeldeVoDocumentAttribute a)
		{
			if (!base.ReadFromDefinition(a))
				return false;

			FlagValue = this.readbool();

			return true;
		}
	}

	public class LegacyTest_End_OnMainFlag : LegacyTestScriptCommand
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.End_OnMainFlag; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Control; } }
		[XmlIgnore]
		public override int MinimumParameters { get { return 0; } }
	}

	/// <summary>
	/// Stores a count that is read with readint rather than the readhex used by BitTest.
	/// </summary>
	public class LegacyTest_LoopOnMainFlag : LegacyTestScriptCommand
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.LoopOnMainFlag; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Control; } }
		[XmlIgnore]
		public override int MinimumParameters { get { return 1; } }

		[XmlAttribute("count")]
		public int Count { get; set; }

		public override bool ReadFromDefinition(EldaRix.Document.SourceText.VeldeVoDocumentAttribute a)
		{
			if (!base.ReadFromDefinition(a))
				return false;

			// Count is stored as read; no range check happens here, so zero or a negative value
			// passes through unchanged.
			Count = this.readint();

			return true;
		}
	}

	public class LegacyTest_End_LoopOnMainFlag : LegacyTestScriptCommand
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.End_LoopOnMainFlag; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Control; } }
		[XmlIgnore]
		public override int MinimumParameters { get { return 0; } }
	}

	/// <summary>
	/// SkipOn and SkipOff take no parameters and rely on the base reader.
	/// </summary>
	public class LegacyTest_SkipOn : LegacyTestScriptCommand
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SkipOn; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Control; } }
		[XmlIgnore]
		public override int MinimumParameters { get { return 0; } }
	}

	public class LegacyTest_SkipOff : LegacyTestScriptCommand
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SkipOff; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Control; } }
		[XmlIgnore]
		public override int MinimumParameters { get { return 0; } }
	}

	/// <summary>
	/// Its properties have no Xml attributes, so XmlSerializer writes them as child elements named
	/// after the properties rather than as attributes; StoreResult and StoreRecord are the same.
	/// </summary>
	public class LegacyTest_SetField : LegacyTestScriptCommand
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SetField; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Control; } }
		[XmlIgnore]
		public override int MinimumParameters { get { return 3; } }

		public string TableName { get; set; }
		public string FieldName { get; set; }
		public string FieldValue { get; set; }

		public override bool ReadFromDefinition(EldaRix.Document.SourceText.VeldeVoDocumentAttribute a)
		{
			if (!base.ReadFromDefinition(a))
				return false;

			// Table, then field, then value: three reads in this order, one for each of the three
			// parameters MinimumParameters declares.
			TableName = this.readstring();
			FieldName = this.readstring();
			FieldValue = this.readstring();

			return true;
		}
	}

	/// <summary>
	/// Stores under a table name and a field name, both read as strings in that order.
	/// </summary>
	public class LegacyTest_StoreResult : LegacyTestScriptCommand
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.StoreResult; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Control; } }
		[XmlIgnore]
		public override int MinimumParameters { get { return 2; } }

		public string TableName { get; set; }
		public string FieldName { get; set; }

		public override bool ReadFromDefinition(EldaRix.Document.SourceText.VeldeVoDocumentAttribute a)
		{
			if (!base.ReadFromDefinition(a))
				return false;

			TableName = this.readstring();
			FieldName = this.readstring();

			return true;
		}
	}

	/// <summary>
	/// Needs only a table name, read as a single string.
	/// </summary>
	public class LegacyTest_StoreRecord : LegacyTestScriptCommand
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.StoreRecord; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Control; } }
		[XmlIgnore]
		public override int MinimumParameters { get { return 1; } }

		public string TableName { get; set; }

		public override bool ReadFromDefinition(EldaRix.Document.SourceText.VeldeVoDocumentAttribute a)
		{
			if (!base.ReadFromDefinition(a))
				return false;

			TableName = this.readstring();

			return true;
		}
	}

	/// <summary>
	/// Three string parameters, read as part number, then sequence number, then production code.
	/// </summary>
	public class LegacyTest_PrintLanrariaLabelOnPass : LegacyTestScriptCommand
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.PrintLanrariaLabelOnPass; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Control; } }
		[XmlIgnore]
		public override int MinimumParameters { get { return 3; } }

		[XmlAttribute("partnum")]
		public string PartNumber { get; set; }

		[XmlAttribute("seqnum")]
		public string SequenceNumber { get; set; }

		[XmlAttribute("productioncode")]
		public string ProductionCode { get; set; }

		public override bool ReadFromDefinition(EldaRix.Document.SourceText.VeldeVoDocumentAttribute a)
		{
			if (!base.ReadFromDefinition(a))
				return false;

			PartNumber = this.readstring();
			SequenceNumber = this.readstring();
			ProductionCode = this.readstring();

			return true;
		}
	}

	/// <summary>
	/// Takes a single parameter, the part number; the other three label commands in this file each
	/// take three.
	/// </summary>
	public class LegacyTest_PrintWelveVanLabelOnPass : LegacyTestScriptCommand
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.PrintWelveVanLabelOnPass; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Control; } }
		[XmlIgnore]
		public override int MinimumParameters { get { return 1; } }

		[XmlAttribute("partnum")]
		public string PartNumber { get; set; }

		public override bool ReadFromDefinition(EldaRix.Document.SourceText.VeldeVoDocumentAttribute a)
		{
			if (!base.ReadFromDefinition(a))
				return false;

			PartNumber = this.readstring();

			return true;
		}
	}

	/// <summary>
	/// Reads model, then variant, then part number; the XML attribute names follow the same fields.
	/// </summary>
	public class LegacyTest_PrintZalbelorLabelOnPass : LegacyTestScriptCommand
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.PrintZalbelorLabelOnPass; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Control; } }
		[XmlIgnore]
		public override int MinimumParameters { get { return 3; } }

		[XmlAttribute("model")]
		public string Model { get; set; }

		[XmlAttribute("variant")]
		public string Variant { get; set; }

		[XmlAttribute("partnum")]
		public string PartNumber { get; set; }

		public override bool ReadFromDefinition(EldaRix.Document.SourceText.VeldeVoDocumentAttribute a)
		{
			if (!base.ReadFromDefinition(a))
				return false;

			Model = this.readstring();
			Variant = this.readstring();
			// Part number is the last of the three reads here.
			PartNumber = this.readstring();

			return true;
		}
	}

	/// <summary>
	/// The read order is part number, sequence number, variant. This differs from the Zalbelor
	/// command, which reads model first.
	/// </summary>
	public class LegacyTest_PrintTALNENIXLabelOnPass : LegacyTestScriptCommand
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.PrintTALNENIXLabelOnPass; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Control; } }
		[XmlIgnore]
		public override int MinimumParameters { get { return 3; } }

		/// <summary>
		/// Uses the same partnum and seqnum attribute names as the Lanraria command, so both write
		/// part and sequence number alike.
		/// </summary>
		[XmlAttribute("partnum")]
		public string PartNumber { get; set; }

		[XmlAttribute("seqnum")]
		public string SequenceNumber { get; set; }

		[XmlAttribute("variant")]
		public string Variant { get; set; }

		public override bool ReadFromDefinition(EldaRix.Document.SourceText.VeldeVoDocumentAttribute a)
		{
			if (!base.ReadFromDefinition(a))
				return false;

			PartNumber = this.readstring();
			SequenceNumber = this.readstring();
			Variant = this.readstring();

			return true;
		}
	}

	/// <summary>
	/// Four string values are read in the order url, user, password, device; the two other
	/// four-parameter ElveNo commands below read the same four fields in the same order.
	/// </summary>
	public class LegacyTest_LoginToElveNoWebService : LegacyTestScriptCommand
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.LoginToElveNoWebService; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Control; } }
		[XmlIgnore]
		public override int MinimumParameters { get { return 4; } }

		[XmlAttribute("url")]
		public string Url { get; set; }

		[XmlAttribute("user")]
		public string UserName { get; set; }

		[XmlAttribute("password")]
		public string Password { get; set; }

		[XmlAttribute("device")]
		public string DeviceId { get; set; }

		public override bool ReadFromDefinition(EldaRix.Document.SourceText.VeldeVoDocumentAttribute a)
		{
			if (!base.ReadFromDefinition(a))
				return false;

			Url = this.readstring();
			UserName = this.readstring();
			Password = this.readstring();
			DeviceId = this.readstring();

			return true;
		}
	}

	/// <summary>
	/// Takes no parameters; only its id says what is sent.
	/// </summary>
	public class LegacyTest_SendCurrentTestEntryToElveNoWebService : LegacyTestScriptCommand
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SendCurrentTestEntryToElveNoWebService; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Control; } }
		[XmlIgnore]
		public override int MinimumParameters { get { return 0; } }
	}

	/// <summary>
	/// Reads one string, which is kept as the preamble attribute.
	/// </summary>
	public class LegacyTest_SendTestResultToElveNoWebService : LegacyTestScriptCommand
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SendTestResultToElveNoWebService; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Control; } }
		[XmlIgnore]
		public override int MinimumParameters { get { return 1; } }

		[XmlAttribute("preamble")]
		public string Preamble { get; set; }

		public override bool ReadFromDefinition(EldaRix.Document.SourceText.VeldeVoDocumentAttribute a)
		{
			if (!base.ReadFromDefinition(a))
				return false;

			Preamble = this.readstring();

			return true;
		}
	}

	/// <summary>
	/// Same four fields and read order as the login command, under a different id.
	/// </summary>
	public class LegacyTest_SetToSendEntireTestRecordToElveNoWebService : LegacyTestScriptCommand
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SetToSendEntireTestRecordToElveNoWebService; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Control; } }
		[XmlIgnore]
		public override int MinimumParameters { get { return 4; } }

		[XmlAttribute("url")]
		public string Url { get; set; }

		[XmlAttribute("user")]
		public string UserName { get; set; }

		[XmlAttribute("password")]
		public string Password { get; set; }

		[XmlAttribute("device")]
		public string DeviceId { get; set; }

		public override bool ReadFromDefinition(EldaRix.Document.SourceText.VeldeVoDocumentAttribute a)
		{
			if (!base.ReadFromDefinition(a))
				return false;

			Url = this.readstring();
			UserName = this.readstring();
			Password = this.readstring();
			DeviceId = this.readstring();

			return true;
		}
	}

	/// <summary>
	/// The same four-field layout once more, under its own id.
	/// </summary>
	public class LegacyTest_SendStandardTestRecordToElveNoWebServiceOnPass : LegacyTestScriptCommand
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SendStandardTestRecordToElveNoWebServiceOnPass; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Control; } }
		[XmlIgnore]
		public override int MinimumParameters { get { return 4; } }

		[XmlAttribute("url")]
		public string Url { get; set; }

		[XmlAttribute("user")]
		public string UserName { get; set; }

		[XmlAttribute("password")]
		public string Password { get; set; }

		[XmlAttribute("device")]
		public string DeviceId { get; set; }

		public override bool ReadFromDefinition(EldaRix.Document.SourceText.VeldeVoDocumentAttribute a)
		{
			if (!base.ReadFromDefinition(a))
				return false;

			Url = this.readstring();
			UserName = this.readstring();
			Password = this.readstring();
			DeviceId = this.readstring();

			return true;
		}
	}

	/// <summary>
	/// The only command with TestVariableSetup usage; it narrows three readhex results into
	/// fixed-width unsigned types.
	/// </summary>
	public class LegacyTest_SetupCodeChipfileIntegration : LegacyTestScriptCommand
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SetupCodeChipfileIntegration; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.TestVariableSetup; } }
		[XmlIgnore]
		public override int MinimumParameters { get { return 3; } }


		/// <summary>
		/// Whatever notation readhex accepts, XmlSerializer writes these unsigned properties as
		/// plain decimal numbers.
		/// </summary>
		[XmlAttribute("offset")]
		public UInt16 KeyOffset { get; set; }


		[XmlAttribute("value")]
		public byte KeyValue { get; set; }

		[XmlAttribute("address")]
		public UInt32 BaseAddress { get; set; }

		public override bool ReadFromDefinition(EldaRix.Document.SourceText.VeldeVoDocumentAttribute a)
		{
			if (!base.ReadFromDefinition(a))
				return false;

			// The readhex results are narrowed by explicit casts. In the default unchecked context
			// the high bits are dropped, so 0x1FF cast to byte gives 0xFF and 0x12345 cast to
			// UInt16 gives 0x2345, while -1 cast to UInt32 wraps to 0xFFFFFFFF.
			KeyOffset = (UInt16)(this.readhex());
			KeyValue = (byte)(this.readhex());
			BaseAddress = (UInt32)(this.readhex());

			return true;
		}
	}

	/// <summary>
	/// Device-keyed like the PSU commands; it adds no property and no reader of its own, yet
	/// declares one parameter.
	/// </summary>
	public class LegacyTest_SetCurrentRelayController : LegacyTestScriptDeviceKeyedCommand
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.SetCurrentRelayController; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.Control; } }
		[XmlIgnore]
		public override int MinimumParameters { get { return 1; } }
	}

	/// <summary>
	/// Shared by RelaysOn and RelaysOff: a relay list, a minimum count of one and a merge helper,
	/// while the subclasses add only their id and usage.
	/// </summary>
	public abstract class LegacyTest_RelayBase : LegacyTestScriptCommand
	{
		[XmlIgnore]
		public override int MinimumParameters { get { return 1; } }

		/// <summary>
		/// Serialized as &lt;relays&gt;&lt;relay&gt;n&lt;/relay&gt;…&lt;/relays&gt;. A List, because
		/// XmlSerializer needs an indexer and a public Add, which LinkedList lacks.
		/// </summary>
		[XmlArrayItem("relay")]
		[XmlArray("relays")]
		public List<int> RelayNumbers { get; set; }


		public override bool ReadFromDefinition(EldaRix.Document.SourceText.VeldeVoDocumentAttribute a)
		{
			if (!base.ReadFromDefinition(a))
				return false;

			// Copies readintlist's values into a new List, so each successful read replaces the
			// whole relay list instead of adding to it.
			RelayNumbers = new List<int>(this.readintlist());

			return true;
		}

		/// <summary>
		/// Adds the relays from other that are not yet present, keeping this list's order and
		/// appending new numbers in other's order; a null other is ignored. Example: this {1, 3}
		/// merged with other {3, 4, 4} gives {1, 3, 4}, because the second 4 is found by Contains
		/// once the first has been added. Both RelayNumbers lists must be non-null, or the loop or
		/// Contains throws.
		/// </summary>
		public void MergeRelayNumbers(LegacyTest_RelayBase other)
		{
			if (other == null)
				return;

			// Contains is a linear scan, so the merge costs about this count times other's count.
			foreach (int n in other.RelayNumbers)
			{
				if (!RelayNumbers.Contains(n))
					RelayNumbers.Add(n);
			}
		}
	}

	public class LegacyTest_RelaysOn : LegacyTest_RelayBase
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.RelaysOn; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.HardwareCommand; } }
	}

	public class LegacyTest_RelaysOff : LegacyTest_RelayBase
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.RelaysOff; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.HardwareCommand; } }
	}

	/// <summary>
	/// Carries no relay list and does not derive from LegacyTest_RelayBase, so MergeRelayNumbers
	/// cannot take it.
	/// </summary>
	public class LegacyTest_AllRelaysOff : LegacyTestScriptCommand
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.AllRelaysOff; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.HardwareCommand; } }
		[XmlIgnore]
		public override int MinimumParameters { get { return 0; } }
	}

	/// <summary>
	/// The PSU commands are device-keyed with HardwareSetup usage; Open declares four parameters
	/// but reads three itself after the base call.
	/// </summary>
	public class LegacyTest_PSU_Open : LegacyTestScriptDeviceKeyedCommand
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.PSU_Open; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.HardwareSetup; } }
		[XmlIgnore]
		public override int MinimumParameters { get { return 4; } }

		[XmlAttribute("port")]
		public string Port { get; set; }

		[XmlAttribute("type")]
		public LegacyTestRigPSUType PSUType { get; set; }
		/// <summary>
		/// ExpectedId is read last, after the port and the PSU type.
		/// </summary>
		[XmlAttribute("id")]
		public string ExpectedId { get; set; }

		public override bool ReadFromDefinition(EldaRix.Document.SourceText.VeldeVoDocumentAttribute a)
		{
			if (!base.ReadFromDefinition(a))
				return false;

			Port = this.readstring();
			// The type comes from its own typed reader, placed between the two string reads, so
			// the definition's order is port, type, id.
			PSUType = this.readlegacytestrigpsutype();
			ExpectedId = this.readstring();

			return true;
		}
	}

	/// <summary>
	/// Suspend, Resume and Close share Open's base but read no values of their own, and each
	/// declares one parameter.
	/// </summary>
	public class LegacyTest_PSU_Suspend : LegacyTestScriptDeviceKeyedCommand
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.PSU_Suspend; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.HardwareSetup; } }
		[XmlIgnore]
		public override int MinimumParameters { get { return 1; } }
	}

	public class LegacyTest_PSU_Resume : LegacyTestScriptDeviceKeyedCommand
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.PSU_Resume; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.HardwareSetup; } }
		[XmlIgnore]
		public override int MinimumParameters { get { return 1; } }
	}

	public class LegacyTest_PSU_Close : LegacyTestScriptDeviceKeyedCommand
	{
		[XmlIgnore]
		public override LegacyTestCommandId CommandId { get { return LegacyTestCommandId.PSU_Close; } }
		[XmlIgnore]
		public override LegacyTestCommandUsage Usage { get { return LegacyTestCommandUsage.HardwareSetup; } }
		[XmlIgnore]
		public override int MinimumParameters { get { return 1; } }
	}
}
