// Message contracts of the Forms service's PublishClientFormChanges operation, in the form the client
// proxy (FormsWebServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class PublishClientFormChangesRequest
    {
        /// <summary>
        /// The contract is not wrapped, so this member is the whole SOAP body. Its Name makes the
        /// body's root element PublishClientFormChanges.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "PublishClientFormChanges", Namespace = "http://tempuri.org/", Order = 0)]
        public PublishClientFormChangesRequestBody Body;

        /// <summary>
        /// Leaves Body null until it is set, so a request sent as is carries no operation element.
        /// </summary>
        public PublishClientFormChangesRequest()
        {
        }

        /// <summary>
        /// The proxy hands in the body it built from the call's two strings.
        /// </summary>
        public PublishClientFormChangesRequest(PublishClientFormChangesRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class PublishClientFormChangesRequestBody
    {
        /// <summary>
        /// With EmitDefaultValue false, a null string is left out of the message instead of being
        /// sent as a nil element. Order 0 writes it first.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string configuredValues;

        /// <summary>
        /// Order 1 puts this element after configuredValues in the body.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string connectionString;

        public PublishClientFormChangesRequestBody()
        {
        }

        /// <summary>
        /// The parameters follow the element order: configuredValues, then connectionString.
        /// </summary>
        public PublishClientFormChangesRequestBody(string configuredValues, string connectionString)
        {
            this.configuredValues = configuredValues;
            this.connectionString = connectionString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class PublishClientFormChangesResponse
    {
        /// <summary>
        /// The reply's body root must carry this name for the body to be read into this member.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "PublishClientFormChangesResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public PublishClientFormChangesResponseBody Body;

        public PublishClientFormChangesResponse()
        {
        }

        public PublishClientFormChangesResponse(PublishClientFormChangesResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class PublishClientFormChangesResponseBody
    {
        /// <summary>
        /// This stays null when the reply has no result element, because omitted members keep their
        /// default.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string PublishClientFormChangesResult;

        public PublishClientFormChangesResponseBody()
        {
        }

        public PublishClientFormChangesResponseBody(string PublishClientFormChangesResult)
        {
            this.PublishClientFormChangesResult = PublishClientFormChangesResult;
        }
    }

    public partial class PublishClientFormChangesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Holds what the asynchronous call produced. Element 0 is the operation's string result.
        /// </summary>
        private object[] results;

        public PublishClientFormChangesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws first if the call failed or was cancelled, so a result is only read from
                // a call that completed.
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
