// Message contracts of the SharePoint service's getSharepointSiteList operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSharepointSiteListRequest
    {
        /// <summary>
        /// The unwrapped contract makes this element the top of the SOAP body, with inputData and
        /// listType inside it.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSharepointSiteList", Namespace = "http://briderio.com/", Order = 0)]
        public getSharepointSiteListRequestBody Body;

        /// <summary>
        /// Creates a request with a null Body.
        /// </summary>
        public getSharepointSiteListRequest()
        {
        }

        public getSharepointSiteListRequest(getSharepointSiteListRequestBody Body)
        {
            // The body is stored by reference, not cloned.
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getSharepointSiteListRequestBody
    {
        /// <summary>
        /// Written first, as Order 0 sets, and listType follows. Each member is omitted from the
        /// XML when null, so one can be sent without the other.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string inputData;

        /// <summary>
        /// Passed as a plain string; no check or conversion is made here.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string listType;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSharepointSiteListResponse
    {
        /// <summary>
        /// The element the reply is read from.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSharepointSiteListResponse", Namespace = "http://briderio.com/", Order = 0)]
        public getSharepointSiteListResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getSharepointSiteListResponseBody
    {
        /// <summary>
        /// The single string returned by the call; it is null when absent from the reply.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getSharepointSiteListResult;
    }

    public partial class getSharepointSiteListCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// The outputs of the call; only the first is read.
        /// </summary>
        private object[] results;

        public getSharepointSiteListCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws if the call failed or was cancelled, so Result is only usable after a
                // successful call.
                base.RaiseExceptionIfNecessary();
                // A null first entry yields null; a non-string entry makes the cast throw.
                return ((string)(this.results[0]));
            }
        }
    }
}
