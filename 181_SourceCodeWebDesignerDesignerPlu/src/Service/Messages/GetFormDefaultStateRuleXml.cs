// Message contracts of the Forms service's GetFormDefaultStateRuleXml operation, in the form the client
// proxy (FormsWebServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetFormDefaultStateRuleXmlRequest
    {
        /// <summary>
        /// Sends the body as the operation's element with no wrapper around it, so the Name and
        /// Namespace here define the request on the wire.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetFormDefaultStateRuleXml", Namespace = "http://tempuri.org/", Order = 0)]
        public GetFormDefaultStateRuleXmlRequestBody Body;

        public GetFormDefaultStateRuleXmlRequest()
        {
        }

        /// <summary>
        /// Holds the given body without validating any of its fields.
        /// </summary>
        public GetFormDefaultStateRuleXmlRequest(GetFormDefaultStateRuleXmlRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetFormDefaultStateRuleXmlRequestBody
    {
        /// <summary>
        /// Order gives the sequence FormId, FormName, StateGuid, StateName, SmartObjectService,
        /// IsStartForm. Each null string among them is omitted rather than written as nil.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string FormId;

        /// <summary>
        /// Like FormId, a null FormName is not written.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string FormName;

        /// <summary>
        /// StateGuid is a string here, so its format is not checked on this side.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string StateGuid;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string StateName;

        /// <summary>
        /// A null SmartObjectService is also left out.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 4)]
        public string SmartObjectService;

        /// <summary>
        /// This bool has no EmitDefaultValue setting, so it is always written, and false goes out
        /// explicitly.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order = 5)]
        public bool IsStartForm;

        /// <summary>
        /// All five strings start null and are omitted, and IsStartForm starts false and is still
        /// sent.
        /// </summary>
        public GetFormDefaultStateRuleXmlRequestBody()
        {
        }

        /// <summary>
        /// Example: ("id1", "Form A", null, null, "svc", true) writes FormId, FormName,
        /// SmartObjectService and IsStartForm true, and drops both state elements.
        /// </summary>
        public GetFormDefaultStateRuleXmlRequestBody(string FormId, string FormName, string StateGuid, string StateName, string SmartObjectService, bool IsStartForm)
        {
            this.FormId = FormId;
            this.FormName = FormName;
            this.StateGuid = StateGuid;
            this.StateName = StateName;
            this.SmartObjectService = SmartObjectService;
            this.IsStartForm = IsStartForm;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetFormDefaultStateRuleXmlResponse
    {
        /// <summary>
        /// The reply element is the operation name plus Response, and it must match to fill Body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetFormDefaultStateRuleXmlResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetFormDefaultStateRuleXmlResponseBody Body;

        public GetFormDefaultStateRuleXmlResponse()
        {
        }

        public GetFormDefaultStateRuleXmlResponse(GetFormDefaultStateRuleXmlResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetFormDefaultStateRuleXmlResponseBody
    {
        /// <summary>
        /// The rule XML comes back as one string. A null one is omitted, and an absent element
        /// reads as null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetFormDefaultStateRuleXmlResult;

        public GetFormDefaultStateRuleXmlResponseBody()
        {
        }

        /// <summary>
        /// Stores the returned string as is.
        /// </summary>
        public GetFormDefaultStateRuleXmlResponseBody(string GetFormDefaultStateRuleXmlResult)
        {
            this.GetFormDefaultStateRuleXmlResult = GetFormDefaultStateRuleXmlResult;
        }
    }

    public partial class GetFormDefaultStateRuleXmlCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// Holds the raw results array, and the base class holds error, cancellation and user
        /// state.
        /// </summary>
        public GetFormDefaultStateRuleXmlCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws on error, as TargetInvocationException with the error inside, or on
                // cancellation, as InvalidOperationException.
                base.RaiseExceptionIfNecessary();
                // The only return value sits at index 0 and is cast to string.
                return ((string)(this.results[0]));
            }
        }
    }
}
