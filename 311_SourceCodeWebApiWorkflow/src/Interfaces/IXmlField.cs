namespace SourceCode.Web.Api.Workflow.Interfaces
{

	/// <summary>
	/// A settable XML field: name, category, hidden flag, metadata, value, schema and XSL.
	/// </summary>
	public interface IXmlField
	{
		string Category { get; set; }
		bool Hidden { get; set; }
		string MetaData { get; set; }
		string Name { get; set; }
		string Schema { get; set; }
		string Value { get; set; }
		string Xsl { get; set; }
	}
}
