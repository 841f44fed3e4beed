// Message contracts of the FrameworkInterop service's GetOutcomes operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetOutcomesRequest
    {
        /// <summary>
        /// The unwrapped GetOutcomes element in the tempuri.org namespace is the whole SOAP body
        /// for this call.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetOutcomes", Namespace = "http://tempuri.org/", Order = 0)]
        public GetOutcomesRequestBody Body;

        public GetOutcomesRequest()
        {
        }

        public GetOutcomesRequest(GetOutcomesRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetOutcomesRequestBody
    {
        /// <summary>
        /// This is the only request member. If QueryString is null it is omitted, and the
        /// GetOutcomes element is then sent with no children.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string QueryString;

        public GetOutcomesRequestBody()
        {
        }

        /// <summary>
        /// Stores the given string as the request's only argument.
        /// </summary>
        public GetOutcomesRequestBody(string QueryString)
        {
            this.QueryString = QueryString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetOutcomesResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetOutcomesResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetOutcomesResponseBody Body;

        public GetOutcomesResponse()
        {
        }

        public GetOutcomesResponse(GetOutcomesResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetOutcomesResponseBody
    {
        /// <summary>
        /// Holds the service's single string reply, or null when the response carried no such
        /// element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetOutcomesResult;

        public GetOutcomesResponseBody()
        {
        }

        public GetOutcomesResponseBody(string GetOutcomesResult)
        {
            this.GetOutcomesResult = GetOutcomesResult;
        }
    }

    public partial class GetOutcomesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// The results array is stored as given, and Result reads only its first element.
        /// </summary>
        public GetOutcomesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // This throws for a cancelled or failed call before results is indexed. A
                // non-string element 0 would fail the cast.
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
