using System;
using SourceCode.Framework;

namespace SourceCode.Workflow.Design
{
    /// <summary>
    /// Enumeration for known WorkFlow Context properties
    /// </summary>
    public enum WorkflowContextProperty
    {
        /// <summary>
        /// Attribute that defines the unique identifier of the workflow process
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ProcessId"
            , typeof(WorkflowContextProperty))]
        ProcessId = 0,

        /// <summary>
        /// Attribute that defines the name of the workflow process
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ProcessName"
            , typeof(WorkflowContextProperty))]
        ProcessName,

        /// <summary>
        /// Attribute that defines the description of the workflow process
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ProcessDescription"
            , typeof(WorkflowContextProperty))]
        ProcessDescription,

        /// <summary>
        /// Attribute that defines the GUID of the workflow process
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ProcessGuid"
            , typeof(WorkflowContextProperty))]
        ProcessGuid,

        /// <summary>
        /// Attribute that defines the folio of the workflow process
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ProcessFolio"
            , typeof(WorkflowContextProperty))]
        ProcessFolio,

        /// <summary>
        /// Attribute that defines the priority of the workflow process
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ProcessPriority"
            , typeof(WorkflowContextProperty))]
        ProcessPriority,

        /// <summary>
        /// Attribute that defines the expected duration of the workflow process
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ProcessExpectedDuration"
            , typeof(WorkflowContextProperty))]
        ProcessExpectedDuration,

        /// <summary>
        /// Attribute that defines the start date of the workflow process
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ProcessStartDate"
            , typeof(WorkflowContextProperty))]
        ProcessStartDate,

        /// <summary>
        /// Attribute that defines the originator name of the workflow process
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ProcessOriginatorName"
            , typeof(WorkflowContextProperty))]
        ProcessOriginatorName,

        /// <summary>
        /// Attribute that defines the display name of the workflow process originator
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ProcessOriginatorDisplayName"
            , typeof(WorkflowContextProperty))]
        ProcessOriginatorDisplayName = 56,

        /// <summary>
        /// Attribute that defines the email of the workflow process originator
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ProcessOriginatorEmail"
            , typeof(WorkflowContextProperty))]
        ProcessOriginatorEmail = 9,

        /// <summary>
        /// Attribute that defines the description of the originator of the workflow process
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ProcessOriginatorDescription"
            , typeof(WorkflowContextProperty))]
        ProcessOriginatorDescription,

        /// <summary>
        /// Attribute that defines the FQN of the originator of the workflow process
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ProcessOriginatorFQN"
            , typeof(WorkflowContextProperty))]
        ProcessOriginatorFQN,

        /// <summary>
        /// Attribute that defines the managed users of the workflow process originator
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ProcessOriginatorManagedUsers"
            , typeof(WorkflowContextProperty))]
        ProcessOriginatorManagedUsers,

        /// <summary>
        /// Attribute that defines the manager of the workflow process originator
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ProcessOriginatorManager"
            , typeof(WorkflowContextProperty))]
        ProcessOriginatorManager,

        /// <summary>
        /// Attribute that defines the user label of the workflow process originator
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ProcessOriginatorUserLabel"
            , typeof(WorkflowContextProperty))]
        ProcessOriginatorUserLabel,

        /// <summary>
        /// Attribute that defines the unique identifier of the activity instance
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ActivityInstanceId"
            , typeof(WorkflowContextProperty))]
        ActivityInstanceId,

        /// <summary>
        /// Attribute that defines the name of the activity instance
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ActivityInstanceName"
            , typeof(WorkflowContextProperty))]
        ActivityInstanceName,

        /// <summary>
        /// Attribute that defines the description of activity instance
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ActivityInstanceDescription"
            , typeof(WorkflowContextProperty))]
        ActivityInstanceDescription,

        /// <summary>
        /// Attribute that defines the expected duration for the activity instance
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ActivityInstanceExpectedDuration"
            , typeof(WorkflowContextProperty))]
        ActivityInstanceExpectedDuration,

        /// <summary>
        /// Attribute that defines the priority of the activity instance
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ActivityInstancePriority"
            , typeof(WorkflowContextProperty))]
        ActivityInstancePriority,

        /// <summary>
        /// Attribute that defines the start date of the activity instance
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ActivityInstanceStartDate"
            , typeof(WorkflowContextProperty))]
        ActivityInstanceStartDate,

        /// <summary>
        /// Attribute that defines the finish date of the activity instance
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ActivityInstanceFinishDate"
            , typeof(WorkflowContextProperty))]
        ActivityInstanceFinishDate,

        /// <summary>
        /// Attribute that defines the number of slots (destinations) assigned to the activity instance
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ActivityInstanceSlots"
            , typeof(WorkflowContextProperty))]
        ActivityInstanceSlots,

        /// <summary>
        /// Attribute that defines the unique identifier of the destination in context
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ActivityInstanceDestId"
            , typeof(WorkflowContextProperty))]
        ActivityInstanceDestId,

        /// <summary>
        /// Attribute that defines the start date of the activity destination in context
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ActivityInstanceDestStartDate"
            , typeof(WorkflowContextProperty))]
        ActivityInstanceDestStartDate,

        /// <summary>
        /// Attribute that defines the finish date  of the activity destination in context
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ActivityInstanceDestFinishDate"
            , typeof(WorkflowContextProperty))]
        ActivityInstanceDestFinishDate,

        /// <summary>
        /// Attribute that defines the email of the user of the activity destination in context
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ActivityInstanceDestUserEmail"
            , typeof(WorkflowContextProperty))]
        ActivityInstanceDestUserEmail,

        /// <summary>
        /// Attribute that defines the name of the user of the activity destination in context
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ActivityInstanceDestUserName"
            , typeof(WorkflowContextProperty))]
        ActivityInstanceDestUserName,

        /// <summary>
        /// Attribute that defines the display name of the user of the activity destination in context
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ActivityInstanceDestUserDisplayName"
            , typeof(WorkflowContextProperty))]
        ActivityInstanceDestUserDisplayName = 57,

        /// <summary>
        /// Attribute that defines the description of the user of the activity destination in context
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ActivityInstanceDestUserDescription"
            , typeof(WorkflowContextProperty))]
        ActivityInstanceDestUserDescription = 28,

        /// <summary>
        /// Attribute that defines the FQN of the user of the activity destination in context
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ActivityInstanceDestUserFQN"
            , typeof(WorkflowContextProperty))]
        ActivityInstanceDestUserFQN,

        /// <summary>
        /// Attribute that defines the managed users of  of the user of the activity destination in context
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ActivityInstanceDestUserManagedUsers"
            , typeof(WorkflowContextProperty))]
        ActivityInstanceDestUserManagedUsers,

        /// <summary>
        /// Attribute that defines the manager of the user of the activity destination in context
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ActivityInstanceDestUserManager"
            , typeof(WorkflowContextProperty))]
        ActivityInstanceDestUserManager,

        /// <summary>
        /// Attribute that defines the user label of the user of the activity destination in context
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ActivityInstanceDestUserLabel"
            , typeof(WorkflowContextProperty))]
        ActivityInstanceDestUserLabel,

        /// <summary>
        /// Attribute that defines the instance data of the activity destination in context
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ActivityInstanceDestInstanceData"
            , typeof(WorkflowContextProperty))]
        ActivityInstanceDestInstanceData,

        /// <summary>
        /// Attribute that defines the status of the activity destination in context
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ActivityInstanceDestStatus"
            , typeof(WorkflowContextProperty))]
        ActivityInstanceDestStatus,

        /// <summary>
        /// Attribute that defines the unique identifier of the event instance
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_EventInstanceId"
            , typeof(WorkflowContextProperty))]
        EventInstanceId,

        /// <summary>
        /// Attribute that defines the name of the event instance
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_EventInstanceName"
            , typeof(WorkflowContextProperty))]
        EventInstanceName,

        /// <summary>
        /// Attribute that defines the description of the event instance
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_EventInstanceDescription"
            , typeof(WorkflowContextProperty))]
        EventInstanceDescription,

        /// <summary>
        /// Attribute that defines the expected duration of the event instance
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_EventInstanceExpectedDuration"
            , typeof(WorkflowContextProperty))]
        EventInstanceExpectedDuration,

        /// <summary>
        /// Attribute that defines the priority of the event instance
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_EventInstancePriority"
            , typeof(WorkflowContextProperty))]
        EventInstancePriority,

        /// <summary>
        /// Attribute that defines the start date of the event instance
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_EventInstanceStartDate"
            , typeof(WorkflowContextProperty))]
        EventInstanceStartDate,

        /// <summary>
        /// Attribute that defines the finish date of the event instance
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_EventInstanceFinishDate"
            , typeof(WorkflowContextProperty))]
        EventInstanceFinishDate,

        /// <summary>
        /// Attribute that defines the unique identifier of the line instance
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_LineInstanceId"
            , typeof(WorkflowContextProperty))]
        LineInstanceId,

        /// <summary>
        /// Attribute that defines the name of the line instance
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_LineInstanceName"
            , typeof(WorkflowContextProperty))]
        LineInstanceName,

        /// <summary>
        /// Attribute that defines the description of the line instance
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_LineInstanceDescription"
            , typeof(WorkflowContextProperty))]
        LineInstanceDescription,

        /// <summary>
        /// Attribute that defines the context data of the workflow item
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_WorkFlowItemContextData"
            , typeof(WorkflowContextProperty))]
        WorkFlowItemContextData,

        /// <summary>
        /// Attribute that defines the platform of the workflow item
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_WorkFlowItemContextPlatform"
            , typeof(WorkflowContextProperty))]
        WorkFlowItemContextPlatform,

        /// <summary>
        /// Attribute that defines the event destinations of the workflow item
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_WorkFlowItemContextEventDestinations"
            , typeof(WorkflowContextProperty))]
        WorkFlowItemContextEventDestinations,

        /// <summary>
        /// Attribute that defines the process name of the workflow item
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_WorkFlowItemContextProcessName"
            , typeof(WorkflowContextProperty))]
        WorkFlowItemContextProcessName,

        /// <summary>
        /// Attribute that defines the full name of the workflow item
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_WorkFlowItemContextProcessFullName"
            , typeof(WorkflowContextProperty))]
        WorkFlowItemContextProcessFullName,

        /// <summary>
        /// Attribute that defines the folio of the workflow item
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_WorkFlowItemContextProcessFolio"
            , typeof(WorkflowContextProperty))]
        WorkFlowItemContextProcessFolio,

        /// <summary>
        /// Attribute that defines the configured actions of the worklist item
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_WorklistConfiguredActions"
            , typeof(WorkflowContextProperty))]
        WorklistConfiguredActions,

        /// <summary>
        /// Attribute that defines the configured actions (including descriptions) of the worklist item
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_WorklistConfiguredActionsWithDescriptionsons"
            , typeof(WorkflowContextProperty))]
        WorklistConfiguredActionsWithDescriptions,

        /// <summary>
        /// Attribute that defines the standard actions of the worklist item
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_WorklistStandardActions"
            , typeof(WorkflowContextProperty))]
        WorklistStandardActions,

        /// <summary>
        /// Attribute that defines the standard actions (including descriptions) of the worklist item
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_WorklistStandardActionsWithDescriptions"
            , typeof(WorkflowContextProperty))]
        WorklistStandardActionsWithDescriptions,

        /// <summary>
        /// Attribute that defines the serial number of the worklist item
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_WorklistItemSerialNumber"
            , typeof(WorkflowContextProperty))]
        WorklistItemSerialNumber,

        /// <summary>
        /// Attribute that defines the comments of the workflow process
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ProcessComments"
            , typeof(WorkflowContextProperty))]
        ProcessComments = 58,

        /// <summary>
        /// Attribute that defines the attachments of the workflow process
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ProcessAttachments"
            , typeof(WorkflowContextProperty))]
        ProcessAttachments,

        /// <summary>
        /// Attribute that defines the formatted comments of the workflow process
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ProcessCommentsFormatted"
            , typeof(WorkflowContextProperty))]
        ProcessCommentsFormatted,

        /// <summary>
        /// Attribute that defines the attachments function of the workflow process
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ProcessAttachmentsFunction"
            , typeof(WorkflowContextProperty))]
        ProcessAttachmentsFunction,

        /// <summary>
        /// Attribute that defines the display named of the activity instance
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ActivityInstanceDisplayName"
            , typeof(WorkflowContextProperty))]
        ActivityInstanceDisplayName,

        /// <summary>
        /// Attribute that defines the standard actions of a workflow's worklist  item. Actions are concatenated by ';'
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_WorklistStandardActionsText"
            , typeof(WorkflowContextProperty))]
        WorklistStandardActionsText,

        /// <summary>
        /// Attribute that defines the standard actions of a workflow's worklist item in an HTML table
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_WorklistStandardActionsHtml"
            , typeof(WorkflowContextProperty))]
        WorklistStandardActionsHtml,

        /// <summary>
        /// Attribute that defines the status of the activity instance
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ActivityInstanceStatus"
            , typeof(WorkflowContextProperty))]
        ActivityInstanceStatus,

        /// <summary>
        /// Attribute that defines the outcome names of the activity instance
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ActivityInstanceOutcomeNames"
            , typeof(WorkflowContextProperty))]
        ActivityInstanceOutcomeNames,

        /// <summary>
        /// Attribute that defines the outcome name of the line instance
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_LineInstanceOutcomeName"
            , typeof(WorkflowContextProperty))]
        LineInstanceOutcomeName,

        /// <summary>
        /// Attribute that defines the instruction of the worklist item
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_WorklistItemInstruction"
            , typeof(WorkflowContextProperty))]
        WorklistItemInstruction,

        /// <summary>
        /// Attribute that defines the error message of the process
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ProcessErrorMessage"
            , typeof(WorkflowContextProperty))]
        ProcessErrorMessage,

        /// <summary>
        /// Attribute that defines the error date of the process
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ProcessErrorDate"
            , typeof(WorkflowContextProperty))]
        ProcessErrorDate,

        /// <summary>
        /// Attribute that defines the category of the process
        /// </summary>
        [Description("SourceCode.Workflow.Properties.Resources", "WorkflowContextProperty_ProcessCategory"
            , typeof(WorkflowContextProperty))]
        ProcessCategory,

        /// <summary>
        /// A link to a forms page
        /// </summary>
        FormsPage,
        AvailableActions,
        ProcessOriginator,
        RecipientDisplayName,
        RecipientEmail,
        RecipientFqn,
        RecipientManagedUsers,
        RecipientName,
        StandardActions,
        UserFQN,
        // Read by the web designer's dynamic events: the user and manager in Active Directory, the
        // workflow's URL and each property of all recipients at once.
        ADUserName,
        ADManagerName,
        WorkflowURL,
        RecipientsDisplayNames,
        RecipientsFullNames,
        RecipientsEmailAddresses,
        RecipientsEmailAddressesWithCN,
        RecipientsMobileNumbers,
        // The address that opens the worklist item (the task) of the destination in context, which the
        // notification and client event pages put in their messages.
        WorklistItemUrl
    }
}
