/*
 * Property contract that adds default value, name, data type and flags to IMetadata.
 */
namespace SourceCode.SmartObjects.ServiceBrokerStore
{
	public interface ISmartObjectProperty : IMetadata
	{
		string DefaultValue { get; }
		string Name { get; }
		bool Required { get; }
		bool System { get; }
		SmartObjectDataType Type { get; }
		bool Unique { get; }
	}
}
