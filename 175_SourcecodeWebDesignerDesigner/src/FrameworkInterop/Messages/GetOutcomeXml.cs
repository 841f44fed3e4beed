// Message contracts of the FrameworkInterop service's GetOutcomeXml operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetOutcomeXmlRequest
    {
        /// <summary>
        /// Because the contract is unwrapped, the GetOutcomeXml element in the tempuri.org
        /// namespace is the entire SOAP body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetOutcomeXml", Namespace = "http://tempuri.org/", Order = 0)]
        public GetOutcomeXmlRequestBody Body;

        public GetOutcomeXmlRequest()
        {
        }

        public GetOutcomeXmlRequest(GetOutcomeXmlRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetOutcomeXmlRequestBody
    {
        /// <summary>
        /// outcomeTemplateId has no EmitDefaultValue false, so it is always written. An id of 0
        /// goes out as an explicit 0 element, and it precedes QueryString at Order 0.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order = 0)]
        public int outcomeTemplateId;

        /// <summary>
        /// A null QueryString is omitted, leaving outcomeTemplateId as the body's only element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string QueryString;

        public GetOutcomeXmlRequestBody()
        {
        }

        /// <summary>
        /// The int comes first, then the string, matching member order.
        /// </summary>
        public GetOutcomeXmlRequestBody(int outcomeTemplateId, string QueryString)
        {
            this.outcomeTemplateId = outcomeTemplateId;
            this.QueryString = QueryString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetOutcomeXmlResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetOutcomeXmlResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetOutcomeXmlResponseBody Body;

        public GetOutcomeXmlResponse()
        {
        }

        public GetOutcomeXmlResponse(GetOutcomeXmlResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetOutcomeXmlResponseBody
    {
        /// <summary>
        /// Stays null when the response omits the result element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetOutcomeXmlResult;

        public GetOutcomeXmlResponseBody()
        {
        }

        public GetOutcomeXmlResponseBody(string GetOutcomeXmlResult)
        {
            this.GetOutcomeXmlResult = GetOutcomeXmlResult;
        }
    }

    public partial class GetOutcomeXmlCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// The results array is kept as given, and Result reads only element 0.
        /// </summary>
        public GetOutcomeXmlCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // This throws first for cancellation or error, so results is only read on success.
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
