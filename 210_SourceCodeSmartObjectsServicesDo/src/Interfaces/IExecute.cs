/*
 * A single operation that runs and returns its results as a DataTable.
 */
using System.Data;

namespace SourceCode.SmartObjects.Services.DocuSign.Interfaces
{
    internal interface IExecute
    {
        DataTable Execute();
    }
}
