// Message contracts of the Forms service's GetSmartObjectDetails operation, in the form the client
// proxy (FormsWebServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetSmartObjectDetailsRequest
    {
        /// <summary>
        /// This member is the SOAP body, named GetSmartObjectDetails in the tempuri.org namespace,
        /// because the contract is unwrapped.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetSmartObjectDetails", Namespace = "http://tempuri.org/", Order = 0)]
        public GetSmartObjectDetailsRequestBody Body;

        /// <summary>
        /// Leaves Body null, so it must be set before sending.
        /// </summary>
        public GetSmartObjectDetailsRequest()
        {
        }

        public GetSmartObjectDetailsRequest(GetSmartObjectDetailsRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetSmartObjectDetailsRequestBody
    {
        /// <summary>
        /// Declared as a string, so this contract applies no GUID format check. Whatever text is
        /// assigned is sent as is, and null is left out.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string SmartObjectGuid;

        /// <summary>
        /// Order 1 puts MethodName between SmartObjectGuid and SmartObjectServer.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string MethodName;

        /// <summary>
        /// SmartObjectServer is the last element. A null value drops it from the XML.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string SmartObjectServer;

        public GetSmartObjectDetailsRequestBody()
        {
        }

        /// <summary>
        /// All three parameters are strings in Order sequence. A swapped argument still compiles
        /// but lands in the wrong element.
        /// </summary>
        public GetSmartObjectDetailsRequestBody(string SmartObjectGuid, string MethodName, string SmartObjectServer)
        {
            this.SmartObjectGuid = SmartObjectGuid;
            this.MethodName = MethodName;
            this.SmartObjectServer = SmartObjectServer;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetSmartObjectDetailsResponse
    {
        /// <summary>
        /// The reply body element is GetSmartObjectDetailsResponse.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetSmartObjectDetailsResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetSmartObjectDetailsResponseBody Body;

        public GetSmartObjectDetailsResponse()
        {
        }

        public GetSmartObjectDetailsResponse(GetSmartObjectDetailsResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetSmartObjectDetailsResponseBody
    {
        /// <summary>
        /// The operation's only output, omitted from the XML when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetSmartObjectDetailsResult;

        public GetSmartObjectDetailsResponseBody()
        {
        }

        public GetSmartObjectDetailsResponseBody(string GetSmartObjectDetailsResult)
        {
            this.GetSmartObjectDetailsResult = GetSmartObjectDetailsResult;
        }
    }

    public partial class GetSmartObjectDetailsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// The async call's outputs. Only slot 0 is read.
        /// </summary>
        private object[] results;

        public GetSmartObjectDetailsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws on Error (wrapped in a TargetInvocationException) or on cancellation
                // (InvalidOperationException), so a failed call never returns a stale value.
                base.RaiseExceptionIfNecessary();
                // Slot 0 must be a string or null. Other types throw InvalidCastException.
                return ((string)(this.results[0]));
            }
        }
    }
}
