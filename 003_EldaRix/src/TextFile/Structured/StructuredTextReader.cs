using System;
using System.IO;
using System.Collections.Generic;
using System.Text;

namespace EldaRix.TextFile.Structured
{
    /// <summary>
    /// A StrucutredTextToken is a single delimited element in a structred text
    /// file. It may contain arbitrary text, a block label, a list, an attribute
    /// list or embedded comment text.
    /// </summary>
    public class StructuredTextToken
    {
        public StructuredTextTokenType Type; // The kind of token being stored
        public string Content;               // Content of the token (all, left or right if attribute)
        public int LineNumber;               // The (original) line number the token appeared on

        public StructuredTextToken()
        {
            Type = StructuredTextTokenType.None;
            Content = null;
            LineNumber = 0;
        }

        /// <summary>
        /// Create a new StructuredTextToken of known type and with given content.
        /// </summary>
        /// <param name="type">The StructuredTextTokenType of the token.</param>
        /// <param name="content">The string content of the token.</param>
        public StructuredTextToken(StructuredTextTokenType type, string content)
        {
            Type = type;
            Content = content;
            LineNumber = 0;
        }

        /// <summary>
        /// Create a new StructuredTextToken of known type and with given content located on a supplied line number.
        /// </summary>
        /// <param name="type">The StructuredTextTokenType of the token.</param>
        /// <param name="content">The string content of the token.</param>
        /// <param name="linenumber">The line number to store for the token</param>
        public StructuredTextToken(StructuredTextTokenType type, string content, int linenumber)
        {
            Type = type;
            Content = content;
            LineNumber = linenumber;
        }
    };

    /// <summary>
    /// StructurdTextReader is a class that implements a simple delimited text parser useful for importing and exporting basic data
    /// to and from data files. It contains facilities to extract delimited text as 'tokens' in a simple, predefined way. This 'deconstructed'
    /// text may then be read and used by various data methods to assist with storing and retrieving data of all types. As such, structured
    /// reading is more abstracted that parsing. The aim with structured reading is to provide a 'compiler compiler' funcitonality, expecting
    /// implementators to use the deconstructed output to find useful language structures form which persistant (or temporary) objects can be built.
    /// 
    /// StructuredTextReader operates by reading a text stream/file 'line by line' and 'tokenising' the content. There are three 'flags' that
    /// are caputured for each line as it is read:
    /// 
    /// Label (Block)
    /// Line Comments
    /// Attributes (Lists)
    /// 
    /// Labels (Block labels) are groupings for combinations of other line types. Block labels have a '[' and a ']' each side of the block text
    /// for example:
    /// 
    /// [BLOCK]
    /// 
    /// Block labels are nice because they allow grouping of types into known text structures such as mapping functions. Inline comments are any
    /// labels that start with a '#'. Comments should be used to provide non-parsed checkpoints in the data file for human readbility or annotation.
    /// Parsers are strongly suggested to support and store comments. They do not need to, but should store comment data as best as possible.
    /// </summary>
    public class StructuredTextReader : StreamReader
    {
        protected string BlockLabelStartDelimiter; // What text identifies/starts a block label (defaults to [)
        protected string BlockLabelEndDelimiter;   // What text identifies/ends a block label (defaults to ])
        protected string LineCommentDelimiter;     // How are comments denoted on a line (defaults to #)
        protected string ListDelimiters;           // What characters are used to delimit lists (defaults to ,) - note a list of 1 is also a 'not a list'
        protected string AttributeDelimiter;       // What character delimits attributes (defaults to =), attributes are 'tagged values', eg fileversion = 10 would be an attribute labelled 'fileversion' with a value of 10, and NTERMS = 45, would be a 45 element list assigned to the attribute NTERMS
        protected bool AttributeListsAllowed;      // Do we tokenise lists inside attribute values? (defaults to false)
        protected bool AllowSingleItemLists;       // Allow lists of 1 items. Some systems have unknown items with multiple parts. (default to true)
        protected bool IgnoreNonData;              // Ignore non data lines (comments and unrecognised lines) (default to true)

        // Labels for storing block labels that represent starting and closing blocks framing data, for example:
        // [MAP]
        // [END]

