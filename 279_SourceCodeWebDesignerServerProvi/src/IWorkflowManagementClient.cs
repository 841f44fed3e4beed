/*
 * Disposable workflow management access: the newest version of a process, whether a user may
 * export, and the latest Kprx bytes for a process name.
 */
using System;

using SourceCode.Workflow.Management;

using SourceCode.Designer.Client;

namespace SourceCode.WebDesigner.ServerProvider
{
    public interface IWorkflowManagementClient : IDisposable
    {
        bool IsDisposed { get; }

        IProcessInfo GetLatestProcess(string processFullName);

        bool IsUserAuthorizedForExport(string username);

        byte[] GetLatestKprx(string processName);
    }
}
