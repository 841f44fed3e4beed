// Message contracts of the FrameworkInterop service's StartApprovalProcess operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class StartApprovalProcessRequest
    {
        /// <summary>
        /// The body's root element is StartApprovalProcess, written directly into the SOAP body
        /// because IsWrapped is false.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "StartApprovalProcess", Namespace = "http://tempuri.org/", Order = 0)]
        public StartApprovalProcessRequestBody Body;

        public StartApprovalProcessRequest()
        {
        }

        public StartApprovalProcessRequest(StartApprovalProcessRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class StartApprovalProcessRequestBody
    {
        /// <summary>
        /// processId is written first and always, including the value 0.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order = 0)]
        public int processId;

        /// <summary>
        /// inputData, processXml, queryString, approvalComments and serviceUrl follow in Orders 1
        /// to 5, and each is dropped from the XML when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string inputData;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string processXml;

        /// <summary>
        /// The wire name is lower-case queryString here, unlike QueryString in SaveProcessXML and
        /// ShareProcess; the element names must match exactly.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string queryString;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 4)]
        public string approvalComments;

        /// <summary>
        /// serviceUrl is sent as plain string data and is the last element in the body.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 5)]
        public string serviceUrl;

        public StartApprovalProcessRequestBody()
        {
        }

        /// <summary>
        /// Copies all six arguments without validation. Example: (9, null, "&lt;x/&gt;", "q", null,
        /// "s") sends processId 9, processXml, queryString and serviceUrl; inputData and
        /// approvalComments are absent.
        /// </summary>
        public StartApprovalProcessRequestBody(int processId, string inputData, string processXml, string queryString, string approvalComments, string serviceUrl)
        {
            this.processId = processId;
            this.inputData = inputData;
            this.processXml = processXml;
            this.queryString = queryString;
            this.approvalComments = approvalComments;
            this.serviceUrl = serviceUrl;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class StartApprovalProcessResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "StartApprovalProcessResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public StartApprovalProcessResponseBody Body;

        public StartApprovalProcessResponse()
        {
        }

        public StartApprovalProcessResponse(StartApprovalProcessResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class StartApprovalProcessResponseBody
    {
        /// <summary>
        /// Null when the response omits this element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string StartApprovalProcessResult;

        public StartApprovalProcessResponseBody()
        {
        }

        public StartApprovalProcessResponseBody(string StartApprovalProcessResult)
        {
            this.StartApprovalProcessResult = StartApprovalProcessResult;
        }
    }

    public partial class StartApprovalProcessCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Only the first slot is read.
        /// </summary>
        private object[] results;

        public StartApprovalProcessCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws for an errored or cancelled completion before the array is accessed, so
                // Result cannot be read after a failure.
                base.RaiseExceptionIfNecessary();
                // Gives null when the first slot is null; any non-string there makes the cast
                // throw.
                return ((string)(this.results[0]));
            }
        }
    }
}
