// Message contracts of the FrameworkInterop service's GetSmartObjectInputs operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetSmartObjectInputsRequest
    {
        /// <summary>
        /// The contract is unwrapped, so this body is written as a single GetSmartObjectInputs
        /// element directly within the SOAP body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetSmartObjectInputs", Namespace = "http://tempuri.org/", Order = 0)]
        public GetSmartObjectInputsRequestBody Body;

        public GetSmartObjectInputsRequest()
        {
        }

        public GetSmartObjectInputsRequest(GetSmartObjectInputsRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetSmartObjectInputsRequestBody
    {
        /// <summary>
        /// Order puts InputData before ExtraData on the wire. Since EmitDefaultValue is false, a
        /// member holding null is not emitted at all.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string InputData;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string ExtraData;

        public GetSmartObjectInputsRequestBody()
        {
        }

        /// <summary>
        /// Stores both values without checks. An empty string produces an empty element, while null
        /// produces none.
        /// </summary>
        public GetSmartObjectInputsRequestBody(string InputData, string ExtraData)
        {
            this.InputData = InputData;
            this.ExtraData = ExtraData;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetSmartObjectInputsResponse
    {
        /// <summary>
        /// The service's answer arrives as a GetSmartObjectInputsResponse element with no enclosing
        /// wrapper.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetSmartObjectInputsResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetSmartObjectInputsResponseBody Body;

        public GetSmartObjectInputsResponse()
        {
        }

        public GetSmartObjectInputsResponse(GetSmartObjectInputsResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetSmartObjectInputsResponseBody
    {
        /// <summary>
        /// The operation's sole result string, read as null when the element is missing from the
        /// reply.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetSmartObjectInputsResult;

        public GetSmartObjectInputsResponseBody()
        {
        }

        public GetSmartObjectInputsResponseBody(string GetSmartObjectInputsResult)
        {
            this.GetSmartObjectInputsResult = GetSmartObjectInputsResult;
        }
    }

    public partial class GetSmartObjectInputsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// These are the outputs handed over when the async call finishes, with the reply at
        /// position 0.
        /// </summary>
        private object[] results;

        public GetSmartObjectInputsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws first if Error is set and then if Cancelled is set, so the result of a
                // failed or cancelled call is never returned.
                base.RaiseExceptionIfNecessary();
                // Casts the first output. A null reply returns null, and a value of another type
                // raises InvalidCastException.
                return ((string)(this.results[0]));
            }
        }
    }
}
