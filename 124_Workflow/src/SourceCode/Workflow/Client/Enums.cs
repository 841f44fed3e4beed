/*
 * Defines the numeric codes the workflow client shares with its server: kinds of async job, token,
 * impersonation, data, destination and message, plus the field, comparison, logical, sort and
 * owner codes used to build worklist filters. Each enum fixes its own underlying type (int, ushort
 * or byte).
 */
namespace SourceCode.Workflow.Client
{
	public enum AsyncType : int
	{
		Empty = 0,
		Escalation = 1,
		StartActivity = 2,
		WakeWorklistItem = 3,
		DestQueueProcInst = 4,
		ProcessEscalation = 5,
		EventEscalation = 6,
		WorkListShare = 7,
		ProcRights = 8,
		RunProcInst = 9,
	}

	public enum ClaimsTokenType : ushort
	{
		SAML11 = 1,
		SAML2 = 2,
	}

	public enum DataType : int
	{
		TypeBoolean = 1,
		TypeDate = 2,
		TypeDecimal = 3,
		TypeDouble = 4,
		TypeInteger = 5,
		TypeLong = 6,
		TypeString = 7,
		TypeBinary = 8,
	}

	public enum DestinationType : int
	{
		User = 1,
		Role = 2,
		Group = 3,
		SmartObject = 4,
	}

	public enum ImpersonationType : ushort
	{
		UserRequested = 1,
		PassThrough = 2,
	}

	public enum MessageType : byte
	{
		Error = 0,
		Authenticate = 1,
		FunctionServer = 2,
		FunctionManager = 3,
		FunctionBoth = 4,
		Information = 5,
		Cluster = 6,
		Reset = 7,

		// The names the management host server (202) sends its commands under. The workflow
		// server finds each command by the function name in its archive, so all go as function calls.
		Message = FunctionServer,
		Reply = FunctionServer,
		SUCCESSORERROR = FunctionServer,
		Set = FunctionServer,
		Management = FunctionServer,
		SmartPropertyUpdate = FunctionServer,
		Designer = FunctionServer,
	}

	public enum ShareType : int
	{
		None = 0,
		OOF = 1,
		WorkList = 2,
	}

	public enum UserStatuses : int
	{
		None = 0,
		OOF = 1,
		Available = 2,
	}

	public enum WCCompare : int
	{
		Equal = 0,
		NotEqual = 1,
		Less = 2,
		LessOrEqual = 3,
		Greater = 4,
		GreaterOrEqual = 5,
		Like = 6,
		NotLike = 7,
	}

	/// <summary>
	/// None is 30 and sits among the real fields, so it is not the zero default; a default WCField
	/// is WorklistItemStatus.
	/// </summary>
	public enum WCField : int
	{
		WorklistItemStatus = 0,
		ProcessName = 1,
		ProcessFullName = 2,
		ProcessFolder = 3,
		ProcessDescription = 4,
		ProcessMetaData = 5,
		ProcessPriority = 6,
		ProcessExpectedDuration = 7,
		ProcessFolio = 8,
		ProcessStartDate = 9,
		ProcessData = 10,
		ProcessXml = 11,
		ActivityName = 12,
		ActivityDescription = 13,
		ActivityMetaData = 14,
		ActivityPriority = 15,
		ActivityExpectedDuration = 16,
		ActivityStartDate = 17,
		ActivityData = 18,
		ActivityXml = 19,
		EventName = 20,
		EventDescription = 21,
		EventMetaData = 22,
		EventPriority = 23,
		EventExpectedDuration = 24,
		EventStartDate = 25,
		ProcessID = 26,
		ProcessStatus = 27,
		RowNumber = 28,
		WorklistItemOwner = 29,
		None = 30,
		SerialNumber = 31,
		ActivityDisplayName = 32,
		DueDate = 33,
		// The worklist control pack's (228) names for the fields above.
		Status = WorklistItemStatus,
		Data = ProcessData,
		Folio = ProcessFolio,
		Priority = ProcessPriority,
		ProcessMetadata = ProcessMetaData,
		ActivityMetadata = ActivityMetaData,
		EventMetadata = EventMetaData,
	}

	/// <summary>
	/// Not marked [Flags], yet every value from AndBracket on is a single distinct bit; And is 0,
	/// so a default WCLogical means And.
	/// </summary>
	public enum WCLogical : int
	{
		And = 0,
		Or = 1,
		AndBracket = 2,
		OrBracket = 4,
		StartBracket = 8,
		EndBracket = 16,
	}

	public enum WCSortOrder : int
	{
		Ascending = 0,
		Descending = 1,
	}

	/// <summary>
	/// No member has the value 0, so a default WCWorklistItemOwner names none of the three; the
	/// three values are distinct bits.
	/// </summary>
	public enum WCWorklistItemOwner : int
	{
		Me = 1,
		Other = 2,
		Custom = 4,
	}

	public enum WorklistStatus : int
	{
		Available = 0,
		Open = 1,
		Allocated = 2,
		Sleep = 3,
		Completed = 4,
	}
}
