// Message contracts of the FrameworkInterop service's GetWizardXml operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetWizardXmlRequest
    {
        /// <summary>
        /// The request is unwrapped, so this body becomes the lone GetWizardXml element under the
        /// SOAP body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetWizardXml", Namespace = "http://tempuri.org/", Order = 0)]
        public GetWizardXmlRequestBody Body;

        public GetWizardXmlRequest()
        {
        }

        public GetWizardXmlRequest(GetWizardXmlRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetWizardXmlRequestBody
    {
        /// <summary>
        /// An int has no null, and EmitDefaultValue is not turned off here. The id is therefore
        /// always written, even when it is 0.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order = 0)]
        public int wizardTemplateId;

        /// <summary>
        /// The string members follow the id in Order: QueryString, then WizardType. Unlike the id,
        /// either one is omitted when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string QueryString;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string WizardType;

        public GetWizardXmlRequestBody()
        {
        }

        /// <summary>
        /// Stores the id and both strings without checks. For example, (0, null, "x") sends the
        /// element wizardTemplateId=0 and WizardType=x, with no QueryString element.
        /// </summary>
        public GetWizardXmlRequestBody(int wizardTemplateId, string QueryString, string WizardType)
        {
            this.wizardTemplateId = wizardTemplateId;
            this.QueryString = QueryString;
            this.WizardType = WizardType;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetWizardXmlResponse
    {
        /// <summary>
        /// The reply is read from a GetWizardXmlResponse element placed directly in the SOAP body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetWizardXmlResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetWizardXmlResponseBody Body;

        public GetWizardXmlResponse()
        {
        }

        public GetWizardXmlResponse(GetWizardXmlResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetWizardXmlResponseBody
    {
        /// <summary>
        /// The operation returns only this string, which is null when the element is absent.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetWizardXmlResult;

        public GetWizardXmlResponseBody()
        {
        }

        public GetWizardXmlResponseBody(string GetWizardXmlResult)
        {
            this.GetWizardXmlResult = GetWizardXmlResult;
        }
    }

    public partial class GetWizardXmlCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Holds the async call's outputs, with the reply string at index 0.
        /// </summary>
        private object[] results;

        public GetWizardXmlCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws on an error or a cancellation before results is read, so a failed call
                // never yields a value.
                base.RaiseExceptionIfNecessary();
                // Casts the first output to string. Null returns null, and another type throws
                // InvalidCastException.
                return ((string)(this.results[0]));
            }
        }
    }
}
