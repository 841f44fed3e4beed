// Message contracts of the CallSubProcess service's getIPCProcessFieldsOnDemand operation, in the form the client
// proxy (ServiceSoapClient) sends and reads them (the request's body is in DesignerService.cs).
namespace SourceCode.WebDesigner.Designer.Events.CallSubProcess.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getIPCProcessFieldsOnDemandRequest
    {
        /// <summary>
        /// IsWrapped is false, so no wrapper element is added and this body is the SOAP body's only
        /// child: the getIPCProcessFieldsOnDemand element in the tempuri.org namespace, which the
        /// service must match.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getIPCProcessFieldsOnDemand", Namespace = "http://tempuri.org/", Order = 0)]
        public getIPCProcessFieldsOnDemandRequestBody Body;

        /// <summary>
        /// Leaves Body null, so the caller must set it before the request is sent.
        /// </summary>
        public getIPCProcessFieldsOnDemandRequest()
        {
        }

        public getIPCProcessFieldsOnDemandRequest(getIPCProcessFieldsOnDemandRequestBody Body)
        {
            // Stores the given body object itself, not a copy.
            this.Body = Body;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getIPCProcessFieldsOnDemandResponse
    {
        /// <summary>
        /// The reply's only body part: the getIPCProcessFieldsOnDemandResponse element is read into
        /// Body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getIPCProcessFieldsOnDemandResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public getIPCProcessFieldsOnDemandResponseBody Body;

        public getIPCProcessFieldsOnDemandResponse()
        {
        }

        public getIPCProcessFieldsOnDemandResponse(getIPCProcessFieldsOnDemandResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getIPCProcessFieldsOnDemandResponseBody
    {
        /// <summary>
        /// With EmitDefaultValue false, a null result is left out of the XML instead of being
        /// written, and a reply without the element leaves the field null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getIPCProcessFieldsOnDemandResult;

        public getIPCProcessFieldsOnDemandResponseBody()
        {
        }

        public getIPCProcessFieldsOnDemandResponseBody(string getIPCProcessFieldsOnDemandResult)
        {
            this.getIPCProcessFieldsOnDemandResult = getIPCProcessFieldsOnDemandResult;
        }
    }

    public partial class getIPCProcessFieldsOnDemandCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        public getIPCProcessFieldsOnDemandCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws when the asynchronous call failed (the error wrapped in a
                // TargetInvocationException) or was cancelled, so a value is only returned from a
                // call that completed.
                base.RaiseExceptionIfNecessary();
                // The proxy puts the operation's string at index 0 of results.
                return ((string)(this.results[0]));
            }
        }
    }
}
