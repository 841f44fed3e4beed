// Message contracts of the FrameworkInterop service's GetProcessRightsFromServer operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetProcessRightsFromServerRequest
    {
        /// <summary>
        /// The body goes straight into the SOAP body as the element GetProcessRightsFromServer,
        /// because the message is not wrapped.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetProcessRightsFromServer", Namespace = "http://tempuri.org/", Order = 0)]
        public GetProcessRightsFromServerRequestBody Body;

        public GetProcessRightsFromServerRequest()
        {
        }

        public GetProcessRightsFromServerRequest(GetProcessRightsFromServerRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetProcessRightsFromServerRequestBody
    {
        /// <summary>
        /// The four string members carry EmitDefaultValue false and Orders 0 to 3. Any of them left
        /// null is simply absent from the request, and the rest keep their relative order.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string processName;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string projectName;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string queryString;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string inputData;

        /// <summary>
        /// This bool has no EmitDefaultValue false, so it is always serialized. A false value is
        /// sent explicitly rather than omitted, and the server always sees an element at Order 4.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order = 4)]
        public bool getK2ProcessRights;

        public GetProcessRightsFromServerRequestBody()
        {
        }

        /// <summary>
        /// Parameters follow the wire order 0 to 4, but assignment is by name. Passing projectName
        /// and processName in swapped positions still compiles, since both are strings, and sends
        /// the values under the wrong elements.
        /// </summary>
        public GetProcessRightsFromServerRequestBody(string processName, string projectName, string queryString, string inputData, bool getK2ProcessRights)
        {
            this.processName = processName;
            this.projectName = projectName;
            this.queryString = queryString;
            this.inputData = inputData;
            this.getK2ProcessRights = getK2ProcessRights;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetProcessRightsFromServerResponse
    {
        /// <summary>
        /// The reply's body element must be named GetProcessRightsFromServerResponse in the
        /// contract namespace to bind to this member.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetProcessRightsFromServerResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetProcessRightsFromServerResponseBody Body;

        public GetProcessRightsFromServerResponse()
        {
        }

        public GetProcessRightsFromServerResponse(GetProcessRightsFromServerResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetProcessRightsFromServerResponseBody
    {
        /// <summary>
        /// This field stays null when the response omits the result element, because nothing
        /// overwrites the default.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetProcessRightsFromServerResult;

        public GetProcessRightsFromServerResponseBody()
        {
        }

        public GetProcessRightsFromServerResponseBody(string GetProcessRightsFromServerResult)
        {
            this.GetProcessRightsFromServerResult = GetProcessRightsFromServerResult;
        }
    }

    public partial class GetProcessRightsFromServerCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// The completion data is stored by reference, as given. The Result getter reads only its
        /// first slot.
        /// </summary>
        private object[] results;

        public GetProcessRightsFromServerCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // If the call failed or was cancelled, this throws: TargetInvocationException
                // carrying Error, or InvalidOperationException on cancellation. No result is
                // returned in either case.
                base.RaiseExceptionIfNecessary();
                // The single string output sits at index 0, and a null there comes back as null.
                return ((string)(this.results[0]));
            }
        }
    }
}
