// Stand-in for WMI on Mono: a WMI namespace path such as \\MACHINE\root\cimv2. Only the local
// machine's root\cimv2 can be answered, from /proc.
using System;

namespace System.Management
{
    public class ManagementScope
    {
        private string m_path;

        public ManagementScope(string path)
        {
            m_path = path;
        }

        internal void CheckLocalCimV2()
        {
            string path = m_path.Replace('/', '\\');
            string machine = ".";
            if (path.StartsWith("\\\\"))
            {
                int end = path.IndexOf('\\', 2);
                if (end < 0) end = path.Length;
                machine = path.Substring(2, end - 2);
                path = path.Substring(end);
            }
            bool local = (machine == ".") || String.Equals(machine, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
            if ((local == false) || (String.Equals(path.Trim('\\'), "root\\cimv2", StringComparison.OrdinalIgnoreCase) == false))
            {
                throw new NotSupportedException("The WMI stand-in answers only the local root\\cimv2, not " + m_path);
            }
            return;
        }
    }
}
