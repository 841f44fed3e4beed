// Message contracts of the FrameworkInterop service's SaveProcessTemplate operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class SaveProcessTemplateRequest
    {
        /// <summary>
        /// The body element named SaveProcessTemplate becomes the root of the unwrapped SOAP body,
        /// so this name and namespace must match the operation's request element.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "SaveProcessTemplate", Namespace = "http://tempuri.org/", Order = 0)]
        public SaveProcessTemplateRequestBody Body;

        public SaveProcessTemplateRequest()
        {
        }

        public SaveProcessTemplateRequest(SaveProcessTemplateRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class SaveProcessTemplateRequestBody
    {
        /// <summary>
        /// Id comes first and is always emitted, since EmitDefaultValue is left at true; an Id of 0
        /// still appears as an element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order = 0)]
        public int Id;

        /// <summary>
        /// The five string members follow Id in Orders 1 to 5, and each is omitted from the XML
        /// when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string template;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string groupDescription;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string templateXml;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 4)]
        public string type;

        /// <summary>
        /// The wire element is capitalised QueryString here, while SaveProcessStatus sends
        /// queryString. XML element names are case-sensitive, so the two are not interchangeable.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 5)]
        public string QueryString;

        public SaveProcessTemplateRequestBody()
        {
        }

        /// <summary>
        /// Assigns the fields unchanged; null or empty strings pass straight through. Example: (0,
        /// null, "g", "&lt;x/&gt;", null, null) emits only Id 0, groupDescription and templateXml.
        /// </summary>
        public SaveProcessTemplateRequestBody(int Id, string template, string groupDescription, string templateXml, string type, string QueryString)
        {
            this.Id = Id;
            this.template = template;
            this.groupDescription = groupDescription;
            this.templateXml = templateXml;
            this.type = type;
            this.QueryString = QueryString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class SaveProcessTemplateResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "SaveProcessTemplateResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public SaveProcessTemplateResponseBody Body;

        public SaveProcessTemplateResponse()
        {
        }

        public SaveProcessTemplateResponse(SaveProcessTemplateResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class SaveProcessTemplateResponseBody
    {
        /// <summary>
        /// Stays null when the response carries no result element, because null is also what
        /// EmitDefaultValue false omits on the way out.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string SaveProcessTemplateResult;

        public SaveProcessTemplateResponseBody()
        {
        }

        public SaveProcessTemplateResponseBody(string SaveProcessTemplateResult)
        {
            this.SaveProcessTemplateResult = SaveProcessTemplateResult;
        }
    }

    public partial class SaveProcessTemplateCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Output values supplied at completion, of which only the first is read.
        /// </summary>
        private object[] results;

        public SaveProcessTemplateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Rethrows a failed call's error, wrapped by the base class, or throws for a
                // cancelled call, before results is touched.
                base.RaiseExceptionIfNecessary();
                // An empty array here would throw IndexOutOfRangeException; a null first slot
                // yields a null Result.
                return ((string)(this.results[0]));
            }
        }
    }
}
