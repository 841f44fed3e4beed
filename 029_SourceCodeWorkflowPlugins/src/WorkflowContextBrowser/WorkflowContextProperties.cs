/*
 * Numbers the workflow context properties. Most members take the value after the previous member,
 * but explicit assignments move a few out of sequence. The 66 members still take each value from 0
 * to 65 exactly once, and adding a member without a value shifts every later implicit value.
 */
namespace SourceCode.Workflow.Plugins.WorkflowContextBrowser
{
    public enum WorkflowContextProperties
    {
        ProcessId,
        ProcessName,
        ProcessDescription,
        ProcessGuid,
        ProcessFolio,
        ProcessPriority,
        ProcessExpectedDuration,
        ProcessStartDate,
        ProcessOriginatorName,
        /// <summary>
        /// Set to 56, out of order; ProcessOriginatorName above is 8.
        /// </summary>
        ProcessOriginatorDisplayName = 56,
        /// <summary>
        /// Numbering resumes at 9, so the members after it keep their values; for example,
        /// ActivityInstanceId is 15.
        /// </summary>
        ProcessOriginatorEmail = 9,
        ProcessOriginatorDescription,
        ProcessOriginatorFQN,
        ProcessOriginatorManagedUsers,
        ProcessOriginatorManager,
        ProcessOriginatorUserLabel,
        ActivityInstanceId,
        ActivityInstanceName,
        ActivityInstanceDescription,
        ActivityInstanceExpectedDuration,
        ActivityInstancePriority,
        ActivityInstanceStartDate,
        ActivityInstanceFinishDate,
        ActivityInstanceSlots,
        /// <summary>
        /// Set to 65, the highest value; ActivityInstanceSlots above is 22.
        /// </summary>
        ActivityInstanceStatus = 65,
        /// <summary>
        /// Numbering resumes at 23, straight after Slots.
        /// </summary>
        ActivityInstanceDestId = 23,
        ActivityInstanceDestStartDate,
        ActivityInstanceDestFinishDate,
        ActivityInstanceDestUserEmail,
        ActivityInstanceDestUserName,
        /// <summary>
        /// Set to 57, out of order; DestUserName above is 27.
        /// </summary>
        ActivityInstanceDestUserDisplayName = 57,
        /// <summary>
        /// Numbering resumes at 28 and runs unbroken to WorklistItemSerialNumber at 55.
        /// </summary>
        ActivityInstanceDestUserDescription = 28,
        ActivityInstanceDestUserFQN,
        ActivityInstanceDestUserManagedUsers,
        ActivityInstanceDestUserManager,
        ActivityInstanceDestUserLabel,
        ActivityInstanceDestInstanceData,
        ActivityInstanceDestStatus,
        EventInstanceId,
        EventInstanceName,
        EventInstanceDescription,
        EventInstanceExpectedDuration,
        EventInstancePriority,
        EventInstanceStartDate,
        EventInstanceFinishDate,
        LineInstanceId,
        LineInstanceName,
        LineInstanceDescription,
        WorkFlowItemContextData,
        WorkFlowItemContextPlatform,
        WorkFlowItemContextEventDestinations,
        WorkFlowItemContextProcessName,
        WorkFlowItemContextProcessFullName,
        WorkFlowItemContextProcessFolio,
        WorklistConfiguredActions,
        WorklistConfiguredActionsWithDescriptions,
        WorklistStandardActions,
        WorklistStandardActionsWithDescriptions,
        WorklistItemSerialNumber,
        /// <summary>
        /// Set to 58, just after the explicit 56 and 57, so the members after it run from 59 to
        /// WorklistStandardActionsHtml at 64.
        /// </summary>
        ProcessComments = 58,
        ProcessAttachments,
        ProcessCommentsFormatted,
        ProcessAttachmentsFunction,
        ActivityInstanceDisplayName,
        WorklistStandardActionsText,
        WorklistStandardActionsHtml
    }
}
