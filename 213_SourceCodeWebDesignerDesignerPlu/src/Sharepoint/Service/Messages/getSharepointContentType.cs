// Message contracts of the SharePoint service's getSharepointContentType operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSharepointContentTypeRequest
    {
        /// <summary>
        /// Because the contract is unwrapped, this member becomes the SOAP body under the
        /// operation's element name, with listUrl and list written inside it.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSharepointContentType", Namespace = "http://briderio.com/", Order = 0)]
        public getSharepointContentTypeRequestBody Body;

        /// <summary>
        /// The serializer requires this parameterless constructor, and Body starts out null.
        /// </summary>
        public getSharepointContentTypeRequest()
        {
        }

        /// <summary>
        /// The proxy passes a filled body through this overload.
        /// </summary>
        public getSharepointContentTypeRequest(getSharepointContentTypeRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getSharepointContentTypeRequestBody
    {
        /// <summary>
        /// The first field in the sequence is listUrl rather than siteUrl, and it goes out under
        /// exactly that element name. A null value is left out of the XML.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string listUrl;

        /// <summary>
        /// With Order 1, list follows listUrl. For example, if list is null, only listUrl is sent.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string list;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSharepointContentTypeResponse
    {
        /// <summary>
        /// Filled from the reply element of this name; Body remains null if that element is
        /// missing.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSharepointContentTypeResponse", Namespace = "http://briderio.com/", Order = 0)]
        public getSharepointContentTypeResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getSharepointContentTypeResponseBody
    {
        /// <summary>
        /// Receives the service's string result, or null when the element is absent.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getSharepointContentTypeResult;
    }

    public partial class getSharepointContentTypeCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// The proxy places the returned string at index 0.
        /// </summary>
        private object[] results;

        public getSharepointContentTypeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws for a failed or cancelled call, wrapping Error, before any result is
                // read.
                base.RaiseExceptionIfNecessary();
                // A null entry casts to null without error.
                return ((string)(this.results[0]));
            }
        }
    }
}
