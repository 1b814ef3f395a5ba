// Stand-in for WMI on Mono: runs a WQL query against the Win32 classes that can be read from
// /proc (Win32_Processor from /proc/cpuinfo, Win32_PhysicalMemory from /proc/meminfo).
using System;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private ObjectQuery m_query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            m_query = query;
        }

        public ManagementObjectCollection Get()
        {
            m_query.Parse();
            List<Dictionary<string, object>> rows;
            switch (m_query.ClassName.ToLowerInvariant())
            {
                case "win32_processor":
                    rows = processors();
                    break;
                case "win32_physicalmemory":
                    rows = memory();
                    break;
                default:
                    throw new NotSupportedException("The WMI stand-in has no class " + m_query.ClassName);
            }

            List<ManagementBaseObject> objects = new List<ManagementBaseObject>();
            foreach (Dictionary<string, object> row in rows)
            {
                Dictionary<string, object> selected = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (KeyValuePair<string, object> property in row)
                {
                    if ((m_query.Properties == null) || m_query.Properties.Exists(p => String.Equals(p, property.Key, StringComparison.OrdinalIgnoreCase)))
                    {
                        selected[property.Key] = property.Value;
                    }
                }
                objects.Add(new ManagementObject(selected));
            }
            return new ManagementObjectCollection(objects);
        }

        /// <summary>
        /// One row per processor package: /proc/cpuinfo lists every logical processor as a block
        /// of "key : value" lines, and the blocks of one package share their "physical id".
        /// </summary>
        private static List<Dictionary<string, object>> processors()
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            List<string> packages = new List<string>();
            // Case matters: older ARM kernels name the processor under "Processor", while
            // "processor" is every block's index.
            Dictionary<string, string> block = new Dictionary<string, string>(StringComparer.Ordinal);
            List<string> lines = new List<string>(File.ReadAllLines("/proc/cpuinfo"));
            lines.Add("");
            foreach (string line in lines)
            {
                int colon = line.IndexOf(':');
                if (colon >= 0)
                {
                    block[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    continue;
                }
                if (line.Trim().Length > 0 || block.Count == 0) continue;

                string package;
                if (block.TryGetValue("physical id", out package) == false) package = "0";
                string name = null;
                foreach (string key in new string[] { "model name", "Processor", "cpu model", "cpu" })
                {
                    if (block.TryGetValue(key, out name)) break;
                }
                if ((name == null) && block.ContainsKey("CPU part"))
                {
                    // 64-bit ARM kernels give only the fields of the main ID register.
                    name = String.Format("ARMv{0} (implementer {1}, part {2}, r{3}p{4})", field(block, "CPU architecture"),
                        field(block, "CPU implementer"), field(block, "CPU part"), Convert.ToInt32(field(block, "CPU variant"), 16), field(block, "CPU revision"));
                }
                if ((packages.Contains(package) == false) && (name != null))
                {
                    packages.Add(package);
                    Dictionary<string, object> row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    row["Name"] = name;
                    rows.Add(row);
                }
                block.Clear();
            }
            return rows;
        }

        private static string field(Dictionary<string, string> block, string key)
        {
            string value;
            if (block.TryGetValue(key, out value)) return value;
            return "0";
        }

        /// <summary>
        /// /proc cannot tell the memory modules apart, so all the memory the kernel manages is
        /// one row; its Capacity is in bytes, as WMI gives it.
        /// </summary>
        private static List<Dictionary<string, object>> memory()
        {
            List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
            foreach (string line in File.ReadAllLines("/proc/meminfo"))
            {
                if (line.StartsWith("MemTotal:") == false) continue;
                string[] parts = line.Substring(9).Trim().Split(' ');
                ulong kb = UInt64.Parse(parts[0]);
                Dictionary<string, object> row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                row["Capacity"] = kb * 1024;
                rows.Add(row);
            }
            return rows;
        }
    }
}
