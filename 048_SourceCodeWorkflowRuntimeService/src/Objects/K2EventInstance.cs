namespace SourceCode.Workflow.RuntimeServices.Objects
{
	/// <summary>
	/// The event instance of a worklist item.
	/// </summary>
	public class K2EventInstance
	{
		public int ID { get; set; }

		public string Name { get; set; }

		public string Description { get; set; }

		public string MetaData { get; set; }

		public int Priority { get; set; }

		public int ExpectedDuration { get; set; }

		public string StartDate { get; set; }
	}
}
