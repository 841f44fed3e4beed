namespace SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules
{
    using System.Xml.Linq;

    /// <summary>
    /// Left part of a Filter Line
    /// </summary>
    public class Left : ConditionElement, IXmlParseable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Left"/> class.
        /// </summary>
        public Left()
        {
            // Defaults are empty strings so serializing a fresh Left never hands null to an
            // XAttribute.
            this.Key = string.Empty;
            this.Value = string.Empty;
        }

        /// <summary>
        /// Converts to XElement.
        /// </summary>
        /// <returns>XML Element</returns>
        public XElement ToXElement()
        {
            XElement element = new XElement("Left");
            return this.ToXElement(element, this);
        }
    }
}
