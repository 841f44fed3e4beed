using System.Windows.Controls;

namespace SourceCode.Viewflow.Controls
{
    /// <summary>
    /// The data grid of the viewflow tabs (the events tab's list of events).
    /// </summary>
    public class VFDataGrid : DataGrid
    {
    }
}
