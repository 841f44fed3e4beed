/*
 * One process data field: its name, category, hidden flag, metadata, value type and settable
 * value.
 */
using SourceCode.Workflow.Client;

namespace SourceCode.Web.Api.Workflow.Interfaces
{
	public interface IDataField
	{
		string Category { get; }
		bool Hidden { get; }
		string MetaData { get; }
		string Name { get; }
		object Value { get; set; }
		DataType ValueType { get; }
	}
}
