/*
 * Each method packs its arguments, in order, into an object array. It passes that array and the
 * operation name to Invoke, which sends a document/literal, wrapped SOAP request to Url. For
 * operations that return something, element 0 of the array Invoke returns is the deserialized
 * result, and it is cast to the declared type. A SOAP fault from the server surfaces as an
 * exception from Invoke.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace SourceCode.WorkSpace.Web.rptService
{
    /// <summary>
    /// The web reference to the report server's catalog service (ReportService2005.asmx): a SOAP
    /// client of the calls the report pages make, at the address set in Url.
    /// </summary>
    [WebServiceBinding(Name = "ReportingService2005Soap", Namespace = Namespace)]
    public class ReportingService2005 : SoapHttpClientProtocol
    {
        internal const string Namespace = "http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices";

        /// <summary>
        /// Returns nothing; a call that completes without an exception means the server accepted
        /// the new folder under Parent.
        /// </summary>
        [SoapDocumentMethod(Namespace + "/CreateFolder", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void CreateFolder(string Folder, string Parent, Property[] Properties)
        {
            Invoke("CreateFolder", new object[] { Folder, Parent, Properties });
        }

        [SoapDocumentMethod(Namespace + "/CreateReport", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("Warnings")]
        public Warning[] CreateReport(string Report, string Parent, bool Overwrite, [XmlElement(DataType = "base64Binary")] byte[] Definition, Property[] Properties)
        {
            return (Warning[])Invoke("CreateReport", new object[] { Report, Parent, Overwrite, Definition, Properties })[0];
        }

        [SoapDocumentMethod(Namespace + "/FindItems", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("Items")]
        public CatalogItem[] FindItems(string Folder, BooleanOperatorEnum BooleanOperator, SearchCondition[] Conditions)
        {
            return (CatalogItem[])Invoke("FindItems", new object[] { Folder, BooleanOperator, Conditions })[0];
        }
    }
}
