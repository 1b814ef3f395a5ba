/*
 * Describes a special function as a timeout element and six attributes: a language, a path, a
 * command string and three numeric codes. Each typed field is XmlIgnore'd and reached by
 * XmlSerializer through a string property that converts with XmlTypeUtility. It uses int helpers
 * for the timeout, hex-binary helpers for the codes and plain string helpers for text.
 */
using EldaRix.Collections;
using System;
using System.IO;
using System.Xml.Serialization;
namespace EldaRix.Template.Ec2.Dom
{
    public class EC2SpecialFunction
    {
        /// <summary>
        /// Timeout is the only child element here; an absent timeout element on reading leaves it
        /// 0.
        /// </summary>
        [XmlIgnore] public int Timeout;
        [XmlIgnore] public string Language;
        [XmlIgnore] public string Path;
        [XmlIgnore] public ulong InitialCode;
        [XmlIgnore] public ulong ProceedCode;
        [XmlIgnore] public string CommandString;
        [XmlIgnore] public ulong ConfirmCode;

        [XmlElement("timeout")]
        public virtual String serialized_Timeout
        {
            get { return XmlTypeUtility.toIntString(Timeout); }
            set { Timeout = XmlTypeUtility.fromIntString(value); }
        }

        [XmlAttribute("language")]
        public virtual String serialized_Language
        {
            get { return XmlTypeUtility.toString(Language); }
            set { Language = XmlTypeUtility.fromString(value); }
        }

        [XmlAttribute("path")]
        public virtual String serialized_Path
        {
            get { return XmlTypeUtility.toString(Path); }
            set { Path = XmlTypeUtility.fromString(value); }
        }

        /// <summary>
        /// InitialCode, ProceedCode and ConfirmCode are three independent attributes; absent ones
        /// read back as 0, which code cannot tell apart from an explicit zero.
        /// </summary>
        [XmlAttribute("initialCode")]
        public virtual String serialized_InitialCode
        {
            get { return XmlTypeUtility.toHexBinaryString(InitialCode); }
            set { InitialCode = XmlTypeUtility.fromHexBinaryString(value); }
        }

        [XmlAttribute("proceedCode")]
        public virtual String serialized_ProceedCode
        {
            get { return XmlTypeUtility.toHexBinaryString(ProceedCode); }
            set { ProceedCode = XmlTypeUtility.fromHexBinaryString(value); }
        }

        [XmlAttribute("commandString")]
        public virtual String serialized_CommandString
        {
            get { return XmlTypeUtility.toString(CommandString); }
            set { CommandString = XmlTypeUtility.fromString(value); }
        }

        [XmlAttribute("confirmCode")]
        public virtual String serialized_ConfirmCode
        {
            get { return XmlTypeUtility.toHexBinaryString(ConfirmCode); }
            set { ConfirmCode = XmlTypeUtility.fromHexBinaryString(value); }
        }
    }
}
