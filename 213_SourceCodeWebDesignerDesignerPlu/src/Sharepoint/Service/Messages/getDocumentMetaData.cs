// Message contracts of the SharePoint service's getDocumentMetaData operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getDocumentMetaDataRequest
    {
        /// <summary>
        /// Written unwrapped as the getDocumentMetaData element, so the element name and namespace
        /// here define the operation on the wire.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getDocumentMetaData", Namespace = "http://briderio.com/", Order = 0)]
        public getDocumentMetaDataRequestBody Body;

        public getDocumentMetaDataRequest()
        {
        }

        /// <summary>
        /// Adopts the supplied body as it is. A null argument leaves the request just as the
        /// parameterless constructor would.
        /// </summary>
        public getDocumentMetaDataRequest(getDocumentMetaDataRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getDocumentMetaDataRequestBody
    {
        /// <summary>
        /// Sent first, before listName, as set by Order. A null value is dropped from the message
        /// instead of being sent empty.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string siteUrl;

        /// <summary>
        /// listName follows siteUrl. If it is null, only siteUrl is sent.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string listName;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getDocumentMetaDataResponse
    {
        /// <summary>
        /// Deserialized from the getDocumentMetaDataResponse element. Body stays null if the
        /// response lacks that element.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getDocumentMetaDataResponse", Namespace = "http://briderio.com/", Order = 0)]
        public getDocumentMetaDataResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getDocumentMetaDataResponseBody
    {
        /// <summary>
        /// The metadata arrives as one string. EmitDefaultValue false means a null value has no
        /// element, and an absent element yields null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getDocumentMetaDataResult;
    }

    public partial class getDocumentMetaDataCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// Keeps the array of results from the completed call. Error, cancellation and user state
        /// go to the base class.
        /// </summary>
        public getDocumentMetaDataCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <summary>
        /// Reading this after a failed or cancelled call throws from RaiseExceptionIfNecessary. A
        /// successful call returns the string stored at results[0].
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
