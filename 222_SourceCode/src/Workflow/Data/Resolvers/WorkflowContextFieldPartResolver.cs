/*
 * Resolves named workflow context properties to runtime values, and writes a few of them back. A
 * property name string is parsed into a WorkflowContexts value. OnGetValueInternal then works in
 * two passes: it first loads the runtime object that property needs from the resolver manager's
 * current context, such as a process instance, activity instance or destination, event, line, or
 * worklist item context, and a second switch reads the value off that object. Helpers turn users,
 * comments, attachments, configured actions and event destinations into strings, arrays or XML.
 * OnSetValue uses the same parse step before writing priority, folio or outcomes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using SourceCode.Framework.Data;
using SourceCode.KO;
using System.Diagnostics.CodeAnalysis;
using System.Web;
using SourceCode.Workflow.Data.Resolvers.Properties;
using SourceCode.MessageBus.Configuration;

namespace SourceCode.Workflow.Data.Resolvers
{
    /// <summary>
    /// Runtime data resolver for workflow context fields. Every value it produces is read from
    /// base.ResolverManager.Context, so the object types that context can hold decide which
    /// properties work in a given rule or event. The constructor marks the resolver as needing that
    /// context.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public sealed class WorkflowContextFieldPartResolver : RuntimeDataResolverBase
    {
        public WorkflowContextFieldPartResolver()
        {
            // Tells the base resolver that this resolver needs a context, because every lookup
            // below reads base.ResolverManager.Context.
            RequiresContext = true;
        }

        /// <summary>
        /// Fixed identifier string that this resolver reports through the overridden Id property.
        /// </summary>
        public override string Id
        {
            get
            {
                return "2EF2EECE-C347-480a-BAC4-81ADF8872B26";
            }
        }

        /// <summary>
        /// Parses the property name and resolves its value. Enum.Parse throws ArgumentException for
        /// a name that is not a WorkflowContexts member, and the match is case-sensitive.
        /// </summary>
        public override object OnGetValue(string data)
        {
            WorkflowContexts koProp = (WorkflowContexts)Enum.Parse(typeof(WorkflowContexts), data);
            object retVal = OnGetValueInternal(koProp);
            // A null result is turned into an exception rather than returned. That includes the
            // default branch of OnGetValueInternal, so a parsed property the second switch does
            // not handle surfaces as an error. String properties go through MakeEmptyIfNull, so a
            // missing name or folio comes back as "" rather than failing here.
            if (retVal != null)
            {
                return retVal;
            }
            throw new Exception(string.Format("The property value {0} returned null.", koProp.ToString()));
        }

        #region Standard Actions resolution

        /// <summary>
        /// Both configuration elements are read once, when the type is first initialised, and are
        /// shared by every instance. A failure to read the section would surface as a type
        /// initialization error on first use of the class.
        /// </summary>
        private static readonly MessageConfigurationElement _standardActions = MessageBusConfigurationSectionGroup.Instance.SmartActions.Messages.StandardActions;
        private static readonly MessageConfigurationElement _standardActionsWithDescriptions = MessageBusConfigurationSectionGroup.Instance.SmartActions.Messages.StandardActionsWithDescriptions;

        /// <summary>
        /// Gets the configured message text in the requested content type, such as "text/plain" or
        /// "text/html". The process's current working directory is passed as the base path, so the
        /// result can depend on where the host was started.
        /// </summary>
        private static string GetMessageText(MessageConfigurationElement element, string contentType)
        {
            return element.GetText(System.IO.Directory.GetCurrentDirectory(), contentType);
        }
    
        #endregion

#pragma warning disable 1572, 1573
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private object OnGetValueInternal(WorkflowContexts koProp)
        {
            ProcessInstance pi = null;
            ActivityInstance ai = null;
            ActivityInstanceDestination aid = null;
            EventInstance evi = null;
            LineInstance li = null;
            SourceCode.KO.Eventing.WorklistItemInstanceContext wiiContext = null;
            SourceCode.KO.Eventing.WorklistItemContext wiContext = null;
            EventEscalationActionContext eagContext = null;
            Boolean isWorklistInstanceContext = false;
            // First pass: loads the runtime object for the property group. The error properties
            // return at once and skip the second pass.
            switch (koProp)
            {

                case WorkflowContexts.ProcessId:
                case WorkflowContexts.ProcessName:
                case WorkflowContexts.ProcessDescription:
                case WorkflowContexts.ProcessGuid:
                case WorkflowContexts.ProcessFolio:
                case WorkflowContexts.ProcessPriority:
                case WorkflowContexts.ProcessExpectedDuration:
                case WorkflowContexts.ProcessStartDate:
                case WorkflowContexts.ProcessComments:
                case WorkflowContexts.ProcessAttachments:
                case WorkflowContexts.ProcessCommentsFormatted:
                case WorkflowContexts.ProcessAttachmentsFunction:
                case WorkflowContexts.ProcessCategory:
                    // All process-level properties, including comments, attachments and the
                    // category, read from this one process instance.
                    pi = KOHelper.GetProcessInstance(base.ResolverManager.Context);
                    break;
                case WorkflowContexts.ProcessOriginatorName:
                case WorkflowContexts.ProcessOriginatorEmail:
                case WorkflowContexts.ProcessOriginatorDescription:
                case WorkflowContexts.ProcessOriginatorFQN:
                case WorkflowContexts.ProcessOriginatorManagedUsers:
                case WorkflowContexts.ProcessOriginatorManager:
                case WorkflowContexts.ProcessOriginatorUserLabel:
                case WorkflowContexts.ProcessOriginatorDisplayName:
                    pi = KOHelper.GetProcessInstance(base.ResolverManager.Context);
                    break;
                case WorkflowContexts.ProcessErrorMessage:
                    // The error message and date come from the process error event arguments
                    // rather than from the process instance, so they resolve only in a context
                    // that KOHelper can map to those arguments.
                    return KOHelper.GetProcessInstanceErrorEventArgs(base.ResolverManager.Context).Message;
                case WorkflowContexts.ProcessErrorDate:
                    return KOHelper.GetProcessInstanceErrorEventArgs(base.ResolverManager.Context).Date;
                case WorkflowContexts.ActivityInstanceId:
                case WorkflowContexts.ActivityInstanceName:
                case WorkflowContexts.ActivityInstanceDescription:
                case WorkflowContexts.ActivityInstanceExpectedDuration:
                case WorkflowContexts.ActivityInstancePriority:
                case WorkflowContexts.ActivityInstanceStartDate:
                case WorkflowContexts.ActivityInstanceFinishDate:
                case WorkflowContexts.ActivityInstanceSlots:
                case WorkflowContexts.ActivityInstanceDisplayName:
                case WorkflowContexts.ActivityInstanceStatus:
                case WorkflowContexts.ActivityInstanceOutcomeNames:
                    ai = KOHelper.GetActivityInstance(base.ResolverManager.Context);
                    break; ;
                case WorkflowContexts.ActivityInstanceDestId:
                case WorkflowContexts.ActivityInstanceDestStartDate:
                case WorkflowContexts.ActivityInstanceDestFinishDate:
                case WorkflowContexts.ActivityInstanceDestStatus:
                    // In succeeding, line and event-succeeding rule contexts the whole activity
                    // instance is loaded, and the second pass returns an array with one value per
                    // destination or slot. In any other context only the current destination is
                    // loaded, and a single value is returned.
                    if (base.ResolverManager.Context is SucceedingRuleContext ||
                        base.ResolverManager.Context is LineRuleContext ||
                        base.ResolverManager.Context is EventSucceedingRuleContext
                        )
                    {
                        ai = KOHelper.GetActivityInstance(base.ResolverManager.Context);
                    }
                    else
                    {
                        aid = KOHelper.GetActivityInstanceDestination(base.ResolverManager.Context);
                    }
                    break;
                case WorkflowContexts.ActivityInstanceDestUserEmail:
                case WorkflowContexts.ActivityInstanceDestUserName:
                case WorkflowContexts.ActivityInstanceDestUserDescription:
                case WorkflowContexts.ActivityInstanceDestUserFQN:
                case WorkflowContexts.ActivityInstanceDestUserManagedUsers:
                case WorkflowContexts.ActivityInstanceDestUserManager:
                case WorkflowContexts.ActivityInstanceDestUserLabel:
                case WorkflowContexts.ActivityInstanceDestInstanceData:
                case WorkflowContexts.ActivityInstanceDestUserDisplayName:
                    if (base.ResolverManager.Context is SucceedingRuleContext ||
                        base.ResolverManager.Context is LineRuleContext ||
                        base.ResolverManager.Context is EventSucceedingRuleContext)
                    {
                        ai = KOHelper.GetActivityInstance(base.ResolverManager.Context);
                    }
                    else
                    {
                        aid = KOHelper.GetActivityInstanceDestination(base.ResolverManager.Context);
                    }
                    break;
                case WorkflowContexts.EventInstanceId:
                case WorkflowContexts.EventInstanceName:
                case WorkflowContexts.EventInstanceDescription:
                case WorkflowContexts.EventInstanceExpectedDuration:
                case WorkflowContexts.EventInstancePriority:
                case WorkflowContexts.EventInstanceStartDate:
                case WorkflowContexts.EventInstanceFinishDate:
                    // In a destination rule context the activity instance is loaded instead of an
                    // event instance. koProp is also rewritten to the matching activity property,
                    // for example EventInstanceName to ActivityInstanceName, so the second switch
                    // reads the value from ai.
                    if (base.ResolverManager.Context is DestinationRuleContext)
                    {
						ai = KOHelper.GetActivityInstance(base.ResolverManager.Context);
						koProp = GetActivityPropertyFromEvent(koProp);
                    }
                    else
                    {
	                    evi = KOHelper.GetEventInstance(base.ResolverManager.Context);
                    }
                    break; ;
                case WorkflowContexts.LineInstanceId:
                case WorkflowContexts.LineInstanceName:
                case WorkflowContexts.LineInstanceDescription:
                case WorkflowContexts.LineInstanceOutcomeName:
                    li = KOHelper.GetLineInstance(base.ResolverManager.Context);
                    break;                    
                case WorkflowContexts.WorkFlowItemContextData:
                case WorkflowContexts.WorkFlowItemContextPlatform:
                case WorkflowContexts.WorkFlowItemContextEventDestinations:
                case WorkflowContexts.WorkFlowItemContextProcessName:
                case WorkflowContexts.WorkFlowItemContextProcessFullName:
                case WorkflowContexts.WorkFlowItemContextProcessFolio:
                case WorkflowContexts.WorklistItemSerialNumber:
                case WorkflowContexts.WorklistItemInstruction:
                    // The three context kinds are checked in order of precedence: worklist item
                    // instance context, then worklist item context, then escalation action
                    // context. The flags and null checks make sure only one of wiiContext,
                    // wiContext or eagContext ends up set, so the second switch can branch on
                    // whichever one is non-null.
                    if (base.ResolverManager.Context is SourceCode.KO.Eventing.WorklistItemInstanceContext)
                    {
                        isWorklistInstanceContext = true;
                        wiiContext = (SourceCode.KO.Eventing.WorklistItemInstanceContext)base.ResolverManager.Context;
                    }

                    // The isWorklistInstanceContext check stops an instance context that also
                    // matches WorklistItemContext from being stored in wiContext as well.
                    if (base.ResolverManager.Context is SourceCode.KO.Eventing.WorklistItemContext && !isWorklistInstanceContext)
                    {
                        wiContext = (SourceCode.KO.Eventing.WorklistItemContext)base.ResolverManager.Context;
                    }
                    if (base.ResolverManager.Context is SourceCode.KO.EventEscalationActionContext && !isWorklistInstanceContext && wiContext == null)
                    {
                        eagContext = base.ResolverManager.Context as SourceCode.KO.EventEscalationActionContext;
                    }
                    break;
            }
#pragma warning restore 1572, 1573

            // Second pass: reads the value from whichever object the first pass loaded for this
            // property.
            switch (koProp)
            {
                case WorkflowContexts.ProcessId:
                    return pi.ID;
                case WorkflowContexts.ProcessName:
                    return MakeEmptyIfNull(pi.Process.Name);
                case WorkflowContexts.ProcessDescription:
                    return MakeEmptyIfNull(pi.Process.Description);
                case WorkflowContexts.ProcessGuid:
                    return pi.Guid;
                case WorkflowContexts.ProcessFolio:
                    return MakeEmptyIfNull(pi.Folio);
                case WorkflowContexts.ProcessPriority:
                    return pi.Priority;
                case WorkflowContexts.ProcessExpectedDuration:
                    return pi.ExpectedDuration;
                case WorkflowContexts.ProcessStartDate:
                    return pi.StartDate;
                case WorkflowContexts.ProcessCategory:
                    // The category is the process's full name with the trailing backslash and
                    // process name removed. Example: FullName "Sales\Orders\Approve" with Name
                    // "Approve" gives 20 - 7 - 1 = 12, so the result is "Sales\Orders". When
                    // FullName is just the name, 7 - 7 - 1 = -1 is clamped to 0 by Math.Max, and
                    // the result is an empty string.
                    return pi.Process.FullName.Substring(0, Math.Max(0, pi.Process.FullName.Length - pi.Process.Name.Length - "\\".Length));
                case WorkflowContexts.ProcessOriginatorName:
                case WorkflowContexts.ProcessOriginatorEmail:
                case WorkflowContexts.ProcessOriginatorDescription:
                case WorkflowContexts.ProcessOriginatorFQN:
                case WorkflowContexts.ProcessOriginatorManagedUsers:
                case WorkflowContexts.ProcessOriginatorManager:
                case WorkflowContexts.ProcessOriginatorUserLabel:
                case WorkflowContexts.ProcessOriginatorDisplayName:
                    // The originator is never tied to a single-instance activity, so false is
                    // passed. A missing originator then yields an empty string rather than a
                    // logged error.
                    return GetUserDetails(koProp, pi.Originator, KOHelper.GetProcessInstance(pi).Logger, false);
                case WorkflowContexts.ActivityInstanceId:
                    return ai.ID;
                case WorkflowContexts.ActivityInstanceName:
                    return MakeEmptyIfNull(ai.Activity.Name);
                case WorkflowContexts.ActivityInstanceDisplayName:
                    return MakeEmptyIfNull(ai.Activity.DisplayName);
                case WorkflowContexts.ActivityInstanceDescription:
                    return MakeEmptyIfNull(ai.Activity.Description);
                case WorkflowContexts.ActivityInstancePriority:
                    return ai.Priority;
                case WorkflowContexts.ActivityInstanceExpectedDuration:
                    return ai.ExpectedDuration;
                case WorkflowContexts.ActivityInstanceStartDate:
                    return ai.StartDate;
                case WorkflowContexts.ActivityInstanceFinishDate:
                    return ai.FinishDate;
                case WorkflowContexts.ActivityInstanceSlots:
                    return ai.Slots;
                case WorkflowContexts.ActivityInstanceStatus:
                    return ai.Status.ToString();
                case WorkflowContexts.ActivityInstanceDestId:
                    // With an activity instance, the result is an object array holding one value
                    // per destination, in destination order. With a single destination, the result
                    // is that destination's scalar value.
                    return ai != null ? (object)ai.Destinations.Cast<ActivityInstanceDestination>().Select(d => (object)d.ID).ToArray() : aid.ID;
                case WorkflowContexts.ActivityInstanceDestStartDate:
                    return ai != null ? (object)ai.Destinations.Cast<ActivityInstanceDestination>().Select(d => (object)d.StartDate).ToArray() : aid.StartDate;
                case WorkflowContexts.ActivityInstanceDestFinishDate:
                    return ai != null ? (object)ai.Destinations.Cast<ActivityInstanceDestination>().Select(d => (object)d.FinishDate).ToArray() : aid.FinishDate;
                case WorkflowContexts.ActivityInstanceDestUserEmail:
                case WorkflowContexts.ActivityInstanceDestUserName:
                case WorkflowContexts.ActivityInstanceDestUserDescription:
                case WorkflowContexts.ActivityInstanceDestUserFQN:
                case WorkflowContexts.ActivityInstanceDestUserManagedUsers:
                case WorkflowContexts.ActivityInstanceDestUserManager:
                case WorkflowContexts.ActivityInstanceDestUserLabel:
                case WorkflowContexts.ActivityInstanceDestUserDisplayName:
                    // Rule contexts yield one value per user, as an Array whose element type is
                    // base.ValueType. Each entry is the ToString of the GetUserDetails result.
                    if (ai != null)
                    {
                        Array userValues = null;
                        // GetFromSlots decides whether users are read from the activity's worklist
                        // slots or from its destinations.
                        if (GetFromSlots(ai))
                        {
                            // The array length is taken from ai.Slots, and the loop fills it by
                            // index from ai.WorklistSlots.
                            userValues = Array.CreateInstance(base.ValueType, ai.Slots);
                            for (int j = 0; j < ai.WorklistSlots.Count; j++)
                            {
                                Slot slot = ai.WorklistSlots[j];
                                // ai.SingleInstance is passed through so that a missing slot user
                                // in a single-instance activity goes to the logger instead of
                                // quietly becoming empty.
                                userValues.SetValue(GetUserDetails(koProp, slot.User, KOHelper.GetProcessInstance(ai).Logger, ai.SingleInstance).ToString(), j);
                            }
                        }
                        else
                        {
                            userValues = Array.CreateInstance(base.ValueType, ai.Destinations.Count);
                            for (int j = 0; j < ai.Destinations.Count; j++)
                            {
                                userValues.SetValue(GetUserDetails(koProp, ai.Destinations[j].User, KOHelper.GetProcessInstance(ai).Logger, ai.SingleInstance).ToString(), j);
                            }
                        }
                        return userValues;
                    }
                    if (aid != null)
                    {
                        // In a plain destination context the single destination's user is
                        // resolved, and the single-instance flag is taken from its parent activity
                        // instance.
                        return GetUserDetails(koProp, aid.User, KOHelper.GetProcessInstance(aid).Logger, aid.ActivityInstance.SingleInstance);
                    }
                    // Neither an activity instance nor a destination was found, so the result is
                    // an empty string.
                    return string.Empty;
                case WorkflowContexts.ActivityInstanceDestInstanceData:
                    if (ai != null)
                    {
                        Array instanceData = null;
                        // Instance data is always read per destination and never from slots. Each
                        // element is a string, with null data replaced by an empty string.
                        instanceData = Array.CreateInstance(typeof(string), ai.Destinations.Count);
                        for (int j = 0; j < ai.Destinations.Count; j++)
                        {
                            instanceData.SetValue(MakeEmptyIfNull(ai.Destinations[j].InstanceData), j);
                        }
                        return instanceData;
                    }
                    if (aid != null)
                    {
                        return MakeEmptyIfNull(aid.InstanceData);
                    }
                    return string.Empty;
                case WorkflowContexts.ActivityInstanceDestStatus:
                    if (ai != null)
                    {
                        Array statuses = null;
                        // Statuses follow the same slot-or-destination choice as the user fields,
                        // so the two arrays line up when they are built in the same context. Each
                        // status enum value is stored as its string name.
                        if (GetFromSlots(ai))
                        {
                            statuses = Array.CreateInstance(base.ValueType, ai.Slots);
                            for (int j = 0; j < ai.WorklistSlots.Count; j++)
                            {
                                Slot slot = ai.WorklistSlots[j];
                                statuses.SetValue(slot.Status.ToString(), j);
                            }
                        }
                        else
                        {
                            statuses = Array.CreateInstance(base.ValueType, ai.Destinations.Count);
                            for (int j = 0; j < ai.Destinations.Count; j++)
                            {
                                statuses.SetValue(ai.Destinations[j].Status.ToString(), j);
                            }
                        }
                        return statuses;
                    }
                    if (aid != null)
                    {
                        return aid.Status.ToString();
                    }
                    return string.Empty;
                case WorkflowContexts.EventInstanceId:
                    return evi.ID;
                case WorkflowContexts.EventInstanceName:
                    return MakeEmptyIfNull(evi.Event.Name);
                case WorkflowContexts.EventInstanceDescription:
                    return MakeEmptyIfNull(evi.Event.Description);
                case WorkflowContexts.EventInstanceExpectedDuration:
                    return evi.ExpectedDuration;
                case WorkflowContexts.EventInstancePriority:
                    return evi.Priority;
                case WorkflowContexts.EventInstanceStartDate:
                    return evi.StartDate;
                case WorkflowContexts.EventInstanceFinishDate:
                    return evi.FinishDate;
                case WorkflowContexts.LineInstanceId:
                    return li.ID;
                case WorkflowContexts.LineInstanceName:
                    return MakeEmptyIfNull(li.Line.Name);
                case WorkflowContexts.LineInstanceDescription:
                    return MakeEmptyIfNull(li.Line.Description);
                case WorkflowContexts.LineInstanceOutcomeName:
                    return li.Line.Outcome.Name;
                case WorkflowContexts.WorklistItemInstruction:
                    // For an escalation action, the instruction comes from the worklist data of
                    // the escalated event's activity destination. It falls back to an empty string
                    // when the data or its instruction field is missing.
                    if (eagContext != null)
                    {
                        if (eagContext.EventInstance.ActivityInstanceDestination.WorklistData != null && eagContext.EventInstance.ActivityInstanceDestination.WorklistData.InstructionField != null)
                            return eagContext.EventInstance.ActivityInstanceDestination.WorklistData.InstructionField;
                        return string.Empty;
                    }
                    if (wiContext == null && wiiContext == null)
                        return string.Empty;
                    // An instance context takes precedence, and both kinds of context are read
                    // through the shared WorklistItemContextBase view.
                    if (isWorklistInstanceContext)
                        return ((SourceCode.KO.WorklistItemContextBase)wiiContext).InstructionField;
                    return ((SourceCode.KO.WorklistItemContextBase)wiContext).InstructionField;
                case WorkflowContexts.WorkFlowItemContextData:
                    if (eagContext != null)
                    {
                        if (eagContext.EventInstance.ActivityInstanceDestination.WorklistData != null && eagContext.EventInstance.ActivityInstanceDestination.WorklistData.Data != null)
                            return eagContext.EventInstance.ActivityInstanceDestination.WorklistData.Data;
                        return string.Empty;
                    }
                    if (wiContext == null && wiiContext == null)
                        return "";
                    if (isWorklistInstanceContext)
                        return ((SourceCode.KO.WorklistItemContextBase)wiiContext).Data;
                    return ((SourceCode.KO.WorklistItemContextBase)wiContext).Data;
                case WorkflowContexts.WorkFlowItemContextPlatform:
                    if (wiContext == null && wiiContext == null)
                        return "";
                    if (isWorklistInstanceContext)
                        return ((SourceCode.KO.Eventing.WorklistItemContext)wiiContext).Platform;
                    return wiContext.Platform;
                case WorkflowContexts.WorkFlowItemContextEventDestinations:
                    if (wiContext == null && wiiContext == null)
                        return "";
                    if (isWorklistInstanceContext)
                        return GetDestinations(wiiContext);
                    return GetDestinations(wiContext);
                case WorkflowContexts.WorkFlowItemContextProcessName:
                    if (wiContext == null && wiiContext == null)
                        return "";
                    if (isWorklistInstanceContext)
                        return ((SourceCode.KO.Eventing.WorklistItemContext)wiiContext).ProcessName;
                    return wiContext.ProcessName;
                case WorkflowContexts.WorkFlowItemContextProcessFullName:
                    if (wiContext == null && wiiContext == null)
                        return "";
                    if (isWorklistInstanceContext)
                        return ((SourceCode.KO.Eventing.WorklistItemContext)wiiContext).ProcessFullName;
                    return wiContext.ProcessFullName;
                case WorkflowContexts.WorkFlowItemContextProcessFolio:
                    if (wiContext == null && wiiContext == null)
                        return "";
                    if (isWorklistInstanceContext)
                        return ((SourceCode.KO.Eventing.WorklistItemContext)wiiContext).Folio;
                    return wiContext.Folio;
                // These two properties are not in the first switch, so the context is checked
                // again here. An escalation action context reads actions from the escalated
                // destination's worklist data, and any other context is cast straight to
                // WorklistItemContext.
                case WorkflowContexts.WorklistConfiguredActions:
                case WorkflowContexts.WorklistConfiguredActionsWithDescriptions:
                    // The two properties differ only in whether each action name is followed by
                    // its metadata text.
                    bool addDescriptions = koProp == WorkflowContexts.WorklistConfiguredActionsWithDescriptions;
                    if (base.ResolverManager.Context is SourceCode.KO.EventEscalationActionContext && !isWorklistInstanceContext && wiContext == null)
                    {
                        eagContext = base.ResolverManager.Context as SourceCode.KO.EventEscalationActionContext;
                        return FormatConfiguredActions(eagContext.EventInstance.ActivityInstanceDestination.WorklistData, addDescriptions);
                    }
                    else
                    {
                        wiContext = (SourceCode.KO.Eventing.WorklistItemContext)base.ResolverManager.Context;
                        return FormatConfiguredActions(wiContext, addDescriptions);
                    }

                case WorkflowContexts.WorklistStandardActions:
                    // The plain and HTML versions are passed as delegates instead of being built
                    // here. The configuration text is read only when a delegate is invoked.
                    return new TextValue(
                        () => GetMessageText(_standardActions, "text/plain"),
                        () => GetMessageText(_standardActions, "text/html"));
                case WorkflowContexts.WorklistStandardActionsWithDescriptions:
                    return new TextValue(
                        () => GetMessageText(_standardActionsWithDescriptions, "text/plain"),
                        () => GetMessageText(_standardActionsWithDescriptions, "text/html"));
                case WorkflowContexts.WorklistStandardActionsText:
                    // The Text and Html variants return a single format directly, without the
                    // TextValue wrapper.
                    return GetMessageText(_standardActions, "text/plain");
                case WorkflowContexts.WorklistStandardActionsHtml:
                    return GetMessageText(_standardActions, "text/html");
                // The serial number is returned with the prefix "SN=". An escalation action reads
                // it from the escalated destination's worklist data, and any other context is cast
                // to WorklistItemContext.
                case WorkflowContexts.WorklistItemSerialNumber:
                    if (eagContext != null)
                        return String.Format("SN={0}", eagContext.EventInstance.ActivityInstanceDestination.WorklistData.SerialNumber);
                    else
                    {
                        wiContext = (SourceCode.KO.Eventing.WorklistItemContext)this.ResolverManager.Context;
                        return String.Format("SN={0}", ((SourceCode.KO.WorklistItemContextBase)wiContext).SerialNumber);
                    }
                case WorkflowContexts.ProcessCommentsFormatted:
                    // Comments are formatted through delegates that capture the process instance
                    // loaded in the first pass. Both formatters return an empty string when pi is
                    // null.
                    return new TextValue(
                        () => GetProcessCommentsPlainText(pi),
                        () => GetProcessCommentsHtml(pi));
                case WorkflowContexts.ProcessComments:
                    return GetProcessCommentsArray(pi);
                case WorkflowContexts.ProcessAttachments:
                    return GetProcessAttachmentsArray(pi);
                case WorkflowContexts.ProcessAttachmentsFunction:
                    // Returns the attachments collection itself. ProcessAttachments, by contrast,
                    // converts each file's content to base64 text.
                    return pi.Attachments;
                case WorkflowContexts.ActivityInstanceOutcomeNames:
                    // One outcome name per outcome of the activity instance, in collection order.
                    return ai.Outcomes.Select(x => x.Name).ToArray();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Maps an event property to the activity property of the same meaning. It is used when
        /// event fields are requested in a destination rule context, which has no event instance.
        /// Its only call site passes one of the seven mapped values, so the default branch is not
        /// reached from there. Any other input throws with the resource message naming
        /// EventInstance.
        /// </summary>
        private WorkflowContexts GetActivityPropertyFromEvent(WorkflowContexts eventProperty)
        {
            switch (eventProperty)
            {
                case WorkflowContexts.EventInstanceId:
                    return WorkflowContexts.ActivityInstanceId;
                case WorkflowContexts.EventInstanceName:
                    return WorkflowContexts.ActivityInstanceName;
                case WorkflowContexts.EventInstanceDescription:
                    return WorkflowContexts.ActivityInstanceDescription;
                case WorkflowContexts.EventInstanceExpectedDuration:
                    return WorkflowContexts.ActivityInstanceExpectedDuration;
                case WorkflowContexts.EventInstancePriority:
                    return WorkflowContexts.ActivityInstancePriority;
                case WorkflowContexts.EventInstanceStartDate:
                    return WorkflowContexts.ActivityInstanceStartDate;
                case WorkflowContexts.EventInstanceFinishDate:
                    return WorkflowContexts.ActivityInstanceFinishDate;
				default:
					string message = string.Format(Resources.ErrorPropertyNotAvailableOnContext, "EventInstance");
					throw new Exception(message);
			}
        }

        #region Helper Methods
        /// <summary>
        /// Appends the description after a colon, for example "Approve" with "Accept the request"
        /// gives "Approve: Accept the request". A null or empty description leaves the name
        /// unchanged.
        /// </summary>
        private string FormatWithDescription(string str, string description)
        {
            if (string.IsNullOrEmpty(description))
                return str;

            return string.Format("{0}: {1}", str, description);
        }

        private object FormatConfiguredActions(SourceCode.KO.Eventing.WorklistItemContext worklistItemContext, bool addDescriptions)
        {
            // Reads the event actions from the resolver manager's current context, cast to
            // WorklistItemContext, rather than from the context object passed in.
            worklistItemContext = (SourceCode.KO.Eventing.WorklistItemContext)base.ResolverManager.Context;
            return FormatConfiguredActions(((SourceCode.KO.WorklistItemContextBase)worklistItemContext).EventActions, addDescriptions);
        }

        /// <summary>
        /// Used for worklist data that exposes EventActions through the IWorklistItemContextBase
        /// interface.
        /// </summary>
        private object FormatConfiguredActions(SourceCode.KO.IWorklistItemContextBase worklistItemContext, bool addDescriptions)
        {
            return FormatConfiguredActions(worklistItemContext.EventActions, addDescriptions);
        }

        /// <summary>
        /// Keeps only batchable actions, in collection order. Example: Approve (batchable, metadata
        /// "Accept"), Reject (not batchable) and Redirect (batchable, no metadata) with
        /// descriptions gives ["Approve: Accept", "Redirect"]. When no action qualifies, an empty
        /// string is returned instead of an empty array.
        /// </summary>
        private object FormatConfiguredActions(EventActions eventActions, bool addDescriptions)
        {
            List<string> retVal = new List<string>(eventActions.Count);
            foreach (SourceCode.KO.EventAction ew in eventActions)
            {
                if (!ew.Batchable)
                    continue;

                if (addDescriptions)
                    retVal.Add(FormatWithDescription(ew.Name, ew.MetaData));
                else
                    retVal.Add(ew.Name);
            }

            if (retVal.Count > 0)
                return retVal.ToArray();
            else
			    return string.Empty;
        }

		/// <summary>
		/// Chooses slots over destinations as the source of per-user values. A single-instance
		/// activity always uses slots. In succeeding, line and event-succeeding rule contexts,
		/// slots are used only when the activity is not a slot instance. Every other case uses
		/// destinations.
		/// </summary>
		private bool GetFromSlots(ActivityInstance actInst)
		{
			bool fromSlots = false;
			if (actInst.SingleInstance == true)
                fromSlots = true;
            else if (base.ResolverManager.Context is SucceedingRuleContext ||
					 base.ResolverManager.Context is LineRuleContext ||
					 base.ResolverManager.Context is EventSucceedingRuleContext)
		        fromSlots = !(actInst.SlotInstance);
			return fromSlots;
		}

        #endregion

        /// <summary>
        /// Writes back one of three settable properties: process priority, process folio or
        /// activity outcomes. Any other property is ignored without an error.
        /// </summary>
        private void OnSetValueInternal(WorkflowContexts koProp, object value)
        {
            ActivityFinishRuleContext afContext = null;
            switch (koProp)
            {
                case WorkflowContexts.ProcessPriority:
                    // Convert.ToInt32 accepts numbers and numeric strings, turns null into 0, and
                    // throws FormatException for text that is not a number.
                    KOHelper.GetProcessInstance(base.ResolverManager.Context).Priority = Convert.ToInt32(value);   
                    break;
                case WorkflowContexts.ProcessFolio:
                    KOHelper.GetProcessInstance(base.ResolverManager.Context).Folio = value.ToString();
                    break;  
                case WorkflowContexts.ActivityInstanceOutcomeNames:
                    afContext = KOHelper.GetActivityFinishRuleContext(base.ResolverManager.Context);
                    // ValueConverter.ToStringList turns the value into a list of outcome names,
                    // and each listed outcome has its result set to true on the finishing
                    // activity. Outcomes not in the list are left as they were.
                    foreach (String outcome in ValueConverter.ToStringList(value))
                    {
                        afContext.ActivityInstance.SetOutcomeResult(outcome, true);
                    }
                    break;

            }
        }

        /// <summary>
        /// Serialises the event destinations as a fragment such as &lt;dest&gt;&lt;user
        /// name="a"/&gt;&lt;queue name="b"/&gt;&lt;/dest&gt;. OmitXmlDeclaration keeps the
        /// &lt;?xml?&gt; header out, so the result can be embedded directly. User, queue and group
        /// destinations each get their own element name, in collection order.
        /// </summary>
        internal String GetDestinations(SourceCode.KO.Eventing.WorklistItemContext wiContext)
        {
            XmlWriterSettings settings = new XmlWriterSettings() { OmitXmlDeclaration = true };
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                writer.WriteStartElement("dest");
                foreach (Destination d in wiContext.EventDestinations)
                {
                    switch (d.Type)
                    {
                        case DestinationType.User:
                            writer.WriteStartElement("user");
                            break;
                        case DestinationType.Queue:
                            writer.WriteStartElement("queue");
                            break;
                        case DestinationType.Group:
                            writer.WriteStartElement("group");
                            break;
                    }
                    writer.WriteAttributeString("name", d.Name);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Keeps string properties non-null, so OnGetValue does not treat a missing name or
        /// description as a failed lookup.
        /// </summary>
        private string MakeEmptyIfNull(string value)
        {
            return value == null ? string.Empty : value;
        }

        [SuppressMessage("Microsoft.Usage", "CA2241:ProvideCorrectArgumentsToFormattingMethods")]
        private string GetProcessCommentsHtml(ProcessInstance pi)
        {
            StringBuilder sb = new StringBuilder();

            if (pi != null)
            {
                foreach (WorkflowComment c in pi.Comments)
                {
                    sb.Append(string.Format("<b>{0}</b><br/>", HttpUtility.HtmlEncode(c.Message)));
                    sb.Append(string.Format("{0}, {1}<br/><br/>", HttpUtility.HtmlEncode(c.CreatedBy), HttpUtility.HtmlEncode(c.CreatedDate.ToString("MMMM dd yyy hh:mm tt"))));
                }
            }
            return sb.ToString();
        }

        [SuppressMessage("Microsoft.Usage", "CA2241:ProvideCorrectArgumentsToFormattingMethods")]
        private string GetProcessCommentsPlainText(ProcessInstance pi)
        {
            StringBuilder sb = new StringBuilder();

            if (pi != null)
            {
                foreach (WorkflowComment c in pi.Comments)
                {
                    sb.AppendLine(c.Message);
                    sb.Append(string.Format("{0}, {1}", c.CreatedBy, c.CreatedDate.ToString("MMMM dd yyy hh:mm tt")));
                    sb.AppendLine(Environment.NewLine);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Collects only the message text of each comment, in collection order. Unlike the
        /// formatted variants, it does not check pi for null.
        /// </summary>
        private string[] GetProcessCommentsArray(ProcessInstance pi)
        {
            int count = pi.Comments.Count;
            string[] result = new string[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = pi.Comments[i].Message; 
            }
            return result;
        }

        /// <summary>
        /// Encodes each attachment's file content as base64, keeping the attachment order. It
        /// relies on GetFile returning a MemoryStream, and a null stream becomes an empty string.
        /// </summary>
        private string[] GetProcessAttachmentsArray(ProcessInstance pi)
        {
            int count = pi.Attachments.Count;
            string[] result = new string[count];
            for (int i = 0; i < count; i++)
            {
                Stream file = pi.Attachments[i].GetFile();
                result[i] = file != null ? Convert.ToBase64String(((MemoryStream)file).ToArray()) : string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Reads one user attribute for a property, and serves both the originator properties and
        /// the destination user properties. ManagedUsers returns a string array, and every other
        /// property returns a string with null replaced by "".
        /// </summary>
        private object GetUserDetails(WorkflowContexts property, User user, K2LoggerProxy logger, bool issingleinstance)
        {
            // A missing user normally yields an empty string. For a single-instance activity, the
            // logger is called with message number 24149 before that return.
            if (user == null)
            {
                if (issingleinstance)
                {
                    logger.ThrowLogMessage("WorkflowContextFieldPartResolver.GetUserDetails", 24149, null);
                }
                return string.Empty;
            }

            switch (property)
            {
                case WorkflowContexts.ProcessOriginatorName:
                case WorkflowContexts.ActivityInstanceDestUserName:
                    return MakeEmptyIfNull(user.Name);
                case WorkflowContexts.ProcessOriginatorDisplayName:
                case WorkflowContexts.ActivityInstanceDestUserDisplayName:
                    return MakeEmptyIfNull(user.DisplayName);
                case WorkflowContexts.ProcessOriginatorEmail:
                case WorkflowContexts.ActivityInstanceDestUserEmail:
                    return MakeEmptyIfNull(user.Email);
                case WorkflowContexts.ProcessOriginatorDescription:
                case WorkflowContexts.ActivityInstanceDestUserDescription:
                    return MakeEmptyIfNull(user.Description);
                case WorkflowContexts.ProcessOriginatorFQN:
                case WorkflowContexts.ActivityInstanceDestUserFQN:
                    return MakeEmptyIfNull(user.FQN);
                case WorkflowContexts.ProcessOriginatorManagedUsers:
                case WorkflowContexts.ActivityInstanceDestUserManagedUsers:
                    List<string> value = new List<string>();
                    // Null entries in the managed users list become empty strings, so the array
                    // length always matches ManagedUsers.Count.
                    for (int i = 0; i < user.ManagedUsers.Count; i++)
                    {
                        value.Add(MakeEmptyIfNull(user.ManagedUsers[i]));
                    }
                    return value.ToArray();
                case WorkflowContexts.ProcessOriginatorManager:
                case WorkflowContexts.ActivityInstanceDestUserManager:
                    return MakeEmptyIfNull(user.Manager);
                case WorkflowContexts.ProcessOriginatorUserLabel:
                case WorkflowContexts.ActivityInstanceDestUserLabel:
                    return MakeEmptyIfNull(user.UserLabel);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Parses the property name in the same way as OnGetValue, so an unknown name throws
        /// ArgumentException, and then hands the value to OnSetValueInternal.
        /// </summary>
        public override void OnSetValue(string data, object value)
        {
            WorkflowContexts koProp = (WorkflowContexts)Enum.Parse(typeof(WorkflowContexts), data);
            OnSetValueInternal(koProp, value);
        }

    }
}
