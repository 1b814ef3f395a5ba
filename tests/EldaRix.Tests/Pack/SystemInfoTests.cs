using System;
using Xunit;

namespace EldaRix.Tests.Pack
{
    public class SystemInfoTests
    {
        /// <summary>
        /// Every PackedFileStamp reads the processor name through WMI (under Mono, the stand-in in
        /// stubs/System.Management, copied next to the tests).
        /// </summary>
        [Fact]
        public void ProcessorNameIsNotEmpty()
        {
            string name = SystemInfo.ProcessorName;
            Assert.False(String.IsNullOrWhiteSpace(name));
        }
    }
}
