/*
 * Three broker entry points: describe schema, get config section, execute.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage
{
    public interface ICloudStorageBroker
    {
        void DescribeSchema();

        void GetConfigSection();

        void Execute();
    }
}
