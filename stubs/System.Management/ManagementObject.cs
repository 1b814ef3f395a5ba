// Stand-in for WMI on Mono: a row of a WQL answer, as ManagementObjectSearcher.Get hands it out.
using System;
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(Dictionary<string, object> properties) : base(properties)
        {
        }
    }
}
