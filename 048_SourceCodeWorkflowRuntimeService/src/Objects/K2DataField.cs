namespace SourceCode.Workflow.RuntimeServices.Objects
{
	/// <summary>
	/// A data field by name, with its value.
	/// </summary>
	public class K2DataField
	{
		public string Name { get; set; }

		public object Value { get; set; }
	}
}
