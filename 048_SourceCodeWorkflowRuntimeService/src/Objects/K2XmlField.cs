namespace SourceCode.Workflow.RuntimeServices.Objects
{
	/// <summary>
	/// An XML field by name, with its value.
	/// </summary>
	public class K2XmlField
	{
		public string Name { get; set; }

		public string Value { get; set; }
	}
}
