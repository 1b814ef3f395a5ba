/*
 * Script actions for oscilloscopes: connecting one scope, connecting several and naming them by
 * serial number, and setting up a channel or the trigger of a scope found by device name. The
 * array action relies on PostRead having given each ScopeId its parent action, because ScopeId
 * resolves its key and serial through that parent. The setup actions throw
 * TestScriptActionException when the scope is not defined or rejects the parameters.
 */
using System;
using System.Xml.Serialization;
using EldaRix.IO.Serial.TestEquipment;
using EldaRix.Collections;
using EldaRix.Test.Equipment;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// Connects the scope named by Device, of the given type, and throws when the procedure returns
    /// no equipment.
    /// </summary>
    [XmlType("connectScope")]
    public class ConnectScopeAction : TestScriptAction
    {
        [XmlAttribute("type")]
        public string varType { get; set; }
        public ScopeType Type
        {
            get
            {
                return GetEnum<ScopeType>(varType);
            }
        }

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            TestEquipment je = Context.Procedure.ConnectToScope(Device, Type, Context.Phase == TestProcedurePhase.Init);
            if (je == null)
            {
                throw new TestScriptActionException(this, context, "Failed to initialize the scope connection. Check scope is connected and is not in use in other software.");
            }
        }
    }

    /// <summary>
    /// One entry of the connectScopeArray Ids list, pairing a scope serial number with the alias to
    /// give that scope.
    /// </summary>
    public class ScopeId
    {
        [XmlAttribute("key")]
        public string varKey { get; set; }
        public string Key
        {
            get
            {
                // Reading Key or Serial before Parent is set throws a NullReferenceException,
                // since the value is resolved through the parent action.
                return Parent.GetString(varKey);
            }
        }

        [XmlAttribute("serial")]
        public string varSerial { get; set; }
        public string Serial
        {
            get
            {
                return Parent.GetString(varSerial);
            }
        }

        /// <summary>
        /// Not serialized; ConnectScopeArrayAction.PostRead fills it in.
        /// </summary>
        [XmlIgnore]
        public TestScriptAction Parent { get; set; }
    }

    /// <summary>
    /// Connects one scope for each entry in Ids, then adds to each connected scope the key of the
    /// entry whose serial matches the scope's own.
    /// </summary>
    [XmlType("connectScopeArray")]
    public class ConnectScopeArrayAction : TestScriptAction
    {
        [XmlArray("Ids")]
        [XmlArrayItem("Id")]
        public SerializableLinkedList<ScopeId> Ids;

        [XmlAttribute("type")]
        public string varType { get; set; }
        public ScopeType Type
        {
            get
            {
                return GetEnum<ScopeType>(varType);
            }
        }

        /// <summary>
        /// Each id gets this action as parent so its Key and Serial can be resolved during Execute.
        /// </summary>
        public override void PostRead(TestScript script)
        {
            base.PostRead(script);
            if (Ids == null) return;
            foreach (ScopeId id in Ids)
            {
                id.Parent = this;
            }
        }

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            if (Ids == null)
            {
                throw new TestScriptActionException(this, Context, "Must supply ids for array.");
            }
            if (Ids.Count < 1)
            {
                throw new TestScriptActionException(this, Context, "Must supply ids for array.");
            }

            // Scopes are connected under the names "_Scope_Array_0", "_Scope_Array_1" and so on,
            // one per id; a connection that does not yield a TestScopeUnit throws.
            for (int i = 0; i < Ids.Count; i++)
            {
                string dev_name = string.Format("_Scope_Array_{0}", i);
                TestScopeUnit tsu = Context.Procedure.ConnectToScope(dev_name, Type, (Context.Phase == TestProcedurePhase.Init)) as TestScopeUnit;
                if (tsu == null)
                {
                    throw new TestScriptActionException(this, Context, "Number of scopes does not match Id list for connectScopeArray.");
                }

                string serial = tsu.GetSerialNumber();
                ScopeId current_id = null;
                // The first id with a matching serial wins, so duplicate serials in the list give
                // later entries no scope.
                foreach (ScopeId id in Ids)
                {
                    if (id.Serial == serial)
                    {
                        current_id = id;
                        break;
                    }
                }
                if (current_id == null)
                {
                    throw new TestScriptActionException(this, Context, string.Format("No matching Id can be found for connected scope with serial {0}", serial));
                }
                // The key is added as an alias of the scope, alongside its generated device name.
                tsu.Aliases.AddLast(current_id.Key);
            }
        }
    }

    /// <summary>
    /// Configures one channel of the scope named by Device: on or off, DC coupling, volt range and
    /// scaling factor.
    /// </summary>
    [XmlType("setScopeChannel")]
    public class SetScopeChannelAction : TestScriptAction
    {
        [XmlAttribute("channel")]
        public string varChannel { get; set; }
        public Int32 Channel
        {
            get
            {
                return GetDec32(varChannel);
            }
        }

        [XmlAttribute("on")]
        public string varOn { get; set; }
        public bool On
        {
            get
            {
                return GetBool(varOn);
            }
        }

        [XmlAttribute("DC")]
        public string varDC { get; set; }
        public bool DCCoupling
        {
            get
            {
                return GetBool(varDC);
            }
        }

        [XmlAttribute("volts")]
        public string varVolts { get; set; }
        public double VoltRange
        {
            get
            {
                return GetDouble(varVolts);
            }
        }

        [XmlAttribute("scale")]
        public string varScalar { get; set; }
        public double VoltScalar
        {
            get
            {
                return GetDouble(varScalar);
            }
        }

        public override void Execute(TestContext context)
        {
            base.Execute(context);

            TestScopeUnit trd = Context.Procedure.GetTestEquipment<TestScopeUnit>(Device);
            if (trd == null)
            {
                throw new TestScriptActionException(this, Context, string.Format("Scope device {0} not defined.", Device));
            }

            // A false return from SetChannel means the scope rejected one or more of the given
            // values.
            if (!trd.SetChannel(Channel, On, DCCoupling, VoltRange, VoltScalar))
            {
                throw new TestScriptActionException(this, Context, string.Format("Could not setup the scope channel, one or more parameters for this action are invalid."));
            }
        }
    }

    /// <summary>
    /// Configures the trigger of the scope named by Device from a channel, a volt threshold, the
    /// fall flag, and the decimal delay and auto values.
    /// </summary>
    [XmlType("setScopeTrigger")]
    public class SetScopeTriggerAction : TestScriptAction
    {
        [XmlAttribute("channel")]
        public string varChannel { get; set; }
        public Int32 Channel
        {
            get
            {
                return GetDec32(varChannel);
            }
        }

        [XmlAttribute("on")]
        public string varOn { get; set; }
        public bool On
        {
            get
            {
                return GetBool(varOn);
            }
        }

        [XmlAttribute("trigger")]
        public string varVolts { get; set; }
        public double VoltThreshold
        {
            get
            {
                return GetDouble(varVolts);
            }
        }

        [XmlAttribute("fall")]
        public string varFall { get; set; }
        public bool Fall
        {
            get
            {
                return GetBool(varFall);
            }
        }

        [XmlAttribute("delay")]
        public string varDelay { get; set; }
        public Int32 Delay
        {
            get
            {
                return GetDec32(varDelay);
            }
        }

        [XmlAttribute("auto")]
        public string varAuto { get; set; }
        public Int32 Auto
        {
            get
            {
                return GetDec32(varAuto);
            }
        }

        public override void Execute(TestContext context)
        {
            base.Execute(context);
            
            TestScopeUnit trd = Context.Procedure.GetTestEquipment<TestScopeUnit>(Device);
            if (trd == null)
            {
                throw new TestScriptActionException(this, Context, string.Format("Scope device {0} not defined.", Device));
            }

            // A false return from SetTrigger means the scope rejected the parameters.
            if (!trd.SetTrigger(Channel, On, VoltThreshold, Fall, Delay, Auto))
            {
                throw new TestScriptActionException(this, Context, "Parameters for scope trigger setting incorrect.");
            }

        }
    }
}
