namespace SourceCode.Workflow.Shapes.Execution.Core
{
	/// <summary>
	/// WaitMode is used to determine how the activity changes the activity 
	/// instance state when other activities are waiting to be completed
	/// </summary>
	public enum WaitMode
	{
		/// <summary>
		/// There will be no waiting. Once the code has fininshed this
		/// activity will progress to the next activity along the process
		/// path
		/// </summary>
		None = 0,
		/// <summary>
		/// Wait until all incoming activites are completed
		/// </summary>
		All = 1,
		/// <summary>
		/// Wait only until one of the incoming activities is completed
		/// </summary>
		First = 2
	}
}
