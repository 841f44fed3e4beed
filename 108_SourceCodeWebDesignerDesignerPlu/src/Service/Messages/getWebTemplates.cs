// Message contracts of the SharePoint service's getWebTemplates operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.General.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getWebTemplatesRequest
    {
        /// <summary>
        /// IsWrapped false writes this getWebTemplates element straight into the SOAP body, with no
        /// extra wrapper, so it identifies the operation to the service.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getWebTemplates", Namespace = "http://tempuri.org/", Order = 0)]
        public getWebTemplatesRequestBody Body;

        /// <summary>
        /// Creates a request with no body; Body must be set before it is sent.
        /// </summary>
        public getWebTemplatesRequest()
        {
        }

        public getWebTemplatesRequest(getWebTemplatesRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getWebTemplatesRequestBody
    {
        /// <summary>
        /// The only argument, sent as the siteUrl element and omitted when null because of
        /// EmitDefaultValue false.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string siteUrl;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getWebTemplatesResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getWebTemplatesResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public getWebTemplatesResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getWebTemplatesResponseBody
    {
        /// <summary>
        /// Null when the reply omits the element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getWebTemplatesResult;
    }

    public partial class getWebTemplatesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Values returned by the finished call; only index 0 is read.
        /// </summary>
        private object[] results;

        public getWebTemplatesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // A failed call throws a TargetInvocationException around Error, and a cancelled
                // one an InvalidOperationException, so no result is returned from either.
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
