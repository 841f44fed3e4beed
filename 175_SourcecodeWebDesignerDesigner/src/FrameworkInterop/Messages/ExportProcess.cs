// Message contracts of the FrameworkInterop service's ExportProcess operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class ExportProcessRequest
    {
        /// <summary>
        /// The same fields as the deploy request, but serialized under the distinct unwrapped
        /// element name ExportProcess, which decides which operation the service matches.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "ExportProcess", Namespace = "http://tempuri.org/", Order = 0)]
        public ExportProcessRequestBody Body;

        public ExportProcessRequest()
        {
        }

        public ExportProcessRequest(ExportProcessRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class ExportProcessRequestBody
    {
        /// <summary>
        /// Always written, with 0 included. Order 0 places it first.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order = 0)]
        public int processId;

        /// <summary>
        /// Second by Order 1. It is dropped when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string inputData;

        /// <summary>
        /// Third by Order 2. It is not emitted when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string processXml;

        /// <summary>
        /// Fourth and last by Order 3. It is omitted when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string QueryString;

        public ExportProcessRequestBody()
        {
        }

        /// <summary>
        /// Example: (4, null, null, "q") serializes only processId 4 and QueryString "q". The two
        /// null strings are skipped.
        /// </summary>
        public ExportProcessRequestBody(int processId, string inputData, string processXml, string QueryString)
        {
            this.processId = processId;
            this.inputData = inputData;
            this.processXml = processXml;
            this.QueryString = QueryString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class ExportProcessResponse
    {
        /// <summary>
        /// Expects the reply body as the unwrapped element ExportProcessResponse.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "ExportProcessResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public ExportProcessResponseBody Body;

        public ExportProcessResponse()
        {
        }

        public ExportProcessResponse(ExportProcessResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class ExportProcessResponseBody
    {
        /// <summary>
        /// The exported result string. It is null when the reply omits the element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string ExportProcessResult;

        public ExportProcessResponseBody()
        {
        }

        public ExportProcessResponseBody(string ExportProcessResult)
        {
            this.ExportProcessResult = ExportProcessResult;
        }
    }

    public partial class ExportProcessCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Call outputs, kept by reference. Result reads slot 0.
        /// </summary>
        private object[] results;

        public ExportProcessCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws before returning if the call failed or was cancelled.
                base.RaiseExceptionIfNecessary();
                // A non-string first output makes this cast throw, and a null one returns null.
                return ((string)(this.results[0]));
            }
        }
    }
}
