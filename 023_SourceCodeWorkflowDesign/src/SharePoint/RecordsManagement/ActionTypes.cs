namespace SourceCode.Workflow.Design.SharePoint.RecordsManagement
{
	/// <summary>
	/// Available types of RM actions
	/// </summary>
	public enum ActionTypes
	{
		/// <summary>
		/// The RM Action should target the Create Hold RM action.
		/// </summary>
		CreateHold = 1,
		/// <summary>
		/// The RM Action should target the Release Record Hold RM action.
		/// </summary>
		ReleaseHold = 2,
		/// <summary>
		/// The RM Action should target the Delete Hold RM action.
		/// </summary>
		DeleteHold = 3,
		/// <summary>
		/// The RM Action should target the Send Document RM action.
		/// </summary>
		SendDocument = 4,		
		/// <summary>
		/// The RM Action should target the Delete Record RM action.
		/// </summary>
		DeleteRecord = 5,
		/// <summary>
		/// The RM Action should target the Place Record On Hold RM action.
		/// </summary>
		PlaceRecordOnHold = 6,
		/// <summary>
		/// The RM Action should target the Remove Record Hold RM action.
		/// </summary>
		RemoveRecordHold = 7
	}
}
