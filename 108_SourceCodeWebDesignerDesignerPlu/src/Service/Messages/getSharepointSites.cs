// Message contracts of the SharePoint service's getSharepointSites operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.General.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSharepointSitesRequest
    {
        /// <summary>
        /// With IsWrapped false the getSharepointSites element is written directly as the SOAP
        /// body, so its name and namespace are what the service matches the call on.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSharepointSites", Namespace = "http://tempuri.org/", Order = 0)]
        public getSharepointSitesRequestBody Body;

        /// <summary>
        /// Body stays null until it is assigned.
        /// </summary>
        public getSharepointSitesRequest()
        {
        }

        public getSharepointSitesRequest(getSharepointSitesRequestBody Body)
        {
            // The given body object becomes the message's one body member.
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getSharepointSitesRequestBody
    {
        /// <summary>
        /// Sent as the siteUrl element; EmitDefaultValue false drops it from the XML when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string siteUrl;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSharepointSitesResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSharepointSitesResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public getSharepointSitesResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getSharepointSitesResponseBody
    {
        /// <summary>
        /// Null if the reply holds no result element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getSharepointSitesResult;
    }

    public partial class getSharepointSitesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Return values of the finished call, with the reply string at index 0.
        /// </summary>
        private object[] results;

        public getSharepointSitesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // A failure is rethrown as a TargetInvocationException wrapping Error, and a
                // cancellation as an InvalidOperationException, before the value is read.
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
