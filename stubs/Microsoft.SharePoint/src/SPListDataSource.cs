// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System.Xml;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// The properties of an external list's data source (entity, namespace, system instance,
    /// finder). An instance made from a list and its initialization XML tells whether the entity
    /// has creator and updater methods, which only the business data catalog knows.
    /// </summary>
    public class SPListDataSource
    {
        readonly XmlDocument _properties = new XmlDocument();

        internal SPListDataSource(SPList list, string initializationXml)
        {
            _properties.LoadXml(initializationXml);
        }

        public string GetProperty(string name)
        {
            XmlElement property = (XmlElement)_properties.DocumentElement.SelectSingleNode("Property[@Name='" + name + "']");
            return property == null ? null : property.GetAttribute("Value");
        }

        internal bool SupportsCreate
        {
            get { throw new SPFarmNotAvailableException("The business data catalog"); }
        }

        internal bool SupportsUpdate
        {
            get { throw new SPFarmNotAvailableException("The business data catalog"); }
        }
    }
}
