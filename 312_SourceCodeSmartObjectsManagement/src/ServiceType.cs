using System.Collections;
using System.Xml;
using SourceCode.SmartObjects.Management.BaseClasses;

namespace SourceCode.SmartObjects.Management
{
    /// <summary>
    /// A service type installed on the server, as listed by a ServiceTypeExplorer.
    /// </summary>
    public class ServiceType : BaseContainer
    {
        internal ServiceType()
        {
        }

        public string Name { get; internal set; }

        protected internal override IEnumerable ContainedList
        {
            get
            {
                ServiceTypeExplorer explorer = Container as ServiceTypeExplorer;
                return explorer == null ? null : explorer.ServiceTypes;
            }
        }

        /// <summary>
        /// One servicetype element, which ServiceTypeCollection.ToXml joins under servicetypes.
        /// </summary>
        public string ToXml()
        {
            XmlDocument doc = new XmlDocument();
            XmlElement element = doc.CreateElement("servicetype");
            element.SetAttribute("name", Name);
            return element.OuterXml;
        }
    }
}
