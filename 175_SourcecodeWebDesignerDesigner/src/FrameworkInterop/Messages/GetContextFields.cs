// Message contracts of the FrameworkInterop service's GetContextFields operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetContextFieldsRequest
    {
        /// <summary>
        /// The body is serialized unwrapped as the element GetContextFields straight under the SOAP
        /// body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetContextFields", Namespace = "http://tempuri.org/", Order = 0)]
        public GetContextFieldsRequestBody Body;

        public GetContextFieldsRequest()
        {
        }

        public GetContextFieldsRequest(GetContextFieldsRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetContextFieldsRequestBody
    {
        /// <summary>
        /// Order 0 puts inputString first. It is omitted when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string inputString;

        /// <summary>
        /// Order 1, between inputString and QueryString. A null value produces no element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string implementation;

        /// <summary>
        /// Order 2 makes this the final element. It is skipped when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string QueryString;

        public GetContextFieldsRequestBody()
        {
        }

        /// <summary>
        /// Example: ("in", null, "k") sends inputString "in" and then QueryString "k". The
        /// implementation element is absent.
        /// </summary>
        public GetContextFieldsRequestBody(string inputString, string implementation, string QueryString)
        {
            this.inputString = inputString;
            this.implementation = implementation;
            this.QueryString = QueryString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetContextFieldsResponse
    {
        /// <summary>
        /// The reply must arrive as the unwrapped element GetContextFieldsResponse for Body to be
        /// filled.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetContextFieldsResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetContextFieldsResponseBody Body;

        public GetContextFieldsResponse()
        {
        }

        public GetContextFieldsResponse(GetContextFieldsResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetContextFieldsResponseBody
    {
        /// <summary>
        /// The single string the service returns, or null when the element is missing.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetContextFieldsResult;

        public GetContextFieldsResponseBody()
        {
        }

        public GetContextFieldsResponseBody(string GetContextFieldsResult)
        {
            this.GetContextFieldsResult = GetContextFieldsResult;
        }
    }

    public partial class GetContextFieldsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// Passes the error, cancellation flag and user state to the base class and keeps the
        /// outputs for Result.
        /// </summary>
        public GetContextFieldsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // If the call failed or was cancelled, this throws instead of Result returning a
                // value.
                base.RaiseExceptionIfNecessary();
                // Reads only the first output. A non-string value there makes the cast throw.
                return ((string)(this.results[0]));
            }
        }
    }
}
