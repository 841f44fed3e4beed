// Message contracts of the FrameworkInterop service's ValidateExpression operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class ValidateExpressionRequest
    {
        /// <summary>
        /// ValidateExpression is written directly as the SOAP body's root element because no
        /// wrapper is added.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "ValidateExpression", Namespace = "http://tempuri.org/", Order = 0)]
        public ValidateExpressionRequestBody Body;

        public ValidateExpressionRequest()
        {
        }

        public ValidateExpressionRequest(ValidateExpressionRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class ValidateExpressionRequestBody
    {
        /// <summary>
        /// The body's only member. When expression is null it is omitted, and the request body is
        /// an empty ValidateExpression element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string expression;

        public ValidateExpressionRequestBody()
        {
        }

        /// <summary>
        /// Stores the expression as given; an empty string is still sent as an empty element,
        /// because only null is dropped.
        /// </summary>
        public ValidateExpressionRequestBody(string expression)
        {
            this.expression = expression;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class ValidateExpressionResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "ValidateExpressionResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public ValidateExpressionResponseBody Body;

        public ValidateExpressionResponse()
        {
        }

        public ValidateExpressionResponse(ValidateExpressionResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class ValidateExpressionResponseBody
    {
        /// <summary>
        /// Left null when the response contains no result element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string ValidateExpressionResult;

        public ValidateExpressionResponseBody()
        {
        }

        public ValidateExpressionResponseBody(string ValidateExpressionResult)
        {
            this.ValidateExpressionResult = ValidateExpressionResult;
        }
    }

    public partial class ValidateExpressionCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Only the first element is ever read.
        /// </summary>
        private object[] results;

        public ValidateExpressionCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws for a failed or cancelled call, so check Error and Cancelled first to
                // avoid the exception.
                base.RaiseExceptionIfNecessary();
                // Returns null for a null first slot and throws if that slot is not a string.
                return ((string)(this.results[0]));
            }
        }
    }
}
