// Message contracts of the FrameworkInterop service's GetOnDemandContextData operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetOnDemandContextDataRequest
    {
        /// <summary>
        /// This unwrapped body element is named GetOnDemandContextData in the tempuri.org
        /// namespace, and it is all the service receives for this call.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetOnDemandContextData", Namespace = "http://tempuri.org/", Order = 0)]
        public GetOnDemandContextDataRequestBody Body;

        public GetOnDemandContextDataRequest()
        {
        }

        public GetOnDemandContextDataRequest(GetOnDemandContextDataRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetOnDemandContextDataRequestBody
    {
        /// <summary>
        /// This is sent as lowercase "queryString" because the field name is the element name. Any
        /// null member in this body is omitted from the XML rather than sent as nil.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string queryString;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string Data;

        /// <summary>
        /// ContextAssembly, ContextClass and ContextMethod go out at orders 2, 3 and 4 as three
        /// separate string elements. This code does not combine or check them.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string ContextAssembly;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string ContextClass;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 4)]
        public string ContextMethod;

        /// <summary>
        /// Name and Type close the sequence, at orders 5 and 6.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 5)]
        public string Name;

        /// <summary>
        /// Type is a string here, unlike the int Type of GetObjectForLaterUse. A missing value is
        /// therefore dropped from the XML instead of being sent as 0.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 6)]
        public string Type;

        public GetOnDemandContextDataRequestBody()
        {
        }

        /// <summary>
        /// All seven arguments are strings taken in member order. For example, passing ("q", "d",
        /// "A", "C", "M", "T", "N") sends "T" as Name and "N" as Type without any compile error.
        /// </summary>
        public GetOnDemandContextDataRequestBody(string queryString, string Data, string ContextAssembly, string ContextClass, string ContextMethod, string Name, string Type)
        {
            this.queryString = queryString;
            this.Data = Data;
            this.ContextAssembly = ContextAssembly;
            this.ContextClass = ContextClass;
            this.ContextMethod = ContextMethod;
            this.Name = Name;
            this.Type = Type;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetOnDemandContextDataResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetOnDemandContextDataResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetOnDemandContextDataResponseBody Body;

        public GetOnDemandContextDataResponse()
        {
        }

        public GetOnDemandContextDataResponse(GetOnDemandContextDataResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetOnDemandContextDataResponseBody
    {
        /// <summary>
        /// Holds the service's string reply, or null when the response has no result element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetOnDemandContextDataResult;

        public GetOnDemandContextDataResponseBody()
        {
        }

        public GetOnDemandContextDataResponseBody(string GetOnDemandContextDataResult)
        {
            this.GetOnDemandContextDataResult = GetOnDemandContextDataResult;
        }
    }

    public partial class GetOnDemandContextDataCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// The results array is stored as given, and only its first element is read later.
        /// </summary>
        public GetOnDemandContextDataCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // This throws first if the call was cancelled or failed, so results is only
                // indexed on success.
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
