/*
 * Defines only compile-time string constants, in four groups: parameter names, fully qualified
 * type names under SourceCode.KO, short property and method names, and underscore-prefixed member
 * names. No code here reads them, so each value matters only where other code names the constant.
 * Because they are const, C# copies each value into every place that uses it at compile time. Some
 * constants share one string, so code that tells two identifiers apart by value cannot rely on
 * these names being distinct.
 */
using System;
using System.CodeDom;
using System.Windows;

namespace SourceCode.Workflow.Authoring.Design.Serialization
{
    /// <summary>
    /// A custom code generator for the ProcessInstanceClass
    /// </summary>
    internal class ProcessInstanceCodeGenerator
    {
        #region Fields

        /// <summary>
        /// Parameter names used as plain identifiers. For each of eventInst, actInstDest, actInst,
        /// procInst, dataFields, xmlFields, lineInst, context, escInst and resolverManager, a
        /// private member name constant further down holds the same text with a leading underscore.
        /// Renaming one side without the other breaks that pairing.
        /// </summary>
        internal const string eventInstanceArgumentName = "eventInst";
        internal const string contextArgumentName = "context";
        /// <summary>
        /// Both values are plural ("dataFields", "xmlFields"), and so are their underscore twins,
        /// although the constant names say Field in the singular.
        /// </summary>
        internal const string dataFieldArgumentName = "dataFields";
        internal const string xmlFieldArgumentName = "xmlFields";
        internal const string processInstanceArgumentName = "procInst";
        internal const string activityInstanceArgumentName = "actInst";
        internal const string activityInstanceDestinationArgumentName = "actInstDest";
        internal const string lineInstanceArgumentName = "lineInst";
        internal const string escalationInstanceArgumentName = "escInst";
        internal const string resolverManagerArgumentName = "resolverManager";
        /// <summary>
        /// Argument names for an escalation rule. Date, days, hours, minutes, seconds,
        /// availabilityZone and useDefaultZone repeat the exact strings of the SetStartRule group
        /// below; only "repeat" is unique to this group.
        /// </summary>
        internal const string SetEscalationRuleDefaultZoneArgumentName = "useDefaultZone";
        internal const string SetEscalationRuleDateArgumentName = "date";
        internal const string SetEscalationRuleDaysArgumentName = "days";
        internal const string SetEscalationRuleHoursArgumentName = "hours";
        internal const string SetEscalationRuleMinutesArgumentName = "minutes";
        internal const string SetEscalationRuleSecondsArgumentName = "seconds";
        internal const string SetEscalationRuleRepeatArgumentName = "repeat";
        internal const string SetEscalationRuleAvailabilityZoneArgumentName = "availabilityZone";
        /// <summary>
        /// Separate constants from the escalation group but with equal values. Editing one group
        /// changes nothing in the other, so the two can silently drift apart.
        /// </summary>
        internal const string SetStartRuleDateArgumentName = "date";
        internal const string SetStartRuleDaysArgumentName = "days";
        internal const string SetStartRuleHoursArgumentName = "hours";
        internal const string SetStartRuleMinutesArgumentName = "minutes";
        internal const string SetStartRuleSecondsArgumentName = "seconds";
        internal const string SetStartRuleAvailabilityZoneArgumentName = "availabilityZone";
        internal const string SetStartRuleDefaultZoneArgumentName = "useDefaultZone";
        /// <summary>
        /// Seven argument names that share the BindField prefix. The "folioValue" and "fieldValue"
        /// values differ only in their first word, so check which one a change is meant for.
        /// </summary>
        internal const string BindFieldFolioValueArgumentName = "folioValue";
        internal const string BindFieldBindTypeArgumentName = "bindType";
        internal const string BindFieldSourceArgumentName = "source";
        internal const string BindFieldValueArgumentName = "fieldValue";
        internal const string BindFieldTypeArgumentName = "fieldType";
        internal const string BindFieldDestinationArgumentName = "destination";
        internal const string BindFieldBindDirectionArgumentName = "direction";
        /// <summary>
        /// The process name and version argument names carry the GetProcess prefix, the same prefix
        /// as publicGetProcessMethodName further down.
        /// </summary>
        internal const string GetProcessProcessNameArgumentName = "processName";
        internal const string GetProcessVersionArgumentName = "version";
        internal const string ExecuteActionNameArgumentName = "action";
        /// <summary>
        /// Has the same value, "name", as GotoActivityNameArgumentName on the next line.
        /// </summary>
        internal const string ExpireActivityNameArgumentName = "name";
        internal const string GotoActivityNameArgumentName = "name";
        /// <summary>
        /// Three names carrying the Goto prefix, all following GotoActivityNameArgumentName. Here
        /// "expireAll" and "expireActivity" share a prefix and differ in their ending.
        /// </summary>
        internal const string GotoSyncArgumentName = "sync";
        internal const string GotoExpireAllArgumentName = "expireAll";
        internal const string GotoExpireActivityArgumentName = "expireActivity";
        /// <summary>
        /// The only Redirect-prefixed argument constant, with the value "user". A property constant
        /// with that same value, publicUserPropertyName, also exists.
        /// </summary>
        internal const string RedirectUserArgumentName = "user";
        /// <summary>
        /// Three names prefixed AddWorklist, matching the prefix of publicAddWorklistMethodName.
        /// Among them, "data" is a generic word that no other constant here uses.
        /// </summary>
        internal const string AddWorklistPlatformArgumentName = "platform";
        internal const string AddWorklistDataArgumentName = "data";
        internal const string AddWorklistInstructionFieldArgumentName = "instructionField";
        /// <summary>
        /// "seconds" is also the value of SetEscalationRuleSecondsArgumentName and
        /// SetStartRuleSecondsArgumentName.
        /// </summary>
        internal const string SleepFlagArgumentName = "flag";
        internal const string SleepSecondsArgumentName = "seconds";

