// Message contracts of the Forms service's DoStateRulesContainWorkflowAllocateForActivity operation, in the form the client
// proxy (FormsWebServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class DoStateRulesContainWorkflowAllocateForActivityRequest
    {
        /// <summary>
        /// With IsWrapped false, this element, named after the operation, is the whole SOAP body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "DoStateRulesContainWorkflowAllocateForActivity", Namespace = "http://tempuri.org/", Order = 0)]
        public DoStateRulesContainWorkflowAllocateForActivityRequestBody Body;

        /// <summary>
        /// Body stays null until it is set.
        /// </summary>
        public DoStateRulesContainWorkflowAllocateForActivityRequest()
        {
        }

        public DoStateRulesContainWorkflowAllocateForActivityRequest(DoStateRulesContainWorkflowAllocateForActivityRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class DoStateRulesContainWorkflowAllocateForActivityRequestBody
    {
        /// <summary>
        /// No Name is given, so each XML element takes its field's name as written, in PascalCase.
        /// The Order values 0 to 5 send the fields as FormId, FormName, StateGuid, StateName,
        /// SmartObjectService, ActivityName.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string FormId;

        /// <summary>
        /// Like every member here, a null value is dropped from the message rather than sent empty.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string FormName;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string StateGuid;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string StateName;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 4)]
        public string SmartObjectService;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 5)]
        public string ActivityName;

        public DoStateRulesContainWorkflowAllocateForActivityRequestBody()
        {
        }

        /// <summary>
        /// Parameters are taken in the same order as the Order values of the six fields.
        /// </summary>
        public DoStateRulesContainWorkflowAllocateForActivityRequestBody(string FormId, string FormName, string StateGuid, string StateName, string SmartObjectService, string ActivityName)
        {
            this.FormId = FormId;
            this.FormName = FormName;
            this.StateGuid = StateGuid;
            this.StateName = StateName;
            this.SmartObjectService = SmartObjectService;
            this.ActivityName = ActivityName;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class DoStateRulesContainWorkflowAllocateForActivityResponse
    {
        /// <summary>
        /// The response element is the operation name plus "Response".
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "DoStateRulesContainWorkflowAllocateForActivityResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public DoStateRulesContainWorkflowAllocateForActivityResponseBody Body;

        public DoStateRulesContainWorkflowAllocateForActivityResponse()
        {
        }

        public DoStateRulesContainWorkflowAllocateForActivityResponse(DoStateRulesContainWorkflowAllocateForActivityResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class DoStateRulesContainWorkflowAllocateForActivityResponseBody
    {
        /// <summary>
        /// The result is a single string; when the response omits it, the field stays null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string DoStateRulesContainWorkflowAllocateForActivityResult;

        public DoStateRulesContainWorkflowAllocateForActivityResponseBody()
        {
        }

        public DoStateRulesContainWorkflowAllocateForActivityResponseBody(string DoStateRulesContainWorkflowAllocateForActivityResult)
        {
            this.DoStateRulesContainWorkflowAllocateForActivityResult = DoStateRulesContainWorkflowAllocateForActivityResult;
        }
    }

    public partial class DoStateRulesContainWorkflowAllocateForActivityCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Return values of the completed call; only the first is read.
        /// </summary>
        private object[] results;

        /// <summary>
        /// Exception, cancelled flag and user state are handed to the base class, which Result
        /// consults before reading.
        /// </summary>
        public DoStateRulesContainWorkflowAllocateForActivityCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Cancellation raises InvalidOperationException and a failed call raises
                // TargetInvocationException wrapping Error, so Result is only read after success.
                base.RaiseExceptionIfNecessary();
                // Slot 0 holds the string result; the cast throws if it holds another type.
                return ((string)(this.results[0]));
            }
        }
    }
}
