namespace SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules
{
    using System.Xml.Linq;

    /// <summary>
    /// Basic condition element which is the left and right filter pieces
    /// </summary>
    public abstract class ConditionElement : IConditionElement
    {
        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        /// <value> The condition type. </value>
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value> The value. </value>
        public object Value { get; set; }

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        /// <value> The source of condition. </value>
        public IXmlParseable Source { get; set; }

        /// <summary>
        /// To the XElement.
        /// </summary>
        /// <param name="root">XElement to set the attributes into</param>
        /// <param name="conditionElement">The condition element. This is either a <see cref="Left"/> or a <see cref="Right"/>.</param>
        /// <returns>A XML element for the <see cref="ConditionElement"/>.</returns>
        public XElement ToXElement(XElement root, IConditionElement conditionElement)
        {
            // Writes back into the passed element so that later writes of Key also see the empty
            // string.
            if (conditionElement.Key == null)
            {
                conditionElement.Key = string.Empty;
            }

            // Attribute order is Key, then optional Source, then Value. FilterLine.Parse reads Key
            // and Value as attributes and Source as a child.
            XAttribute keyAttribute = new XAttribute("Key", conditionElement.Key);
            root.Add(keyAttribute);

            if (conditionElement.Source != null)
            {
                XElement sourceElement = new XElement("Source");
                sourceElement.Add(conditionElement.Source.ToXElement());

                root.Add(sourceElement);
            }

            // A null Value makes the XAttribute constructor throw. Left defaults Value to an empty
            // string, which avoids this.
            XAttribute valueAttribute = new XAttribute("Value", conditionElement.Value);
            root.Add(valueAttribute);

            return root;
        }
    }
}
