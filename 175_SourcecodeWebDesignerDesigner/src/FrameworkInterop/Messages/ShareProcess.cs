// Message contracts of the FrameworkInterop service's ShareProcess operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class ShareProcessRequest
    {
        /// <summary>
        /// Unwrapped message whose root body element is ShareProcess in the service namespace.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "ShareProcess", Namespace = "http://tempuri.org/", Order = 0)]
        public ShareProcessRequestBody Body;

        public ShareProcessRequest()
        {
        }

        public ShareProcessRequest(ShareProcessRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class ShareProcessRequestBody
    {
        /// <summary>
        /// processId is always written, even 0, since EmitDefaultValue is not disabled for it.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order = 0)]
        public int processId;

        /// <summary>
        /// The string members follow in Orders 1 to 4: xml, QueryString, shareContext, userName.
        /// userName comes last here, whereas SaveProcessStatus sends it first.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string xml;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string QueryString;

        /// <summary>
        /// Omitted from the XML when null, like every other string member in this body.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string shareContext;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 4)]
        public string userName;

        public ShareProcessRequestBody()
        {
        }

        /// <summary>
        /// Assigns each argument unchanged. Example: (5, "&lt;x/&gt;", null, "c", "u") emits
        /// processId 5, xml, shareContext and userName, and no QueryString.
        /// </summary>
        public ShareProcessRequestBody(int processId, string xml, string QueryString, string shareContext, string userName)
        {
            this.processId = processId;
            this.xml = xml;
            this.QueryString = QueryString;
            this.shareContext = shareContext;
            this.userName = userName;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class ShareProcessResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "ShareProcessResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public ShareProcessResponseBody Body;

        public ShareProcessResponse()
        {
        }

        public ShareProcessResponse(ShareProcessResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class ShareProcessResponseBody
    {
        /// <summary>
        /// Null when the response does not include the result element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string ShareProcessResult;

        public ShareProcessResponseBody()
        {
        }

        public ShareProcessResponseBody(string ShareProcessResult)
        {
            this.ShareProcessResult = ShareProcessResult;
        }
    }

    public partial class ShareProcessCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Holds the completion values; only index 0 is read.
        /// </summary>
        private object[] results;

        public ShareProcessCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws when the call errored or was cancelled, so Result is usable only after a
                // successful completion.
                base.RaiseExceptionIfNecessary();
                // A null first slot yields null; an empty array throws IndexOutOfRangeException.
                return ((string)(this.results[0]));
            }
        }
    }
}
