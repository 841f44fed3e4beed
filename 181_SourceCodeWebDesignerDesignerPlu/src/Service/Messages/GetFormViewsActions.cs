// Message contracts of the Forms service's GetFormViewsActions operation, in the form the client
// proxy (FormsWebServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetFormViewsActionsRequest
    {
        /// <summary>
        /// The contract is unwrapped, so this member is itself the SOAP body element, named
        /// GetFormViewsActions in the tempuri.org namespace. Renaming the C# field leaves the XML
        /// unchanged, but changing Name or Namespace changes the element the proxy writes.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetFormViewsActions", Namespace = "http://tempuri.org/", Order = 0)]
        public GetFormViewsActionsRequestBody Body;

        /// <summary>
        /// Leaves Body null, so Body has to be assigned before the request is sent.
        /// </summary>
        public GetFormViewsActionsRequest()
        {
        }

        public GetFormViewsActionsRequest(GetFormViewsActionsRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetFormViewsActionsRequestBody
    {
        /// <summary>
        /// With EmitDefaultValue = false, a null FormId is left out of the XML entirely. It is not
        /// written as an empty or nil element, so the receiver sees no FormId element at all.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string FormId;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string FormName;

        /// <summary>
        /// Order values 0, 1 and 2 fix the element sequence as FormId, FormName,
        /// SmartObjectService.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string SmartObjectService;

        public GetFormViewsActionsRequestBody()
        {
        }

        /// <summary>
        /// The parameters have the same names as the fields, so the this. prefixes are what make
        /// each line assign a field rather than assign the parameter to itself.
        /// </summary>
        public GetFormViewsActionsRequestBody(string FormId, string FormName, string SmartObjectService)
        {
            this.FormId = FormId;
            this.FormName = FormName;
            this.SmartObjectService = SmartObjectService;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetFormViewsActionsResponse
    {
        /// <summary>
        /// The reply is read from a body element named GetFormViewsActionsResponse, whose only
        /// payload is the GetFormViewsActionsResult string.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetFormViewsActionsResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetFormViewsActionsResponseBody Body;

        public GetFormViewsActionsResponse()
        {
        }

        public GetFormViewsActionsResponse(GetFormViewsActionsResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetFormViewsActionsResponseBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetFormViewsActionsResult;

        public GetFormViewsActionsResponseBody()
        {
        }

        public GetFormViewsActionsResponseBody(string GetFormViewsActionsResult)
        {
            this.GetFormViewsActionsResult = GetFormViewsActionsResult;
        }
    }

    public partial class GetFormViewsActionsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Raw outputs of the asynchronous call, as passed to the constructor. Only slot 0 is ever
        /// read.
        /// </summary>
        private object[] results;

        public GetFormViewsActionsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws before results is touched if the call failed or was cancelled. A failure
                // raises a TargetInvocationException wrapping Error, and Cancelled == true raises
                // an InvalidOperationException.
                base.RaiseExceptionIfNecessary();
                // Slot 0 must hold a string or null. A null slot gives null, another type throws
                // InvalidCastException, and a null or empty array throws as well.
                return ((string)(this.results[0]));
            }
        }
    }
}
