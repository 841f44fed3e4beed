// Message contracts of the FrameworkInterop service's DeleteFavoriteUser operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class DeleteFavoriteUserRequest
    {
        /// <summary>
        /// Unwrapped, so the body is written as the single element DeleteFavoriteUser directly
        /// under the SOAP body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "DeleteFavoriteUser", Namespace = "http://tempuri.org/", Order = 0)]
        public DeleteFavoriteUserRequestBody Body;

        public DeleteFavoriteUserRequest()
        {
        }

        /// <summary>
        /// Keeps a reference to the caller's body object as it is.
        /// </summary>
        public DeleteFavoriteUserRequest(DeleteFavoriteUserRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class DeleteFavoriteUserRequestBody
    {
        /// <summary>
        /// This member has no EmitDefaultValue setting, so id is always written, even when it is 0.
        /// Order 0 puts it first.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order = 0)]
        public int id;

        /// <summary>
        /// Omitted when null. Order 1 places it after id, giving the element sequence id, then
        /// QueryString.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string QueryString;

        public DeleteFavoriteUserRequestBody()
        {
        }

        /// <summary>
        /// Example: new DeleteFavoriteUserRequestBody(5, null) sends an id element of 5 and no
        /// QueryString element.
        /// </summary>
        public DeleteFavoriteUserRequestBody(int id, string QueryString)
        {
            this.id = id;
            this.QueryString = QueryString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class DeleteFavoriteUserResponse
    {
        /// <summary>
        /// Body is filled only when the reply's element name and namespace match
        /// DeleteFavoriteUserResponse exactly.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "DeleteFavoriteUserResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public DeleteFavoriteUserResponseBody Body;

        public DeleteFavoriteUserResponse()
        {
        }

        public DeleteFavoriteUserResponse(DeleteFavoriteUserResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class DeleteFavoriteUserResponseBody
    {
        /// <summary>
        /// Left null when the reply carries no result element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string DeleteFavoriteUserResult;

        public DeleteFavoriteUserResponseBody()
        {
        }

        public DeleteFavoriteUserResponseBody(string DeleteFavoriteUserResult)
        {
            this.DeleteFavoriteUserResult = DeleteFavoriteUserResult;
        }
    }

    public partial class DeleteFavoriteUserCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Output values of the asynchronous call. Index 0 holds the string result.
        /// </summary>
        private object[] results;

        public DeleteFavoriteUserCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // If the call was cancelled or raised an error, reading Result throws instead of
                // returning a value.
                base.RaiseExceptionIfNecessary();
                // Assumes results holds at least one entry. The entry must be a string or null.
                return ((string)(this.results[0]));
            }
        }
    }
}
