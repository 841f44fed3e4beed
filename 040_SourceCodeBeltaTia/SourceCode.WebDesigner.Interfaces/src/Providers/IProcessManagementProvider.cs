/*
 * Declares the calls that delete, save and clean up processes for a host, each returning a string.
 * Implementations are disposable.
 */
using Newtonsoft.Json.Linq;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.ServerProvider;
using System;

namespace SourceCode.WebDesigner.Interfaces.Providers
{
    /// <summary>
    /// What the designer site calls on the process management provider (ProcessManagementProvider implements it).
    /// </summary>
    public interface IProcessManagementProvider : IDisposable
    {
        string DeleteProcessByName(string host, string processName, string userName, bool deleteDeployedDefinition, bool deleteLogEntries);
        /// <summary>
        /// When left out, includeExceptionDetails and deploy default to false, close to true,
        /// clientIdentifier to Guid.Empty and shouldUpdateHistory to false.
        /// </summary>
        string SaveKprx(string host, string userName, int processId, string jsonId, string processName, string processJson, string categoryId, bool includeExceptionDetails = false, bool deploy = false, bool close = true, System.Guid clientIdentifier = default(System.Guid), bool shouldUpdateHistory = false);
        /// <summary>
        /// Unlike SaveKprx, this call takes status and designerVersion as ints and has no optional
        /// parameters.
        /// </summary>
        string SaveProcess(string host, string userName, int processId, string jsonId, string processName, string processJson, int status, int designerVersion);
        string CleanupProcessHistory(string host);
    }
}
