// Message contracts of the FrameworkInterop service's DeleteObjectForLaterUse operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class DeleteObjectForLaterUseRequest
    {
        /// <summary>
        /// The unwrapped request puts this body straight under the SOAP body as the element
        /// DeleteObjectForLaterUse.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "DeleteObjectForLaterUse", Namespace = "http://tempuri.org/", Order = 0)]
        public DeleteObjectForLaterUseRequestBody Body;

        public DeleteObjectForLaterUseRequest()
        {
        }

        public DeleteObjectForLaterUseRequest(DeleteObjectForLaterUseRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class DeleteObjectForLaterUseRequestBody
    {
        /// <summary>
        /// Null values are skipped on the wire. Order 0 makes this the first element of the body.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string queryString;

        /// <summary>
        /// Order 1 puts Name second. A null Name is not sent at all.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string Name;

        /// <summary>
        /// Type is an int with default emission, so it is always present. A value of 0 is sent as 0
        /// rather than dropped.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order = 2)]
        public int Type;

        /// <summary>
        /// Order 3 makes this the last element. It is omitted when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string SecurityLabel;

        public DeleteObjectForLaterUseRequestBody()
        {
        }

        /// <summary>
        /// Example: ("q", "Item", 0, null) serializes as queryString "q", Name "Item" and Type 0,
        /// in that order, with no SecurityLabel element.
        /// </summary>
        public DeleteObjectForLaterUseRequestBody(string queryString, string Name, int Type, string SecurityLabel)
        {
            this.queryString = queryString;
            this.Name = Name;
            this.Type = Type;
            this.SecurityLabel = SecurityLabel;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class DeleteObjectForLaterUseResponse
    {
        /// <summary>
        /// The reply is matched by the unwrapped element name DeleteObjectForLaterUseResponse.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "DeleteObjectForLaterUseResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public DeleteObjectForLaterUseResponseBody Body;

        public DeleteObjectForLaterUseResponse()
        {
        }

        public DeleteObjectForLaterUseResponse(DeleteObjectForLaterUseResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class DeleteObjectForLaterUseResponseBody
    {
        /// <summary>
        /// Holds the service's string reply. It is null if the reply omits the element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string DeleteObjectForLaterUseResult;

        public DeleteObjectForLaterUseResponseBody()
        {
        }

        public DeleteObjectForLaterUseResponseBody(string DeleteObjectForLaterUseResult)
        {
            this.DeleteObjectForLaterUseResult = DeleteObjectForLaterUseResult;
        }
    }

    public partial class DeleteObjectForLaterUseCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Results passed in by the completion path. Only the first entry is read.
        /// </summary>
        private object[] results;

        public DeleteObjectForLaterUseCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Rethrows a recorded failure, or throws for a cancelled call, before any value is
                // read.
                base.RaiseExceptionIfNecessary();
                // The first result is cast to string, so any other type throws here.
                return ((string)(this.results[0]));
            }
        }
    }
}
