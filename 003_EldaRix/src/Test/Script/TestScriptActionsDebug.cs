/*
 * Script steps that drive a debug connection to a target: they program code from an object key or
 * a hex file, read and write memory in 8-, 16- and 32-bit and ASCII form, dump a memory block to a
 * file, and manage code breakpoints. Each action is built by XmlSerializer from the element named
 * in its XmlType and keeps its attributes as raw strings in the var-prefixed properties. Each
 * typed property beside them converts the raw string through GetString, GetBool, GetHexU32 or
 * GetDec32 every time it is read. In every Execute, base.Execute(context) runs first and Context
 * is used only after it. Each then looks up a TestDebugTarget under the Device key and forwards
 * one operation, turning a false or null answer into a TestScriptActionException. Reads hand their
 * value to SetResult; the three file-based writes call SetAsDone, while breakpoint and
 * memory-write actions call neither.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using EldaRix.Test;
using EldaRix.Test.Equipment;
using EldaRix.IO;
using System.IO;
using EldaRix.EC3;

namespace EldaRix.Test.Script
{
	// ==========================================================================
	// Debug: Write program code from object file

	[XmlType("debugWriteXC2000CodeFromObjectFile")]
    public class DebugWriteXC2000CodeFromObjectFileAction : TestScriptAction
	{
		/// <summary>
		/// Raw key text from the script; ObjectKey converts it on each read, so the conversion
		/// happens inside Execute rather than during deserialization.
		/// </summary>
		[XmlAttribute("key")]
        public string varObjectKey { get; set; }
        /// <summary>
        /// Passed unchanged to the debug target as a key, unlike the hex action, which maps its
        /// source path through the folder table.
        /// </summary>
        public string ObjectKey { get { return GetString(varObjectKey); } }

        [XmlAttribute("erase")]
        public string varErase { get; set; }
        public bool Erase { get { return GetBool(varErase); } }

        [XmlAttribute("verify")]
        public string varVerify { get; set; }
        public bool Verify { get { return GetBool(varVerify); } }

        /// <summary>
        /// XmlSerializer calls this default constructor before it applies attributes, so these
        /// defaults survive only when the script omits erase or verify: by default flash is not
        /// erased and the write is verified.
        /// </summary>
        public DebugWriteXC2000CodeFromObjectFileAction()
        {
            varErase = "false";
            varVerify = "true";
        }

        public override void Execute(TestContext context)
        {
			base.Execute(context);

			// Equipment is found by the script's Device key and the TestDebugTarget type; a null
			// result, whatever the reason, is reported as an unknown device and stops the step.
			TestDebugTarget debug = Context.Procedure.GetTestEquipment<TestDebugTarget>(Device);
			if (debug == null)
			{
				throw new TestScriptActionException(this, Context, String.Format("Debug operation on unknown target device {0}.", Device));
			}
			// The target reports success as a bool, and any false aborts the script, so SetAsDone
			// below is reached only after a successful write.
			if (!debug.WriteXC2000CodeFromObjectFile(ObjectKey, Erase, Verify))
			{
				throw new TestScriptActionException(this, Context, "Failed to write code from object file to debug target. Cannot continue.");
			}
			SetAsDone();
        }
    }

	// ==========================================================================
	// Debug: Write program code from hex file

	[XmlType("debugWriteXC2000CodeFromHexFile")]
    public class DebugWriteXC2000CodeFromHexFileAction : TestScriptAction
	{
		[XmlAttribute("source")]
        public string varSourcePath { get; set; }
        public string SourcePath { get { return GetString(varSourcePath); } }

        [XmlAttribute("erase")]
        public string varErase { get; set; }
        public bool Erase { get { return GetBool(varErase); } }

        [XmlAttribute("verify")]
        public string varVerify { get; set; }
        public bool Verify { get { return GetBool(varVerify); } }

        /// <summary>
        /// Same defaults as the object-file action: no erase, verify on, unless the script's
        /// attributes override them.
        /// </summary>
        public DebugWriteXC2000CodeFromHexFileAction()
        {
            varErase = "false";
            varVerify = "true";
        }

        public override void Execute(TestContext context)
        {
			base.Execute(context);

			TestDebugTarget debug = Context.Procedure.GetTestEquipment<TestDebugTarget>(Device);
			if (debug == null)
			{
				throw new TestScriptActionException(this, Context, String.Format("Debug operation on unknown target device {0}.", Device));
			}
			// The script gives a path relative to the CodeFileSource folder; the resolved
			// pathname, not the raw attribute, is what the target receives.
			string pathname = Context.Folders.GetPath(TestFileType.CodeFileSource, SourcePath);
			if (!debug.WriteXC2000CodeFromHexFile(pathname, Erase, Verify))
			{
				throw new TestScriptActionException(this, Context, "Failed to write code from hex file to debug target. Cannot continue.");
			}
			SetAsDone();
        }
    }

	// ==========================================================================
	// Debug: Read data

	[XmlType("debugReadByte")]
    public class DebugReadByteAction : TestScriptAction
	{
		[XmlAttribute("address")]
        public string varAddress { get; set; }
        /// <summary>
        /// Addresses are always converted through GetHexU32, never the decimal converter used for
        /// counts and offsets elsewhere in this namespace.
        /// </summary>
        public uint Address { get { return GetHexU32(varAddress); } }

        public override void Execute(TestContext context)
        {
			base.Execute(context);

			TestDebugTarget debug = Context.Procedure.GetTestEquipment<TestDebugTarget>(Device);
			if (debug == null)
			{
				throw new TestScriptActionException(this, Context, String.Format("Debug operation on unknown target device {0}.", Device));
			}
			byte value;
			// The byte arrives through the out parameter and is only used when ReadByte returns
			// true; a false return aborts before any result is stored.
			if (!debug.ReadByte(Address, out value))
			{
				throw new TestScriptActionException(this, Context, "Failed to read data from debug target.");
			}
			// The value becomes the step's result through SetResult instead of SetAsDone, which is
			// how later script steps can see what was read.
			SetResult(value);
        }
    }

	// ==========================================================================
	// Debug: Read data

	[XmlType("debugRead16BitData")]
    public class DebugRead16BitDataAction : TestScriptAction
	{
		[XmlAttribute("address")]
        public string varAddress { get; set; }
        public uint Address { get { return GetHexU32(varAddress); } }

        public override void Execute(TestContext context)
        {
			base.Execute(context);

			TestDebugTarget debug = Context.Procedure.GetTestEquipment<TestDebugTarget>(Device);
			if (debug == null)
			{
				throw new TestScriptActionException(this, Context, String.Format("Debug operation on unknown target device {0}.", Device));
			}
			ushort value;
			// Same contract as the byte read, widened to a ushort: the out value counts only when
			// the call returns true.
			if (!debug.Read16BitData(Address, out value))
			{
				throw new TestScriptActionException(this, Context, "Failed to read data from debug target.");
			}
			SetResult(value);
        }
    }

	// ==========================================================================
	// Debug: Read data

	[XmlType("debugRead32BitData")]
    public class DebugRead32BitDataAction : TestScriptAction
	{
		[XmlAttribute("address")]
        public string varAddress { get; set; }
        public uint Address { get { return GetHexU32(varAddress); } }

        public override void Execute(TestContext context)
        {
			base.Execute(context);

			TestDebugTarget debug = Context.Procedure.GetTestEquipment<TestDebugTarget>(Device);
			if (debug == null)
			{
				throw new TestScriptActionException(this, Context, String.Format("Debug operation on unknown target device {0}.", Device));
			}
			uint value;
			// Same contract again for a full 32-bit uint read.
			if (!debug.Read32BitData(Address, out value))
			{
				throw new TestScriptActionException(this, Context, "Failed to read data from debug target.");
			}
			SetResult(value);
        }
    }

	// ==========================================================================
	// Debug: Read data

	[XmlType("debugReadASCII")]
    public class DebugReadASCIIAction : TestScriptAction
	{
		[XmlAttribute("address")]
        public string varAddress { get; set; }
        public uint Address { get { return GetHexU32(varAddress); } }

        [XmlAttribute("maxbytes")]
        public string varMaximumLength { get; set; }
        /// <summary>
        /// No constructor default is set here, so a missing maxbytes attribute reaches GetDec32 as
        /// null.
        /// </summary>
        public int MaximumLength { get { return GetDec32(varMaximumLength); } }

        [XmlAttribute("inczeros")]
        public string varIncludeZeros { get; set; }
        public bool IncludeZeros { get { return GetBool(varIncludeZeros); } }

        /// <summary>
        /// Only inczeros has a default, false; address and maxbytes must come from the script.
        /// </summary>
        public DebugReadASCIIAction()
        {
            varIncludeZeros = "false";
        }

        public override void Execute(TestContext context)
        {
			base.Execute(context);

			TestDebugTarget debug = Context.Procedure.GetTestEquipment<TestDebugTarget>(Device);
			if (debug == null)
			{
				throw new TestScriptActionException(this, Context, String.Format("Debug operation on unknown target device {0}.", Device));
			}
			// This read signals failure with null rather than a bool, so an empty string still
			// counts as a successful read and is stored as the result.
			string value = debug.ReadASCII(Address, MaximumLength, IncludeZeros);
			if (value == null)
			{
				throw new TestScriptActionException(this, Context, "Failed to read data from debug target.");
			}
			SetResult(value);
        }
    }

	// ==========================================================================
	// Debug: read data into file

	[XmlType("debugReadDataToFile")]
    public class DebugReadDataToFileAction : TestScriptAction
	{
		[XmlAttribute("path")]
        public string varPathname { get; set; }
        public string Pathname { get { return GetString(varPathname); } }

		[XmlAttribute("address")]
        public string varAddress { get; set; }
        public uint Address { get { return GetHexU32(varAddress); } }

        /// <summary>
        /// Count of bytes to read from the target, converted with GetDec32 as a decimal value,
        /// while the address is converted through GetHexU32.
        /// </summary>
        [XmlAttribute("nbytes")]
        public string varNumberBytes { get; set; }
        public int NumberBytes { get { return GetDec32(varNumberBytes); } }
        
        [XmlAttribute("offset")]
        public string varFileOffset { get; set; }
        /// <summary>
        /// Position in the output file where the block is written; with no constructor default, an
        /// absent attribute reaches GetDec32 as null.
        /// </summary>
        public int FileOffset { get { return GetDec32(varFileOffset); } }
        
        public override void Execute(TestContext context)
        {
			base.Execute(context);

			TestDebugTarget debug = Context.Procedure.GetTestEquipment<TestDebugTarget>(Device);
			if (debug == null)
			{
				throw new TestScriptActionException(this, Context, String.Format("Debug operation on unknown target device {0}.", Device));
			}

			// build destination file path
			string destinationFilePath = Context.Folders.GetPath(TestFileType.GenericOutput, Pathname);
			// A missing parent directory of the resolved output path is created first, so the
			// FileStream below does not fail for a folder that does not exist yet.
			if (!Directory.Exists(Path.GetDirectoryName(destinationFilePath)))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(destinationFilePath));
			}
			// Declared outside the try so the writer opened inside it can still be used, flushed
			// and closed after the read.
			BinaryWriter writer = null;
			FileStream fileHandle;
			try
			{
				// open binary file "wb"
				fileHandle = new FileStream(destinationFilePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);
				// OpenOrCreate neither truncates nor appends, so only the written range changes:
				// with an existing 100-byte file, offset 10 and 16 bytes read, bytes 10 to 25 are
				// replaced and the other 84 are kept.
				writer = new BinaryWriter(fileHandle);
				// Seeking past the current end of the file is allowed, and writing there extends
				// the file.
				writer.Seek(FileOffset, SeekOrigin.Begin);
			}
			catch
			{
				// Any exception from opening the file or seeking is replaced by this script
				// exception, so the original exception type and message are not passed on.
				throw new TestScriptActionException(this, Context, "Failed to open binary file for writing when saving data from DebugReadBlock action.");
			}
			// read data from target
			byte[] data = debug.ReadBlock(Address, NumberBytes);
			// Data is written only when the block read succeeded; a failed read leaves the file's
			// earlier contents untouched.
			if (data != null)
			{
				// write data to file
				writer.Write(data);
			}
			// The writer is flushed and closed before the read result is checked, so the file is
			// released even when the step then fails.
			writer.Flush();
			writer.Close();
			// The read failure is reported only after the file is closed, and the file has not
			// been changed by this step.
			if (data == null)
			{
				throw new TestScriptActionException(this, Context, "Failed to read data block from target to write to file.");
			}
			SetAsDone();
        }
    }

	// ==========================================================================
	// Debug: Set code breakpoint

	[XmlType("debugSetCodeBreakpoint")]
    public class DebugSetCodeBreakpointAction : TestScriptAction
	{
		/// <summary>
		/// Name chosen by the script for this breakpoint; the remove and wait actions find it again
		/// by the same key.
		/// </summary>
		[XmlAttribute("key")]
        public string varKey { get; set; }
        public string Key { get { return GetString(varKey); } }

		[XmlAttribute("object")]
        public string varObjectKey { get; set; }
        public string ObjectKey { get { return GetString(varObjectKey); } }

		[XmlAttribute("module")]
        public string varModule { get; set; }
        public string Module { get { return GetString(varModule); } }

        [XmlAttribute("line")]
        public string varLineNumber { get; set; }
        /// <summary>
        /// Source line within Module, converted with GetDec32 as a decimal number.
        /// </summary>
        public int LineNumber { get { return GetDec32(varLineNumber); } }

        public override void Execute(TestContext context)
        {
			base.Execute(context);

			TestDebugTarget debug = Context.Procedure.GetTestEquipment<TestDebugTarget>(Device);
			if (debug == null)
			{
				throw new TestScriptActionException(this, Context, String.Format("Debug operation on unknown target device {0}.", Device));
			}

			// The returned breakpoint object is only tested for null and is not kept here; the key
			// passed with it is what later steps use.
			TestDebugTarget.CodeBreakpoint bpt = debug.SetCodeBreakpoint(ObjectKey, Module, LineNumber, Key);
			if (bpt == null)
			{
				// A null object key is shown as "0" in the message so the text never has an empty
				// slot.
				throw new TestScriptActionException(this, Context, String.Format("Failed to set breakpoint on line {0} of module {1} (object {2}).", LineNumber.ToString(), Module, ObjectKey == null ? "0" : ObjectKey));
			}
        }
    }

	// ==========================================================================
	// Debug: Remove code breakpoint

	[XmlType("debugRemoveCodeBreakpoint")]
    public class DebugRemoveCodeBreakpointAction : TestScriptAction
	{
		[XmlAttribute("key")]
        public string varKey { get; set; }
        public string Key { get { return GetString(varKey); } }

        public override void Execute(TestContext context)
        {
			base.Execute(context);

			TestDebugTarget debug = Context.Procedure.GetTestEquipment<TestDebugTarget>(Device);
			if (debug == null)
			{
				throw new TestScriptActionException(this, Context, String.Format("Debug operation on unknown target device {0}.", Device));
			}

			// Removal is by key only; a false return, for example for a key never set, aborts the
			// script.
			if (!debug.RemoveCodeBreakpoint(Key))
			{
				throw new TestScriptActionException(this, Context, String.Format("Failed to remove code breakpoint {0}.", Key));
			}
        }
    }

	// ==========================================================================
	// Debug: Remove all code breakpoints

	[XmlType("debugRemoveAllCodeBreakpoints")]
    public class DebugRemoveAllCodeBreakpointsAction : TestScriptAction
	{
        public override void Execute(TestContext context)
        {
			base.Execute(context);

			TestDebugTarget debug = Context.Procedure.GetTestEquipment<TestDebugTarget>(Device);
			if (debug == null)
			{
				throw new TestScriptActionException(this, Context, String.Format("Debug operation on unknown target device {0}.", Device));
			}

			// The outcome is not checked, so this step never fails after the device lookup
			// succeeds.
			debug.RemoveAllCodeBreakpoints();
        }
    }

	// ==========================================================================
	// Debug: Wait for breakpoint to hit

	[XmlType("debugWaitForBreakpoint")]
    public class DebugWaitForBreakpointAction : TestScriptAction
	{
		[XmlAttribute("key")]
        public string varKey { get; set; }
        public string Key { get { return GetString(varKey); } }

		[XmlAttribute("timeout")]
        public string varTimeout { get; set; }
        /// <summary>
        /// Passed straight to WaitForBreakpoint; the failure message reports it as milliseconds.
        /// </summary>
        public int Timeout { get { return GetDec32(varTimeout); } }

        public override void Execute(TestContext context)
        {
			base.Execute(context);

			TestDebugTarget debug = Context.Procedure.GetTestEquipment<TestDebugTarget>(Device);
			if (debug == null)
			{
				throw new TestScriptActionException(this, Context, String.Format("Debug operation on unknown target device {0}.", Device));
			}

			// Waits for the breakpoint named by Key; returning false, which covers the timeout
			// expiring, aborts the script.
			if (!debug.WaitForBreakpoint(Key,Timeout))
			{
				throw new TestScriptActionException(this, Context, String.Format("Failed to hit breakpoint {0} in {1}ms",Key,Timeout));
			}
        }
    }

	// ==========================================================================
	// Debug: Write data

	[XmlType("debugWriteHexByte")]
    public class DebugWriteHexByteAction : TestScriptAction
	{
		[XmlAttribute("address")]
        public string varAddress { get; set; }
        public uint Address { get { return GetHexU32(varAddress); } }

		[XmlAttribute("value")]
        public string varValue { get; set; }
        /// <summary>
        /// Only the low 8 bits are kept: a value of 0x1234 is written as 0x34 with no error.
        /// </summary>
        public byte Value { get { return (byte)(GetHexU32(varValue) & 0xFF); } }

        public override void Execute(TestContext context)
        {
			base.Execute(context);

			TestDebugTarget debug = Context.Procedure.GetTestEquipment<TestDebugTarget>(Device);
			if (debug == null)
			{
				throw new TestScriptActionException(this, Context, String.Format("Debug operation on unknown target device {0}.", Device));
			}
			if (!debug.WriteByte(Address, Value))
			{
				throw new TestScriptActionException(this, Context, "Failed to write data from debug target.");
			}
        }
    }

	// ==========================================================================
	// Debug: Write data

	[XmlType("debugWrite16BitHexData")]
    public class DebugWrite16BitHexDataAction : TestScriptAction
	{
		[XmlAttribute("address")]
        public string varAddress { get; set; }
        public uint Address { get { return GetHexU32(varAddress); } }

		[XmlAttribute("value")]
        public string varValue { get; set; }
        /// <summary>
        /// Only the low 16 bits are kept: a value of 0x12345 becomes 0x2345.
        /// </summary>
        public ushort Value { get { return (ushort)(GetHexU32(varValue) & 0xFFFF); } }

        public override void Execute(TestContext context)
        {
			base.Execute(context);

			TestDebugTarget debug = Context.Procedure.GetTestEquipment<TestDebugTarget>(Device);
			if (debug == null)
			{
				throw new TestScriptActionException(this, Context, String.Format("Debug operation on unknown target device {0}.", Device));
			}
			if (!debug.Write16BitData(Address, Value))
			{
				throw new TestScriptActionException(this, Context, "Failed to write data from debug target.");
			}
        }
    }

	// ==========================================================================
	// Debug: Write data

	[XmlType("debugWrite32BitHexData")]
    public class DebugWrite32BitHexDataAction : TestScriptAction
	{
		[XmlAttribute("address")]
        public string varAddress { get; set; }
        public uint Address { get { return GetHexU32(varAddress); } }

		[XmlAttribute("value")]
        public string varValue { get; set; }
        /// <summary>
        /// The full 32-bit value is used, so no masking is needed.
        /// </summary>
        public uint Value { get { return GetHexU32(varValue); } }

        public override void Execute(TestContext context)
        {
			base.Execute(context);

			TestDebugTarget debug = Context.Procedure.GetTestEquipment<TestDebugTarget>(Device);
			if (debug == null)
			{
				throw new TestScriptActionException(this, Context, String.Format("Debug operation on unknown target device {0}.", Device));
			}
			if (!debug.Write32BitData(Address, Value))
			{
				throw new TestScriptActionException(this, Context, "Failed to write data from debug target.");
			}
        }
    }

	// ==========================================================================
	// Debug: Write data

	[XmlType("debugWriteASCII")]
    public class DebugWriteASCIIAction : TestScriptAction
	{
		[XmlAttribute("address")]
        public string varAddress { get; set; }
        public uint Address { get { return GetHexU32(varAddress); } }

        [XmlAttribute("value")]
        public string varValue { get; set; }
        public string Value { get { return GetString(varValue); } }

        [XmlAttribute("maxbytes")]
        public string varMaximumLength { get; set; }
        /// <summary>
        /// Like the ASCII read, maxbytes has no default; only inczeros is defaulted, to false, in
        /// the constructor.
        /// </summary>
        public int MaximumLength { get { return GetDec32(varMaximumLength); } }
        
        [XmlAttribute("inczeros")]
        public string varIncludeZeros { get; set; }
        public bool IncludeZeros { get { return GetBool(varIncludeZeros); } }
        
        public DebugWriteASCIIAction()
        {
            varIncludeZeros = "false";
        }

        public override void Execute(TestContext context)
        {
			base.Execute(context);

			TestDebugTarget debug = Context.Procedure.GetTestEquipment<TestDebugTarget>(Device);
			if (debug == null)
			{
				throw new TestScriptActionException(this, Context, String.Format("Debug operation on unknown target device {0}.", Device));
			}
			// The argument order differs from the script attributes: address, maximum length,
			// include-zeros flag, then the string itself.
			if (!debug.WriteASCII(Address, MaximumLength, IncludeZeros, Value))
			{
				throw new TestScriptActionException(this, Context, "Failed to write data to debug target.");
			}
        }
    }
}
