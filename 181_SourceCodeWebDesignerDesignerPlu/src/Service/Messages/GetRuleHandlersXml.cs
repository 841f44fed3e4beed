// Message contracts of the Forms service's GetRuleHandlersXml operation, in the form the client
// proxy (FormsWebServiceSoapClient) sends and reads them (the request's body is in Reference.cs or ForceOutput.cs).
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetRuleHandlersXmlRequest
    {
        /// <summary>
        /// Unwrapped, so this member is serialized directly as the GetRuleHandlersXml body element
        /// in the tempuri.org namespace.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetRuleHandlersXml", Namespace = "http://tempuri.org/", Order = 0)]
        public GetRuleHandlersXmlRequestBody Body;

        /// <summary>
        /// Leaves Body null.
        /// </summary>
        public GetRuleHandlersXmlRequest()
        {
        }

        public GetRuleHandlersXmlRequest(GetRuleHandlersXmlRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetRuleHandlersXmlResponse
    {
        /// <summary>
        /// The reply is read from the GetRuleHandlersXmlResponse body element.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetRuleHandlersXmlResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetRuleHandlersXmlResponseBody Body;

        public GetRuleHandlersXmlResponse()
        {
        }

        public GetRuleHandlersXmlResponse(GetRuleHandlersXmlResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetRuleHandlersXmlResponseBody
    {
        /// <summary>
        /// A single string holds the operation's result. EmitDefaultValue = false omits it when
        /// null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetRuleHandlersXmlResult;

        public GetRuleHandlersXmlResponseBody()
        {
        }

        /// <summary>
        /// The this. prefix is needed because the parameter has the field's name.
        /// </summary>
        public GetRuleHandlersXmlResponseBody(string GetRuleHandlersXmlResult)
        {
            this.GetRuleHandlersXmlResult = GetRuleHandlersXmlResult;
        }
    }

    public partial class GetRuleHandlersXmlCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Raw results of the asynchronous call. Only the first slot is read.
        /// </summary>
        private object[] results;

        public GetRuleHandlersXmlCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws a TargetInvocationException wrapping Error on failure, or an
                // InvalidOperationException on cancellation, before any result is read.
                base.RaiseExceptionIfNecessary();
                // A null slot yields null, and a non-string slot throws InvalidCastException.
                return ((string)(this.results[0]));
            }
        }
    }
}
