// Message contracts of the FrameworkInterop service's DeployProcess operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class DeployProcessRequest
    {
        /// <summary>
        /// Written unwrapped as the element DeployProcess directly inside the SOAP body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "DeployProcess", Namespace = "http://tempuri.org/", Order = 0)]
        public DeployProcessRequestBody Body;

        public DeployProcessRequest()
        {
        }

        public DeployProcessRequest(DeployProcessRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class DeployProcessRequestBody
    {
        /// <summary>
        /// The int member is always serialized, including 0. Order 0 makes it lead the body.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order = 0)]
        public int processId;

        /// <summary>
        /// Order 1. It is omitted when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string inputData;

        /// <summary>
        /// Order 2 places processXml after inputData. A null value is not sent.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string processXml;

        /// <summary>
        /// The last element, by Order 3. It is skipped when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string QueryString;

        public DeployProcessRequestBody()
        {
        }

        /// <summary>
        /// Example: (3, null, "&lt;p/&gt;", "x") sends processId 3, processXml and QueryString. The
        /// inputData element is left out because it is null.
        /// </summary>
        public DeployProcessRequestBody(int processId, string inputData, string processXml, string QueryString)
        {
            this.processId = processId;
            this.inputData = inputData;
            this.processXml = processXml;
            this.QueryString = QueryString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class DeployProcessResponse
    {
        /// <summary>
        /// The reply is expected as the unwrapped element DeployProcessResponse.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "DeployProcessResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public DeployProcessResponseBody Body;

        public DeployProcessResponse()
        {
        }

        public DeployProcessResponse(DeployProcessResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class DeployProcessResponseBody
    {
        /// <summary>
        /// Stays null if the reply has no result element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string DeployProcessResult;

        public DeployProcessResponseBody()
        {
        }

        public DeployProcessResponseBody(string DeployProcessResult)
        {
            this.DeployProcessResult = DeployProcessResult;
        }
    }

    public partial class DeployProcessCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Results array for the completed call. The getter reads index 0 only.
        /// </summary>
        private object[] results;

        public DeployProcessCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws for a failed or cancelled call. Inspect Error and Cancelled first to
                // avoid the exception.
                base.RaiseExceptionIfNecessary();
                // Any non-string first entry makes this cast throw.
                return ((string)(this.results[0]));
            }
        }
    }
}
