namespace SourceCode.Workflow.Design.WorkingHours
{
	/// <summary>
	/// Working Hours zone configuration.
	/// </summary>
	public interface IWorkingHoursZone
	{
		/// <summary>
		/// Indicate whether to use the default zone.
		/// </summary>
		bool UseDefaultZone { get; set; }
		
		/// <summary>
		/// The zone field (when not using the default zone).
		/// </summary>
		SourceCode.Workflow.Authoring.K2Field Zone { get; set; }
	}
}
