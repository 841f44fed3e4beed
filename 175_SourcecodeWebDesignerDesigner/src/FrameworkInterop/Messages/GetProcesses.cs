// Message contracts of the FrameworkInterop service's GetProcesses operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetProcessesRequest
    {
        /// <summary>
        /// The contract is unwrapped, so this object is written as the only child of the SOAP body,
        /// as an element named GetProcesses in the service's namespace. A different name or
        /// namespace would no longer match what the service expects.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetProcesses", Namespace = "http://tempuri.org/", Order = 0)]
        public GetProcessesRequestBody Body;

        public GetProcessesRequest()
        {
        }

        public GetProcessesRequest(GetProcessesRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetProcessesRequestBody
    {
        /// <summary>
        /// Order fixes the element sequence on the wire as inputString, processType, then
        /// QueryString. Because EmitDefaultValue is false, a null member is left out of the XML
        /// entirely rather than sent as nil.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string inputString;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string processType;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string QueryString;

        public GetProcessesRequestBody()
        {
        }

        /// <summary>
        /// Stores the three arguments as given, without checks. An empty string is still sent as an
        /// empty element; only null is dropped.
        /// </summary>
        public GetProcessesRequestBody(string inputString, string processType, string QueryString)
        {
            this.inputString = inputString;
            this.processType = processType;
            this.QueryString = QueryString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetProcessesResponse
    {
        /// <summary>
        /// The reply is read from a GetProcessesResponse element that sits directly in the SOAP
        /// body, with no wrapper around it.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetProcessesResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetProcessesResponseBody Body;

        public GetProcessesResponse()
        {
        }

        public GetProcessesResponse(GetProcessesResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetProcessesResponseBody
    {
        /// <summary>
        /// The operation's whole answer is this one string. It reads as null when the service
        /// leaves the element out.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetProcessesResult;

        public GetProcessesResponseBody()
        {
        }

        public GetProcessesResponseBody(string GetProcessesResult)
        {
            this.GetProcessesResult = GetProcessesResult;
        }
    }

    public partial class GetProcessesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Holds the raw output values of the asynchronous call; the reply string is at index 0.
        /// </summary>
        private object[] results;

        public GetProcessesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws before results is touched when the call failed (wrapping the error in a
                // TargetInvocationException) or was cancelled (InvalidOperationException).
                base.RaiseExceptionIfNecessary();
                // This is a plain cast: null passes through as null, and any non-string element
                // throws InvalidCastException.
                return ((string)(this.results[0]));
            }
        }
    }
}
