// Message contracts of the SharePoint15 service's GetSmartObjectPropertyFieldsXml operation, in the form the client proxy
// (SharePoint15ServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetSmartObjectPropertyFieldsXmlRequest
    {
        /// <summary>
        /// Unwrapped: this element, named after the operation, makes up the whole SOAP body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetSmartObjectPropertyFieldsXml", Namespace = "http://tempuri.org/", Order = 0)]
        public GetSmartObjectPropertyFieldsXmlRequestBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetSmartObjectPropertyFieldsXmlRequestBody
    {
        /// <summary>
        /// Order 0; dropped from the XML when null, as EmitDefaultValue is false.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string connectionString;

        /// <summary>
        /// Written second. A null list is omitted like the string; otherwise its contents are
        /// written as the ArrayOfString type serializes them.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public ArrayOfString smartObjectNames;
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetSmartObjectPropertyFieldsXmlResponse
    {
        /// <summary>
        /// The response element name is the operation name plus Response.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetSmartObjectPropertyFieldsXmlResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetSmartObjectPropertyFieldsXmlResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetSmartObjectPropertyFieldsXmlResponseBody
    {
        /// <summary>
        /// The single member that the client's end callback reads into the results array.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetSmartObjectPropertyFieldsXmlResult;
    }

    public partial class GetSmartObjectPropertyFieldsXmlCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// Hands exception, cancellation and user state to AsyncCompletedEventArgs and keeps the
        /// one-item results array.
        /// </summary>
        public GetSmartObjectPropertyFieldsXmlCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <summary>The service's XML reply; throws the call's error when it failed.</summary>
        public string Result
        {
            get
            {
                // Cancellation raises InvalidOperationException and failure raises a
                // TargetInvocationException with the error inside, both before results is touched.
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
