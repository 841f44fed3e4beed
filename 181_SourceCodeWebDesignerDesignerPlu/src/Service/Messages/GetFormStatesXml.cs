// Message contracts of the Forms service's GetFormStatesXml operation, in the form the client
// proxy (FormsWebServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetFormStatesXmlRequest
    {
        /// <summary>
        /// IsWrapped false places this operation-named element directly in the SOAP body, and its
        /// Name and Namespace are what the service matches.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetFormStatesXml", Namespace = "http://tempuri.org/", Order = 0)]
        public GetFormStatesXmlRequestBody Body;

        public GetFormStatesXmlRequest()
        {
        }

        /// <summary>
        /// Stores the given body without checks.
        /// </summary>
        public GetFormStatesXmlRequest(GetFormStatesXmlRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetFormStatesXmlRequestBody
    {
        /// <summary>
        /// Order gives FormId, FormName, SmartObjectService, and a null string among them is left
        /// out of the XML.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string FormId;

        /// <summary>
        /// FormName is written after FormId whatever order the fields are set in.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string FormName;

        /// <summary>
        /// A null SmartObjectService omits this element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string SmartObjectService;

        /// <summary>
        /// All three strings start null, so an unset body sends an operation element with no
        /// children.
        /// </summary>
        public GetFormStatesXmlRequestBody()
        {
        }

        /// <summary>
        /// Example: (null, "Form A", "svc") writes FormName and SmartObjectService, with no FormId
        /// element.
        /// </summary>
        public GetFormStatesXmlRequestBody(string FormId, string FormName, string SmartObjectService)
        {
            this.FormId = FormId;
            this.FormName = FormName;
            this.SmartObjectService = SmartObjectService;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetFormStatesXmlResponse
    {
        /// <summary>
        /// Only a reply named GetFormStatesXmlResponse in this namespace is read into Body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetFormStatesXmlResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetFormStatesXmlResponseBody Body;

        public GetFormStatesXmlResponse()
        {
        }

        public GetFormStatesXmlResponse(GetFormStatesXmlResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetFormStatesXmlResponseBody
    {
        /// <summary>
        /// The states XML is one string. Null is omitted when written, and a missing element reads
        /// back as null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetFormStatesXmlResult;

        public GetFormStatesXmlResponseBody()
        {
        }

        /// <summary>
        /// Stores the returned string.
        /// </summary>
        public GetFormStatesXmlResponseBody(string GetFormStatesXmlResult)
        {
            this.GetFormStatesXmlResult = GetFormStatesXmlResult;
        }
    }

    public partial class GetFormStatesXmlCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// The results array carries the return values, and this operation has one.
        /// </summary>
        public GetFormStatesXmlCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws on a failed or cancelled call before any value is read.
                base.RaiseExceptionIfNecessary();
                // Returns the first result cast to string.
                return ((string)(this.results[0]));
            }
        }
    }
}
