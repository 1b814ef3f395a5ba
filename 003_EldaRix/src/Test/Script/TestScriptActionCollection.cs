/*
 * Defines the shared base for script elements that carry an ordered list of actions, and the XML
 * mapping that turns each action element into a concrete action object. After a script is read,
 * PostRead walks the list and hands the owning script to each action in turn.
 * TestScriptActionCollection adds Execute, which runs the same list in order against one
 * TestContext. Both walks use the single Actions list, so list order is both the order in which
 * PostRead reaches actions and the order in which they run.
 */
using EldaRix.Collections;
using System;
using System.Xml.Serialization;

namespace EldaRix.Test.Script
{
    /// <summary>
    /// XmlSerializer only knows the derived types named here when a member is declared as this base
    /// type. With these four listed, it can write or read an xsi:type attribute that picks
    /// TestScriptGroup, TestScriptItem, TestScriptActionCollection or TestScript. A new concrete
    /// subclass must be added to this list, or the serializer will not recognise it where the base
    /// type is expected.
    /// </summary>
    [XmlInclude(typeof(TestScriptGroup))]
    [XmlInclude(typeof(TestScriptItem))]
    [XmlInclude(typeof(TestScriptActionCollection))]
    [XmlInclude(typeof(TestScript))]
    public abstract class TestScriptExecutableElement : IStringKeyedObject
    {
        public event IStringKeyedObjectKeyChangeHandler KeyChanged;

