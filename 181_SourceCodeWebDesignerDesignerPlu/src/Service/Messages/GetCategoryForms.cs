// Message contracts of the Forms service's GetCategoryForms operation, in the form the client
// proxy (FormsWebServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetCategoryFormsRequest
    {
        /// <summary>
        /// Unwrapped, so this element, named after the operation, forms the whole SOAP body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetCategoryForms", Namespace = "http://tempuri.org/", Order = 0)]
        public GetCategoryFormsRequestBody Body;

        /// <summary>
        /// Leaves Body null until it is set.
        /// </summary>
        public GetCategoryFormsRequest()
        {
        }

        public GetCategoryFormsRequest(GetCategoryFormsRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetCategoryFormsRequestBody
    {
        /// <summary>
        /// The only request field, sent under the element name ConnectionString; a null value is
        /// left out of the message entirely.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string ConnectionString;

        public GetCategoryFormsRequestBody()
        {
        }

        /// <summary>
        /// Wraps the single connection string into the body.
        /// </summary>
        public GetCategoryFormsRequestBody(string ConnectionString)
        {
            this.ConnectionString = ConnectionString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetCategoryFormsResponse
    {
        /// <summary>
        /// The reply element takes the operation's name with a "Response" suffix.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetCategoryFormsResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetCategoryFormsResponseBody Body;

        public GetCategoryFormsResponse()
        {
        }

        public GetCategoryFormsResponse(GetCategoryFormsResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetCategoryFormsResponseBody
    {
        /// <summary>
        /// Stays null when the response has no such element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetCategoryFormsResult;

        public GetCategoryFormsResponseBody()
        {
        }

        public GetCategoryFormsResponseBody(string GetCategoryFormsResult)
        {
            this.GetCategoryFormsResult = GetCategoryFormsResult;
        }
    }

    public partial class GetCategoryFormsCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Values the call returned; Result reads index 0 only.
        /// </summary>
        private object[] results;

        public GetCategoryFormsCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws if the call was cancelled or failed, before the results array is read.
                base.RaiseExceptionIfNecessary();
                // The operation's string result, taken from the first slot.
                return ((string)(this.results[0]));
            }
        }
    }
}
