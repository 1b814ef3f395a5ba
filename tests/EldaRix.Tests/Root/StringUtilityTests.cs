/*
 * Checks three helpers. SingleSplit cuts a string at the first delimiter and trims both sides.
 * DecodeECUIdentifier takes the model and software from an identifier and leaves the revision as
 * passed. DecodeConfigPathname takes all three from a template's file name.
 */
using EldaRix;
using Xunit;

namespace EldaRix.Tests.Root
{
    public class StringUtilityTests
    {
        [Fact]
        public void SingleSplitSplitsAtTheFirstDelimiterAndTrims()
        {
            string left, right;
            // Only the first ':' splits. The colon after E stays in the right part, and the outer
            // spaces and the space after the colon are trimmed.
            Assert.True(StringUtility.SingleSplit(" /PATH: E:\\SDLOG\\a.raw ", ":", out left, out right));
            Assert.Equal("/PATH", left);
            Assert.Equal("E:\\SDLOG\\a.raw", right);

            // With no delimiter the result is false, left holds the whole string and right is
            // null.
            Assert.False(StringUtility.SingleSplit("/ISDEBUG", ":", out left, out right));
            Assert.Equal("/ISDEBUG", left);
            Assert.Null(right);
        }

        [Fact]
        public void DecodeECUIdentifierTakesModelAndSoftware()
        {
            string model = null, software = null, revision = "r";
            // From "XIF70123A" the leading X is dropped: IF70 becomes the model and 123A the
            // software. The revision passed in by ref stays "r".
            StringUtility.DecodeECUIdentifier("XIF70123A", ref model, ref software, ref revision);
            Assert.Equal("IF70", model);
            Assert.Equal("123A", software);
            Assert.Equal("r", revision);
        }

        [Fact]
        public void DecodeConfigPathnameTakesModelFirmwareAndRevisionFromTheFileName()
        {
            string model = null, software = null, revision = null;
            string path = System.IO.Path.Combine(System.IO.Path.Combine("templates", "IF70"), "if70123m.ec2");
            // From "if70123m.ec2" the model comes out upper-case as IF70. The software's last
            // character is replaced by x, giving 123x, and that character, upper-cased, becomes
            // the revision M.
            StringUtility.DecodeConfigPathname(path, ref model, ref software, ref revision);
            Assert.Equal("IF70", model);
            Assert.Equal("123x", software);
            Assert.Equal("M", revision);
        }
    }
}
