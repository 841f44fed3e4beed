// Message contracts of the FrameworkInterop service's SaveProcessXmlNoUserName operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class SaveProcessXmlNoUserNameRequest
    {
        /// <summary>
        /// The root element of the unwrapped SOAP body is SaveProcessXmlNoUserName, with "Xml" in
        /// mixed case, unlike the SaveProcessXML operation.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "SaveProcessXmlNoUserName", Namespace = "http://tempuri.org/", Order = 0)]
        public SaveProcessXmlNoUserNameRequestBody Body;

        public SaveProcessXmlNoUserNameRequest()
        {
        }

        public SaveProcessXmlNoUserNameRequest(SaveProcessXmlNoUserNameRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class SaveProcessXmlNoUserNameRequestBody
    {
        /// <summary>
        /// Always emitted, including 0, because EmitDefaultValue stays true.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order = 0)]
        public int processId;

        /// <summary>
        /// Compared with SaveProcessXMLRequestBody, there is no inputData or Status here, so
        /// processXml moves up to Order 2 and QueryString to Order 3.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string processName;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string processXml;

        /// <summary>
        /// Null strings in this body are omitted from the XML rather than sent as empty elements.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string QueryString;

        public SaveProcessXmlNoUserNameRequestBody()
        {
        }

        /// <summary>
        /// Copies the four arguments without checks. Example: (3, null, "&lt;x/&gt;", "q") sends
        /// processId 3, processXml and QueryString, with no processName element.
        /// </summary>
        public SaveProcessXmlNoUserNameRequestBody(int processId, string processName, string processXml, string QueryString)
        {
            this.processId = processId;
            this.processName = processName;
            this.processXml = processXml;
            this.QueryString = QueryString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class SaveProcessXmlNoUserNameResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "SaveProcessXmlNoUserNameResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public SaveProcessXmlNoUserNameResponseBody Body;

        public SaveProcessXmlNoUserNameResponse()
        {
        }

        public SaveProcessXmlNoUserNameResponse(SaveProcessXmlNoUserNameResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class SaveProcessXmlNoUserNameResponseBody
    {
        /// <summary>
        /// Left null if the response omits the result element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string SaveProcessXmlNoUserNameResult;

        public SaveProcessXmlNoUserNameResponseBody()
        {
        }

        public SaveProcessXmlNoUserNameResponseBody(string SaveProcessXmlNoUserNameResult)
        {
            this.SaveProcessXmlNoUserNameResult = SaveProcessXmlNoUserNameResult;
        }
    }

    public partial class SaveProcessXmlNoUserNameCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Values handed in at completion; only the first is used.
        /// </summary>
        private object[] results;

        public SaveProcessXmlNoUserNameCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Raises the stored error, or a cancellation exception, before any result is read,
                // so a failed call never yields a value here.
                base.RaiseExceptionIfNecessary();
                // Returns null for a null first slot; an empty array throws
                // IndexOutOfRangeException.
                return ((string)(this.results[0]));
            }
        }
    }
}
