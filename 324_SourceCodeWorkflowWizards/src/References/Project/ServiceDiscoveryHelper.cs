/*
 * Downloads a service's metadata from an address and exposes it in two forms: a MetadataSet for
 * import and the WSDL Service elements it declares. The public ProcessServiceMetadata fetches
 * every document that discovery can reach from the address. It then builds both results from that
 * one document collection and stores them in MetadataDepiction and Services, replacing the values
 * from any earlier call.
 */
using System;
using System.Collections.ObjectModel;
using System.ServiceModel.Description;
using System.Web.Services.Description;
using System.Web.Services.Discovery;
using System.Xml;
using System.Xml.Schema;

namespace SourceCode.Workflow.Wizards.References.Project
{
    public class ServiceDiscoveryHelper
    {
        private MetadataSet _metadataDepiction;
        
        private Collection<Service> _services;

        public MetadataSet MetadataDepiction
        {
            get { return _metadataDepiction; }
            set { _metadataDepiction = value; }
        }

        public Collection<Service> Services
        {
            get { return _services; }
            set { _services = value; }
        }

        public void ProcessServiceMetadata(string mexAddress)
        {
            Collection<object> metadataDocuments = GetServiceMetadata(mexAddress);
            ProcessServiceMetadata(metadataDocuments);
        }
   
        /// <summary>
        /// GetServiceMetdata
        /// </summary>
        private Collection<object> GetServiceMetadata(string mexAddress)
        {
            Collection<object> metadataDocuments = new Collection<object>();
            using (DiscoveryClientProtocol dcp = new DiscoveryClientProtocol())
            {
                // Sends the current Windows credentials and follows redirects. DiscoverAny accepts
                // a discovery document, a WSDL or a schema URL, and ResolveAll then pulls in the
                // documents those reference.
                dcp.UseDefaultCredentials = true;
                dcp.AllowAutoRedirect = true;
                dcp.DiscoverAny(mexAddress);
                dcp.ResolveAll();
                // Documents maps URLs to parsed objects such as ServiceDescription and XmlSchema
                // instances, which the later steps sort by type.
                foreach (object obj in dcp.Documents.Values)
                {
                    metadataDocuments.Add(obj);
                }
            }

            return metadataDocuments;
        }
            
        /// <summary>
        /// Make the GetMetadataDepiction and ProcessServices calls
        /// </summary>
        /// <param name="metadataDocuments"></param>
        private void ProcessServiceMetadata(Collection<object> metadataDocuments)
        {
            // Both steps read the same documents, so the services list and the metadata set always
            // describe one fetch.
            _metadataDepiction = GetMetadataDepiction(metadataDocuments);
            _services = ProcessServices(metadataDocuments);
        }

        private MetadataSet GetMetadataDepiction(Collection<object> metadataDocuments)
        {
            Collection<MetadataSection> metadata = new Collection<MetadataSection>();

            foreach (object obj in metadataDocuments)
            {
                bool added = false;
                if (obj is XmlElement)
                {
                    XmlElement elem = obj as XmlElement;
                    // Only elements named Policy become policy sections; any other XML element
                    // falls through to a raw section, like any unknown object.
                    if (elem.LocalName.CompareTo("Policy") == 0)
                    {
                        metadata.Add(MetadataSection.CreateFromPolicy(elem, null));
                        added = true;
                    }
                }
                else if (obj is XmlSchema)
                {
                    metadata.Add(MetadataSection.CreateFromSchema(obj as XmlSchema));
                    added = true;
                }
                else if (obj is System.Web.Services.Description.ServiceDescription)
                {
                    metadata.Add(MetadataSection.CreateFromServiceDescription(obj as System.Web.Services.Description.ServiceDescription));
                    added = true;
                }
                // Each document ends up in exactly one section, so the set has as many sections as
                // there were documents.
                if (!added)
                {
                    MetadataSection section = new MetadataSection();
                    section.Metadata = obj;
                    metadata.Add(section);
                }
            }

            return new MetadataSet(metadata);
        }

        /// <summary>
        /// Services are collected from each ServiceDescription in document order; schemas and
        /// policies add none, so the result is empty when no WSDL was found.
        /// </summary>
        private Collection<Service> ProcessServices(Collection<object> metadataDocuments)
        {
            Collection<Service> services = new Collection<Service>();
            foreach (object obj in metadataDocuments)
            {
                if (obj is System.Web.Services.Description.ServiceDescription)
                {
                    //services are stored in a ServiceDescription
                    System.Web.Services.Description.ServiceDescription desc = obj as System.Web.Services.Description.ServiceDescription;
                    foreach (Service s in desc.Services)
                    {
                        services.Add(s);
                    }
                }
            }

            return services;
        }
    }
}
