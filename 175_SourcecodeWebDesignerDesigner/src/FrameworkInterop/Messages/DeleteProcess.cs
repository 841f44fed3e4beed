// Message contracts of the FrameworkInterop service's DeleteProcess operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class DeleteProcessRequest
    {
        /// <summary>
        /// The body is serialized unwrapped as the element DeleteProcess directly under the SOAP
        /// body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "DeleteProcess", Namespace = "http://tempuri.org/", Order = 0)]
        public DeleteProcessRequestBody Body;

        public DeleteProcessRequest()
        {
        }

        public DeleteProcessRequest(DeleteProcessRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class DeleteProcessRequestBody
    {
        /// <summary>
        /// Always written because EmitDefaultValue keeps its default. A processId of 0 still goes
        /// out as 0.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order = 0)]
        public int processId;

        /// <summary>
        /// Sent after processId because of Order 1, and dropped when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string QueryString;

        public DeleteProcessRequestBody()
        {
        }

        /// <summary>
        /// Example: (12, "a=1") produces processId 12 followed by QueryString "a=1".
        /// </summary>
        public DeleteProcessRequestBody(int processId, string QueryString)
        {
            this.processId = processId;
            this.QueryString = QueryString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class DeleteProcessResponse
    {
        /// <summary>
        /// Expects the reply as the single element DeleteProcessResponse.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "DeleteProcessResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public DeleteProcessResponseBody Body;

        public DeleteProcessResponse()
        {
        }

        public DeleteProcessResponse(DeleteProcessResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class DeleteProcessResponseBody
    {
        /// <summary>
        /// Null when the reply contains no result element, rather than an error.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string DeleteProcessResult;

        public DeleteProcessResponseBody()
        {
        }

        public DeleteProcessResponseBody(string DeleteProcessResult)
        {
            this.DeleteProcessResult = DeleteProcessResult;
        }
    }

    public partial class DeleteProcessCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Call outputs, stored as given. Result depends on slot 0.
        /// </summary>
        private object[] results;

        public DeleteProcessCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws when the call ended with an error or was cancelled, so Result is readable
                // only after success.
                base.RaiseExceptionIfNecessary();
                // Returns the first output as a string, or null if that entry is null.
                return ((string)(this.results[0]));
            }
        }
    }
}
