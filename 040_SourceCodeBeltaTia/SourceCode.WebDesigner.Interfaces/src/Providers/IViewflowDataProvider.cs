using System;
using SourceCode.Designer.Client;

namespace SourceCode.WebDesigner.Interfaces.Providers
{
    /// <summary>
    /// What the designer site calls on the viewflow data provider (ViewflowDataProvider implements it).
    /// </summary>
    public interface IViewflowDataProvider : IDisposable
    {
        string GetProcessInstanceView(string host, int procInstId);
        string GetProcessInstanceViewWithHash(string host, int procInstId, string hash, double autoRefreshTimeout);
        string GetProcessLayoutView(string host, int procInstId);
    }
}
