// Message contracts of the FrameworkInterop service's GetProcessTemplateXml operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetProcessTemplateXmlRequest
    {
        /// <summary>
        /// IsWrapped false writes GetProcessTemplateXml as the immediate child of the SOAP body,
        /// using this attribute's name.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetProcessTemplateXml", Namespace = "http://tempuri.org/", Order = 0)]
        public GetProcessTemplateXmlRequestBody Body;

        public GetProcessTemplateXmlRequest()
        {
        }

        public GetProcessTemplateXmlRequest(GetProcessTemplateXmlRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetProcessTemplateXmlRequestBody
    {
        /// <summary>
        /// Because an int has no null and EmitDefaultValue is not false here, templateId is always
        /// sent. An unset value goes out as 0.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order = 0)]
        public int templateId;

        /// <summary>
        /// An empty QueryString reference (null) is left out of the XML. It is placed after
        /// templateId by Order 1.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string QueryString;

        public GetProcessTemplateXmlRequestBody()
        {
        }

        /// <summary>
        /// The parameters line up with the wire order: templateId first, then QueryString.
        /// </summary>
        public GetProcessTemplateXmlRequestBody(int templateId, string QueryString)
        {
            this.templateId = templateId;
            this.QueryString = QueryString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetProcessTemplateXmlResponse
    {
        /// <summary>
        /// Deserialization locates the body by the element name GetProcessTemplateXmlResponse in
        /// the contract namespace.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetProcessTemplateXmlResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetProcessTemplateXmlResponseBody Body;

        public GetProcessTemplateXmlResponse()
        {
        }

        public GetProcessTemplateXmlResponse(GetProcessTemplateXmlResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetProcessTemplateXmlResponseBody
    {
        /// <summary>
        /// This holds the returned string, or null when the reply carries no such element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetProcessTemplateXmlResult;

        public GetProcessTemplateXmlResponseBody()
        {
        }

        public GetProcessTemplateXmlResponseBody(string GetProcessTemplateXmlResult)
        {
            this.GetProcessTemplateXmlResult = GetProcessTemplateXmlResult;
        }
    }

    public partial class GetProcessTemplateXmlCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// The array handed to the constructor, kept by reference. Index 0 holds the operation's
        /// output.
        /// </summary>
        private object[] results;

        public GetProcessTemplateXmlCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // This throws instead of returning when the call was cancelled
                // (InvalidOperationException) or failed (TargetInvocationException wrapping
                // Error).
                base.RaiseExceptionIfNecessary();
                // On success, the cast gives the string at slot 0, or null if that slot is null.
                return ((string)(this.results[0]));
            }
        }
    }
}
