namespace SourceCode.SmartObjects.Services.ServiceSDK.Types
{
	[System.Serializable]
	public enum MessageSeverity
	{
		/// <summary>
		/// Informational messages are currently not used and should be avioded
		/// </summary>
		Information,

		/// <summary>
		/// Warning messages are thrown to cause a retry. The retry count is hard coded to 3
		/// </summary>
		Warning,

		/// <summary>
		/// Error messages are thrown to show exceptions and failure
		/// </summary>
		Error,

		/// <summary>
		/// This member has no documented meaning and was added after Error, so Error keeps its
		/// value of 2.
		/// </summary>
		General
	}
}
