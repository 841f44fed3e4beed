// Message contracts of the SharePoint service's getSharePointSiteAndRecordCentresEnvironmentFields operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.General.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSharePointSiteAndRecordCentresEnvironmentFieldsRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSharePointSiteAndRecordCentresEnvironmentFields", Namespace = "http://tempuri.org/", Order = 0)]
        public getSharePointSiteAndRecordCentresEnvironmentFieldsRequestBody Body;

        /// <summary>
        /// This creates a request with a null Body that is set later.
        /// </summary>
        public getSharePointSiteAndRecordCentresEnvironmentFieldsRequest()
        {
        }

        /// <summary>
        /// The body is assigned by reference, and null passes through.
        /// </summary>
        public getSharePointSiteAndRecordCentresEnvironmentFieldsRequest(getSharePointSiteAndRecordCentresEnvironmentFieldsRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getSharePointSiteAndRecordCentresEnvironmentFieldsRequestBody
    {
        /// <summary>
        /// Unlike the other request bodies here, these member names start with a capital letter,
        /// and the serialized element names follow that casing exactly. CurrentEnvironment is
        /// first; a null value is omitted.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string CurrentEnvironment;

        /// <summary>
        /// ConnectionString is sent as the second element. When null, EmitDefaultValue false keeps
        /// it out of the message.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string ConnectionString;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getSharePointSiteAndRecordCentresEnvironmentFieldsResponse
    {
        /// <summary>
        /// This is deserialized from the reply element
        /// getSharePointSiteAndRecordCentresEnvironmentFieldsResponse.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getSharePointSiteAndRecordCentresEnvironmentFieldsResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public getSharePointSiteAndRecordCentresEnvironmentFieldsResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getSharePointSiteAndRecordCentresEnvironmentFieldsResponseBody
    {
        /// <summary>
        /// This holds the reply's single string, or null if the element is absent.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getSharePointSiteAndRecordCentresEnvironmentFieldsResult;
    }

    public partial class getSharePointSiteAndRecordCentresEnvironmentFieldsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// These are the completion values of the asynchronous call; only index 0 is read.
        /// </summary>
        private object[] results;

        public getSharePointSiteAndRecordCentresEnvironmentFieldsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            // The array is stored without checks; the base class keeps the exception, cancellation
            // flag and user state.
            this.results = results;
        }

        public string Result
        {
            get
            {
                // If the call failed or was cancelled, this throws here, so a caller never
                // receives a result from an unsuccessful call.
                base.RaiseExceptionIfNecessary();
                // Element 0 is cast to string.
                return ((string)(this.results[0]));
            }
        }
    }
}
