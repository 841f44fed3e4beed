// Message contracts of the FrameworkInterop service's SaveProcessStatus operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class SaveProcessStatusRequest
    {
        /// <summary>
        /// IsWrapped is false, so no wrapper element is added. The Body object is written directly
        /// as the SOAP body's only child, under the element name SaveProcessStatus in the service's
        /// XML namespace. Changing Name or Namespace here changes what the server receives.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "SaveProcessStatus", Namespace = "http://tempuri.org/", Order = 0)]
        public SaveProcessStatusRequestBody Body;

        /// <summary>
        /// Leaves Body null, so a caller must assign it before the request is sent.
        /// </summary>
        public SaveProcessStatusRequest()
        {
        }

        public SaveProcessStatusRequest(SaveProcessStatusRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class SaveProcessStatusRequestBody
    {
        /// <summary>
        /// Order fixes the element sequence as userName, processID, status, queryString. With
        /// EmitDefaultValue false, a null userName is left out of the XML entirely rather than
        /// written as an empty or nil element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string userName;

        /// <summary>
        /// EmitDefaultValue keeps its default here, so processID is always written, even when it is
        /// 0.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order = 1)]
        public int processID;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string status;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string queryString;

        public SaveProcessStatusRequestBody()
        {
        }

        /// <summary>
        /// Copies the arguments as given, with no checks. Example: ("u", 7, null, "q") serializes
        /// as userName, processID 7 and queryString, and has no status element because status is
        /// null.
        /// </summary>
        public SaveProcessStatusRequestBody(string userName, int processID, string status, string queryString)
        {
            this.userName = userName;
            this.processID = processID;
            this.status = status;
            this.queryString = queryString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class SaveProcessStatusResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "SaveProcessStatusResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public SaveProcessStatusResponseBody Body;

        public SaveProcessStatusResponse()
        {
        }

        public SaveProcessStatusResponse(SaveProcessStatusResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class SaveProcessStatusResponseBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string SaveProcessStatusResult;

        public SaveProcessStatusResponseBody()
        {
        }

        public SaveProcessStatusResponseBody(string SaveProcessStatusResult)
        {
            this.SaveProcessStatusResult = SaveProcessStatusResult;
        }
    }

    public partial class SaveProcessStatusCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Holds the output values handed in at completion; only index 0 is ever read.
        /// </summary>
        private object[] results;

        public SaveProcessStatusCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws instead of returning if the call failed (Error is set) or was cancelled,
                // so check Error and Cancelled before reading Result.
                base.RaiseExceptionIfNecessary();
                // Returns null when the first slot is null; the cast throws if that slot holds a
                // non-string.
                return ((string)(this.results[0]));
            }
        }
    }
}
