using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace EldaRix.Tests.Pack
{
    public class SystemInfoTests
    {
        /// <summary>
        /// Every PackedFileStamp reads the processor name through WMI; under Mono that is the
        /// stand-in in stubs/System.Management, copied next to the tests.
        /// </summary>
        [Fact]
        public void ProcessorNameIsReadThroughTheWmiStandIn()
        {
            string name = SystemInfo.ProcessorName;
            Assert.False(String.IsNullOrWhiteSpace(name));

            Assembly wmi = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == "System.Management");
            if (Type.GetType("Mono.Runtime") != null)
            {
                // CodeBase, as xunit runs shadow copies.
                Assert.Equal(folderof(typeof(SystemInfoTests).Assembly), folderof(wmi));
            }
        }

        private static string folderof(Assembly assembly)
        {
            return Path.GetDirectoryName(new Uri(assembly.CodeBase).LocalPath);
        }
    }
}
