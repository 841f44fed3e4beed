/*
 * Broker settings to read, plus a call that clears the base URL and hands back its old value.
 */
namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage
{
    public interface IBrokerConfiguration
    {
        string CeElementsBaseUrl { get; }
        int LogMethodAfterDuration { get; }
        bool IsConfigured { get; }

        void ClearCeElementsBaseUrl(out string previousValue);
    }
}
