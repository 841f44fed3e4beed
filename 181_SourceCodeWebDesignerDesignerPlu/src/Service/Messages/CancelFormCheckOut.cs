// Message contracts of the Forms service's CancelFormCheckOut operation, in the form the client
// proxy (FormsWebServiceSoapClient) sends and reads them (the request's body is in Reference.cs or ForceOutput.cs).
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class CancelFormCheckOutRequest
    {
        /// <summary>
        /// With IsWrapped false, the body type's element is written directly into the SOAP body
        /// under the operation's name.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "CancelFormCheckOut", Namespace = "http://tempuri.org/", Order = 0)]
        public CancelFormCheckOutRequestBody Body;

        /// <summary>
        /// Constructs an empty message whose Body stays null until set.
        /// </summary>
        public CancelFormCheckOutRequest()
        {
        }

        public CancelFormCheckOutRequest(CancelFormCheckOutRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class CancelFormCheckOutResponse
    {
        /// <summary>
        /// Response element name is the operation name plus "Response", in the same namespace as
        /// the request.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "CancelFormCheckOutResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public CancelFormCheckOutResponseBody Body;

        public CancelFormCheckOutResponse()
        {
        }

        public CancelFormCheckOutResponse(CancelFormCheckOutResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class CancelFormCheckOutResponseBody
    {
        /// <summary>
        /// EmitDefaultValue false means a null result is not written, and a missing element reads
        /// back as null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string CancelFormCheckOutResult;

        public CancelFormCheckOutResponseBody()
        {
        }

        public CancelFormCheckOutResponseBody(string CancelFormCheckOutResult)
        {
            this.CancelFormCheckOutResult = CancelFormCheckOutResult;
        }
    }

    public partial class CancelFormCheckOutCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Return values of the finished call, of which only index 0 is used.
        /// </summary>
        private object[] results;

        public CancelFormCheckOutCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws InvalidOperationException if the call was cancelled, or
                // TargetInvocationException wrapping Error if it failed.
                base.RaiseExceptionIfNecessary();
                // The operation's string result, cast from the first slot.
                return ((string)(this.results[0]));
            }
        }
    }
}
