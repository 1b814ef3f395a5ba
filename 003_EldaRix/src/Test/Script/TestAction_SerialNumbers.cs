using System;
using System.Collections.Generic;
using System.Threading;
using EldaRix.Collections;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// Add target serial number to list of unit identifiers based on variable item with integer value.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute("addTargetSerialNumberFromVar")]
    public class AddTargetSerialNumnberFromVar : TestScriptAction
    {
        /// <summary>
        /// Values are 64-bit, but the number is parsed as a 32-bit int before it is compared.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("min")]
        public string varMinimum { get; set; }
        /// <summary>
        /// Minimum allowed serial number. Enforced.
        /// </summary>
        public Int64 Minimum { get { return GetDec64(varMinimum); } }
        [System.Xml.Serialization.XmlAttribute("max")]
        public string varMaximum { get; set; }
        /// <summary>
        /// Maximum allowed serial number. Enforced.
        /// </summary>
        public Int64 Maximum { get { return GetDec64(varMaximum); } }
        [System.Xml.Serialization.XmlAttribute("key")]
        public string varKey { get; set; }
        /// <summary>
        /// Variable key to lookup serial number in.
        /// </summary>
        public string Key { get { return GetString(varKey); } }

        /// <summary>
        /// Accepts the value only when it parses as an int, lies within Minimum to Maximum, and
        /// AddTargetSerialNumber does not report it as a duplicate.
        /// </summary>
        public override void Execute(TestContext context)
        {
            base.Execute(context);
            string text = Context.GetValue(Key);
            int? n = StringUtility.ToInt32OrNull(text);
            if (!n.HasValue)
            {
                throw new TestScriptActionException(this, this.Context,
                    String.Format("Serial number in variable {0} was not a valid number.", Key));
            }
            if (n < Minimum || n > Maximum)
            {
                throw new TestScriptActionException(this, this.Context,
                    String.Format("Serial number in variable {0} falls outside of valid range {1} to {2}.", Key, Minimum, Maximum));
            }
            if (!Context.Procedure.AddTargetSerialNumber((int)n, Device))
            {
                throw new TestScriptActionException(this, this.Context,
                    String.Format("Duplicate serial number from variable {0}.", Key));
            }
            SetResult(n.Value);
        }
    }


    /// <summary>
    /// Ask the user for the number of targets they are testing with. This action is only valid BEFORE the targets are attached and connected.
    /// If inconsistent/insufficient targets are connected when the testing starts it may cause problems.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute("askUserForNumberOfTargets")]
    public class AskUserForNumberOfTargetsAction : TestScriptAction
    {
        [System.Xml.Serialization.XmlAttribute("min")]
        public string varMinimum { get; set; }
        /// <summary>
        /// Minimum number of targets to allow user to select.
        /// </summary>
        public int Minimum
        {
            get { return GetDec32(varMinimum); }
        }
        [System.Xml.Serialization.XmlAttribute("max")]
        public string varMaximum { get; set; }
        /// <summary>
        /// Maximum number of targets to allow user to select.
        /// </summary>
        public int Maximum
        {
            get { return GetDec32(varMaximum); }
        }
        [System.Xml.Serialization.XmlAttribute("message")]
        public string varMessage { get; set; }
        /// <summary>
        /// Message to display in UI dialog box when asking.
        /// </summary>
        public string Message
        {
            get { return GetString(varMessage); }
        }

        /// <summary>
        /// A returned value below Minimum is treated as cancel or no answer. Values above Maximum
        /// are not checked here.
        /// </summary>
        public override void Execute(TestContext context)
        {
            base.Execute(context);

            if (Context.Procedure.GetIntegerFromUser == null)
            {
                throw new TestScriptActionException(this, this.Context,
                    "Ask User action called on a test procedure that has no user interface delegate assigned. This is a bug in the PC software.");
            }

            // The chosen count is stored into NumberOfTargets, which is used later when the
            // per-unit dialogs run.
            int result = Context.Procedure.GetIntegerFromUser(Message, Minimum, Maximum, null);
            if (result < Minimum)
            {
                throw new TestScriptActionException(this, this.Context,
                    "Asked user for number of units under test but no valid answer returned. Cannot continue with test.");
            }

            // This is the main part of the action - instruct the test procedure of the desired number of targets.
            Context.Procedure.NumberOfTargets = result;
        }
    }


    /// <summary>
    /// Used by serial number collection action.
    /// </summary>
    [System.Xml.Serialization.XmlRootAttribute("SerialNumberDeviceAssociation")]
    public class SerialNumberDeviceAssociation
    {
        /// <summary>
        /// Parent action for TestScriptAction tags.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public TestScriptAction Parent { get; set; }

        /// <summary>
        /// Both properties resolve through Parent, so PostRead must have set Parent before either
        /// is read.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("dev")]
        public string varDevice { get; set; }
        /// <summary>
        /// Device to associate serial number against. Added directly to each target's serial number when this is collected.
        /// </summary>
        public string Device { get { return Parent.GetString(varDevice); } }
        [System.Xml.Serialization.XmlAttribute("key")]
        public string varKey { get; set; }
        /// <summary>
        /// Set this variable to the serial number when it is collected.
        /// </summary>
        public string Key { get { return Parent.GetString(varKey); } }
    }


    /// <summary>
    /// Ask the user for the serial/manual id number for every configured target, one dialog box per target.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute("askUserForAllTargetSerialNumbers")]
    public class AskUserForAllTargetSerialNumbersAction : TestScriptAction
    {
        [System.Xml.Serialization.XmlAttribute("min")]
        public string varMinimum { get; set; }
        /// <summary>
        /// Minimum number to allow user to select.
        /// </summary>
        public int Minimum
        {
            get { return GetDec32(varMinimum); }
        }
        [System.Xml.Serialization.XmlAttribute("max")]
        public string varMaximum { get; set; }
        /// <summary>
        /// Maximum number to allow user to select.
        /// </summary>
        public int Maximum
        {
            get { return GetDec32(varMaximum); }
        }
        [System.Xml.Serialization.XmlAttribute("message")]
        public string varMessage { get; set; }
        /// <summary>
        /// Message to display in UI dialog box when asking.
        /// </summary>
        public string Message
        {
            get { return GetString(varMessage); }
        }

        /// <summary>
        /// Optional device and variable key associations to setup.
        /// </summary>
        [System.Xml.Serialization.XmlArray("Devices")]
        [System.Xml.Serialization.XmlArrayItem("Device")]
        public SerializableLinkedList<SerialNumberDeviceAssociation> Devices { get; set; }

        public AskUserForAllTargetSerialNumbersAction()
            : base()
        {
            Devices = new SerializableLinkedList<SerialNumberDeviceAssociation>();
        }

        /// <summary>
        /// Links each association back to this action after XML loading, because Parent is not
        /// serialized.
        /// </summary>
        public override void PostRead(TestScript script)
        {
            base.PostRead(script);
            foreach (SerialNumberDeviceAssociation sn in Devices)
            {
                sn.Parent = this;
            }
        }

        /// <summary>
        /// Asks once per unit. Units are paired with the Devices entries in order. When no entry is
        /// left for a unit, the value goes into UnitManualIdNumbers, where duplicates are rejected.
        /// Values paired with a device go to AddTargetSerialNumber and the variable store instead.
        /// </summary>
        public override void Execute(TestContext context)
        {
            base.Execute(context);

            if (Context.Procedure.GetIntegerFromUser == null)
            {
                throw new TestScriptActionException(this, this.Context,
                    "Ask User action called on a test procedure that has no user interface delegate assigned. This is a bug in the PC software.");
            }

            LinkedListNode<SerialNumberDeviceAssociation> node = (Devices != null ? (Devices.First) : null);
            // The list is cleared first, so values from an earlier run are not treated as
            // duplicates.
            Context.Procedure.UnitManualIdNumbers.Clear();
            for (int i = 0; i < Context.Procedure.NumberOfTargets; i++)
            {
                string prompt = String.Format("For Unit {0} of {1}: {2}", i + 1, Context.Procedure.NumberOfTargets, Message);
                int result = Context.Procedure.GetIntegerFromUser(prompt, Minimum, Maximum, null);
                if (result < Minimum)
                {
                    throw new TestScriptActionException(this, this.Context,
                        "Asked user for serial/identification number of unit under test but no valid answer returned. Cannot continue with test.");
                }
                if (node == null)
                {
                    if (Context.Procedure.UnitManualIdNumbers.Contains(result))
                    {
                        throw new TestScriptActionException(this, this.Context,
                            "A duplicate serial/id number has been entered for a multi-unit test. The serial/id numbers must be unique.");
                    }
                    Context.Procedure.UnitManualIdNumbers.Add(result);
                }
                else
                {
                    Context.Procedure.AddTargetSerialNumber(result, node.Value.Device);
                    Context.SetValue(node.Value.Key, result.ToString());
                }
                Thread.Sleep(250);  // To create a significant delay between serial number dialog boxes.
                if (node != null)
                {
                    node = node.Next;
                }
            }
        }
    }


    /// <summary>
    /// Ask user for purchase order number. This must be present to proceed with the test otherwise an error is recorded.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute("askUserForPurchaseOrder")]
    public class AskUserForPurchaseOrderAction : TestScriptAction
    {
        [System.Xml.Serialization.XmlAttribute("message")]
        public string varMessage { get; set; }
        public string Message { get { return GetString(varMessage); } }

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            if (Context.Procedure.GetIntegerFromUser == null)
            {
                throw new TestScriptActionException(this, this.Context,
                    "Ask User action called on a test procedure that has no user interface delegate assigned. This is a bug in the PC software.");
            }

            // No complex validation available at this level - this action enforces that the purchase order number
            // is present and valid by asking the user for it.
            int? start = null;
            // The current purchase order is offered as the starting value only when one is already
            // set.
            if (Context.Procedure.PurchaseOrderNumber > 0)
            {
                start = Context.Procedure.PurchaseOrderNumber;
            }

            // The dialog allows up to 999999, while SetPurchaseOrderAction only accepts up to
            // 99999.
            int result = Context.Procedure.GetIntegerFromUser(Message, 1, 999999, start);
            if (result < 1 || result > 999999)
            {
                throw new TestScriptActionException(this, this.Context,
                    "Asked user for purchase order number but no valid answer returned. Cannot continue with test.");
            }
            Context.Procedure.PurchaseOrderNumber = result;
        }
    }


    /// <summary>
    /// Set the purchase order number of the test procedure.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute("setPurchaseOrder")]
    public class SetPurchaseOrderAction : TestScriptAction
    {
        [System.Xml.Serialization.XmlAttribute("value")]
        public string varValue { get; set; }

        public int Value { get { return GetDec32(varValue); } }

        public override void Execute(TestContext context)
        {
            // Basic sanity checking - never accept a purchase order number outside these bounds.
            base.Execute(context);
            // The accepted range is 1 to 99999.
            if (Value < 1 || Value > 99999)
            {
                throw new TestScriptActionException(this, this.Context,
                    "Purchase order set must be from 1 to 99999.");
            }

            Context.Procedure.PurchaseOrderNumber = Value;
        }
    }
}
