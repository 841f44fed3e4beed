// Message contracts of the SharePoint service's getSharepointLibrariesPerSites operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSharepointLibrariesPerSitesRequest
    {
        /// <summary>
        /// With IsWrapped false, this named element is the whole SOAP body, and the request's
        /// single parameter sits inside it.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSharepointLibrariesPerSites", Namespace = "http://briderio.com/", Order = 0)]
        public getSharepointLibrariesPerSitesRequestBody Body;

        /// <summary>
        /// Creates a request whose Body is null.
        /// </summary>
        public getSharepointLibrariesPerSitesRequest()
        {
        }

        public getSharepointLibrariesPerSitesRequest(getSharepointLibrariesPerSitesRequestBody Body)
        {
            // Keeps a reference to the caller's body, not a copy.
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getSharepointLibrariesPerSitesRequestBody
    {
        /// <summary>
        /// The only parameter. The lower-case field name is the element name on the wire, and a
        /// null value is left out of the message.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string siteUrl;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSharepointLibrariesPerSitesResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSharepointLibrariesPerSitesResponse", Namespace = "http://briderio.com/", Order = 0)]
        public getSharepointLibrariesPerSitesResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getSharepointLibrariesPerSitesResponseBody
    {
        /// <summary>
        /// The operation's one return value; it is null when the reply omits the element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getSharepointLibrariesPerSitesResult;
    }

    public partial class getSharepointLibrariesPerSitesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// The outputs of the finished call; only the first is ever read.
        /// </summary>
        private object[] results;

        public getSharepointLibrariesPerSitesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            // Stored as given; Result later indexes into it without a length check of its own.
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws instead of returning a value when the call ended with an error or was
                // cancelled.
                base.RaiseExceptionIfNecessary();
                // A null first entry gives null; any other non-string value makes the cast throw.
                return ((string)(this.results[0]));
            }
        }
    }
}
