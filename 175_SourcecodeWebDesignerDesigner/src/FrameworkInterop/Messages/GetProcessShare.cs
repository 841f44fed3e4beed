// Message contracts of the FrameworkInterop service's GetProcessShare operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetProcessShareRequest
    {
        /// <summary>
        /// With IsWrapped false, the GetProcessShare element is the body's direct child, and its
        /// name comes from this attribute, not from the type.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetProcessShare", Namespace = "http://tempuri.org/", Order = 0)]
        public GetProcessShareRequestBody Body;

        public GetProcessShareRequest()
        {
        }

        public GetProcessShareRequest(GetProcessShareRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetProcessShareRequestBody
    {
        /// <summary>
        /// The int has no EmitDefaultValue false, so it is always written. For example, processId 0
        /// goes out as a literal 0 element, not an absent one.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order = 0)]
        public int processId;

        /// <summary>
        /// Wire element names are the field names exactly as spelled, because no Name is set.
        /// QueryString and InputData are capitalised while shareContext is not, and renaming either
        /// changes the XML the server receives.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string QueryString;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string InputData;

        /// <summary>
        /// A null shareContext is dropped from the message. When present, it follows InputData at
        /// Order 3.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string shareContext;

        public GetProcessShareRequestBody()
        {
        }

        /// <summary>
        /// Arguments map to fields one to one. The three string parameters share a type, so their
        /// order must be kept by hand.
        /// </summary>
        public GetProcessShareRequestBody(int processId, string QueryString, string InputData, string shareContext)
        {
            this.processId = processId;
            this.QueryString = QueryString;
            this.InputData = InputData;
            this.shareContext = shareContext;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetProcessShareResponse
    {
        /// <summary>
        /// Bound on reading by the element name GetProcessShareResponse, in the same namespace as
        /// the request.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetProcessShareResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetProcessShareResponseBody Body;

        public GetProcessShareResponse()
        {
        }

        public GetProcessShareResponse(GetProcessShareResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetProcessShareResponseBody
    {
        /// <summary>
        /// This reads back as null when the result element is absent from the reply.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetProcessShareResult;

        public GetProcessShareResponseBody()
        {
        }

        public GetProcessShareResponseBody(string GetProcessShareResult)
        {
            this.GetProcessShareResult = GetProcessShareResult;
        }
    }

    public partial class GetProcessShareCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// The results array is kept as passed. Exception, cancellation and user state go to the
        /// base class, which the Result getter consults.
        /// </summary>
        public GetProcessShareCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Cancellation makes this throw InvalidOperationException, and a failure makes it
                // throw TargetInvocationException around Error, so index 0 is read only after a
                // successful call.
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
