using System.Web.UI;
using System.Web.UI.WebControls;

// Stand-in (see the project file): a grid that keeps its settings and columns and renders its main table.
namespace Telerik.Web.UI
{
    public class RadGrid : WebControl, INamingContainer
    {
        public RadGrid()
            : base(HtmlTextWriterTag.Div)
        {
            MasterTableView = new GridTableView(this);
        }

        public GridClientSettings ClientSettings { get; } = new GridClientSettings();

        public GridColumnCollection Columns => MasterTableView.Columns;

        public GridTableView MasterTableView { get; }

        public GridPagerStyle PagerStyle { get; } = new GridPagerStyle();

        public TableItemStyle ItemStyle { get; } = new TableItemStyle();

        public TableItemStyle AlternatingItemStyle { get; } = new TableItemStyle();

        public TableItemStyle SelectedItemStyle { get; } = new TableItemStyle();

        public bool EnableEmbeddedSkins { get; set; } = true;

        public bool EnableEmbeddedScripts { get; set; } = true;

        public bool ShowStatusBar { get; set; }

        public bool AutoGenerateColumns { get; set; } = true;

        public bool AllowPaging { get; set; }

        public bool AllowSorting { get; set; }

        public int PageSize { get; set; } = 10;

        public object DataSource { get; set; }

        /// <summary>
        /// Only raises DataBinding; the data source is read when the master table renders, while
        /// Telerik's grid builds its items when bound.
        /// </summary>
        public override void DataBind()
        {
            OnDataBinding(System.EventArgs.Empty);
        }

        public bool RegisterWithScriptManager { get; set; } = true;

        protected override void RenderContents(HtmlTextWriter writer)
        {
            MasterTableView.RenderControl(writer);
        }
    }
}
