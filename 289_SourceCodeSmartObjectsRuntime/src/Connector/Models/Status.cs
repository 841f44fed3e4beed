/*
 * Upsert outcome; only Error makes DeployConnectorAsync report failure.
 */
namespace SourceCode.SmartObjects.Runtime.Connector.Models
{
    enum Status
    {
        Created,
        Updated,
        Error
    }
}
