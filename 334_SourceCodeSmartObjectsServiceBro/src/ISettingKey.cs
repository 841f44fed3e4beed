/*
 * Setting key contract with name, value, and required and protected flags.
 */
namespace SourceCode.SmartObjects.ServiceBrokerStore
{
	public interface ISettingKey
	{
		bool IsProtectedField { get; }
		bool HasProtectedValue { get; }
		bool IsRequired { get; }
		string Name { get; }
		string Value { get; }
	}
}
