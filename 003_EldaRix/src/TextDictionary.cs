/////////////////////////////////
// Localisation processing         
///////////////////////////////
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace EldaRix
{
    /////////////////////////////
    // Text Dictionary
    //
    // An extension of StringDictionary. The idea is to 
    // use the strings in the dictionary to correspond to text keys 
    // that are substituted instead of a given expression (in English).
    //
    // In addition, the Dictionary also has a LookupMode, so if the mode 
    // is 'Debug', then the Lookup marks the result so that all
    // translations are shown.

    public class TextDictionary : StringDictionary
    {
        public enum LookupFormat
        {
            Normal,         // No formatting of the result
            MakeLower,      // MAKELOWER
            MakeUpper,      // MAKEUPPER
            CapitaliseFirst,// CAPITALISEFIRST
            CapitaliseAll   // CAPITALISEALL
        }

        ///////////////
        // LookupMode
        //
        // Debug marks the lookup result, and uses the key passed when no translation exists.
        // Default is to check the dictionary, and default back to the key passed if no valid
        // translation exists

        public enum LookupMode { Default, Debug }

        public TextDictionary()
        {
            Reset();
        }

        ///////////////
        // Reset
        //
        // Reset the dictionary back to empty

        public void Reset()
        {
            Clear();
            Descriptions = new StringDictionary();
            Mode = LookupMode.Default;
        }

        ///////////////
        // Add
        //
        // Adds a translation with its description

        public void Add(string key, string value, string description)
        {
            // The translation is added first, so a duplicate key throws before Descriptions is
            // touched.
            base.Add(key, value);
            Descriptions.Add(key, description);
        }

        ///////////////
        // Lookup
        //
        // Return the translation given

        public string Lookup(string key, LookupFormat format)
        {
            // Null or empty keys give this fixed marker text rather than throwing.
            if ((key == null) || (key == ""))
                return "{null-key})";
            // StringDictionary lookups ignore case, so "Save" and "SAVE" find the same
            // translation.
            string lookup = this[key];
            // In Debug mode the format is not applied. Missing keys return "!@key!" and found ones
            // return "@text", e.g. "Save" gives "!@Save!".
            if (Mode == LookupMode.Debug)
            {
                if (lookup == null)
                {
                    lookup = key;
                    lookup += "!";
                    lookup = lookup.Insert(0, "!@");
                    return lookup;
                }
                else
                {
                    lookup = lookup.Insert(0, "@");
                    return lookup;
                }
            }
            // Outside Debug mode a missing translation falls back to the key itself, which is then
            // formatted like a translation.
            if (lookup == null)
                lookup = key;
            if (format == LookupFormat.Normal)
                return lookup;
            switch (format)
            {
                case LookupFormat.MakeLower:
                    lookup = lookup.ToLower();
                    break;
                case LookupFormat.MakeUpper:
                    lookup = lookup.ToUpper();
                    break;
                case LookupFormat.CapitaliseFirst:
                    lookup = EldaRix.StringUtility.CapitaliseFirstWord(lookup);
                    break;
                case LookupFormat.CapitaliseAll:
                    lookup = EldaRix.StringUtility.CapitaliseAllWords(lookup);
                    break;
            }
            return lookup;
        }

        ///////////////
        // Lookup
        //
        // Base Lookup function - just returns the value of the string, using LookupFormat.Normal

        public string Lookup(string key)
        {
            return Lookup(key, LookupFormat.Normal);
        }

        protected LookupMode Mode;
        protected StringDictionary Descriptions;
    }
}
