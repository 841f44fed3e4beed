// Message contracts of the SharePoint service's getProcessRightsFromServer operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getProcessRightsFromServerRequest
    {
        /// <summary>
        /// The contract is unwrapped, so this member is the body element, named for the operation
        /// the service dispatches on. The four request fields are written inside it.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getProcessRightsFromServer", Namespace = "http://briderio.com/", Order = 0)]
        public getProcessRightsFromServerRequestBody Body;

        /// <summary>
        /// The serializer uses this empty constructor to create the message, and Body stays null
        /// until set.
        /// </summary>
        public getProcessRightsFromServerRequest()
        {
        }

        /// <summary>
        /// The proxy wraps a filled body through this overload.
        /// </summary>
        public getProcessRightsFromServerRequest(getProcessRightsFromServerRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getProcessRightsFromServerRequestBody
    {
        /// <summary>
        /// The four Order values, 0 to 3, give the wire sequence siteUrl, processName,
        /// hostServerConnectionString, currentUserLoginName. They must stay unique and match the
        /// service's sequence.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string siteUrl;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string processName;

        /// <summary>
        /// hostServerConnectionString is sent as written in the request. EmitDefaultValue false
        /// only drops it when it is null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string hostServerConnectionString;

        /// <summary>
        /// currentUserLoginName comes last in the sequence. For example, leaving it null sends just
        /// the first three elements.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string currentUserLoginName;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getProcessRightsFromServerResponse
    {
        /// <summary>
        /// Body is read from the reply element of this name and is left null if that element is
        /// missing.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getProcessRightsFromServerResponse", Namespace = "http://briderio.com/", Order = 0)]
        public getProcessRightsFromServerResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getProcessRightsFromServerResponseBody
    {
        /// <summary>
        /// Receives the service's string result, or null when it is omitted.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getProcessRightsFromServerResult;
    }

    public partial class getProcessRightsFromServerCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Holds the proxy's completion values, with the result string at index 0.
        /// </summary>
        private object[] results;

        public getProcessRightsFromServerCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws on a failed or cancelled call, so check Error and Cancelled before
                // reading Result.
                base.RaiseExceptionIfNecessary();
                // A null entry casts to null; a non-string entry throws InvalidCastException.
                return ((string)(this.results[0]));
            }
        }
    }
}
