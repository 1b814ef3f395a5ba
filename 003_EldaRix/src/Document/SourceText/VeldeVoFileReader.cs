namespace EldaRix.Document.SourceText
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    using EldaRix.Template;

    #endregion

    /// <summary>
    /// Reader for VeldeVo (RENTEVAN .inf style) text: lines of data items split at a list
    /// delimiter, full-line and end-of-line comments, optional block comments and string
    /// literals, and named blocks bounded by a start line and an end line. A subclass sets the
    /// syntax in construct(); Process() then reads the source into Elements.
    /// </summary>
    public abstract class VeldeVoFileReader
    {
        #region Fields

        protected bool m_maycontainstringliterals;
        protected bool m_maycontainblockcomments;
        protected bool m_maycontainfulllinecomments;
        protected bool m_maycontainendlinecomments;
        // True keeps an end-of-line comment with its line (VeldeVoDocumentAttribute.Comment).
        protected bool m_processendlinecomment;

        protected string m_linecommentdelimiter;
        protected string m_opencommentblockdelimiter;
        protected string m_closecommentblockdelimiter;
        protected string m_openstringliteraldelimiter;
        protected string m_closestringliteraldelimiter;
        protected string m_listdelimiter;

        // Progress is reported every this many lines; zero or less reports none.
        protected int m_progresslineincrement;

        private Uri m_sourceuri;
        private string m_sourcecontent;
        private Stream m_sourcestream;

        // Each entry is { key, start line, end line }.
        private LinkedList<string[]> m_closedblocks;

        #endregion

        #region Constructors

        public VeldeVoFileReader(
            Uri sourceuri
            )
        {
            m_sourceuri = sourceuri;
            construct();
        }

        public VeldeVoFileReader(
            string sourcecontent
            )
        {
            m_sourcecontent = sourcecontent;
            construct();
        }

        public VeldeVoFileReader(
            Stream sourcestream
            )
        {
            m_sourcestream = sourcestream;
            construct();
        }

        #endregion

        #region Events and Properties

        /// <summary>
        /// Raised every m_progresslineincrement lines with the Tokenization stage.
        /// </summary>
        public event ForeignTemplateReadProgressHandler Progress;

        /// <summary>
        /// The blocks read by Process() in file order. Lines outside any block go to one element
        /// with an empty key, added where the first such line is found.
        /// </summary>
        public LinkedList<VeldeVoDocumentElement> Elements { get; protected set; }

        #endregion

        #region Methods

        /// <summary>
        /// Sets the default syntax: "#" full-line and end-of-line comments, double-quoted string
        /// literals, no block comments, "," between items and no blocks.
        /// </summary>
        protected virtual void construct()
        {
            m_maycontainstringliterals = true;
            m_maycontainblockcomments = false;
            m_maycontainfulllinecomments = true;
            m_maycontainendlinecomments = true;
            m_processendlinecomment = false;

            m_linecommentdelimiter = "#";
            m_opencommentblockdelimiter = null;
            m_closecommentblockdelimiter = null;
            m_openstringliteraldelimiter = "\"";
            m_closestringliteraldelimiter = "\"";
            m_listdelimiter = ",";

            m_progresslineincrement = 1000;

            m_closedblocks = new LinkedList<string[]>();
            Elements = new LinkedList<VeldeVoDocumentElement>();
        }

        /// <summary>
        /// Declares a block: the lines between a line reading start and a line reading end (both
        /// compared without case, after comments are removed) form the element with this key.
        /// Null or empty arguments are ignored.
        /// </summary>
        protected void SetClosedBlockDelimiters(string key, string start, string end)
        {
            if (String.IsNullOrEmpty(key) || String.IsNullOrEmpty(start) || String.IsNullOrEmpty(end))
                return;
            m_closedblocks.AddLast(new string[] { key, start.Trim(), end.Trim() });
        }

        /// <summary>
        /// Reads the whole source into Elements. A source that cannot be opened throws. Returns
        /// false for a malformed text: an unterminated string literal, block comment or block,
        /// a block start inside an open block, or an end line with no open block.
        /// </summary>
        public bool Process()
        {
            Elements = new LinkedList<VeldeVoDocumentElement>();
            string[] lines = readsource().Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);

            bool inblockcomment = false;
            VeldeVoDocumentElement block = null;
            string blockend = null;
            VeldeVoDocumentElement loose = null;
            for (int i = 0; i < lines.Length; i++)
            {
                int linenumber = i + 1;
                if (m_progresslineincrement > 0 && (linenumber % m_progresslineincrement) == 0 && Progress != null)
                    Progress(ForeignTemplateReadStage.Tokenization, linenumber, lines.Length);

                string data, comment;
                if (!stripcomments(lines[i], ref inblockcomment, out data, out comment))
                    return false;
                data = data.Trim();
                if (data.Length == 0)
                    continue;

                if (block != null && String.Compare(data, blockend, true) == 0)
                {
                    block = null;
                    continue;
                }
                string[] delimiters = findblock(data, 1);
                if (delimiters != null)
                {
                    // Blocks do not nest.
                    if (block != null)
                        return false;
                    block = new VeldeVoDocumentElement(delimiters[0]);
                    blockend = delimiters[2];
                    Elements.AddLast(block);
                    continue;
                }
                if (findblock(data, 2) != null)
                    return false;

                VeldeVoDocumentAttribute attribute = new VeldeVoDocumentAttribute(splititems(data), linenumber);
                if (m_processendlinecomment)
                    attribute.Comment = comment;
                if (block != null)
                {
                    block.Attributes.AddLast(attribute);
                }
                else
                {
                    if (loose == null)
                    {
                        loose = new VeldeVoDocumentElement("");
                        Elements.AddLast(loose);
                    }
                    loose.Attributes.AddLast(attribute);
                }
            }
            return !inblockcomment && block == null;
        }

        /// <summary>
        /// The first element read with the given key (compared without case), or null.
        /// </summary>
        public VeldeVoDocumentElement GetFirstElementWithKey(string key)
        {
            foreach (VeldeVoDocumentElement element in Elements)
            {
                if (String.Compare(element.Key, key, true) == 0)
                    return element;
            }
            return null;
        }

        private string readsource()
        {
            if (m_sourcestream != null)
            {
                // The caller's stream is left open.
                using (StreamReader reader = new StreamReader(m_sourcestream, Encoding.Default, true, 4096, true))
                {
                    return reader.ReadToEnd();
                }
            }
            if (m_sourceuri != null)
                return File.ReadAllText(m_sourceuri.LocalPath, Encoding.Default);
            return m_sourcecontent ?? "";
        }

        private static bool startsat(string text, int pos, string delimiter)
        {
            return !String.IsNullOrEmpty(delimiter) && pos + delimiter.Length <= text.Length &&
                String.CompareOrdinal(text, pos, delimiter, 0, delimiter.Length) == 0;
        }

        /// <summary>
        /// The block whose start (part 1) or end (part 2) line is the given text, or null.
        /// </summary>
        private string[] findblock(string data, int part)
        {
            foreach (string[] delimiters in m_closedblocks)
            {
                if (String.Compare(data, delimiters[part], true) == 0)
                    return delimiters;
            }
            return null;
        }

        /// <summary>
        /// Removes the comments of one line, keeping string literals with their delimiters.
        /// A block comment stands for a space; inblockcomment carries an open one to the next
        /// line. False when a string literal is not closed on its line.
        /// </summary>
        private bool stripcomments(string line, ref bool inblockcomment, out string data, out string comment)
        {
            StringBuilder sb = new StringBuilder();
            data = null;
            comment = null;
            int p = 0;
            while (p < line.Length)
            {
                if (inblockcomment)
                {
                    int e = line.IndexOf(m_closecommentblockdelimiter, p, StringComparison.Ordinal);
                    if (e < 0)
                        break;
                    p = e + m_closecommentblockdelimiter.Length;
                    inblockcomment = false;
                    sb.Append(' ');
                    continue;
                }
                if (m_maycontainstringliterals && startsat(line, p, m_openstringliteraldelimiter))
                {
                    int e = line.IndexOf(m_closestringliteraldelimiter, p + m_openstringliteraldelimiter.Length, StringComparison.Ordinal);
                    if (e < 0)
                        return false;
                    e += m_closestringliteraldelimiter.Length;
                    sb.Append(line, p, e - p);
                    p = e;
                    continue;
                }
                if (m_maycontainblockcomments && startsat(line, p, m_opencommentblockdelimiter))
                {
                    inblockcomment = true;
                    p += m_opencommentblockdelimiter.Length;
                    continue;
                }
                if (startsat(line, p, m_linecommentdelimiter))
                {
                    bool fullline = sb.ToString().Trim().Length == 0;
                    if (fullline && m_maycontainfulllinecomments)
                        break;
                    if (!fullline && m_maycontainendlinecomments)
                    {
                        comment = line.Substring(p + m_linecommentdelimiter.Length).Trim();
                        break;
                    }
                }
                sb.Append(line[p]);
                p++;
            }
            data = sb.ToString();
            return true;
        }

        /// <summary>
        /// Splits a line at the list delimiter. Items are trimmed; a string literal's text is
        /// kept as written, without its delimiters.
        /// </summary>
        private LinkedList<string> splititems(string data)
        {
            LinkedList<string> items = new LinkedList<string>();
            StringBuilder sb = new StringBuilder();
            // Length of sb up to the end of the last literal, which trimming must not cut.
            int keep = 0;
            int p = 0;
            while (p < data.Length)
            {
                if (m_maycontainstringliterals && startsat(data, p, m_openstringliteraldelimiter))
                {
                    // stripcomments has checked that every literal is closed.
                    int s = p + m_openstringliteraldelimiter.Length;
                    int e = data.IndexOf(m_closestringliteraldelimiter, s, StringComparison.Ordinal);
                    sb.Append(data, s, e - s);
                    keep = sb.Length;
                    p = e + m_closestringliteraldelimiter.Length;
                    continue;
                }
                if (startsat(data, p, m_listdelimiter))
                {
                    items.AddLast(trimitem(sb, keep));
                    sb.Clear();
                    keep = 0;
                    p += m_listdelimiter.Length;
                    continue;
                }
                if (sb.Length == 0 && Char.IsWhiteSpace(data[p]))
                {
                    p++;
                    continue;
                }
                sb.Append(data[p]);
                p++;
            }
            items.AddLast(trimitem(sb, keep));
            return items;
        }

        private static string trimitem(StringBuilder sb, int keep)
        {
            string s = sb.ToString();
            return s.Substring(0, keep) + s.Substring(keep).TrimEnd();
        }

        #endregion
    }
}
