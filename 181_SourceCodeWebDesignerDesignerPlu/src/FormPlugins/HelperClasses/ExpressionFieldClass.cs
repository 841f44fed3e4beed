/*
 * A concrete ValueFieldClass that, when given an expression element, copies six of that element's
 * children into string properties.
 */
using System.Xml.XPath;
using System.Xml.Linq;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses
{
    public class ExpressionFieldClass : ValueFieldClass
    {
        private XElement _expressionElement;

        public override XElement ExpressionElement
        {
            // Assigning an element fills all six properties at once, and each of those children
            // must exist. A missing one throws after the element is stored and after the earlier
            // properties are updated. Assigning null stores null but keeps the previous property
            // values.
            set
            {
                _expressionElement = value;
                if (value != null)
                {
                    this.Text = _expressionElement.XPathSelectElement("Text").Value;
                    this.TemplateName = _expressionElement.XPathSelectElement("TemplateName").Value;
                    this.Template = _expressionElement.XPathSelectElement("Template").Value;
                    this.ImageName = _expressionElement.XPathSelectElement("ImageName").Value;
                    this.DesigntimeValue = _expressionElement.XPathSelectElement("DesigntimeValue").Value;
                    this.Tooltip = _expressionElement.XPathSelectElement("Tooltip").Value;
                }
            }
            get { return _expressionElement; }
        }

        public string Text { get; set; }
        public string TemplateName { get; set; }
        public string Template { get; set; }
        public string ImageName { get; set; }
        public string DesigntimeValue { get; set; }
        public string Tooltip { get; set; }
    }
}
