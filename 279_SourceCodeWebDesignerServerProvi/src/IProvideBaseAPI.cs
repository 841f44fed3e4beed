/*
 * Exposes the host and workflow server connection strings alongside IServiceProvider service
 * lookup.
 */
using System;

namespace SourceCode.WebDesigner.ServerProvider
{
    public interface IProvideBaseAPI:IServiceProvider
    {
        string HostServerConnectionString { get; }
        string WorkflowServerConnectionString { get; }
    }
}
