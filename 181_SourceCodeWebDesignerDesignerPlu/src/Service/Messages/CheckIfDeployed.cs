// Message contracts of the Forms service's CheckIfDeployed operation, in the form the client
// proxy (FormsWebServiceSoapClient) sends and reads them (the request's body is in Reference.cs or ForceOutput.cs).
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class CheckIfDeployedRequest
    {
        /// <summary>
        /// Unwrapped message: this element, named after the operation, is placed straight into the
        /// SOAP body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "CheckIfDeployed", Namespace = "http://tempuri.org/", Order = 0)]
        public CheckIfDeployedRequestBody Body;

        /// <summary>
        /// Leaves Body null until assigned.
        /// </summary>
        public CheckIfDeployedRequest()
        {
        }

        public CheckIfDeployedRequest(CheckIfDeployedRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class CheckIfDeployedResponse
    {
        /// <summary>
        /// The reply element uses the operation name with a "Response" suffix.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "CheckIfDeployedResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public CheckIfDeployedResponseBody Body;

        public CheckIfDeployedResponse()
        {
        }

        public CheckIfDeployedResponse(CheckIfDeployedResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class CheckIfDeployedResponseBody
    {
        /// <summary>
        /// Null is not sent, and an absent element leaves this field null after reading.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string CheckIfDeployedResult;

        public CheckIfDeployedResponseBody()
        {
        }

        public CheckIfDeployedResponseBody(string CheckIfDeployedResult)
        {
            this.CheckIfDeployedResult = CheckIfDeployedResult;
        }
    }

    public partial class CheckIfDeployedCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Values from the completed call; Result uses the first entry only.
        /// </summary>
        private object[] results;

        public CheckIfDeployedCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Before any value is read, this throws if the call was cancelled or ended with an
                // error.
                base.RaiseExceptionIfNecessary();
                // Takes slot 0 as the string result; any other type there throws on the cast.
                return ((string)(this.results[0]));
            }
        }
    }
}
