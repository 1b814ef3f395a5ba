using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace EldaRix.Profiles
{
    /// <summary>
    /// A user's view of a template: the keys of the user items that are withheld from the user.
    /// Every other item is allowed, and a null profile allows all.
    /// An XML profile reads as
    /// <c>&lt;userProfile&gt;&lt;deny&gt;KEY&lt;/deny&gt;...&lt;/userProfile&gt;</c>;
    /// a legacy profile is plain text with one denied item key a line.
    /// </summary>
    [XmlRoot("userProfile")]
    public class UserProfile
    {
        [XmlElement("deny")]
        public List<string> DeniedUserItems { get; set; }

        public UserProfile()
        {
            DeniedUserItems = new List<string>();
        }

        /// <summary>
        /// Reads an XML profile; returns null if the file cannot be read.
        /// </summary>
        public static UserProfile Open(string pathname)
        {
            return XmlFiler<UserProfile>.Read(pathname);
        }

        /// <summary>
        /// Reads a legacy text profile, one key a line; blank lines are skipped. Returns null if
        /// the file cannot be read.
        /// </summary>
        public static UserProfile FromLegacyProfile(string pathname)
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(pathname);
            }
            catch (Exception)
            {
                return null;
            }

            UserProfile profile = new UserProfile();
            foreach (string line in lines)
            {
                string key = line.Trim();
                if (key.Length > 0)
                {
                    profile.DeniedUserItems.Add(key);
                }
            }
            return profile;
        }

        public bool IsUserItemDenied(string key)
        {
            return DeniedUserItems.Contains(key);
        }

        public bool IsUserItemAllowed(string key)
        {
            return !IsUserItemDenied(key);
        }
    }
}
