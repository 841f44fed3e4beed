/*
 * Declares hub operations on projects, each identified by host, solution and project. They fetch
 * or create a project, open it, deploy or flush a process, check deleted process session ids, and
 * save a client identifier by numeric id.
 */
using System.Web;
using Autofac;
using Autofac.Integration.SignalR;
using Serilog;
using Serilog.Events;
using SourceCode.BeltaTia.Helpers;
using SourceCode.BeltaTia.Helpers.Constants;
using SourceCode.WebDesigner.Logging;

namespace SourceCode.BeltaTia.SignalR
{
    public interface IInstructionHub
    {
        /// <summary>
        /// Callers may leave out the optional arguments; they default to an empty process name and
        /// to null leftovers and metadata.
        /// </summary>
        Project Fetch(string host, string solutionId, int projectId, string clientIdentifier, string processName = "", BulkInstructionItem[] clientLeftOvers = null, ProjectMetaData projectMetaData = null);
        Project Create(string host, string solutionId, string categoryId, string title, string json, string clientIdentifier);
        string OpenProject(string name, string host, string solutionId, int projectId);
        string DeployProcess(string host, string solutionId, int projectId, string processName, string clientIdentifier);
        /// <summary>
        /// Unless a caller passes them, deploy, closeProject and shouldUpdateHistory all default to
        /// false.
        /// </summary>
        string Flush(string host, string solutionId, int projectId, string processName, string clientIdentifier, bool deploy = false, bool closeProject = false, bool shouldUpdateHistory = false);
        void VerifyDeletedProcessSessionIds(ProjectMetaData projectMetaData = null);
        void SaveClientIdentifier(int id, string clientIdentifier);
    }
}
