/*
 * Calls three operations of the report server's SOAP catalog service through
 * SoapHttpClientProtocol. Each method passes its arguments, in declaration order, to Invoke under
 * the operation name. It then returns element 0 of the results, the operation's return value, cast
 * to the expected array type. The attributes build document-literal wrapped messages whose action
 * is the namespace plus the operation name, and they name the response array element. No Url is
 * set here, so the caller sets Url and any credentials before a call.
 */
namespace SourceCode.SmartObjects.Services.ReportingService.rs2005
{
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <summary>
    /// The web reference to the report server's catalog service: a SOAP client of the calls the
    /// reporting service makes.
    /// </summary>
    [WebServiceBinding(Name = "ReportingService2005Soap", Namespace = Namespace)]
    public class ReportingService2005 : SoapHttpClientProtocol
    {
        /// <summary>
        /// Shared by the binding, every SOAP action and the XmlType of the data classes, so
        /// messages and data types agree on one namespace.
        /// </summary>
        internal const string Namespace = "http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices";

        [SoapDocumentMethod(Namespace + "/ListSecureMethods", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("ListSecureMethodsResult")]
        public string[] ListSecureMethods()
        {
            return (string[])Invoke("ListSecureMethods", new object[0])[0];
        }

        [SoapDocumentMethod(Namespace + "/ListChildren", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("CatalogItems")]
        public CatalogItem[] ListChildren(string Item, bool Recursive)
        {
            return (CatalogItem[])Invoke("ListChildren", new object[] { Item, Recursive })[0];
        }

        [SoapDocumentMethod(Namespace + "/GetReportParameters", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("Parameters")]
        public ReportParameter[] GetReportParameters(string Report, string HistoryID, bool ForRendering, [XmlArrayItem("ParameterValue")] ParameterValue[] Values, [XmlArrayItem("DataSourceCredentials")] DataSourceCredentials[] Credentials)
        {
            return (ReportParameter[])Invoke("GetReportParameters", new object[] { Report, HistoryID, ForRendering, Values, Credentials })[0];
        }
    }
}
