// Message contracts of the SharePoint15 service's GetSettingsEvents operation, in the form the client proxy
// (SharePoint15ServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetSettingsEventsRequest
    {
        /// <summary>
        /// This part is the entire request body, as the contract is unwrapped; its element takes
        /// the operation's name.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetSettingsEvents", Namespace = "http://tempuri.org/", Order = 0)]
        public GetSettingsEventsRequestBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetSettingsEventsRequestBody
    {
        /// <summary>
        /// connectionString is written first and settingsId second, per Order; either is omitted
        /// when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string connectionString;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string settingsId;
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetSettingsEventsResponse
    {
        /// <summary>
        /// The reply is read from an element named after the operation plus Response.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetSettingsEventsResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetSettingsEventsResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetSettingsEventsResponseBody
    {
        /// <summary>
        /// If the reply lacks this element, the field stays null and Result returns null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetSettingsEventsResult;
    }

    public partial class GetSettingsEventsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// The base class takes the error, cancelled flag and user state; only results is kept
        /// here.
        /// </summary>
        public GetSettingsEventsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <summary>The service's XML reply; throws the call's error when it failed.</summary>
        public string Result
        {
            get
            {
                // Throws InvalidOperationException when the call was cancelled, or
                // TargetInvocationException wrapping the error, so results is read only after
                // success.
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
