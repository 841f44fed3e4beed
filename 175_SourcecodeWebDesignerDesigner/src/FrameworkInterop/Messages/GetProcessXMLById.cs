// Message contracts of the FrameworkInterop service's GetProcessXMLById operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetProcessXMLByIdRequest
    {
        /// <summary>
        /// The body member becomes the SOAP body's immediate child named GetProcessXMLById, because
        /// the contract is unwrapped.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetProcessXMLById", Namespace = "http://tempuri.org/", Order = 0)]
        public GetProcessXMLByIdRequestBody Body;

        public GetProcessXMLByIdRequest()
        {
        }

        public GetProcessXMLByIdRequest(GetProcessXMLByIdRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetProcessXMLByIdRequestBody
    {
        /// <summary>
        /// processId is sent even when it is 0, since only the string members suppress default
        /// values.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order = 0)]
        public int processId;

        /// <summary>
        /// A null QueryString produces no element at all. Otherwise it follows processId at Order
        /// 1.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string QueryString;

        public GetProcessXMLByIdRequestBody()
        {
        }

        /// <summary>
        /// The arguments take the same order as the wire elements, an int followed by a string.
        /// </summary>
        public GetProcessXMLByIdRequestBody(int processId, string QueryString)
        {
            this.processId = processId;
            this.QueryString = QueryString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetProcessXMLByIdResponse
    {
        /// <summary>
        /// Incoming XML must carry GetProcessXMLByIdResponse in the contract namespace for Body to
        /// be filled.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetProcessXMLByIdResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetProcessXMLByIdResponseBody Body;

        public GetProcessXMLByIdResponse()
        {
        }

        public GetProcessXMLByIdResponse(GetProcessXMLByIdResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetProcessXMLByIdResponseBody
    {
        /// <summary>
        /// This is null when the reply omits the result element, because absent members keep their
        /// default.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetProcessXMLByIdResult;

        public GetProcessXMLByIdResponseBody()
        {
        }

        public GetProcessXMLByIdResponseBody(string GetProcessXMLByIdResult)
        {
            this.GetProcessXMLByIdResult = GetProcessXMLByIdResult;
        }
    }

    public partial class GetProcessXMLByIdCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// The base class keeps exception, cancellation and user state. The results array is held
        /// as passed for the Result getter.
        /// </summary>
        public GetProcessXMLByIdCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // This throws InvalidOperationException if the call was cancelled, or
                // TargetInvocationException around Error if it failed, instead of returning a
                // value.
                base.RaiseExceptionIfNecessary();
                // The only output is at index 0 and is cast to string, so a null comes back as
                // null.
                return ((string)(this.results[0]));
            }
        }
    }
}
