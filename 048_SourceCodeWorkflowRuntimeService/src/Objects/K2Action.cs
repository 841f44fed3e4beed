namespace SourceCode.Workflow.RuntimeServices.Objects
{
	/// <summary>
	/// An action of a worklist item; one marked Execute is taken when the item comes back.
	/// </summary>
	public class K2Action
	{
		public string Name { get; set; }

		public bool Execute { get; set; }

		public bool ExecuteSync { get; set; }
	}
}
