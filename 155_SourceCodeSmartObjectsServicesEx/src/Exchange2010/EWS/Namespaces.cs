namespace SourceCode.SmartObjects.Services.ExchangeManagementService.Exchange2010.EWS
{
    /// <summary>
    /// The XML namespaces of the EWS types and messages schemas.
    /// </summary>
    internal static class Namespaces
    {
        public const string Types = "http://schemas.microsoft.com/exchange/services/2006/types";
        public const string Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";
    }
}
