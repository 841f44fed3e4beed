// Message contracts of the FrameworkInterop service's GetObjectsForLaterUse operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetObjectsForLaterUseRequest
    {
        /// <summary>
        /// The request's arguments travel only inside this body object. Its element,
        /// GetObjectsForLaterUse in the tempuri.org namespace, is the entire SOAP body because the
        /// contract is unwrapped.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetObjectsForLaterUse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetObjectsForLaterUseRequestBody Body;

        public GetObjectsForLaterUseRequest()
        {
        }

        /// <summary>
        /// Keeps the given body reference without checking it for null.
        /// </summary>
        public GetObjectsForLaterUseRequest(GetObjectsForLaterUseRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetObjectsForLaterUseResponse
    {
        /// <summary>
        /// The reply is read from a GetObjectsForLaterUseResponse element in the tempuri.org
        /// namespace; an element with another name or namespace does not bind to Body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetObjectsForLaterUseResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetObjectsForLaterUseResponseBody Body;

        public GetObjectsForLaterUseResponse()
        {
        }

        public GetObjectsForLaterUseResponse(GetObjectsForLaterUseResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetObjectsForLaterUseResponseBody
    {
        /// <summary>
        /// This is the only reply member. It stays null when the response omits it, since omitted
        /// defaults read back as null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetObjectsForLaterUseResult;

        public GetObjectsForLaterUseResponseBody()
        {
        }

        public GetObjectsForLaterUseResponseBody(string GetObjectsForLaterUseResult)
        {
            this.GetObjectsForLaterUseResult = GetObjectsForLaterUseResult;
        }
    }

    public partial class GetObjectsForLaterUseCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// The results array is stored as given. The Result getter reads only its first element.
        /// </summary>
        public GetObjectsForLaterUseCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // This throws for a cancelled or failed call, so Result never indexes results
                // after an error.
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
