// Message contracts of the SharePoint service's getSharePointVersion operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.General.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSharePointVersionRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSharePointVersion", Namespace = "http://tempuri.org/", Order = 0)]
        public getSharePointVersionRequestBody Body;

        /// <summary>
        /// Body starts null and must be assigned before use.
        /// </summary>
        public getSharePointVersionRequest()
        {
        }

        /// <summary>
        /// The supplied body is stored unchanged.
        /// </summary>
        public getSharePointVersionRequest(getSharePointVersionRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getSharePointVersionRequestBody
    {
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSharePointVersionResponse
    {
        /// <summary>
        /// This is filled from the reply element getSharePointVersionResponse.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSharePointVersionResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public getSharePointVersionResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getSharePointVersionResponseBody
    {
        /// <summary>
        /// The reply carries a single string; it stays null if the element is missing.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getSharePointVersionResult;
    }

    public partial class getSharePointVersionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// These are the values passed in when the asynchronous call finishes; Result reads the
        /// first.
        /// </summary>
        private object[] results;

        public getSharePointVersionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            // The array is stored; error, cancellation and user state go to the base class.
            this.results = results;
        }

        public string Result
        {
            get
            {
                // This rethrows a call failure wrapped in TargetInvocationException, or throws
                // InvalidOperationException if the call was cancelled.
                base.RaiseExceptionIfNecessary();
                // The first element is cast to string; a null entry gives null.
                return ((string)(this.results[0]));
            }
        }
    }
}
