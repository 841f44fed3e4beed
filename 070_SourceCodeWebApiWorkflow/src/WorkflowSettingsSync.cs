/*
 * Refreshes the workflow settings cache on a schedule through the SettingSyncStrategy base class,
 * keyed "workflow". On each refresh the base builds a working cache, WorkflowSettingsContext is
 * reloaded from it, and it is copied into the live cache, with the elapsed time logged. The static
 * Start and Execute hide the base versions so that callers get factories that create
 * WorkflowSettingsSync.
 */
using Autofac;
using SourceCode.Web.Api.Common.Caching;
using SourceCode.Web.Api.Common.Logging;
using SourceCode.Web.Api.Common.Properties;
using SourceCode.Web.Api.Common.Resources;
using SourceCode.Web.Api.Common.Sync;
using SourceCode.Web.Api.Workflow.Autofac;
using SourceCode.Web.Api.Workflow.DataContext;
using SourceCode.Web.Api.Workflow.Resources;
using System;
using System.Diagnostics;
using System.Threading;
using System.Web.Http;

namespace SourceCode.Web.Api.Workflow
{
    public sealed class WorkflowSettingsSync : SettingSyncStrategy<WorkflowSettingsSync>
    {
        internal WorkflowSettingsSync(IApplicationCache cache) : base("workflow", cache) { }
        internal WorkflowSettingsSync(IRefreshContext context, IApplicationCache cache) : base("workflow", context, cache)
        { }

        /// <summary>
        /// Starts a background timer that periodically refreshes the workflow settings and runs an initial refresh.
        /// </summary>
        /// <param name="interval">The interval between refreshes.</param>
        public static new Timer Start(IApplicationCache cache, TimeSpan interval)
        {
            // The base sets up the timer from the factory. The shared _instance is then read and,
            // if set, run once on this thread, so one refresh has finished before Start returns.
            var timer = SettingSyncStrategy<WorkflowSettingsSync>.Start(() => new WorkflowSettingsSync(cache), interval);
            var task = _instance;
            task?.Execute((object)null);
            return timer;
        }

        /// <summary>
        /// Executes the initial update which ensures initial state has been built
        /// </summary>
        public static new void Execute(IApplicationCache cache)
        {
            SettingSyncStrategy<WorkflowSettingsSync>.Execute(() => new WorkflowSettingsSync(cache));
        }

        /// <summary>
        /// Errors from base.Execute propagate. Errors from the reload or copy are logged and
        /// swallowed, and the working cache is still returned. The finally block always logs the
        /// elapsed time in "c" format, such as 00:00:01.2500000.
        /// </summary>
        public override IApplicationCache Execute(object state)
        {
            var sw = new Stopwatch();
            DevLog.Debug("Starting Workflow service refresh [{0}]", DateTime.UtcNow);
            sw.Start();

            try
            {
                var workingCache = base.Execute(state);
                // A null working cache skips the reload and the copy entirely.
                if (workingCache == null)
                {
                    return workingCache;
                }

                try
                {
                    WorkflowSettingsContext.Reload(workingCache);
                    // A failed copy only logs a warning; the method still returns the working
                    // cache.
                    if (!workingCache.TryCopyTo(ref _liveCache))
                    {
                        DevLog.Warn("Failed to copy working cache to live cache.");
                    }
                }
                catch (Exception ex)
                {
                    DevLog.Warn(ex, "Unexpected error while refreshing in-memory cache.");
                }

                return workingCache;
            }
            finally
            {
                sw.Stop();
                DevLog.Debug("Workflow service refresh complete. Elapsed time: [{0}]", sw.Elapsed.ToString("c"));
            }
        }
    }
}
