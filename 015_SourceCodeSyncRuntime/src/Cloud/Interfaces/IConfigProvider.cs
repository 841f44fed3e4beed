/*
 * Supplies the ConfigurationResponse; ConfigProvider implements it from application configuration.
 */
using SourceCode.Sync.Runtime.Cloud.Configuration;

namespace SourceCode.Sync.Runtime.Cloud.Interfaces
{
    internal interface IConfigProvider
    {
        ConfigurationResponse GetConfiguration();
    }
}
