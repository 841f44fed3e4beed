// Message contracts of the CallSubProcess service's getIPCProcesses operation, in the form the client
// proxy (ServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.Designer.Events.CallSubProcess.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getIPCProcessesRequest
    {
        /// <summary>
        /// This is the only body part and has no wrapper element, so the SOAP body's child is the
        /// getIPCProcesses element in the tempuri.org namespace.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getIPCProcesses", Namespace = "http://tempuri.org/", Order = 0)]
        public getIPCProcessesRequestBody Body;

        public getIPCProcessesRequest()
        {
        }

        /// <summary>
        /// Keeps a reference to the given body, so changing that object afterwards changes the
        /// request.
        /// </summary>
        public getIPCProcessesRequest(getIPCProcessesRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getIPCProcessesRequestBody
    {
        /// <summary>
        /// The operation's one argument; with EmitDefaultValue false, a null connection string is
        /// left out of the request instead of being sent as a nil element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string hostserverConnectionString;

        public getIPCProcessesRequestBody()
        {
        }

        /// <summary>
        /// Sets the connection string that the service is called with.
        /// </summary>
        public getIPCProcessesRequestBody(string hostserverConnectionString)
        {
            this.hostserverConnectionString = hostserverConnectionString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getIPCProcessesResponse
    {
        /// <summary>
        /// Read from the getIPCProcessesResponse element of the reply body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getIPCProcessesResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public getIPCProcessesResponseBody Body;

        public getIPCProcessesResponse()
        {
        }

        public getIPCProcessesResponse(getIPCProcessesResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getIPCProcessesResponseBody
    {
        /// <summary>
        /// A null result is not written, and a reply that lacks the element leaves this field null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getIPCProcessesResult;

        public getIPCProcessesResponseBody()
        {
        }

        public getIPCProcessesResponseBody(string getIPCProcessesResult)
        {
            this.getIPCProcessesResult = getIPCProcessesResult;
        }
    }

    public partial class getIPCProcessesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// Passes the error, cancel flag and caller's state to the base, which Result checks before
        /// it reads results.
        /// </summary>
        public getIPCProcessesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // After a failed call this throws a TargetInvocationException holding the error;
                // after a cancelled one it throws an InvalidOperationException.
                base.RaiseExceptionIfNecessary();
                // Index 0 holds the operation's return value, and a null entry gives null.
                return ((string)(this.results[0]));
            }
        }
    }
}
