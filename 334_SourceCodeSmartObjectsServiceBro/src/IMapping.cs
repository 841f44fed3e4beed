/*
 * Mapping contract with name, type and value, plus MappingType's four kinds.
 */
namespace SourceCode.SmartObjects.ServiceBrokerStore
{
	public interface IMapping
	{
		string Name { get; }
		MappingType Type { get; }
		string Value { get; }
	}

	public enum MappingType
	{
		Property,
		Parameter,
		Value,
		System,
	}
}
