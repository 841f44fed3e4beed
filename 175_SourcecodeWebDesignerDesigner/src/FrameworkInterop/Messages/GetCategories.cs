// Message contracts of the FrameworkInterop service's GetCategories operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetCategoriesRequest
    {
        /// <summary>
        /// The unwrapped element GetCategories sits directly in the SOAP body and carries the
        /// request body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetCategories", Namespace = "http://tempuri.org/", Order = 0)]
        public GetCategoriesRequestBody Body;

        public GetCategoriesRequest()
        {
        }

        public GetCategoriesRequest(GetCategoriesRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetCategoriesRequestBody
    {
        /// <summary>
        /// The only request member. A null ConnectionString leaves the body element with no
        /// children.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string ConnectionString;

        public GetCategoriesRequestBody()
        {
        }

        /// <summary>
        /// Stores the given string as is, without checks.
        /// </summary>
        public GetCategoriesRequestBody(string ConnectionString)
        {
            this.ConnectionString = ConnectionString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetCategoriesResponse
    {
        /// <summary>
        /// The reply is read from the unwrapped element GetCategoriesResponse.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetCategoriesResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetCategoriesResponseBody Body;

        public GetCategoriesResponse()
        {
        }

        public GetCategoriesResponse(GetCategoriesResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetCategoriesResponseBody
    {
        /// <summary>
        /// The service's result string. It stays null when the reply lacks the element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetCategoriesResult;

        public GetCategoriesResponseBody()
        {
        }

        public GetCategoriesResponseBody(string GetCategoriesResult)
        {
            this.GetCategoriesResult = GetCategoriesResult;
        }
    }

    public partial class GetCategoriesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// Keeps the completion data for Result and passes the error, cancellation flag and user
        /// state to the base class.
        /// </summary>
        public GetCategoriesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Raises the stored error, wrapped, or a cancellation exception, so Result yields
                // a value only after success.
                base.RaiseExceptionIfNecessary();
                // Expects results to hold at least one entry, which must be a string or null.
                return ((string)(this.results[0]));
            }
        }
    }
}
