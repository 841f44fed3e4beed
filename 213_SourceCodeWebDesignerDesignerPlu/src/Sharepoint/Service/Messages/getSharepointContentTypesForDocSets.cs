// Message contracts of the SharePoint service's getSharepointContentTypesForDocSets operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSharepointContentTypesForDocSetsRequest
    {
        /// <summary>
        /// Because the contract is unwrapped, the element named here sits directly in the SOAP body
        /// and holds the request's data members.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSharepointContentTypesForDocSets", Namespace = "http://briderio.com/", Order = 0)]
        public getSharepointContentTypesForDocSetsRequestBody Body;

        /// <summary>
        /// Body stays null until assigned.
        /// </summary>
        public getSharepointContentTypesForDocSetsRequest()
        {
        }

        public getSharepointContentTypesForDocSetsRequest(getSharepointContentTypesForDocSetsRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getSharepointContentTypesForDocSetsRequestBody
    {
        /// <summary>
        /// Data members are serialized in Order, SiteUrl then ListName. EmitDefaultValue false
        /// drops a null member from the XML rather than writing an empty element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string SiteUrl;

        /// <summary>
        /// Unlike the other list operations shown, this one identifies the list by ListName rather
        /// than by a list id.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string ListName;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSharepointContentTypesForDocSetsResponse
    {
        /// <summary>
        /// The reply's outer element; its body holds one result string.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSharepointContentTypesForDocSetsResponse", Namespace = "http://briderio.com/", Order = 0)]
        public getSharepointContentTypesForDocSetsResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getSharepointContentTypesForDocSetsResponseBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getSharepointContentTypesForDocSetsResult;
    }

    public partial class getSharepointContentTypesForDocSetsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// Passes the error, the cancel flag and the user state to the base class, which Result
        /// relies on to decide whether to throw.
        /// </summary>
        public getSharepointContentTypesForDocSetsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // When Error is set, this throws a TargetInvocationException that wraps it; when
                // Cancelled is set, it throws an InvalidOperationException.
                base.RaiseExceptionIfNecessary();
                // The first entry of results is the operation's return value, cast to string.
                return ((string)(this.results[0]));
            }
        }
    }
}
