// Message contracts of the SharePoint service's getSharepointList operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.General.Service
{
    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getSharepointListRequestBody
    {
        /// <summary>
        /// The operation's single argument, written as an element named inputData; when null it is
        /// left out of the message because of EmitDefaultValue false.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string inputData;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSharepointListResponse
    {
        /// <summary>
        /// Unwrapped, so the reply body consists of the getSharepointListResponse element read into
        /// this field.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSharepointListResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public getSharepointListResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getSharepointListResponseBody
    {
        /// <summary>
        /// Null when the reply carries no result element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getSharepointListResult;
    }

    public partial class getSharepointListCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// The finished call's values, with the reply string at index 0.
        /// </summary>
        private object[] results;

        public getSharepointListCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // A failed call throws a TargetInvocationException around Error here, and a
                // cancelled one an InvalidOperationException, so Result cannot return a value from
                // either.
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
