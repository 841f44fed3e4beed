// Message contracts of the FrameworkInterop service's GetWizards operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetWizardsRequest
    {
        /// <summary>
        /// Because the contract is unwrapped, this body is serialized as the one GetWizards element
        /// inside the SOAP body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetWizards", Namespace = "http://tempuri.org/", Order = 0)]
        public GetWizardsRequestBody Body;

        public GetWizardsRequest()
        {
        }

        public GetWizardsRequest(GetWizardsRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetWizardsRequestBody
    {
        /// <summary>
        /// contextType is sent before QueryString, following Order. Either one is dropped from the
        /// XML when null, since EmitDefaultValue is false.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string contextType;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string QueryString;

        public GetWizardsRequestBody()
        {
        }

        /// <summary>
        /// Assigns both arguments unchanged. An empty string still yields an empty element; only
        /// null removes it.
        /// </summary>
        public GetWizardsRequestBody(string contextType, string QueryString)
        {
            this.contextType = contextType;
            this.QueryString = QueryString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetWizardsResponse
    {
        /// <summary>
        /// The service's reply arrives as a GetWizardsResponse element with no wrapper around it.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetWizardsResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetWizardsResponseBody Body;

        public GetWizardsResponse()
        {
        }

        public GetWizardsResponse(GetWizardsResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetWizardsResponseBody
    {
        /// <summary>
        /// The sole result of the operation, read as null when the reply omits the element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetWizardsResult;

        public GetWizardsResponseBody()
        {
        }

        public GetWizardsResponseBody(string GetWizardsResult)
        {
            this.GetWizardsResult = GetWizardsResult;
        }
    }

    public partial class GetWizardsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// The async call's output values, with the reply string first.
        /// </summary>
        private object[] results;

        public GetWizardsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws if the call ended with an error or was cancelled, so the read below only
                // runs after success.
                base.RaiseExceptionIfNecessary();
                // A null reply returns null. A non-string value throws InvalidCastException, and
                // an empty array throws IndexOutOfRangeException.
                return ((string)(this.results[0]));
            }
        }
    }
}
