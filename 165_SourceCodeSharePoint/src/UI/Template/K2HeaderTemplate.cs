using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.SharePoint.UI.Template
{
    /// <summary>
    /// Header of a K2 grid column: the display text, as a sort link where the column sorts, with
    /// an arrow once the grid has sorted on it.
    /// </summary>
    class K2HeaderTemplate : ITemplate
    {
        private bool _sorted;
        private SortDirection _sortDirection;

        public string SortValue { get; set; }

        public string DisplayField { get; set; }

        public bool AllowCallBack { get; set; }

        /// <summary>
        /// Marks the column as the one the grid sorts on, in the given direction.
        /// </summary>
        public void SortHeader(SortDirection sortDirection)
        {
            _sorted = true;
            _sortDirection = sortDirection;
        }

        void ITemplate.InstantiateIn(Control container)
        {
            if (string.IsNullOrEmpty(SortValue))
            {
                container.Controls.Add(new LiteralControl(DisplayField));
                return;
            }

            // The grid sorts on the Sort command with the sort value as its argument.
            LinkButton link = new LinkButton();
            link.Text = DisplayField;
            link.CommandName = "Sort";
            link.CommandArgument = SortValue;
            container.Controls.Add(link);

            if (_sorted)
            {
                Image arrow = new Image();
                arrow.ImageUrl = _sortDirection == SortDirection.Ascending ? "/_layouts/images/sortup.gif" : "/_layouts/images/sortdown.gif";
                container.Controls.Add(arrow);
            }
        }
    }
}
