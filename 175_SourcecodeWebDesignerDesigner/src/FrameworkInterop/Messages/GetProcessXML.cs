// Message contracts of the FrameworkInterop service's GetProcessXML operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetProcessXMLRequest
    {
        /// <summary>
        /// With IsWrapped false, the body appears in the SOAP body directly as the element
        /// GetProcessXML.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetProcessXML", Namespace = "http://tempuri.org/", Order = 0)]
        public GetProcessXMLRequestBody Body;

        public GetProcessXMLRequest()
        {
        }

        public GetProcessXMLRequest(GetProcessXMLRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetProcessXMLRequestBody
    {
        /// <summary>
        /// This int is always serialized, because EmitDefaultValue is not false. processId 0 is
        /// sent as an explicit 0 at Order 0.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order = 0)]
        public int processId;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string QueryString;

        /// <summary>
        /// ShareType is omitted when null and, when present, comes last at Order 2. Its capitalised
        /// name is the exact element name on the wire.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string ShareType;

        public GetProcessXMLRequestBody()
        {
        }

        /// <summary>
        /// Values are assigned by parameter name in wire order: processId, QueryString, then
        /// ShareType. The two strings must not be swapped.
        /// </summary>
        public GetProcessXMLRequestBody(int processId, string QueryString, string ShareType)
        {
            this.processId = processId;
            this.QueryString = QueryString;
            this.ShareType = ShareType;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetProcessXMLResponse
    {
        /// <summary>
        /// The reply body binds by the element name GetProcessXMLResponse in the contract
        /// namespace.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetProcessXMLResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetProcessXMLResponseBody Body;

        public GetProcessXMLResponse()
        {
        }

        public GetProcessXMLResponse(GetProcessXMLResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetProcessXMLResponseBody
    {
        /// <summary>
        /// Left null when the response has no GetProcessXMLResult element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetProcessXMLResult;

        public GetProcessXMLResponseBody()
        {
        }

        public GetProcessXMLResponseBody(string GetProcessXMLResult)
        {
            this.GetProcessXMLResult = GetProcessXMLResult;
        }
    }

    public partial class GetProcessXMLCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// The base class records the error, cancellation flag and user state, and the results
        /// array is kept by reference for Result.
        /// </summary>
        public GetProcessXMLCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // A cancelled call throws InvalidOperationException and a failed one throws
                // TargetInvocationException wrapping Error, so slot 0 is reached only on success.
                base.RaiseExceptionIfNecessary();
                // Slot 0 is cast to string, and null stays null.
                return ((string)(this.results[0]));
            }
        }
    }
}
