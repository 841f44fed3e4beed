/*
 * Cancellable event data, through the inherited Cancel flag, that carries a settable PersistedData
 * DataTable.
 */
using System.ComponentModel;
using System.Data;

namespace SourceCode.SharePoint.UI
{
    public class GridViewSaveEventArgs : CancelEventArgs
    {
        public GridViewSaveEventArgs()
        {
        }

        public DataTable PersistedData { get; set; }
    }
}
