// Message contracts of the Forms service's GetFormDetails operation, in the form the client
// proxy (FormsWebServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetFormDetailsRequest
    {
        /// <summary>
        /// This body element is named after the operation and sent with no wrapper, as IsWrapped
        /// false requires.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetFormDetails", Namespace = "http://tempuri.org/", Order = 0)]
        public GetFormDetailsRequestBody Body;

        public GetFormDetailsRequest()
        {
        }

        /// <summary>
        /// Keeps the body that is passed in.
        /// </summary>
        public GetFormDetailsRequest(GetFormDetailsRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetFormDetailsRequestBody
    {
        /// <summary>
        /// The elements go out in Order: FormId, FormName, SmartObjectService. A null one of these
        /// strings is omitted, not sent as nil.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string FormId;

        /// <summary>
        /// FormName follows FormId in the XML whatever order the fields are set in.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string FormName;

        /// <summary>
        /// A null SmartObjectService drops this element from the request.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string SmartObjectService;

        /// <summary>
        /// All three strings start null, so a body left unset sends an empty operation element.
        /// </summary>
        public GetFormDetailsRequestBody()
        {
        }

        /// <summary>
        /// Example: ("id1", null, "svc") writes FormId id1 and SmartObjectService svc, with no
        /// FormName element.
        /// </summary>
        public GetFormDetailsRequestBody(string FormId, string FormName, string SmartObjectService)
        {
            this.FormId = FormId;
            this.FormName = FormName;
            this.SmartObjectService = SmartObjectService;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetFormDetailsResponse
    {
        /// <summary>
        /// The reply is expected under GetFormDetailsResponse in the service's namespace.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetFormDetailsResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetFormDetailsResponseBody Body;

        public GetFormDetailsResponse()
        {
        }

        public GetFormDetailsResponse(GetFormDetailsResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetFormDetailsResponseBody
    {
        /// <summary>
        /// The details come back as a single string. Null is omitted when written and read back as
        /// null when missing.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetFormDetailsResult;

        public GetFormDetailsResponseBody()
        {
        }

        /// <summary>
        /// Sets the returned details string.
        /// </summary>
        public GetFormDetailsResponseBody(string GetFormDetailsResult)
        {
            this.GetFormDetailsResult = GetFormDetailsResult;
        }
    }

    public partial class GetFormDetailsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// results carries the return values in order, and this operation returns one.
        /// </summary>
        public GetFormDetailsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Rethrows the call's error or reports a cancellation before any value is
                // returned.
                base.RaiseExceptionIfNecessary();
                // Casts the first return value to string.
                return ((string)(this.results[0]));
            }
        }
    }
}
