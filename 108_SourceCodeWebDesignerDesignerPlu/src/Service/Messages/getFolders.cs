// Message contracts of the SharePoint service's getFolders operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.General.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getFoldersRequest
    {
        /// <summary>
        /// IsWrapped false makes this member the body element itself, named getFolders in the
        /// namespace given.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getFolders", Namespace = "http://tempuri.org/", Order = 0)]
        public getFoldersRequestBody Body;

        /// <summary>
        /// Leaves Body null until it is assigned.
        /// </summary>
        public getFoldersRequest()
        {
        }

        public getFoldersRequest(getFoldersRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getFoldersRequestBody
    {
        /// <summary>
        /// Members go out in Order 0 to 3. Null strings and an excludeDocSets of false are omitted
        /// because EmitDefaultValue is false, so a false flag reaches the service as a missing
        /// element rather than as false.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string siteUrl;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string listName;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string folderPath;

        /// <summary>
        /// For example, excludeDocSets true is written but false is not, and a null folderPath is
        /// skipped the same way.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public bool excludeDocSets;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getFoldersResponse
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getFoldersResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public getFoldersResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getFoldersResponseBody
    {
        /// <summary>
        /// The single string answer; null when it is absent from the reply.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getFoldersResult;
    }

    public partial class getFoldersCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        public getFoldersCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            // The array is held as passed, not copied.
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Turns a recorded error or cancellation into an exception before results[0] is
                // read, so reading Result on a failed call throws.
                base.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
