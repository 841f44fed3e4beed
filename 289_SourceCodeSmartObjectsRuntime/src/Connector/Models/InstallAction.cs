/*
 * Chooses whether UpsertServiceType registers a new service type or updates an existing one.
 */
namespace SourceCode.SmartObjects.Runtime.Connector.Models
{
    enum InstallAction
    {
        Create,
        Update,
    }
}
