/*
 * Disposable contract that runs a query on JSON text, with bindings defaulting to empty.
 */
using System;

namespace SourceCode.SmartObjects.Services.WorkflowImporter.Interfaces
{
    public interface IJSONataEngine : IDisposable
    {
        object Execute(string query, string jsonData, string bindings = "");
    }
}