        //sync class name constants
        internal const string KOProcessEscalationInstanceClassName = "SourceCode.KO.ProcessEscalationInstance";
        internal const string KOEscalationInstanceClassName = "SourceCode.KO.EscalationInstance";
        internal const string KOProcessInstanceClassName = "SourceCode.KO.ProcessInstance";
        internal const string KOStringTableClassName = "SourceCode.KO.StringTable";
        internal const string KOActivityInstanceClassName = "SourceCode.KO.ActivityInstance";
        internal const string KOEventInstanceClassName = "SourceCode.KO.EventInstance";
        internal const string KOEventInstancesClassName = "SourceCode.KO.EventInstances";
        internal const string KOActivityInstancesClassName = "SourceCode.KO.ActivityInstances";
        internal const string KOLineInstancesClassName = "SourceCode.KO.LineInstances";
        internal const string KOUserClassName = "SourceCode.KO.User";
        internal const string KOSlotClassName = "SourceCode.KO.Slot";
        internal const string KOEventClassName = "SourceCode.KO.Event";
        internal const string KOActivityClassName = "SourceCode.KO.Activity";
        internal const string KOProcessClassName = "SourceCode.KO.Process";
        internal const string KOProcInstStatusClassName = "SourceCode.KO.ProcInstStatus";
        internal const string KOActInstStatusClassName = "SourceCode.KO.ActInstStatus";
        internal const string KOContextTypeClassName = "SourceCode.KO.ContextType";
        internal const string KOActInstDestStatusClassName = "SourceCode.KO.ActInstDestStatus";
        internal const string KOIPCBindTypeClassName = "SourceCode.KO.IPCBindType";
        /// <summary>
        /// The value is "SourceCode.KO.DataType", without the IPC that appears in the constant's
        /// name.
        /// </summary>
        internal const string KOIPCDataTypeClassName = "SourceCode.KO.DataType";
        internal const string KOIPCBindDirectionClassName = "SourceCode.KO.IPCBindDirection";
        internal const string KOEventInstStatusClassName = "SourceCode.KO.EventInstStatus";
        internal const string KODataFieldsClassName = "SourceCode.KO.DataFields";
        internal const string KODataFieldClassName = "SourceCode.KO.DataField";
        internal const string KOXmlFieldClassName = "SourceCode.KO.XmlField";
        internal const string KOXmlFieldsClassName = "SourceCode.KO.XmlFields";
        internal const string KOActivityInstanceDestinationsClassName = "SourceCode.KO.ActivityInstanceDestinations";
        internal const string KODestinationsClassName = "SourceCode.KO.Destinations";
        internal const string KOActivityInstanceDestinationClassName = "SourceCode.KO.ActivityInstanceDestination";
        internal const string KOLineInstanceClassName = "SourceCode.KO.LineInstance";
        internal const string KOLineClassName = "SourceCode.KO.Line";
        internal const string KOLineRuleResultClassName = "SourceCode.KO.LineRuleResult";
        internal const string KOProcessEscalationClassName = "SourceCode.KO.ProcessEscalation";
        internal const string KOEscalationClassName = "SourceCode.KO.Escalation";
        /// <summary>
        /// The value uses the short form "EscInstStatus", not EscalationInstStatus.
        /// </summary>
        internal const string KOEscalationInstStatusClassName = "SourceCode.KO.EscInstStatus";
        internal const string KOClientEventContextClassName = "SourceCode.KO.ClientEventContext";
        internal const string KOExceptionContextClassName = "SourceCode.KO.ExceptionContext";
        internal const string KODestinationRuleContextClassName = "SourceCode.KO.DestinationRuleContext";
        internal const string KOActivityEscalationActionContextClassName = "SourceCode.KO.ActivityEscalationActionContext";
        internal const string KOProcessEscalationActionContextClassName = "SourceCode.KO.ProcessEscalationActionContext";
        internal const string KOEventEscalationActionContextClassName = "SourceCode.KO.EventEscalationActionContext";
        internal const string KOEventEscalationRuleContextClassName = "SourceCode.KO.EventEscalationRuleContext";
        internal const string KOActivityEscalationRuleContextClassName = "SourceCode.KO.ActivityEscalationRuleContext";
        internal const string KOProcessEscalationRuleContextClassName = "SourceCode.KO.ProcessEscalationRuleContext";
        internal const string KOStartRuleContextClassName = "SourceCode.KO.StartRuleContext";
        internal const string KOPrecedingRuleContextClassName = "SourceCode.KO.PrecedingRuleContext";
        internal const string KOSucceedingRuleContextClassName = "SourceCode.KO.SucceedingRuleContext";
        internal const string KOActivityFinishRuleContextClassName = "SourceCode.KO.ActivityFinishRuleContext";
        internal const string KOEventSucceedingRuleContextClassName = "SourceCode.KO.EventSucceedingRuleContext";
        internal const string KOLineRuleContextClassName = "SourceCode.KO.LineRuleContext";
        internal const string KOProcessStartRuleContextClassName = "SourceCode.KO.ProcessStartRuleContext";
        internal const string KOProcessFinishRuleContextClassName = "SourceCode.KO.ProcessFinishRuleContext";
        internal const string KOClientEventActionContextClassName = "SourceCode.KO.ClientEventActionContext";
        internal const string KOIPCEventContextClassName = "SourceCode.KO.IPCEventContext";
        /// <summary>
        /// This constant lacks the ClassName suffix of its neighbours, but its value has the same
        /// "SourceCode.KO." form.
        /// </summary>
        internal const string KOIPCTerminateOption = "SourceCode.KO.IPCTerminateOption";
        internal const string KOServerEventContextClassName = "SourceCode.KO.ServerEventContext";

