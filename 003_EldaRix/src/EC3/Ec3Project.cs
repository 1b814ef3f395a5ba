using System.Collections.Generic;

namespace EldaRix.EC3
{
    /// <summary>
    /// Holds one template document shared by all sonars and a list of per-sonar templates. Neither
    /// is serialized.
    /// </summary>
    [System.Xml.Serialization.XmlRoot("Ec3Project")]
    public class Ec3Project
    {
        /// <summary>
        /// Template file for correction objects that are common to all sonars
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Ec3Document CommonTemplate { get; protected set; }

        /// <summary>
        /// Template file for corrections objects that are specific to each sonar
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public LinkedList<Ec3Document> SpecificTemplates { get; protected set; }

    }
}
