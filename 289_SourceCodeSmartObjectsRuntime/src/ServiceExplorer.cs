/*
 * Reads the root of a service-explorer document, which is either a serviceexplorer wrapper or a
 * bare services element, and passes the services list to its ServiceCollection.
 */
using System.Xml;

namespace SourceCode.SmartObjects.Runtime
{
    public class ServiceExplorer : ContainerXmlTextSerializable
    {
        private ServiceCollection _services;

        internal ServiceExplorer()
        {
            _services = new ServiceCollection(this);
        }

        public ServiceCollection Services
        {
            get { return _services; }
            protected set { _services = value; }
        }

        public override void ReadXml(XmlTextReader reader)
        {
            if (reader.IsStartElement("serviceexplorer"))
            {
                if (reader.IsEmptyElement == false)
                {
                    reader.ReadStartElement("serviceexplorer");
                    // The reader now sits on the services element, the same place the
                    // bare-services branch starts from.
                    this.Services.ReadXml(reader);
                    reader.ReadEndElement();  //Need it 
                }
                else
                {
                    reader.Skip();
                }
            }

            //For Data coming from Service Executionblock
            else if (reader.IsStartElement("services"))
            {
                if (reader.IsEmptyElement == false)
                {
                    // No start tag is consumed here, because the collection reads the services
                    // element itself, as it does in the wrapper branch.
                    this.Services.ReadXml(reader);
                }
                else
                {
                    reader.Skip();
                }
            }
            else
            {
                // Any other element is skipped so that the caller's reader still advances.
                reader.Skip();
            }
        }
    }
}
