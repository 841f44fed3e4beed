/*
 * Runs under a settable operation context and returns a DataTable.
 */
using System.Data;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations
{
    public interface IExecutableObject
    {
        IOperationContext OperationContext { get; set; }
        DataTable ExecuteObject();
    }
}
