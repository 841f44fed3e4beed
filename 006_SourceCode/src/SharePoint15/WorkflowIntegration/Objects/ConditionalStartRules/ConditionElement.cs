/*
 * Shared base for the two operands of a filter condition: it holds a key, a value and an optional
 * source, and writes them onto an XML element that a subclass creates.
 */
using System.Xml.Linq;
using SourceCode.SharePoint15.WorkflowIntegration.Objects;

namespace SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules
{
    public abstract class ConditionElement : IConditionElement
    {
        public string Key { get; set; }
        public object Value { get; set; }
        //can be null
        public IXmlParseable Source { get; set; }

        public ConditionElement()
        {

        }

        /// <summary>
        /// Writes onto the root passed in rather than creating one, so the subclass chooses the
        /// element name. It reads the conditionElement argument, not this instance, and replaces a
        /// null Key with an empty string on that argument itself.
        /// </summary>
        public XElement ToXElement(XElement root, IConditionElement conditionElement)
        {
            if (conditionElement.Key == null)
                conditionElement.Key = string.Empty;
            var keyAttribute = new XAttribute("Key", conditionElement.Key);
            root.Add(keyAttribute);

            if (conditionElement.Source != null)
            {
                var sourceElement = new XElement("Source");
                sourceElement.Add((conditionElement.Source.ToXElement()));
                root.Add(sourceElement);
            }

            var valueAttribute = new XAttribute("Value", conditionElement.Value);
            root.Add(valueAttribute);

            return root;
        }
    }
}
