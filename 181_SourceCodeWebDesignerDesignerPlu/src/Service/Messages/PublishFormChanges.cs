// Message contracts of the Forms service's PublishFormChanges operation, in the form the client
// proxy (FormsWebServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class PublishFormChangesRequest
    {
        /// <summary>
        /// The contract is unwrapped, so this member is the entire SOAP body. Its root element is
        /// named PublishFormChanges.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "PublishFormChanges", Namespace = "http://tempuri.org/", Order = 0)]
        public PublishFormChangesRequestBody Body;

        /// <summary>
        /// Body stays null until it is assigned.
        /// </summary>
        public PublishFormChangesRequest()
        {
        }

        /// <summary>
        /// The proxy passes the body it built from the call's two strings.
        /// </summary>
        public PublishFormChangesRequest(PublishFormChangesRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class PublishFormChangesRequestBody
    {
        /// <summary>
        /// EmitDefaultValue false drops a null value from the message entirely. Order 0 makes it
        /// the body's first element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string configuredValues;

        /// <summary>
        /// Order 1 writes it second, after configuredValues.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string connectionString;

        public PublishFormChangesRequestBody()
        {
        }

        /// <summary>
        /// The arguments are taken in element order: configuredValues, then connectionString.
        /// </summary>
        public PublishFormChangesRequestBody(string configuredValues, string connectionString)
        {
            this.configuredValues = configuredValues;
            this.connectionString = connectionString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class PublishFormChangesResponse
    {
        /// <summary>
        /// The reply's body root must be named PublishFormChangesResponse to be read into this
        /// member.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "PublishFormChangesResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public PublishFormChangesResponseBody Body;

        public PublishFormChangesResponse()
        {
        }

        public PublishFormChangesResponse(PublishFormChangesResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class PublishFormChangesResponseBody
    {
        /// <summary>
        /// This is null when the reply omits the element, since a member left out keeps its
        /// default.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string PublishFormChangesResult;

        public PublishFormChangesResponseBody()
        {
        }

        public PublishFormChangesResponseBody(string PublishFormChangesResult)
        {
            this.PublishFormChangesResult = PublishFormChangesResult;
        }
    }

    public partial class PublishFormChangesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// The asynchronous call's outputs. Index 0 holds the string result.
        /// </summary>
        private object[] results;

        public PublishFormChangesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // If the call ended with an error or was cancelled, this throws before any result
                // is read.
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
