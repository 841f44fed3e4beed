// Message contracts of the SharePoint service's getSharepointContentTypeInList operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSharepointContentTypeInListRequest
    {
        /// <summary>
        /// The contract is unwrapped, so this element sits directly in the SOAP body and holds
        /// SiteUrl and ListId.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSharepointContentTypeInList", Namespace = "http://briderio.com/", Order = 0)]
        public getSharepointContentTypeInListRequestBody Body;

        public getSharepointContentTypeInListRequest()
        {
        }

        /// <summary>
        /// Stores the given body itself, not a copy; passing null gives a request with no body.
        /// </summary>
        public getSharepointContentTypeInListRequest(getSharepointContentTypeInListRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getSharepointContentTypeInListRequestBody
    {
        /// <summary>
        /// SiteUrl is written first and ListId second, as Order sets. These capitalized field names
        /// are the element names, unlike siteUrl in some other operations, and a null value is
        /// omitted from the message.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string SiteUrl;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string ListId;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSharepointContentTypeInListResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSharepointContentTypeInListResponse", Namespace = "http://briderio.com/", Order = 0)]
        public getSharepointContentTypeInListResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getSharepointContentTypeInListResponseBody
    {
        /// <summary>
        /// Holds the single string the operation returns; if the reply lacks this element, the
        /// field stays null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getSharepointContentTypeInListResult;
    }

    public partial class getSharepointContentTypeInListCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Output values passed in when the call completes; Result uses only the first.
        /// </summary>
        private object[] results;

        public getSharepointContentTypeInListCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Rethrows the call's error, or throws if the call was cancelled, before any
                // result is read.
                base.RaiseExceptionIfNecessary();
                // Requires at least one output; a null output yields null, and a non-string output
                // fails the cast.
                return ((string)(this.results[0]));
            }
        }
    }
}
