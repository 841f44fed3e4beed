namespace SourceCode.Forms.Controls.Web.ControlPack.Service.Filter
{
	/// <summary>
	/// The worklist field a filter or sort applies to, under the names the worklist's pickers post: the
	/// workflow client's WCField names, and the worklist columns' names for some of them (Status, Data, Folio,
	/// Priority and the metadata fields). Criteria maps them to WCField by name.
	/// </summary>
	public enum CriteriaField
	{
		WorklistItemStatus,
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
		DueDate,
		Status,
		Data,
		Folio,
		Priority,
		ProcessMetadata,
		ActivityMetadata,
		EventMetadata
	}
}
