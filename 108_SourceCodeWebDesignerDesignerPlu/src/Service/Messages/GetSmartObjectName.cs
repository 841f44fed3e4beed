// Message contracts of the SharePoint service's GetSmartObjectName operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.General.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetSmartObjectNameRequest
    {
        /// <summary>
        /// This member is the body element itself, named GetSmartObjectName in the namespace given,
        /// since IsWrapped false adds no wrapper around it.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetSmartObjectName", Namespace = "http://tempuri.org/", Order = 0)]
        public GetSmartObjectNameRequestBody Body;

        public GetSmartObjectNameRequest()
        {
        }

        /// <summary>
        /// Keeps a reference to the given body, so later changes to that object show in the
        /// request.
        /// </summary>
        public GetSmartObjectNameRequest(GetSmartObjectNameRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetSmartObjectNameRequestBody
    {
        /// <summary>
        /// Sent in Order 0 then 1. A null string is left out of the message altogether because
        /// EmitDefaultValue is false; for example, smartObjectId null sends only smartObjectServer.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string smartObjectServer;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string smartObjectId;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetSmartObjectNameResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetSmartObjectNameResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetSmartObjectNameResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetSmartObjectNameResponseBody
    {
        /// <summary>
        /// The operation's single string result; stays null if the reply carries no such element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetSmartObjectNameResult;
    }

    public partial class GetSmartObjectNameCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Raw results from the async call; only index 0 is read, as the result string.
        /// </summary>
        private object[] results;

        public GetSmartObjectNameCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Rethrows a failed call's Error wrapped in TargetInvocationException, or throws
                // InvalidOperationException when cancelled, before the cast is attempted.
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
