// Message contracts of the SharePoint service's getDocumentConversionTypes operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.General.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getDocumentConversionTypesRequest
    {
        /// <summary>
        /// The request body has no data members, so the call carries only an empty operation
        /// element; IsWrapped false makes this member that element itself.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getDocumentConversionTypes", Namespace = "http://tempuri.org/", Order = 0)]
        public getDocumentConversionTypesRequestBody Body;

        /// <summary>
        /// Body stays null until it is set, for example through the other constructor.
        /// </summary>
        public getDocumentConversionTypesRequest()
        {
        }

        public getDocumentConversionTypesRequest(getDocumentConversionTypesRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getDocumentConversionTypesRequestBody
    {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getDocumentConversionTypesResponse
    {
        /// <summary>
        /// Filled from the reply's body element of this name and namespace.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getDocumentConversionTypesResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public getDocumentConversionTypesResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getDocumentConversionTypesResponseBody
    {
        /// <summary>
        /// The whole answer comes back as one string. With EmitDefaultValue false a null result is
        /// not written, and a missing element reads back as null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getDocumentConversionTypesResult;
    }

    public partial class getDocumentConversionTypesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// Stores the results array as given, without copying; the base class keeps the error, the
        /// cancel flag and the user state.
        /// </summary>
        public getDocumentConversionTypesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws instead of returning when the call failed or was cancelled, so a handler
                // reads Result only after checking Error and Cancelled.
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
