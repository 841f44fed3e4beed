// Message contracts of the FrameworkInterop service's DeployProcessWithStatus operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class DeployProcessWithStatusRequest
    {
        /// <summary>
        /// The body goes directly under the SOAP body as the unwrapped element
        /// DeployProcessWithStatus.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "DeployProcessWithStatus", Namespace = "http://tempuri.org/", Order = 0)]
        public DeployProcessWithStatusRequestBody Body;

        public DeployProcessWithStatusRequest()
        {
        }

        public DeployProcessWithStatusRequest(DeployProcessWithStatusRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class DeployProcessWithStatusRequestBody
    {
        /// <summary>
        /// Always emitted, including 0, since EmitDefaultValue is not turned off. Order 0 puts it
        /// first.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order = 0)]
        public int processId;

        /// <summary>
        /// Order 1. It is left out when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string inputData;

        /// <summary>
        /// Order 2. A null processXml produces no element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string processXml;

        /// <summary>
        /// Order 3. It is omitted when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string QueryString;

        /// <summary>
        /// Status comes last by Order 4 and is the only member beyond those of
        /// DeployProcessRequestBody. A null Status is not sent.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 4)]
        public string Status;

        public DeployProcessWithStatusRequestBody()
        {
        }

        /// <summary>
        /// Example: (7, "d", null, null, "Draft") sends processId 7, inputData "d" and Status
        /// "Draft". The processXml and QueryString elements are absent.
        /// </summary>
        public DeployProcessWithStatusRequestBody(int processId, string inputData, string processXml, string QueryString, string Status)
        {
            this.processId = processId;
            this.inputData = inputData;
            this.processXml = processXml;
            this.QueryString = QueryString;
            this.Status = Status;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class DeployProcessWithStatusResponse
    {
        /// <summary>
        /// Reply bound to the element DeployProcessWithStatusResponse. A mismatched name leaves
        /// Body null.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "DeployProcessWithStatusResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public DeployProcessWithStatusResponseBody Body;

        public DeployProcessWithStatusResponse()
        {
        }

        public DeployProcessWithStatusResponse(DeployProcessWithStatusResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class DeployProcessWithStatusResponseBody
    {
        /// <summary>
        /// The reply's single string, or null when the element is missing.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string DeployProcessWithStatusResult;

        public DeployProcessWithStatusResponseBody()
        {
        }

        public DeployProcessWithStatusResponseBody(string DeployProcessWithStatusResult)
        {
            this.DeployProcessWithStatusResult = DeployProcessWithStatusResult;
        }
    }

    public partial class DeployProcessWithStatusCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Outputs handed over on completion. Only the first entry is used.
        /// </summary>
        private object[] results;

        public DeployProcessWithStatusCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Reading Result throws if the call errored or was cancelled.
                base.RaiseExceptionIfNecessary();
                // Casts output 0 to string. A null entry returns null.
                return ((string)(this.results[0]));
            }
        }
    }
}
