using SmartObjectService.Web.DataContexts;
using SmartObjectService.Web.Models;
using SmartObjectService.Web.OData;

using SourceCode.Web.Api.Common.Caching;
using SourceCode.Web.Api.Common.Logging;
using SourceCode.Web.Api.Common.Sync;
using SourceCode.Web.Api.Common.Extensions;
using SourceCode.Web.Api.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Web.Http;
using System.Web.Routing;
using System.Diagnostics;

namespace SmartObjectService.Web
{
  public sealed class SmartObjectSettingsSync : SettingSyncStrategy<SmartObjectSettingsSync>
  {
    /// <summary>
    /// Shared across all instances: 1 while a refresh runs, 0 otherwise, so timer ticks and the
    /// startup call never overlap.
    /// </summary>
    static int _smoSettingsRefreshRunning = 0;

    internal SmartObjectSettingsSync(IApplicationCache cache) : base(Constants.ServiceType, cache)
    {
    }

    internal SmartObjectSettingsSync(IRefreshContext context, IApplicationCache cache) : base(Constants.ServiceType, context, cache)
    {
    }

    public new static Timer Start(IApplicationCache cache, TimeSpan interval) => Start(() => new SmartObjectSettingsSync(cache), interval);

    public new static void Execute(IApplicationCache cache, HttpConfiguration configuration) => Execute(() => new SmartObjectSettingsSync(cache), configuration);

