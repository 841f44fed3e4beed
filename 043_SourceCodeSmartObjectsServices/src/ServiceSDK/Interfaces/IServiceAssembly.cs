/*
 * Internal service-assembly contract: extend, execute, and return schema and config-section
 * strings.
 */
namespace SourceCode.SmartObjects.Services.ServiceSDK.Interfaces
{
    internal interface IServiceAssembly
    {
        void Extend();
        void Execute();
        string DescribeSchema();
        string GetConfigSection();
    }
}
