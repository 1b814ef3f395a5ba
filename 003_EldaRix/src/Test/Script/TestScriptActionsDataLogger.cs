using System;
using System.Xml.Serialization;

using EldaRix.IO;
using EldaRix.IO.CAN;
using EldaRix.Logging.Onboard;
using EldaRix.Test.Equipment;

namespace EldaRix.Test.Script
{
    [XmlType("attachECUDataLogger")]
    public class AttachECUDataLoggerAction : TestScriptAction
    {
        [XmlAttribute("loggertype")]
        public DataLoggerType LoggerType;

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            TestECUSystem ecu = this.getdevicekeyasECU();
            if (ecu == null)
            {
                throw new TestAbortException("Device " + this.Device + " not found.");
            }

            // Only Type-2 loggers can be attached. Type-1 and unknown values fail before any
            // logger is assigned.
            switch (this.LoggerType)
            {
                case DataLoggerType.Type1:
                    throw new TestScriptActionException(this, Context, "Type-1 Data Loggers are not currently supported by this software.");
                case DataLoggerType.Type2:
                    ecu.Logger = new Type2DataLogger();
                    break;
                default:
                    throw new TestScriptActionException(this, Context, "Cannot attach an unknown type of data-logger.");
            }

            if (!ecu.Logger.Create(ecu.System))
            {
                throw new TestScriptActionException(this, Context, "Failed to create and initialize data-logger management object for attachment to this ECU.");
            }
        }
    }

    [XmlType("detachECUDataLogger")]
    public class DetachECUDataLoggerAction : TestScriptAction
    {
        public override void Execute(TestContext context)
        {
            base.Execute(context);

            TestECUSystem ecu = this.getdevicekeyasECU();
            if (ecu == null)
            {
                throw new TestAbortException("Device " + this.Device + " not found.");
            }

            // Detaching when no logger is attached does nothing.
            if (ecu.Logger != null)
            {
                ecu.Logger.Reset();
                ecu.Logger = null;
            }
        }
    }

    [XmlType("startECUDataLogger")]
    public class StartECUDataLoggerAction : TestScriptAction
    {
        public override void Execute(TestContext context)
        {
            base.Execute(context);

            TestECUSystem ecu = this.getdevicekeyasECU();
            if (ecu == null)
            {
                throw new TestAbortException("Device " + this.Device + " not found.");
            }

            SystemResult result = ecu.System.StartLogging();
            if (result != SystemResult.Success)
            {
                throw new TestScriptActionException(this, Context, string.Format("Failed to start on-board logger with result {0}", result.ToString()));
            }

            // Registers a stop action so the logger is stopped during cleanup.
            this.ManageCleanup();
        }

        [XmlIgnore]
        public override bool ShouldCleanup
        {
            get
            {
                return true;
            }
        }

        protected override TestScriptAction getCleanupAction()
        {
            return new StopECUDataLoggerAction { varDevice = this.Device };
        }

        /// <summary>
        /// Each successful start adds its own cleanup stop.
        /// </summary>
        public override bool MatchesForCleanup(TestScriptAction other)
        {
            // If one start succeeded, it doesn't matter how many starts, they all need to stop later
            return false;
        }
    }

    [XmlType("stopECUDataLogger")]
    public class StopECUDataLoggerAction : TestScriptAction
    {
        public override void Execute(TestContext context)
        {
            base.Execute(context);

            TestECUSystem ecu = this.getdevicekeyasECU();
            if (ecu == null)
            {
                throw new TestAbortException("Device " + this.Device + " not found.");
            }

            SystemResult result = ecu.System.StopLogging();
            if (result != SystemResult.Success)
            {
                throw new TestScriptActionException(this, Context, string.Format("Failed to stop on-board logger with result {0}", result.ToString()));
            }

            this.ManageCleanup();
        }

        /// <summary>
        /// Stops on the same device count as duplicates for cleanup.
        /// </summary>
        public override bool MatchesForCleanup(TestScriptAction other)
        {
            if (!(other is StopECUDataLoggerAction))
            {
                return false;
            }

            if (other.Device == this.Device)
            {
                return true;
            }

            return false;
        }
    }

    [XmlType("startErasingECUDataLogger")]
    public class StartErasingECUDataLoggerAction : TestScriptAction
    {
        public override void Execute(TestContext context)
        {
            base.Execute(context);

            TestECUSystem ecu = this.getdevicekeyasECU();
            if (ecu == null)
            {
                throw new TestAbortException("Device " + this.Device + " not found.");
            }

            // This only starts the erase. CompleteErasingECUDataLoggerAction waits for it to
            // finish.
            SystemResult result = ecu.System.ClearLogging();
            if (result != SystemResult.Success)
            {
                throw new TestScriptActionException(this, Context, string.Format("Failed to start erasing on-board logger with result {0}", result.ToString()));
            }
        }
    }

    [XmlType("completeErasingECUDataLogger")]
    public class CompleteErasingECUDataLoggerAction : TestScriptAction
    {
        [XmlAttribute("timeout")]
        public int Timeout { get; set; }

        /// <summary>
        /// Waits for an erase started earlier to finish. It records Passed or Failed on the test
        /// instead of throwing on timeout.
        /// </summary>
        public override void Execute(TestContext context)
        {
            base.Execute(context);

            TestECUSystem ecu = this.getdevicekeyasECU();
            if (ecu == null)
            {
                throw new TestAbortException("Device " + this.Device + " not found.");
            }

            SystemResult result;
            byte loggerType, storageType, nSessionHdrBlocks, nFeatures, protectControl, overwriteMode;
            uint memorySize;
            ushort blockSize;
            result = ecu.System.GetDataLoggerProperties(out loggerType, out memorySize, out storageType, out nSessionHdrBlocks, out nFeatures, out protectControl, out blockSize);
            if (result != SystemResult.Success)
            {
                throw new TestScriptActionException(this, Context, string.Format("Failed to read data-logger properties for on-board logger with result {0}", result.ToString()));
            }

            // The status code below is decoded with the Type-2 rules, so any other logger type is
            // rejected before polling.
            if (loggerType != 153)
            {
                throw new TestScriptActionException(this, Context, string.Format("Cannot check status of unknown on-board logger type {0}", loggerType));
            }

            DataLoggerStatus eraseStatus;
            uint bytesRemaining, timeRemaining;
            string status = "Completing ECU Data-Logger Erase...";
            DateTime start = DateTime.Now;
            TimeSpan elapsed;

            Context.Procedure.SetProgress(status, 0, this.Timeout);

            do
            {
                result = ecu.System.GetLoggingSystemStatus(out overwriteMode, out bytesRemaining, out timeRemaining);
                if (result != SystemResult.Success)
                {
                    throw new TestScriptActionException(this, Context, string.Format("Failed to read data-logger status for on-board logger with result {0}", result.ToString()));
                }

                eraseStatus = Type2DataLogger.GetGeneralStatusFromType2Code(overwriteMode);
                // Idle means the erase finished. Any status other than Erasing also ends the wait,
                // but it is recorded as a failure below.
                if (eraseStatus == DataLoggerStatus.Idle)
                {
                    Context.Procedure.SetProgress(status, this.Timeout, this.Timeout);
                    break;
                }
                else if (eraseStatus != DataLoggerStatus.Erasing)
                {
                    break;
                }

                System.Threading.Thread.Sleep(500);
                elapsed = DateTime.Now - start;
                Context.Procedure.SetProgress(status, this.Timeout, (int)elapsed.TotalMilliseconds);
            } while (eraseStatus == DataLoggerStatus.Erasing && elapsed.TotalMilliseconds <= this.Timeout);

            // A timeout while still erasing leaves eraseStatus as Erasing, which marks the test
            // Failed.
            Context.Procedure.SetCurrentTestStatus(eraseStatus == DataLoggerStatus.Idle ? TestFunctionStatus.Pass : TestFunctionStatus.Fail);
        }
    }

    [XmlType("loadECULoggerSessionHeaders")]
    public class LoadECULoggerSessionHeadersAction : TestScriptAction
    {
        public override void Execute(TestContext context)
        {
            base.Execute(context);

            TestECUSystem ecu = this.getdevicekeyasECU();
            if (ecu == null)
            {
                throw new TestAbortException("Device " + this.Device + " not found.");
            }

            // Logged data needs an attached logger object, so attachECUDataLogger must run earlier
            // in the script.
            if (ecu.Logger == null)
            {
                throw new TestScriptActionException(this, Context, "No logger attached, you must call attachECUDataLogger first.");
            }

            Context.Procedure.LoadLoggerMemoryUsage(ecu);
        }
    }

    [XmlType("loadECULoggedDataFastCAN")]
    public class LoadECULoggedDataFastCANAction : TestScriptAction
    {
        /// <summary>
        /// The defaults apply when the script omits these attributes: all sessions, at 1000 kbps.
        /// </summary>
        public LoadECULoggedDataFastCANAction()
        {
            this.LastSessionOnly = false;
            this.Speed = CANBaudRate.At1000kbps;
        }

        [XmlAttribute("lastsessiononly")]
        public bool LastSessionOnly { get; set; }
        [XmlAttribute("speed")]
        public CANBaudRate Speed { get; set; }

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            TestECUSystem ecu = this.getdevicekeyasECU();
            if (ecu == null)
            {
                throw new TestAbortException("Device " + this.Device + " not found.");
            }

            if (ecu.Logger == null)
            {
                throw new TestScriptActionException(this, Context, "No logger attached, you must call attachECUDataLogger first.");
            }

            // The data stays in the attached logger: no raw or CSV files are written. The read
            // timings are the defaults of the session-data actions.
            Context.Procedure.LoadLoggedDataOverFastCAN(ecu, this.LastSessionOnly, this.Speed, null, null, null, 0, 2500, null);
        }
    }
}
