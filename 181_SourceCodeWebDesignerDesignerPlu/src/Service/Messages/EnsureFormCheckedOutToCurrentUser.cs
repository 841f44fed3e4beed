// Message contracts of the Forms service's EnsureFormCheckedOutToCurrentUser operation, in the form the client
// proxy (FormsWebServiceSoapClient) sends and reads them (the request's body is in Reference.cs or ForceOutput.cs).
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class EnsureFormCheckedOutToCurrentUserRequest
    {
        /// <summary>
        /// Unwrapped, so the body type is serialized directly as the SOAP body element named after
        /// the operation.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "EnsureFormCheckedOutToCurrentUser", Namespace = "http://tempuri.org/", Order = 0)]
        public EnsureFormCheckedOutToCurrentUserRequestBody Body;

        /// <summary>
        /// Creates a message with a null Body, to be filled in before sending.
        /// </summary>
        public EnsureFormCheckedOutToCurrentUserRequest()
        {
        }

        public EnsureFormCheckedOutToCurrentUserRequest(EnsureFormCheckedOutToCurrentUserRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class EnsureFormCheckedOutToCurrentUserResponse
    {
        /// <summary>
        /// Named after the operation with a "Response" suffix, in the same namespace as the
        /// request.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "EnsureFormCheckedOutToCurrentUserResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public EnsureFormCheckedOutToCurrentUserResponseBody Body;

        public EnsureFormCheckedOutToCurrentUserResponse()
        {
        }

        public EnsureFormCheckedOutToCurrentUserResponse(EnsureFormCheckedOutToCurrentUserResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class EnsureFormCheckedOutToCurrentUserResponseBody
    {
        /// <summary>
        /// EmitDefaultValue false keeps a null result off the wire, and a missing element
        /// deserializes to null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string EnsureFormCheckedOutToCurrentUserResult;

        public EnsureFormCheckedOutToCurrentUserResponseBody()
        {
        }

        public EnsureFormCheckedOutToCurrentUserResponseBody(string EnsureFormCheckedOutToCurrentUserResult)
        {
            this.EnsureFormCheckedOutToCurrentUserResult = EnsureFormCheckedOutToCurrentUserResult;
        }
    }

    public partial class EnsureFormCheckedOutToCurrentUserCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Holds the return values of the finished call; Result reads index 0.
        /// </summary>
        private object[] results;

        /// <summary>
        /// The base stores the exception, cancelled flag and user state that Result checks first.
        /// </summary>
        public EnsureFormCheckedOutToCurrentUserCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws if the call was cancelled or failed, so a caller reading Result after an
                // error gets an exception rather than a stale or null value.
                base.RaiseExceptionIfNecessary();
                // The single string the operation returns.
                return ((string)(this.results[0]));
            }
        }
    }
}