        protected LinkedList<string> StartBlockLabels; // Any block labels we encounter starting with these.
        protected LinkedList<string> EndBlockLabels;   // Will be considered 'Starting and Closing' labels

        // Storage of the parsed text
        public LinkedList<StructuredTextToken> Tokens;   // Deconsstructed tokens are stored here, used by callers

        /// <summary>
        /// Constructors for this reader class.
        /// </summary>
        /// <param name="s">A Stream from which we will read</param>
        public StructuredTextReader(Stream s) : base(s, Encoding.Default)
        {
            // All delimiters and label lists are set through Reset, so both constructors start
            // from the same defaults.
            Reset(); // Initialise
        }

        /// <summary>
        /// Constructor from a supplied filename
        /// </summary>
        /// <param name="s">Filename to read from (string FQFN)</param>
        public StructuredTextReader(string s) : base(s, Encoding.Default)
        {
            Reset(); // Initialise
        }

        /// <summary>
        /// Set or reset the reader to known defaults.
        /// </summary>
        public void Reset()
        {
            BlockLabelStartDelimiter = "[";
            BlockLabelEndDelimiter = "]";
            LineCommentDelimiter = "#";
            ListDelimiters = ",";
            AttributeDelimiter = "=";
            AttributeListsAllowed = false;
            StartBlockLabels = new LinkedList<string>();
            EndBlockLabels = new LinkedList<string>();
            AllowSingleItemLists = true;
            IgnoreNonData = true;

            // Reset also discards any tokens from an earlier Deconstruct.
            Tokens = new LinkedList<StructuredTextToken>();
        }

        /// <summary>
        /// Set the 'Block Label start and end' delimiters.
        /// </summary>
        /// <param name="start">Text to invite the block label start.</param>
        /// <param name="end">Text to invite the block label end.</param>
        public void SetBlockLabelDeimiters(string start, string end)
        {
            BlockLabelStartDelimiter = start;
            BlockLabelEndDelimiter = end;
        }

        /// <summary>
        /// Set the comment delimiter token.
        /// </summary>
        /// <param name="comment">String to delimit comment line start.</param>
        public void SetCommentDelimiter(string comment)
        {
            LineCommentDelimiter = comment;
        }

        /// <summary>
        /// Set the List and single item handling to use.
        /// </summary>
        /// <param name="list">Symbol(s) to act as delimiters between list elements.</param>
        /// <param name="allowsingleitemlists">If true, single items without a list delimiter are OK (numbers etc)</param>
        public void SetListDelimiters(string list, bool allowsingleitemlists)
        {
            ListDelimiters = list;
            AllowSingleItemLists = allowsingleitemlists;
        }

        /// <summary>
        /// Set the 'attribute' delimiter text.
        /// </summary>
        /// <param name="attrib">Character to delimit attributes.</param>
        /// <param name="listsallowed">If true, tokenise the right hand side of an attribute as a list.</param>
        public void SetAttributeDelimiter(string attrib, bool listsallowed)
        {
            AttributeDelimiter = attrib;
            AttributeListsAllowed = listsallowed;
        }

        /// <summary>
        /// Adds a pair of 'Block Labels' that will be considered meaningful during reading - eg it may
        /// indicate data start and stop.
        /// </summary>
        /// <param name="start">Block label used to start data block.</param>
        /// <param name="end">Block label that ends data block.</param>
        public void AddClosedBlockLabels(string start, string end)
        {
            // Null or empty labels are ignored, so the start and end lists always stay the same
            // length and stay paired by position.
            if (start == null || end == null) return;
            if (start == "" || end == "") return;

            // All labels are case insensitive

            StartBlockLabels.AddLast(start.ToUpper());
            EndBlockLabels.AddLast(end.ToUpper());
        }

