// Message contracts of the Forms service's GetFormsSmartObjects operation, in the form the client
// proxy (FormsWebServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetFormsSmartObjectsRequest
    {
        /// <summary>
        /// Unwrapped, so this member is the SOAP body, serialized as GetFormsSmartObjects in the
        /// tempuri.org namespace.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetFormsSmartObjects", Namespace = "http://tempuri.org/", Order = 0)]
        public GetFormsSmartObjectsRequestBody Body;

        /// <summary>
        /// Body is null after this constructor and must be assigned before sending.
        /// </summary>
        public GetFormsSmartObjectsRequest()
        {
        }

        public GetFormsSmartObjectsRequest(GetFormsSmartObjectsRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetFormsSmartObjectsRequestBody
    {
        /// <summary>
        /// FormIds is one string element, not a collection. A null value is dropped from the XML
        /// because EmitDefaultValue is false.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string FormIds;

        /// <summary>
        /// Order 1 places SmartObjectService after FormIds.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string SmartObjectService;

        public GetFormsSmartObjectsRequestBody()
        {
        }

        /// <summary>
        /// Parameter names equal the field names, so the this. prefix is needed on each assignment.
        /// </summary>
        public GetFormsSmartObjectsRequestBody(string FormIds, string SmartObjectService)
        {
            this.FormIds = FormIds;
            this.SmartObjectService = SmartObjectService;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetFormsSmartObjectsResponse
    {
        /// <summary>
        /// The reply's body element is GetFormsSmartObjectsResponse.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetFormsSmartObjectsResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetFormsSmartObjectsResponseBody Body;

        public GetFormsSmartObjectsResponse()
        {
        }

        public GetFormsSmartObjectsResponse(GetFormsSmartObjectsResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetFormsSmartObjectsResponseBody
    {
        /// <summary>
        /// The single string the operation returns. When it is null it is written without an
        /// element, because EmitDefaultValue is false.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetFormsSmartObjectsResult;

        public GetFormsSmartObjectsResponseBody()
        {
        }

        public GetFormsSmartObjectsResponseBody(string GetFormsSmartObjectsResult)
        {
            this.GetFormsSmartObjectsResult = GetFormsSmartObjectsResult;
        }
    }

    public partial class GetFormsSmartObjectsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Outputs of the asynchronous call. Only the first element is used.
        /// </summary>
        private object[] results;

        public GetFormsSmartObjectsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Checked first: a failed call throws a TargetInvocationException wrapping Error,
                // and a cancelled one throws an InvalidOperationException.
                base.RaiseExceptionIfNecessary();
                // Casts slot 0 to string. Null gives null, and any other type throws
                // InvalidCastException.
                return ((string)(this.results[0]));
            }
        }
    }
}
