// Message contracts of the Forms service's GetFormViewsFieldsXml operation, in the form the client
// proxy (FormsWebServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetFormViewsFieldsXmlRequest
    {
        /// <summary>
        /// The unwrapped contract makes this member the SOAP body itself, named
        /// GetFormViewsFieldsXml in the tempuri.org namespace.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetFormViewsFieldsXml", Namespace = "http://tempuri.org/", Order = 0)]
        public GetFormViewsFieldsXmlRequestBody Body;

        /// <summary>
        /// Body stays null until it is set.
        /// </summary>
        public GetFormViewsFieldsXmlRequest()
        {
        }

        public GetFormViewsFieldsXmlRequest(GetFormViewsFieldsXmlRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetFormViewsFieldsXmlRequestBody
    {
        /// <summary>
        /// FormId and FormName are omitted from the XML when null, because EmitDefaultValue is
        /// false.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string FormId;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string FormName;

        /// <summary>
        /// With no Name on the DataMember, the field name is the element name, so this goes on the
        /// wire as fieldNameFilter in lower camel case. Renaming the field renames the XML element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string fieldNameFilter;

        /// <summary>
        /// A null viewIdFilter sends no element at all, so an unset filter and an absent filter
        /// look the same in the message.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string viewIdFilter;

        /// <summary>
        /// Order 4 puts SmartObjectService last, after both filters.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 4)]
        public string SmartObjectService;

        public GetFormViewsFieldsXmlRequestBody()
        {
        }

        /// <summary>
        /// The argument order follows Order 0 to 4. All five are strings, so swapping two of them
        /// still compiles but sends each value under the wrong element.
        /// </summary>
        public GetFormViewsFieldsXmlRequestBody(string FormId, string FormName, string fieldNameFilter, string viewIdFilter, string SmartObjectService)
        {
            this.FormId = FormId;
            this.FormName = FormName;
            this.fieldNameFilter = fieldNameFilter;
            this.viewIdFilter = viewIdFilter;
            this.SmartObjectService = SmartObjectService;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetFormViewsFieldsXmlResponse
    {
        /// <summary>
        /// The reply is read from the GetFormViewsFieldsXmlResponse element, which carries a single
        /// string result.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetFormViewsFieldsXmlResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetFormViewsFieldsXmlResponseBody Body;

        public GetFormViewsFieldsXmlResponse()
        {
        }

        public GetFormViewsFieldsXmlResponse(GetFormViewsFieldsXmlResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetFormViewsFieldsXmlResponseBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetFormViewsFieldsXmlResult;

        public GetFormViewsFieldsXmlResponseBody()
        {
        }

        public GetFormViewsFieldsXmlResponseBody(string GetFormViewsFieldsXmlResult)
        {
            this.GetFormViewsFieldsXmlResult = GetFormViewsFieldsXmlResult;
        }
    }

    public partial class GetFormViewsFieldsXmlCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Filled by whoever raises the completion event. Only index 0 is read.
        /// </summary>
        private object[] results;

        public GetFormViewsFieldsXmlCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws if Error is set (wrapped in a TargetInvocationException) or if the call
                // was cancelled (InvalidOperationException).
                base.RaiseExceptionIfNecessary();
                // A null slot returns null. A non-string slot throws InvalidCastException.
                return ((string)(this.results[0]));
            }
        }
    }
}
