// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>The response codes the service answers with; a code not listed reads as ErrorInternalServerError.</summary>
    public enum ServiceError
    {
        NoError,
        ErrorInternalServerError,
        ErrorIrresolvableConflict,
        ErrorNonExistentMailbox,
        ErrorSendAsDenied,
        ErrorServerBusy,
        ErrorItemNotFound,
        ErrorCreateAttachmentSizeLimitExceeded,
        ErrorSubmissionQuotaExceeded,
        ErrorInvalidRecipients,
        ErrorAccessDenied,
        ErrorQuotaExceeded,
        ErrorItemSave,
        ErrorInvalidPropertyValue,
    }
}
