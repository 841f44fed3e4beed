// Message contracts of the CallSubProcess service's getIPCProcessFields operation, in the form the client
// proxy (ServiceSoapClient) sends and reads them (the request's body is in DesignerService.cs).
namespace SourceCode.WebDesigner.Designer.Events.CallSubProcess.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getIPCProcessFieldsRequest
    {
        /// <summary>
        /// With IsWrapped false the message adds no wrapper element of its own, so this member's
        /// Name and Namespace name the body's root element directly.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getIPCProcessFields", Namespace = "http://tempuri.org/", Order = 0)]
        public getIPCProcessFieldsRequestBody Body;

        /// <summary>
        /// The parameterless constructor lets the serializer create the message first and fill Body
        /// afterwards.
        /// </summary>
        public getIPCProcessFieldsRequest()
        {
        }

        public getIPCProcessFieldsRequest(getIPCProcessFieldsRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getIPCProcessFieldsResponse
    {
        /// <summary>
        /// Likewise, the response body is read from a root element named
        /// getIPCProcessFieldsResponse in the same namespace.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getIPCProcessFieldsResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public getIPCProcessFieldsResponseBody Body;

        public getIPCProcessFieldsResponse()
        {
        }

        public getIPCProcessFieldsResponse(getIPCProcessFieldsResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getIPCProcessFieldsResponseBody
    {
        /// <summary>
        /// EmitDefaultValue false leaves the result element out when the string is null, and a
        /// missing element reads back as null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getIPCProcessFieldsResult;

        public getIPCProcessFieldsResponseBody()
        {
        }

        public getIPCProcessFieldsResponseBody(string getIPCProcessFieldsResult)
        {
            this.getIPCProcessFieldsResult = getIPCProcessFieldsResult;
        }
    }

    public partial class getIPCProcessFieldsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Holds the operation's outputs in order; this operation's single string result sits at
        /// index 0.
        /// </summary>
        private object[] results;

        public getIPCProcessFieldsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // If the call failed, this throws a TargetInvocationException wrapping Error. If
                // it was cancelled, it throws an InvalidOperationException. So Result only returns
                // a value after a successful call.
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
