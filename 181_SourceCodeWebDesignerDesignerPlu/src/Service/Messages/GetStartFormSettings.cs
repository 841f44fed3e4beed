// Message contracts of the Forms service's GetStartFormSettings operation, in the form the client
// proxy (FormsWebServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetStartFormSettingsRequest
    {
        /// <summary>
        /// Unwrapped contract: this member is the body element GetStartFormSettings in the
        /// tempuri.org namespace.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetStartFormSettings", Namespace = "http://tempuri.org/", Order = 0)]
        public GetStartFormSettingsRequestBody Body;

        /// <summary>
        /// Body stays null with this constructor.
        /// </summary>
        public GetStartFormSettingsRequest()
        {
        }

        public GetStartFormSettingsRequest(GetStartFormSettingsRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetStartFormSettingsRequestBody
    {
        /// <summary>
        /// The field names set the element names, so all three go out in lower camel case as
        /// workflowName, formGuid and connectionString. Renaming a field renames its element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string workflowName;

        /// <summary>
        /// formGuid is a string, so no GUID parsing happens here. Null is omitted because
        /// EmitDefaultValue is false.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string formGuid;

        /// <summary>
        /// Order 2 makes connectionString the last element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string connectionString;

        public GetStartFormSettingsRequestBody()
        {
        }

        /// <summary>
        /// The argument order matches Order 0 to 2. Since all three are strings, a mix-up is not
        /// caught at compile time.
        /// </summary>
        public GetStartFormSettingsRequestBody(string workflowName, string formGuid, string connectionString)
        {
            this.workflowName = workflowName;
            this.formGuid = formGuid;
            this.connectionString = connectionString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetStartFormSettingsResponse
    {
        /// <summary>
        /// The reply is read from the GetStartFormSettingsResponse element.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetStartFormSettingsResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetStartFormSettingsResponseBody Body;

        public GetStartFormSettingsResponse()
        {
        }

        public GetStartFormSettingsResponse(GetStartFormSettingsResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetStartFormSettingsResponseBody
    {
        /// <summary>
        /// A single string result, dropped from the XML when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetStartFormSettingsResult;

        public GetStartFormSettingsResponseBody()
        {
        }

        public GetStartFormSettingsResponseBody(string GetStartFormSettingsResult)
        {
            this.GetStartFormSettingsResult = GetStartFormSettingsResult;
        }
    }

    public partial class GetStartFormSettingsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Outputs of the async call. Only index 0 is read.
        /// </summary>
        private object[] results;

        public GetStartFormSettingsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws a TargetInvocationException wrapping Error, or an
                // InvalidOperationException if Cancelled, before results is read.
                base.RaiseExceptionIfNecessary();
                // A null slot gives null, and any non-string throws InvalidCastException.
                return ((string)(this.results[0]));
            }
        }
    }
}
