// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>The answer of the service for one attachment of a CreateAttachment request.</summary>
    public class CreateAttachmentResponse
    {
        internal CreateAttachmentResponse(ServiceError errorCode, string errorMessage)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }

        public ServiceError ErrorCode { get; private set; }
        public string ErrorMessage { get; private set; }
    }
}
