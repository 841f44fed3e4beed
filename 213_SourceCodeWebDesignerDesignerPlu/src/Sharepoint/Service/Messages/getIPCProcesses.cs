// Message contracts of the SharePoint service's getIPCProcesses operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getIPCProcessesRequest
    {
        /// <summary>
        /// The message contract is unwrapped, so this member is emitted as the getIPCProcesses
        /// element directly in the SOAP body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getIPCProcesses", Namespace = "http://briderio.com/", Order = 0)]
        public getIPCProcessesRequestBody Body;

        /// <summary>
        /// Creates the request without a body. Body stays null until it is set.
        /// </summary>
        public getIPCProcessesRequest()
        {
        }

        public getIPCProcessesRequest(getIPCProcessesRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getIPCProcessesRequestBody
    {
        /// <summary>
        /// The operation's only parameter. When it is null, nothing is written inside the operation
        /// element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string siteUrl;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getIPCProcessesResponse
    {
        /// <summary>
        /// Populated from the getIPCProcessesResponse element. Body is null if the response does
        /// not contain it.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getIPCProcessesResponse", Namespace = "http://briderio.com/", Order = 0)]
        public getIPCProcessesResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getIPCProcessesResponseBody
    {
        /// <summary>
        /// The processes come back as a single string. A null value has no element, and reading a
        /// missing element yields null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getIPCProcessesResult;
    }

    public partial class getIPCProcessesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// Stores the completed call's results. The base constructor records exception, cancelled
        /// and userState.
        /// </summary>
        public getIPCProcessesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <summary>
        /// Throws when Error is set or Cancelled is true. Otherwise it casts the first entry of
        /// results to string and returns it, so a null entry comes back as null.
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
