// Message contracts of the FrameworkInterop service's SaveStartRights operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class SaveStartRightsRequest
    {
        /// <summary>
        /// No wrapper is added, so SaveStartRights itself is the SOAP body's root element and must
        /// keep this name and namespace.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "SaveStartRights", Namespace = "http://tempuri.org/", Order = 0)]
        public SaveStartRightsRequestBody Body;

        public SaveStartRightsRequest()
        {
        }

        public SaveStartRightsRequest(SaveStartRightsRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class SaveStartRightsRequestBody
    {
        /// <summary>
        /// Every member of this body is a string with EmitDefaultValue false. A body whose fields
        /// are all null therefore serializes to an empty SaveStartRights element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string processName;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string inputData;

        /// <summary>
        /// startRights sits at Order 2, between inputData and QueryString, so it is written in that
        /// position when present.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string startRights;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string QueryString;

        public SaveStartRightsRequestBody()
        {
        }

        /// <summary>
        /// Stores the arguments as given. Example: ("p", null, "r", null) sends only processName
        /// and startRights.
        /// </summary>
        public SaveStartRightsRequestBody(string processName, string inputData, string startRights, string QueryString)
        {
            this.processName = processName;
            this.inputData = inputData;
            this.startRights = startRights;
            this.QueryString = QueryString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class SaveStartRightsResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "SaveStartRightsResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public SaveStartRightsResponseBody Body;

        public SaveStartRightsResponse()
        {
        }

        public SaveStartRightsResponse(SaveStartRightsResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class SaveStartRightsResponseBody
    {
        /// <summary>
        /// Null when the response has no result element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string SaveStartRightsResult;

        public SaveStartRightsResponseBody()
        {
        }

        public SaveStartRightsResponseBody(string SaveStartRightsResult)
        {
            this.SaveStartRightsResult = SaveStartRightsResult;
        }
    }

    public partial class SaveStartRightsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Only index 0 of this array is read.
        /// </summary>
        private object[] results;

        public SaveStartRightsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // For a failed call this rethrows Error, wrapped by the base class; for a
                // cancelled call it throws instead of returning.
                base.RaiseExceptionIfNecessary();
                // The cast passes null through and throws for any non-string value in the first
                // slot.
                return ((string)(this.results[0]));
            }
        }
    }
}
