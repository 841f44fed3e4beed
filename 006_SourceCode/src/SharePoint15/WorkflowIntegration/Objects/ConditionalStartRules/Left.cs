/*
 * Left-hand operand of a filter line, written as a Left element through the base class writer.
 */
using System.Xml.Linq;

namespace SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules
{
    public class Left : ConditionElement, IXmlParseable
    {
        public Left()
            : base()
        {
            // Empty defaults give a fresh instance valid XML attribute values.
            Key = string.Empty;
            Value = string.Empty;
        }

        public XElement ToXElement()
        {
            var element = new XElement("Left");
            return base.ToXElement(element, this);
        }
    }
}
