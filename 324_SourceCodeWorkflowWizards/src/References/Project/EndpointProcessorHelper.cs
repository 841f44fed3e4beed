/*
 * Turns imported service metadata into a WsdlContainer that holds one WsdlDocument, its discovered
 * services and the contracts of their endpoints. ProcessEndpoints runs a WsdlImporter over the
 * metadata set and names the document after the last path segment of the metadata address. It then
 * adds one DiscoveredService per supplied Service and attaches each imported endpoint's contract
 * to a service through GetParentService. Container and ServiceName are replaced on every call, so
 * read them after ProcessEndpoints returns.
 */
using System;
using System.Collections.ObjectModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Web.Services.Description;

namespace SourceCode.Workflow.Wizards.References.Project
{
    public class EndpointProcessorHelper
    {
        private WsdlContainer _container;
        private String _serviceName;

        public WsdlContainer Container
        {
            get { return _container; }
            set { _container = value; }
        }

        public String ServiceName
        {
            get { return _serviceName; }
            set { _serviceName = value; }
        }

        public void ProcessEndpoints(MetadataSet metadataDepiction, string mexAddress, Collection<Service> services)
        {
            #region Import
            WsdlImporter importer = new WsdlImporter(metadataDepiction);
            Collection<System.ServiceModel.Channels.Binding> allBindings = importer.ImportAllBindings();
            Collection<ContractDescription> contracts = importer.ImportAllContracts();
            // Endpoints carry both a binding name and a contract, which GetParentService needs to
            // pair each endpoint with a service.
            ServiceEndpointCollection allEndpoints = importer.ImportAllEndpoints();

            _container = new WsdlContainer();

            //get the last URI that represents the WSDL
            Uri mexUri = new Uri(mexAddress);
            string wsdlName = String.Empty;
            if (mexUri.Segments.Length > 0)
            {
                wsdlName = mexUri.Segments[mexUri.Segments.Length - 1];
            }
            else if (importer.WsdlDocuments.Count > 0) 
            {
                wsdlName = importer.WsdlDocuments[0].Name;
            }
            WsdlDocument wsdlDocument = new WsdlDocument(wsdlName);
            _container.Add(wsdlDocument);

            foreach (Service service in services)
            {
                // After the loop this holds the name of the last service in the list; it stays
                // unchanged when services is empty.
                _serviceName = service.Name;
                DiscoveredService ds = new DiscoveredService(service.Name, service);
                wsdlDocument.DiscoveredServiceList.Add(ds);
            }

            foreach (ServiceEndpoint endPoint in allEndpoints)
            {
                DiscoveredService ds = GetParentService(wsdlDocument, endPoint);
                if (ds != null)
                {
                    DiscoveredContract dc = new DiscoveredContract(endPoint.Contract.Name, endPoint.Name, endPoint.Contract);
                    ds.Contracts.Add(dc);
                }
            }
            #endregion
        }

        private DiscoveredService GetParentService(WsdlDocument wsdlDocument, ServiceEndpoint endpoint)
        {
            foreach (DiscoveredService ds in wsdlDocument.DiscoveredServiceList)
            {
                foreach (Port p in ds.Service.Ports)
                {
                    // A service matches when one of its ports has the endpoint's binding name (via
                    // string.CompareTo) and it has no contract of that name yet. The first such
                    // service in list order wins, and an endpoint that matches no service is
                    // dropped. Example: two endpoints with the same binding but different
                    // contracts can both go to the same service.
                    bool binding = p.Binding.Name.CompareTo(endpoint.Binding.Name) == 0;
                    bool contract = ds.ContainsContract(endpoint.Contract.Name);
                    if (binding && !contract)
                    {
                        return ds;
                    }
                }
            }

            return null;
        }
    }
}
