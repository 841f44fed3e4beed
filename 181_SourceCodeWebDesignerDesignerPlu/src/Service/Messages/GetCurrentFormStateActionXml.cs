// Message contracts of the Forms service's GetCurrentFormStateActionXml operation, in the form the client
// proxy (FormsWebServiceSoapClient) sends and reads them (the request's body is in Reference.cs or ForceOutput.cs).
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetCurrentFormStateActionXmlRequest
    {
        /// <summary>
        /// The element name and namespace set here are what the service sees as the operation's
        /// request element. IsWrapped false keeps this the only element in the SOAP body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetCurrentFormStateActionXml", Namespace = "http://tempuri.org/", Order = 0)]
        public GetCurrentFormStateActionXmlRequestBody Body;

        public GetCurrentFormStateActionXmlRequest()
        {
        }

        /// <summary>
        /// Holds whatever body is passed, without checking it.
        /// </summary>
        public GetCurrentFormStateActionXmlRequest(GetCurrentFormStateActionXmlRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetCurrentFormStateActionXmlResponse
    {
        /// <summary>
        /// The reply is read from the element named GetCurrentFormStateActionXmlResponse in the
        /// same namespace, and a reply under another name is not bound to Body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetCurrentFormStateActionXmlResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetCurrentFormStateActionXmlResponseBody Body;

        public GetCurrentFormStateActionXmlResponse()
        {
        }

        /// <summary>
        /// Lets a response be built from a body that is already filled.
        /// </summary>
        public GetCurrentFormStateActionXmlResponse(GetCurrentFormStateActionXmlResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetCurrentFormStateActionXmlResponseBody
    {
        /// <summary>
        /// EmitDefaultValue false means a null result is not written. On reading, an absent element
        /// leaves this field null, so callers should expect null as well as text.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetCurrentFormStateActionXmlResult;

        public GetCurrentFormStateActionXmlResponseBody()
        {
        }

        /// <summary>
        /// Sets the one field the response carries.
        /// </summary>
        public GetCurrentFormStateActionXmlResponseBody(string GetCurrentFormStateActionXmlResult)
        {
            this.GetCurrentFormStateActionXmlResult = GetCurrentFormStateActionXmlResult;
        }
    }

    public partial class GetCurrentFormStateActionXmlCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// results is kept as given. Its first item is the operation's string return value.
        /// </summary>
        public GetCurrentFormStateActionXmlCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Reading Result after a failed or cancelled call throws here rather than
                // returning null.
                base.RaiseExceptionIfNecessary();
                // Index 0 is the only return value. An empty array would throw
                // IndexOutOfRangeException.
                return ((string)(this.results[0]));
            }
        }
    }
}
