// Message contracts of the FrameworkInterop service's CollectSearchData operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class CollectSearchDataRequest
    {
        /// <summary>
        /// The contract is unwrapped, so this member becomes the only element directly inside the
        /// SOAP body, named CollectSearchData. Changing its name or namespace changes which element
        /// the service must match.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "CollectSearchData", Namespace = "http://tempuri.org/", Order = 0)]
        public CollectSearchDataRequestBody Body;

        /// <summary>
        /// This constructor leaves Body null, so the caller must assign it before the request is
        /// sent.
        /// </summary>
        public CollectSearchDataRequest()
        {
        }

        public CollectSearchDataRequest(CollectSearchDataRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class CollectSearchDataRequestBody
    {
        /// <summary>
        /// Because EmitDefaultValue is false, a null siteUrl is left out of the message rather than
        /// written as a nil element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string siteUrl;

        public CollectSearchDataRequestBody()
        {
        }

        public CollectSearchDataRequestBody(string siteUrl)
        {
            this.siteUrl = siteUrl;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class CollectSearchDataResponse
    {
        /// <summary>
        /// The reply is read from a single unwrapped element named CollectSearchDataResponse. Its
        /// body carries one string.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "CollectSearchDataResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public CollectSearchDataResponseBody Body;

        public CollectSearchDataResponse()
        {
        }

        public CollectSearchDataResponse(CollectSearchDataResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class CollectSearchDataResponseBody
    {
        /// <summary>
        /// This stays null when the reply has no element for it, since the member is not marked as
        /// required.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string CollectSearchDataResult;

        public CollectSearchDataResponseBody()
        {
        }

        public CollectSearchDataResponseBody(string CollectSearchDataResult)
        {
            this.CollectSearchDataResult = CollectSearchDataResult;
        }
    }

    public partial class CollectSearchDataCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Holds the outputs of the asynchronous call in order. Result reads only slot 0.
        /// </summary>
        private object[] results;

        public CollectSearchDataCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws when the call was cancelled or failed, with the failure wrapped. Check
                // Cancelled and Error before reading Result.
                base.RaiseExceptionIfNecessary();
                // A null first entry gives null, and a non-string entry makes the cast throw.
                return ((string)(this.results[0]));
            }
        }
    }
}