    /// <summary>
    /// Executes the sync strategy for SmartObject/Service settings
    /// </summary>
    /// <param name="state">A potential update version number for v2 sync strategy or, legacy. HttpConfiguration object, when using v3 or newer sync strategy.</param>
    public override IApplicationCache Execute(object state)
    {
      Guid execId = Guid.NewGuid();
      DevLog.Debug("{1} - Starting OData service refresh [{0}]", DateTime.UtcNow, execId);
      IApplicationCache workingCache = null;
      // Only the caller that flips 0 to 1 proceeds; any other returns null at once, which the
      // strategy treats as nothing changed.
      if (Interlocked.CompareExchange(ref _smoSettingsRefreshRunning, 1, 0) != 0)
      {
        DevLog.Warn("{1} - Execute already in progress; abandoning. [Local: {0}]", DateTime.Now, execId);
        return null;
      }

      // Anything that is not an HttpConfiguration, such as a version number, falls back to the
      // global configuration.
      HttpConfiguration configuration = state as HttpConfiguration ?? GlobalConfiguration.Configuration;
      if (configuration == null)
      {
        DevLog.Warn("HttpConfiguration is null; aborting sync execution.");
        // This early return skips the finally block, so the running flag stays at 1 and later
        // refreshes are abandoned.
        return _liveCache;
      }

      // BeginScope may be null when no resolver is set; using on null is allowed and simply
      // disposes nothing.
      using (configuration.DependencyResolver?.BeginScope())
      {
        var sw = new Stopwatch();
        sw.Start();
        Guid sessId = default(Guid);
        try
        {
          sessId = execId;
          // A null result means the settings did not change, and the refresh ends here.
          workingCache = base.Execute(state);
          if (workingCache == null)
          {
            //Cache did not change. Abort refresh.
            return workingCache;
          }
          try
          {
            var settingsCtx = configuration.DependencyResolver?.GetService(typeof(ISmartObjectSettingsContext)) as ISmartObjectSettingsContext;
            DevLog.WarnIfNull(settingsCtx, "Failed to obtain settings context from dependency resolver.");

            bool enabled = false;
            // A missing or unreadable ENABLE setting counts as disabled; the value is used only
            // when TryGetSettingValue succeeds.
            enabled = SmartObjectSettingsContext.TryGetSettingValue(workingCache, Constants.ServiceEnabledKey, out enabled) && enabled;
            if (!enabled)
            {
              DevLog.Debug("OData service is {0}. Blanking out routes", enabled);
              // NOTE: we may have disabled the service through the settings - BUT, we want to allow the service to be able to be re-enabled through a settings
              // change. So...
              // 1. We need to keep our cache intact, in case it's re-enabled. Otherwise we wouldn't be able to re-enable the service without a system reboot.
              // 2. We need to GET the latest settings, so that the refresh will happen when the user sets that switch.
              SmartObjectSettingsContext.Reload(workingCache);
              // The live cache is swapped for an empty one so that re-enabling later looks like a
              // change and rebuilds every route.
              _liveCache = new ApplicationCache(new System.Collections.Concurrent.ConcurrentDictionary<object, object>());
              // Mapping an empty facade list leaves only the fixed routes, so no SmartObject
              // entity sets are served.
              RefreshSmartObjects(configuration, settingsCtx, new SmartObjectFacade[0]);
              return null; // Returning null tells the strategy nothing has changed. Settings will update next refresh.
            }

            DevLog.Debug("\t\t\tCalling Reload.");
            // Routes and the live cache update only when Reload reports success; on failure the
            // previous routes stay in place.
            if (settingsCtx != null && settingsCtx.Reload(_liveCache, workingCache))
            {
              if (settingsCtx?.SmartObjects?.Values != null)
              {
                DevLog.Debug("\t\t\tMaking call to refresh the new {0} routes.", settingsCtx.SmartObjects?.Values.Count);
                RefreshSmartObjects(settingsCtx, configuration);
              }

              DevLog.Debug("\t\t\tCalling TryCopyTo to update \"LiveCache\".");
              // The live cache is updated only after routes are rebuilt, so a failed mapping
              // leaves the old cache to compare against next time.
              if (!workingCache.TryCopyTo(ref _liveCache))
              {
                DevLog.Warn("Failed to copy working cache to live cache.");
              }
            }
            else
            {
              DevLog.Warn("Failed to reload Delta SmosFacades in delta cache into liveCache");
            }
          }
          catch (Exception ex)
          {
            // Inner errors are logged and swallowed; workingCache is still returned, so the
            // strategy may treat this run as applied.
            DevLog.Warn(ex, "Unexpected error while refreshing in-memory cache.");
          }
        }
        catch (Exception ex)
        {
          DevLog.Warn(ex, "Failed on Execute");
        }
        finally
        {
          sw.Stop();
          DevLog.Debug("{1} - OData service refresh complete. Elapsed time: [{0}]", sw.Elapsed.ToString("c"), sessId);
          // Always resets the flag, including on early returns inside the scope, so the next tick
          // can run.
          Interlocked.Exchange(ref _smoSettingsRefreshRunning, 0);
        }
      }
      return workingCache;
    }
    /// <summary>
    /// Get SmartObjects from persistent cache and remap routes.
    /// </summary>
    private void RefreshSmartObjects(HttpConfiguration configuration, ISmartObjectSettingsContext settingsContext, IEnumerable<SmartObjectFacade> smartObjects)
    {
      var odataMapper = new SmartObjectODataMapper(settingsContext, smartObjects);
      RefreshSmartObjects(odataMapper, configuration);
    }

    internal void RefreshSmartObjects(ISmartObjectSettingsContext settingsContext, HttpConfiguration configuration)
    {
      var odataMapper = new SmartObjectODataMapper(settingsContext);
      RefreshSmartObjects(odataMapper, configuration);
    }

    private void RefreshSmartObjects(SmartObjectODataMapper odataMapper, HttpConfiguration configuration)
    {
      var sw = new Stopwatch();
      sw.Start();

      DevLog.Debug($"Starting ODataMapper.");
      SourceCode.Web.Api.Common.Logging.DevLog.Debug("Finishing ODataMapper. {0}", sw.Elapsed.ToString("c"));
      sw.Restart();
      SourceCode.Web.Api.Common.Logging.DevLog.Debug("Starting RefreshRoutes.");
      odataMapper.RefreshRoutes(configuration, RouteTable.Routes, 
        (config, sos) => WebApiConfig.MapHttpRoutes(config, sos));
      // The initializer must run again after routes change, or Web API keeps its old route and
      // controller state.
      configuration.Initializer.Invoke(configuration);

      sw.Stop();
      SourceCode.Web.Api.Common.Logging.DevLog.Debug("Finished mapping routes. {0}", sw.Elapsed.ToString("c"));
    }
  }
}
