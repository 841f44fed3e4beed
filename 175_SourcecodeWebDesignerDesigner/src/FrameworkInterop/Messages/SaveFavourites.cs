// Message contracts of the FrameworkInterop service's SaveFavourites operation, in the form the client
// proxy (FrameworkInteropSoapClient) sends and reads them.
namespace Sourcecode.WebDesigner.Designer.FrameworkInterop
{
    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class SaveFavouritesRequest
    {
        /// <summary>
        /// The request is unwrapped, so this body is written as the single SaveFavourites element
        /// of the SOAP body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "SaveFavourites", Namespace = "http://tempuri.org/", Order = 0)]
        public SaveFavouritesRequestBody Body;

        public SaveFavouritesRequest()
        {
        }

        public SaveFavouritesRequest(SaveFavouritesRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class SaveFavouritesRequestBody
    {
        /// <summary>
        /// Members go out in Order sequence: xml, fullName, type, QueryString. Each member is
        /// omitted when null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string xml;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 1)]
        public string fullName;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 2)]
        public string type;

        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 3)]
        public string QueryString;

        public SaveFavouritesRequestBody()
        {
        }

        /// <summary>
        /// Copies the four arguments in wire order without validation. A null xml sends no xml
        /// element at all, while an empty string sends an empty one.
        /// </summary>
        public SaveFavouritesRequestBody(string xml, string fullName, string type, string QueryString)
        {
            this.xml = xml;
            this.fullName = fullName;
            this.type = type;
            this.QueryString = QueryString;
        }
    }

    [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
    public partial class SaveFavouritesResponse
    {
        /// <summary>
        /// The reply is taken from a SaveFavouritesResponse element that sits directly in the SOAP
        /// body.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name = "SaveFavouritesResponse", Namespace = "http://tempuri.org/", Order = 0)]
        public SaveFavouritesResponseBody Body;

        public SaveFavouritesResponse()
        {
        }

        public SaveFavouritesResponse(SaveFavouritesResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [System.Runtime.Serialization.DataContractAttribute(Namespace = "http://tempuri.org/")]
    public partial class SaveFavouritesResponseBody
    {
        /// <summary>
        /// The operation's only returned value, which is null when the service leaves it out.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false, Order = 0)]
        public string SaveFavouritesResult;

        public SaveFavouritesResponseBody()
        {
        }

        public SaveFavouritesResponseBody(string SaveFavouritesResult)
        {
            this.SaveFavouritesResult = SaveFavouritesResult;
        }
    }

    public partial class SaveFavouritesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Holds the outputs of the async call, with the reply string at index 0.
        /// </summary>
        private object[] results;

        public SaveFavouritesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public string Result
        {
            get
            {
                // Throws TargetInvocationException for a failed call or InvalidOperationException
                // for a cancelled one, before any result is read.
                base.RaiseExceptionIfNecessary();
                // Casts the first output to string. Null passes through, and any other type throws
                // InvalidCastException.
                return ((string)(this.results[0]));
            }
        }
    }
}
