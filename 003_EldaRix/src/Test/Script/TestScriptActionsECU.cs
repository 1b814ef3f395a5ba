/*
 * Script steps that connect to, configure and command an ECU through the test procedure.
 * ConnectToECUBaseAction makes up to Retry + 1 connection attempts and then checks the result in
 * three steps: the system object was created, the device and system are present, and a template is
 * loaded. Its two subclasses assign Context and print a prefix before calling it, and the target
 * variant adds an index check once the connection is made. SendCommandAction finds a named command
 * in the device's template, sends its code and string, and can register the template's reset
 * command as a cleanup step through getCleanupAction and MatchesForCleanup.
 * SendCommandDirectAction sends a hex code and string given in the script without any template
 * lookup.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using EldaRix.Test;
using EldaRix.Test.Equipment;
using EldaRix.IO;
using System.IO;
using EldaRix.EC3;

namespace EldaRix.Test.Script
{
	// ==========================================================================
	// Action: Connect to control ECU

	public abstract class ConnectToECUBaseAction : TestScriptAction
	{
		[XmlAttribute("commstype")]
		public string varCommsType { get; set; }
		public ConnectToECUCommsType CommsType { get { return GetEnum<ConnectToECUCommsType>(varCommsType); } }

		[XmlAttribute("port")]
		public string varPortOrChannel { get; set; }
		public int PortOrChannel { get { return GetDec32(varPortOrChannel); } }

		/// <summary>
		/// canSpeed, template and interface are read from child elements, not attributes, so
		/// scripts must write them as nested elements.
		/// </summary>
		[XmlElement("canSpeed")]
		public string varCANSpeed { get; set; }
		/// <summary>
		/// Nullable, so the connect call can receive no CAN speed at all.
		/// </summary>
		public CANBaudRate? CANSpeed { get { return GetEnum<CANBaudRate>(varCANSpeed); } }

		[XmlElement("template")]
		public string varTemplateFilename { get; set; }
		public string TemplateFilename { get { return GetString(varTemplateFilename); } }

		[XmlAttribute("retry")]
		public string varRetry { get; set; }
		public int Retry { get { return GetDec32(varRetry); } }

		[XmlElement("interface")]
		public string varAllowInterface { get; set; }
		public bool AllowInterface { get { return GetBool(varAllowInterface); } }

		public override void Execute(TestContext context)
		{
			base.Execute(context);

			// Output details
			WriteLine(
				String.Format(
					"Key={0}, CommsType={1}, PortOrChannel={2}, CANSpeed={3}, Template={4}, RetryCount={5}",
					Device,
					CommsType.ToString(),
					PortOrChannel.ToString(),
					CANSpeed.ToString(),
					TemplateFilename,
					Retry.ToString()));

			// Attempt to connect to ECU
			TestECUSystem testECUSystem;
			// Retry counts extra attempts: with Retry = 2 there are three tries; each failure
			// decrements retriesLeft (2, 1, 0) and sleeps 500 ms only while attempts remain, so
			// the last failure ends the loop without a pause.
			int retriesLeft = Retry + 1;
            bool success = false;

            do
            {
                // The second-to-last argument is true only while the procedure is in its Init
                // phase.
                testECUSystem = Context.Procedure.ConnectToTestECUSystem(Device, CommsType, PortOrChannel, CANSpeed, TemplateFilename,
                    (Context.Phase == TestProcedurePhase.Init), AllowInterface);

                // An attempt succeeds only when the system object, its Device and its System all
                // exist; the template is not checked until after the loop.
                if (testECUSystem != null && 
                    testECUSystem.Device != null &&
                    testECUSystem.System != null)
                {
                    success = true;
                }

                if (!success)
                {
                    retriesLeft--;
                    if (retriesLeft > 0)
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                    // Printed after every failed attempt, including the last one, just before the
                    // failure exceptions below.
                    WriteLine("Retry required.");
                }
            } while (!success && retriesLeft > 0);
			
			// Check failures
			if (testECUSystem == null)
			{
				// These checks run in order, so a null system object is reported as a bad key,
				// comms type or template before any wiring or template message can appear.
				throw new TestScriptActionException(this, Context, String.Format("ConnectToECU Action: Couldn't not create interface for '{0}' ECU. Either the key, specified comms type or specified template is invalid.", Device));
			}
			if (testECUSystem.Device == null || testECUSystem.System == null)
			{
				throw new TestScriptActionException(this, Context, String.Format("Could not connect to '{0}' ECU, Comms type {1}, Port/channel {2}. Please check all hardware wiring and power-supply, then retry. If this is the ECU under test it is possible that it is malfunctioning.", Device, CommsType, PortOrChannel));
			}
			// A missing template fails the step even when the hardware connection itself
			// succeeded.
			if (testECUSystem.Template == null)
			{
				throw new TestScriptActionException(this, Context, String.Format("ConnectToECU Action: No valid template file for '{0}' ECU could be loaded. If you specified a particular template file, make sure the filename spelling is correct and the template is installed in the correct folder.", Device));
			}

			// A null serial number is logged as an empty string.
			string serialNumber = testECUSystem.System.GetLastSerialNumber();
			if (serialNumber == null)
			{
				serialNumber = "";
			}
			WriteLine(
				String.Format(
					"ecu: Id={0}, Template={1}, Serial#={2}",
					testECUSystem.CurrentIdentifier,
					testECUSystem.Template.Pathname,
					serialNumber));

			SetAsDone();
		}
	}

	// ==========================================================================
	// Action: Connect to control ECU

	[XmlType("connectToControlECU")]
	public class ConnectToControlECUAction : ConnectToECUBaseAction
	{
		public override void Execute(TestContext context)
		{
			// Context is assigned here because WriteOut runs before base.Execute.
			Context = context;
			WriteOut("connectToControlECU: ");

			base.Execute(context);
		}
	}

	// ==========================================================================
	// Action: Connect to target ECU

	[XmlType("connectToTargetECU")]
	public class ConnectToTargetECUAction : ConnectToECUBaseAction
	{
		[XmlElement("index")]
		public string varIndex { get; set; }
		public int? Index { get { return GetDec32(varIndex); } }

		public override void Execute(TestContext context)
		{
			Context = context;
			WriteOut("connectToTargetECU: ");

			base.Execute(context);

			// Index check
			if (Context.Procedure.NumberOfTargets > 1)
			{
				if (!Index.HasValue)
				{
					throw new TestScriptActionException(this, Context, "ConnectToTargetECU script error - You must specify the index of each target ECU for a procedure with more than one unit under test.");
				}
			}
		}
	}

	// ==========================================================================
	// Action: Disconnect

	[XmlType("disconnectECU")]
	public class DisconnectECUAction : TestScriptAction
	{
		/// <summary>
		/// A public field, not a property like the other attributes; XmlSerializer still fills it
		/// from the clear attribute.
		/// </summary>
		[XmlAttribute("clear")]
		public string varClear;
		public bool Clear { get { return GetBool(varClear); } }

		public override void Execute(TestContext context)
		{
			base.Execute(context);

			Context.Procedure.DisconnectECUSystem(Device, Clear);
		}
	}

	// ==========================================================================
	// Action: Load (but do not apply) a Template file from disk to an ECU

	[XmlType("openTemplate")]
	public class OpenTemplateAction : TestScriptAction
	{
		[XmlAttribute("path")]
		public string varPath { get; set; }
		public string Path { get { return GetString(varPath); } }

		public override void Execute(TestContext context)
		{
			base.Execute(context);

			// The script's path is resolved against the Templates folder before it reaches the
			// procedure.
			string pathname = Context.Folders.GetPath(TestFileType.Templates, Path);

			Context.Procedure.OpenTemplate(Device, pathname);
		}
	}

	// ==========================================================================
	// Action: Send command to ECU

	[XmlType("sendCommand")]
	public class SendCommandAction : TestScriptAction
	{
		[XmlAttribute("key")]
		public string varKey { get; set; }
		public string Key { get { return GetString(varKey); } }

		[XmlAttribute("noabort")]
		public string varNoAbort { get; set; }
		public bool NoAbort { get { return GetBool(varNoAbort); } }

		public SendCommandAction()
		{
			varNoAbort = "false";
		}

		public override void Execute(TestContext context)
		{
			base.Execute(context);

			// Get the structure from the template file
			TestECUSystem system = getdevicekeyasECU();
			if (system == null)
			{
				throw new TestScriptActionException(this, Context,"Device "+Device+" not found.");
			}
			// The command is found by Key among the commands in the device's template; a null
			// result means the key is unknown.
			Ec3CommandFunction commandfunction = getscriptcommand(system, Key);
			if (commandfunction == null)
			{
				throw new TestScriptActionException(this, Context,"Command "+Key+" not found.");
			}
			WriteLine(
				String.Format(
  					"sendCommand: Device={0}, Key={1}, Code=0x{2:X04}, String={3}",
	  				Device,
	  				Key,
	  				commandfunction.CommandCode,
	  				commandfunction.CommandString));
			if (system.System != null)
			{
				// Only the template's command code and command string are sent; the other
				// arguments are always zero.
				SystemResult result = system.System.SendCommandDirect(commandfunction.CommandCode, 0, commandfunction.CommandString, 0, 0);
			 	// With noabort set, a failed result is ignored and the step continues, including
			 	// cleanup registration.
			 	if (result != SystemResult.Success && NoAbort==false)
				{
					throw new TestScriptActionException(this, Context, string.Format("{0} -> {1}", commandfunction.Key, result.ToString()));
				}
				// Cleanup
				ManageCleanup();
			}
			else
			{
				throw new TestScriptActionException(this, Context, "No communication object available.");
			}
		}

		[XmlIgnore]
		override public bool ShouldCleanup
		{
			get { return true; } // we *may* have a cleanup action, we'll decide below
		}

		/// <summary>
		/// A cleanup exists only when the template gives this command a non-empty reset command,
		/// and that reset command must itself be found in the template or this throws.
		/// </summary>
		protected override TestScriptAction getCleanupAction()
		{
			// it's a command sent to an ECU: check if the reverse exists...
			TestECUSystem system = getdevicekeyasECU();
			if (system == null)
			{
				throw new TestScriptActionException(this, Context,"Device "+Device+" not found.");
			}
			Ec3CommandFunction commandfunction = getscriptcommand(system,Key);
			if (commandfunction == null)
			{
				throw new TestScriptActionException(this, Context,"Command "+Key+" not found.");
			}
			if (commandfunction.ResetCommand != null && commandfunction.ResetCommand!="")
			{
				// create the cleanup action
				Ec3CommandFunction resetcommandfunction = getscriptcommand(system,commandfunction.ResetCommand);
				if (resetcommandfunction == null)
				{
					throw new TestScriptActionException(this, Context,"Reverse Commmand "+commandfunction.ResetCommand+" not found.");
				}
				// MemberwiseClone keeps Device, NoAbort and the rest; only varKey is changed, so
				// the cleanup sends the reset command to the same ECU.
				SendCommandAction clone = this.MemberwiseClone() as SendCommandAction;
				clone.varKey=commandfunction.ResetCommand; // it's a command on the ecu
				return clone;
			}
			return null;
		}

		/// <summary>
		/// Overriding cleanup because of reset command from the template file
		/// </summary>
		override public bool MatchesForCleanup(TestScriptAction other)
		{
			if (!(other is SendCommandAction)) 
				return false;
			SendCommandAction o = other as SendCommandAction;
			// Keys match case-insensitively and Device must be equal, so "PumpOn" and "pumpon" on
			// the same device count as the same command.
			if (string.Compare(o.Key, this.Key, true) == 0 && o.Device == this.Device )
				return true;
			else
				return false;
		}
	}

	// ==========================================================================
	// Action: Send command to ECU

	[XmlType("sendCommandDirect")]
	public class SendCommandDirectAction : TestScriptAction
	{
		[XmlAttribute("code")]
		public string varCode { get; set; }
		/// <summary>
		/// The command code is converted through GetHexU16 into a ushort; there is no template
		/// lookup.
		/// </summary>
		public ushort Code { get { return GetHexU16(varCode); } }

		[XmlAttribute("string")]
		public string varCommand { get; set; }
		public string Command { get { return GetString(varCommand); } }

		[XmlAttribute("noabort")]
		public string varNoAbort { get; set; }
		public bool NoAbort { get { return GetBool(varNoAbort); } }

		public SendCommandDirectAction()
		{
			varNoAbort = "false";
		}

		public override void Execute(TestContext context)
		{
			base.Execute(context);

			// Get the structure from the template file
			TestECUSystem system = getdevicekeyasECU();
			if (system == null)
			{
				throw new TestScriptActionException(this, Context,"Device "+Device+" not found.");
			}
			// X04 prints the code as four hex digits, so 0x1A appears as 0x001A.
			WriteLine(
				String.Format(
  					"sendCommandDirect: Device={0}, Code=0x{1:X04}, String={2}",
	  				Device,
	  				Code,
	  				Command));
			if (system.System != null)
			{
			   SystemResult result = system.System.SendCommandDirect(Code, 0, Command, 0, 0);
			   // NoAbort behaves as in SendCommandAction: a failed result is logged only through
			   // the step's normal flow and does not stop the script.
			   if (result != SystemResult.Success && NoAbort==false)
			   {
                    throw new TestScriptActionException(this, Context, string.Format("0x{0:X04}:{1} -> {2}", Code, Command, result.ToString()));
				}
				// Cleanup
				ManageCleanup();
			}
			else
			{
				throw new TestScriptActionException(this, Context, "No communication object available.");
			}
		}
	}
}
