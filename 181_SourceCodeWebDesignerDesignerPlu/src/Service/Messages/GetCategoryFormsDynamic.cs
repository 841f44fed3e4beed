// Message contracts of the Forms service's GetCategoryFormsDynamic operation, in the form the client
// proxy (FormsWebServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetCategoryFormsDynamicRequest
    {
        /// <summary>
        /// With IsWrapped false no extra wrapper element is added. The Body member's own element,
        /// named after the operation, is the only child of the SOAP body. Changing this Name or
        /// Namespace changes the element the service receives.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetCategoryFormsDynamic", Namespace = "http://tempuri.org/", Order = 0)]
        public GetCategoryFormsDynamicRequestBody Body;

        public GetCategoryFormsDynamicRequest()
        {
        }

        /// <summary>
        /// Stores the given body as it is, without checking it for null.
        /// </summary>
        public GetCategoryFormsDynamicRequest(GetCategoryFormsDynamicRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetCategoryFormsDynamicRequestBody
    {
        /// <summary>
        /// Order fixes the element sequence: ConnectionString, categoryID, formID,
        /// selectedCategory. EmitDefaultValue false drops a null ConnectionString from the XML
        /// instead of writing it as nil.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string ConnectionString;

        /// <summary>
        /// This int has no EmitDefaultValue setting, so it is always written and an unset
        /// categoryID goes out as 0. The element name is the field name with its casing.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order = 1)]
        public int categoryID;

        /// <summary>
        /// A null formID is omitted, like ConnectionString.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string formID;

        [System.Runtime.Serialization.DataMemberAttribute(Order = 3)]
        public int selectedCategory;

        /// <summary>
        /// Leaves both strings null, so they are omitted on the wire, and both ints 0, so they are
        /// still sent.
        /// </summary>
        public GetCategoryFormsDynamicRequestBody()
        {
        }

        /// <summary>
        /// Example: (null, 5, "F1", 0) serializes as categoryID 5, formID F1, selectedCategory 0,
        /// with no ConnectionString element.
        /// </summary>
        public GetCategoryFormsDynamicRequestBody(string ConnectionString, int categoryID, string formID, int selectedCategory)
        {
            this.ConnectionString = ConnectionString;
            this.categoryID = categoryID;
            this.formID = formID;
            this.selectedCategory = selectedCategory;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetCategoryFormsDynamicResponse
    {
        /// <summary>
        /// The response element is the operation name plus Response, in the same namespace as the
        /// request.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetCategoryFormsDynamicResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetCategoryFormsDynamicResponseBody Body;

        public GetCategoryFormsDynamicResponse()
        {
        }

        public GetCategoryFormsDynamicResponse(GetCategoryFormsDynamicResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetCategoryFormsDynamicResponseBody
    {
        /// <summary>
        /// A null result is omitted when written. When read, a missing element leaves this field
        /// null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetCategoryFormsDynamicResult;

        public GetCategoryFormsDynamicResponseBody()
        {
        }

        public GetCategoryFormsDynamicResponseBody(string GetCategoryFormsDynamicResult)
        {
            this.GetCategoryFormsDynamicResult = GetCategoryFormsDynamicResult;
        }
    }

    public partial class GetCategoryFormsDynamicCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        /// <summary>
        /// results holds the call's return values, and this operation has one, at index 0. The base
        /// class keeps the error, the cancelled flag and the user state.
        /// </summary>
        public GetCategoryFormsDynamicCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws TargetInvocationException wrapping Error if the call failed, or
                // InvalidOperationException if it was cancelled. A handler should check those
                // before reading Result.
                base.RaiseExceptionIfNecessary();
                // The single return value is cast to string, and a value of another type would
                // throw InvalidCastException.
                return ((string)(this.results[0]));
            }
        }
    }
}
