// Message contracts of the FrameworkInterop service's SaveObjectsForLaterUse operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class SaveObjectsForLaterUseRequest
    {
        /// <summary>
        /// The request is unwrapped, so this body is serialized as the only SaveObjectsForLaterUse
        /// element inside the SOAP body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "SaveObjectsForLaterUse", Namespace = "http://tempuri.org/", Order = 0)]
        public SaveObjectsForLaterUseRequestBody Body;

        public SaveObjectsForLaterUseRequest()
        {
        }

        /// <summary>
        /// Stores the given body as is; a null body leaves the message without its body element.
        /// </summary>
        public SaveObjectsForLaterUseRequest(SaveObjectsForLaterUseRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class SaveObjectsForLaterUseResponse
    {
        /// <summary>
        /// The answer is expected as a SaveObjectsForLaterUseResponse element directly under the
        /// SOAP body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "SaveObjectsForLaterUseResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public SaveObjectsForLaterUseResponseBody Body;

        public SaveObjectsForLaterUseResponse()
        {
        }

        public SaveObjectsForLaterUseResponse(SaveObjectsForLaterUseResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class SaveObjectsForLaterUseResponseBody
    {
        /// <summary>
        /// The operation's single result string. Because EmitDefaultValue is false, a null value is
        /// never written, and a missing element reads back as null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string SaveObjectsForLaterUseResult;

        public SaveObjectsForLaterUseResponseBody()
        {
        }

        public SaveObjectsForLaterUseResponseBody(string SaveObjectsForLaterUseResult)
        {
            this.SaveObjectsForLaterUseResult = SaveObjectsForLaterUseResult;
        }
    }

    public partial class SaveObjectsForLaterUseCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Holds the values returned by the async call, with the reply string at position 0.
        /// </summary>
        private object[] results;

        public SaveObjectsForLaterUseCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Checks the error first and then the cancel flag, throwing in either case so that
                // results is read only after a normal completion.
                base.RaiseExceptionIfNecessary();
                // A null reply returns null. A non-string value throws InvalidCastException, and
                // an empty array throws IndexOutOfRangeException.
                return ((string)(this.results[0]));
            }
        }
    }
}
