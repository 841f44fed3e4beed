namespace SourceCode.PdfConverter.Api.NetworkSecurity
{
    /// <summary>
    /// Whether a URL may be fetched; a refusal names the rule (ErrorLocation) and the value it refused.
    /// </summary>
    public sealed class NetworkSecurityFilterResult
    {
        public static readonly NetworkSecurityFilterResult Success = new NetworkSecurityFilterResult(true, null, null);

        private NetworkSecurityFilterResult(bool isSuccess, string errorLocation, string errorValue)
        {
            IsSuccess = isSuccess;
            ErrorLocation = errorLocation;
            ErrorValue = errorValue;
        }

        public bool IsSuccess { get; }

        public string ErrorLocation { get; }

        public string ErrorValue { get; }

        public static NetworkSecurityFilterResult Failure(string errorLocation, string errorValue)
        {
            return new NetworkSecurityFilterResult(false, errorLocation, errorValue);
        }
    }
}
