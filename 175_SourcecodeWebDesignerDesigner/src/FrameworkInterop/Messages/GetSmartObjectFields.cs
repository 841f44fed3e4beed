// Message contracts of the FrameworkInterop service's GetSmartObjectFields operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetSmartObjectFieldsRequest
    {
        /// <summary>
        /// The request is unwrapped, so this body becomes the lone GetSmartObjectFields element
        /// inside the SOAP body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetSmartObjectFields", Namespace = "http://tempuri.org/", Order = 0)]
        public GetSmartObjectFieldsRequestBody Body;

        public GetSmartObjectFieldsRequest()
        {
        }

        public GetSmartObjectFieldsRequest(GetSmartObjectFieldsRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetSmartObjectFieldsRequestBody
    {
        /// <summary>
        /// InputData is sent first and ExtraData second, as Order dictates. Either one is left out
        /// of the XML when null, because EmitDefaultValue is false.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string InputData;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string ExtraData;

        public GetSmartObjectFieldsRequestBody()
        {
        }

        /// <summary>
        /// Assigns both strings unchanged. Passing null for ExtraData sends only InputData, while
        /// passing an empty string still sends an empty ExtraData element.
        /// </summary>
        public GetSmartObjectFieldsRequestBody(string InputData, string ExtraData)
        {
            this.InputData = InputData;
            this.ExtraData = ExtraData;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetSmartObjectFieldsResponse
    {
        /// <summary>
        /// The answer is read from a GetSmartObjectFieldsResponse element that sits directly under
        /// the SOAP body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetSmartObjectFieldsResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetSmartObjectFieldsResponseBody Body;

        public GetSmartObjectFieldsResponse()
        {
        }

        public GetSmartObjectFieldsResponse(GetSmartObjectFieldsResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetSmartObjectFieldsResponseBody
    {
        /// <summary>
        /// This is the only value the operation returns; it is null when the reply omits the
        /// element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetSmartObjectFieldsResult;

        public GetSmartObjectFieldsResponseBody()
        {
        }

        public GetSmartObjectFieldsResponseBody(string GetSmartObjectFieldsResult)
        {
            this.GetSmartObjectFieldsResult = GetSmartObjectFieldsResult;
        }
    }

    public partial class GetSmartObjectFieldsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Holds the output values of the async call, whose first entry is the reply string.
        /// </summary>
        private object[] results;

        public GetSmartObjectFieldsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws instead of returning when the call ended with an error
                // (TargetInvocationException) or was cancelled (InvalidOperationException).
                base.RaiseExceptionIfNecessary();
                // The first output is cast to string. Null yields null, and any other type throws
                // InvalidCastException.
                return ((string)(this.results[0]));
            }
        }
    }
}
