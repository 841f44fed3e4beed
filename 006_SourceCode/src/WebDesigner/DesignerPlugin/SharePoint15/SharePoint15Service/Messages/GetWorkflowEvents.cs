// Message contracts of the SharePoint15 service's GetWorkflowEvents operation, in the form the client proxy
// (SharePoint15ServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetWorkflowEventsRequest
    {
        /// <summary>
        /// The request is unwrapped, so this element named after the operation is all of the SOAP
        /// body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetWorkflowEvents", Namespace = "http://tempuri.org/", Order = 0)]
        public GetWorkflowEventsRequestBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetWorkflowEventsRequestBody
    {
        /// <summary>
        /// Orders 0, 1 and 2 set the sequence connectionString, settingsId, workflowId, the same
        /// order as the client's argument array.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string connectionString;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string settingsId;

        /// <summary>
        /// Like the other two strings, omitted from the XML when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string workflowId;
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetWorkflowEventsResponse
    {
        /// <summary>
        /// Read from the element named after the operation plus Response.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetWorkflowEventsResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetWorkflowEventsResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetWorkflowEventsResponseBody
    {
        /// <summary>
        /// Stays null when the reply omits it, and is passed on as the only item of results.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetWorkflowEventsResult;
    }

    public partial class GetWorkflowEventsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// Results are kept here; the error, cancelled flag and user state go to the base class.
        /// </summary>
        public GetWorkflowEventsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <summary>The service's XML reply; throws the call's error when it failed.</summary>
        public string Result
        {
            get
            {
                // A cancelled call throws InvalidOperationException and a failed one throws
                // TargetInvocationException carrying the error, so results is read only on
                // success.
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