        /// <summary>
        /// Written as the "key" attribute of the element instead of a child element. It is a plain
        /// auto-property, so nothing in this class checks its value, including empty, null or
        /// duplicate keys.
        /// </summary>
        [XmlAttribute("key")]
        public string Key { get; set; }
        /// <summary>
        /// The actions are stored under an "actions" wrapper element. Each XmlArrayItem below maps
        /// one concrete TestScriptAction subclass to a child element. No ElementName is given, so
        /// the element name is the type's own name, spelled exactly as declared. When writing, the
        /// runtime type of each item picks its element name. When reading, the element name picks
        /// the type to construct. An action class missing from this list cannot be written or read
        /// here, so a new action type needs its own entry. Because names come from the types,
        /// renaming an action class also changes the XML it reads and writes.
        /// </summary>
        [XmlArray("actions")]
        [XmlArrayItem(Type = typeof(SetAceLinkHighRateMessageAction))]
        [XmlArrayItem(Type = typeof(AlertAction))]
        [XmlArrayItem(Type = typeof(LoadSDLoggerUsageDataAction))]
        [XmlArrayItem(Type = typeof(StoreVarAction))]
        [XmlArrayItem(Type = typeof(TestRealtimeClockAgainstCurrentUTCAction))]
        [XmlArrayItem(Type = typeof(GetECUTemplateFileAction))]
        [XmlArrayItem(Type = typeof(TestVarAction))]
        [XmlArrayItem(Type = typeof(AbortOnFailureAction))]
        [XmlArrayItem(Type = typeof(WaitAction))]
        [XmlArrayItem(Type = typeof(SelectTestAction))]
        [XmlArrayItem(Type = typeof(TestValueAction))]
        [XmlArrayItem(Type = typeof(TestDecimalValueAction))]
        [XmlArrayItem(Type = typeof(TestRangeAction))]
        [XmlArrayItem(Type = typeof(TestDecimalRangeAction))]
        [XmlArrayItem(Type = typeof(TestMarginAction))]
        [XmlArrayItem(Type = typeof(SendAnalogTestCommandAction))]
        [XmlArrayItem(Type = typeof(TestTextValueAction))]
        [XmlArrayItem(Type = typeof(TestMarginFromPreviousAction))]
        [XmlArrayItem(Type = typeof(TestBitSetAction))]
        [XmlArrayItem(Type = typeof(TestBitClearAction))]
        [XmlArrayItem(Type = typeof(TestECUHardwareIdAction))]
        [XmlArrayItem(Type = typeof(TestECUHardwareIdEitherAction))]
        [XmlArrayItem(Type = typeof(SendCommandAction))]
        [XmlArrayItem(Type = typeof(ReadChannelAction))]
        [XmlArrayItem(Type = typeof(WaitForChannelInRangeAction))]
        [XmlArrayItem(Type = typeof(WaitForChannelOffsetFromPreviousAction))]
        [XmlArrayItem(Type = typeof(RetrieveLastIdentifierAction))]
        [XmlArrayItem(Type = typeof(SendTableAction))]
        [XmlArrayItem(Type = typeof(SendDataFileAction))]
        [XmlArrayItem(Type = typeof(SendCodeAction))]
        [XmlArrayItem(Type = typeof(SendBoxFileAction))]
        [XmlArrayItem(Type = typeof(SendTableValuesAction))]
        [XmlArrayItem(Type = typeof(SendValueAction))]
        [XmlArrayItem(Type = typeof(UnlockProtectedMemoryAction))]
        [XmlArrayItem(Type = typeof(LockProtectedMemoryAction))]
        [XmlArrayItem(Type = typeof(AttachECUDataLoggerAction))]
        [XmlArrayItem(Type = typeof(DetachECUDataLoggerAction))]
        [XmlArrayItem(Type = typeof(StartECUDataLoggerAction))]
        [XmlArrayItem(Type = typeof(StopECUDataLoggerAction))]
        [XmlArrayItem(Type = typeof(StartErasingECUDataLoggerAction))]
        [XmlArrayItem(Type = typeof(CompleteErasingECUDataLoggerAction))]
        [XmlArrayItem(Type = typeof(LoadECULoggerSessionHeadersAction))]
        [XmlArrayItem(Type = typeof(LoadECULoggedDataFastCANAction))]
        [XmlArrayItem(Type = typeof(SetAceLinkLowRateMessageAction))]
        [XmlArrayItem(Type = typeof(SetAceLinkAsynchronousMessageAction))]
        [XmlArrayItem(Type = typeof(GetAceLinkIncomingMessageValueAction))]
        [XmlArrayItem(Type = typeof(StartAceLinkSimulatorAction))]
        [XmlArrayItem(Type = typeof(StopAceLinkSimulatorAction))]
        [XmlArrayItem(Type = typeof(SendAceLinkAsynchronousMessageAction))]
        [XmlArrayItem(Type = typeof(GetAceLinkTotalIncomingMessageCountAction))]
        [XmlArrayItem(Type = typeof(GetAceLinkGoodIncomingMessageCountAction))]
        [XmlArrayItem(Type = typeof(GetAceLinkBadIncomingMessageCountAction))]
        [XmlArrayItem(Type = typeof(AskUserForNumberOfTargetsAction))]
        [XmlArrayItem(Type = typeof(AskUserForAllTargetSerialNumbersAction))]
        [XmlArrayItem(Type = typeof(AskUserForPurchaseOrderAction))]
        [XmlArrayItem(Type = typeof(SetPurchaseOrderAction))]
        [XmlArrayItem(Type = typeof(ConnectToControlECUAction))]
        [XmlArrayItem(Type = typeof(ConnectToTargetECUAction))]
        [XmlArrayItem(Type = typeof(GetECUBillOfMaterialsAction))]
        [XmlArrayItem(Type = typeof(GetECUIdentifierAction))]
        [XmlArrayItem(Type = typeof(GetECUSerialNumberAction))]
        [XmlArrayItem(Type = typeof(SetECUBillOfMaterialsAction))]
        [XmlArrayItem(Type = typeof(SetECUSerialNumberAction))]
        [XmlArrayItem(Type = typeof(SetECUSerialNumberFromCounterFileAction))]
        [XmlArrayItem(Type = typeof(SetIfUnallocatedSerialNumberFromServerAction))]
        [XmlArrayItem(Type = typeof(SetIfUnallocatedSerialNumberFromPreAllocListAction))]
        [XmlArrayItem(Type = typeof(SetRealtimeClockAction))]
        [XmlArrayItem(Type = typeof(SetRealtimeClockCurrentUTCAction))]
        [XmlArrayItem(Type = typeof(ConnectPSUAction))]
        [XmlArrayItem(Type = typeof(SetPSUOnOffAction))]
        [XmlArrayItem(Type = typeof(SetPSUVoltageAction))]
        [XmlArrayItem(Type = typeof(SetPSUCurrentLimitAction))]
        [XmlArrayItem(Type = typeof(GetPSUMeasuredVoltageAction))]
        [XmlArrayItem(Type = typeof(GetPSUMeasuredCurrentAction))]
        [XmlArrayItem(Type = typeof(DoSTM32LinkBootProcedureAction))]
        [XmlArrayItem(Type = typeof(BootXC2000CANTargetAction))]
        [XmlArrayItem(Type = typeof(BootSerialTargetAction))]
        [XmlArrayItem(Type = typeof(ShowUserMessageAction))]
        [XmlArrayItem(Type = typeof(IfMinTargetCountAction))]
        [XmlArrayItem(Type = typeof(ConnectToDebugTargetAction))]
        [XmlArrayItem(Type = typeof(DebugLoadTargetObjectFileAction))]
        [XmlArrayItem(Type = typeof(DebugResetTargetAction))]
        [XmlArrayItem(Type = typeof(DebugRunTargetAction))]
        [XmlArrayItem(Type = typeof(DebugStopTargetAction))]
        [XmlArrayItem(Type = typeof(DebugEraseXC2000SectorAction))]
        [XmlArrayItem(Type = typeof(DebugEraseXC2000PageAction))]
        [XmlArrayItem(Type = typeof(DebugWriteXC2000CodeFromHexFileAction))]
        [XmlArrayItem(Type = typeof(DebugWriteXC2000CodeFromObjectFileAction))]
        [XmlArrayItem(Type = typeof(DebugReadDataToFileAction))]
        [XmlArrayItem(Type = typeof(DebugReadByteAction))]
        [XmlArrayItem(Type = typeof(DebugRead16BitDataAction))]
        [XmlArrayItem(Type = typeof(DebugRead32BitDataAction))]
        [XmlArrayItem(Type = typeof(DebugReadASCIIAction))]
        [XmlArrayItem(Type = typeof(DebugSetCodeBreakpointAction))]
        [XmlArrayItem(Type = typeof(DebugRemoveCodeBreakpointAction))]
        [XmlArrayItem(Type = typeof(DebugRemoveAllCodeBreakpointsAction))]
        [XmlArrayItem(Type = typeof(DebugWaitForBreakpointAction))]
        [XmlArrayItem(Type = typeof(TestHexValueAction))]
        [XmlArrayItem(Type = typeof(TestHexMarginAction))]
        [XmlArrayItem(Type = typeof(TestHexRangeAction))]
        [XmlArrayItem(Type = typeof(DebugRVSUpdateCoverageReportAction))]
        [XmlArrayItem(Type = typeof(DoExternalProcessAction))]
        [XmlArrayItem(Type = typeof(SetUseCommsSecurityCodeAction))]
        [XmlArrayItem(Type = typeof(CompareToPreviousAction))]
        [XmlArrayItem(Type = typeof(OBMENIXSetInjectorCodeAction))]
		[XmlArrayItem(Type = typeof(AddEquipmentAliasAction))]
		[XmlArrayItem(Type = typeof(StoreSerialNumberFromCurrentTestAction))]
        [XmlArrayItem(Type = typeof(LoadHexFileBufferAction))]
        [XmlArrayItem(Type = typeof(CalculateHexBufferCRCAction))]
        [XmlArrayItem(Type = typeof(MergeHexFileIntoBufferAction))]
        [XmlArrayItem(Type = typeof(SaveHexFileBufferAction))]
        [XmlArrayItem(Type = typeof(SetVarAction))]
        [XmlArrayItem(Type = typeof(FileDeleteAction))]
        [XmlArrayItem(Type = typeof(FileCopyAction))]
        [XmlArrayItem(Type = typeof(FileCalcSHA256Action))]
        [XmlArrayItem(Type = typeof(CallAction))]
        [XmlArrayItem(Type = typeof(LoopAction))]
        [XmlArrayItem(Type = typeof(TestDecimalMarginAction))]
        [XmlArrayItem(Type = typeof(FileSelectAction))]
        [XmlArrayItem(Type = typeof(GetECUIdFromFilenameAction))]
        [XmlArrayItem(Type = typeof(FileCreateDirAction))]
        [XmlArrayItem(Type = typeof(IfAction))]
        [XmlArrayItem(Type = typeof(NewGroupAction))]
        [XmlArrayItem(Type = typeof(NewTestAction))]
        [XmlArrayItem(Type = typeof(SetExpectedResultAction))]
        [XmlArrayItem(Type = typeof(SetVarFromResultAction))]
        [XmlArrayItem(Type = typeof(SetVarPassStatusAction))]
        [XmlArrayItem(Type = typeof(TestVarRegExAction))]
        [XmlArrayItem(Type = typeof(WriteStringToHexBufferAction))]
        [XmlArrayItem(Type = typeof(FileOpenAction))]
        [XmlArrayItem(Type = typeof(SetResultFromVarAction))]
        [XmlArrayItem(Type = typeof(TestTextValueEitherAction))]
        [XmlArrayItem(Type = typeof(DisconnectECUAction))]
        [XmlArrayItem(Type = typeof(GetValueAction))]
        [XmlArrayItem(Type = typeof(SwitchAction))]
        [XmlArrayItem(Type = typeof(AbortIfPSUMeasuredCurrentOutOfRangeAction))]
        [XmlArrayItem(Type = typeof(ConnectPSUArrayAction))]
        [XmlArrayItem(Type = typeof(AskUserForIntegerAction))]
        [XmlArrayItem(Type = typeof(AskUserForStringAction))]
        [XmlArrayItem(Type = typeof(IfVarAction))]
        [XmlArrayItem(Type = typeof(NOPAction))]
        [XmlArrayItem(Type = typeof(IfOverallPassAction))]
        [XmlArrayItem(Type = typeof(DebugWriteHexByteAction))]
        [XmlArrayItem(Type = typeof(DebugWrite16BitHexDataAction))]
        [XmlArrayItem(Type = typeof(DebugWrite32BitHexDataAction))]
        [XmlArrayItem(Type = typeof(DebugWriteASCIIAction))]
        [XmlArrayItem(Type = typeof(DisconnectDebugTargetAction))]
        [XmlArrayItem(Type = typeof(GetSDLoggerSessionCountAction))]
        [XmlArrayItem(Type = typeof(LoadLoggerMostRecentSessionDataAction))]
        [XmlArrayItem(Type = typeof(GetLoggerTimelineDurationSecondsAction))]
        [XmlArrayItem(Type = typeof(GetLoggerTimelineMaxIntervalMillisecondsAction))]
        [XmlArrayItem(Type = typeof(GetLoggerTimelineMinIntervalMillisecondsAction))]
        [XmlArrayItem(Type = typeof(GetLoggerTimelineNumberDiscontinuitiesAction))]
        [XmlArrayItem(Type = typeof(EraseCodeAction))]
        [XmlArrayItem(Type = typeof(LoadECULoggedRawFileFastCANAction))]
        [XmlArrayItem(Type = typeof(OpenLoggedDataSetAction))]
        [XmlArrayItem(Type = typeof(SelectLoggedDataSesssionOffsetAction))]
        [XmlArrayItem(Type = typeof(GetLoggerTimelineNumberSuspendResumeEventsAction))]
        [XmlArrayItem(Type = typeof(GetLoggerTimelineNumberMarkedErrorsAction))]
        [XmlArrayItem(Type = typeof(GetLoggerTimelineMinSegmentAddressAction))]
        [XmlArrayItem(Type = typeof(GetLoggerTimelineMaxSegmentAddressAction))]
        [XmlArrayItem(Type = typeof(OpenTemplateAction))]
        [XmlArrayItem(Type = typeof(GetLoggerChannelMinAction))]
        [XmlArrayItem(Type = typeof(GetLoggerChannelMaxAction))]
        [XmlArrayItem(Type = typeof(GetLoggerChannelMinIntervalAction))]
        [XmlArrayItem(Type = typeof(GetLoggerChannelMaxIntervalAction))]
        [XmlArrayItem(Type = typeof(GetLoggerChannelWaveformAction))]
        [XmlArrayItem(Type = typeof(TestValueEitherAction))]
        [XmlArrayItem(Type = typeof(TestLoggerChannelRangeAction))]
        [XmlArrayItem(Type = typeof(TestLoggerChannelsSummedValueAction))]
        [XmlArrayItem(Type = typeof(TestLoggerChannels16bitPhaseDifferenceAction))]
        [XmlArrayItem(Type = typeof(BeginStopWatchAction))]
        [XmlArrayItem(Type = typeof(EndStopWatchAction))]
        [XmlArrayItem(Type = typeof(GetLoggedNumberTimelineMismatchCountAction))]
        [XmlArrayItem(Type = typeof(LoadLoggerAllSessionDataAction))]
        [XmlArrayItem(Type = typeof(GetLoggerTimelineNumberSuspendEventTimeAction))]
        [XmlArrayItem(Type = typeof(GetLoggerTimelineNumberResumeEventTimeAction))]
        [XmlArrayItem(Type = typeof(TestTrueAction))]
        [XmlArrayItem(Type = typeof(TestFalseAction))]
        [XmlArrayItem(Type = typeof(ConnectToNanoAction))]
        [XmlArrayItem(Type = typeof(NanoGetIdentifierAction))]
        [XmlArrayItem(Type = typeof(NanoSendAction))]
        [XmlArrayItem(Type = typeof(TestFileExistsAction))]
        [XmlArrayItem(Type = typeof(GetLoggedRTCTimelineMatchCountAction))]
        [XmlArrayItem(Type = typeof(SendLoggerSetupAction))]
        [XmlArrayItem(Type = typeof(GetLoggerChannelSawToothFunctionMatchAction))]
        [XmlArrayItem(Type = typeof(GetLoggerChannelSawToothArrayMatchAction))]
        [XmlArrayItem(Type = typeof(SetVarFromCurrentUTCAction))]
        [XmlArrayItem(Type = typeof(OffsetDateTimeVarAction))]
        [XmlArrayItem(Type = typeof(GetLoggerRTCFirstDateTimeAction))]
        [XmlArrayItem(Type = typeof(GetLoggerRTCLastDateTimeAction))]
        [XmlArrayItem(Type = typeof(TestVarDateTimeMarginAction))]
        [XmlArrayItem(Type = typeof(GetLoggerTimelineDataRowCountAction))]
        [XmlArrayItem(Type = typeof(GetLoggerValidDataRowsForChannelAction))]
        [XmlArrayItem(Type = typeof(SetVarFromVarRegExAction))]
        [XmlArrayItem(Type = typeof(SetFinalMessageIfPassAction))]
        [XmlArrayItem(Type = typeof(ConnectScopeAction))]
        [XmlArrayItem(Type = typeof(SetScopeChannelAction))]
        [XmlArrayItem(Type = typeof(SetScopeTriggerAction))]
        [XmlArrayItem(Type = typeof(SetScopeTimeAction))]
        [XmlArrayItem(Type = typeof(ScopeRunAction))]
        [XmlArrayItem(Type = typeof(ScopeSaveToCSVAction))]
        [XmlArrayItem(Type = typeof(GetScopeMinVoltageAction))]
        [XmlArrayItem(Type = typeof(GetScopeMaxVoltageAction))]
        [XmlArrayItem(Type = typeof(GetScopeMeanVoltageAction))]
        [XmlArrayItem(Type = typeof(GetScopeSerialNumberAction))]
        [XmlArrayItem(Type = typeof(ConnectScopeArrayAction))]
        [XmlArrayItem(Type = typeof(TestRangeMultiAction))]
        [XmlArrayItem(Type = typeof(CreateReportAction))]
        [XmlArrayItem(Type = typeof(SaveReportAction))]
        [XmlArrayItem(Type = typeof(SetReportFieldAction))]
        [XmlArrayItem(Type = typeof(SetReportFieldFromResultAction))]
        [XmlArrayItem(Type = typeof(SetReportFieldFromVarAction))]
        [XmlArrayItem(Type = typeof(SetVarFromStartTimeAction))]
        [XmlArrayItem(Type = typeof(SetVarOverallTestStatusAction))]
        [XmlArrayItem(Type = typeof(AskUserMultiChoiceAction))]
        [XmlArrayItem(Type = typeof(AskUserForChoiceAction))]
        [XmlArrayItem(Type = typeof(AddTargetSerialNumnberFromVar))]	
        [XmlArrayItem(Type = typeof(WhileAction))]	
        [XmlArrayItem(Type = typeof(SendCommandDirectAction))]	
		[XmlArrayItem(Type = typeof(SendTestCommandAction))]	
        public SerializableLinkedList<TestScriptAction> Actions { get; set; }