        /// <summary>
        /// Is the supplied block label a known 'close' or 'end' label?
        /// </summary>
        /// <param name="startlabel">Start label as added by AddClosedBlockLabels.</param>
        /// <returns>String denoting block close, or null if unknown.</returns>
        public string GetClosingBlockLabel(string startlabel)
        {
            if (startlabel == null) return null;

            LinkedListNode<string> n = StartBlockLabels.First;
            LinkedListNode<string> n2 = EndBlockLabels.First;

            // Start and end labels are paired by position, so the end label returned is the one
            // added in the same call as the matching start label.
            while (n != null && n2 != null)
            {
                if (string.Compare(n.Value, startlabel, true) == 0)
                {
                    // case insensitive

                    return n2.Value;
                }
                n = n.Next;
                n2 = n2.Next;
            }
            return null;
        }

        /// <summary>
        /// Set if non-data lines are to be ignored, eg IgnorNonData = true
        /// </summary>
        /// <param name="b">Label content requested.</param>
        public void SetIgnoreNonData(bool b)
        {
            IgnoreNonData = b;
        }

        /// <summary>
        /// Take a file and tokenise the way we can
        /// </summary>
        public void Deconstruct()
        {
            Tokens = new LinkedList<StructuredTextToken>();

            string line;
            StructuredTextTokenType type;
            // Line numbers count from 1 and include every line read, including blank lines and
            // ignored lines.
            int linecount = 1;

            while ((line = ReadLine()) != null)
            {
                type = getlinetype(line);

                switch (type)
                {
                    case StructuredTextTokenType.Comment:
                        tokeniselinecomment(line,linecount);
                        break;
                    case StructuredTextTokenType.BlockLabel:
                        tokeniseblocklabel(line,linecount);
                        break;
                    case StructuredTextTokenType.AttributeLabel:
                        tokeniseattribute(line,linecount);
                        break;
                    case StructuredTextTokenType.Value:
                        tokeniselist(line, linecount);
                        break;
                    default:
                        // None of the delimiters found
                        // Is the entire line a single value
                        // or just a data line?

                        line = line.Trim();

                        if (AllowSingleItemLists && !(line == "") && (line != null))
                        {
                            Tokens.AddLast(new StructuredTextToken(StructuredTextTokenType.LastValue, line, linecount));
                        }
                        else
                        {
                            if (!IgnoreNonData) Tokens.AddLast(new StructuredTextToken(StructuredTextTokenType.None, line, linecount));
                        }
                            break;
                }
                linecount++;
            }
        }

        /// <summary>
        /// Format the tokenised data line by line. For debugging this class or a parser.
        /// </summary>
        public void ToDebug()
        {
            string testt;

            LinkedListNode<StructuredTextToken> n = Tokens.First;

            while (n != null)
            {
                testt = string.Format("{0}\t{1}\t{2}", n.Value.LineNumber, n.Value.Type.ToString(), n.Value.Content);

                n = n.Next;
            }
        }

        /// <summary>
        /// Determine the type of a single line after reading.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <returns>The deduced line type.</returns>
        protected StructuredTextTokenType getlinetype(string line)
        {
            // Check for comments, tags, lists etc

            int bst = -1;
            int ben = -1;
            int comchk = -1;
            int dchk = -1;
            int lchk = -1;

            line.ToUpper();
            line = line.Trim();

            if (BlockLabelStartDelimiter != null && BlockLabelEndDelimiter != null)
            {
                // ben is the first occurrence of the end delimiter. A block label is recognised
                // only when that first occurrence is the last character of the trimmed line.
                bst = line.IndexOf(BlockLabelStartDelimiter);
                ben = line.IndexOf(BlockLabelEndDelimiter);
            }

            if (LineCommentDelimiter != null)
            {
                comchk = line.IndexOf(LineCommentDelimiter);
            }

            if (AttributeDelimiter != null)
            {
                dchk = line.IndexOf(AttributeDelimiter);
            }

            if (ListDelimiters != null)
            {
                lchk = line.IndexOfAny(ListDelimiters.ToCharArray());
            }


            // Comments can only start at the first charater left position
            if (comchk == 0) return StructuredTextTokenType.Comment;

            // Block labels start and end around the left and right
            if (bst == 0 && ben == line.Length - 1) return StructuredTextTokenType.BlockLabel;
            
            // Attributes have an equals sign, per line, dependant on whether lists in attributes are enabled, but then the list delimiter mixed up
            // to work around this we have used the c# uintcompare functon to compare delimiters found and they are sorted so an attibute can be differentiated-
            // nb: if we look for a , and find it anywhere but before the = delimiter, the = means the line is an attribute. Given the list delimiters should not
            // be found in the left choord, the search for left delimiter being before-or-found-equal to right is a good indicator.
            if (dchk > -1 && (uint)dchk < (uint)lchk) return StructuredTextTokenType.AttributeLabel;

            // Value list
            if (lchk > -1) return StructuredTextTokenType.Value;

            // If no types have been found, give none
            return StructuredTextTokenType.None;
        }

