// Message contracts of the SharePoint service's getViewsFromInfoPathLocation operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getViewsFromInfoPathLocationRequest
    {
        /// <summary>
        /// The unwrapped contract puts this element directly in the SOAP body, with the three
        /// parameters nested inside it.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getViewsFromInfoPathLocation", Namespace = "http://briderio.com/", Order = 0)]
        public getViewsFromInfoPathLocationRequestBody Body;

        /// <summary>
        /// Body remains null until assigned.
        /// </summary>
        public getViewsFromInfoPathLocationRequest()
        {
        }

        public getViewsFromInfoPathLocationRequest(getViewsFromInfoPathLocationRequestBody Body)
        {
            // The caller's body is stored by reference, so later edits still reach the request.
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getViewsFromInfoPathLocationRequestBody
    {
        /// <summary>
        /// Serialized in Order: siteUrl, formLibraryTitle, xsnFileName. Reordering the Order values
        /// changes the element sequence in the message.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string siteUrl;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string formLibraryTitle;

        /// <summary>
        /// Like the other two members, this is omitted from the XML when null because
        /// EmitDefaultValue is false.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string xsnFileName;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getViewsFromInfoPathLocationResponse
    {
        /// <summary>
        /// The element the reply body is read from.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getViewsFromInfoPathLocationResponse", Namespace = "http://briderio.com/", Order = 0)]
        public getViewsFromInfoPathLocationResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getViewsFromInfoPathLocationResponseBody
    {
        /// <summary>
        /// The single string the operation returns; it is null if the reply omits it.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getViewsFromInfoPathLocationResult;
    }

    public partial class getViewsFromInfoPathLocationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// The outputs of the completed call; only the first is used.
        /// </summary>
        private object[] results;

        /// <summary>
        /// The error, cancel flag and user state are stored by the base class, which decides
        /// whether Result throws.
        /// </summary>
        public getViewsFromInfoPathLocationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws when the call failed or was cancelled, instead of returning a value.
                base.RaiseExceptionIfNecessary();
                // Needs a non-empty results array; the first entry is cast to string, and null
                // passes through as null.
                return ((string)(this.results[0]));
            }
        }
    }
}
