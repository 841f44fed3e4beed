// Stand-in: SOAP client of SharePoint's taxonomy web service (_vti_bin/taxonomyclientservice.asmx),
// the calls the SharePoint client makes; each answers the service's XML as a string.
namespace SourceCode.SharePoint.Client.TaxonomyClientService
{
    using System;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;

    [WebServiceBinding(Name = "Taxonomy web serviceSoap", Namespace = Taxonomywebservice.SoapNamespace)]
    public class Taxonomywebservice : SoapHttpClientProtocol
    {
        internal const string SoapNamespace = "http://schemas.microsoft.com/sharepoint/taxonomy/soap/";

        [SoapDocumentMethod(SoapNamespace + "GetTermSets", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetTermSets(string sharedServiceIds, string termSetIds, int lcid, string clientTimeStamps, string clientVersions, out string serverTermSetTimeStampXml)
        {
            object[] results = this.Invoke("GetTermSets", new object[] { sharedServiceIds, termSetIds, lcid, clientTimeStamps, clientVersions });
            serverTermSetTimeStampXml = (string)results[1];
            return (string)results[0];
        }

        [SoapDocumentMethod(SoapNamespace + "GetKeywordTermsByGuids", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetKeywordTermsByGuids(string termIds, int lcid)
        {
            return (string)this.Invoke("GetKeywordTermsByGuids", new object[] { termIds, lcid })[0];
        }

        [SoapDocumentMethod(SoapNamespace + "GetChildTermsInTerm", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetChildTermsInTerm(Guid sspId, int lcid, Guid termId, Guid termSetId)
        {
            return (string)this.Invoke("GetChildTermsInTerm", new object[] { sspId, lcid, termId, termSetId })[0];
        }

        [SoapDocumentMethod(SoapNamespace + "GetChildTermsInTermSet", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public string GetChildTermsInTermSet(Guid sspId, int lcid, Guid termSetId)
        {
            return (string)this.Invoke("GetChildTermsInTermSet", new object[] { sspId, lcid, termSetId })[0];
        }
    }
}
