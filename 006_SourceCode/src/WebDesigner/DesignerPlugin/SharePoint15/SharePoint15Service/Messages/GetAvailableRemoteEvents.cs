// Message contracts of the SharePoint15 service's GetAvailableRemoteEvents operation, in the form the client proxy
// (SharePoint15ServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetAvailableRemoteEventsRequest
    {
        /// <summary>
        /// Sent unwrapped, so this part, an element named GetAvailableRemoteEvents, is all the SOAP
        /// body holds.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetAvailableRemoteEvents", Namespace = "http://tempuri.org/", Order = 0)]
        public GetAvailableRemoteEventsRequestBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetAvailableRemoteEventsRequestBody
    {
        /// <summary>
        /// The operation's only argument; because EmitDefaultValue is false, a null connection
        /// string is left out of the element rather than written as nil.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string connectionString;
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetAvailableRemoteEventsResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetAvailableRemoteEventsResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetAvailableRemoteEventsResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetAvailableRemoteEventsResponseBody
    {
        /// <summary>
        /// Read by the client's end callback and passed on as the only item of the results array.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetAvailableRemoteEventsResult;
    }

    public partial class GetAvailableRemoteEventsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// Error, cancellation and user state go to the base class; the results array is kept for
        /// Result.
        /// </summary>
        public GetAvailableRemoteEventsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <summary>The service's XML reply; throws the call's error when it failed.</summary>
        public string Result
        {
            get
            {
                // Checks the base state first, so a failed or cancelled call throws here and
                // results is never indexed then.
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
