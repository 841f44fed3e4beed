// Message contracts of the SharePoint service's getSharepointList operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSharepointListRequest
    {
        /// <summary>
        /// With IsWrapped false, this member is the SOAP body's top element, and inputData is
        /// nested inside it.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSharepointList", Namespace = "http://briderio.com/", Order = 0)]
        public getSharepointListRequestBody Body;

        /// <summary>
        /// Body starts as null.
        /// </summary>
        public getSharepointListRequest()
        {
        }

        /// <summary>
        /// Wraps an existing body; the reference is kept, not copied.
        /// </summary>
        public getSharepointListRequest(getSharepointListRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getSharepointListRequestBody
    {
        /// <summary>
        /// Sent as a plain string whose content is not inspected here; a null value is dropped from
        /// the XML because EmitDefaultValue is false.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string inputData;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSharepointListResponse
    {
        /// <summary>
        /// The reply's outer element, holding one result string.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSharepointListResponse", Namespace = "http://briderio.com/", Order = 0)]
        public getSharepointListResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getSharepointListResponseBody
    {
        /// <summary>
        /// Null when the response has no result element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getSharepointListResult;
    }

    public partial class getSharepointListCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// The outputs of the completed call; only the first is used.
        /// </summary>
        private object[] results;

        public getSharepointListCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws when the call failed or was cancelled, so reading Result also reports the
                // failure.
                base.RaiseExceptionIfNecessary();
                // Casts the first output; null stays null, and a non-string value throws.
                return ((string)(this.results[0]));
            }
        }
    }
}