        //sync class property constants
        internal const string publicResultPropertyName = "Result";
        internal const string publicCountPropertyName = "Count";
        internal const string publicDataFieldsPropertyName = "DataFields";
        internal const string publicXmlFieldsPropertyName = "XmlFields";
        internal const string publicDynamicQueuesPropertyName = "DynamicQueues";
        internal const string publicSingleInstancePropertyName = "SingleInstance";
        internal const string publicRedirectPropertyName = "Redirect";
        /// <summary>
        /// The value says "ResolveQueuesToUsers", with Queues in the plural, unlike the constant
        /// name.
        /// </summary>
        internal const string publicResolveQueueToUsersPropertyName = "ResolveQueuesToUsers";
        internal const string publicSlotsPropertyName = "Slots";
        /// <summary>
        /// The value is "SlotInstanceData", not the SlotsInstance that the constant name suggests.
        /// </summary>
        internal const string publicSlotsInstancePropertyName = "SlotInstanceData";
        internal const string publicSerialNumberPropertyName = "SerialNumber";
        internal const string publicDestinationsPropertyName = "Destinations";
        internal const string publicActivityInstanceDestinationPropertyName = "ActivityInstanceDestination";
        internal const string publicActivityInstancePropertyName = "ActivityInstance";
        internal const string publicEventInstancePropertyName = "EventInstance";
        internal const string publicFinishLineInstPropertyName = "FinishLineInstance";
        /// <summary>
        /// Same value, "LineInstance", as publicLineInstancePropertyName two lines below.
        /// </summary>
        internal const string publicLineInstPropertyName = "LineInstance";
        internal const string publicEventInstancesPropertyName = "EventInstances";
        internal const string publicLineInstancePropertyName = "LineInstance";
        internal const string publicFinishActivityInstancePropertyName = "FinishActivityInstance";
        internal const string publicStartActivityInstancePropertyName = "StartActivityInstance";
        internal const string publicLinePropertyName = "Line";
        internal const string publicEventInstanceDestinationPropertyName = "EventInstanceDestination";
        internal const string publicProcessInstancePropertyName = "ProcessInstance";
        internal const string publicStringTablePropertyName = "StringTable";
        internal const string publicEventPropertyName = "Event";
        internal const string publicActionNamePropertyName = "ActionName";
        internal const string publicWorklistSlotPropertyName = "WorklistSlot";
        internal const string publicConfigurationPropertyName = "Configuration";
        internal const string publicEscalationPropertyName = "Escalation";
        internal const string publicActivityPropertyName = "Activity";
        /// <summary>
        /// Same value, "Process", as publicProcessStringPropertyName further down.
        /// </summary>
        internal const string publicProcessPropertyName = "Process";
        internal const string publicStartDatePropertyName = "StartDate";
        internal const string publicFinishDatePropertyName = "FinishDate";
        /// <summary>
        /// This constant and the Folio, Guid, LineInstances and ActivityInstances ones are private,
        /// so code outside this class cannot refer to them, unlike the internal constants around
        /// them.
        /// </summary>
        private const string publicOriginatorPropertyName = "Originator";
        internal const string publicUserPropertyName = "User";
        internal const string publicResolverManagerPropertyName = "ResolverManager";
        internal const string publicStatusPropertyName = "Status";
        private const string publicLineInstancesPropertyName = "LineInstances";
        private const string publicActivityInstancesPropertyName = "ActivityInstances";
        internal const string publicExpectedDurationPropertyName = "ExpectedDuration";
        private const string publicFolioPropertyName = "Folio";
        internal const string publicPriorityPropertyName = "Priority";
        private const string publicGuidPropertyName = "Guid";
        internal const string publicIDPropertyName = "ID";
        internal const string publicExceptionObjectPropertyName = "ExceptionObject";
        internal const string publicContextObjectPropertyName = "ContextObject";
        /// <summary>
        /// publicContextTypePropertyName and publicTypeObjectPropertyName both hold "ContextType".
        /// </summary>
        internal const string publicContextTypePropertyName = "ContextType";
        internal const string publicTypeObjectPropertyName = "ContextType";
        internal const string publicVerifyCredentialsPropertyName = "VerifyCredentials";
        internal const string publicConnectionStringPropertyName = "ConnectionString";
        internal const string publicProcessStringPropertyName = "Process";
        internal const string publicServerPropertyName = "Server";
        internal const string publicPortPropertyName = "Port";
        internal const string publicLineRulePropertyName = "LineRule";
        internal const string publicProcessStartRuleStartPropertyName = "Start";
        internal const string publicProcessStartRuleMessagePropertyName = "Message";
        internal const string publicPrecedingRulePropertyName = "PrecedingRule";
        internal const string publicSucceedingRulePropertyName = "SucceedingRule";
        internal const string publicSynchronousPropertyName = "Synchronous";
        internal const string publicAddToErrorLogPropertyName = "AddToErrorLog";
        internal const string publicAddToServerLogPropertyName = "AddToServerLog";
        internal const string publicTerminateOptionPropertyName = "TerminateOption";
        /// <summary>
        /// Method names. publicSetEscalationMethodName ("SetEscalationRule"),
        /// publicSetStartRuleMethodName, publicBindFieldMethodName and publicGetProcessMethodName
        /// match the prefixes of the argument name groups at the top.
        /// </summary>
        internal const string publicSleepMethodName = "Sleep";
        internal const string publicAddWorklistMethodName = "AddWorklist";
        internal const string publicGotoActivityMethodName = "GotoActivity";
        internal const string publicSetEscalationMethodName = "SetEscalationRule";
        internal const string publicExpireActivityMethodName = "ExpireActivity";
        internal const string publicExecuteActionMethodName = "ExecuteAction";
        internal const string publicUpdateMethodName = "Update";
        internal const string publicGetServerContextMethodName = "GetServerContext";
        internal const string publicReleaseMethodName = "Release";
        internal const string publicFinishMethodName = "Finish";
        internal const string publicRedirectMethodName = "Redirect";
        internal const string publicSetStartRuleMethodName = "SetStartRule";
        internal const string publicBindFieldMethodName = "BindField";
        internal const string publicBindFolioMethodName = "BindFolio";
        internal const string publicBindValueMethodName = "BindValue";
        internal const string publicGetProcessMethodName = "GetProcess";

        //sync class private property name constants
        internal const string privateEscalationInstanceMemberName = "_escInst";
        internal const string privateEventInstanceMemberName = "_eventInst";
        internal const string privateActivityInstanceDestMemberName = "_actInstDest";
        internal const string privateActivityInstanceMemberName = "_actInst";
        internal const string privateProcessInstanceMemberName = "_procInst";
        internal const string privateDataFieldMemberName = "_dataFields";
        internal const string privateXmlFieldMemberName = "_xmlFields";
        internal const string privateLineInstanceMemberName = "_lineInst";
        internal const string privateContextMemberName = "_context";
        /// <summary>
        /// "_config" has no matching argument name constant, unlike the other underscore names.
        /// </summary>
        internal const string privateConfigMemberName = "_config";
        internal const string privateResolverManagerMemberName = "_resolverManager";
        /// <summary>
        /// Sits in the private member region but has no underscore and is named like a property
        /// constant.
        /// </summary>
        internal const string publicFinishRulePropertyName = "FinishRule";

        #endregion Fields
    }
}
