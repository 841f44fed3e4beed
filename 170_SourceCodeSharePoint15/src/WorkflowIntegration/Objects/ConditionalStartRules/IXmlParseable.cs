using System.Xml.Linq;

namespace SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules
{
    /// <summary>
    /// Represents an xml parseable object
    /// </summary>
    public interface IXmlParseable
    {
        /// <summary>
        /// Returns the object as an xelent
        /// </summary>
        /// <returns>xelement</returns>
        XElement ToXElement();
    }
}
