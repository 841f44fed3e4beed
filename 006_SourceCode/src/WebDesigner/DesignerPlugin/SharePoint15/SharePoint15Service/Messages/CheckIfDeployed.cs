// Message contracts of the SharePoint15 service's CheckIfDeployed operation, in the form the client proxy
// (SharePoint15ServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.SharePoint15.SharePoint15Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class CheckIfDeployedRequest
    {
        /// <summary>
        /// With IsWrapped false there is no wrapper element, so this one body part, written as an
        /// element named after the operation, is the whole SOAP body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "CheckIfDeployed", Namespace = "http://tempuri.org/", Order = 0)]
        public CheckIfDeployedRequestBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class CheckIfDeployedRequestBody
    {
        /// <summary>
        /// EmitDefaultValue false leaves a null string out of the XML rather than sending it as
        /// nil; Order 0 puts data ahead of connectionString.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string data;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string connectionString;
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class CheckIfDeployedResponse
    {
        /// <summary>
        /// The reply's body element is the operation name plus Response, and its single member
        /// holds the result.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "CheckIfDeployedResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public CheckIfDeployedResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class CheckIfDeployedResponseBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string CheckIfDeployedResult;
    }

    public partial class CheckIfDeployedCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// The client fills it with one item, the reply's result string.
        /// </summary>
        private object[] results;

        public CheckIfDeployedCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        /// <summary>The service's XML reply; throws the call's error when it failed.</summary>
        public string Result
        {
            get
            {
                // This runs before the array is read: a cancelled call throws
                // InvalidOperationException, and a failed one throws a TargetInvocationException
                // holding the error.
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
