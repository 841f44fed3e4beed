// Stand-in: SOAP client of SharePoint's copy web service (_vti_bin/copy.asmx), the two calls the
// SharePoint client makes.
namespace SourceCode.SharePoint.Client.CopyService
{
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;

    [WebServiceBinding(Name = "CopySoap", Namespace = Copy.SoapNamespace)]
    public class Copy : SoapHttpClientProtocol
    {
        internal const string SoapNamespace = "http://schemas.microsoft.com/sharepoint/soap/";

        [SoapDocumentMethod(SoapNamespace + "GetItem", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public uint GetItem(string Url, out FieldInformation[] Fields, out byte[] Stream)
        {
            object[] results = this.Invoke("GetItem", new object[] { Url });
            Fields = (FieldInformation[])results[1];
            Stream = (byte[])results[2];
            return (uint)results[0];
        }

        [SoapDocumentMethod(SoapNamespace + "CopyIntoItems", RequestNamespace = SoapNamespace, ResponseNamespace = SoapNamespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public uint CopyIntoItems(string SourceUrl, string[] DestinationUrls, FieldInformation[] Fields, byte[] Stream, out CopyResult[] Results)
        {
            object[] results = this.Invoke("CopyIntoItems", new object[] { SourceUrl, DestinationUrls, Fields, Stream });
            Results = (CopyResult[])results[1];
            return (uint)results[0];
        }
    }
}
