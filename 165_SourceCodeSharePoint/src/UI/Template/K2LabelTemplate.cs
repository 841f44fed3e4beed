/*
 * Supplies the cells of a grid label column: each label, when bound, shows its row's DataField
 * value with the search text marked by Utility.Highlight.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.SharePoint.UI.Template
{
    /// <summary>
    /// Cell of a label column: the row's field as text, with the quick search text highlighted.
    /// </summary>
    class K2LabelTemplate : ITemplate
    {
        private string _searchText = string.Empty;

        public string DataField { get; set; }

        public string SearchText
        {
            // Null is kept as empty, so a cleared search passes an empty string on.
            set { _searchText = value ?? string.Empty; }
        }

        void ITemplate.InstantiateIn(Control container)
        {
            Label label = new Label();
            label.DataBinding += new EventHandler(label_DataBinding);
            container.Controls.Add(label);
        }

        private void label_DataBinding(object sender, EventArgs e)
        {
            Label label = (Label)sender;
            string value = Convert.ToString(K2TemplateValue.Of(label, DataField));
            // Value and search text are both encoded first, so matching runs on the encoded forms:
            // & in either is compared as &amp;.
            label.Text = Utilities.Utility.Highlight("", HttpUtility.HtmlEncode(_searchText), HttpUtility.HtmlEncode(value));
        }
    }
}
