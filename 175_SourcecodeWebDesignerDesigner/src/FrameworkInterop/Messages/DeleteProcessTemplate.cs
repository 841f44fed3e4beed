// Message contracts of the FrameworkInterop service's DeleteProcessTemplate operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class DeleteProcessTemplateRequest
    {
        /// <summary>
        /// Unwrapped: the single element DeleteProcessTemplate carries the body directly in the
        /// SOAP body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "DeleteProcessTemplate", Namespace = "http://tempuri.org/", Order = 0)]
        public DeleteProcessTemplateRequestBody Body;

        /// <summary>
        /// Body stays null here until the caller sets it.
        /// </summary>
        public DeleteProcessTemplateRequest()
        {
        }

        public DeleteProcessTemplateRequest(DeleteProcessTemplateRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class DeleteProcessTemplateRequestBody
    {
        /// <summary>
        /// Always serialized, with 0 included, since default emission is on. Order 0 puts it first.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order = 0)]
        public int id;

        /// <summary>
        /// Second element, per Order 1. It is left out entirely when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string QueryString;

        public DeleteProcessTemplateRequestBody()
        {
        }

        /// <summary>
        /// Example: (0, null) sends id 0 and no QueryString, because only the string member is
        /// suppressed at its default.
        /// </summary>
        public DeleteProcessTemplateRequestBody(int id, string QueryString)
        {
            this.id = id;
            this.QueryString = QueryString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class DeleteProcessTemplateResponse
    {
        /// <summary>
        /// The reply body is bound to the element DeleteProcessTemplateResponse. A different name
        /// leaves Body unset.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "DeleteProcessTemplateResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public DeleteProcessTemplateResponseBody Body;

        public DeleteProcessTemplateResponse()
        {
        }

        public DeleteProcessTemplateResponse(DeleteProcessTemplateResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class DeleteProcessTemplateResponseBody
    {
        /// <summary>
        /// The single string reply, or null when the element is absent.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string DeleteProcessTemplateResult;

        public DeleteProcessTemplateResponseBody()
        {
        }

        public DeleteProcessTemplateResponseBody(string DeleteProcessTemplateResult)
        {
            this.DeleteProcessTemplateResult = DeleteProcessTemplateResult;
        }
    }

    public partial class DeleteProcessTemplateCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// Outputs of the asynchronous call are held by reference for the Result getter.
        /// </summary>
        public DeleteProcessTemplateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Surfaces the call's error or cancellation as an exception before any result is
                // returned.
                base.RaiseExceptionIfNecessary();
                // Reads entry 0 and casts it to string. A null entry yields null.
                return ((string)(this.results[0]));
            }
        }
    }
}
