// Message contracts of the SharePoint15 service's GetSPListFields operation, in the form the client proxy
// (SharePoint15ServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetSPListFieldsRequest
    {
        /// <summary>
        /// Unwrapped, so this single part, named after the operation, is the whole request body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetSPListFields", Namespace = "http://tempuri.org/", Order = 0)]
        public GetSPListFieldsRequestBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetSPListFieldsRequestBody
    {
        /// <summary>
        /// Orders 0 to 5 fix the element sequence, which matches the positions 0 to 5 at which the
        /// client's begin callback reads its argument array.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string connectionString;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string rootWebUrl;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string subSiteUrl;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string listId;

        /// <summary>
        /// Each of the five strings is omitted when null, since all of them carry EmitDefaultValue
        /// false.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 4)]
        public string contentType;

        /// <summary>
        /// With no EmitDefaultValue setting, includeHidden is always written, false included.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order = 5)]
        public bool includeHidden;
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetSPListFieldsResponse
    {
        /// <summary>
        /// The response body element is the operation name plus Response.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetSPListFieldsResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetSPListFieldsResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetSPListFieldsResponseBody
    {
        /// <summary>
        /// When this element is absent from the reply, the field stays null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetSPListFieldsResult;
    }

    public partial class GetSPListFieldsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Holds one item set by the client: this operation's result string.
        /// </summary>
        private object[] results;

        public GetSPListFieldsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <summary>The service's XML reply; throws the call's error when it failed.</summary>
        public string Result
        {
            get
            {
                // A cancelled call throws InvalidOperationException and a failed one throws
                // TargetInvocationException around the error, both before index 0 is read.
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
