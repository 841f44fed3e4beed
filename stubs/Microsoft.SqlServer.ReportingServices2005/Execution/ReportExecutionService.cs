// Stand-in: the report execution service client, written from the reporting service broker's calls.
namespace Microsoft.SqlServer.ReportingServices2005.Execution
{
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <summary>
    /// SOAP client of the execution service: an execution is loaded, given its parameters and
    /// rendered, the server keeping it under the execution header it sends back.
    /// </summary>
    [WebServiceBinding(Name = "ReportExecutionServiceSoap", Namespace = Namespace)]
    public class ReportExecutionService : SoapHttpClientProtocol
    {
        internal const string Namespace = "http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices";

        public ExecutionHeader ExecutionHeaderValue { get; set; }

        [SoapDocumentMethod(Namespace + "/ListSecureMethods", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("ListSecureMethodsResult")]
        public string[] ListSecureMethods()
        {
            return (string[])Invoke("ListSecureMethods", new object[0])[0];
        }

        [SoapDocumentMethod(Namespace + "/ListRenderingExtensions", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlArray("Extensions")]
        public Extension[] ListRenderingExtensions()
        {
            return (Extension[])Invoke("ListRenderingExtensions", new object[0])[0];
        }

        [SoapHeader("ExecutionHeaderValue", Direction = SoapHeaderDirection.InOut)]
        [SoapDocumentMethod(Namespace + "/LoadReport", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("executionInfo")]
        public ExecutionInfo LoadReport(string Report, string HistoryID)
        {
            return (ExecutionInfo)Invoke("LoadReport", new object[] { Report, HistoryID })[0];
        }

        [SoapHeader("ExecutionHeaderValue")]
        [SoapDocumentMethod(Namespace + "/SetExecutionParameters", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("executionInfo")]
        public ExecutionInfo SetExecutionParameters(ParameterValue[] Parameters, string ParameterLanguage)
        {
            return (ExecutionInfo)Invoke("SetExecutionParameters", new object[] { Parameters, ParameterLanguage })[0];
        }

        [SoapHeader("ExecutionHeaderValue")]
        [SoapDocumentMethod(Namespace + "/Render", RequestNamespace = Namespace, ResponseNamespace = Namespace, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("Result", DataType = "base64Binary")]
        public byte[] Render(string Format, string DeviceInfo, out string MimeType, out string Encoding, out string Extension, out Warning[] Warnings, out string[] StreamIds)
        {
            object[] results = Invoke("Render", new object[] { Format, DeviceInfo });
            MimeType = (string)results[1];
            Encoding = (string)results[2];
            Extension = (string)results[3];
            Warnings = (Warning[])results[4];
            StreamIds = (string[])results[5];
            return (byte[])results[0];
        }
    }
}
