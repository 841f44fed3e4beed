// Message contracts of the SharePoint service's getSPFieldDisplayNameByInternalName operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSPFieldDisplayNameByInternalNameRequest
    {
        /// <summary>
        /// Because the message is unwrapped, this member forms the SOAP body under the operation's
        /// element name. The three request fields are nested in that element.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSPFieldDisplayNameByInternalName", Namespace = "http://briderio.com/", Order = 0)]
        public getSPFieldDisplayNameByInternalNameRequestBody Body;

        /// <summary>
        /// The serializer needs this parameterless constructor; Body is null until it is assigned.
        /// </summary>
        public getSPFieldDisplayNameByInternalNameRequest()
        {
        }

        /// <summary>
        /// The proxy builds the body and passes it in through this overload.
        /// </summary>
        public getSPFieldDisplayNameByInternalNameRequest(getSPFieldDisplayNameByInternalNameRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getSPFieldDisplayNameByInternalNameRequestBody
    {
        /// <summary>
        /// In this request internalName comes first, with Order 0, ahead of siteUrl and listId.
        /// That differs from the other site requests, so the numbers here must not be copied from
        /// them.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string internalName;

        /// <summary>
        /// siteUrl is second in the sequence, and a null value is left out of the XML.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string siteUrl;

        /// <summary>
        /// listId is third. For example, a request with all three fields set is sent in the order
        /// internalName, siteUrl, listId.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string listId;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSPFieldDisplayNameByInternalNameResponse
    {
        /// <summary>
        /// Filled from the reply element of this name; Body stays null if that element is missing.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSPFieldDisplayNameByInternalNameResponse", Namespace = "http://briderio.com/", Order = 0)]
        public getSPFieldDisplayNameByInternalNameResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getSPFieldDisplayNameByInternalNameResponseBody
    {
        /// <summary>
        /// Holds the returned string, or null when the reply omits it.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getSPFieldDisplayNameByInternalNameResult;
    }

    public partial class getSPFieldDisplayNameByInternalNameCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// The proxy stores the string result at index 0 of this array.
        /// </summary>
        private object[] results;

        public getSPFieldDisplayNameByInternalNameCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws when the call failed or was cancelled, wrapping Error, so the array is
                // read only after success.
                base.RaiseExceptionIfNecessary();
                // A null entry casts to null without error.
                return ((string)(this.results[0]));
            }
        }
    }
}
