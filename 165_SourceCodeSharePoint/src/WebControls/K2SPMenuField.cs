/*
 * Grid column whose data cells render a menu template and carry the "ms-vb-title" CSS class, with
 * a header template for sort value and display text. Menu settings, the data field, token fields
 * and search text go to the item template, and sort and header text go to the header template.
 * Several menu settings are write-only and live only on the item template.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using SourceCode.SharePoint;
using SourceCode.SharePoint.Services;
using SM = SourceCode.Workflow.Management;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Client;
using SourceCode.SharePoint.Utilities;
using SourceCode.SharePoint.UI;
using SourceCode.SharePoint.UI.Template;

namespace SourceCode.SharePoint.WebControls
{
    public class K2SPMenuField : K2TemplateField
    {
        private K2MenuTemplate viewItem;
        private K2HeaderTemplate headerItem;
        public K2SPMenuField()
        {
            viewItem = new K2MenuTemplate();
            headerItem = new K2HeaderTemplate();
            this.ItemTemplate = viewItem;
            this.HeaderTemplate = headerItem;
        }

        public override bool Initialize(bool sortingEnabled, System.Web.UI.Control control)
        {
            return base.Initialize(sortingEnabled, control);
        }

        /// <summary>
        /// Only data cells get the "ms-vb-title" class; header and footer cells keep the base
        /// styling.
        /// </summary>
        public override void InitializeCell(DataControlFieldCell cell, DataControlCellType cellType, DataControlRowState rowState, int rowIndex)
        {
            if (cellType == DataControlCellType.DataCell)
            {
                cell.CssClass = "ms-vb-title";
            }
            base.InitializeCell(cell, cellType, rowState, rowIndex);
        }

        /// <summary>
        /// MenuTemplateId and MenuTemplate are both write-only and go straight to the item
        /// template. Which one it uses when both are set is up to that template.
        /// </summary>
        public string MenuTemplateId
        {
            set
            {
                viewItem.MenuTemplateId = value;
            }
        }

        public MenuTemplate MenuTemplate
        {
            set
            {
                viewItem.MenuTemplate = value;
            }
        }

        public override string DataField
        {
            get
            {
                return base.DataField;
            }

            // The item template gets the field name before the base stores it; there is no edit
            // template to update.
            set
            {
                viewItem.DataField = value;
                base.DataField = value;
            }
        }

        /// <summary>
        /// Write-only and passed on unparsed; the item template decides its format.
        /// </summary>
        public string TokenNameAndValueFields
        {
            set
            {
                viewItem.TokenNameAndValueFields = value;
            }
        }

        public override string SortExpression
        {
            get
            {
                return base.SortExpression;
            }
            set
            {
                headerItem.SortValue = value;
                base.SortExpression = value;
            }
        }

        /// <summary>
        /// Quick search sets this on each quick-searchable column. Only the item template receives
        /// it, since this field has no edit template.
        /// </summary>
        internal override string SearchValue
        {
            get
            {
                return base.SearchValue;
            }
            set
            {
                viewItem.SearchText = value;
                base.SearchValue = value;
            }
        }

        public override string HeaderText
        {
            get
            {
                return base.HeaderText;
            }
            set
            {
                headerItem.DisplayField = value;
                base.HeaderText = value;
            }
        }
    }
}
