/*
 * Defines a grid column whose cells use a menu-selector item template and a header template, both
 * created once in the constructor and installed as ItemTemplate and HeaderTemplate. Most property
 * setters forward their value into one of these templates and, where the base field also has the
 * property, into the base as well, so both objects hold the same settings. Data cells receive the
 * ms-vb-title CSS class before the base class initializes them.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using SourceCode.SharePoint.UI;
using SourceCode.SharePoint.UI.Template;


namespace SourceCode.SharePoint.WebControls
{
    public class K2MenuSelectorField : K2TemplateField
    {
        /// <summary>
        /// Kept as fields so later setters reach the same template instances the base field was
        /// given.
        /// </summary>
        private K2MenuSelectorTemplate viewItem;
        private K2HeaderTemplate headerItem;

        public K2MenuSelectorField()
            : base()
        {

            viewItem = new K2MenuSelectorTemplate();
            headerItem = new K2HeaderTemplate();
            ItemTemplate = viewItem;
            HeaderTemplate = headerItem;
        }

        public override bool Initialize(bool sortingEnabled, System.Web.UI.Control control)
        {
            return base.Initialize(sortingEnabled, control);
        }

        public override void InitializeCell(DataControlFieldCell cell, DataControlCellType cellType, DataControlRowState rowState, int rowIndex)
        {
            if (cellType == DataControlCellType.DataCell)
            {
                // Only data cells get this class; header and footer cells are left unchanged here.
                cell.CssClass = "ms-vb-title";
            }
            base.InitializeCell(cell, cellType, rowState, rowIndex);
        }

        public string MenuTemplateId
        {
            set
            {
                viewItem.MenuTemplateId = value;
            }
        }

        /// <summary>
        /// The stored copy lets the getter return the value, while the item template receives it at
        /// the same moment.
        /// </summary>
        string _hiddenMenuItems;
        public string HiddenMenuItems
        {
            get { return _hiddenMenuItems; }
            set
            {
                _hiddenMenuItems = value;

                viewItem.HiddenMenuItems = value;
            }
        }

        string _disabledMenuItems;
        public string DisabledMenuItems
        {
            get { return _disabledMenuItems; }
            set
            {
                _disabledMenuItems = value;
                viewItem.DisabledMenuItems = value;
            }
        }

        public MenuTemplate MenuTemplate
        {
            set
            {
                viewItem.MenuTemplate = value;

            }
        }

        /// <summary>
        /// The template and the base field both receive the same DataField, keeping the template's
        /// column and the base's copy in step.
        /// </summary>
        public override string DataField
        {
            get
            {
                return base.DataField;
            }
            set
            {
                viewItem.DataField = value;

                base.DataField = value;
            }
        }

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
                // The sort expression goes to the header template as its sort value as well as to
                // the base.
                headerItem.SortValue = value;
                
                base.SortExpression = value;
            }
        }

        /// <summary>
        /// Search text is pushed to the item template as well as to the base.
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