        /// <summary>
        /// Comments produce no token at all while non-data is ignored.
        /// </summary>
        protected void tokeniselinecomment(string line,int linenumber)
        {
            // Trim whitepaces
            // remove comment text from the line
            // trim any Whitespaces left behind
            if (IgnoreNonData) return; // comments count as non data

            line = line.Trim();
            line = line.Remove(0, LineCommentDelimiter.Length);
            line = line.Trim();

            Tokens.AddLast(new StructuredTextToken(StructuredTextTokenType.Comment, line,linenumber));
        }

        protected void tokeniseblocklabel(string line,int linenumber)
        {
            // Trim whitepaces
            // remove block delimiters from the line
            // trim any Whitespaces left behind
            line = line.Trim();
            // The delimiters are cut off by length from each end. The line type check has already
            // confirmed that the line starts with the start delimiter.
            line = line.Remove(0, BlockLabelStartDelimiter.Length);
            line = line.Remove(line.Length - BlockLabelEndDelimiter.Length, BlockLabelEndDelimiter.Length);
            line = line.Trim();

            string templine = line.ToUpper();

            // Type is a label by default
            StructuredTextTokenType type = StructuredTextTokenType.BlockLabel;

            // Determine if the block is of a known type
            if (StartBlockLabels != null)
            {
                // Test block labels for block opens or closes
                if (StartBlockLabels.Contains(templine))
                {
                    type = StructuredTextTokenType.StartBlockLabel;
                }
                else if (EndBlockLabels.Contains(templine))
                {
                    type = StructuredTextTokenType.EndBlockLabel;
                }
            }

            // Store token
            Tokens.AddLast(new StructuredTextToken(type, line, linenumber));
        }

        protected void tokeniseattribute(string line,int linenumber)
        {
            line = line.Trim();

            // Split into 2
            int splitindex = line.IndexOf(AttributeDelimiter);

            string l1;

            try
            {
                l1 = line.Substring(0, splitindex);
                l1 = l1.Trim();
            }
            catch (ArgumentException e)
            {
                e.GetType();
                l1 = null;
            }


            string l2;

            try
            {
                l2 = line.Substring(splitindex + 1);
                l2 = l2.Trim();
            }
            catch (ArgumentException e)
            {
                e.GetType();
                l2 = null;
            }
        

            // Every attribute produces a label token followed by either a single LastValue or a
            // list of values ending in LastValue.
            Tokens.AddLast(new StructuredTextToken(StructuredTextTokenType.AttributeLabel, l1, linenumber));

            if (!AttributeListsAllowed)
            {
                // No lists - just add it
                Tokens.AddLast(new StructuredTextToken(StructuredTextTokenType.LastValue, l2, linenumber));
            }
            else
            {
                // Lists are permitted so tokenise that
                tokeniselist(l2, linenumber);
            }
        }

        protected void tokeniselist(string line,int linenumber)
        {
            line = line.Trim();
            // Split on list delimiters
            int spot = 0;
            // Empty items are kept. For example, "1,,2" gives "1", "" and "2", and a trailing
            // comma gives an empty LastValue.
            string[] list = line.Split(ListDelimiters.ToCharArray());

            for (spot = 0; spot < list.Length; spot++)
            {
                list[spot] = list[spot].Trim();
                // Only the final item is tagged LastValue, which marks where the list from this
                // line ends.
                Tokens.AddLast(new StructuredTextToken((spot < list.Length - 1 ? StructuredTextTokenType.Value : StructuredTextTokenType.LastValue), list[spot], linenumber));
            }
        }
    }
}
