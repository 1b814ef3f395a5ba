// Stand-in for WMI on Mono: a WQL query of the form SELECT <properties|*> FROM <class>.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ObjectQuery
    {
        private string m_querystring;

        public ObjectQuery(string query)
        {
            m_querystring = query;
        }

        internal string ClassName { get; private set; }

        /// <summary>The selected property names, or null for *.</summary>
        internal List<string> Properties { get; private set; }

        internal void Parse()
        {
            Match match = Regex.Match(m_querystring, @"^\s*SELECT\s+(.+?)\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (match.Success == false) throw new NotSupportedException("The WMI stand-in cannot answer the query: " + m_querystring);
            ClassName = match.Groups[2].Value;
            Properties = null;
            string selected = match.Groups[1].Value.Trim();
            if (selected == "*") return;
            Properties = new List<string>();
            foreach (string name in selected.Split(','))
            {
                Properties.Add(name.Trim());
            }
            return;
        }
    }
}