        /// <summary>
        /// Starts every element with an empty, non-null list. If the XML has no "actions" element,
        /// the serializer does not call the setter and this empty list stays. PostRead and Execute
        /// then loop zero times instead of failing on null.
        /// </summary>
        public TestScriptExecutableElement()
        {
            Actions = new SerializableLinkedList<TestScriptAction>();
        }

        /// <summary>
        /// Gives each action the TestScript it belongs to, in list order, once the object tree
        /// exists. It is virtual, so a derived element can override it to handle its own parts. An
        /// override that does not call this base version leaves its actions without this pass.
        /// </summary>
        public virtual void PostRead(TestScript script)
        {
            // Goes through the actions in list order; an empty list does nothing. The same script
            // object is passed to every action, so any state an action keeps from it is shared
            // across the whole script.
            foreach (TestScriptAction action in Actions)
            {
                // An exception thrown by one action's PostRead leaves this method at once. Actions
                // later in the list then never get their PostRead call.
                action.PostRead(script);
            }
        }
    }

    /// <summary>
    /// The element kind that adds a way to run its actions. It has no fields of its own, so its
    /// serialized form is just the inherited key and actions list, selected through the XmlInclude
    /// entry on the base class.
    /// </summary>
    public class TestScriptActionCollection : TestScriptExecutableElement
    {
        /// <summary>
        /// Runs the actions one after another on the calling thread. Each action finishes before
        /// the next begins, so an action can depend on results that earlier ones left in the shared
        /// context. For example, with a list of [A, B, C], A runs first, then B and then C, all
        /// with the same context object.
        /// </summary>
        public void Execute(TestContext context)
        {
            // The loop has no early exit. Stopping partway through is only possible through an
            // exception thrown by an action. An empty list returns at once without touching the
            // context.
            foreach (TestScriptAction action in Actions)
            {
                // If an action throws, the exception propagates to the caller and the actions
                // after it in the list are skipped. Anything earlier actions changed in the
                // context is not undone here.
                action.Execute(context);
            }
        }
    }
}
