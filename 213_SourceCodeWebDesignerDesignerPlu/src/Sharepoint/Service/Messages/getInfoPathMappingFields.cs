// Message contracts of the SharePoint service's getInfoPathMappingFields operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getInfoPathMappingFieldsRequest
    {
        /// <summary>
        /// The contract is unwrapped, so this member on its own forms the SOAP body. Its Name is
        /// therefore the operation element the service matches on, and the three request fields
        /// become that element's children.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getInfoPathMappingFields", Namespace = "http://briderio.com/", Order = 0)]
        public getInfoPathMappingFieldsRequestBody Body;

        /// <summary>
        /// The serializer needs this empty constructor to build the message. Body stays null until
        /// it is assigned.
        /// </summary>
        public getInfoPathMappingFieldsRequest()
        {
        }

        /// <summary>
        /// The proxy calls this overload with a filled body, so the request is complete in one
        /// step.
        /// </summary>
        public getInfoPathMappingFieldsRequest(getInfoPathMappingFieldsRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getInfoPathMappingFieldsRequestBody
    {
        /// <summary>
        /// With EmitDefaultValue set to false, a null field is left out of the XML rather than
        /// written as a nil element. For example, a body with only siteUrl set is sent with a
        /// single child element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string siteUrl;

        /// <summary>
        /// Order fixes the element sequence as siteUrl, listId, formContentType, and the service
        /// reads them in that sequence. Renumbering any field changes the wire layout.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string listId;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string formContentType;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getInfoPathMappingFieldsResponse
    {
        /// <summary>
        /// If the reply lacks this element, Body stays null, and nothing here guards against that.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getInfoPathMappingFieldsResponse", Namespace = "http://briderio.com/", Order = 0)]
        public getInfoPathMappingFieldsResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getInfoPathMappingFieldsResponseBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getInfoPathMappingFieldsResult;
    }

    public partial class getInfoPathMappingFieldsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Holds the values handed over by the proxy when the call completes. The string result is
        /// read from index 0.
        /// </summary>
        private object[] results;

        public getInfoPathMappingFieldsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // If the call failed, this throws with Error wrapped inside; if it was cancelled,
                // it throws too. Handlers should check Error and Cancelled before reading Result.
                base.RaiseExceptionIfNecessary();
                // A null entry casts to null without error, but a non-string entry throws
                // InvalidCastException.
                return ((string)(this.results[0]));
            }
        }
    }
}
