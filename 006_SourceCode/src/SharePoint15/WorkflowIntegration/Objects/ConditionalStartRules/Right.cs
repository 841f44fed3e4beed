using System.Linq;
using System.Xml.Linq;

namespace SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules
{
    /// <summary>
    /// Condition Element Right (inherets from Condition Element)
    /// Used as the right side of a comparison and filter
    /// </summary>
    public class Right : ConditionElement, IXmlParseable
    {
        /// <summary>
        /// create an instance of the right class
        /// </summary>
        public Right()
        {
            // Empty defaults keep the key and value from being null when serialized.
            this.Key = string.Empty;
            this.Value = string.Empty;
        }

        #region Methods
        public XElement ToXElement()
        {
            var element = new XElement("Right");
            // The shared ConditionElement serializer fills the "Right" element.
            return ToXElement(element, this);
        }
        #endregion
    }
}
