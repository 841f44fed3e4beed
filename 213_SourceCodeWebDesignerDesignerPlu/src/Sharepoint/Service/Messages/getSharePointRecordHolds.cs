// Message contracts of the SharePoint service's getSharePointRecordHolds operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSharePointRecordHoldsRequest
    {
        /// <summary>
        /// The request is unwrapped, so this member is the body element itself. Its Name is the
        /// operation element the service dispatches on, and recordCenterUrl is its only child.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSharePointRecordHolds", Namespace = "http://briderio.com/", Order = 0)]
        public getSharePointRecordHoldsRequestBody Body;

        /// <summary>
        /// The serializer needs this empty constructor, and Body starts out null.
        /// </summary>
        public getSharePointRecordHoldsRequest()
        {
        }

        /// <summary>
        /// The proxy wraps a filled body through this overload.
        /// </summary>
        public getSharePointRecordHoldsRequest(getSharePointRecordHoldsRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getSharePointRecordHoldsRequestBody
    {
        /// <summary>
        /// The only field, sent under the element name recordCenterUrl. If it is null,
        /// EmitDefaultValue false drops it and the operation element goes out empty.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string recordCenterUrl;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSharePointRecordHoldsResponse
    {
        /// <summary>
        /// Body is read from the reply element of this name and stays null if that element is
        /// missing.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSharePointRecordHoldsResponse", Namespace = "http://briderio.com/", Order = 0)]
        public getSharePointRecordHoldsResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://briderio.com/")]
    public partial class getSharePointRecordHoldsResponseBody
    {
        /// <summary>
        /// The single string the service returns, or null when it is omitted.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getSharePointRecordHoldsResult;
    }

    public partial class getSharePointRecordHoldsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// The completion values from the proxy, with the string result expected at index 0.
        /// </summary>
        private object[] results;

        public getSharePointRecordHoldsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws for a failed or cancelled call before the array is read, with Error as
                // the inner exception.
                base.RaiseExceptionIfNecessary();
                // A null entry casts to null; a non-string entry throws InvalidCastException.
                return ((string)(this.results[0]));
            }
        }
    }
}
