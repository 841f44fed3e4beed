/*
 * Grid column that shows an image template in each data row and a header template holding the sort
 * value and display text. The sort expression and header text setters update both the header
 * template and the base field. ImageUrl reads and writes the item template directly.
 */
using System.Web.UI;
using System.Web.UI.WebControls;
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
    public class K2ImageField : K2TemplateField
    {
        private K2ImageTemplate viewItem;
        private K2HeaderTemplate headerItem;
        public K2ImageField()
        {
            viewItem = new K2ImageTemplate();
            headerItem = new K2HeaderTemplate();
            this.ItemTemplate = viewItem;
            this.HeaderTemplate = headerItem;
        }

        /// <summary>
        /// The header template keeps its own copy of the sort value, so it is set through this
        /// field to keep both in step.
        /// </summary>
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

        /// <summary>
        /// Stored only on the item template, not in the field's own state.
        /// </summary>
        public string ImageUrl
        {
            get
            {
                return viewItem.ImageUrl;
            }
            set
            {
                viewItem.ImageUrl = value;
            }
        }
    }
}
