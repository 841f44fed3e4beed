// Message contracts of the FrameworkInterop service's GetUsers operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetUsersRequest
    {
        /// <summary>
        /// Because the request is unwrapped, this body is serialized as the sole GetUsers element
        /// of the SOAP body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetUsers", Namespace = "http://tempuri.org/", Order = 0)]
        public GetUsersRequestBody Body;

        public GetUsersRequest()
        {
        }

        public GetUsersRequest(GetUsersRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetUsersRequestBody
    {
        /// <summary>
        /// The members are serialized in Order sequence: searchValue, searchType, label, extraData,
        /// QueryString. Each one is omitted when null, because EmitDefaultValue is false.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string searchValue;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string searchType;

        /// <summary>
        /// An empty label is still sent as an empty element. Only a null label is removed from the
        /// message.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string label;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string extraData;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 4)]
        public string QueryString;

        public GetUsersRequestBody()
        {
        }

        /// <summary>
        /// Copies all five arguments in wire order. Nothing is validated, so a null argument just
        /// leaves its element out of the request.
        /// </summary>
        public GetUsersRequestBody(string searchValue, string searchType, string label, string extraData, string QueryString)
        {
            this.searchValue = searchValue;
            this.searchType = searchType;
            this.label = label;
            this.extraData = extraData;
            this.QueryString = QueryString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetUsersResponse
    {
        /// <summary>
        /// The reply is taken from a GetUsersResponse element placed straight inside the SOAP body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetUsersResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetUsersResponseBody Body;

        public GetUsersResponse()
        {
        }

        public GetUsersResponse(GetUsersResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetUsersResponseBody
    {
        /// <summary>
        /// The operation's entire answer is this one string, which is null if the response omits
        /// it.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetUsersResult;

        public GetUsersResponseBody()
        {
        }

        public GetUsersResponseBody(string GetUsersResult)
        {
            this.GetUsersResult = GetUsersResult;
        }
    }

    public partial class GetUsersCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Holds the values produced by the async call; index 0 carries the reply string.
        /// </summary>
        private object[] results;

        public GetUsersCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws TargetInvocationException when Error is set, or InvalidOperationException
                // when Cancelled is set, before results is read.
                base.RaiseExceptionIfNecessary();
                // A null reply returns null. A non-string entry throws InvalidCastException, and
                // an empty array throws IndexOutOfRangeException.
                return ((string)(this.results[0]));
            }
        }
    }
}
