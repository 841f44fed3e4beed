// Message contracts of the FrameworkInterop service's GetProcessStatus operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetProcessStatusRequest
    {
        /// <summary>
        /// The unwrapped message puts the GetProcessStatus element directly in the SOAP body, named
        /// by this attribute.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetProcessStatus", Namespace = "http://tempuri.org/", Order = 0)]
        public GetProcessStatusRequestBody Body;

        public GetProcessStatusRequest()
        {
        }

        public GetProcessStatusRequest(GetProcessStatusRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetProcessStatusRequestBody
    {
        /// <summary>
        /// A null ProcessIds is omitted from the request because EmitDefaultValue is false. A
        /// non-null one is serialized first, at Order 0.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public ArrayOfInt ProcessIds;

        /// <summary>
        /// QueryString follows ProcessIds at Order 1. Reading expects that order, so changing Order
        /// values changes the wire format.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string QueryString;

        public GetProcessStatusRequestBody()
        {
        }

        /// <summary>
        /// The constructor stores the given ProcessIds reference, so later changes to that object
        /// before sending are reflected in the request.
        /// </summary>
        public GetProcessStatusRequestBody(ArrayOfInt ProcessIds, string QueryString)
        {
            this.ProcessIds = ProcessIds;
            this.QueryString = QueryString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetProcessStatusResponse
    {
        /// <summary>
        /// The response body binds only to an element named GetProcessStatusResponse in the
        /// contract namespace.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetProcessStatusResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetProcessStatusResponseBody Body;

        public GetProcessStatusResponse()
        {
        }

        public GetProcessStatusResponse(GetProcessStatusResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetProcessStatusResponseBody
    {
        /// <summary>
        /// The result string is left null when the reply lacks the element, since absent members
        /// keep their default.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetProcessStatusResult;

        public GetProcessStatusResponseBody()
        {
        }

        public GetProcessStatusResponseBody(string GetProcessStatusResult)
        {
            this.GetProcessStatusResult = GetProcessStatusResult;
        }
    }

    public partial class GetProcessStatusCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// Only the results array is kept here. Error, Cancelled and UserState come from the base
        /// AsyncCompletedEventArgs.
        /// </summary>
        public GetProcessStatusCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Cancellation throws InvalidOperationException and failure throws
                // TargetInvocationException wrapping Error, so callers must expect exceptions from
                // this getter.
                base.RaiseExceptionIfNecessary();
                // The lone string output is taken from slot 0, and null is returned unchanged.
                return ((string)(this.results[0]));
            }
        }
    }
}
