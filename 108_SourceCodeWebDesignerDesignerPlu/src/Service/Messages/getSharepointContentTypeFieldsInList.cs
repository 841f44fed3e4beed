// Message contracts of the SharePoint service's getSharepointContentTypeFieldsInList operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.General.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSharepointContentTypeFieldsInListRequest
    {
        /// <summary>
        /// Unwrapped: the body element is named getSharepointContentTypeFieldsInList, and the three
        /// fields below sit directly inside it.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSharepointContentTypeFieldsInList", Namespace = "http://tempuri.org/", Order = 0)]
        public getSharepointContentTypeFieldsInListRequestBody Body;

        /// <summary>
        /// Body stays null until it is set.
        /// </summary>
        public getSharepointContentTypeFieldsInListRequest()
        {
        }

        /// <summary>
        /// Builds the request around a body that is already filled in.
        /// </summary>
        public getSharepointContentTypeFieldsInListRequest(getSharepointContentTypeFieldsInListRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getSharepointContentTypeFieldsInListRequestBody
    {
        /// <summary>
        /// Elements go out in Order: siteUrl (0), listId (1), then contentType (2). A field left
        /// null is omitted entirely, because EmitDefaultValue is false.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string siteUrl;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string listId;

        /// <summary>
        /// Each element takes the field's name exactly, so renaming a field changes the XML the
        /// service receives.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string contentType;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSharepointContentTypeFieldsInListResponse
    {
        /// <summary>
        /// The reply is read from an element named getSharepointContentTypeFieldsInListResponse.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSharepointContentTypeFieldsInListResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public getSharepointContentTypeFieldsInListResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getSharepointContentTypeFieldsInListResponseBody
    {
        /// <summary>
        /// Null when the reply leaves this element out.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getSharepointContentTypeFieldsInListResult;
    }

    public partial class getSharepointContentTypeFieldsInListCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Values from the finished call; only index 0, the return value, is read.
        /// </summary>
        private object[] results;

        /// <summary>
        /// The error, the cancelled flag and the user state go to the base class, which checks them
        /// when Result is read.
        /// </summary>
        public getSharepointContentTypeFieldsInListCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws if the call was cancelled, or if it failed, with the error as the inner
                // exception. Result is therefore only returned after a call that succeeded.
                base.RaiseExceptionIfNecessary();
                // Casts index 0 to string; null passes through, and any other type throws.
                return ((string)(this.results[0]));
            }
        }
    }
}
