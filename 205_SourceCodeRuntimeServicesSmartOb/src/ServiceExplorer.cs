/*
 * Top-level container for a list of services. It reads either a serviceexplorer wrapper or a bare
 * services element, and always writes back inside a serviceexplorer wrapper. Parsing and writing
 * of the services themselves are delegated to a ServiceCollection created with this explorer as
 * its owner.
 */
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects
{
    public class ServiceExplorer : ContainerXmlTextSerializable
    {
        private ServiceCollection _services;

        public ServiceExplorer()
        {
            _services = new ServiceCollection(this);
        }

        public ServiceCollection Services
        {
            get { return _services; }

            protected set { _services = value; }
        }

        /// <summary>
        /// Accepts either a serviceexplorer wrapper or a bare services element. When neither is
        /// found, the current node is skipped.
        /// </summary>
        public override void ReadXml(XmlTextReader reader)
        {
            if (reader.IsStartElement("serviceexplorer"))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement("serviceexplorer");
                    this.Services.ReadXml(reader);
                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }
            }
            else if (reader.IsStartElement("services"))
            {
                if (!reader.IsEmptyElement)
                {
                    // The bare form leaves the reader on the services start tag and lets
                    // ServiceCollection.ReadXml consume it. The wrapper branch instead steps past
                    // serviceexplorer first and closes it afterwards.
                    this.Services.ReadXml(reader);
                }
                else
                {
                    reader.Skip();
                }
            }
            else
            {
                reader.Skip();
            }
        }

        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("serviceexplorer");
            this.Services.WriteXml(writer);
            writer.WriteEndElement();
        }
    }
}
