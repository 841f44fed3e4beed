// Message contracts of the SharePoint service's getInfoPathMappingFieldsByLocation operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.General.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getInfoPathMappingFieldsByLocationRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getInfoPathMappingFieldsByLocation", Namespace = "http://tempuri.org/", Order = 0)]
        public getInfoPathMappingFieldsByLocationRequestBody Body;

        /// <summary>
        /// This creates an empty request whose Body is null until set.
        /// </summary>
        public getInfoPathMappingFieldsByLocationRequest()
        {
        }

        /// <summary>
        /// The given body is assigned unchanged; null is not checked.
        /// </summary>
        public getInfoPathMappingFieldsByLocationRequest(getInfoPathMappingFieldsByLocationRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getInfoPathMappingFieldsByLocationRequestBody
    {
        /// <summary>
        /// Order 0 puts siteUrl first. With EmitDefaultValue false, a null value produces no
        /// element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string siteUrl;

        /// <summary>
        /// xsnLocation is sent second, after siteUrl. When null, it is left out of the message
        /// instead of being sent empty.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string xsnLocation;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getInfoPathMappingFieldsByLocationResponse
    {
        /// <summary>
        /// This is filled from the reply element getInfoPathMappingFieldsByLocationResponse.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getInfoPathMappingFieldsByLocationResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public getInfoPathMappingFieldsByLocationResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getInfoPathMappingFieldsByLocationResponseBody
    {
        /// <summary>
        /// This holds the reply's single string result, or null if the element is absent.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getInfoPathMappingFieldsByLocationResult;
    }

    public partial class getInfoPathMappingFieldsByLocationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// These are the values produced when the asynchronous call finishes; Result reads position
        /// 0.
        /// </summary>
        private object[] results;

        /// <summary>
        /// Error, cancellation and user state go to AsyncCompletedEventArgs; the results array is
        /// stored here.
        /// </summary>
        public getInfoPathMappingFieldsByLocationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // This rethrows the stored error wrapped in TargetInvocationException, or throws
                // InvalidOperationException if the call was cancelled.
                base.RaiseExceptionIfNecessary();
                // The first element is returned as a string; a null element gives null.
                return ((string)(this.results[0]));
            }
        }
    }
}
