// Message contracts of the SharePoint service's getListTemplates operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getListTemplatesRequest
    {
        /// <summary>
        /// Being unwrapped, this member is the entire SOAP body, and its Name is the operation
        /// element the service matches. The request carries only siteUrl inside it.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getListTemplates", Namespace = "http://briderio.com/", Order = 0)]
        public getListTemplatesRequestBody Body;

        /// <summary>
        /// The serializer needs this parameterless constructor; Body starts out null.
        /// </summary>
        public getListTemplatesRequest()
        {
        }

        /// <summary>
        /// The proxy passes a prepared body through this overload.
        /// </summary>
        public getListTemplatesRequest(getListTemplatesRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getListTemplatesRequestBody
    {
        /// <summary>
        /// The only request field. Because EmitDefaultValue is false, a null siteUrl sends the
        /// operation element with no children at all.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string siteUrl;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getListTemplatesResponse
    {
        /// <summary>
        /// Filled from the reply element of this name; Body stays null if that element is missing.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getListTemplatesResponse", Namespace = "http://briderio.com/", Order = 0)]
        public getListTemplatesResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getListTemplatesResponseBody
    {
        /// <summary>
        /// Holds the single string the service sends back, or null when the element is omitted.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getListTemplatesResult;
    }

    public partial class getListTemplatesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// The proxy places the returned string at index 0.
        /// </summary>
        private object[] results;

        public getListTemplatesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws instead of returning a value when the call failed or was cancelled, with
                // Error as the inner exception.
                base.RaiseExceptionIfNecessary();
                // A null entry casts to null, while any other type throws InvalidCastException.
                return ((string)(this.results[0]));
            }
        }
    }
}
