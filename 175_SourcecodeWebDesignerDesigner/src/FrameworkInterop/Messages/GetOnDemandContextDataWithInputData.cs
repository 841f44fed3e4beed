// Message contracts of the FrameworkInterop service's GetOnDemandContextDataWithInputData operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetOnDemandContextDataWithInputDataRequest
    {
        /// <summary>
        /// The contract is unwrapped, so this GetOnDemandContextDataWithInputData element in the
        /// tempuri.org namespace makes up the whole SOAP body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetOnDemandContextDataWithInputData", Namespace = "http://tempuri.org/", Order = 0)]
        public GetOnDemandContextDataWithInputDataRequestBody Body;

        public GetOnDemandContextDataWithInputDataRequest()
        {
        }

        public GetOnDemandContextDataWithInputDataRequest(GetOnDemandContextDataWithInputDataRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetOnDemandContextDataWithInputDataRequestBody
    {
        /// <summary>
        /// This body has no queryString, Data, Name or Type member, unlike GetOnDemandContextData,
        /// so its sequence begins with ContextAssembly at Order 0.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string ContextAssembly;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string ContextClass;

        /// <summary>
        /// The three Context members occupy orders 0 to 2, ahead of the two inputs that follow.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string ContextMethod;

        /// <summary>
        /// InputData sits at Order 3, between ContextMethod and ContextParameter. It is omitted
        /// when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string InputData;

        /// <summary>
        /// ContextParameter is last at Order 4, and a null value sends no element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 4)]
        public string ContextParameter;

        public GetOnDemandContextDataWithInputDataRequestBody()
        {
        }

        /// <summary>
        /// Five positional strings in member order. If InputData and ContextParameter are swapped,
        /// it still compiles but sends each value under the other's element.
        /// </summary>
        public GetOnDemandContextDataWithInputDataRequestBody(string ContextAssembly, string ContextClass, string ContextMethod, string InputData, string ContextParameter)
        {
            this.ContextAssembly = ContextAssembly;
            this.ContextClass = ContextClass;
            this.ContextMethod = ContextMethod;
            this.InputData = InputData;
            this.ContextParameter = ContextParameter;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetOnDemandContextDataWithInputDataResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetOnDemandContextDataWithInputDataResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetOnDemandContextDataWithInputDataResponseBody Body;

        public GetOnDemandContextDataWithInputDataResponse()
        {
        }

        public GetOnDemandContextDataWithInputDataResponse(GetOnDemandContextDataWithInputDataResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetOnDemandContextDataWithInputDataResponseBody
    {
        /// <summary>
        /// This is the only reply member. It is null when the response omits it, because omitted
        /// defaults read back as null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetOnDemandContextDataWithInputDataResult;

        public GetOnDemandContextDataWithInputDataResponseBody()
        {
        }

        public GetOnDemandContextDataWithInputDataResponseBody(string GetOnDemandContextDataWithInputDataResult)
        {
            this.GetOnDemandContextDataWithInputDataResult = GetOnDemandContextDataWithInputDataResult;
        }
    }

    public partial class GetOnDemandContextDataWithInputDataCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// The results array is kept as given, and only element 0 is read by Result.
        /// </summary>
        public GetOnDemandContextDataWithInputDataCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // This throws for cancellation or error before indexing results. Element 0 must
                // hold a string or null, or the cast throws.
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
