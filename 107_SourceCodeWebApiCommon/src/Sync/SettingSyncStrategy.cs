namespace SourceCode.Web.Api.Common.Sync
{
  using System;
  using System.Collections.Concurrent;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading;
  using System.Web.Http;
  using Caching;
  using DataContexts;
  using Interfaces;
  using Logging;
  using Newtonsoft.Json;
  using SourceCode.Security.OAuth;

  /// <summary>
  /// Specifies common behavior shared by setting synchronization strategies.
  /// </summary>
  /// <typeparam name="T">The type of setting synchronization strategy to use.</typeparam>
  public class SettingSyncStrategy<T> : ISettingSyncStrategy
    where T : class, ISettingSyncStrategy
  {
    /// <summary>
    /// Defines a semaphore to prevent concurrent access to the <see cref="Execute(object)"/> method.
    /// <para>A value of <code>0</code> allows access, <code>1</code> indicates a refresh is already in progress.</para>
    /// </summary>
    private static int _refreshRunning = 0;

    private const string CorsPrefix = "cors_";

    private readonly IRefreshContext _context;
    private readonly string _serviceType;

    /// <summary>
    /// Provides access to the live singleton cache.
    /// </summary>
    protected IApplicationCache _liveCache;

    /// <summary>
    /// Used to enforce a singleton-only instance.
    /// </summary>
    protected static T _instance;

    /// <summary>
    /// Initializes a new instance of the <see cref="SettingSyncStrategy{T}"/> class.
    /// </summary>
    /// <param name="cache">A reference to the live cache object.</param>
    /// <param name="serviceType">
    /// e.g. Web, WebApi, Workflow, etc.
    /// </param>
    protected SettingSyncStrategy(string serviceType, IApplicationCache cache)
      : this(serviceType, null, cache)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SettingSyncStrategy{T}"/> class.
    /// </summary>
    /// <param name="serviceType">
    /// e.g. Web, WebApi, Workflow, etc.
    /// </param>
    /// <param name="context">An instance of refresh context to use.</param>
    /// <param name="cache">A reference to the live cache object.</param>
    protected SettingSyncStrategy(string serviceType, IRefreshContext context, IApplicationCache cache)
    {
      DevLog.WarnIfNull(serviceType, "Null service type passed to sync strategy.");
      _serviceType = serviceType ?? "NOT_SPECIFIED";
      _context = context ?? Utils.Resolve<IRefreshContext>();
      _liveCache = cache;
      DevLog.WarnIfNull(_liveCache, "Null cache object passed to {0}.ctor()", nameof(SettingSyncStrategy<T>));
    }

    /// <summary>
    /// Starts a timer that syncs service settings.
    /// </summary>
    /// <param name="constructor">Used by the singleton to create an instance of <see cref="T"/>, if required.</param>
    /// <param name="interval">The fixed <see cref="TimeSpan"/> interval that the timer thread is signaled for.</param>
    /// <returns>An instance of <see cref="Timer"/>, or <c>null</c>.</returns>
    protected static Timer Start(Func<T> constructor, TimeSpan interval)
    {
      // Returns the shared singleton, building it on first use. The null check and assignment are
      // not atomic, so two first callers racing here may each run the constructor.
      var instance = GetSingleton(constructor);
      if (instance == null)
      {
        DevLog.Warn("Failed to get singleton instance of [{0}]; thread timer NOT created.");
        return null;
      }

      // Timer rejects negative due times other than -1, so a negative interval is clamped to zero
      // instead of throwing.
      if (interval.Ticks < 0)
      {
        interval = new TimeSpan(0);
      }

      // Start timer thread
      var callback = new TimerCallback(state => { instance.Execute(state); });
      // The due time and the period are the same, so the first sync runs one interval after start
      // rather than at once. An interval of zero fires once and then never again.
      return new Timer(callback, null, interval, interval);
    }

    /// <summary>
    /// Run the service configuration sync at start-up.
    /// </summary>
    /// <param name="constructor">
    /// Used by the singleton to create an instance of <see cref="T"/>, if required.
    /// </param>
    /// <param name="configuration">
    /// The Web API HTTP configuration to add settings to.
    /// </param>
    protected static void Execute(Func<T> constructor, HttpConfiguration configuration = null)
    {
      // A null constructor yields no instance, and the startup sync is silently skipped.
      var instance = GetSingleton(constructor);
      instance?.Execute(configuration);
    }

    /// <summary>
    /// The "heartbeat" of this object. Calls the hosted service to determine if
    /// new/updated settings are available. Notifies listeners via events.
    /// </summary>
    /// <param name="state">User-supplied state data; not used.</param>
    /// <returns>
    /// Returns an instance of <see cref="IApplicationCache"/> if successful, or <c>null</c>.
    /// </returns>
    public virtual IApplicationCache Execute(object state)
    {
      // Only one refresh runs at a time across every instance of this closed generic type, because
      // the flag is static. A tick that overlaps a running refresh returns null and does not wait
      // or retry.
      if (Interlocked.CompareExchange(ref _refreshRunning, 1, 0) != 0)
      {
        DevLog.Warn("Refresh already in progress; abandoning. [Local: {0}]", DateTime.Now);
        return null;
      }

      try
      {
        // All results are written to a separate cache, so the live cache is never partly updated.
        // The caller decides whether to copy the returned shadow into the live cache.
        var shadowCache = new ApplicationCache(new ConcurrentDictionary<object, object>());
        var currentCorsSettings = _liveCache?.Get("CORS", new ApiCorsSettings());
        DevLog.Debug("Current CORS origins: {0}", currentCorsSettings);

        // MinValue asks the service for everything, because no sync time has been recorded yet.
        var timestamp = _liveCache?.GetPrimitive("LastSync", DateTime.MinValue);

        // Only the GUID keys are sent. If the entry is missing or has another dictionary type,
        // checksums stays null and no object list is sent.
        var checksums = _liveCache?.Get("SmartObjects", new object()) is Dictionary<Guid, ISmartObjectFacade> smartObjects
          ? smartObjects.Select(s => s.Key)?.ToList()
          : null;

        string serializedServiceModelObjects = null;
        if (checksums != null)
        {
          serializedServiceModelObjects = JsonConvert.SerializeObject(checksums, Formatting.Indented, new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.All });
        }

        // Unlike the other reads, this one has no null-conditional, so a null live cache throws
        // here. The catch below then turns that into a null result.
        var smoChecksum = _liveCache.GetPrimitive<int>("SmartObjectsChecksum", default(int?));

        RefreshInput input = new RefreshInput
        {
          ServiceType = _serviceType,
          CorsChecksum = currentCorsSettings?.Checksum,
          Timestamp = timestamp,
          SmartObjects = serializedServiceModelObjects,
          SmoChecksum = smoChecksum,
        };

        // Without a previous object checksum the service gets no object list and a MinValue
        // timestamp, which forces a full refresh.
        if (!smoChecksum.HasValue)
        {
          input.SmartObjects = null;
          input.SmoChecksum = null;
          input.Timestamp = DateTime.MinValue;

          DevLog.Debug("SmoChecksum invalid. Clearing out inputs.");
        }

        DevLog.Debug("CheckForRefresh Inputs:");
        DevLog.Debug($"\t\t\tSmoChecksum:{input.SmoChecksum}");
        DevLog.Debug($"\t\t\tTimestamp:{input.Timestamp}");
        DevLog.Debug($"\t\t\tSmartObjects:{input.SmartObjects}");

        // A null context or a null reply both end the run with null, and nothing is cached.
        var output = _context?.CheckForRefresh(input);
        if (output == null)
        {
          DevLog.Warn("CheckForRefresh returned a null response.");
          return null;
        }

        // The result is recorded in the shadow cache, but the shadow is only returned when Result
        // is true.
        shadowCache.AddOrUpdate("SyncResult", output.Result);

        DevLog.Debug("CheckForRefresh Outputs:");
        DevLog.Debug($"\t\t\tResult:{output.Result}");
        DevLog.Debug($"\t\t\tSmoChecksum:{output.SmoChecksum}");
        DevLog.Debug($"\t\t\tTimestamp:{output.Timestamp}");
        DevLog.Debug($"\t\t\tSmartObjects:{output.SmartObjects}");
        DevLog.Debug($"\t\t\tDeleted:{output.Deleted}");

        // A false Result means the service reported no changes. Returning null leaves the live
        // cache untouched.
        if (!output.Result)
        {
          return null;
        }

        var settings = _context?.DeserializeDictionary(output.SettingValues) ?? new Dictionary<string, string>();
        DevLog.Debug("Deserialized {0} settings.", settings?.Count);

        // Start a new config settings object for CORS.
        // This is because of the way web api services load their own (hard-coded) CORS settings.
        // We want to completely override the hard-coded initial settings.
        var currentCors = new ApiCorsSettings() { AllowedOrigins = new List<string>() };

        DevLog.Debug("CORS current checksum: {0}, new checksum: {1}", currentCorsSettings?.Checksum, output.CorsChecksum);
        // Two null checksums compare equal. A missing current value against a non-null new value
        // counts as a change.
        var corsChanged = currentCorsSettings?.Checksum != output.CorsChecksum;
        if (corsChanged)
        {
          DevLog.Debug("CORS settings have changed; will reload from scratch.");
          currentCors.Checksum = output.CorsChecksum;
        }

        // Cache any changes/additions to config settings.
        var configSettings = new Dictionary<string, string>(_liveCache?.Get<Dictionary<string, string>>("Settings", new Dictionary<string, string>()));
        foreach (var pair in settings)
        {
          // CORS origin keys are diverted only when the checksum changed. Otherwise they fall
          // through and are stored as ordinary settings.
          if (corsChanged)
          {
            // Add CORS origin settings to the new CORS settings object list, if the root service CORS settings have changed.
            if (pair.Key?.StartsWith(CorsPrefix + "Origin", StringComparison.OrdinalIgnoreCase) == true)
            {
              DevLog.Debug("Recording new CORS origin: '{0}'", pair.Value);
              // Duplicate origin values are added only once. Example: cors_Origin1=a and
              // cors_Origin2=a give one entry.
              if (currentCors.AllowedOrigins?.Contains(pair.Value) == true) continue;
              currentCors.AllowedOrigins?.Add(pair.Value);
              continue;
            }
          }

          if (pair.Key == null) continue;
          configSettings[pair.Key] = pair.Value;
          DevLog.Debug($"\t{pair.Key}:{pair.Value}");
        }

        // Store any changes.
        if (configSettings.Any())
        {
          shadowCache.AddOrUpdate("Settings", configSettings);
        }

        // Store CORS settings to cache.
        if (!corsChanged)
        {
          // With no CORS change, the origins already cached are reused. The empty object built
          // above is used only when nothing is cached.
          currentCors = _liveCache?.Get("CORS", currentCors) ?? currentCors;
        }

        shadowCache.AddOrUpdate("CORS", currentCors);
        DevLog.Debug("Storing CORS Allowed Origins: {0}", currentCors.AllowedOrigins?.Count);

        // OAuth details are fetched again on every successful sync, not only when settings change.
        shadowCache.AddOrUpdateStruct("OAuth", GetOAuthSettings());

        // A missing server timestamp stores MinValue, so the next run again requests a full
        // refresh.
        shadowCache.AddOrUpdateStruct("LastSync", output.Timestamp ?? DateTime.MinValue);

        // Skipping a null checksum here leaves the shadow without this key. If the shadow replaces
        // the live cache, the next run clears its inputs and starts over.
        if (output.SmoChecksum != null)
        {
          shadowCache.AddOrUpdateStruct("SmartObjectsChecksum", output.SmoChecksum.Value);
        }

        // Look for a list of service model object GUIDs and cache them.
        if (!string.IsNullOrWhiteSpace(output.SmartObjects))
        {
          // Malformed JSON throws here. The run then returns null even though the service reported
          // success.
          var objs = JsonConvert.DeserializeObject(output.SmartObjects,typeof(List<Guid>));
          shadowCache.AddOrUpdate("AddModSmartObjects", objs);
          DevLog.Debug($"Added Modified SMOs: {shadowCache.Get("AddModSmartObjects",new List<Guid>())}");
        }
        if (!string.IsNullOrWhiteSpace(output.Deleted))
        {
          var objs = JsonConvert.DeserializeObject(output.Deleted,typeof(List<Guid>));
          shadowCache.AddOrUpdate("DeletedSmartObjects", objs);
          DevLog.Debug($"Deleted SMOs: {shadowCache.Get("DeletedSmartObjects",new List<Guid>())}");
        }

        return shadowCache;
      }
      catch (Exception ex)
      {
        DevLog.Error(ex);
        return null;
      }
      finally
      {
        // This always runs, including after an early return or an exception, so a failed run
        // cannot block later ticks.
        Interlocked.Exchange(ref _refreshRunning, 0);
      }
    }

    /// <summary>
    /// Creates or reuses the singleton instance of the service configuration subscriber.
    /// </summary>
    /// <param name="constructor">The lambda expression or method responsible for creating an instance of a <see cref="{T}"/>.</param>
    /// <returns>An instance of the service configuration subscriber, or <see cref="null"/>.</returns>
    private static T GetSingleton(Func<T> constructor)
    {
      // A null constructor returns null even when a singleton already exists.
      if (constructor != null)
      {
        return _instance ?? (_instance = constructor());
      }

      DevLog.Warn($"{nameof(SettingSyncStrategy<T>)}.{nameof(GetSingleton)} was passed a null constructor.");
      return default(T);
    }

    /// <summary>
    /// Gets the required OAuth information for validating user credentials.
    /// </summary>
    /// <returns>An instance of <see cref="OAuthSettings"/> initialized with OAuth information, if available.</returns>
    private OAuthSettings GetOAuthSettings()
    {
      // Only the first validation resource is used. If there is none, an empty resource is used so
      // a settings object is always produced.
      var oauthvaldation = _context?.GetOAuthValidationResources()?.FirstOrDefault();
      DevLog.WarnIfNull(oauthvaldation, "OAuth validation resources is null.");

      oauthvaldation = oauthvaldation ?? new OAuthResource();

      return new OAuthSettings(oauthvaldation);
    }
  }
}
