// Message contracts of the Forms service's GetWorkflowCategory operation, in the form the client
// proxy (FormsWebServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetWorkflowCategoryRequest
    {
        /// <summary>
        /// This member is the body element GetWorkflowCategory in the tempuri.org namespace, since
        /// the contract is unwrapped.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetWorkflowCategory", Namespace = "http://tempuri.org/", Order = 0)]
        public GetWorkflowCategoryRequestBody Body;

        /// <summary>
        /// Leaves Body null.
        /// </summary>
        public GetWorkflowCategoryRequest()
        {
        }

        public GetWorkflowCategoryRequest(GetWorkflowCategoryRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetWorkflowCategoryRequestBody
    {
        /// <summary>
        /// ConnectionString comes first (Order 0) and is dropped from the XML when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string ConnectionString;

        /// <summary>
        /// This DataMember has no EmitDefaultValue = false, and an int cannot be null, so ProcessID
        /// is always written. For example, ProcessID = 0 is sent as an element with value 0 rather
        /// than left out.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order = 1)]
        public int ProcessID;

        public GetWorkflowCategoryRequestBody()
        {
        }

        /// <summary>
        /// The ConnectionString and ProcessID parameters mirror the fields. The this. prefixes keep
        /// each assignment from being a self-assignment.
        /// </summary>
        public GetWorkflowCategoryRequestBody(string ConnectionString, int ProcessID)
        {
            this.ConnectionString = ConnectionString;
            this.ProcessID = ProcessID;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetWorkflowCategoryResponse
    {
        /// <summary>
        /// The reply is read from the GetWorkflowCategoryResponse element.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetWorkflowCategoryResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetWorkflowCategoryResponseBody Body;

        public GetWorkflowCategoryResponse()
        {
        }

        public GetWorkflowCategoryResponse(GetWorkflowCategoryResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetWorkflowCategoryResponseBody
    {
        /// <summary>
        /// The only result, a string that is omitted when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetWorkflowCategoryResult;

        public GetWorkflowCategoryResponseBody()
        {
        }

        public GetWorkflowCategoryResponseBody(string GetWorkflowCategoryResult)
        {
            this.GetWorkflowCategoryResult = GetWorkflowCategoryResult;
        }
    }

    public partial class GetWorkflowCategoryCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Raw async outputs. Only index 0 is read.
        /// </summary>
        private object[] results;

        public GetWorkflowCategoryCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws when the call failed (TargetInvocationException wrapping Error) or was
                // cancelled (InvalidOperationException).
                base.RaiseExceptionIfNecessary();
                // Returns slot 0 as a string. Null passes through, and a non-string throws
                // InvalidCastException.
                return ((string)(this.results[0]));
            }
        }
    }
}
