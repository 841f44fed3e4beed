// Message contracts of the Forms service's GetFormSmartObjectForItemReference operation, in the form the client
// proxy (FormsWebServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetFormSmartObjectForItemReferenceRequest
    {
        /// <summary>
        /// This element carries the request straight in the SOAP body, with no wrapper, under the
        /// operation's name and namespace.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetFormSmartObjectForItemReference", Namespace = "http://tempuri.org/", Order = 0)]
        public GetFormSmartObjectForItemReferenceRequestBody Body;

        public GetFormSmartObjectForItemReferenceRequest()
        {
        }

        /// <summary>
        /// Holds the given body as is.
        /// </summary>
        public GetFormSmartObjectForItemReferenceRequest(GetFormSmartObjectForItemReferenceRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetFormSmartObjectForItemReferenceRequestBody
    {
        /// <summary>
        /// Order gives ConnectionString, FormID, FormName, and any of these left null is not
        /// written. The casing of FormID here differs from the FormId used by other operations, and
        /// it is the element name sent.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string ConnectionString;

        /// <summary>
        /// A null FormID is omitted from the request.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string FormID;

        /// <summary>
        /// A null FormName is omitted too.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string FormName;

        /// <summary>
        /// Every field starts null, so an unset body sends the operation element with no children.
        /// </summary>
        public GetFormSmartObjectForItemReferenceRequestBody()
        {
        }

        /// <summary>
        /// Example: ("cs", "id1", null) writes ConnectionString cs and FormID id1, with no FormName
        /// element.
        /// </summary>
        public GetFormSmartObjectForItemReferenceRequestBody(string ConnectionString, string FormID, string FormName)
        {
            this.ConnectionString = ConnectionString;
            this.FormID = FormID;
            this.FormName = FormName;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetFormSmartObjectForItemReferenceResponse
    {
        /// <summary>
        /// The reply must come as GetFormSmartObjectForItemReferenceResponse in the same namespace
        /// to be bound to Body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetFormSmartObjectForItemReferenceResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetFormSmartObjectForItemReferenceResponseBody Body;

        public GetFormSmartObjectForItemReferenceResponse()
        {
        }

        /// <summary>
        /// Builds a response from a body that is already filled.
        /// </summary>
        public GetFormSmartObjectForItemReferenceResponse(GetFormSmartObjectForItemReferenceResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetFormSmartObjectForItemReferenceResponseBody
    {
        /// <summary>
        /// The result is a string. A null value is left out, and an absent element reads back as
        /// null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetFormSmartObjectForItemReferenceResult;

        public GetFormSmartObjectForItemReferenceResponseBody()
        {
        }

        /// <summary>
        /// Stores the returned string.
        /// </summary>
        public GetFormSmartObjectForItemReferenceResponseBody(string GetFormSmartObjectForItemReferenceResult)
        {
            this.GetFormSmartObjectForItemReferenceResult = GetFormSmartObjectForItemReferenceResult;
        }
    }

    public partial class GetFormSmartObjectForItemReferenceCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// The results array holds the operation's return values, one here. The base class records
        /// error, cancellation and user state.
        /// </summary>
        public GetFormSmartObjectForItemReferenceCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Reading Result after an error or a cancellation throws instead of returning a
                // value.
                base.RaiseExceptionIfNecessary();
                // The first and only result is cast to string, and a non-string value would throw
                // InvalidCastException.
                return ((string)(this.results[0]));
            }
        }
    }
}
