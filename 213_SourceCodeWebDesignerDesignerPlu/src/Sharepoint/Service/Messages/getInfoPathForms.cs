// Message contracts of the SharePoint service's getInfoPathForms operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getInfoPathFormsRequest
    {
        /// <summary>
        /// Serialized without a wrapper as the getInfoPathForms element. The Name and Namespace
        /// here have to match the service's operation element.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getInfoPathForms", Namespace = "http://briderio.com/", Order = 0)]
        public getInfoPathFormsRequestBody Body;

        public getInfoPathFormsRequest()
        {
        }

        /// <summary>
        /// Adopts the given body object directly, with no copy made.
        /// </summary>
        public getInfoPathFormsRequest(getInfoPathFormsRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getInfoPathFormsRequestBody
    {
        /// <summary>
        /// Order puts siteUrl before listGuid. A null siteUrl is left out of the XML rather than
        /// sent as an empty element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string siteUrl;

        /// <summary>
        /// Sent as a string, not as a Guid type, so the text is passed on just as the caller wrote
        /// it. A null listGuid is omitted.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string listGuid;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getInfoPathFormsResponse
    {
        /// <summary>
        /// Read from the getInfoPathFormsResponse element. Body stays null when that element is
        /// absent.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getInfoPathFormsResponse", Namespace = "http://briderio.com/", Order = 0)]
        public getInfoPathFormsResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getInfoPathFormsResponseBody
    {
        /// <summary>
        /// The forms come back as one string. With EmitDefaultValue false, a null value is not
        /// written, and an absent element reads as null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getInfoPathFormsResult;
    }

    public partial class getInfoPathFormsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// Keeps the results array for Result and passes the remaining arguments to
        /// AsyncCompletedEventArgs.
        /// </summary>
        public getInfoPathFormsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <summary>
        /// RaiseExceptionIfNecessary makes this throw for a failed or cancelled call. Otherwise it
        /// returns the string at results[0].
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
