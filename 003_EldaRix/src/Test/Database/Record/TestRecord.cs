/*
 * Turns one XML test-result file into TestRecord objects. LoadRecordsFromFile picks a reader from
 * the root element name. The modern reader builds one record per file. The legacy reader builds
 * one record per testRun element. Both fill header fields and ECU serial numbers through
 * addserialnumber, and can also load test items, grouping them by device key. Items with numbered
 * key suffixes are folded into ConsolidatedItems. Afterwards, callers filter records by serial,
 * harness or purchase-order numbers and ask for the identity of each device key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Globalization;
using EldaRix.Collections;

namespace EldaRix.Test.Database.Record {
	/// <summary>
	/// Only the attributed header fields and the two number lists are XML-serialized; item lists,
	/// device keys and the device-to-serial map are rebuilt only by the loaders.
	/// </summary>
	[XmlRoot("TestRecord")]
	public class TestRecord {
		[XmlAttribute("key")]
		public string Key { get; set; }
		[XmlAttribute("app")]
		public string Application { get; set; }
		[XmlAttribute("filetime")]
		public DateTime FileTime { get; set; }
		[XmlAttribute("runtime")]
		public DateTime RunTime { get; set; }
		[XmlAttribute("username")]
		public string Username { get; set; }
		[XmlAttribute("result")]
		public TestFunctionStatus OverallResult { get; set; }

		[XmlAttribute("title")]
		public string Title { get; set; }
		[XmlAttribute("scriptvers")]
		public string ScriptVersion { get; set; }
		[XmlAttribute("runs")]
		public int NumberRuns { get; set; }
		[XmlAttribute("itempass")]
		public int ItemTotalPassCount { get; set; }
		[XmlAttribute("itemfail")]
		public int ItemTotalFailCount { get; set; }

		[XmlAttribute("path")]
		public string RecordPath { get; set; }
		[XmlAttribute("index")]
		public int RecordIndex { get; set; }

		[XmlAttribute("purchase")]
		public string PurchaseOrder { get; set; }
		[XmlAttribute("part")]
		public string PartNumber { get; set; }

		/// <summary>
		/// Holds ECU serial numbers in insertion order with no duplicates, because every addition
		/// goes through addserialnumber.
		/// </summary>
		[XmlArray("RENTEVANSerialNumbers"), XmlArrayItem("MBESN")]
		public SerializableLinkedList<int> ECUSerialNumbers { get; set; }
		[XmlArray("HarnessNumbers"), XmlArrayItem("Harness")]
		public SerializableLinkedList<string> HarnessNumbers { get; set; }
		/// <summary>
		/// Maps a device key to its serial number; GetDeviceIdentity checks it before falling back
		/// to the position in ECUSerialNumbers.
		/// </summary>
		[XmlIgnore]
		public Dictionary<string, int> ECUSerialNumberMap { get; set; }

		[XmlIgnore]
		public LinkedList<TestItemRecord> TestItems { get; protected set; }
		/// <summary>
		/// Holds one entry per key with the trailing numeric suffix removed; the entry is the most
		/// recent item with that key, see ConsolidateItem.
		/// </summary>
		[XmlIgnore]
		public Dictionary<string, TestItemRecord> ConsolidatedItems { get; protected set; }
		/// <summary>
		/// Holds device keys in the order first seen; GetDeviceIdentity uses the position of a key
		/// here to pick positional serial and harness numbers.
		/// </summary>
		[XmlIgnore]
		public LinkedList<string> DeviceKeys { get; protected set; }


		/// <summary>
		/// Starts every collection empty so the loaders can add to them without null checks; within
		/// this class, instances are created only by the two loaders.
		/// </summary>
		private TestRecord() {
			ECUSerialNumbers = new SerializableLinkedList<int>();
			ECUSerialNumberMap = new Dictionary<string, int>();
			HarnessNumbers = new SerializableLinkedList<string>();
			TestItems = new LinkedList<TestItemRecord>();
			DeviceKeys = new LinkedList<string>();
			ConsolidatedItems = new Dictionary<string, TestItemRecord>();
		}

		/// <summary>
		/// Takes the run time from the last two underscore-separated parts of the file name, read
		/// as yyyyMMdd and HHmmss; for example, name "A_B_C" is tried as "B_C". It falls back to
		/// the file's last write time when there are fewer than three parts or parsing fails.
		/// </summary>
		public static DateTime GetFileTime(string path) {
			string name = Path.GetFileNameWithoutExtension(path);
			if (!string.IsNullOrEmpty(name)) {
				var segs = StringUtility.Split(name, new string[] { "_" }, false, false);
				if (segs.Count >= 3) {
					string sdate = segs.Last.Previous.Value;
					string stime = segs.Last.Value;
					string sdt = string.Format("{0}_{1}", sdate, stime);
					DateTime datetime;
					if (DateTime.TryParseExact(sdt, "yyyyMMdd_HHmmss", CultureInfo.CurrentCulture, DateTimeStyles.None, out datetime)) {
						return datetime;
					}
				}
			}
			return File.GetLastWriteTime(path);
		}

		private void addserialnumber(int n, string devKey) {
			// Numbers outside 1 to 99999999, including zero and negatives from failed parses
			// upstream, are dropped silently.
			if (n < 1 || n > 99999999) { return; }

			// A repeated number is ignored before the map is touched, so a second device reporting
			// the same serial gets no map entry.
			if (ECUSerialNumbers.Contains(n)) { return; }

			ECUSerialNumbers.Add(n);

			if (string.IsNullOrEmpty(devKey)) { return; }

			// Dictionary.Add throws if the same device key arrives again with a different number;
			// the exception reaches the catch in LoadRecordsFromFile.
			ECUSerialNumberMap.Add(devKey, n);
		}

		/// <summary>
		/// Indexes every descendant with the given name by its key attribute; on duplicate keys the
		/// first in document order wins, and elements without the attribute are skipped.
		/// </summary>
		private Dictionary<string, XElement> gettestitemelementmap(XElement top, string itemname, string keyname) {
			var map = new Dictionary<string, XElement>();
			foreach (XElement eti in top.Descendants(itemname)) {
				XAttribute xatt = eti.Attribute(keyname);
				if (xatt == null) { continue; }
				if (map.ContainsKey(xatt.Value)) { continue; }
				map.Add(xatt.Value, eti);
			}
			return map;
		}

		/// <summary>
		/// Reads the ActualResultText of the keyed item as a decimal integer and records it under
		/// the item's dev attribute, if present; any missing piece or non-numeric text just
		/// returns.
		/// </summary>
		private void addserialnumberfrommoderntestitem(Dictionary<string, XElement> map, string itemkey) {
			if (!map.ContainsKey(itemkey)) { return; }
			XElement eti = map[itemkey];
			if (eti == null) { return; }
			XElement eValue = eti.Element("ActualResultText");
			if (eValue == null) { return; }
			string svalue = eValue.Value;
			if (!StringUtility.HasContent(svalue)) { return; }
			int n;
			if (!int.TryParse(svalue, out n)) { return; }
			string devKey = null;
			if (eti.Attribute("dev") != null) {
				devKey = eti.Attribute("dev").Value;
			}
			addserialnumber(n, devKey);
		}
		/// <summary>
		/// Chooses the item keys that carry serial numbers from the record Key, so Key must be set
		/// first; keys not listed add nothing here.
		/// </summary>
		private void scanforserialnumbers(XDocument doc) {
			Dictionary<string, XElement> items;

			switch (Key) {
				case "9E1ContinuousTest":
				case "9E1SETSERIALANDBOM":
				case "9E2 BM 0000.0000":
				case "9E2BOOT":
					items = gettestitemelementmap(doc.Root, "item", "key");
					addserialnumberfrommoderntestitem(items, "t_getserialnumber");
					break;

				case "RENTEVANInjectorTest_999":
					// Injector tests store the serial as a direct child of the root rather than as
					// a test item.
					XElement eInjSN = doc.Root.Element("injectorSerialNumber");
					int intSN;
					if (eInjSN != null && int.TryParse(eInjSN.Value, out intSN)) {
						addserialnumber(intSN, null);
					}
					break;
				case "RENTEVANOvenTest_999_AAI":
				case "RENTEVANOvenTest_999_AAI_Oil":

				case "RENTEVANOvenTest_999_AAI_PostPot":
				case "RENTEVANOvenTest_999_AAI_PostPot_Oil":

				case "RENTEVANOvenTest_999_MBDA":
				case "RENTEVANOvenTest_999_NAVMAR":
					items = gettestitemelementmap(doc.Root, "item", "key");
					addserialnumberfrommoderntestitem(items, "T_ECUSERIALNUMBER");
					addserialnumberfrommoderntestitem(items, "T_ECU2SERIALNUMBER");
					break;

				case "RENTEVANOvenTest_9PWCAN":
					items = gettestitemelementmap(doc.Root, "item", "key");
					addserialnumberfrommoderntestitem(items, "T_ECU1SERIALNUMBER");
					addserialnumberfrommoderntestitem(items, "T_ECU2SERIALNUMBER");
					addserialnumberfrommoderntestitem(items, "T_ECU3SERIALNUMBER");
					addserialnumberfrommoderntestitem(items, "T_ECU4SERIALNUMBER");
					addserialnumberfrommoderntestitem(items, "T_ECU5SERIALNUMBER");
					addserialnumberfrommoderntestitem(items, "T_ECU6SERIALNUMBER");
					addserialnumberfrommoderntestitem(items, "T_ECU7SERIALNUMBER");
					addserialnumberfrommoderntestitem(items, "T_ECU8SERIALNUMBER");
					addserialnumberfrommoderntestitem(items, "T_ECU9SERIALNUMBER");
					addserialnumberfrommoderntestitem(items, "T_ECU10SERIALNUMBER");
					break;

				case "Test_999_AAI":
				case "Test_999_AAI_Build":
				case "Test_999_AAI_Build_Oil":
				case "Test_999_AAI_FunCas_Oil":
				case "Test_999_AAI_FunCas":
				case "Test_999_AAI_FunSol":
				case "Test_999_AAI_FunSol_Oil":
				case "Test_999_AAI_MBEEOL":
				case "Test_999_AAI_MBEEOL_Oil":
				case "Test_999_AAI_Field":
				case "Test_999_AAI_Field_Oil":
					items = gettestitemelementmap(doc.Root, "item", "key");
					addserialnumberfrommoderntestitem(items, "T_ECUSERIALNUMBER");
					break;

				case "9E1 Bare Board Test":
				case "9E1 Cased 1_0 Test":
					items = gettestitemelementmap(doc.Root, "item", "key");
					addserialnumberfrommoderntestitem(items, "t_3_2_getserialnumber");
					break;

				case "996SerialBoot":
					items = gettestitemelementmap(doc.Root, "item", "key");
					addserialnumberfrommoderntestitem(items, "t_setserial");
					break;

				case "9MD_Boot_BM1_0_V1":
					items = gettestitemelementmap(doc.Root, "item", "key");
					addserialnumberfrommoderntestitem(items, "t_getserialnumber");
					break;


				case "999H_Bed_Of_Nails":
				case "999H_Full_Assembly_Functional_Test":
				case "999H_Post_Pot_Assembly_Test":
				case "999H_Final_Suitcase_Test":
				case "999H_Program_For_Release":
					items = gettestitemelementmap(doc.Root, "item", "key");
					addserialnumberfrommoderntestitem(items, "t_Serial_No");
					// A second item, keyed t_Sereal_No, is read as decimal or else as hex from its
					// first whitespace-separated token; a missing item or a bad value throws, and
					// the empty catch drops it.
					try {
						string sn = items["t_Sereal_No"].Element("ActualResultText").Value;
						int n;
						if (int.TryParse(sn, out n)) {
							addserialnumber(n, null);
						} else {
							string s, t;
							StringUtility.WhiteSpaceSplit(sn, out s, out t);
							addserialnumber(Convert.ToInt32(s, 16), null);
						}
					} catch { }
					break;

				case "OBMENIX_9C3_BofN":
					items = gettestitemelementmap(doc.Root, "item", "key");
					addserialnumberfrommoderntestitem(items, "SMS Serial #");
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Collects unitSerialNumber target and serial pairs, where a later target overwrites an
		/// earlier one, then records each serial under its target as the device key. Missing
		/// attributes or a non-numeric serial throw.
		/// </summary>
		private static void addfromserialnumbertargetmap(XElement parent, TestRecord rec) {
			var map = new Dictionary<string, int> { };

			foreach (XElement ele in parent.Elements("unitSerialNumber")) {
				string target = ele.Attribute("target").Value;
				int serial = int.Parse(ele.Attribute("serial").Value);
				if (!map.ContainsKey(target)) {
					map.Add(target, serial);
				} else {
					map[target] = serial;
				}
			}

			foreach (var kvp in map) {
				rec.addserialnumber(kvp.Value, kvp.Key);
			}
		}

		/// <summary>
		/// Builds one record per modern file. The record is appended before parsing, but any
		/// exception is caught by LoadRecordsFromFile, which then returns a fresh empty list
		/// instead.
		/// </summary>
		private static void readFromModernRecord(XDocument doc, string app, string pathname, LinkedList<TestRecord> records, bool loaditems) {
			var rec = new TestRecord();
			rec.Application = app;
			rec.RecordPath = pathname;
			rec.FileTime = GetFileTime(pathname);
			rec.RunTime = rec.FileTime;
			rec.Username = rec.Username;
			records.AddLast(rec);

			// The key and result attributes are required; a missing attribute or a result name not
			// in TestFunctionStatus throws and loses the whole file.
			rec.Key = doc.Root.Attribute("key").Value;
			rec.OverallResult = (TestFunctionStatus)Enum.Parse(typeof(TestFunctionStatus), doc.Root.Attribute("result").Value);
			XAttribute xatt = doc.Root.Attribute("scriptvers");
			if (xatt != null) {
				rec.ScriptVersion = xatt.Value;
			}

			// Runs before the element loop, so the unitManualIdNumbers and unitSerialNumbers
			// sections below apply only when this scan found no serials.
			rec.scanforserialnumbers(doc);
			bool multidevice = false;
			foreach (XElement elestart in doc.Root.Elements()) {
				switch (elestart.Name.LocalName) {
					case "FullTitle":
						rec.Title = elestart.Value;
						break;
					case "NumberRuns":
						rec.NumberRuns = int.Parse(elestart.Value);
						break;
					case "ItemTotalPassCount":
						rec.ItemTotalPassCount = int.Parse(elestart.Value);
						break;
					case "ItemTotalFailCount":
						rec.ItemTotalFailCount = int.Parse(elestart.Value);
						break;

					// Later elements in the loop can change earlier values: a PurchaseOrder from
					// StoredVariables replaces PurchaseOrderNumber, or the reverse, depending on
					// document order.
					case "harnessSerialNumber":
						rec.HarnessNumbers.AddLast(elestart.Value);
						break;
					// Manual IDs get device keys "1", "2" and so on in order; more than one key
					// marks the record as multi-device, which later forces the key-based
					// remapping.
					case "unitManualIdNumbers":
						if (rec.ECUSerialNumbers.Count == 0) {
							int index = 1;
							foreach (XElement eman in elestart.Elements("unitManualIdNumber")) {
								string key = (index++).ToString();
								rec.addserialnumber(int.Parse(eman.Value), key);
								rec.DeviceKeys.AddLast(key);
							}
							multidevice = rec.DeviceKeys.Count > 1;
						}
						break;
					case "unitSerialNumbers":
						if (rec.ECUSerialNumbers.Count == 0) {
							addfromserialnumbertargetmap(elestart, rec);
							multidevice = false;
						}
						break;

					case "PurchaseOrderNumber":
						rec.PurchaseOrder = elestart.Value;
						break;
					case "InitialRunTime":
						rec.RunTime = DateTime.Parse(elestart.Value);
						break;

					case "StoredVariables":
						foreach (XElement ev in elestart.Elements("Variable")) {
							string key = ev.Attribute("key").Value;
							string value = ev.Attribute("value").Value;
							switch (key) {
								case "HARNESS_PO":
								case "HARNESS_PO_READ":
									rec.PurchaseOrder = value;
									break;
								case "HARNESS_SERIALNO":
								case "HARNESS_SERIAL_READ":
									// A harness serial variable is used only when no
									// harnessSerialNumber element has already filled the list.
									if (rec.HarnessNumbers.Count == 0) {
										rec.HarnessNumbers.AddLast(value);
									}
									break;
								case "HARNESS_PARTNUMBER":
								case "HARNESS_PART_READ":
									rec.PartNumber = value;
									break;
								default:
									addSerialNumbersFromVariable(rec, key, value);
									break;
							}
						}
						break;
				}

			}

			// Without items, DeviceKeys stays as set by the manual IDs, and no consolidation or
			// remapping happens.
			if (!loaditems) { return; }
			// Remains true only if no item has a dev attribute, including when there are no items
			// at all; has_custom_key notes a dev value other than "Control".
			bool suppresscontroldevice = true;
			bool has_custom_key = false;
			foreach (XElement eitem in doc.Root.Descendants("item")) {
				var item = new TestItemRecord(rec);
				rec.TestItems.AddLast(item);

				item.Key = getAtt(eitem, "key");
				item.Title = getElm(eitem, "Title");
				item.ActualResult = getElm(eitem, "ActualResultText");
				item.ExpectedResult = getAtt(eitem, "expected");
				item.Status = getElm(eitem, "Status");
				item.Unit = getElm(eitem, "unit");
				if (getAtt(eitem, "dev") != null) {
					suppresscontroldevice = false;
					item.Device = getAtt(eitem, "dev");
					if (item.Device != "Control") {
						has_custom_key = true;
					}
				} else {
					// Items without a dev attribute are all treated as device "1".
					item.Device = "1";
				}

				if (!rec.DeviceKeys.Contains(item.Device)) {
					rec.DeviceKeys.AddLast(item.Device);
				}

				rec.ConsolidateItem(item);
			}

			#region Contingency for multiple devices
			// Records without per-item devices, or with several manual IDs, get device numbers
			// from their item keys, selected by record Key; unknown keys leave items unchanged.
			if (suppresscontroldevice || multidevice) {
				rec.remapMultiTargetTestItems();
				return;
			}

			// A file whose only devices are "Control" and "1" is treated as a single device, so
			// Control items are moved onto "1".
			if (rec.DeviceKeys.Count==2 
				&& rec.DeviceKeys.Contains("Control") 
				&& rec.DeviceKeys.Contains("1")) {
				// Remove "Control" devices
				foreach (var item in rec.TestItems) {
					if (item.Device == "Control") {
						item.Device = "1";
					}
				}
				rec.DeviceKeys.Remove("Control");
				return;
			}

			// When a named device exists besides others, items tagged "Control" or "1" are left
			// with no device, so they belong to no device column.
			if (has_custom_key && rec.DeviceKeys.Count >= 2) {
					// Remove "Control"/"1" devices
					foreach (var item in rec.TestItems) {
						if (item.Device == "Control" || item.Device == "1") {
							item.Device = null;
						}
					}
					rec.DeviceKeys.Remove("Control");
					rec.DeviceKeys.Remove("1");
				return;
			}
			#endregion
		}

		/// <summary>
		/// Keys excluded from consolidation even though they end in a numeric suffix.
		/// </summary>
		private static string[] consolidationBlackList = { "t_checkI_1", "t_sendLowPulse_1", "t_sendHighPulse_1", "t_sendLowPulse_2", "t_sendHighPulse_2" };

		/// <summary>
		/// Only variables whose trimmed name starts with SERIALNO or SERIALNUM, ignoring case,
		/// contribute; a name cannot start with both, so each variable adds at most one number.
		/// </summary>
		private static void addSerialNumbersFromVariable(TestRecord rec, string name, string value) {
			if (name == null || value == null) { return; }
			name = name.Trim();
			value = value.Trim();
			string[] tests = { "SERIALNO", "SERIALNUM" };
			for (int i = 0; i < tests.Length; i++) {
				if (name.StartsWith(tests[i], StringComparison.InvariantCultureIgnoreCase)) {
					var nrtn = StringUtility.ToInt32OrNull(value);
					if (nrtn.HasValue) {
						rec.addserialnumber(nrtn.Value, null);
					}
				}
			}
		}

		private static string getAtt(XElement eitem, string name) {
			if (eitem == null) { return null; }
			XAttribute xatt = eitem.Attribute(name);
			if (xatt == null) { return null; }
			return xatt.Value;
		}

		private static string getElm(XElement eitem, string name) {
			if (eitem == null) { return null; }
			XElement xele = eitem.Element(name);
			if (xele == null) { return null; }
			return xele.Value;
		}

		/// <summary>
		/// Needs a key starting with start and containing postvalue, and the piece between them
		/// must parse as an integer. That number becomes the device, and the key is rebuilt without
		/// it so the same test lines up across devices.
		/// </summary>
		private bool setecunumberfrommiddle(TestItemRecord item, string start, string postvalue) {
			// test for T_ECU<devnum><start>dddd<postvalue>
			if (item.Key.StartsWith(start) && item.Key.Contains(postvalue)) {
				string key1, key2, key3;
				StringUtility.DoubleSplit(item.Key, start, postvalue, out key1, out key2, out key3);
				int devnum;
				if (int.TryParse(key2, out devnum)) {
					item.Device = string.Format("{0}", devnum);
					item.Key = string.Format("{0}{1}{2}{3}", key1, start, postvalue, key3);
					if (!DeviceKeys.Contains(item.Device)) {
						DeviceKeys.AddLast(item.Device);
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Takes a device number from a trailing "_ECU&lt;n&gt;": for "T_VOLTS_ECU2", ic is 7,
		/// Substring(11) is "2", the device becomes "2" and the key "T_VOLTS". A key ending in
		/// "_ECU" with no digits does not parse and is left alone.
		/// </summary>
		private bool setecunumberfrompostfix(TestItemRecord item) {
			int ic = item.Key.LastIndexOf("_ECU");
			int n;
			if (ic > 0 && ic < item.Key.Length - 1 && int.TryParse(item.Key.Substring(ic + 4), out n)) {
				item.Device = string.Format("{0}", n);
				item.Key = item.Key.Substring(0, ic);

				if (!DeviceKeys.Contains(item.Device)) {
					DeviceKeys.AddLast(item.Device);
				}
				return true;
			}
			return false;
		}

		private void remap999OvenTests() {
			foreach(var item in TestItems) {
				// The middle pattern is tried first; the postfix form is used only when it does
				// not match.
				if (!setecunumberfrommiddle(item, "T_ECU", "SERIALNUMBER")) {
					setecunumberfrompostfix(item);
				}
			}
		}

		private void remap9PWOvenTests() {
			foreach (var item in TestItems) {
				// The || chain stops at the first pattern that matches, so each item is rewritten
				// at most once; the empty body is intentional, as the calls do the work.
				if (
					setecunumberfrommiddle(item, "T_ECU", "SERIALNUMBER") ||
					setecunumberfrommiddle(item, "T_ECU", "IDCHECK") ||
					setecunumberfrommiddle(item, "T_RESETFLASHCOUNT", "_T_") ||
					setecunumberfrommiddle(item, "T_STEADYSTATEON", "_T_") ||
					setecunumberfrommiddle(item, "T_DEPRESSCANOILREAD_ECU", "_T_") ||
					setecunumberfrommiddle(item, "T_LOWPRESSURESTATEON", "_T_") ||
					setecunumberfrommiddle(item, "T_TESTEDSTATEOFF", "_T_") ||
					setecunumberfrommiddle(item, "T_TRANSISTIONPRESSURE", "_T_")
				) { }
			}
		}

		/// <summary>
		/// Every item whose key does not match t_sensor&lt;n&gt;_ ends up with no device, and
		/// "Control" is cleared first either way.
		/// </summary>
		private void remapFuelSensorTests() {
			foreach (var item in TestItems) {
				if (string.Compare(item.Device, "Control", true)==0) {
					item.Device = null;
				}
				if (!setecunumberfrommiddle(item, "t_sensor", "_")) {
					item.Device = null;
				}
			}
			DeviceKeys.Remove("Control");
		}

		private void remap9C2ThermalTest() {
			foreach (var item in TestItems) {
				if (string.Compare(item.Device, "Control", true) == 0) {
					item.Device = null;
				}
				// Same scheme as the fuel-sensor remap, with the channel number taken from between
				// the prefix and the next space.
				if (!setecunumberfrommiddle(item, "Check Spark Balance CHannel ", " ")) {
					item.Device = null;
				}
			}
			DeviceKeys.Remove("Control");
		}

		private void remapMultiTargetTestItems() {
			switch (Key) {
				default:
					break;

				case "RENTEVANOvenTest_999_AAI":
				case "RENTEVANOvenTest_999_AAI_Oil":
				case "RENTEVANOvenTest_999_KOR_PrePot":

				case "RENTEVANOvenTest_999_AAI_PostPot":
				case "RENTEVANOvenTest_999_AAI_PostPot_Oil":
				case "RENTEVANOvenTest_999_KOR_PostPot":
					remap999OvenTests();
					break;

				case "RENTEVANOvenTest_9PW":
				case "RENTEVANOvenTest_9PWCAN":
					remap9PWOvenTests();
					break;

				case "FUELSENSORTEST":
					remapFuelSensorTests();
					break;

				case "OBMENIX_9C2_4318_THERMALTEST":
				case "OBMENIX_9C2_4319_THERMALTEST":
					remap9C2ThermalTest();
					break;
			}
		}

		/// <summary>
		/// A legacy file can hold several testRun elements; each becomes its own record, with
		/// RecordIndex giving its position and all sharing the file time.
		/// </summary>
		private static void readFromLegacyRecord(XDocument doc, string app, string pathname, LinkedList<TestRecord> records, bool loaditems) {
			var ft = GetFileTime(pathname);
			int index = 0;
			foreach (XElement elERun in doc.Descendants("testRun")) {
				var rec = new TestRecord();
				rec.Application = app;
				rec.RecordPath = pathname;
				rec.FileTime = ft;
				rec.RecordIndex = index;
				records.AddLast(rec);

				string sTime = string.Format("{0} {1}", elERun.Attribute("date").Value, elERun.Attribute("time").Value);
				// The run's date and time attributes are required and must match "dd-MM-yy
				// HH:mm.ss" exactly, or the whole file is lost through the outer catch.
				rec.RunTime = DateTime.ParseExact(sTime, "dd-MM-yy HH:mm.ss", CultureInfo.InvariantCulture);

				rec.Key = Path.GetFileNameWithoutExtension(pathname);
				// Removes one more extension-like suffix: "Pump.Check.xml" becomes "Pump.Check",
				// then "Pump".
				int ic = rec.Key.LastIndexOf('.');
				if (ic > 0 && ic < rec.Key.Length - 1) {
					rec.Key = rec.Key.Substring(0, ic);
				}
				rec.Title = rec.Key;

				string result = null;
				XAttribute xatt = elERun.Attribute("result");
				if (xatt != null) { result = xatt.Value; }
				// Any result other than PASS or FAIL, including a missing attribute, counts as
				// Aborted.
				switch (result) {
					case "PASS":
						rec.OverallResult = TestFunctionStatus.Pass;
						break;
					case "FAIL":
						rec.OverallResult = TestFunctionStatus.Fail;
						break;
					default:
						rec.OverallResult = TestFunctionStatus.Aborted;
						break;
				}

				int n;
				xatt = elERun.Attribute("serial");
				if (xatt != null && int.TryParse(xatt.Value, out n)) {
					rec.addserialnumber(n, null);
				}

				if (loaditems) {
					// Legacy records store all item values under the device key "Target"
					rec.DeviceKeys.AddLast("Target");
					foreach (XElement ele in elERun.Elements("test")) {
						// Each item is appended before its attributes are read, so one whose
						// attributes are missing stays in the list partly filled; the catch keeps
						// the other items loading.
						try {
							var item = new TestItemRecord(rec);
							rec.TestItems.AddLast(item);

							item.Key = ele.Attribute("id").Value;
							item.ActualResult = ele.Attribute("result").Value;
							item.Status = ele.Attribute("pass").Value == "yes" ? "Pass": "Fail";
							item.Device = "Target";
						}
						catch { }
					}
				}
				++index;
			}
		}

		/// <summary>
		/// Device column descriptor; Tag and ColumnIndex stay mutable for callers, with ColumnIndex
		/// -1 meaning no column assigned.
		/// </summary>
		public struct DeviceIdentity {
			public readonly string Key;
			public readonly int? SerialNumber;
			public readonly int? HarnessNumber;
			public readonly int? PurchaseOrder;
			public string Tag;
			public int ColumnIndex;
			public DeviceIdentity(string key, int? sn, int? hn, int? po) {
				Key = key; SerialNumber = sn; HarnessNumber = hn; PurchaseOrder = po; Tag = null;
				ColumnIndex = -1;
			}
		}

		#region Serial Number Filter
		/// <summary>
		/// A null or empty target list means no filter and matches every record, while a record
		/// with no numbers matches no non-empty filter.
		/// </summary>
		private bool includesAnyOfSerialNumbers(LinkedList<int> recordlist, SerialNumberList targetlist) {
			if (targetlist == null) { return true; }
			if (targetlist.Count == 0) { return true; }
			if (recordlist == null) { return false; }
			if (recordlist.Count == 0) { return false; }
			foreach (int n in recordlist) {
				// Signed numbers are cast to UInt32 for the lookup in SerialNumberList.
				UInt32 sn = (UInt32)n;
				if (targetlist.Contains(sn)) { return true; }
			}
			return false;
		}
		public bool IncludesAnyOfECUSerialNumbers(SerialNumberList targetlist) {
			return includesAnyOfSerialNumbers(ECUSerialNumbers, targetlist);
		}
		/// <summary>
		/// Harness numbers that are not plain decimal integers are skipped before matching.
		/// </summary>
		public bool IncludesAnyOfHarnessNumbers(SerialNumberList targetlist) {
			LinkedList<int> recordlist = new LinkedList<int>();
			int n;
			foreach (string s in HarnessNumbers) {
				if (int.TryParse(s, out n)) {
					recordlist.AddLast(n);
				}
			}
			return includesAnyOfSerialNumbers(recordlist, targetlist);
		}
		public bool IncludesAnyOfPurchaseOrderNumbers(SerialNumberList targetlist) {
			LinkedList<int> recordlist = new LinkedList<int>();
			int n;
			if (int.TryParse(PurchaseOrder, out n)) {
				recordlist.AddLast(n);
			}
			return includesAnyOfSerialNumbers(recordlist, targetlist);
		}
		#endregion
		#region Item Consolidation
		/// <summary>
		/// Groups items whose key ends in "_" plus a number, as judged by
		/// StringUtility.ToInt32OrNull: "t_volt_3" is stored under "t_volt". A later item absorbs
		/// the earlier entry through Consolidate and then replaces it in the map. The first item
		/// gets InitializeMinMax. The method returns false when the key has no such suffix.
		/// </summary>
		public bool ConsolidateItem(TestItemRecord record) {
			// Psuedo-recursive tests in the modern tests fouled up item consolidation... this takes them out
			//
			//... like this: t_checkI_1 t_checkI_2 t_checkI_3 t_sendPulse_1  t_sendPulse_2  t_sendHighPulse_1  etc...
			if (consolidationBlackList.Contains(record.Key)) { return false; }
			
			if (record != null && record.Key != null) {
				int i = record.Key.LastIndexOf('_');
				if (i > 0 && i < record.Key.Length - 1 ) {
					string subkey = record.Key.Substring(i + 1);
					if (StringUtility.ToInt32OrNull(subkey).HasValue) {
						string key = record.Key.Substring(0, i);
						record.ConsolidatedKey = key;
						if (ConsolidatedItems.ContainsKey(key)) {
							record.Consolidate(ConsolidatedItems[key]);
							ConsolidatedItems[key] = record;
						} else {
							record.InitializeMinMax();
							ConsolidatedItems.Add(key, record);
						}
						return true;
					}
				}
			}
			return false;
		}
		#endregion

		/// <summary>
		/// Finds the position of the device key in DeviceKeys and returns null if it is absent. The
		/// serial comes from ECUSerialNumberMap, or else from the same position in
		/// ECUSerialNumbers. The harness number comes from that position too, and the purchase
		/// order is parsed from the record.
		/// </summary>
		public DeviceIdentity? GetDeviceIdentity(string devicekey) {
			TestRecord rec = this;
			bool found = false;
			int index = 0;
			foreach (string s in rec.DeviceKeys) {
				if (s == devicekey) {
					found = true;
					break;
				}
				++index;
			}
			if (!found) {
				return null;
			} else {
				int sn;
				int? snum=null;
				if (rec.ECUSerialNumberMap.ContainsKey(devicekey)) {
					snum = rec.ECUSerialNumberMap[devicekey]; ;
				} else if (index < rec.ECUSerialNumbers.Count) {
					snum = rec.ECUSerialNumbers.ElementAt(index);
				}

				int? hnum = null;
				if (index < rec.HarnessNumbers.Count && int.TryParse(rec.HarnessNumbers.ElementAt(index), out sn)) {
					hnum = sn;
				}

				int? ponum = StringUtility.ToInt32OrNull(rec.PurchaseOrder);

				return new DeviceIdentity(devicekey, snum, hnum, ponum);
			}
		}

		/// <summary>
		/// Returns an empty list both for an unknown root element and for any read or parse
		/// failure, so callers cannot tell a bad file from one with nothing to load.
		/// </summary>
		public static LinkedList<TestRecord> LoadRecordsFromFile(string path, bool loaditems) {
			try {
				string app;
				bool islegacy;

				LinkedList<TestRecord> records = new LinkedList<TestRecord>();
				XDocument doc;
				// Setting XmlResolver to null means the reader resolves no external resources
				// while DTDs are still parsed.
				var settings = new System.Xml.XmlReaderSettings {
					DtdProcessing = System.Xml.DtdProcessing.Parse,
					XmlResolver = null,
					IgnoreWhitespace = true
				};
				using (var reader = System.Xml.XmlReader.Create(path, settings)) {
					doc = XDocument.Load(reader);
				}
				
				app = null; // silence warning

				// The root element name decides both the Application label and which reader runs.
				switch (doc.Root.Name.ToString()) {
					case "obmenix999BaseTestInterface":
						app = "OBMENIXTest";
						islegacy = false;
						break;

					case "TestStarTestProcedure":
						app = "TestStar";
						islegacy = false;
						break;

					case "scriptRecord":
						app = "TestRig";
						islegacy = true;
						break;

					default:
						return new LinkedList<TestRecord>();
				}
				if (!islegacy) {
					readFromModernRecord(doc, app, path, records, loaditems);
				} else {
					readFromLegacyRecord(doc, app, path, records, loaditems);
				}

				return records;
			}
			catch (Exception ex) {
				ex.ToString();
				return new LinkedList<TestRecord>();
			}
		}

	}
}
