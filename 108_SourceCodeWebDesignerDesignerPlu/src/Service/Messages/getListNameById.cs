// Message contracts of the SharePoint service's getListNameById operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.General.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getListNameByIdRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getListNameById", Namespace = "http://tempuri.org/", Order = 0)]
        public getListNameByIdRequestBody Body;

        /// <summary>
        /// This leaves Body null so it can be assigned afterwards.
        /// </summary>
        public getListNameByIdRequest()
        {
        }

        /// <summary>
        /// The body is stored unchanged; null is allowed.
        /// </summary>
        public getListNameByIdRequest(getListNameByIdRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getListNameByIdRequestBody
    {
        /// <summary>
        /// siteUrl is first in the body (Order 0). A null value is omitted rather than sent as nil.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string siteUrl;

        /// <summary>
        /// listId comes second. Because EmitDefaultValue is false, a null listId is left out of the
        /// message.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string listId;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getListNameByIdResponse
    {
        /// <summary>
        /// This is read from the reply element getListNameByIdResponse.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getListNameByIdResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public getListNameByIdResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getListNameByIdResponseBody
    {
        /// <summary>
        /// The reply's single string value is held here; it is null if absent.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getListNameByIdResult;
    }

    public partial class getListNameByIdCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// These are the completion values of the asynchronous call; only element 0 is read.
        /// </summary>
        private object[] results;

        public getListNameByIdCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            // The array is kept as supplied without a length check.
            this.results = results;
        }

        public string Result
        {
            get
            {
                // This throws if the call ended with an error or was cancelled, so Result never
                // reports data from a failed call.
                base.RaiseExceptionIfNecessary();
                // The first element is cast to string.
                return ((string)(this.results[0]));
            }
        }
    }
}
