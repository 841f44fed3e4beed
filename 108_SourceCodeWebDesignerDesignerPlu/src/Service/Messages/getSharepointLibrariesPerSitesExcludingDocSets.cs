// Message contracts of the SharePoint service's getSharepointLibrariesPerSitesExcludingDocSets operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.General.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSharepointLibrariesPerSitesExcludingDocSetsRequest
    {
        /// <summary>
        /// Because the contract is unwrapped, this element named
        /// getSharepointLibrariesPerSitesExcludingDocSets sits straight in the SOAP body and stands
        /// for the operation call; its name and namespace must agree with what the service expects.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSharepointLibrariesPerSitesExcludingDocSets", Namespace = "http://tempuri.org/", Order = 0)]
        public getSharepointLibrariesPerSitesExcludingDocSetsRequestBody Body;

        /// <summary>
        /// Leaves Body null for assignment after construction.
        /// </summary>
        public getSharepointLibrariesPerSitesExcludingDocSetsRequest()
        {
        }

        public getSharepointLibrariesPerSitesExcludingDocSetsRequest(getSharepointLibrariesPerSitesExcludingDocSetsRequestBody Body)
        {
            // Stores the given body object as the message's single body member.
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getSharepointLibrariesPerSitesExcludingDocSetsRequestBody
    {
        /// <summary>
        /// Unlike the siteUrl of the other per-site operations, this field is written as the
        /// capitalised element SiteUrl, since the field name is the element name; a null value is
        /// omitted because of EmitDefaultValue false.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string SiteUrl;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSharepointLibrariesPerSitesExcludingDocSetsResponse
    {
        /// <summary>
        /// Read from the reply element getSharepointLibrariesPerSitesExcludingDocSetsResponse, with
        /// this field set as the reply is deserialized.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSharepointLibrariesPerSitesExcludingDocSetsResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public getSharepointLibrariesPerSitesExcludingDocSetsResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getSharepointLibrariesPerSitesExcludingDocSetsResponseBody
    {
        /// <summary>
        /// Null if the reply omits the element, because a null result is never written.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getSharepointLibrariesPerSitesExcludingDocSetsResult;
    }

    public partial class getSharepointLibrariesPerSitesExcludingDocSetsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Return values of the completed call; the reply string is the one at index 0.
        /// </summary>
        private object[] results;

        public getSharepointLibrariesPerSitesExcludingDocSetsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Rethrows a failure (as a TargetInvocationException whose inner exception is
                // Error) or a cancellation (as an InvalidOperationException) before any value is
                // returned.
                base.RaiseExceptionIfNecessary();
                // A null element casts to a null string without throwing.
                return ((string)(this.results[0]));
            }
        }
    }
}
