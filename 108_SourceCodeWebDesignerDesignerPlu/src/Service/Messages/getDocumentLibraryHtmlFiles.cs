// Message contracts of the SharePoint service's getDocumentLibraryHtmlFiles operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.General.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getDocumentLibraryHtmlFilesRequest
    {
        /// <summary>
        /// The request's body element, named after the operation; with IsWrapped false it is not
        /// nested in a further wrapper.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getDocumentLibraryHtmlFiles", Namespace = "http://tempuri.org/", Order = 0)]
        public getDocumentLibraryHtmlFilesRequestBody Body;

        public getDocumentLibraryHtmlFilesRequest()
        {
        }

        /// <summary>
        /// Holds the passed body by reference; a null argument leaves the request without a body.
        /// </summary>
        public getDocumentLibraryHtmlFilesRequest(getDocumentLibraryHtmlFilesRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getDocumentLibraryHtmlFilesRequestBody
    {
        /// <summary>
        /// Written in the order siteUrl, libraryName, parentFolder. Members left null are omitted
        /// because EmitDefaultValue is false; for example, parentFolder null sends only siteUrl and
        /// libraryName.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string siteUrl;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string libraryName;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string parentFolder;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getDocumentLibraryHtmlFilesResponse
    {
        /// <summary>
        /// Set when the reply is deserialized; this type declares no constructor of its own.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getDocumentLibraryHtmlFilesResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public getDocumentLibraryHtmlFilesResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getDocumentLibraryHtmlFilesResponseBody
    {
        /// <summary>
        /// The operation's result string; null when the reply omits it.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getDocumentLibraryHtmlFilesResult;
    }

    public partial class getDocumentLibraryHtmlFilesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Values produced by the async call; Result reads index 0.
        /// </summary>
        private object[] results;

        public getDocumentLibraryHtmlFilesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <summary>
        /// Each read calls RaiseExceptionIfNecessary first, so reading it after an error or a
        /// cancellation throws rather than returning null.
        /// </summary>
        public string Result
        {
            get
            {
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
