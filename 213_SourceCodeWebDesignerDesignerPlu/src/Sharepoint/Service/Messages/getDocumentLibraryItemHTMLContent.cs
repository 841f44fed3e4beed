// Message contracts of the SharePoint service's getDocumentLibraryItemHTMLContent operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getDocumentLibraryItemHTMLContentRequest
    {
        /// <summary>
        /// Serialized as the getDocumentLibraryItemHTMLContent element directly inside the SOAP
        /// body, because the message contract is not wrapped.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getDocumentLibraryItemHTMLContent", Namespace = "http://briderio.com/", Order = 0)]
        public getDocumentLibraryItemHTMLContentRequestBody Body;

        /// <summary>
        /// Creates the request with a null Body, to be filled in later.
        /// </summary>
        public getDocumentLibraryItemHTMLContentRequest()
        {
        }

        /// <summary>
        /// Keeps a reference to the given body rather than a copy of it.
        /// </summary>
        public getDocumentLibraryItemHTMLContentRequest(getDocumentLibraryItemHTMLContentRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getDocumentLibraryItemHTMLContentRequestBody
    {
        /// <summary>
        /// The only input to the operation. With EmitDefaultValue false, a null itemUrl is not
        /// written at all, so the service receives an empty operation element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string itemUrl;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getDocumentLibraryItemHTMLContentResponse
    {
        /// <summary>
        /// Taken from the getDocumentLibraryItemHTMLContentResponse element. Body remains null when
        /// that element is missing.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getDocumentLibraryItemHTMLContentResponse", Namespace = "http://briderio.com/", Order = 0)]
        public getDocumentLibraryItemHTMLContentResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getDocumentLibraryItemHTMLContentResponseBody
    {
        /// <summary>
        /// The item's content comes back as a single string. A null value is omitted on the wire
        /// and reads back as null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getDocumentLibraryItemHTMLContentResult;
    }

    public partial class getDocumentLibraryItemHTMLContentCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Output values delivered by the completed asynchronous call. Only index 0 is used.
        /// </summary>
        private object[] results;

        /// <summary>
        /// Passes exception, cancelled and userState to the base class, which exposes them as
        /// Error, Cancelled and UserState.
        /// </summary>
        public getDocumentLibraryItemHTMLContentCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <summary>
        /// Throws instead of returning when the call failed or was cancelled. Otherwise it returns
        /// results[0] cast to string.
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
