/*
 * Sets up a reader for scripts that have "#" full-line and end-of-line comments and no string
 * literals or block comments. The scripts are split into HEADER, DISPLAY and SCRIPT sections, each
 * opened and closed by a fixed marker line.
 */
namespace EldaRix.Document.SourceText
{
    #region Using Directives

    using System;
    using System.IO;

    #endregion

    public class LegacyTestRigScriptReader : VeldeVoFileReader
    {
        #region Constructors

        /// <summary>
        /// Each constructor hands its source (a URI, in-memory text or a stream) to the base reader
        /// unchanged.
        /// </summary>
        public LegacyTestRigScriptReader(
            Uri sourceuri
            )
            : base(sourceuri)
        {
        }

        public LegacyTestRigScriptReader(
            string sourcecontent
            )
            : base(sourcecontent)
        {
        }

        public LegacyTestRigScriptReader(
            Stream sourcestream
            )
            : base(sourcestream)
        {
        }

        #endregion

        #region Superclass Overrides

        protected override void construct()
        {
            // The base defaults are applied first, so the assignments below replace them rather
            // than being overwritten.
            base.construct();

            m_maycontainstringliterals = false;
            m_maycontainblockcomments = false;
            m_maycontainfulllinecomments = true;
            m_maycontainendlinecomments = true;

            m_linecommentdelimiter = "#";
            // Null block delimiters match the block-comment flag being off above.
            m_opencommentblockdelimiter = null;
            m_closecommentblockdelimiter = null;

            m_openstringliteraldelimiter = null;
            m_closestringliteraldelimiter = null;

            m_progresslineincrement = 500;

            m_processendlinecomment = false;

            // Each call pairs a section key with its opening and closing marker text, for example
            // SCRIPT with "Start Script" and "End Script".
            SetClosedBlockDelimiters("HEADER", "Start Header", "End Header");
            SetClosedBlockDelimiters("DISPLAY", "Start Display", "End Display");
            SetClosedBlockDelimiters("SCRIPT", "Start Script", "End Script");
        }

        #endregion
    }
}
