/*
 * Periodically refreshes SCIM service settings into the application cache on top of the base
 * SettingSyncStrategy. Start creates the timer from a factory and runs one refresh at once when
 * the base class holds an instance. Each refresh gets a working cache from the base Execute and
 * reloads ScimSettingsContext from it. Only after that does it copy the cache into the live cache.
 * Errors during the reload or copy are logged, not thrown, and the elapsed time is logged in all
 * cases.
 */
using System;
using System.Threading;
using SourceCode.Web.Api.Common.Caching;
using SourceCode.Web.Api.Common.Sync;

namespace SourceCode.Web.Api.Scim
{
    public sealed class ScimSettingsSync : SettingSyncStrategy<ScimSettingsSync>
    {
        #region Constructors

        internal ScimSettingsSync(IApplicationCache cache) : base(ScimApiConstants.ServiceType, cache)
        {
        }

        internal ScimSettingsSync(IRefreshContext context, IApplicationCache cache) : base(ScimApiConstants.ServiceType, context, cache)
        {
        }

        #endregion Constructors

        public static new Timer Start(IApplicationCache cache, TimeSpan interval)
        {
            var timer = Start(() => new ScimSettingsSync(cache), interval);
            // Passes null state. When no instance exists yet, the immediate refresh is skipped and
            // the first timer tick does it instead.
            _instance?.Execute((object)null);
            return timer;
        }

        public static void Execute(IApplicationCache cache) => Execute(() => new ScimSettingsSync(cache));

        public override IApplicationCache Execute(object state)
        {
            var timer = new System.Diagnostics.Stopwatch();
            Common.Logging.DevLog.Debug("Starting Scim service refresh [{0}]", DateTime.UtcNow);
            timer.Start();
            try
            {
                var cache = base.Execute(state);
                // A null working cache is returned without reloading settings or touching the live
                // cache.
                if(cache is null) return cache;
                try
                {
                    // Reloading comes before the copy, so if it throws, the live cache keeps its
                    // previous contents.
                    DataContext.ScimSettingsContext.Reload(cache);

                    // On success, update the main cache reference
                    if(!cache.TryCopyTo(ref _liveCache))
                    {
                        Common.Logging.DevLog.Warn("Failed to copy working cache to live cache.");
                    }
                }
                catch(Exception ex)
                {
                    Common.Logging.DevLog.Warn(ex, "Unexpected error while refreshing in-memory cache.");
                }
                return cache;
            }
            finally
            {
                timer.Stop();
                Common.Logging.DevLog.Debug("Scim service refresh complete. Elapsed time: [{0}]", timer.Elapsed.ToString("c", System.Globalization.CultureInfo.InvariantCulture));
            }
        }
    }
}
