// Message contracts of the SharePoint service's getSharepointFormLibrariesPerSites operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.General.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSharepointFormLibrariesPerSitesRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSharepointFormLibrariesPerSites", Namespace = "http://tempuri.org/", Order = 0)]
        public getSharepointFormLibrariesPerSitesRequestBody Body;

        /// <summary>
        /// Leaves Body null; it has to be assigned before the request carries a site.
        /// </summary>
        public getSharepointFormLibrariesPerSitesRequest()
        {
        }

        public getSharepointFormLibrariesPerSitesRequest(getSharepointFormLibrariesPerSitesRequestBody Body)
        {
            // Keeps the caller's body object as it is, so the siteUrl set on it is what gets
            // serialized.
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getSharepointFormLibrariesPerSitesRequestBody
    {
        /// <summary>
        /// The operation's only parameter; with EmitDefaultValue false a null siteUrl is omitted
        /// from the message entirely rather than sent as an empty element, and its lower-case name
        /// is the element name used on the wire.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string siteUrl;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSharepointFormLibrariesPerSitesResponse
    {
        /// <summary>
        /// The reply body is read from the element getSharepointFormLibrariesPerSitesResponse; this
        /// class has no constructor of its own because its field is filled in when the reply is
        /// deserialized.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSharepointFormLibrariesPerSitesResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public getSharepointFormLibrariesPerSitesResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getSharepointFormLibrariesPerSitesResponseBody
    {
        /// <summary>
        /// The service's whole answer as one string, left null when the reply holds no element for
        /// it.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getSharepointFormLibrariesPerSitesResult;
    }

    public partial class getSharepointFormLibrariesPerSitesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// The error, cancel flag and caller's state go to the base class; only the reply values
        /// are kept here.
        /// </summary>
        public getSharepointFormLibrariesPerSitesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // A failed or cancelled call throws here, so Result never returns a value from an
                // unsuccessful call.
                base.RaiseExceptionIfNecessary();
                // Casting a null element yields a null string rather than an exception.
                return ((string)(this.results[0]));
            }
        }
    }
}
