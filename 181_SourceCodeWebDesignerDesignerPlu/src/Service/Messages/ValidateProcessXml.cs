// Message contracts of the Forms service's ValidateProcessXml operation, in the form the client
// proxy (FormsWebServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class ValidateProcessXmlRequest
    {
        /// <summary>
        /// The contract is not wrapped, so this member is the whole SOAP body, under a root element
        /// named ValidateProcessXml.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "ValidateProcessXml", Namespace = "http://tempuri.org/", Order = 0)]
        public ValidateProcessXmlRequestBody Body;

        /// <summary>
        /// Body is null until assigned.
        /// </summary>
        public ValidateProcessXmlRequest()
        {
        }

        /// <summary>
        /// The proxy passes the body built from the element and server name it was given.
        /// </summary>
        public ValidateProcessXmlRequest(ValidateProcessXmlRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class ValidateProcessXmlRequestBody
    {
        /// <summary>
        /// The XElement is written as XML inside its member element, not as escaped text. Being
        /// Order 0 and dropped when null, it comes first or not at all.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public System.Xml.Linq.XElement ProcessValidationElement;

        /// <summary>
        /// Order 1 writes it after ProcessValidationElement. A null value is left out of the
        /// message.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string SmartObjectServer;

        public ValidateProcessXmlRequestBody()
        {
        }

        /// <summary>
        /// The arguments follow the element order: the validation element, then the server.
        /// </summary>
        public ValidateProcessXmlRequestBody(System.Xml.Linq.XElement ProcessValidationElement, string SmartObjectServer)
        {
            this.ProcessValidationElement = ProcessValidationElement;
            this.SmartObjectServer = SmartObjectServer;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class ValidateProcessXmlResponse
    {
        /// <summary>
        /// Only a reply whose body root carries this name is read into this member.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "ValidateProcessXmlResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public ValidateProcessXmlResponseBody Body;

        public ValidateProcessXmlResponse()
        {
        }

        public ValidateProcessXmlResponse(ValidateProcessXmlResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class ValidateProcessXmlResponseBody
    {
        /// <summary>
        /// This is null if the reply leaves the element out, because omitted members keep their
        /// default.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string ValidateProcessXmlResult;

        public ValidateProcessXmlResponseBody()
        {
        }

        public ValidateProcessXmlResponseBody(string ValidateProcessXmlResult)
        {
            this.ValidateProcessXmlResult = ValidateProcessXmlResult;
        }
    }

    public partial class ValidateProcessXmlCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// The outputs of the asynchronous call. Index 0 is the validation result string.
        /// </summary>
        private object[] results;

        public ValidateProcessXmlCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws if the call failed or was cancelled, so Result never returns data from a
                // call that did not complete.
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
