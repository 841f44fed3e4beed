// Message contracts of the SharePoint service's getSharepointListsPerSites operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSharepointListsPerSitesRequest
    {
        /// <summary>
        /// Because the contract is unwrapped, this element is placed directly in the SOAP body and
        /// holds siteUrl.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSharepointListsPerSites", Namespace = "http://briderio.com/", Order = 0)]
        public getSharepointListsPerSitesRequestBody Body;

        /// <summary>
        /// Leaves Body null.
        /// </summary>
        public getSharepointListsPerSitesRequest()
        {
        }

        public getSharepointListsPerSitesRequest(getSharepointListsPerSitesRequestBody Body)
        {
            // Keeps the caller's body by reference.
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getSharepointListsPerSitesRequestBody
    {
        /// <summary>
        /// The only parameter, named in lower case; the field name is the wire name.
        /// EmitDefaultValue false means a null URL is omitted rather than sent empty.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string siteUrl;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSharepointListsPerSitesResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSharepointListsPerSitesResponse", Namespace = "http://briderio.com/", Order = 0)]
        public getSharepointListsPerSitesResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getSharepointListsPerSitesResponseBody
    {
        /// <summary>
        /// The one return value; it stays null if the reply omits it.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getSharepointListsPerSitesResult;
    }

    public partial class getSharepointListsPerSitesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Outputs supplied when the call finishes; Result reads index 0.
        /// </summary>
        private object[] results;

        public getSharepointListsPerSitesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws a TargetInvocationException around Error, or an InvalidOperationException
                // when cancelled, instead of returning a value.
                base.RaiseExceptionIfNecessary();
                // Needs a non-empty results array; the first entry is cast to string.
                return ((string)(this.results[0]));
            }
        }
    }
}
