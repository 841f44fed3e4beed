// Message contracts of the FrameworkInterop service's GetSecurityToken operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetSecurityTokenRequest
    {
        /// <summary>
        /// The contract is unwrapped, so this body is serialized as the SOAP body's single
        /// GetSecurityToken element. Its name and namespace must match the service's.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetSecurityToken", Namespace = "http://tempuri.org/", Order = 0)]
        public GetSecurityTokenRequestBody Body;

        public GetSecurityTokenRequest()
        {
        }

        public GetSecurityTokenRequest(GetSecurityTokenRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetSecurityTokenRequestBody
    {
        /// <summary>
        /// The four members go out in Order sequence: queryString, UserName, Password,
        /// SecurityLabel. With EmitDefaultValue false, any member left null is omitted from the
        /// request.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string queryString;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string UserName;

        /// <summary>
        /// An empty string is still written as an empty element. Only null makes the element
        /// disappear, and the service then sees the value as absent.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string Password;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string SecurityLabel;

        public GetSecurityTokenRequestBody()
        {
        }

        /// <summary>
        /// Copies the arguments in wire order without validating them, so nulls are accepted here
        /// and simply dropped at serialization.
        /// </summary>
        public GetSecurityTokenRequestBody(string queryString, string UserName, string Password, string SecurityLabel)
        {
            this.queryString = queryString;
            this.UserName = UserName;
            this.Password = Password;
            this.SecurityLabel = SecurityLabel;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetSecurityTokenResponse
    {
        /// <summary>
        /// The reply is expected as a GetSecurityTokenResponse element placed directly in the SOAP
        /// body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetSecurityTokenResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetSecurityTokenResponseBody Body;

        public GetSecurityTokenResponse()
        {
        }

        public GetSecurityTokenResponse(GetSecurityTokenResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetSecurityTokenResponseBody
    {
        /// <summary>
        /// This single string is the operation's result. It stays null when the response carries no
        /// such element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetSecurityTokenResult;

        public GetSecurityTokenResponseBody()
        {
        }

        public GetSecurityTokenResponseBody(string GetSecurityTokenResult)
        {
            this.GetSecurityTokenResult = GetSecurityTokenResult;
        }
    }

    public partial class GetSecurityTokenCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// These are the async call's output values, with the reply string at index 0.
        /// </summary>
        private object[] results;

        public GetSecurityTokenCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Checks Error first, then Cancelled, and throws in either case. Results is
                // therefore only read after a call that completed normally.
                base.RaiseExceptionIfNecessary();
                // If the reply is null, the getter returns null. A non-string value throws
                // InvalidCastException, and an empty array throws IndexOutOfRangeException.
                return ((string)(this.results[0]));
            }
        }
    }
}
