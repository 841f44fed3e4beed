/*
 * One key/value runtime configuration entry tied to a provider instance, given both by id and as
 * an object.
 */
namespace SourceCode.Sync.Interfaces
{
	public interface IProviderInstanceRuntimeConfigEntry
	{
		int Id { get; }

		int ProviderInstanceId { get; }

		IProviderInstance ProviderInstance { get; }

		string ConfigKey { get; }

		string ConfigValue { get; }
	}
}
