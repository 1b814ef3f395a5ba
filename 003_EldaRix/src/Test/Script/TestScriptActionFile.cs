/*
 * Script actions for the hex buffer and the file system: merging a hex file into the current
 * buffer, saving it, writing a string into it, copying, deleting and creating files and folders,
 * hashing a file with SHA-256, asking the user for a file, opening a file, deriving a device id
 * from a file name, and testing whether a file exists. Each action keeps its XML attributes as
 * strings and converts them through the base class getters when Execute reads them. Hex buffer
 * actions need a buffer already held in Context.Procedure.HexBuffer. Paths are resolved through
 * Context.Folders by file type, except in the file-exists test. Some actions turn failures into
 * TestScriptActionException, while the delete, create-folder and open actions ignore them.
 */
using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Xml.Serialization;

using EldaRix;
using EldaRix.Identifiers;
using EldaRix.TextFile.IntelHex;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// Imports another Intel hex file into the current buffer, optionally limited to one address
    /// range and shifted by a decimal offset.
    /// </summary>
    [XmlType("mergeHexFileIntoBuffer")]
    public class MergeHexFileIntoBufferAction: TestScriptAction
    {
        [XmlAttribute("path")]
        public string varPath { get; set; }
        public string Path
        {
            get
            {
                return GetString(varPath);
            }
        }

        [XmlElement("Range")]
        public HexRange Range { get; set; }

        /// <summary>
        /// Parsed as a signed decimal value and passed to Import along with the optional range.
        /// </summary>
        [XmlAttribute("offset")]
        public string varOffset { get; set; }
        public Int32 Offset
        {
            get
            {
                return GetDec32(varOffset);
            }
        }


        /// <summary>
        /// Gives the optional Range element its owning action as Parent after deserialization.
        /// </summary>
        public override void PostRead(TestScript script)
        {
            base.PostRead(script);
            if (Range != null) Range.Parent = this;
        }

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            if (Context.Procedure.HexBuffer == null)
            {
                throw new TestScriptActionException(this, Context, "Cannot merge with no current hex file buffer. Use <loadHexFileBuffer> before this action.");
            }

            // The file is looked up among code source files, so Path is relative to that folder
            // type.
            string path = Context.Folders.GetPath(TestFileType.CodeFileSource, Path);

            AbsoluteAddressRange range = null;

            // Without a Range element, null is passed to Import as the range.
            if (Range != null)
            {
                range = new AbsoluteAddressRange(Range.Start, Range.End);
            }

            IntelHexReadResult result = Context.Procedure.HexBuffer.Import(path, range, true, Offset);
            if (result != IntelHexReadResult.Complete)
            {
                // A failed or partial import discards the whole buffer, so later buffer actions
                // fail until a new buffer is loaded.
                Context.Procedure.HexBuffer = null;
                throw new TestScriptActionException(this, Context, string.Format("Failed to load intel hex from file into buffer {0} with result {1}.", Path, result.ToString()));
            }

            SetAsDone();
        }
    }

    /// <summary>
    /// Writes the current hex buffer to a file resolved among code target files; a false return
    /// from Write becomes an exception.
    /// </summary>
    [XmlType("saveHexFileBuffer")]
    public class SaveHexFileBufferAction : TestScriptAction
    {
        [XmlAttribute("path")]
        public string varPath { get; set; }
        public string Path
        {
            get
            {
                return GetString(varPath);
            }
        }


        public override void Execute(TestContext context)
        {
            base.Execute(context);

            if (Context.Procedure.HexBuffer == null)
            {
                throw new TestScriptActionException(this, Context, "Cannot save with no current hex file buffer. Use at least <loadHexFileBuffer> before this action.");
            }

            string path = Context.Folders.GetPath(TestFileType.CodeFileTarget, Path);

            if (!Context.Procedure.HexBuffer.Write(path, (byte)' ', true, true, true, true))
            {
                throw new TestScriptActionException(this, Context, string.Format("Failed to save the content of the hex file buffer to file {0}.", path));
            }

            SetAsDone();
        }
    }
    
    /// <summary>
    /// Writes the characters of a string into the hex buffer at consecutive addresses, one byte per
    /// character, optionally followed by a zero byte.
    /// </summary>
    [XmlType("writeStringToHexBuffer")]
    public class WriteStringToHexBufferAction : TestScriptAction
    {
        [XmlAttribute("address")]
        public string varAddress { get; set; }
        public UInt32 Address
        {
            get
            {
                return GetHexU32(varAddress);
            }
        }

        [XmlAttribute("value")]
        public string varValue { get; set; }
        public string Value
        {
            get
            {
                return GetString(varValue);
            }
        }

        [XmlAttribute("incnull")]
        public string varIncNull { get; set; }
        public bool IncNull
        {
            get
            {
                return GetBool(varIncNull);
            }
        }

        /// <summary>
        /// The trailing zero byte is off unless the incnull attribute says otherwise.
        /// </summary>
        public WriteStringToHexBufferAction() : base()
        {
            varIncNull = "false";
        }

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            if (Context.Procedure.HexBuffer == null)
            {
                throw new TestScriptActionException(this, Context, "No code buffer to write to. Load it first with loadHexFileBuffer");
            }

            // When the value has no content nothing is written, yet the action is still marked
            // done.
            if (StringUtility.HasContent(Value))
            {
                UInt32 address = Address;

                DataBlock current = null;

                char[] value = Value.ToCharArray();
                if (IncNull)
                {
                    // The copy is one character longer so a terminating '\0' is written after the
                    // text, e.g. "AB" at 0x100 fills 0x100-0x102.
                    char[] buffer = new char[Value.Length + 1];
                    Array.Copy(value, buffer, Value.Length);
                    buffer[Value.Length] = '\0';
                    value = buffer;
                }

                for (int i = 0; i < value.Length; i++)
                {
                    // Each character is cast to a byte, keeping only its low 8 bits; the last
                    // block returned is passed back in with the next byte.
                    current = Context.Procedure.HexBuffer.SetByteAtAddress(address, (byte)value[i], current);
                    // A null block means the address is not in the buffer; characters already
                    // written before it remain.
                    if (current == null)
                    {
                        throw new TestScriptActionException(this, Context, string.Format("Could not set character {0} at address {1:X}, address not reserved in hex buffer.", value[i].ToString(), address));
                    }
                    address++;
                }
            }

            SetAsDone();
        }
    }

    /// <summary>
    /// Copies a file between two paths resolved from the base folder, overwriting the target, and
    /// deletes the source afterwards when move is set.
    /// </summary>
    [XmlType("fileCopy")]
    public class FileCopyAction : TestScriptAction
    {
        [XmlAttribute("source")]
        public string varSourcePath { get; set; }
        public string SourcePath
        {
            get
            {
                return GetString(varSourcePath);
            }
        }

        [XmlAttribute("target")]
        public string varTargetPath { get; set; }
        public string TargetPath
        {
            get
            {
                return GetString(varTargetPath);
            }
        }

        [XmlAttribute("move")]
        public string varMove { get; set; }
        public bool Move
        {
            get
            {
                return GetBool(varMove);
            }
        }


        public override void Execute(TestContext context)
        {
            base.Execute(context);

            string sourcePath = Context.Folders.GetPath(TestFileType.Base, SourcePath);
            string targetPath = Context.Folders.GetPath(TestFileType.Base, TargetPath);

            try
            {
                // The target's folder is created first so the copy can succeed into a new folder.
                string dir = Path.GetDirectoryName(targetPath);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                File.Copy(sourcePath, targetPath, true);
                // The source is deleted only after a successful copy, so a failed copy leaves it
                // in place.
                if (Move) File.Delete(sourcePath);
                SetAsDone();
            }
            catch
            {
                throw new TestScriptActionException(this, Context, string.Format("Failed to copy from {0} to {1}.", sourcePath, targetPath));
            }
        }
    }

    /// <summary>
    /// Deletes a file, or a folder with all its contents when folder is true; a path that matches
    /// neither is still marked done.
    /// </summary>
    [XmlType("fileDelete")]
    public class FileDeleteAction: TestScriptAction
    {
        [XmlAttribute("path")]
        public string varPath { get; set; }
        public string Path
        {
            get
            {
                return GetString(varPath);
            }
        }

        [XmlAttribute("folder")]
        public string varAllowFolder { get; set; }
        public bool AllowFolder
        {
            get
            {
                return GetBool(varAllowFolder);
            }
        }

        /// <summary>
        /// Folder deletion is off unless the folder attribute enables it.
        /// </summary>
        public FileDeleteAction() : base()
        {
            varAllowFolder = "false";
        }

        public override void Execute(TestContext context)
        {
            base.Execute(context);
            
            string sourcePath = Context.Folders.GetPath(TestFileType.Base, Path);

            try
            {
                if (File.Exists(sourcePath))
                {
                    File.Delete(sourcePath);
                }
                else if (Directory.Exists(sourcePath) && AllowFolder)
                {
                    // Passing true removes the folder recursively, including every file and
                    // subfolder.
                    Directory.Delete(sourcePath, true);
                }
                SetAsDone();
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Creates a folder resolved from the base folder; CreateDirectory also creates missing parent
    /// folders and does nothing if the folder exists.
    /// </summary>
    [XmlType("fileCreateDir")]
    public class FileCreateDirAction : TestScriptAction
    {
        [XmlAttribute("path")]
        public string varPath { get; set; }
        public string Path
        {
            get
            {
                return GetString(varPath);
            }
        }

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            try
            {
                string path = Context.Folders.GetPath(TestFileType.Base, Path);
                Directory.CreateDirectory(path);
                SetAsDone();
            }
            catch
            {

            }
        }
    }

    /// <summary>
    /// Hashes a file with SHA-256, writes the hash as text to an output file, and also stores it as
    /// the action result.
    /// </summary>
    [XmlType("fileCalcSHA256")]
    public class FileCalcSHA256Action : TestScriptAction
    {
        [XmlAttribute("source")]
        public string varSourcePath { get; set; }
        public string SourcePath
        {
            get
            {
                return GetString(varSourcePath);
            }
        }
        [XmlAttribute("output")]
        public string varOutputPath { get; set; }
        public string OutputPath
        {
            get
            {
                return GetString(varOutputPath);
            }
        }

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            try
            {
                string resultString = null;

                // The source is resolved from the base folder and the output from the generic
                // output folder; CreateText overwrites an existing output file.
                using (FileStream fs = File.OpenRead(Context.Folders.GetPath(TestFileType.Base, SourcePath)))
                {
                    using (StreamWriter sw = File.CreateText(Context.Folders.GetPath(TestFileType.GenericOutput, OutputPath)))
                    {
                        SHA256Managed managed = new SHA256Managed();
                        byte[] hash = managed.ComputeHash(fs);
                        // BitConverter gives uppercase hex pairs joined by dashes; removing the
                        // dashes leaves 64 hex characters for the 32-byte hash.
                        resultString = BitConverter.ToString(hash).Replace("-", string.Empty);
                        sw.Write(resultString);
                        sw.Flush();
                    }
                }

                SetResult(resultString);
            }
            catch (Exception e)
            {
                // Any read, write or hash failure is rethrown with both paths and the original
                // message.
                throw new TestScriptActionException(this, Context, string.Format("Failed to compute SHA-256 on {0} and/or save to {1} with message {2}.", SourcePath, OutputPath, e.Message));
            }
        }
    }

    /// <summary>
    /// Asks the user to choose a file through a callback supplied by the procedure and stores the
    /// chosen path under Key in the context.
    /// </summary>
    [XmlType("fileSelect")]
    public class FileSelectAction : TestScriptAction
    {
        [XmlAttribute("key")]
        public string varKey { get; set; }
        public string Key
        {
            get
            {
                return GetString(varKey);
            }
        }

        [XmlAttribute("save")]
        public string varSave { get; set; }
        public bool Save
        {
            get
            {
                return GetBool(varSave);
            }
        }

        [XmlAttribute("filter")]
        public string varFilter { get; set; }
        public string Filter
        {
            get
            {
                return GetString(varFilter);
            }
        }

        [XmlAttribute("abortoncancel")]
        public string varAbortOnNoFile { get; set; }
        public bool AbortOnNoFile
        {
            get
            {
                return GetBool(varAbortOnNoFile);
            }
        }

        [XmlElement("InitFolder")]
        public string varInitialFolder { get; set; }
        public string InitialFolder
        {
            get
            {
                return varInitialFolder;
            }
        }

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            // The callback is optional on the procedure; without it the action cannot run and
            // throws.
            if (Context.Procedure.GetFileFromUser == null)
            {
                throw new TestScriptActionException(this, Context, "This action is not implemented in the software (Morgan's fault).");
            }

            // Save selects a save dialog rather than an open dialog; InitialFolder is passed as
            // read from XML, without going through GetString.
            string rtn = Context.Procedure.GetFileFromUser(Save, Filter, InitialFolder);

            // With abortoncancel set, an empty result stops the script; otherwise an empty value
            // is stored under Key.
            if (AbortOnNoFile && !StringUtility.HasContent(rtn))
            {
                throw new TestScriptActionException(this, Context, "No file selected. Cannot continue.");
            }

            Context.SetValue(Key, rtn);
        }
    }

    /// <summary>
    /// Starts a process on the resolved path; any failure to start it is ignored.
    /// </summary>
    [XmlType("fileOpen")]
    public class FileOpenAction : TestScriptAction
    {
        [XmlAttribute("path")]
        public string varPath { get; set; }
        public string Path
        {
            get
            {
                return GetString(varPath);
            }
        }
        public override void Execute(TestContext context)
        {
            base.Execute(context);

            try
            {
                Process.Start(Context.Folders.GetPath(TestFileType.Base, Path));
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// Builds a device id from the first eight characters of a file name and stores it under Key
    /// when DeviceClassIdentifier accepts it; otherwise nothing is stored.
    /// </summary>
    [XmlType("getECUIdFromFilename")]
    public class GetECUIdFromFilenameAction: TestScriptAction
    {
        [XmlAttribute("key")]
        public string varKey { get; set; }
        public string Key
        {
            get
            {
                return GetString(varKey);
            }
        }
        [XmlAttribute("path")]
        public string varPath { get; set; }
        public string Path
        {
            get
            {
                return GetString(varPath);
            }
        }
        

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            // An empty path or a file name shorter than eight characters leaves Key untouched.
            if (!StringUtility.HasContent(Path))
            {
                return;
            }

            string fileName = System.IO.Path.GetFileNameWithoutExtension(Context.Folders.GetPath(TestFileType.Base, Path));
            if (fileName.Length < 8) return;

            string first8 = fileName.Substring(0, 8);
          
            StringBuilder builder = new StringBuilder();
            builder.Append('#');
            builder.Append(first8.Substring(0, 7));
            // The id is '#', the first seven characters, then the eighth unless it is an ASCII
            // letter, which becomes '0'; "ABC1234X_v2.hex" gives "#ABC12340".
            if ((first8[7] >= 'A' && first8[7] <= 'Z') || (first8[7] >= 'a' && first8[7] <= 'z'))
            {
                builder.Append('0');
            }
            else
            {
                builder.Append(first8[7]);
            }

            DeviceClassIdentifier dci = DeviceClassIdentifier.TryMakeDeviceId(builder.ToString(), true);
            if (dci != null)
            {
                Context.SetValue(Key, builder.ToString());
            }
        }
    }


    [XmlType("testFileExists")]
    public class TestFileExistsAction : TestScriptAction
    {
        [XmlAttribute("path")]
        public string varPath { get; set; }
        public string Path
        {
            get
            {
                return GetString(varPath);
            }
        }

        /// <summary>
        /// Passes when a file exists at Path and fails otherwise, with "True" as the expected text.
        /// </summary>
        public override void Execute(TestContext context)
        {
            base.Execute(context);

            this.SetExpectedText("True");

            // Path is given to File.Exists as is, not resolved through Context.Folders, so a
            // relative path depends on the process's current directory.
            bool fileExists = File.Exists(Path);

            SetResult(fileExists ? TestFunctionStatus.Pass : TestFunctionStatus.Fail, (fileExists ? "True" : "False"));
        }
    }
}
