/*
 * Logging contract for cloud identity operations, in which every member takes the environment id
 * first. Most operations come as Start, Error or Failed, and Stop triples. Start members receive
 * that operation's inputs, and Error members receive the exception. Stop members mostly take only
 * the id; InitStop adds the link status and GetPearlConfigStop adds the result. ConfigProvider
 * calls the GetPearlConfig members.
 */
using SourceCode.Powershell.GatewayMicro.Net.Badger;
using SourceCode.Sync.Runtime.Cloud.Configuration;

using System;

namespace SourceCode.Sync.Runtime.Cloud.Interfaces
{
    internal interface ICloudIdentityLogger
    {
        void ExecuteError(Guid environmentId, Exception e);

        void ExecuteStart(Guid environmentId, string serviceName);

        void ExecuteStop(Guid environmentId);

        void GetSyncAuditStop(Guid environmentId);

        void GetSyncAuditError(Guid environmentId, Exception e);

        void GetSyncAuditStart(Guid environmentId, string providerName, ProviderType providerType);

        void StartProviderSyncError(Guid environmentId, Exception e);

        void StartProviderSyncStart(Guid environmentId, string providerName, ProviderType providerType);

        void StartProviderSyncStop(Guid environmentId);

        void ConfigureSharePointOnlineProviderError(Guid environmentId, Exception e);

        /// <summary>
        /// The parameters follow the same order as
        /// IIdentityGatewayClient.ConfigureSharePointOnlineProvider.
        /// </summary>
        void ConfigureSharePointOnlineProviderStart(Guid environmentId, string providerName, string siteUrl, Guid sharePointTenantId, string sharePointResourceId);

        void ConfigureSharePointOnlineProviderStop(Guid environmentId);

        void ConfigureProviderScheduleError(Guid environmentId, Exception e);

        void ConfigureAzureAdProviderStart(Guid environmentId, string providerName, Guid tenantId);

        void ConfigureProviderScheduleStart(Guid environmentId, string providerName, TimeSpan period, bool enabled, ProviderType providerType);

        void ConfigureProviderScheduleStop(Guid environmentId);

        void ConfigureProviderDatabaseError(Guid environmentId, Exception e);

        /// <summary>
        /// The user name and password are received as plain string arguments, the same as the
        /// matching gateway call.
        /// </summary>
        void ConfigureProviderDatabaseStart(Guid environmentId, string providerName, string serverName, string databaseName, string userName, string password, ProviderType providerType);

        void ConfigureProviderDatabaseStop(Guid environmentId);

        void ConfigureAzureAdProviderError(Guid environmentId, Exception e);

        void ConfigureAzureAdProviderStop(Guid environmentId);

        void ListProviderConfigurationError(Guid environmentId, Exception e);

        void ListProviderConfigurationStart(Guid environmentId);

        void ListProviderConfigurationStop(Guid environmentId);

        void GetSpoProviderConfigStart(Guid environmentId, string providerName);

        void GetSpoProviderConfigError(Guid environmentId, Exception e);

        void GetSpoProviderConfigStop(Guid environmentId);

        void GetAadProviderConfigStart(Guid environmentId, string providerName);

        void GetAadProviderConfigError(Guid environmentId, Exception e);

        void GetAadProviderConfigStop(Guid environmentId);

        void InitStart(Guid environmentId);

        void InitFailed(Guid environmentId, Exception e);

        void InitStop(Guid environmentId, bool badgerLinkStatus);

        void GetPearlConfigStart(Guid environmentId, string uriString, string version, string thumbprint);

        /// <summary>
        /// ConfigProvider uses this overload to log the error text from a failed connectivity
        /// check.
        /// </summary>
        void GetPearlConfigFailed(Guid environmentId, string error);

        /// <summary>
        /// ConfigProvider uses this overload for any exception it catches, including the one it
        /// throws after a failed connectivity check, so a single failure can produce two entries.
        /// </summary>
        void GetPearlConfigFailed(Guid environmentId, Exception e);

        /// <summary>
        /// The result is null when the fetch failed, because ConfigProvider calls this from a
        /// finally block.
        /// </summary>
        void GetPearlConfigStop(Guid environmentId, ConfigurationResponse result);
    }
}
