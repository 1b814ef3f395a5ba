using EldaRix.Collections;
using System;
using System.Collections.Generic;
using System.Text;

namespace EldaRix.Identifiers
{
    /// <summary>
    /// An extension to the SerializableLinkedList specialised for holding a list of
    /// device hardware identifiers in its base class.
    /// This class also contains methods for processing lists of device hardwareids in
    /// the form of a string, with per-entry separation based on a supplied separator.
    /// For instance, 940B:960D:500 has hardware id elements of 940B, 960D and 500 and
    /// wouldn't be unusual for a pre-defined list used to specify certain classes of
    /// system, in which case the pre-defined list would at the time of writing
    /// specify the 940B, 960D and 500 as members of the system.
    /// </summary>
    public class DeviceHardwareIdentifierList : SerializableLinkedList<DeviceHardwareIdentifier>
    {
        public DeviceHardwareIdentifierList() : base() { }

        public DeviceHardwareIdentifierList(string stringlist, string delimiter, IModelAliasProvider aliasprovider) : base()
        {
            // check to see if a model name alias is used and replace it with a device name
            if (aliasprovider != null)
                stringlist = aliasprovider.ReplaceStringAliasWithModel(stringlist);

            // An empty or null string gives an empty list and no exception.
            string[] deviceids = gethardidlist(stringlist, delimiter);
            if (deviceids.Length == 0)
                return;
            // process the string array into a list of device identifiers
            for (int i = 0; i < deviceids.Length; i++)
            {
                // An invalid entry throws from this constructor, so no partly built list is handed
                // back.
                DeviceHardwareIdentifier devicerep = new DeviceHardwareIdentifier(deviceids[i]);
                AddLast(devicerep); // append to the list
            }
            return;
        }

        /// <summary>
        /// Constructor from an input string
        /// </summary>
        /// <param name="stringlist"></param>
        /// <param name="delimiter"></param>
        public DeviceHardwareIdentifierList(string stringlist, string delimiter) : base()
        {
            string[] deviceids = gethardidlist(stringlist, delimiter);
            if (deviceids.Length == 0)
                return;
            // process the string array into a list of device identifiers
            for (int i = 0; i < deviceids.Length; i++)
            {
                DeviceHardwareIdentifier devicerep = new DeviceHardwareIdentifier(deviceids[i]);
                AddLast(devicerep); // append to the list
            }
            return;
        }

        public static bool IsStringListOfValidHardwareIds(string stringlist, string delimiter, IModelAliasProvider aliasprovider)
        {
            // check to see if a model name alias is used and replace it with a device name
            if (aliasprovider != null)
                stringlist = aliasprovider.ReplaceStringAliasWithModel(stringlist);

            // Unlike the constructors, this returns false for an empty list instead of succeeding
            // with no entries.
            string[] deviceids = gethardidlist(stringlist, delimiter);
            if (deviceids.Length == 0)
                return false;
            for (int i = 0; i < deviceids.Length; i++)
                if (!DeviceHardwareIdentifier.IsValidRENTEVANHardwareId(deviceids[i])) return false;

            return true;
        }

        public static bool IsStringListOfValidHardwareIds(string stringlist, string delimiter)
        {
            return IsStringListOfValidHardwareIds(stringlist, delimiter, null);
        }

        /// <summary>
        /// Split a string of RENTEVAN device IDs with the given list separator into an array
        /// of them.
        /// </summary>
        /// <param name="inputlist">The string to split.</param>
        /// <param name="delimiter">The string delimiter to split the string up.</param>
        /// <returns>An array of individual element strings.</returns>
        protected static string[] gethardidlist(string inputlist,string delimiter)
        {
            if (String.IsNullOrEmpty(inputlist)) return new string[0];

            // split string into hardware elements
            string[] deviceids;
            // With a delimiter, empty entries are dropped, so "940B::960D" split on ":" gives two
            // IDs. Without one, the whole input is a single ID.
            if (!String.IsNullOrEmpty(delimiter))
                deviceids = inputlist.Split(new string[] { delimiter }, StringSplitOptions.RemoveEmptyEntries);
            else deviceids = new string[] { inputlist };
            return deviceids;
        }

        /// <summary>
        /// Produce a string of device identifiers, separated by a given delimiter
        /// in the order in which they appear in the linked list.
        /// </summary>
        /// <param name="delimiter"></param>
        /// <returns></returns>
        public string ToString(string delimiter)
        {
            StringBuilder sb = new StringBuilder();
            for (LinkedListNode<DeviceHardwareIdentifier> n = First; n != null; n = n.Next)
            {
                sb.Append(n.Value.ToString());
                // The delimiter goes only between entries, so there is none at the end.
                if (n.Next != null) sb.Append(delimiter);
            }
            return sb.ToString();
        }

    }



}
