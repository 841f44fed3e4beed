/*
 * Returns a data reader over one process instance's view data.
 */
using System.Data;

namespace SourceCode.Workflow.Runtime.ShapesView
{
    public interface IDataService
    {
        IDataReader ViewProcInst(int procInstId);
    }
}
