// Message contracts of the SharePoint service's getInfoPathViewsAndFields operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getInfoPathViewsAndFieldsRequest
    {
        /// <summary>
        /// Since the contract is unwrapped, this member is the SOAP body. The element name given
        /// here is the one the service dispatches on, and the fields of the request body sit under
        /// it.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getInfoPathViewsAndFields", Namespace = "http://briderio.com/", Order = 0)]
        public getInfoPathViewsAndFieldsRequestBody Body;

        /// <summary>
        /// The serializer needs this empty constructor to create the message. Body is left null
        /// here.
        /// </summary>
        public getInfoPathViewsAndFieldsRequest()
        {
        }

        /// <summary>
        /// Used by the proxy to wrap a prepared body in one step.
        /// </summary>
        public getInfoPathViewsAndFieldsRequest(getInfoPathViewsAndFieldsRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getInfoPathViewsAndFieldsRequestBody
    {
        /// <summary>
        /// EmitDefaultValue false drops null values from the XML. For example, a call with
        /// formContentType null sends only siteUrl and listId.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string siteUrl;

        /// <summary>
        /// Orders 0, 1 and 2 give the wire sequence siteUrl, listId, formContentType. A field moved
        /// to another position is not read back by the service.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string listId;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string formContentType;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getInfoPathViewsAndFieldsResponse
    {
        /// <summary>
        /// Body takes this element's content from the reply; if the element is missing, Body stays
        /// null.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getInfoPathViewsAndFieldsResponse", Namespace = "http://briderio.com/", Order = 0)]
        public getInfoPathViewsAndFieldsResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getInfoPathViewsAndFieldsResponseBody
    {
        /// <summary>
        /// Receives the service's single string result, or null when the reply omits it.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getInfoPathViewsAndFieldsResult;
    }

    public partial class getInfoPathViewsAndFieldsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Holds the proxy's completion values, with the string result expected at index 0.
        /// </summary>
        private object[] results;

        public getInfoPathViewsAndFieldsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws for a failed or cancelled call, wrapping Error, so check Error and
                // Cancelled first.
                base.RaiseExceptionIfNecessary();
                // A null result casts to null; a non-string value throws InvalidCastException.
                return ((string)(this.results[0]));
            }
        }
    }
}
