using System.Collections;
using System.Data;
using System.Web.UI;

// Stand-in (see the project file): the grid's main table, which renders the column headers and the rows of the
// grid's data source (or its no-records text).
namespace Telerik.Web.UI
{
    public class GridTableView : Control
    {
        private readonly RadGrid _owner;

        public GridTableView(RadGrid owner)
        {
            _owner = owner;
        }

        public GridColumnCollection Columns { get; } = new GridColumnCollection();

        public override string ClientID => _owner.ClientID + "_ctl00";

        public string CssClass { get; set; }

        public bool AllowPaging { get; set; }

        public string NoMasterRecordsText { get; set; }

        public ITemplate PagerTemplate { get; set; }

        public GridColumn ExpandCollapseColumn { get; } = new GridTemplateColumn();

        /// <summary>
        /// Writes every row of the data source and no pager, even with AllowPaging set, where
        /// Telerik's grid shows one page of rows and a pager.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            if (!string.IsNullOrEmpty(CssClass)) writer.AddAttribute(HtmlTextWriterAttribute.Class, CssClass);
            writer.RenderBeginTag(HtmlTextWriterTag.Table);
            writer.RenderBeginTag(HtmlTextWriterTag.Thead);
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
            // Only declared columns appear: AutoGenerateColumns adds none here, unlike Telerik.
            foreach (GridColumn column in Columns)
            {
                if (!column.Display) writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
                if (!string.IsNullOrEmpty(column.HeaderTooltip)) writer.AddAttribute(HtmlTextWriterAttribute.Title, column.HeaderTooltip);
                writer.RenderBeginTag(HtmlTextWriterTag.Th);
                writer.WriteEncodedText(column.HeaderText ?? string.Empty);
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
            writer.RenderEndTag();
            writer.RenderBeginTag(HtmlTextWriterTag.Tbody);
            IEnumerable rows = _owner.DataSource is DataTable table ? table.DefaultView : _owner.DataSource as IEnumerable;
            bool any = false;
            if (rows != null)
            {
                foreach (object row in rows)
                {
                    any = true;
                    writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                    foreach (GridColumn column in Columns)
                    {
                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                        // Template columns get empty cells here, where Telerik instantiates their
                        // ItemTemplate; DataFormatString is not applied.
                        GridBoundColumn bound = column as GridBoundColumn;
                        if (bound != null && !string.IsNullOrEmpty(bound.DataField))
                            writer.WriteEncodedText(System.Convert.ToString(DataBinder.Eval(row, bound.DataField)));
                        writer.RenderEndTag();
                    }
                    writer.RenderEndTag();
                }
            }
            if (!any && !string.IsNullOrEmpty(NoMasterRecordsText))
            {
                writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                writer.RenderBeginTag(HtmlTextWriterTag.Td);
                writer.WriteEncodedText(NoMasterRecordsText);
                writer.RenderEndTag();
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
            writer.RenderEndTag();
        }
    }
}
