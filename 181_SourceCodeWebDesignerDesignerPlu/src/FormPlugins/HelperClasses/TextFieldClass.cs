/*
 * ValueFieldClass variant for a text field that keeps its expression element and copies the
 * element's text into Value.
 */
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses
{
    using System.Xml.Linq;

    using SourceCode.WebDesigner.DesignerPlugin.Forms.Field;

    public class TextFieldClass : ValueFieldClass
    {
        private XElement _expressionElement;

        public string Value { get; set; }

        public override XElement ExpressionElement
        {
            get
            {
                return this._expressionElement;
            }

            // Value is a copy of the text taken at assignment, so later edits to the element leave
            // Value unchanged until the element is assigned again.
            set
            {
                this._expressionElement = value;
                this.Value = this._expressionElement.Value;
            }
        }
    }
}
