// Message contracts of the Forms service's GetActivityFormsUserTaskSettings operation, in the form the client
// proxy (FormsWebServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetActivityFormsUserTaskSettingsRequest
    {
        /// <summary>
        /// With IsWrapped false, the body element named after the operation is written straight
        /// into the SOAP body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetActivityFormsUserTaskSettings", Namespace = "http://tempuri.org/", Order = 0)]
        public GetActivityFormsUserTaskSettingsRequestBody Body;

        /// <summary>
        /// Body is null until assigned.
        /// </summary>
        public GetActivityFormsUserTaskSettingsRequest()
        {
        }

        public GetActivityFormsUserTaskSettingsRequest(GetActivityFormsUserTaskSettingsRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetActivityFormsUserTaskSettingsRequestBody
    {
        /// <summary>
        /// Null members are omitted from the XML. The Order values send workflowName, activityName,
        /// formGuid and connectionString in that sequence.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string workflowName;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string activityName;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string formGuid;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string connectionString;

        public GetActivityFormsUserTaskSettingsRequestBody()
        {
        }

        /// <summary>
        /// Arguments match the fields in Order sequence: workflow name, activity name, form GUID,
        /// then connection string.
        /// </summary>
        public GetActivityFormsUserTaskSettingsRequestBody(string workflowName, string activityName, string formGuid, string connectionString)
        {
            this.workflowName = workflowName;
            this.activityName = activityName;
            this.formGuid = formGuid;
            this.connectionString = connectionString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetActivityFormsUserTaskSettingsResponse
    {
        /// <summary>
        /// Response element named after the operation plus "Response".
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetActivityFormsUserTaskSettingsResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetActivityFormsUserTaskSettingsResponseBody Body;

        public GetActivityFormsUserTaskSettingsResponse()
        {
        }

        public GetActivityFormsUserTaskSettingsResponse(GetActivityFormsUserTaskSettingsResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetActivityFormsUserTaskSettingsResponseBody
    {
        /// <summary>
        /// A response without this element leaves the field null, because null results are not
        /// written and absent members keep their default.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetActivityFormsUserTaskSettingsResult;

        public GetActivityFormsUserTaskSettingsResponseBody()
        {
        }

        public GetActivityFormsUserTaskSettingsResponseBody(string GetActivityFormsUserTaskSettingsResult)
        {
            this.GetActivityFormsUserTaskSettingsResult = GetActivityFormsUserTaskSettingsResult;
        }
    }

    public partial class GetActivityFormsUserTaskSettingsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// The completed call's return values; only the first slot is used.
        /// </summary>
        private object[] results;

        /// <summary>
        /// Error, cancellation flag and user state pass to the base class and are checked on every
        /// read of Result.
        /// </summary>
        public GetActivityFormsUserTaskSettingsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws InvalidOperationException when the call was cancelled, and
                // TargetInvocationException wrapping Error when it failed.
                base.RaiseExceptionIfNecessary();
                // Casts slot 0 to string; a value of another type there throws
                // InvalidCastException.
                return ((string)(this.results[0]));
            }
        }
    }
}
