/*
 * Returns an IConfigurationRepository bound to the given environment Guid.
 */
namespace SourceCode.Configuration.Interfaces;

public interface IRepositoryFactory
{
    IConfigurationRepository GetRepository(Guid environmentId);
}
