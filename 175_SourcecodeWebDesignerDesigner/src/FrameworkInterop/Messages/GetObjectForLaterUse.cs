// Message contracts of the FrameworkInterop service's GetObjectForLaterUse operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetObjectForLaterUseRequest
    {
        /// <summary>
        /// The message is unwrapped, so this member's GetObjectForLaterUse element in the
        /// tempuri.org namespace forms the SOAP body by itself.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetObjectForLaterUse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetObjectForLaterUseRequestBody Body;

        public GetObjectForLaterUseRequest()
        {
        }

        public GetObjectForLaterUseRequest(GetObjectForLaterUseRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetObjectForLaterUseRequestBody
    {
        /// <summary>
        /// This goes out as lowercase "queryString", unlike the "QueryString" member of
        /// GetExtendedWizards or GetOutcomes, because the field name is the element name. It is
        /// dropped from the XML when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string queryString;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string Name;

        /// <summary>
        /// Unlike the string members, Type has no EmitDefaultValue false, so it is always written.
        /// A value of 0 is sent as an explicit 0 element rather than left out.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order = 2)]
        public int Type;

        /// <summary>
        /// SecurityLabel is the last element, at Order 3. A null label is omitted, so the service
        /// sees no SecurityLabel element at all.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string SecurityLabel;

        public GetObjectForLaterUseRequestBody()
        {
        }

        /// <summary>
        /// The arguments are positional in member order: queryString, Name, Type, SecurityLabel.
        /// Passing Name where queryString belongs still compiles and sends it under the wrong
        /// element.
        /// </summary>
        public GetObjectForLaterUseRequestBody(string queryString, string Name, int Type, string SecurityLabel)
        {
            this.queryString = queryString;
            this.Name = Name;
            this.Type = Type;
            this.SecurityLabel = SecurityLabel;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetObjectForLaterUseResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetObjectForLaterUseResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetObjectForLaterUseResponseBody Body;

        public GetObjectForLaterUseResponse()
        {
        }

        public GetObjectForLaterUseResponse(GetObjectForLaterUseResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetObjectForLaterUseResponseBody
    {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetObjectForLaterUseResult;

        public GetObjectForLaterUseResponseBody()
        {
        }

        public GetObjectForLaterUseResponseBody(string GetObjectForLaterUseResult)
        {
            // Holds the string reply, or null when the response carried no result element.
            this.GetObjectForLaterUseResult = GetObjectForLaterUseResult;
        }
    }

    public partial class GetObjectForLaterUseCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        public GetObjectForLaterUseCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // A cancelled or failed call throws here, before the results array is indexed.
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
