/*
 * Disposable provider of a list string for a host environment and a hashes string.
 */
using System;

namespace SourceCode.WebDesigner.ServerProvider
{
    public interface IWorkflowContextProvider : IDisposable
    {
        string GetList(string hostEnvironment, string hashesString);
    }
}
