/*
 * Declares the process queries and conversions the designer site calls, most of them keyed by a
 * host and a process id or name. ConvertToProcess turns JSON into the process object that BuildXML
 * takes along with that JSON and a name, and BuildXML returns a DeploymentResult. Implementations
 * are disposable.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Designer.Client;
using SourceCode.WebDesigner.Management;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SourceCode.WebDesigner.Interfaces.Providers
{
    /// <summary>
    /// What the designer site calls on the process data provider (ProcessDataProvider implements it).
    /// </summary>
    public interface IProcessDataProvider : IDisposable
    {
        /// <summary>
        /// Both the existing id and the result are nullable ints.
        /// </summary>
        int? CheckProcessKprx(string host, string username, int? existingId, string systemName);
        string EnsureProcessName(string host, string name);
        string GetDeployedWorkflowDataXMLFields(string host, int processId);
        /// <summary>
        /// A FileInfoModel can be fetched either by numeric process id or by string JSON id.
        /// </summary>
        FileInfoModel GetFileInfoModelByProcessId(int processId);
        FileInfoModel GetFileInfoModelByJsonId(string jsonId);
        string GetProcessNameById(string host, int processId);
        /// <summary>
        /// When limit and processId are left out, limit defaults to 100 and processId to null.
        /// </summary>
        string GetUserProcesses(string host, string userName, int limit = 100, int? processId = null);
        IProcessInfo GetProcessJson(int processId);
        bool IsLockedWorkflow(string id);
        string GetWorkflows(string host, string hashes, string sourceItem);
        string GetFieldsByName(string host, string workflowFullName);
        string GetWorkflowSettings(string host);
        IProcessInfo GetProcessInfo(int processId);
        SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.K2Process ConvertToProcess(string json);
        DeploymentResult BuildXML(SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.K2Process process, string json, string processName);
    }
}
