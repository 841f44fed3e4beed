// Message contracts of the Forms service's GetUniqueSMOProperties operation, in the form the client
// proxy (FormsWebServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetUniqueSMOPropertiesRequest
    {
        /// <summary>
        /// The contract is unwrapped, so this member becomes the GetUniqueSMOProperties body
        /// element in the tempuri.org namespace.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetUniqueSMOProperties", Namespace = "http://tempuri.org/", Order = 0)]
        public GetUniqueSMOPropertiesRequestBody Body;

        /// <summary>
        /// Body is null until assigned.
        /// </summary>
        public GetUniqueSMOPropertiesRequest()
        {
        }

        public GetUniqueSMOPropertiesRequest(GetUniqueSMOPropertiesRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetUniqueSMOPropertiesRequestBody
    {
        /// <summary>
        /// SmartObjectID is a string, sent verbatim and omitted when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string SmartObjectID;

        /// <summary>
        /// Order 1 places SmartObjectMethod right after SmartObjectID.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string SmartObjectMethod;

        /// <summary>
        /// The method type travels as free text, not an enum. The contract does not restrict which
        /// strings may be sent.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string SmartObjectMethodType;

        /// <summary>
        /// ConnectionString is the fourth and last element, omitted when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string ConnectionString;

        public GetUniqueSMOPropertiesRequestBody()
        {
        }

        /// <summary>
        /// Four string parameters in Order sequence 0 to 3. Swapping any two still compiles but
        /// sends the values under each other's elements.
        /// </summary>
        public GetUniqueSMOPropertiesRequestBody(string SmartObjectID, string SmartObjectMethod, string SmartObjectMethodType, string ConnectionString)
        {
            this.SmartObjectID = SmartObjectID;
            this.SmartObjectMethod = SmartObjectMethod;
            this.SmartObjectMethodType = SmartObjectMethodType;
            this.ConnectionString = ConnectionString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetUniqueSMOPropertiesResponse
    {
        /// <summary>
        /// The reply body element is GetUniqueSMOPropertiesResponse.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetUniqueSMOPropertiesResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetUniqueSMOPropertiesResponseBody Body;

        public GetUniqueSMOPropertiesResponse()
        {
        }

        public GetUniqueSMOPropertiesResponse(GetUniqueSMOPropertiesResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetUniqueSMOPropertiesResponseBody
    {
        /// <summary>
        /// The single string output, omitted from the XML when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetUniqueSMOPropertiesResult;

        public GetUniqueSMOPropertiesResponseBody()
        {
        }

        public GetUniqueSMOPropertiesResponseBody(string GetUniqueSMOPropertiesResult)
        {
            this.GetUniqueSMOPropertiesResult = GetUniqueSMOPropertiesResult;
        }
    }

    public partial class GetUniqueSMOPropertiesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// The asynchronous call's outputs. Only slot 0 is read.
        /// </summary>
        private object[] results;

        public GetUniqueSMOPropertiesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws a TargetInvocationException wrapping Error if the call failed, or an
                // InvalidOperationException if it was cancelled.
                base.RaiseExceptionIfNecessary();
                // Slot 0 is cast to string. Null returns null, and another type throws
                // InvalidCastException.
                return ((string)(this.results[0]));
            }
        }
    }
}
