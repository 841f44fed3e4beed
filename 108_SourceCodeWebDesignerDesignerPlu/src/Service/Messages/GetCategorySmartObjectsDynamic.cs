// Message contracts of the SharePoint service's GetCategorySmartObjectsDynamic operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.General.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetCategorySmartObjectsDynamicRequest
    {
        /// <summary>
        /// With IsWrapped false there is no extra wrapper element: this member is itself the SOAP
        /// body element, named after the operation, so its name and namespace must match the
        /// service's.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetCategorySmartObjectsDynamic", Namespace = "http://tempuri.org/", Order = 0)]
        public GetCategorySmartObjectsDynamicRequestBody Body;

        /// <summary>
        /// Leaves Body null until it is assigned.
        /// </summary>
        public GetCategorySmartObjectsDynamicRequest()
        {
        }

        public GetCategorySmartObjectsDynamicRequest(GetCategorySmartObjectsDynamicRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetCategorySmartObjectsDynamicRequestBody
    {
        /// <summary>
        /// EmitDefaultValue false drops any member still at its default, and Order fixes the
        /// element sequence: smartObjectServer, categoryId, smartObjectId, smartObjectCategoryId.
        /// For example, categoryId 0, smartObjectId null and smartObjectCategoryId 4 send only
        /// smartObjectServer and smartObjectCategoryId, so the service sees missing elements rather
        /// than zero or null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string smartObjectServer;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public int categoryId;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string smartObjectId;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public int smartObjectCategoryId;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class GetCategorySmartObjectsDynamicResponse
    {
        /// <summary>
        /// Filled by deserializing the reply; this type declares no constructor of its own.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetCategorySmartObjectsDynamicResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public GetCategorySmartObjectsDynamicResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class GetCategorySmartObjectsDynamicResponseBody
    {
        /// <summary>
        /// Null when the reply has no result element, which is also how a null result arrives,
        /// given EmitDefaultValue false.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string GetCategorySmartObjectsDynamicResult;
    }

    public partial class GetCategorySmartObjectsDynamicCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        public GetCategorySmartObjectsDynamicCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws if the call failed or was cancelled (TargetInvocationException around
                // Error, or InvalidOperationException), so check Error and Cancelled before
                // reading Result; otherwise results[0] holds the reply string.
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
