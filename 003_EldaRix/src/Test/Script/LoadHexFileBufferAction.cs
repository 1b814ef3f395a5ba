/*
 * Loads an Intel hex file from the code-file folder into the procedure's hex buffer, either
 * replacing the buffer or merging into it, with an offset. The buffer is held on
 * Context.Procedure, so it is kept beyond this action. HexRange is a start/end pair stored as hex
 * text for XML.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using EldaRix.EC3.Data;
using EldaRix.TextFile.IntelHex;

namespace EldaRix.Test.Script
{
    [XmlType("loadHexFileBuffer")]
    public class LoadHexFileBufferAction : TestScriptAction
    {

        [XmlAttribute("path")]
        public string varPath { get; set; }
        public string Path { get { return GetString(varPath); } }

        [XmlAttribute("merge")]
        public string varMerge { get; set; }
        public bool Merge{ get { return GetBool(varMerge); } }

        [XmlAttribute("offset")]
        public string varOffset { get; set; }
        public int Offset { get { return GetDec32(varOffset); } }




        public LoadHexFileBufferAction()
        {
            //Can be overridden, but probably for the better not to allow.
            varMerge = "false";
        }

        public override void Execute(TestContext context)
        {
            base.Execute(context);
            this.WriteLine(string.Format("loadHexFileBuffer: Path={0}, Merge={1}", Path, Merge.ToString()));

            // Resolves the path in the CodeFileSource folder. Then, unless it is merging into an
            // existing buffer, it starts a new empty document, so the import replaces earlier
            // content.
            var fullpath = Context.Folders.GetPath( TestFileType.CodeFileSource, Path );
            //Hopefully gets cleaned up by GC .. 
            if ( Context.Procedure.HexBuffer == null || !this.Merge)
                Context.Procedure.HexBuffer = new IntelHexDocument();

            var result = Context.Procedure.HexBuffer.Import( fullpath, null, false, this.Offset );
            // Any outcome other than Complete drops the whole buffer, including content merged by
            // earlier loads, so a later merge starts from a new document.
            if ( result != IntelHexReadResult.Complete )
            {
                Context.Procedure.HexBuffer = null;
                throw new TestScriptActionException(this, Context, string.Format("Failed to load intel hex from file into buffer {0} with result {1}.", Path, result.ToString() ));
            }

            this.SetAsDone();
        }

    }


    public class HexRange
    {

        [XmlAttribute("start")]
        public string varStart { get; set; }
        /// <summary>
        /// Start and End are parsed from the stored hex text through Parent on every read, so
        /// Parent must be set first. Parent is excluded from XML and is not restored by loading.
        /// </summary>
        public uint Start { get { return this.Parent.GetHexU32(this.varStart); } }



        [XmlAttribute("end")]
        public string varEnd { get; set; }
        public uint End { get { return this.Parent.GetHexU32(this.varEnd); } }


        [XmlIgnore]
        public TestScriptAction Parent { get; set; }


        public uint Length { get { return this.End - this.Start; } }


        private HexRange()
        { }

        public HexRange( TestScriptAction parent, uint start, uint end )
        {
            if ( parent == null )
                throw new ArgumentNullException("Must supply parent action.");
            this.Parent = parent;

            // The values are swapped so start never exceeds end; for example, (0x2000, 0x1000)
            // stores varStart "1000" and varEnd "2000".
            if ( end < start )
            {
                uint x = start;
                start = end;
                end = x;
            }

            this.varStart = start.ToString("X");
            this.varEnd = end.ToString("X");

        }

        public override string ToString()
        {
            // Zero-padded to six hex digits, for example 0x001000-0x002000.
            return string.Format("0x{0:X06}-0x{1:X06}", Start, End);
        }

    }

}
