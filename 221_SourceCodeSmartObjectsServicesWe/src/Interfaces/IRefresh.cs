/*
 * Contract for a refresh operation: status, message, result, setting and SmartObject payload
 * strings, and checksums, plus methods that refresh the OData and workflow services and check
 * whether a refresh is enabled or due.
 */
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.WebApiSettings.ServiceObjects;

namespace SourceCode.SmartObjects.Services.WebApiSettings.Interfaces
{
    public interface IRefresh : ISettingBase
    {
        ServiceConfiguration ServiceConfiguration { get; set; }

        int HttpStatusCode { get; set; }

        string Message { get; set; }

        bool Result { get; set; }

        string SettingValues { get; set; }

        string SmartObjects { get; set; }

        string Deleted { get; set; }

        string ServiceType { get; set; }

        int? SmoChecksum { get; set; }

        int? CorsChecksum { get; set; }

        /// <summary>
        /// These two return the concrete Refresh class, while the check methods return the
        /// interface.
        /// </summary>
        Refresh RefreshODataService();

        Refresh RefreshWorkflowService();

        IRefresh CheckEnabled();

        IRefresh CheckForRefresh();
    }
}
