// Message contracts of the Forms service's GetFormCheckedOutToUser operation, in the form the client
// proxy (FormsWebServiceSoapClient) sends and reads them (the request's body is in Reference.cs or ForceOutput.cs).
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetFormCheckedOutToUserRequest
    {
        /// <summary>
        /// IsWrapped false puts this element directly in the SOAP body. Its Name matches the
        /// operation, so renaming it changes the request the service receives.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetFormCheckedOutToUser", Namespace = "http://tempuri.org/", Order = 0)]
        public GetFormCheckedOutToUserRequestBody Body;

        public GetFormCheckedOutToUserRequest()
        {
        }

        /// <summary>
        /// Keeps the passed body unchanged.
        /// </summary>
        public GetFormCheckedOutToUserRequest(GetFormCheckedOutToUserRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetFormCheckedOutToUserResponse
    {
        /// <summary>
        /// The reply element must carry this name and namespace to be read into Body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetFormCheckedOutToUserResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetFormCheckedOutToUserResponseBody Body;

        public GetFormCheckedOutToUserResponse()
        {
        }

        /// <summary>
        /// Builds a response around an existing body.
        /// </summary>
        public GetFormCheckedOutToUserResponse(GetFormCheckedOutToUserResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetFormCheckedOutToUserResponseBody
    {
        /// <summary>
        /// The result is a string. A null value is left out when written, and a missing element
        /// reads back as null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetFormCheckedOutToUserResult;

        /// <summary>
        /// Leaves the result null.
        /// </summary>
        public GetFormCheckedOutToUserResponseBody()
        {
        }

        /// <summary>
        /// Stores the given result text as is.
        /// </summary>
        public GetFormCheckedOutToUserResponseBody(string GetFormCheckedOutToUserResult)
        {
            this.GetFormCheckedOutToUserResult = GetFormCheckedOutToUserResult;
        }
    }

    public partial class GetFormCheckedOutToUserCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// The base constructor records error, cancellation and user state. This class adds only
        /// the raw results array.
        /// </summary>
        public GetFormCheckedOutToUserCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws if Error is set or Cancelled is true, so the event handler has to test
                // those before touching Result.
                base.RaiseExceptionIfNecessary();
                // The first item of results is the string the operation returned.
                return ((string)(this.results[0]));
            }
        }
    }
}
