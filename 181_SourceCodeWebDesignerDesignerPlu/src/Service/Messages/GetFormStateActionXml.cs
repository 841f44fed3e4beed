// Message contracts of the Forms service's GetFormStateActionXml operation, in the form the client
// proxy (FormsWebServiceSoapClient) sends and reads them (the request's body is in Reference.cs or ForceOutput.cs).
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetFormStateActionXmlRequest
    {
        /// <summary>
        /// IsWrapped false makes this operation-named element the sole content of the SOAP body, so
        /// its Name and Namespace fix the request.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetFormStateActionXml", Namespace = "http://tempuri.org/", Order = 0)]
        public GetFormStateActionXmlRequestBody Body;

        public GetFormStateActionXmlRequest()
        {
        }

        /// <summary>
        /// Keeps the given body without validation.
        /// </summary>
        public GetFormStateActionXmlRequest(GetFormStateActionXmlRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetFormStateActionXmlResponse
    {
        /// <summary>
        /// The reply element must have this name and namespace to fill Body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetFormStateActionXmlResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetFormStateActionXmlResponseBody Body;

        public GetFormStateActionXmlResponse()
        {
        }

        /// <summary>
        /// Builds a response around an existing body.
        /// </summary>
        public GetFormStateActionXmlResponse(GetFormStateActionXmlResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetFormStateActionXmlResponseBody
    {
        /// <summary>
        /// The action XML arrives as one string. Null is not written, and a missing element leaves
        /// null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetFormStateActionXmlResult;

        public GetFormStateActionXmlResponseBody()
        {
        }

        /// <summary>
        /// Stores the returned string.
        /// </summary>
        public GetFormStateActionXmlResponseBody(string GetFormStateActionXmlResult)
        {
            this.GetFormStateActionXmlResult = GetFormStateActionXmlResult;
        }
    }

    public partial class GetFormStateActionXmlCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// Holds the results array, and the base class holds error, cancellation and user state.
        /// </summary>
        public GetFormStateActionXmlCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws TargetInvocationException on error or InvalidOperationException on
                // cancellation.
                base.RaiseExceptionIfNecessary();
                // The one return value at index 0 is a string.
                return ((string)(this.results[0]));
            }
        }
    }
}
