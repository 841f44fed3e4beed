// Message contracts of the SharePoint service's getSharepointContentTypeFields operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.General.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSharepointContentTypeFieldsRequest
    {
        /// <summary>
        /// The contract is unwrapped, so this member is itself the SOAP body element, named after
        /// the operation, and its fields become the children of that element.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSharepointContentTypeFields", Namespace = "http://tempuri.org/", Order = 0)]
        public getSharepointContentTypeFieldsRequestBody Body;

        /// <summary>
        /// Leaves Body null until a caller assigns it.
        /// </summary>
        public getSharepointContentTypeFieldsRequest()
        {
        }

        /// <summary>
        /// Builds the request around a body that is already filled in.
        /// </summary>
        public getSharepointContentTypeFieldsRequest(getSharepointContentTypeFieldsRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getSharepointContentTypeFieldsRequestBody
    {
        /// <summary>
        /// Order fixes the child elements as listUrl, then list, then contentType. With
        /// EmitDefaultValue false, a null string is left out of the XML rather than written as nil.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string listUrl;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string list;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string contentType;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSharepointContentTypeFieldsResponse
    {
        /// <summary>
        /// The reply's body element is the operation name with "Response" added.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSharepointContentTypeFieldsResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public getSharepointContentTypeFieldsResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getSharepointContentTypeFieldsResponseBody
    {
        /// <summary>
        /// Stays null when the reply has no such element, because a null value is never emitted.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getSharepointContentTypeFieldsResult;
    }

    public partial class getSharepointContentTypeFieldsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Results of the completed asynchronous call; index 0 holds the operation's return value.
        /// </summary>
        private object[] results;

        public getSharepointContentTypeFieldsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws before anything is read when the call was cancelled, or when it failed
                // with the error as the inner exception, so Result never returns a value from a
                // failed call.
                base.RaiseExceptionIfNecessary();
                // This is a cast, not a conversion: a non-string at index 0 throws
                // InvalidCastException, and null comes back as null.
                return ((string)(this.results[0]));
            }
        }
    }
}
