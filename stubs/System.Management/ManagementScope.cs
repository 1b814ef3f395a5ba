// Stand-in for WMI on Mono: a WMI namespace path such as \\MACHINE\root\cimv2; every query is
// answered for the local machine, from /proc.
using System;

namespace System.Management
{
    public class ManagementScope
    {
        public ManagementScope(string path)
        {
        }
    }
}
