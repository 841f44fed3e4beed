// Message contracts of the FrameworkInterop service's GetProcessXMLHistoryXML operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetProcessXMLHistoryXMLRequest
    {
        /// <summary>
        /// The GetProcessXMLHistoryXML element is placed straight into the SOAP body, with its name
        /// taken from this attribute.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetProcessXMLHistoryXML", Namespace = "http://tempuri.org/", Order = 0)]
        public GetProcessXMLHistoryXMLRequestBody Body;

        public GetProcessXMLHistoryXMLRequest()
        {
        }

        public GetProcessXMLHistoryXMLRequest(GetProcessXMLHistoryXMLRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetProcessXMLHistoryXMLRequestBody
    {
        /// <summary>
        /// Both int members are always serialized, so a processId of 0 is sent explicitly at Order
        /// 0 rather than left out.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order = 0)]
        public int processId;

        /// <summary>
        /// historyId follows processId at Order 1 and is likewise always written. An unset value
        /// goes out as 0.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order = 1)]
        public int historyId;

        /// <summary>
        /// Only this string member is dropped when null. It comes last, at Order 2.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string QueryString;

        public GetProcessXMLHistoryXMLRequestBody()
        {
        }

        /// <summary>
        /// processId and historyId are adjacent int parameters, so passing them in swapped
        /// positions compiles and sends each id under the other's element.
        /// </summary>
        public GetProcessXMLHistoryXMLRequestBody(int processId, int historyId, string QueryString)
        {
            this.processId = processId;
            this.historyId = historyId;
            this.QueryString = QueryString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetProcessXMLHistoryXMLResponse
    {
        /// <summary>
        /// Binding on reading depends on the element name GetProcessXMLHistoryXMLResponse in the
        /// contract namespace.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetProcessXMLHistoryXMLResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetProcessXMLHistoryXMLResponseBody Body;

        public GetProcessXMLHistoryXMLResponse()
        {
        }

        public GetProcessXMLHistoryXMLResponse(GetProcessXMLHistoryXMLResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetProcessXMLHistoryXMLResponseBody
    {
        /// <summary>
        /// This field reads back as null when the reply carries no such element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetProcessXMLHistoryXMLResult;

        public GetProcessXMLHistoryXMLResponseBody()
        {
        }

        public GetProcessXMLHistoryXMLResponseBody(string GetProcessXMLHistoryXMLResult)
        {
            this.GetProcessXMLHistoryXMLResult = GetProcessXMLHistoryXMLResult;
        }
    }

    public partial class GetProcessXMLHistoryXMLCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// The results array is kept exactly as passed. The base class records the error,
        /// cancellation and user state that Result checks.
        /// </summary>
        public GetProcessXMLHistoryXMLCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // This throws InvalidOperationException when the call was cancelled, or
                // TargetInvocationException wrapping Error when it failed, so a caller gets no
                // value in those cases.
                base.RaiseExceptionIfNecessary();
                // The single output is read from index 0 and cast to string. A null passes
                // through.
                return ((string)(this.results[0]));
            }
        }
    }
}
