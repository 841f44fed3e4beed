// Stand-in: SOAP client of the SharePoint-side web service _vti_bin/K2SPEvents.asmx, only the calls made.
namespace SourceCode.SharePoint.WebServices
{
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;

    [WebServiceBinding(Name = "K2SPEventsSoap", Namespace = K2SPUsersGroups.SoapNamespace)]
    public class K2SPEvents : SoapHttpClientProtocol
    {
        private const string Ns = K2SPUsersGroups.SoapNamespace;

        [SoapDocumentMethod(Ns + "AddEventsToList", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void AddEventsToList(string listTitle, string processFullName, K2SPEventReceiverType[] eventTypes)
        {
            this.Invoke("AddEventsToList", new object[] { listTitle, processFullName, eventTypes });
        }

        [SoapDocumentMethod(Ns + "AddEventsToContentType", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void AddEventsToContentType(string contentTypeName, string processFullName, K2SPEventReceiverType[] eventTypes)
        {
            this.Invoke("AddEventsToContentType", new object[] { contentTypeName, processFullName, eventTypes });
        }
    }
}
