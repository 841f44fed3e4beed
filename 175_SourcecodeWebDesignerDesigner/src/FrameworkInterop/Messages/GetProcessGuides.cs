// Message contracts of the FrameworkInterop service's GetProcessGuides operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetProcessGuidesRequest
    {
        /// <summary>
        /// IsWrapped is false, so this body is written directly as the SOAP body's child element
        /// named GetProcessGuides, with no extra wrapper element named after the class.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetProcessGuides", Namespace = "http://tempuri.org/", Order = 0)]
        public GetProcessGuidesRequestBody Body;

        /// <summary>
        /// The parameterless form leaves Body null until a caller assigns it before the request is
        /// sent.
        /// </summary>
        public GetProcessGuidesRequest()
        {
        }

        public GetProcessGuidesRequest(GetProcessGuidesRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetProcessGuidesRequestBody
    {
        /// <summary>
        /// EmitDefaultValue false means a null type is left out of the XML entirely, not sent as an
        /// empty or nil element. Order 0 places it before url.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string type;

        /// <summary>
        /// Order 1 keeps url after type on the wire, and the serializer expects that order when
        /// reading. A null url is omitted like type.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string url;

        public GetProcessGuidesRequestBody()
        {
        }

        public GetProcessGuidesRequestBody(string type, string url)
        {
            this.type = type;
            this.url = url;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetProcessGuidesResponse
    {
        /// <summary>
        /// On reading, the body is bound by the element name GetProcessGuidesResponse in the
        /// contract namespace, not by this class's name.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetProcessGuidesResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetProcessGuidesResponseBody Body;

        public GetProcessGuidesResponse()
        {
        }

        public GetProcessGuidesResponse(GetProcessGuidesResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetProcessGuidesResponseBody
    {
        /// <summary>
        /// If the reply carries no GetProcessGuidesResult element, this field keeps its default and
        /// reads back as null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetProcessGuidesResult;

        public GetProcessGuidesResponseBody()
        {
        }

        public GetProcessGuidesResponseBody(string GetProcessGuidesResult)
        {
            this.GetProcessGuidesResult = GetProcessGuidesResult;
        }
    }

    public partial class GetProcessGuidesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// The raw output values of the asynchronous call, kept as the same array reference that
        /// was passed in. Only element 0 is read.
        /// </summary>
        private object[] results;

        public GetProcessGuidesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws before any result is touched: InvalidOperationException if the call was
                // cancelled, or TargetInvocationException wrapping Error if it failed.
                base.RaiseExceptionIfNecessary();
                // Element 0 is the operation's single string output. The cast passes a null
                // through as null.
                return ((string)(this.results[0]));
            }
        }
    }
}
