using System;
using System.IO;
using System.Text;
using EldaRix;
using EldaRix.App.Settings;
using Xunit;

namespace EldaRix.Tests.App
{
    public class SettingsTests
    {
        /// <summary>The host program derives its session settings.</summary>
        public class HostSessionSettings : BaseSessionSettings
        {
        }

        [Fact]
        public void MergeTakesOnlyTheValuesTheHigherLevelSets()
        {
            var lower = new GlobalApplicationSettings();
            lower.WarnOnTemplateConversionErrors = false;
            lower.ChecksumlessDataExpiryTime = TimeSpan.FromDays(7);
            lower.ChecksummedDataExpiryTime = TimeSpan.FromDays(30);

            // A higher-level settings file that sets one value only.
            GlobalApplicationSettings higher;
            string xml = "<GlobalApplicationSettings><WarnOnTemplateConversionErrors>true</WarnOnTemplateConversionErrors></GlobalApplicationSettings>";
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
                higher = XmlFiler<GlobalApplicationSettings>.Read(stream);
            Assert.NotNull(higher);

            lower.Merge(higher);
            Assert.True(lower.WarnOnTemplateConversionErrors);
            Assert.Equal(TimeSpan.FromDays(7), lower.ChecksumlessDataExpiryTime);
            Assert.Equal(TimeSpan.FromDays(30), lower.ChecksummedDataExpiryTime);

            lower.Merge(null);
            Assert.True(lower.WarnOnTemplateConversionErrors);

            var session = new HostSessionSettings { CurrentProjectPathname = "a.pjx" };
            session.Merge(new HostSessionSettings());
            Assert.Equal("a.pjx", session.CurrentProjectPathname);
            session.Merge(new HostSessionSettings { CurrentProjectPathname = "b.pjx" });
            Assert.Equal("b.pjx", session.CurrentProjectPathname);
        }
    }
}
