// Message contracts of the FrameworkInterop service's AddCategory operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class AddCategoryRequest
    {
        /// <summary>
        /// The class sets IsWrapped to false, so no wrapper element is added around the body, and
        /// this member is itself the top-level body element, named AddCategory.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "AddCategory", Namespace = "http://tempuri.org/", Order = 0)]
        public AddCategoryRequestBody Body;

        public AddCategoryRequest()
        {
        }

        public AddCategoryRequest(AddCategoryRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class AddCategoryRequestBody
    {
        /// <summary>
        /// EmitDefaultValue=false means a null connection string is left out of the serialized body
        /// rather than written as nil. The Order values 0 to 3 fix the element sequence.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string connectionString;

        /// <summary>
        /// Without EmitDefaultValue=false, this int is always written, even when it is 0.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order = 1)]
        public int parentCategoryId;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string name;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string description;

        public AddCategoryRequestBody()
        {
        }

        /// <summary>
        /// Each argument goes to the field of the same name. The parameter order matches the
        /// serialization Order of the fields.
        /// </summary>
        public AddCategoryRequestBody(string connectionString, int parentCategoryId, string name, string description)
        {
            this.connectionString = connectionString;
            this.parentCategoryId = parentCategoryId;
            this.name = name;
            this.description = description;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class AddCategoryResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "AddCategoryResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public AddCategoryResponseBody Body;

        public AddCategoryResponse()
        {
        }

        public AddCategoryResponse(AddCategoryResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class AddCategoryResponseBody
    {
        /// <summary>
        /// A null result is not emitted, and an absent element deserializes back to null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string AddCategoryResult;

        public AddCategoryResponseBody()
        {
        }

        public AddCategoryResponseBody(string AddCategoryResult)
        {
            this.AddCategoryResult = AddCategoryResult;
        }
    }

    public partial class AddCategoryCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Holds the operation's outputs. Only element 0, the string result, is read.
        /// </summary>
        private object[] results;

        public AddCategoryCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws if the call completed with an error or was cancelled, so results are
                // never read from a failed operation.
                base.RaiseExceptionIfNecessary();
                // The cast assumes element 0 is a string or null. Any other type throws
                // InvalidCastException.
                return ((string)(this.results[0]));
            }
        }
    }
}
