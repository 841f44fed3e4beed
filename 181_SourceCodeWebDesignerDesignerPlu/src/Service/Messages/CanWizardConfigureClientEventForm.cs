// Message contracts of the Forms service's CanWizardConfigureClientEventForm operation, in the form the client
// proxy (FormsWebServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class CanWizardConfigureClientEventFormRequest
    {
        /// <summary>
        /// With IsWrapped false, this member is itself the SOAP body element, named after the
        /// operation and placed in the contract namespace, with no extra wrapper element around it.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "CanWizardConfigureClientEventForm", Namespace = "http://tempuri.org/", Order = 0)]
        public CanWizardConfigureClientEventFormRequestBody Body;

        /// <summary>
        /// Leaves Body null until it is assigned.
        /// </summary>
        public CanWizardConfigureClientEventFormRequest()
        {
        }

        public CanWizardConfigureClientEventFormRequest(CanWizardConfigureClientEventFormRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class CanWizardConfigureClientEventFormRequestBody
    {
        /// <summary>
        /// EmitDefaultValue false leaves a null string out of the XML instead of sending an empty
        /// element. The Order values fix the element sequence as processFQN, activityFQN, formGuid,
        /// connectionString.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string processFQN;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string activityFQN;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string formGuid;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string connectionString;

        public CanWizardConfigureClientEventFormRequestBody()
        {
        }

        /// <summary>
        /// Takes the four values in the same order as their Order numbers.
        /// </summary>
        public CanWizardConfigureClientEventFormRequestBody(string processFQN, string activityFQN, string formGuid, string connectionString)
        {
            this.processFQN = processFQN;
            this.activityFQN = activityFQN;
            this.formGuid = formGuid;
            this.connectionString = connectionString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class CanWizardConfigureClientEventFormResponse
    {
        /// <summary>
        /// The response element is named after the operation with a "Response" suffix, the
        /// counterpart of the request's body name.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "CanWizardConfigureClientEventFormResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public CanWizardConfigureClientEventFormResponseBody Body;

        public CanWizardConfigureClientEventFormResponse()
        {
        }

        public CanWizardConfigureClientEventFormResponse(CanWizardConfigureClientEventFormResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class CanWizardConfigureClientEventFormResponseBody
    {
        /// <summary>
        /// A response without this element deserializes with the field left null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string CanWizardConfigureClientEventFormResult;

        public CanWizardConfigureClientEventFormResponseBody()
        {
        }

        public CanWizardConfigureClientEventFormResponseBody(string CanWizardConfigureClientEventFormResult)
        {
            this.CanWizardConfigureClientEventFormResult = CanWizardConfigureClientEventFormResult;
        }
    }

    public partial class CanWizardConfigureClientEventFormCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Holds the values returned by the completed call; only index 0 is read.
        /// </summary>
        private object[] results;

        public CanWizardConfigureClientEventFormCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws when the call was cancelled (InvalidOperationException) or failed
                // (TargetInvocationException wrapping Error), so no value is read from a failed or
                // cancelled call.
                base.RaiseExceptionIfNecessary();
                // Index 0 carries the operation's string result; a value of another type there
                // makes the cast throw.
                return ((string)(this.results[0]));
            }
        }
    }
}
