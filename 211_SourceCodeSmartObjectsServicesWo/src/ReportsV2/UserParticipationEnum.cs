namespace SourceCode.SmartObjects.Services.WorkflowReporting.ReportsV2
{
	/// <summary>
	/// PLEASE NOTE!!! Must be in synch with the same enum used for security
	/// </summary>
	enum UserParticipationEnum
	{
		/// <summary>
		/// Do NOT filter investigated processes based on user
		/// </summary>
		Any	= 0x01,
		/// <summary>
		/// Only process a process if the user STARTED it
		/// </summary>
		Started = 0x02,
		/// <summary>
		/// Only process a process if the user has PARTICIPATED in it
		/// </summary>
		Participated = 0x04,
	}
}
