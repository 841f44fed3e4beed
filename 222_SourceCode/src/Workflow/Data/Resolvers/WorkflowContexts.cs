/*
 * Public enum of workflow context values with explicit numbers 0 through 71, each used once.
 * Members are listed by subject rather than by number, so the numbers stay fixed when members are
 * inserted.
 */
namespace SourceCode.Workflow.Data.Resolvers
{
	public enum WorkflowContexts
	{
		ProcessId = 0,
		ProcessName = 1,
		ProcessDescription = 2,
		ProcessGuid = 3,
		ProcessFolio = 4,
		ProcessPriority = 5,
		ProcessExpectedDuration = 6,
		ProcessStartDate = 7,
		ProcessOriginatorName = 8,
		/// <summary>
		/// This member is numbered 56 although it is listed among the originator fields 8 to 14;
		/// code and stored data see the explicit value, not the position.
		/// </summary>
		ProcessOriginatorDisplayName = 56,
		ProcessOriginatorEmail = 9,
		ProcessOriginatorDescription = 10,
		ProcessOriginatorFQN = 11,
		ProcessOriginatorManagedUsers = 12,
		ProcessOriginatorManager = 13,
		ProcessOriginatorUserLabel = 14,
		ActivityInstanceId = 15,
		ActivityInstanceName = 16,
		ActivityInstanceDescription = 17,
		ActivityInstanceExpectedDuration = 18,
		ActivityInstancePriority = 19,
		ActivityInstanceStartDate = 20,
		ActivityInstanceFinishDate = 21,
		ActivityInstanceSlots = 22,
		ActivityInstanceDestId = 23,
		ActivityInstanceDestStartDate = 24,
		ActivityInstanceDestFinishDate = 25,
		ActivityInstanceDestUserEmail = 26,
		ActivityInstanceDestUserName = 27,
		/// <summary>
		/// Like 56 above, 57 is numbered apart from its neighbours.
		/// </summary>
		ActivityInstanceDestUserDisplayName = 57,
		ActivityInstanceDestUserDescription = 28,
		ActivityInstanceDestUserFQN = 29,
		ActivityInstanceDestUserManagedUsers = 30,
		ActivityInstanceDestUserManager = 31,
		ActivityInstanceDestUserLabel = 32,
		ActivityInstanceDestInstanceData = 33,
		ActivityInstanceDestStatus = 34,
		/// <summary>
		/// 65 and 66 sit after 34 in the listing; numbering by position would have shifted every
		/// later member.
		/// </summary>
		ActivityInstanceStatus = 65,
		ActivityInstanceOutcomeNames = 66,
		EventInstanceId = 35,
		EventInstanceName = 36,
		EventInstanceDescription = 37,
		EventInstanceExpectedDuration = 38,
		EventInstancePriority = 39,
		EventInstanceStartDate = 40,
		EventInstanceFinishDate = 41,
		LineInstanceId = 42,
		LineInstanceName = 43,
		LineInstanceDescription = 44,
		WorkFlowItemContextData = 45,
		WorkFlowItemContextPlatform = 46,
		WorkFlowItemContextEventDestinations = 47,
		WorkFlowItemContextProcessName = 48,
		WorkFlowItemContextProcessFullName = 49,
		WorkFlowItemContextProcessFolio = 50,
		WorklistConfiguredActions = 51,
		WorklistConfiguredActionsWithDescriptions = 52,
		WorklistStandardActions = 53,
		WorklistStandardActionsWithDescriptions = 54,
		WorklistItemSerialNumber = 55,
		ProcessComments = 58,
		ProcessAttachments = 59,
		ProcessCommentsFormatted = 60,
		ProcessAttachmentsFunction = 61,
		ActivityInstanceDisplayName = 62,
		WorklistStandardActionsText = 63,
		WorklistStandardActionsHtml = 64,
		/// <summary>
		/// 67 follows 64 in this block, since 65 and 66 are used above.
		/// </summary>
		LineInstanceOutcomeName = 67,
		WorklistItemInstruction = 68,
		ProcessErrorMessage = 69,
		ProcessErrorDate = 70,
		/// <summary>
		/// The highest value is 71, so the next unused number is 72.
		/// </summary>
		ProcessCategory = 71
	}
}
