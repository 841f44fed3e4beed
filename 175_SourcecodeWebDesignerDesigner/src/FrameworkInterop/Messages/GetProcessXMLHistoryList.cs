// Message contracts of the FrameworkInterop service's GetProcessXMLHistoryList operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetProcessXMLHistoryListRequest
    {
        /// <summary>
        /// Unwrapped, so the GetProcessXMLHistoryList element is written directly inside the SOAP
        /// body under the name set here.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetProcessXMLHistoryList", Namespace = "http://tempuri.org/", Order = 0)]
        public GetProcessXMLHistoryListRequestBody Body;

        public GetProcessXMLHistoryListRequest()
        {
        }

        public GetProcessXMLHistoryListRequest(GetProcessXMLHistoryListRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetProcessXMLHistoryListRequestBody
    {
        /// <summary>
        /// processId always appears in the request, because EmitDefaultValue is not false. An unset
        /// field is sent as 0.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order = 0)]
        public int processId;

        /// <summary>
        /// QueryString keeps its capital Q on the wire, because the element name is taken from the
        /// field name as spelled.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string QueryString;

        /// <summary>
        /// inputString is lower-case on the wire, unlike QueryString, so element-name casing
        /// differs between these two members. It is omitted when null and placed last at Order 2.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string inputString;

        public GetProcessXMLHistoryListRequestBody()
        {
        }

        /// <summary>
        /// The two trailing string parameters share a type, so swapping QueryString and inputString
        /// compiles and misroutes both values.
        /// </summary>
        public GetProcessXMLHistoryListRequestBody(int processId, string QueryString, string inputString)
        {
            this.processId = processId;
            this.QueryString = QueryString;
            this.inputString = inputString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetProcessXMLHistoryListResponse
    {
        /// <summary>
        /// The response is recognised by the body element GetProcessXMLHistoryListResponse in the
        /// contract namespace.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetProcessXMLHistoryListResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetProcessXMLHistoryListResponseBody Body;

        public GetProcessXMLHistoryListResponse()
        {
        }

        public GetProcessXMLHistoryListResponse(GetProcessXMLHistoryListResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetProcessXMLHistoryListResponseBody
    {
        /// <summary>
        /// This field stays null when the reply lacks the element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetProcessXMLHistoryListResult;

        public GetProcessXMLHistoryListResponseBody()
        {
        }

        public GetProcessXMLHistoryListResponseBody(string GetProcessXMLHistoryListResult)
        {
            this.GetProcessXMLHistoryListResult = GetProcessXMLHistoryListResult;
        }
    }

    public partial class GetProcessXMLHistoryListCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// Error, cancellation and user state go to AsyncCompletedEventArgs, and the results array
        /// is stored by reference.
        /// </summary>
        public GetProcessXMLHistoryListCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // The getter throws first if the operation failed (TargetInvocationException
                // wrapping Error) or was cancelled (InvalidOperationException).
                base.RaiseExceptionIfNecessary();
                // On success, the string at index 0 is returned, or null if that slot holds null.
                return ((string)(this.results[0]));
            }
        }
    }
}
