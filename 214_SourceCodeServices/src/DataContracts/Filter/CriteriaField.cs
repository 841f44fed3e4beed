namespace SourceCode.Services.DataContracts.Filter
{
	/// <summary>
	/// The worklist field a filter or sort applies to, numbered as the workflow client's WCField.
	/// </summary>
	public enum CriteriaField : int
	{
		WorklistItemStatus = 0,
		ProcessName,
		ProcessFullName,
		ProcessFolder,
		ProcessDescription,
		ProcessMetaData,
		ProcessPriority,
		ProcessExpectedDuration,
		ProcessFolio,
		ProcessStartDate,
		ProcessData,
		ProcessXml,
		ActivityName,
		ActivityDescription,
		ActivityMetaData,
		ActivityPriority,
		ActivityExpectedDuration,
		ActivityStartDate,
		ActivityData,
		ActivityXml,
		EventName,
		EventDescription,
		EventMetaData,
		EventPriority,
		EventExpectedDuration,
		EventStartDate,
		ProcessID,
		ProcessStatus,
		RowNumber,
		WorklistItemOwner,
		None,
		SerialNumber,
		ActivityDisplayName,
		DueDate
	}
}
