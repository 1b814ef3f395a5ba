/*
 * Runs XML test scripts through HostProcedure and checks what the procedure records: item
 * statuses, actual and expected results, stored variables, abort state, and the TestFirstFailure,
 * TestNewGroup and TestSelected events. Each script test writes its script into a fresh temp
 * folder with WriteScript, sometimes rewrites it with a path known only afterwards, then calls Run
 * and inspects the results from GetTest. The remaining tests work equipment classes directly:
 * Clear's handling of the equipment list, power-supply arrays, closing unopened EA supplies, and a
 * network supply talking to a local TCP listener.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using EldaRix.Devices.Stub;
using EldaRix.EC3;
using EldaRix.Test;
using EldaRix.Test.Equipment;
using EldaRix.Test.Script;
using EldaRix.Tests.IO;
using Xunit;

namespace EldaRix.Tests.Script
{
    public class ScriptRunTests
    {
        /// <summary>
        /// Init sets supply and limit before the main actions run. SUPPLY passes both checks,
        /// because 12.1 lies within 12 ± 0.2 and within 11.5 to 12.5. CURRENT fails, because 0.75
        /// is above {limit}, which is 0.5. CLOCK adds 60 s three times to reach 00:03:00. COPY
        /// copies only if clockok, set from CLOCK's pass status, is true.
        /// </summary>
        private const string RigScript = @"<?xml version=""1.0""?>
<testScript key=""RIG1"" version=""3"">
  <Title>Rig check</Title>
  <groups>
    <group key=""G1"" title=""Checks"">
      <items>
        <item key=""SUPPLY"" title=""Supply voltage"" />
        <item key=""CURRENT"" title=""Current draw"" />
        <item key=""CLOCK"" title=""Clock after the loop"" />
        <item key=""COPY"" title=""Image copied"" />
      </items>
    </group>
  </groups>
  <functions>
    <function key=""MEASURE"">
      <inputs>
        <input key=""reading"" value=""0"" />
      </inputs>
      <actions>
        <setResultFromVar key=""reading"" input=""Scaled"" />
      </actions>
    </function>
  </functions>
  <init>
    <actions>
      <setVar key=""supply"" value=""12.1"" />
      <setVar key=""limit"" value=""0.5"" />
    </actions>
  </init>
  <actions>
    <selectTest key=""SUPPLY"" />
    <call key=""MEASURE"">
      <inputs>
        <input key=""reading"" value=""{supply}"" />
      </inputs>
    </call>
    <testMargin ideal=""12"" margin=""0.2"" />
    <testRange min=""11.5"" max=""12.5"" />
    <selectTest key=""CURRENT"" />
    <call key=""MEASURE"">
      <inputs>
        <input key=""reading"" value=""0.75"" />
      </inputs>
    </call>
    <testRange min=""0"" max=""{limit}"" />
    <selectTest key=""CLOCK"" />
    <setVar key=""t"" value=""2020-01-01 00:00:00.000"" />
    <loop count=""3"">
      <Do>
        <actions>
          <offsetDateTimeVar key=""t"" secs=""60"" />
        </actions>
      </Do>
    </loop>
    <setResultFromVar key=""t"" />
    <testTextValue value=""2020-01-01 00:03:00.000"" />
    <setVarPassStatus key=""clockok"" />
    <selectTest key=""COPY"" />
    <if value=""{clockok}"">
      <True>
        <actions>
          <fileCopy source=""image.bin"" target=""copy.bin"" />
        </actions>
      </True>
    </if>
    <testFileExists path=""$FOLDER$/copy.bin"" />
  </actions>
</testScript>";

        [Fact]
        public void AScriptRunsThroughItsPhasesAndGivesItemResults()
        {
            string path;
            string folder = HostProcedure.WriteScript(RigScript, out path);
            // testFileExists takes its path as given, not through the procedure's folders.
            File.WriteAllText(path, RigScript.Replace("$FOLDER$", folder));
            // fileCopy's relative source and target resolve against the procedure's data folder,
            // which is where this file is placed and where copy.bin is read back.
            File.WriteAllBytes(Path.Combine(folder, "image.bin"), new byte[] { 1, 2, 3 });

            HostProcedure procedure = new HostProcedure(path, folder);
            List<string> failures = new List<string>();
            // Collects each item reported as a first failure. In this script only CURRENT fails.
            procedure.TestFirstFailure += delegate (TestItem item) { failures.Add(item.Key); };

            bool passed = procedure.Run();

            TestItem supply = procedure.GetTest("SUPPLY");
            Assert.Equal(TestFunctionStatus.Pass, supply.Status);
            Assert.Equal(12.1, supply.ActualValue, 6);
            // Two checks ran on SUPPLY, and the expected text is that of the later range check,
            // not the margin check.
            Assert.Equal("11.5 to 12.5", supply.ExpectedResultText);

            TestItem current = procedure.GetTest("CURRENT");
            Assert.Equal(TestFunctionStatus.Fail, current.Status);
            Assert.Equal(0.75, current.ActualValue, 6);

            TestItem clock = procedure.GetTest("CLOCK");
            Assert.Equal(TestFunctionStatus.Pass, clock.Status);
            Assert.Equal("2020-01-01 00:03:00.000", clock.ActualResultText);

            Assert.Equal(TestFunctionStatus.Pass, procedure.GetTest("COPY").Status);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(folder, "copy.bin")));

            // One failed check fails the whole run, and the first failure is reported once.
            Assert.False(passed);
            // HostProcedure.Run returns true only for Pass, so this Fail status is also why passed
            // is false.
            Assert.Equal(TestFunctionStatus.Fail, procedure.Status);
            Assert.Equal(new[] { "CURRENT" }, failures.ToArray());
        }

        [Fact]
        public void AFailedCheckFailsItsItemAndAbortOnFailureStopsTheRun()
        {
            string path;
            // v is 3 and the check wants 4, so A fails. abortOnFailure then aborts with its
            // message before B is selected.
            string folder = HostProcedure.WriteScript(@"<?xml version=""1.0""?>
<testScript key=""RIG2"">
  <groups>
    <group key=""G1"">
      <items>
        <item key=""A"" />
        <item key=""B"" />
      </items>
    </group>
  </groups>
  <actions>
    <selectTest key=""A"" />
    <setVar key=""v"" value=""3"" />
    <setResultFromVar key=""v"" input=""Decimal"" />
    <testValue value=""4"" />
    <abortOnFailure message=""A is out"" />
    <selectTest key=""B"" />
    <testValue value=""0"" />
  </actions>
</testScript>", out path);

            HostProcedure procedure = new HostProcedure(path, folder);
            procedure.Run();

            Assert.Equal(TestFunctionStatus.Fail, procedure.GetTest("A").Status);
            Assert.Equal(1, procedure.GetTest("A").FailCount);
            // B was never selected, so its status stays None rather than Fail or Pending.
            Assert.Equal(TestFunctionStatus.None, procedure.GetTest("B").Status);
            Assert.Equal(TestFunctionStatus.Aborted, procedure.Status);
            Assert.Contains("A is out", procedure.AbortMessage);
        }

        [Fact]
        public void AScriptAddsAGroupAndATestThatThenRun()
        {
            string path;
            // newTest adds T1 to the group that newGroup just created, G2, which is where the
            // assertion looks for it.
            string folder = HostProcedure.WriteScript(@"<?xml version=""1.0""?>
<testScript key=""RIG5"">
  <groups>
    <group key=""G1"">
      <items>
        <item key=""A"" />
      </items>
    </group>
  </groups>
  <actions>
    <newGroup key=""G2"" title=""Added"" />
    <newTest key=""T1"" title=""Added test"" />
    <selectTest key=""T1"" />
    <setVar key=""v"" value=""7"" />
    <setResultFromVar key=""v"" input=""Decimal"" />
    <testValue value=""7"" />
  </actions>
</testScript>", out path);

            HostProcedure procedure = new HostProcedure(path, folder);
            List<string> added = new List<string>();
            procedure.TestNewGroup += delegate (TestGroup group) { added.Add(group.Key); };
            procedure.Run();

            // TestNewGroup fires only for groups added while running. G1, from the script's own
            // groups list, does not raise it.
            Assert.Equal(new[] { "G2" }, added.ToArray());
            Assert.Equal(TestFunctionStatus.Pass, procedure.Groups["G2"].Items["T1"].Status);
        }

        [Fact]
        public void AFunctionsVariablesStayInsideTheCall()
        {
            string path;
            // Inside F, inner is set from x, which keeps its default because the call passes no
            // inputs. outer is set in the function's scope, shadowing the caller's variable.
            string folder = HostProcedure.WriteScript(@"<?xml version=""1.0""?>
<testScript key=""RIG3"">
  <groups>
    <group key=""G1"">
      <items>
        <item key=""A"" />
      </items>
    </group>
  </groups>
  <functions>
    <function key=""F"">
      <inputs>
        <input key=""x"" value=""default"" />
      </inputs>
      <actions>
        <setVar key=""inner"" value=""{x}"" />
        <setVar key=""outer"" value=""changed"" />
      </actions>
    </function>
  </functions>
  <actions>
    <setVar key=""outer"" value=""kept"" />
    <call key=""F"" />
    <selectTest key=""A"" />
    <setResultFromVar key=""inner"" />
    <storeVar key=""outer"" />
  </actions>
</testScript>", out path);

            HostProcedure procedure = new HostProcedure(path, folder);
            procedure.Run();

            // The function's variables, and the ones it shadows, are gone after the call.
            Assert.Null(procedure.GetTest("A").ActualResultText);
            // storeVar after the call stores the caller's value, kept, not the function's value,
            // changed.
            Assert.Equal("kept", procedure.StoredVariables.First.Value.Value);
        }

        [Fact]
        public void AnIncludedScriptLendsItsFunctionsAndAMissingOneFailsTheLoad()
        {
            string path;
            string folder = HostProcedure.WriteScript(@"<?xml version=""1.0""?>
<testScript key=""RIG4"">
  <includes>
    <include>lib.xml</include>
  </includes>
  <groups>
    <group key=""G1"">
      <items>
        <item key=""A"" />
      </items>
    </group>
  </groups>
  <actions>
    <selectTest key=""A"" />
    <call key=""FROMLIB"" />
  </actions>
</testScript>", out path);
            // The include names lib.xml without a folder, and it is found beside the script even
            // though it is written after the main script.
            File.WriteAllText(Path.Combine(folder, "lib.xml"), @"<?xml version=""1.0""?>
<testScript key=""LIB"">
  <functions>
    <function key=""FROMLIB"">
      <actions>
        <setVar key=""v"" value=""from the library"" />
        <setResultFromVar key=""v"" />
      </actions>
    </function>
  </functions>
</testScript>");

            HostProcedure procedure = new HostProcedure(path, folder);
            procedure.Run();
            Assert.Equal("from the library", procedure.GetTest("A").ActualResultText);

            File.Delete(Path.Combine(folder, "lib.xml"));
            // Load resolves includes, so with the include gone it returns null instead of a script
            // that lacks FROMLIB.
            Assert.Null(TestScript.Load(path));
        }

        [Fact]
        public void AWhileLoopStopsAtItsTimeout()
        {
            string path;
            // The loop condition is always true, so only the 0.2 s timeout can end it.
            string folder = HostProcedure.WriteScript(@"<?xml version=""1.0""?>
<testScript key=""RIG9"">
  <groups>
    <group key=""G1"">
      <items>
        <item key=""A"" />
      </items>
    </group>
  </groups>
  <actions>
    <while value=""true"" timeout=""0.2"">
      <Do>
        <actions>
          <nop />
        </actions>
      </Do>
    </while>
    <selectTest key=""A"" />
    <setVar key=""v"" value=""1"" />
    <setResultFromVar key=""v"" input=""Decimal"" />
    <testValue value=""1"" />
  </actions>
</testScript>", out path);

            HostProcedure procedure = new HostProcedure(path, folder);
            // Run goes on a background thread, so a loop that ran past its timeout fails the Join
            // below instead of hanging the test process.
            System.Threading.Thread run = new System.Threading.Thread(() => procedure.Run());
            run.IsBackground = true;
            run.Start();

            Assert.True(run.Join(20000), "the while loop ran past its timeout");
            // A passing shows that the actions after the loop still run once the timeout has ended
            // it.
            Assert.Equal(TestFunctionStatus.Pass, procedure.GetTest("A").Status);
        }

        [Fact]
        public void ARerunThatKeepsInitializationDropsOnlyTheLaterEquipment()
        {
            string path;
            string folder = HostProcedure.WriteScript(RigScript, out path);
            HostProcedure procedure = new HostProcedure(path, folder);
            // Only PSU1 is created with true as the second argument. Clear(false, false) keeps it
            // and drops the two created with false.
            procedure.Equipment.AddLast(new EldaRix.Test.Equipment.TestEquipment("PSU1", true));
            procedure.Equipment.AddLast(new EldaRix.Test.Equipment.TestEquipment("DMM1", false));
            procedure.Equipment.AddLast(new EldaRix.Test.Equipment.TestEquipment("SCOPE1", false));

            procedure.Clear(false, false);

            Assert.Equal(new[] { "PSU1" }, procedure.Equipment.Select(e => e.Key).ToArray());
        }

        [Fact]
        public void ASentTableMarksItsItemDone()
        {
            string path;
            string folder = HostProcedure.WriteScript(@"<?xml version=""1.0""?>
<testScript key=""RIG11"">
  <groups>
    <group key=""G1"">
      <items>
        <item key=""A"" />
      </items>
    </group>
  </groups>
  <actions>
    <selectTest key=""A"" />
    <sendTable dev=""ECU"" key=""FUEL"" source=""fuel.bin"" />
  </actions>
</testScript>", out path);
            byte[] image = new byte[0x1000];
            // The fixed seed gives the same image on every run.
            new System.Random(6).NextBytes(image);
            File.WriteAllBytes(Path.Combine(folder, "fuel.bin"), image);

            Ec3Document template = Ec3Document.FromEC2(Path.Combine("Data", "EC", "940BC05A.ec2"));
            LoggingECUStandIn ecu = OnlineLoggerTests.NewECU(OnlineLoggerTests.WriteDisk());
            TestECUSystem device = new TestECUSystem("ECU") { System = OnlineLoggerTests.Connect(ecu, template).ECU, Template = template };
            HostProcedure procedure = new HostProcedure(path, folder);
            // The run starts by dropping all equipment, so the ECU joins once the run is under way.
            procedure.TestSelected += delegate (TestItem item) { procedure.Equipment.AddLast(device); };

            Assert.True(procedure.Run());
            Assert.Equal(TestFunctionStatus.Pass, procedure.GetTest("A").Status);
            uint address = template.UserInterface.GetUserItem("FUEL").DataItem.Address;
            // Only the first 8 bytes at FUEL's address are compared, at the same offset in
            // fuel.bin and in the ECU's data.
            Assert.Equal(image.Skip((int)address).Take(8), ecu.Data.Skip((int)address).Take(8));
        }

        private class FixedPSU : TestPowerSupplyUnit
        {
            public FixedPSU() : base("UNIT", false) { }
            /// <summary>
            /// Fixed readings of 12 V and 0.5 A per unit make the array sums exact.
            /// </summary>
            public override double GetMeasuredVoltage() { return 12.0; }
            public override double GetMeasuredCurrent() { return 0.5; }
        }

        [Fact]
        public void APSUArrayAddsSeriesVoltagesAndParallelCurrents()
        {
            var series = new TestPowerSupplyUnitArray("PSU", false, false);
            // The second argument selects parallel wiring. In series, voltages add (2 × 12 = 24 V)
            // and the current stays 0.5 A. In parallel, the voltage stays 12 V and currents add (2
            // × 0.5 = 1.0 A).
            var parallel = new TestPowerSupplyUnitArray("PSU", true, false);
            for (int n = 0; n < 2; n++)
            {
                series.AddPSU(new FixedPSU());
                parallel.AddPSU(new FixedPSU());
            }

            Assert.Equal(24.0, series.GetMeasuredVoltage(), 6);
            Assert.Equal(0.5, series.GetMeasuredCurrent(), 6);
            Assert.Equal(12.0, parallel.GetMeasuredVoltage(), 6);
            Assert.Equal(1.0, parallel.GetMeasuredCurrent(), 6);
        }

        [Fact]
        public void AnEAPSUThatIsNotOpenCloses()
        {
            var serial = new TestEAPS9500USBPowerSupply("PSU", false);
            // Close on a supply that was never opened must not throw, and it leaves IsOpen false.
            serial.Close();
            Assert.False(serial.IsOpen);
            var network = new TestEAPS9500NetworkPowerSupply("PSU", false);
            network.Close();
            Assert.False(network.IsOpen);
        }

        [Fact]
        public void ANetworkPSUThatFailsItsOpenHangsUp()
        {
            // The test plays a unit that answers each request with a byte that is no MODBUS reply,
            // so the identity and limit reads fail. The open connects, then each of the four
            // requests connects anew.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint for
            // Open.
            listener.Start();
            TcpClient last = null;
            Thread unit = new Thread(() =>
            {
                // Five accepts match the open's connection and the four requests. After them the
                // thread ends, so the Join below waits for all five.
                for (int n = 0; n < 5; n++)
                {
                    last = listener.AcceptTcpClient();
                    // A read of 0 bytes means the client has already hung up, so nothing is
                    // written back.
                    if (last.GetStream().Read(new byte[64], 0, 64) > 0)
                        last.GetStream().WriteByte(0);
                }
            });
            unit.IsBackground = true;
            unit.Start();
            try
            {
                var psu = new TestEAPS9500NetworkPowerSupply("PSU", false);
                Assert.False(psu.Open("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port));
                // Join bounds the wait and also ensures last holds the final accepted client
                // before it is inspected.
                Assert.True(unit.Join(10000));
                // Hung up at once, not when the collector gets to it: the unit's end turns
                // readable, with nothing to read.
                Assert.True(last.Client.Poll(100000, SelectMode.SelectRead));
                // Poll with 100000 µs waits up to 0.1 s. A socket that is readable with Available
                // at 0 means the other end has closed.
                Assert.Equal(0, last.Available);
            }
            finally
            {
                // Stopping the listener in finally frees the port even when an assertion fails.
                listener.Stop();
            }
        }
    }
}
