// Message contracts of the Forms service's CanWizardConfigureForm operation, in the form the client
// proxy (FormsWebServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class CanWizardConfigureFormRequest
    {
        /// <summary>
        /// Unwrapped, so this body element is the only content of the SOAP body and carries the
        /// operation's name.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "CanWizardConfigureForm", Namespace = "http://tempuri.org/", Order = 0)]
        public CanWizardConfigureFormRequestBody Body;

        /// <summary>
        /// Body stays null until it is set.
        /// </summary>
        public CanWizardConfigureFormRequest()
        {
        }

        public CanWizardConfigureFormRequest(CanWizardConfigureFormRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class CanWizardConfigureFormRequestBody
    {
        /// <summary>
        /// Null members are omitted rather than sent. Order sets the sequence workflowName,
        /// formGuid, connectionString, which the receiving side reads by position as well as by
        /// name.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string workflowName;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string formGuid;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string connectionString;

        public CanWizardConfigureFormRequestBody()
        {
        }

        /// <summary>
        /// Arguments follow the same order as the Order values.
        /// </summary>
        public CanWizardConfigureFormRequestBody(string workflowName, string formGuid, string connectionString)
        {
            this.workflowName = workflowName;
            this.formGuid = formGuid;
            this.connectionString = connectionString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class CanWizardConfigureFormResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "CanWizardConfigureFormResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public CanWizardConfigureFormResponseBody Body;

        public CanWizardConfigureFormResponse()
        {
        }

        public CanWizardConfigureFormResponse(CanWizardConfigureFormResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class CanWizardConfigureFormResponseBody
    {
        /// <summary>
        /// Left null when the response carries no result element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string CanWizardConfigureFormResult;

        public CanWizardConfigureFormResponseBody()
        {
        }

        public CanWizardConfigureFormResponseBody(string CanWizardConfigureFormResult)
        {
            this.CanWizardConfigureFormResult = CanWizardConfigureFormResult;
        }
    }

    public partial class CanWizardConfigureFormCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Filled with the completed call's return values; Result reads only the first.
        /// </summary>
        private object[] results;

        /// <summary>
        /// Exception, cancellation flag and caller state go to the base class, which checks them
        /// when Result is read.
        /// </summary>
        public CanWizardConfigureFormCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // If the call was cancelled or failed, this throws before the array is touched, so
                // results may be null in those cases without harm here.
                base.RaiseExceptionIfNecessary();
                // The single string returned by the operation.
                return ((string)(this.results[0]));
            }
        }
    }
}
