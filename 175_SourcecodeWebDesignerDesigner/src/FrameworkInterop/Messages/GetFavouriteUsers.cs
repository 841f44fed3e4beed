// Message contracts of the FrameworkInterop service's GetFavouriteUsers operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetFavouriteUsersRequest
    {
        /// <summary>
        /// The message is not wrapped, so this single element, named after the operation in the
        /// tempuri.org namespace, is the body the service matches the call against.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetFavouriteUsers", Namespace = "http://tempuri.org/", Order = 0)]
        public GetFavouriteUsersRequestBody Body;

        public GetFavouriteUsersRequest()
        {
        }

        public GetFavouriteUsersRequest(GetFavouriteUsersRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetFavouriteUsersRequestBody
    {
        /// <summary>
        /// The element name comes from the field name, so this member goes out as lowercase "type"
        /// while the next goes out as "QueryString". XML names are case-sensitive, so the casing
        /// must stay as written, and a null value is omitted rather than sent.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string type;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string QueryString;

        public GetFavouriteUsersRequestBody()
        {
        }

        /// <summary>
        /// Both arguments are strings taken in member order, type then QueryString. Swapping them
        /// still compiles, but each value is then sent under the other's element.
        /// </summary>
        public GetFavouriteUsersRequestBody(string type, string QueryString)
        {
            this.type = type;
            this.QueryString = QueryString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetFavouriteUsersResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetFavouriteUsersResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetFavouriteUsersResponseBody Body;

        public GetFavouriteUsersResponse()
        {
        }

        public GetFavouriteUsersResponse(GetFavouriteUsersResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetFavouriteUsersResponseBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetFavouriteUsersResult;

        public GetFavouriteUsersResponseBody()
        {
        }

        public GetFavouriteUsersResponseBody(string GetFavouriteUsersResult)
        {
            // Holds the service's single string reply, or null when the response omitted it.
            this.GetFavouriteUsersResult = GetFavouriteUsersResult;
        }
    }

    public partial class GetFavouriteUsersCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        public GetFavouriteUsersCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // This throws first when the call was cancelled or failed, so the results array is
                // only read after a completed call.
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
