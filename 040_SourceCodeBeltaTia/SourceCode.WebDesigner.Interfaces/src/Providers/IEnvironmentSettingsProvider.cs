using System;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.ServerProvider;

namespace SourceCode.WebDesigner.Interfaces.Providers
{
    /// <summary>
    /// What the designer site calls on the environment settings provider (EnvironmentSettingsProvider implements it).
    /// </summary>
    public interface IEnvironmentSettingsProvider : IDisposable
    {
        string GetEnvironmentFields(string host, string hashes);
        string GetWorkingHours(string host);
    }
}
