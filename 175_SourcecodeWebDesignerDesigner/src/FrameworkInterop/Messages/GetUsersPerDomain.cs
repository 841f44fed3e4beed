// Message contracts of the FrameworkInterop service's GetUsersPerDomain operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetUsersPerDomainRequest
    {
        /// <summary>
        /// The contract is unwrapped, so this body is written as the single GetUsersPerDomain
        /// element of the SOAP body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetUsersPerDomain", Namespace = "http://tempuri.org/", Order = 0)]
        public GetUsersPerDomainRequestBody Body;

        public GetUsersPerDomainRequest()
        {
        }

        public GetUsersPerDomainRequest(GetUsersPerDomainRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetUsersPerDomainRequestBody
    {
        /// <summary>
        /// Order sets the six elements as searchValue, searchDomain, searchType, label, extraData,
        /// QueryString. Each element is skipped when its value is null, since EmitDefaultValue is
        /// false.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string searchValue;

        /// <summary>
        /// searchDomain goes out second, between searchValue and searchType. Changing its Order
        /// value moves it in the XML sequence the service reads.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string searchDomain;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string searchType;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string label;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 4)]
        public string extraData;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 5)]
        public string QueryString;

        public GetUsersPerDomainRequestBody()
        {
        }

        /// <summary>
        /// The parameters follow the same sequence as the wire order, and each value is stored
        /// unchanged without checks. For example, passing null as searchDomain sends five elements
        /// instead of six.
        /// </summary>
        public GetUsersPerDomainRequestBody(string searchValue, string searchDomain, string searchType, string label, string extraData, string QueryString)
        {
            this.searchValue = searchValue;
            this.searchDomain = searchDomain;
            this.searchType = searchType;
            this.label = label;
            this.extraData = extraData;
            this.QueryString = QueryString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetUsersPerDomainResponse
    {
        /// <summary>
        /// The answer is read from a GetUsersPerDomainResponse element that sits directly in the
        /// SOAP body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetUsersPerDomainResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetUsersPerDomainResponseBody Body;

        public GetUsersPerDomainResponse()
        {
        }

        public GetUsersPerDomainResponse(GetUsersPerDomainResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetUsersPerDomainResponseBody
    {
        /// <summary>
        /// This single string is the operation's whole result. It is null when the service sends no
        /// such element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetUsersPerDomainResult;

        public GetUsersPerDomainResponseBody()
        {
        }

        public GetUsersPerDomainResponseBody(string GetUsersPerDomainResult)
        {
            this.GetUsersPerDomainResult = GetUsersPerDomainResult;
        }
    }

    public partial class GetUsersPerDomainCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// These are the output values of the async call, with the reply string stored first.
        /// </summary>
        private object[] results;

        public GetUsersPerDomainCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws when the call failed or was cancelled, checking the error before the
                // cancel flag. Only a normal completion reaches the read below.
                base.RaiseExceptionIfNecessary();
                // Returns the first output as a string. Null passes through, while any other type
                // throws InvalidCastException.
                return ((string)(this.results[0]));
            }
        }
    }
}
