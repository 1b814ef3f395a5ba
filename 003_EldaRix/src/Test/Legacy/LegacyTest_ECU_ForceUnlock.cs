/*
 * Describes a keyed action command that holds a security code, serialized as the code attribute.
 * ReadFromDefinition reads the code only after the base read succeeds. Otherwise it returns false
 * and leaves SecurityCode null.
 */
namespace EldaRix.Test.Legacy
{
    using EldaRix.Document.SourceText;
    using System;
    using System.Xml.Serialization;

    public class LegacyTest_ECU_ForceUnlock : LegacyTestScriptDeviceKeyedCommand
    {
        #region Operations

        [XmlIgnore]
        public override LegacyTestCommandId CommandId
        {
            get
            {
                return LegacyTestCommandId.ECU_ForceUnlock;
            }
        }
        [XmlIgnore]
        public override LegacyTestCommandUsage Usage
        {
            get
            {
                return LegacyTestCommandUsage.Action;
            }
        }
        [XmlIgnore]
        public override int MinimumParameters
        {
            get
            {
                // Two, one more than the single code read below.
                return 2;
            }
        }
        /// <summary>
        /// Sends a command to the target which forces a program to be in secured mode.
        /// </summary>
        public override bool ReadFromDefinition(VeldeVoDocumentAttribute a)
        {
            if (!base.ReadFromDefinition(a))
            {
                return false;
            }
            // The code is read with readstring rather than readhex, so it is kept as text instead
            // of being turned into a number, and any leading characters remain part of it.
            SecurityCode = readstring();
            return true;
        }

        #endregion

        #region Attributes

        /// <summary>
        /// unlock code to use
        /// </summary>
        [XmlAttribute("code")]
        public string SecurityCode
        { get; set; }
        #endregion
    }
}
