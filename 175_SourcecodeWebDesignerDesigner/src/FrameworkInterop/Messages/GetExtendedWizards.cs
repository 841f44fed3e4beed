// Message contracts of the FrameworkInterop service's GetExtendedWizards operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetExtendedWizardsRequest
    {
        /// <summary>
        /// Because the message contract is not wrapped, this member's element is the whole SOAP
        /// body. It is named GetExtendedWizards in the tempuri.org namespace, so changing Name or
        /// Namespace changes the element the service receives.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetExtendedWizards", Namespace = "http://tempuri.org/", Order = 0)]
        public GetExtendedWizardsRequestBody Body;

        public GetExtendedWizardsRequest()
        {
        }

        /// <summary>
        /// Stores the given body reference as it is, without checking or copying it.
        /// </summary>
        public GetExtendedWizardsRequest(GetExtendedWizardsRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetExtendedWizardsRequestBody
    {
        /// <summary>
        /// EmitDefaultValue false means a null Scope is left out of the XML instead of being sent
        /// as an explicit nil. Order 0 puts it ahead of QueryString, and the field name itself is
        /// the element name, so renaming the field changes the wire format.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string Scope;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string QueryString;

        public GetExtendedWizardsRequestBody()
        {
        }

        public GetExtendedWizardsRequestBody(string Scope, string QueryString)
        {
            this.Scope = Scope;
            this.QueryString = QueryString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetExtendedWizardsResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetExtendedWizardsResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetExtendedWizardsResponseBody Body;

        public GetExtendedWizardsResponse()
        {
        }

        public GetExtendedWizardsResponse(GetExtendedWizardsResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetExtendedWizardsResponseBody
    {
        /// <summary>
        /// A response with no such element leaves this field null, because an omitted member reads
        /// back as its default.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetExtendedWizardsResult;

        public GetExtendedWizardsResponseBody()
        {
        }

        public GetExtendedWizardsResponseBody(string GetExtendedWizardsResult)
        {
            this.GetExtendedWizardsResult = GetExtendedWizardsResult;
        }
    }

    public partial class GetExtendedWizardsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        public GetExtendedWizardsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // This throws before results is read: InvalidOperationException if the call was
                // cancelled, or TargetInvocationException wrapping Error if it failed.
                base.RaiseExceptionIfNecessary();
                // Element 0 is taken to be the string reply; null passes through the cast, but any
                // other type throws InvalidCastException.
                return ((string)(this.results[0]));
            }
        }
    }
}
