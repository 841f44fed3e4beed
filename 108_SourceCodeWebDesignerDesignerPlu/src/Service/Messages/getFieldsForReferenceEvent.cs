// Message contracts of the SharePoint service's getFieldsForReferenceEvent operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.General.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getFieldsForReferenceEventRequest
    {
        /// <summary>
        /// The operation element is this member itself, since IsWrapped false adds no wrapper; it
        /// is the request's only body part, at Order 0.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getFieldsForReferenceEvent", Namespace = "http://tempuri.org/", Order = 0)]
        public getFieldsForReferenceEventRequestBody Body;

        public getFieldsForReferenceEventRequest()
        {
        }

        /// <summary>
        /// Wraps an already built body; no copy is taken.
        /// </summary>
        public getFieldsForReferenceEventRequest(getFieldsForReferenceEventRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getFieldsForReferenceEventRequestBody
    {
        /// <summary>
        /// Sent as listUrl, list, contentType, in that order. EmitDefaultValue false leaves out
        /// null members; for example, contentType null sends just listUrl and list.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string listUrl;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string list;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string contentType;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getFieldsForReferenceEventResponse
    {
        /// <summary>
        /// Filled by deserialization when the reply arrives.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getFieldsForReferenceEventResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public getFieldsForReferenceEventResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getFieldsForReferenceEventResponseBody
    {
        /// <summary>
        /// The service returns a single string here; null means the element was missing.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getFieldsForReferenceEventResult;
    }

    public partial class getFieldsForReferenceEventCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// The async call's return values; index 0 holds this operation's result.
        /// </summary>
        private object[] results;

        /// <summary>
        /// The exception, cancelled and userState arguments go to AsyncCompletedEventArgs, which
        /// exposes them as Error, Cancelled and UserState.
        /// </summary>
        public getFieldsForReferenceEventCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws if Error is set or Cancelled is true, so handlers should test those
                // first; otherwise the first result is cast to string.
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
