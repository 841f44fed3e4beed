using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using SourceCode.Web.Api.Common.Caching;
using SourceCode.Web.Api.Common.Logging;
using SourceCode.Web.Api.Common.Sync;
using SourceCode.Web.Api.Scim.DataContext;

namespace SourceCode.Web.Api.Scim
{
    /// <summary>
    /// Represents the strategy for synchronizing Scim Api settings.
    /// </summary>
    /// <seealso cref="SourceCode.Web.Api.Common.Sync.SettingSyncStrategy{SourceCode.Web.Api.Scim.ScimSettingsSync}" />
    public sealed class ScimSettingsSync : SettingSyncStrategy<ScimSettingsSync>
    {
        internal ScimSettingsSync(IApplicationCache cache) : base(ScimApiConstants.ServiceType, cache) { }

        internal ScimSettingsSync(IRefreshContext context, IApplicationCache cache) : base(ScimApiConstants.ServiceType, context, cache) { }

        /// <summary>
        /// Creates, configures, and starts a timer to execute a new <see cref="ScimSettingsSync" />.
        /// </summary>
        /// <param name="cache">The cache loaded with reference data.</param>
        /// <param name="interval">The interval to execute the refresh.</param>
        /// <returns>The created and configured timer.</returns>
        public new static Timer Start(IApplicationCache cache, TimeSpan interval)
        {
            var timer = SettingSyncStrategy<ScimSettingsSync>.Start(() => new ScimSettingsSync(cache), interval);

            // Runs one refresh straight away through the instance the base keeps, instead of
            // waiting a full interval for the first tick; skipped when no instance exists yet.
            _instance?.Execute((object)null);

            return timer;
        }

        /// <summary>
        /// Executes the sync immediately.
        /// </summary>
        /// <param name="cache">The cache loaded with reference data.</param>
        public new static void Execute(IApplicationCache cache)
        {
            SettingSyncStrategy<ScimSettingsSync>.Execute(() => new ScimSettingsSync(cache), null);
        }

        /// <summary>
        /// Executes the strategy.
        /// </summary>
        /// <param name="state">The application state available to the strategy.</param>
        /// <returns>The working cache to be persisted.</returns>
        public override IApplicationCache Execute(object state)
        {
            // The timing covers the whole refresh, including failures, because it is stopped in
            // the finally block.
            var startTime = new Stopwatch();

            DevLog.Debug("Starting Scim service refresh [{0}]", DateTime.UtcNow);

            startTime.Start();

            try
            {
                var cache = base.Execute(state);

                // A null working cache means nothing changed, so the settings context is not
                // reloaded and the live cache is left alone.
                if (cache == null)
                {
                    // NOTE: There was nothing to refresh so we returned early
                    return cache;
                }

                // The settings are reloaded before the copy, so a reload failure also skips the
                // copy. Errors here are logged and swallowed, and the working cache is still
                // returned.
                try
                {
                    ScimSettingsContext.Reload(cache);
                    if (!cache.TryCopyTo(ref _liveCache))
                    {
                        DevLog.Warn("Failed to copy working cache to live cache.");
                    }
                }
                catch (Exception ex)
                {
                    DevLog.Warn(ex, "Unexpected error while refreshing in-memory cache.");
                }

                return cache;
            }
            finally
            {
                startTime.Stop();

                // The "c" format gives the invariant constant form, for example 00:00:01.2500000
                // for one and a quarter seconds.
                DevLog.Debug("Scim service refresh complete. Elapsed time: [{0}]", startTime.Elapsed.ToString("c", CultureInfo.InvariantCulture));
            }
        }
    }
}
