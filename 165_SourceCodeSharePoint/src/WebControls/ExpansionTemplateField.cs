using System;
using SourceCode.SharePoint.UI;
using SourceCode.SharePoint.UI.Template;
using System.Web.UI.WebControls;

namespace SourceCode.SharePoint.WebControls
{
    /// <summary>
    /// Expansion Template Field to provide an option to expand rows (e.g. In My Tasks - View Task Status Report)
    /// </summary>
    public class ExpansionTemplateField : K2TemplateField
    {
        private K2ExpansionTemplate viewItem;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExpansionTemplateField"/> class.
        /// </summary>
        public ExpansionTemplateField()
            : base()
        {
            // One expansion template instance is shared by the field's properties, so setters
            // below update it as well as the base field.
            viewItem = new K2ExpansionTemplate(false);
            this.ItemTemplate = viewItem;
        }
        /// <summary>
        /// Gets or sets the sort expression.
        /// </summary>
        public override string SortExpression
        {
            get
            {
                return base.SortExpression;
            }
            set
            {
                // The template receives the sort expression before the base field, keeping the two
                // values the same.
                viewItem.SortExpression = value;
                base.SortExpression = value;
            }
        }
        /// <summary>
        /// Sets the search expression.
        /// </summary>
        /// <value>The search expression.</value>
        public String SearchExpression
        {
            // The value assigned here is discarded and cannot be read back.
            set
            {
            }
        }
        /// <summary>
        /// Gets or sets the text within the <see cref="T:System.Web.UI.WebControls.DataControlField"/> header item.
        /// </summary>
        /// <value></value>
        /// <returns>The text within the header item.</returns>
        public override string HeaderText
        {
            get
            {
                return base.HeaderText;
            }
            set
            {
                base.HeaderText = value;
            }
        }
        /// <summary>
        /// Gets or sets the expanded image path.
        /// </summary>
        /// <value>The expanded image path.</value>
        public string ExpandedImagePath
        {
            get
            {
                return viewItem.ExpandImagePath;
            }
            set
            {
                viewItem.ExpandImagePath = value;
            }
        }
        /// <summary>
        /// Gets or sets the contracted image path.
        /// </summary>
        /// <value>The contracted image path.</value>
        public string ContractedImagePath
        {
            get
            {
                return viewItem.ContractImagePath;
            }
            set
            {
                viewItem.ContractImagePath = value;
            }
        }

        /// <summary>
        /// Gets or sets the data field.
        /// </summary>
        public override string DataField
        {
            get
            {
                return base.DataField;
            }
            set
            {
                base.DataField = value;
                // The data field is mirrored into the template, so it must be set through this
                // property to reach the rows.
                viewItem.DataField = value;
            }
        }
    }
}
