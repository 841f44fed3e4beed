// Message contracts of the Forms service's GetRuleHandlersActivityNameXml operation, in the form the client
// proxy (FormsWebServiceSoapClient) sends and reads them (the request's body is in Reference.cs or ForceOutput.cs).
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetRuleHandlersActivityNameXmlRequest
    {
        /// <summary>
        /// The unwrapped contract makes this member the body element GetRuleHandlersActivityNameXml
        /// in the tempuri.org namespace. Changing Name or Namespace changes the XML sent.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetRuleHandlersActivityNameXml", Namespace = "http://tempuri.org/", Order = 0)]
        public GetRuleHandlersActivityNameXmlRequestBody Body;

        /// <summary>
        /// Body remains null until assigned.
        /// </summary>
        public GetRuleHandlersActivityNameXmlRequest()
        {
        }

        public GetRuleHandlersActivityNameXmlRequest(GetRuleHandlersActivityNameXmlRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetRuleHandlersActivityNameXmlResponse
    {
        /// <summary>
        /// The reply body element is named GetRuleHandlersActivityNameXmlResponse.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetRuleHandlersActivityNameXmlResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetRuleHandlersActivityNameXmlResponseBody Body;

        public GetRuleHandlersActivityNameXmlResponse()
        {
        }

        public GetRuleHandlersActivityNameXmlResponse(GetRuleHandlersActivityNameXmlResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetRuleHandlersActivityNameXmlResponseBody
    {
        /// <summary>
        /// The whole reply payload is this one string. A null value produces no element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetRuleHandlersActivityNameXmlResult;

        public GetRuleHandlersActivityNameXmlResponseBody()
        {
        }

        /// <summary>
        /// The this. prefix separates the field from the parameter of the same name.
        /// </summary>
        public GetRuleHandlersActivityNameXmlResponseBody(string GetRuleHandlersActivityNameXmlResult)
        {
            this.GetRuleHandlersActivityNameXmlResult = GetRuleHandlersActivityNameXmlResult;
        }
    }

    public partial class GetRuleHandlersActivityNameXmlCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Holds the async call's outputs. Only index 0 is read.
        /// </summary>
        private object[] results;

        public GetRuleHandlersActivityNameXmlCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws when Error is set or Cancelled is true, so Result is never read from a
                // failed or cancelled call.
                base.RaiseExceptionIfNecessary();
                // Returns slot 0 as a string. Null passes through, and other types throw
                // InvalidCastException.
                return ((string)(this.results[0]));
            }
        }
    }
}
