// Message contracts of the Forms service's GetFormParameters operation, in the form the client
// proxy (FormsWebServiceSoapClient) sends and reads them (the request's body is in Reference.cs or ForceOutput.cs).
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetFormParametersRequest
    {
        /// <summary>
        /// With IsWrapped false, this operation-named element is the only child of the SOAP body,
        /// and changing its Name or Namespace changes the request.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetFormParameters", Namespace = "http://tempuri.org/", Order = 0)]
        public GetFormParametersRequestBody Body;

        public GetFormParametersRequest()
        {
        }

        /// <summary>
        /// Wraps the given body without checking it.
        /// </summary>
        public GetFormParametersRequest(GetFormParametersRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetFormParametersResponse
    {
        /// <summary>
        /// Only a reply element with this name and namespace is read into Body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetFormParametersResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetFormParametersResponseBody Body;

        public GetFormParametersResponse()
        {
        }

        /// <summary>
        /// Builds a response from an existing body.
        /// </summary>
        public GetFormParametersResponse(GetFormParametersResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetFormParametersResponseBody
    {
        /// <summary>
        /// The parameters come back as one string. A null value is omitted, and a missing element
        /// leaves null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetFormParametersResult;

        public GetFormParametersResponseBody()
        {
        }

        /// <summary>
        /// Stores the returned string.
        /// </summary>
        public GetFormParametersResponseBody(string GetFormParametersResult)
        {
            this.GetFormParametersResult = GetFormParametersResult;
        }
    }

    public partial class GetFormParametersCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// Keeps the results array, and the base class keeps error, cancellation and user state.
        /// </summary>
        public GetFormParametersCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws if the call failed or was cancelled, so check Error and Cancelled first.
                base.RaiseExceptionIfNecessary();
                // Index 0 holds the single string result.
                return ((string)(this.results[0]));
            }
        }
    }
}
