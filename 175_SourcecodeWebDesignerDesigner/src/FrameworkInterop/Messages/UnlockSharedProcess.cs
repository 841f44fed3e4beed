// Message contracts of the FrameworkInterop service's UnlockSharedProcess operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class UnlockSharedProcessRequest
    {
        /// <summary>
        /// Unwrapped contract: UnlockSharedProcess is the root element of the SOAP body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "UnlockSharedProcess", Namespace = "http://tempuri.org/", Order = 0)]
        public UnlockSharedProcessRequestBody Body;

        public UnlockSharedProcessRequest()
        {
        }

        public UnlockSharedProcessRequest(UnlockSharedProcessRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class UnlockSharedProcessRequestBody
    {
        /// <summary>
        /// processID (capital ID) is always sent, including 0, and comes before queryString.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order = 0)]
        public int processID;

        /// <summary>
        /// Omitted from the message when null, leaving processID as the body's only element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string queryString;

        public UnlockSharedProcessRequestBody()
        {
        }

        /// <summary>
        /// Example: (4, null) produces a body holding just processID 4.
        /// </summary>
        public UnlockSharedProcessRequestBody(int processID, string queryString)
        {
            this.processID = processID;
            this.queryString = queryString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class UnlockSharedProcessResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "UnlockSharedProcessResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public UnlockSharedProcessResponseBody Body;

        public UnlockSharedProcessResponse()
        {
        }

        public UnlockSharedProcessResponse(UnlockSharedProcessResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class UnlockSharedProcessResponseBody
    {
        /// <summary>
        /// Null when the response has no result element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string UnlockSharedProcessResult;

        public UnlockSharedProcessResponseBody()
        {
        }

        public UnlockSharedProcessResponseBody(string UnlockSharedProcessResult)
        {
            this.UnlockSharedProcessResult = UnlockSharedProcessResult;
        }
    }

    public partial class UnlockSharedProcessCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Completion values; only index 0 is used.
        /// </summary>
        private object[] results;

        public UnlockSharedProcessCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Rethrows a stored error or throws on cancellation before any result is returned.
                base.RaiseExceptionIfNecessary();
                // Null passes through the cast; an empty array throws IndexOutOfRangeException.
                return ((string)(this.results[0]));
            }
        }
    }
}
