/*
 * Adapts the inherited BadgerGatewayClient operations to IIdentityGatewayClient, letting callers
 * configure identity providers, run syncs and query results per environment. Each constructor ends
 * in the four-argument one, which passes the URI and key to the base class and also stores the
 * URI, key and formatted API version in static GlobalVariables. Each public operation follows one
 * pattern: log a start event, call one or two base methods, log an error and rethrow on failure,
 * and log a stop event in finally. Because of that finally, the stop event is logged whether the
 * call succeeds or throws.
 */
using SourceCode.Powershell.GatewayMicro;
using SourceCode.Powershell.GatewayMicro.Net.Badger;
using SourceCode.Sync.Runtime.Cloud.Configuration;
using SourceCode.Sync.Runtime.Cloud.Interfaces;
using SourceCode.Sync.Runtime.Cloud.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.Sync.Runtime.Cloud
{
    internal class GatewayClient : BadgerGatewayClient, IIdentityGatewayClient
    {
    /// <summary>
    /// Set once in the constructor and used by every operation for its start, error and stop
    /// events.
    /// </summary>
    private readonly ICloudIdentityLogger Logger;

    /// <summary>
    /// Uses CloudIdentityLogger.Default as the logger.
    /// </summary>
    public GatewayClient(Uri badgerUri,
                  string subscriptionKey,
                  string apiVersion)
      :this(badgerUri, subscriptionKey, apiVersion, CloudIdentityLogger.Default)
    {
    }

    /// <summary>
    /// Takes the gateway URL, APIM key and API version from a configuration response. The URL goes
    /// through Config.EnsureTrailingSlash before the Uri is built, and new Uri throws if the result
    /// is not an absolute URI.
    /// </summary>
    internal GatewayClient(ConfigurationResponse configResponse)
      :this(new Uri(Config.EnsureTrailingSlash(configResponse.BadgerUrl)), configResponse.ApimKey, configResponse.BadgerApiVersion)
    {
    }

    internal GatewayClient(Uri badgerUri,
      string subscriptionKey,
      string apiVersion,
      ICloudIdentityLogger logger)
      : base(badgerUri, subscriptionKey)
    {
      Logger = logger;

      // These are static assignments, so each new client overwrites the values that earlier
      // clients set.
      GlobalVariables.BadgerUri = badgerUri;
      GlobalVariables.SubscriptionKey = subscriptionKey;
      // Only the URI and key reach the base class. The API version is kept only here, after
      // Config.EnsureVersionFormat.
      GlobalVariables.BadgerApiVersion = Config.EnsureVersionFormat(apiVersion);
    }

    /// <summary>
    /// environmentId is ignored and only ValidateBadger decides the outcome. On failure, the out
    /// string becomes the exception message, so the method either returns true or throws and never
    /// returns false.
    /// </summary>
    public bool CheckConnectivity(Guid environmentId)
    {
      if (!ValidateBadger(out string url))
      {
        throw new Exception(url);
      }

      return true;
    }

    public void ConfigureAzureAdProvider(Guid environmentId, string providerName, Guid tenantId)
    {
      try
      {
        // The start call sits inside try, so if the logger itself throws, that exception is still
        // logged as an error, rethrown, and followed by a stop event.
        Logger.ConfigureAzureAdProviderStart(environmentId, providerName, tenantId);

        ConfigureAadProvider(environmentId, providerName, tenantId);
      }
      catch (Exception e)
      {
        Logger.ConfigureAzureAdProviderError(environmentId, e);
        // A bare throw rethrows the original exception with its stack trace intact.
        throw;
      }
      finally
      {
        Logger.ConfigureAzureAdProviderStop(environmentId);
      }
    }

    public void ConfigureProviderDatabase(Guid environmentId, string providerName, string serverName, string databaseName, string userName, string password, ProviderType providerType)
    {
      try
      {
        Logger.ConfigureProviderDatabaseStart(environmentId, providerName, serverName, databaseName, userName, password, providerType);

        // The SQL settings are applied before the provider is pointed at the database. If this
        // call throws, SetIdentityProviderDatabase does not run.
        SetSqlDatabaseConfig(serverName, databaseName, userName, password);

        SetIdentityProviderDatabase(environmentId, providerName, serverName, databaseName, providerType);
      }
      catch (Exception e)
      {
        Logger.ConfigureProviderDatabaseError(environmentId, e);
        throw;
      }
      finally
      {
        Logger.ConfigureProviderDatabaseStop(environmentId);
      }
    }

    public void ConfigureProviderSchedule(Guid environmentId, string providerName, TimeSpan period, bool enabled, ProviderType providerType)
    {
      try
      {
        Logger.ConfigureProviderScheduleStart(environmentId, providerName, period, enabled, providerType);

        // The period is set before the enabled flag. If setting the period fails, the schedule
        // status is left unchanged.
        SetIdentityProviderSchedule(environmentId, providerName, period, providerType);

        SetIdentityProviderScheduleStatus(environmentId, providerName, enabled, providerType);
      }
      catch (Exception e)
      {
        Logger.ConfigureProviderScheduleError(environmentId, e);
        throw;
      }
      finally
      {
        Logger.ConfigureProviderScheduleStop(environmentId);
      }
    }

    public void ConfigureSharePointOnlineProvider(Guid environmentId, string providerName, string siteUrl, Guid sharePointTenantId, string sharePointResourceId)
    {
      try
      {
        Logger.ConfigureSharePointOnlineProviderStart(environmentId, providerName, siteUrl, sharePointTenantId, sharePointResourceId);

        ConfigureSpoProvider(environmentId, providerName, siteUrl, sharePointTenantId, sharePointResourceId);
      }
      catch (Exception e)
      {
        Logger.ConfigureSharePointOnlineProviderError(environmentId, e);
        throw;
      }
      finally
      {
        Logger.ConfigureSharePointOnlineProviderStop(environmentId);
      }
    }

    public void StartProviderSync(Guid environmentId, string providerName, ProviderType providerType, bool skipDeleted)
    {
      try
      {
        // skipDeleted goes only to ExecuteProviderSync and is not part of the start event.
        Logger.StartProviderSyncStart(environmentId, providerName, providerType);

        ExecuteProviderSync(environmentId, providerName, providerType, skipDeleted);
      }
      catch (Exception e)
      {
        Logger.StartProviderSyncError(environmentId, e);
        throw;
      }
      finally
      {
        Logger.StartProviderSyncStop(environmentId);
      }
    }

    public IList<GetSyncProgressResponse> GetSyncAudit(Guid environmentId, string providerName, ProviderType providerType)
    {
      try
      {
        Logger.GetSyncAuditStart(environmentId, providerName, providerType);

        // ToList enumerates the whole result inside try. Errors raised while enumerating are
        // therefore logged here, and the stop event comes after the full fetch.
        return GetIdentityProviderSyncAuditEntries(environmentId, providerName, providerType).ToList();
      }
      catch (Exception e)
      {
        Logger.GetSyncAuditError(environmentId, e);
        throw;
      }
      finally
      {
        Logger.GetSyncAuditStop(environmentId);
      }
    }

    public IList<ListProviderConfigurationResponse> ListProviderConfiguration(Guid environmentId)
    {
      try
      {
        Logger.ListProviderConfigurationStart(environmentId);

        // As in GetSyncAudit, materializing the list inside try keeps enumeration errors within
        // the logged scope.
        return ListIdentityProviderConfiguration(environmentId).ToList();
      }
      catch (Exception e)
      {
        Logger.ListProviderConfigurationError(environmentId, e);
        throw;
      }
      finally
      {
        Logger.ListProviderConfigurationStop(environmentId);
      }
    }

    public GetAadProviderConfigResponse GetAzureAdProviderConfig(Guid environmentId, string providerName)
    {
      try
      {
        Logger.GetAadProviderConfigStart(environmentId, providerName);

        // The base response is returned as is, with no conversion.
        return GetAadProviderConfig(environmentId, providerName);
      }
      catch (Exception e)
      {
        Logger.GetAadProviderConfigError(environmentId, e);
        throw;
      }
      finally
      {
        Logger.GetAadProviderConfigStop(environmentId);
      }
    }

    public GetSpoProviderConfigResponse GetSharePointOnlineProviderConfig(Guid environmentId, string providerName)
    {
      try
      {
        Logger.GetSpoProviderConfigStart(environmentId, providerName);

        // This is the SharePoint Online counterpart of GetAzureAdProviderConfig and is logged the
        // same way.
        return GetSpoProviderConfig(environmentId, providerName);
      }
      catch (Exception e)
      {
        Logger.GetSpoProviderConfigError(environmentId, e);
        throw;
      }
      finally
      {
        Logger.GetSpoProviderConfigStop(environmentId);
      }
    }
  }
}
