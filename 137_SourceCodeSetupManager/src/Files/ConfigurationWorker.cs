/*
 * Runs the configuration step, on its own thread by default, and relays everything it reports to
 * the caller. Worker builds a Configuration, hooks each of its events to a forwarding method,
 * hands over RunningProcsDelegate and calls Configure. Each forwarder raises the matching public
 * event of this class if anyone has subscribed. ConfigComponentEventHandlerArgs carries the
 * per-component state passed through the started and finished events.
 */
namespace SourceCode.SetupManager.Files
{
    using System;
    using System.Threading;

    /// <summary>
    /// Per-component status reported when processing of a component starts and when it finishes.
    /// </summary>
    public class ConfigComponentEventHandlerArgs : EventArgs
    {
        /// <summary>
        /// The parameter order is index, action, started, successful, hasWarning, hasError, which
        /// differs from the order in which the properties are set. Booleans passed positionally in
        /// the wrong order swap their meaning without any error.
        /// </summary>
        public ConfigComponentEventHandlerArgs(int index, string action, bool started, bool successful, bool hasWarning, bool hasError)
        {
            this.Index = index;
            this.Action = action;
            this.Successful = successful;
            this.HasWarning = hasWarning;
            this.HasError = hasError;
            this.Started = started;
        }

        public bool Successful { get; set; }

        public bool Started { get; set; }

        public bool HasWarning { get; set; }

        public bool HasError { get; set; }

        public int Index { get; set; }

        public string Action { get; set; }
    }

    public class ConfigurationWorker
    {
        private readonly ExecutionPaths execPath;
        /// <summary>
        /// Set only by the threaded DoWork path; a non-null value marks that a worker thread has
        /// already been started.
        /// </summary>
        private Thread thread;
        /// <summary>
        /// Copied into the Configuration when Worker starts, so it has to be assigned before
        /// DoWork; later changes do not reach the running configuration.
        /// </summary>
        public RunningProcsDelegate RunningProcsDelegate;

        public ConfigurationWorker(ExecutionPaths executionPath)
        {
            this.execPath = executionPath;
        }

        /// <summary>
        /// Runs the whole configuration on whatever thread calls it, so every forwarded event is
        /// raised on that same thread and subscribers receive callbacks there.
        /// </summary>
        private void Worker()
        {
            var config = new Configuration();
            config.ComponentProcessingStarted += this.install_ComponentProcessingStarted;
            config.ComponentProcessingFinished += this.install_ComponentProcessingFinished;
            config.TotalProgressUpdateEvent += this.install_TotalProgressUpdateEvent;
            config.TotalProgressSetEvent += this.install_TotalProgressSetEvent;
            config.ProgressMessageUpdateEvent += this.install_ProgressMessageUpdateEvent;
            config.UpdateComponentProgressEvent += this.install_UpdateComponentProgressEvent;
            config.WorkerProcessFinishedEvent += this.install_WorkerProcessFinishedEvent;
            config.AddComponentEvent += this.config_AddComponentEvent;
            config.RunningProcsDelegate = this.RunningProcsDelegate;

            config.Configure();

            SourceCode.Install.Common.Classes.SC_Trace.Write("End of thread: " + Thread.CurrentThread.ManagedThreadId);
        }

        private void config_AddComponentEvent(string sName, string sValue, int iRef)
        {
            if (this.AddComponentEvent != null)
            {
                this.AddComponentEvent(sName, sValue, iRef);
            }
        }

        public event ConfigComponentEventHandler ComponentProcessingStarted;

        public event ConfigComponentEventHandler ComponentProcessingFinished;

        public event WorkerProcessFinishedEventHandler WorkerProcessFinishedEvent;

        public event ProgressUpdateEventHandler TotalProgressUpdateEvent;

        public event ProgressSetEventHandler TotalProgressSetEvent;

        public event ProgressMessageUpdateEventHandler ProgressMessageUpdateEvent;

        public event UpdateComponentProgressEventHandler UpdateComponentProgressEvent;

        public event AddComponentEventHandler AddComponentEvent;

        public void DoWork()
        {
            this.DoWork(true);
        }
        /// <summary>
        /// With true, it starts Worker on a new thread, which is a foreground thread by default,
        /// and returns at once; a second threaded call throws. With false, it runs Worker
        /// synchronously and leaves the thread field untouched, so synchronous calls can repeat and
        /// a later threaded call is still allowed.
        /// </summary>
        public void DoWork(bool bRunSeperateThread)
        {
            if (bRunSeperateThread)
            {
                if (this.thread == null)
                {
                    this.thread = new Thread(this.Worker);
                    this.thread.Start();
                }
                else
                {
                    throw new Exception("DoWork has already been called on this instance of ConfigurationWorker.");
                }
            }
            else
            {
                this.Worker();
            }
        }

        /// <summary>
        /// Each forwarder checks for subscribers first, so raising an event with none attached does
        /// nothing. The handler is read when the event fires, so subscriptions made after DoWork
        /// still receive later events.
        /// </summary>
        private void install_WorkerProcessFinishedEvent()
        {
            if (this.WorkerProcessFinishedEvent != null)
            {
                this.WorkerProcessFinishedEvent();
            }
        }

        private void install_ProgressMessageUpdateEvent(string message)
        {
            if (this.ProgressMessageUpdateEvent != null)
            {
                this.ProgressMessageUpdateEvent(message);
            }
        }

        private void install_UpdateComponentProgressEvent(int iProg, int iTotal, int iTick)
        {
            if (this.UpdateComponentProgressEvent != null)
            {
                this.UpdateComponentProgressEvent(iProg, iTotal, iTick);
            }
        }

        private void install_TotalProgressSetEvent(int max)
        {
            if (this.TotalProgressSetEvent != null)
            {
                this.TotalProgressSetEvent(max);
            }
        }

        private void install_TotalProgressUpdateEvent(ProgressUpdateEventHandlerArgs args)
        {
            if (this.TotalProgressUpdateEvent != null)
            {
                this.TotalProgressUpdateEvent(args);
            }
        }

        private void install_ComponentProcessingFinished(ConfigComponentEventHandlerArgs args)
        {
            if (this.ComponentProcessingFinished != null)
            {
                this.ComponentProcessingFinished(args);
            }
        }

        private void install_ComponentProcessingStarted(ConfigComponentEventHandlerArgs args)
        {
            if (this.ComponentProcessingStarted != null)
            {
                this.ComponentProcessingStarted(args);
            }
        }
    }
}
