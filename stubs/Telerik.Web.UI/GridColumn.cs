/*
 * Column settings are plain auto-properties; display, visibility and resizing start enabled.
 */
using System.Web.UI.WebControls;

// Stand-in (see the project file).
namespace Telerik.Web.UI
{
    public abstract class GridColumn
    {
        public string UniqueName { get; set; }

        public string HeaderText { get; set; }

        public string HeaderTooltip { get; set; }

        public bool Display { get; set; } = true;

        public bool Visible { get; set; } = true;

        public bool Resizable { get; set; } = true;

        public string SortExpression { get; set; }

        public TableItemStyle HeaderStyle { get; } = new TableItemStyle();

        public TableItemStyle ItemStyle { get; } = new TableItemStyle();
    }
}
