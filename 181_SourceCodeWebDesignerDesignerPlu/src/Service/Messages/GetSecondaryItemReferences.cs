// Message contracts of the Forms service's GetSecondaryItemReferences operation, in the form the client
// proxy (FormsWebServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetSecondaryItemReferencesRequest
    {
        /// <summary>
        /// The member is the SOAP body itself because the contract is unwrapped. Its element name
        /// is GetSecondaryItemReferences in the tempuri.org namespace.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetSecondaryItemReferences", Namespace = "http://tempuri.org/", Order = 0)]
        public GetSecondaryItemReferencesRequestBody Body;

        /// <summary>
        /// Body is null until set.
        /// </summary>
        public GetSecondaryItemReferencesRequest()
        {
        }

        public GetSecondaryItemReferencesRequest(GetSecondaryItemReferencesRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetSecondaryItemReferencesRequestBody
    {
        /// <summary>
        /// ConnectionString is sent as plain element text, placed first by Order 0. It is omitted
        /// when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string ConnectionString;

        /// <summary>
        /// The element name comes from the field, so it is formId with a lower-case f. Renaming the
        /// field to match other contracts would change the XML element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string formId;

        public GetSecondaryItemReferencesRequestBody()
        {
        }

        /// <summary>
        /// Both parameters are strings, so swapping the arguments compiles but puts each value in
        /// the other element.
        /// </summary>
        public GetSecondaryItemReferencesRequestBody(string ConnectionString, string formId)
        {
            this.ConnectionString = ConnectionString;
            this.formId = formId;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetSecondaryItemReferencesResponse
    {
        /// <summary>
        /// The reply is read from the GetSecondaryItemReferencesResponse element.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetSecondaryItemReferencesResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetSecondaryItemReferencesResponseBody Body;

        public GetSecondaryItemReferencesResponse()
        {
        }

        public GetSecondaryItemReferencesResponse(GetSecondaryItemReferencesResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetSecondaryItemReferencesResponseBody
    {
        /// <summary>
        /// A single string is the whole result. It is omitted from the XML when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetSecondaryItemReferencesResult;

        public GetSecondaryItemReferencesResponseBody()
        {
        }

        public GetSecondaryItemReferencesResponseBody(string GetSecondaryItemReferencesResult)
        {
            this.GetSecondaryItemReferencesResult = GetSecondaryItemReferencesResult;
        }
    }

    public partial class GetSecondaryItemReferencesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Outputs of the async call. Only index 0 is used.
        /// </summary>
        private object[] results;

        public GetSecondaryItemReferencesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws if the call failed (TargetInvocationException wrapping Error) or was
                // cancelled (InvalidOperationException).
                base.RaiseExceptionIfNecessary();
                // Null in slot 0 returns null, and a non-string throws InvalidCastException.
                return ((string)(this.results[0]));
            }
        }
    }
}
