// Message contracts of the SharePoint service's getInfoPathViewsAndFieldsFromLocation operation, in the form the client proxy
// (SilverlightServiceSoapClient) sends and reads them.
namespace SourceCode.WebDesigner.DesignerPlugin.General.Service
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getInfoPathViewsAndFieldsFromLocationRequest
    {
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getInfoPathViewsAndFieldsFromLocation", Namespace = "http://tempuri.org/", Order = 0)]
        public getInfoPathViewsAndFieldsFromLocationRequestBody Body;

        /// <summary>
        /// This creates a request with a null Body that must be set before sending.
        /// </summary>
        public getInfoPathViewsAndFieldsFromLocationRequest()
        {
        }

        /// <summary>
        /// The supplied body is assigned directly with no null check.
        /// </summary>
        public getInfoPathViewsAndFieldsFromLocationRequest(getInfoPathViewsAndFieldsFromLocationRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getInfoPathViewsAndFieldsFromLocationRequestBody
    {
        /// <summary>
        /// Unlike the neighbouring operations, the first parameter here is rootSiteUrl rather than
        /// siteUrl. The element name must match the service exactly. A null value is omitted.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string rootSiteUrl;

        /// <summary>
        /// xsnLocation is placed after rootSiteUrl because of Order 1. A null value produces no
        /// element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string xsnLocation;

    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class getInfoPathViewsAndFieldsFromLocationResponse
    {
        /// <summary>
        /// This is filled from the reply element getInfoPathViewsAndFieldsFromLocationResponse.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "getInfoPathViewsAndFieldsFromLocationResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public getInfoPathViewsAndFieldsFromLocationResponseBody Body;
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class getInfoPathViewsAndFieldsFromLocationResponseBody
    {
        /// <summary>
        /// This holds the single string answer, or null when the reply omits it.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string getInfoPathViewsAndFieldsFromLocationResult;
    }

    public partial class getInfoPathViewsAndFieldsFromLocationCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// These are the values passed in on completion of the asynchronous call; Result uses index
        /// 0.
        /// </summary>
        private object[] results;

        public getInfoPathViewsAndFieldsFromLocationCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            // The array is stored as given; exception, cancellation and state go to the base
            // class.
            this.results = results;
        }

        public string Result
        {
            get
            {
                // This throws TargetInvocationException for a failed call or
                // InvalidOperationException for a cancelled one, before any array access.
                base.RaiseExceptionIfNecessary();
                // The first element is cast to string and returned.
                return ((string)(this.results[0]));
            }
        }
    }
}
