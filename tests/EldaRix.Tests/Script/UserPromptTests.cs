/*
 * Runs a script of user prompts with the procedure's prompt delegates replaced by stubs that
 * record what each prompt passes and return fixed answers. It then checks where those answers end
 * up: the target count, the variables used in a message and a test result. A second run answers
 * the first prompt with a value below its minimum and expects the run to end aborted.
 */
using System.Collections.Generic;

using EldaRix.Test;
using Xunit;

namespace EldaRix.Tests.Script
{
    public class UserPromptTests
    {
        private const string PromptScript = @"<?xml version=""1.0""?>
<testScript key=""RIG5"">
  <groups>
    <group key=""G1"">
      <items>
        <item key=""OPERATOR"" />
      </items>
    </group>
  </groups>
  <actions>
    <askUserForNumberOfTargets message=""How many units?"" min=""1"" max=""4"" />
    <askUserForString key=""operator"" message=""Operator?"" minchars=""2"" maxchars=""10"" />
    <askUserForChoice key=""fixture"" message=""Fixture?"" initial=""1"">
      <Options>
        <Option>Left</Option>
        <Option>Right</Option>
      </Options>
    </askUserForChoice>
    <showUserMessage message=""{operator} tests {fixture}"" large=""true"" />
    <selectTest key=""OPERATOR"" />
    <setResultFromVar key=""operator"" />
  </actions>
</testScript>";

        [Fact]
        public void PromptsReachTheProceduresDelegatesAndTheirAnswersAreKept()
        {
            string path;
            string folder = HostProcedure.WriteScript(PromptScript, out path);
            HostProcedure procedure = new HostProcedure(path, folder);

            List<string> asked = new List<string>();
            // The answer 3 lies within min 1 and max 4, so it becomes NumberOfTargets.
            procedure.GetIntegerFromUser = delegate (string message, int min, int max, int? initial)
            {
                asked.Add(string.Format("{0} {1}-{2}", message, min, max));
                return 3;
            };
            procedure.GetStringFromUser = delegate (string message, string inittext, int minchar, int maxchar, string regex)
            {
                asked.Add(string.Format("{0} {1}-{2}", message, minchar, maxchar));
                return "004711";
            };
            // Returning initial picks index 1, which the expected message shows as Right, so the
            // index counts from zero.
            procedure.GetSelectionFromUser = delegate (string message, LinkedList<string> options, int initial)
            {
                asked.Add(string.Format("{0} {1} {2}", message, string.Join("/", options), initial));
                return initial;
            };
            string shown = null;
            bool large = false;
            procedure.SimpleMessageBox = delegate (string message, bool islarge, uint colour)
            {
                shown = message;
                large = islarge;
            };

            procedure.Run();

            // The prompts are expected in script order, with the limits and options taken from the
            // XML.
            Assert.Equal(new[] { "How many units? 1-4", "Operator? 2-10", "Fixture? Left/Right 1" }, asked.ToArray());
            Assert.Equal(3, procedure.NumberOfTargets);
            Assert.Equal("004711 tests Right", shown);
            Assert.True(large);
            // The string answer is kept as text, leading zeros included.
            Assert.Equal("004711", procedure.GetTest("OPERATOR").ActualResultText);
        }

        [Fact]
        public void AnAnswerOutsideTheLimitsAbortsTheRun()
        {
            string path;
            string folder = HostProcedure.WriteScript(PromptScript, out path);
            HostProcedure procedure = new HostProcedure(path, folder);
            // The answer 0 is below min 1, and this is the only delegate set.
            procedure.GetIntegerFromUser = delegate (string message, int min, int max, int? initial) { return 0; };

            procedure.Run();

            Assert.Equal(TestFunctionStatus.Aborted, procedure.Status);
            // The rejected 0 is not stored as the target count.
            Assert.Equal(1, procedure.NumberOfTargets);
        }
    }
}
