// Message contracts of the FrameworkInterop service's SaveProcessXML operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class SaveProcessXMLRequest
    {
        /// <summary>
        /// Unwrapped contract: the SOAP body's root element is SaveProcessXML (all capitals), which
        /// differs from the SaveProcessXmlNoUserName operation's spelling.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "SaveProcessXML", Namespace = "http://tempuri.org/", Order = 0)]
        public SaveProcessXMLRequestBody Body;

        public SaveProcessXMLRequest()
        {
        }

        public SaveProcessXMLRequest(SaveProcessXMLRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class SaveProcessXMLRequestBody
    {
        /// <summary>
        /// processId is always serialized, even when 0, because EmitDefaultValue is not turned off
        /// for it.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order = 0)]
        public int processId;

        /// <summary>
        /// The strings follow in Orders 1 to 5: processName, inputData, processXml, QueryString,
        /// Status. Any of them that is null is dropped from the message.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string processName;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string inputData;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string processXml;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 4)]
        public string QueryString;

        /// <summary>
        /// Status is last in the sequence, so it is written after QueryString when present.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 5)]
        public string Status;

        public SaveProcessXMLRequestBody()
        {
        }

        /// <summary>
        /// Stores every argument as is. Example: (12, "p", null, "&lt;x/&gt;", "q", null) emits
        /// processId 12, processName, processXml and QueryString; inputData and Status are absent.
        /// </summary>
        public SaveProcessXMLRequestBody(int processId, string processName, string inputData, string processXml, string QueryString, string Status)
        {
            this.processId = processId;
            this.processName = processName;
            this.inputData = inputData;
            this.processXml = processXml;
            this.QueryString = QueryString;
            this.Status = Status;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class SaveProcessXMLResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "SaveProcessXMLResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public SaveProcessXMLResponseBody Body;

        public SaveProcessXMLResponse()
        {
        }

        public SaveProcessXMLResponse(SaveProcessXMLResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class SaveProcessXMLResponseBody
    {
        /// <summary>
        /// Holds whatever string the response returns; it is null when the element is absent.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string SaveProcessXMLResult;

        public SaveProcessXMLResponseBody()
        {
        }

        public SaveProcessXMLResponseBody(string SaveProcessXMLResult)
        {
            this.SaveProcessXMLResult = SaveProcessXMLResult;
        }
    }

    public partial class SaveProcessXMLCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Completion values, of which only index 0 is read by Result.
        /// </summary>
        private object[] results;

        public SaveProcessXMLCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws for an errored or cancelled completion, so Result yields a value only
                // after a successful call.
                base.RaiseExceptionIfNecessary();
                // Casts the first slot to string; a null slot gives a null Result.
                return ((string)(this.results[0]));
            }
        }
    }
}
