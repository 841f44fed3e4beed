// Message contracts of the FrameworkInterop service's GetOnDemandContextDataWithParameter operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetOnDemandContextDataWithParameterRequest
    {
        /// <summary>
        /// This unwrapped element, GetOnDemandContextDataWithParameter in the tempuri.org
        /// namespace, is the full SOAP body the service reads.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetOnDemandContextDataWithParameter", Namespace = "http://tempuri.org/", Order = 0)]
        public GetOnDemandContextDataWithParameterRequestBody Body;

        public GetOnDemandContextDataWithParameterRequest()
        {
        }

        public GetOnDemandContextDataWithParameterRequest(GetOnDemandContextDataWithParameterRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetOnDemandContextDataWithParameterRequestBody
    {
        /// <summary>
        /// This is sent as lowercase "queryString" because the field name is the element name. Like
        /// every string member here, it is left out of the XML when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string queryString;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string Data;

        /// <summary>
        /// ContextAssembly, ContextClass and ContextMethod follow at orders 2 to 4 as separate
        /// elements.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string ContextAssembly;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string ContextClass;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 4)]
        public string ContextMethod;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 5)]
        public string Name;

        /// <summary>
        /// Type is a string, so a null Type is omitted rather than sent as a numeric default.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 6)]
        public string Type;

        /// <summary>
        /// ContextParameter is added at Order 7, after the same seven members that
        /// GetOnDemandContextData sends at orders 0 to 6. The first seven elements therefore appear
        /// in the same sequence in both requests.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 7)]
        public string ContextParameter;

        public GetOnDemandContextDataWithParameterRequestBody()
        {
        }

        /// <summary>
        /// Eight positional strings in member order, all of the same type. A misplaced argument,
        /// such as ContextParameter passed as Type, compiles and is sent under the wrong element.
        /// </summary>
        public GetOnDemandContextDataWithParameterRequestBody(string queryString, string Data, string ContextAssembly, string ContextClass, string ContextMethod, string Name, string Type, string ContextParameter)
        {
            this.queryString = queryString;
            this.Data = Data;
            this.ContextAssembly = ContextAssembly;
            this.ContextClass = ContextClass;
            this.ContextMethod = ContextMethod;
            this.Name = Name;
            this.Type = Type;
            this.ContextParameter = ContextParameter;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetOnDemandContextDataWithParameterResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetOnDemandContextDataWithParameterResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetOnDemandContextDataWithParameterResponseBody Body;

        public GetOnDemandContextDataWithParameterResponse()
        {
        }

        public GetOnDemandContextDataWithParameterResponse(GetOnDemandContextDataWithParameterResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetOnDemandContextDataWithParameterResponseBody
    {
        /// <summary>
        /// Holds the string reply, or null when the response has no result element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetOnDemandContextDataWithParameterResult;

        public GetOnDemandContextDataWithParameterResponseBody()
        {
        }

        public GetOnDemandContextDataWithParameterResponseBody(string GetOnDemandContextDataWithParameterResult)
        {
            this.GetOnDemandContextDataWithParameterResult = GetOnDemandContextDataWithParameterResult;
        }
    }

    public partial class GetOnDemandContextDataWithParameterCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// The results array is stored as given, and only its first element is read.
        /// </summary>
        public GetOnDemandContextDataWithParameterCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // This throws when the call was cancelled or failed, so results is only read after
                // a successful call.
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
