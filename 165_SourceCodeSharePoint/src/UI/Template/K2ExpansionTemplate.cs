using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace SourceCode.SharePoint.UI.Template
{
    /// <summary>
    /// Cell of an expansion column: an image that shows or hides the rows under this one through
    /// the grid's ExpandNode script. The row's field gives its parent number: the node element's id
    /// ends in ExpandNode_ and that number, as the script reads it.
    /// </summary>
    class K2ExpansionTemplate : ITemplate
    {
        private readonly bool _expanded;

        public K2ExpansionTemplate(bool expanded)
        {
            _expanded = expanded;
        }

        public string SortExpression { get; set; }

        public string ExpandImagePath { get; set; }

        public string ContractImagePath { get; set; }

        public string DataField { get; set; }

        void ITemplate.InstantiateIn(Control container)
        {
            HtmlGenericControl node = new HtmlGenericControl("span");
            HtmlImage image = new HtmlImage();
            image.ID = "ExpandImage";
            image.Attributes["Expand"] = _expanded ? "true" : "false";
            image.Src = _expanded ? ExpandImagePath : ContractImagePath;
            node.Controls.Add(image);
            node.DataBinding += new EventHandler(node_DataBinding);
            container.Controls.Add(node);
        }

        private void node_DataBinding(object sender, EventArgs e)
        {
            HtmlGenericControl node = (HtmlGenericControl)sender;
            string parentNumber = Convert.ToString(K2TemplateValue.Of(node, DataField));
            node.ID = "ExpandNode_" + parentNumber;
            node.Attributes["ParentNumber"] = parentNumber;
            HtmlImage image = (HtmlImage)node.Controls[0];
            image.Attributes["onclick"] = string.Format("ExpandNode('{0}', '{1}', '{2}', '{3}')",
                node.ClientID, image.ClientID, ContractImagePath, ExpandImagePath);
        }
    }
}
