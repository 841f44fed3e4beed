/*
 * Grid column rendering label templates for display and edit rows, with a header template. Each
 * setter copies its value into the templates that use it before storing it on the base field. Data
 * field and search text go to both label templates, while sort value, display text and callback
 * flag go to the header template. The templates are fixed at construction, so properties are set
 * through this field for the templates to receive them.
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
    public class K2LabelField : K2TemplateField
    {
        private K2LabelTemplate viewItem;
        private K2LabelTemplate editItem;
        private K2HeaderTemplate headerItem;
        public K2LabelField()
        {
            viewItem = new K2LabelTemplate();
            editItem = new K2LabelTemplate();
            headerItem = new K2HeaderTemplate();
            this.ItemTemplate = viewItem;
            this.EditItemTemplate = editItem;
            this.HeaderTemplate = headerItem;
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
        /// The grid's quick search sets this on every quick-searchable column. Both label templates
        /// receive the text: the item template for normal rows and the edit template for rows in
        /// edit mode.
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
                editItem.SearchText = value;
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

        /// <summary>
        /// Only the header template receives this flag; the label templates do not.
        /// </summary>
        public override bool AllowCallBack
        {
            get
            {
                return base.AllowCallBack;
            }
            set
            {
                headerItem.AllowCallBack = value;
                base.AllowCallBack = value;
            }
        }

        public override string DataField
        {
            get
            {
                return base.DataField;
            }

            set
            {
                viewItem.DataField = value;
                editItem.DataField = value;
                base.DataField = value;
            }
        }
    }
}
