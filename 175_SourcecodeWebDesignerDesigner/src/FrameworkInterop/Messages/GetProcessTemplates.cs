// Message contracts of the FrameworkInterop service's GetProcessTemplates operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetProcessTemplatesRequest
    {
        /// <summary>
        /// The GetProcessTemplates element is emitted as the SOAP body's direct child, since the
        /// message contract is unwrapped.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetProcessTemplates", Namespace = "http://tempuri.org/", Order = 0)]
        public GetProcessTemplatesRequestBody Body;

        public GetProcessTemplatesRequest()
        {
        }

        public GetProcessTemplatesRequest(GetProcessTemplatesRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetProcessTemplatesRequestBody
    {
        /// <summary>
        /// type is written first. EmitDefaultValue false drops it from the request when it is null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string type;

        /// <summary>
        /// The element name is QueryString with this exact casing, because the DataMember sets no
        /// Name. It sits after type at Order 1 and is omitted when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string QueryString;

        public GetProcessTemplatesRequestBody()
        {
        }

        /// <summary>
        /// Both parameters are strings, so passing them in swapped order compiles and sends each
        /// value under the other element.
        /// </summary>
        public GetProcessTemplatesRequestBody(string type, string QueryString)
        {
            this.type = type;
            this.QueryString = QueryString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetProcessTemplatesResponse
    {
        /// <summary>
        /// Reading binds by the element name GetProcessTemplatesResponse, not by the class name.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetProcessTemplatesResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetProcessTemplatesResponseBody Body;

        public GetProcessTemplatesResponse()
        {
        }

        public GetProcessTemplatesResponse(GetProcessTemplatesResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetProcessTemplatesResponseBody
    {
        /// <summary>
        /// If the reply omits this element, the field keeps its null default.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetProcessTemplatesResult;

        public GetProcessTemplatesResponseBody()
        {
        }

        public GetProcessTemplatesResponseBody(string GetProcessTemplatesResult)
        {
            this.GetProcessTemplatesResult = GetProcessTemplatesResult;
        }
    }

    public partial class GetProcessTemplatesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// Stores the output array as given. The cancellation and error state passed to the base
        /// constructor decide whether Result may be read.
        /// </summary>
        public GetProcessTemplatesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // This throws InvalidOperationException on cancellation, or
                // TargetInvocationException with Error inside on failure.
                base.RaiseExceptionIfNecessary();
                // The operation's only output is read from index 0 and cast to string. A null
                // passes through.
                return ((string)(this.results[0]));
            }
        }
    }
}
