// Message contracts of the CallSubProcess service's getIPCProcessesOnDemand operation, in the form the client
// proxy (ServiceSoapClient) sends and reads them (the request's body is in DesignerService.cs).
namespace SourceCode.WebDesigner.Designer.Events.CallSubProcess.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getIPCProcessesOnDemandRequest
    {
        /// <summary>
        /// Unwrapped, so the request body object is written directly as the getIPCProcessesOnDemand
        /// element in the tempuri.org namespace.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getIPCProcessesOnDemand", Namespace = "http://tempuri.org/", Order = 0)]
        public getIPCProcessesOnDemandRequestBody Body;

        /// <summary>
        /// Body stays null until the caller assigns it.
        /// </summary>
        public getIPCProcessesOnDemandRequest()
        {
        }

        public getIPCProcessesOnDemandRequest(getIPCProcessesOnDemandRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getIPCProcessesOnDemandResponse
    {
        /// <summary>
        /// As the only member, at Order 0, the getIPCProcessesOnDemandResponse element is the whole
        /// reply body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getIPCProcessesOnDemandResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public getIPCProcessesOnDemandResponseBody Body;

        public getIPCProcessesOnDemandResponse()
        {
        }

        public getIPCProcessesOnDemandResponse(getIPCProcessesOnDemandResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getIPCProcessesOnDemandResponseBody
    {
        /// <summary>
        /// Omitted from the XML when null (EmitDefaultValue false), and read back as null when the
        /// element is absent.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getIPCProcessesOnDemandResult;

        public getIPCProcessesOnDemandResponseBody()
        {
        }

        public getIPCProcessesOnDemandResponseBody(string getIPCProcessesOnDemandResult)
        {
            this.getIPCProcessesOnDemandResult = getIPCProcessesOnDemandResult;
        }
    }

    public partial class getIPCProcessesOnDemandCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Holds the outputs of the finished call as the proxy hands them over; only index 0 is
        /// read.
        /// </summary>
        private object[] results;

        public getIPCProcessesOnDemandCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            // Holds the array as given; it is not copied.
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Reading Result after a failed or cancelled call throws here instead of returning
                // a value.
                base.RaiseExceptionIfNecessary();
                // The cast gives null for a null entry and throws InvalidCastException for
                // anything that is not a string.
                return ((string)(this.results[0]));
            }
        }
    }
}
