// Message contracts of the Forms service's GetFormStateRulesXml operation, in the form the client
// proxy (FormsWebServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetFormStateRulesXmlRequest
    {
        /// <summary>
        /// The request goes into the SOAP body as this single operation-named element, with no
        /// wrapper.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetFormStateRulesXml", Namespace = "http://tempuri.org/", Order = 0)]
        public GetFormStateRulesXmlRequestBody Body;

        public GetFormStateRulesXmlRequest()
        {
        }

        /// <summary>
        /// Holds the passed body unchanged.
        /// </summary>
        public GetFormStateRulesXmlRequest(GetFormStateRulesXmlRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetFormStateRulesXmlRequestBody
    {
        /// <summary>
        /// Elements are written in Order: FormId, FormName, StateGuid, StateName,
        /// SmartObjectService, IsStartForm. A string left null is omitted, not sent as nil.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string FormId;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string FormName;

        /// <summary>
        /// StateGuid is carried as text, so its format is not checked on this side.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string StateGuid;

        /// <summary>
        /// A null StateName is dropped from the XML.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string StateName;

        /// <summary>
        /// A null SmartObjectService is dropped too.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 4)]
        public string SmartObjectService;

        /// <summary>
        /// This bool is always written because it has no EmitDefaultValue setting, so an unset
        /// IsStartForm is sent as false.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order = 5)]
        public bool IsStartForm;

        /// <summary>
        /// All strings start null and are omitted, and IsStartForm starts false and is still sent.
        /// </summary>
        public GetFormStateRulesXmlRequestBody()
        {
        }

        /// <summary>
        /// Example: ("id1", null, "g1", "Draft", null, false) writes FormId, StateGuid, StateName
        /// and IsStartForm false, with no FormName or SmartObjectService elements.
        /// </summary>
        public GetFormStateRulesXmlRequestBody(string FormId, string FormName, string StateGuid, string StateName, string SmartObjectService, bool IsStartForm)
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
    public partial class GetFormStateRulesXmlResponse
    {
        /// <summary>
        /// Replies are read from GetFormStateRulesXmlResponse in the same namespace.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetFormStateRulesXmlResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetFormStateRulesXmlResponseBody Body;

        public GetFormStateRulesXmlResponse()
        {
        }

        public GetFormStateRulesXmlResponse(GetFormStateRulesXmlResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetFormStateRulesXmlResponseBody
    {
        /// <summary>
        /// The rules XML comes back as a single string. A null one is omitted, and an absent
        /// element reads as null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetFormStateRulesXmlResult;

        public GetFormStateRulesXmlResponseBody()
        {
        }

        /// <summary>
        /// Stores the returned string.
        /// </summary>
        public GetFormStateRulesXmlResponseBody(string GetFormStateRulesXmlResult)
        {
            this.GetFormStateRulesXmlResult = GetFormStateRulesXmlResult;
        }
    }

    public partial class GetFormStateRulesXmlCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// Keeps the results array, whose first item is the return value.
        /// </summary>
        public GetFormStateRulesXmlCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws if the call failed or was cancelled, so handlers must test Error and
                // Cancelled first.
                base.RaiseExceptionIfNecessary();
                // Casts index 0, the only result, to string.
                return ((string)(this.results[0]));
            }
        }
    }
}
