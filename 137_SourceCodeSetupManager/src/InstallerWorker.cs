/*
 * Runs an installation through an Install object and re-raises its progress events as its own.
 * DoWork either starts one background thread or runs inline. Both paths reach a worker that builds
 * a new Install from EexecPath, hooks a forwarder to each of Install's eight events, hands over
 * RunningProcsDelegate and calls install, with or without a list of components. Each forwarder
 * reads this worker's event when Install raises, so subscribers added after DoWork still hear
 * later events. RunningProcsDelegate and EexecPath are read when the worker starts, so they should
 * be set before DoWork.
 */
using SourceCode.Install.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace SourceCode.SetupManager
{
    //This worker will do the actual installation task - and The thread will part of this object
    public class InstallerWorker
    {
        /// <summary>
        /// The worker copies this into each Install it creates. Setting it after the worker has
        /// read it does not reach that Install.
        /// </summary>
        public RunningProcsDelegate RunningProcsDelegate;

        #region Events

        public event ComponentEventHandler ComponentProcessingStarted;
        public event ComponentEventHandler ComponentProcessingFinished;
        public event ProgressUpdateEventHandler TotalProgressUpdateEvent;
        public event ProgressSetEventHandler TotalProgressSetEvent;
        public event ProgressMessageUpdateEventHandler ProgressMessageUpdateEvent;
        public event UpdateComponentProgressEventHandler UpdateComponentProgressEvent;
        public event WorkerProcessFinishedEventHandler WorkerProcessFinishedEvent;
        public event HeaderUpdateEventHandler HeaderUpdateEvent;

        #endregion Events

        /// <summary>
        /// The constructor sets this, and the worker reads it when it builds its Install.
        /// </summary>
        public ExecutionPaths EexecPath
        {
            set { _execPath = value; }
            get { return _execPath; }
        }

        #region Constructors

        /// <summary>
        /// Constructor for the Installer worker
        /// </summary>
        /// <param name="executionPath">ExecutionPath object which will be used by this class</param>
        public InstallerWorker(ExecutionPaths executionPath)
        {
            this.EexecPath = executionPath;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Same as DoWork(true): the install runs on a new thread and this call returns at once.
        /// </summary>
        public void DoWork()
        {
            DoWork(true);
        }

        public void DoWork(bool bSeperateThread)
        {
            // With false the install runs on the caller's thread, and DoWork returns only when
            // install returns.
            if (bSeperateThread)
            {
                // _thread is never cleared, so a second threaded call on the same instance throws,
                // even after the first run has ended. Inline runs leave _thread null and are not
                // counted.
                if (this._thread == null)
                {
                    //Create the thread and start doing the installation
                    this._thread = new Thread(new ThreadStart(worker));
                    this._thread.Start();
                }
                else
                {
                    throw new Exception("DoWork has already been called on this instance of InstallerWorker.");
                }
            }
            else
            {
                worker();
            }
        }

        public void DoWork(List<SC_Component> components)
        {
            DoWork(true, components);
        }

        public void DoWork(bool bSeperateThread, List<SC_Component> components)
        {
            if (bSeperateThread)
            {
                if (this._thread == null)
                {
                    // ParameterizedThreadStart hands the list over as an object, and
                    // worker(object) casts it back.
                    this._thread = new Thread(new ParameterizedThreadStart(worker));
                    this._thread.Start(components);
                }
                else
                {
                    throw new Exception("DoWork has already been called on this instance of InstallerWorker.");
                }
            }
            else
            {
                worker(components);
            }
        }

        private void worker(object comps)
        {
            // The as cast yields null for anything that is not a List<SC_Component>, and that null
            // is passed on to install.
            List<SC_Component> components = comps as List<SC_Component>;
            worker(components);
        }

        private void worker(List<SC_Component> components)
        {
            #region init the install class and all events

            // Each run gets a new Install, so it carries no handlers from an earlier run.
            Install install = new Install(EexecPath);

            install.ComponentProcessingStarted += install_ComponentProcessingStarted;
            install.ComponentProcessingFinished += install_ComponentProcessingFinished;
            install.TotalProgressUpdateEvent += install_TotalProgressUpdateEvent;
            install.TotalProgressSetEvent += install_TotalProgressSetEvent;
            install.ProgressMessageUpdateEvent += install_ProgressMessageUpdateEvent;
            install.UpdateComponentProgressEvent += install_UpdateComponentProgressEvent;
            install.WorkerProcessFinishedEvent += install_WorkerProcessFinishedEvent;
            install.HeaderUpdateEvent += install_HeaderUpdateEvent;
            install.RunningProcsDelegate = RunningProcsDelegate;

            #endregion init the install class and all events

            // Control stays here until install returns. On a background thread, the thread ends
            // when this call ends.
            install.install(this, components);
        }

        private void worker()
        {
            #region init the install class and all events

            Install install = new Install(EexecPath);

            install.ComponentProcessingStarted += install_ComponentProcessingStarted;
            install.ComponentProcessingFinished += install_ComponentProcessingFinished;
            install.TotalProgressUpdateEvent += install_TotalProgressUpdateEvent;
            install.TotalProgressSetEvent += install_TotalProgressSetEvent;
            install.ProgressMessageUpdateEvent += install_ProgressMessageUpdateEvent;
            install.UpdateComponentProgressEvent += install_UpdateComponentProgressEvent;
            install.WorkerProcessFinishedEvent += install_WorkerProcessFinishedEvent;
            install.HeaderUpdateEvent += install_HeaderUpdateEvent;
            install.RunningProcsDelegate = RunningProcsDelegate;

            #endregion init the install class and all events

            install.install(this);
            // Only the run without a component list writes this trace line.
            Trace.Write("End of thread: " + Thread.CurrentThread.ManagedThreadId);
        }

        #region Delegates

        private void install_HeaderUpdateEvent(string message)
        {
            // Raised only when something has subscribed to HeaderUpdateEvent; the other
            // forwarders below behave the same way.
            HeaderUpdateEvent?.Invoke(message);
        }

        private void install_WorkerProcessFinishedEvent()
        {
            WorkerProcessFinishedEvent?.Invoke();
        }

        /// <summary>
        /// Unlike most of the forwarders this one is public, so outside code can also push a
        /// message to ProgressMessageUpdateEvent subscribers.
        /// </summary>
        public void install_ProgressMessageUpdateEvent(string message)
        {
            ProgressMessageUpdateEvent?.Invoke(message);
        }

        /// <summary>
        /// Passes the three counts through unchanged; their meaning is set by Install.
        /// </summary>
        public void install_UpdateComponentProgressEvent(int iProg, int iTotal, int iTick)
        {
            UpdateComponentProgressEvent?.Invoke(iProg, iTotal, iTick);
        }

        private void install_TotalProgressSetEvent(int max)
        {
            TotalProgressSetEvent?.Invoke(max);
        }

        private void install_TotalProgressUpdateEvent(ProgressUpdateEventHandlerArgs args)
        {
            TotalProgressUpdateEvent?.Invoke(args);
        }

        private void install_ComponentProcessingFinished(ComponentEventHandlerArgs args)
        {
            ComponentProcessingFinished?.Invoke(args);
        }

        private void install_ComponentProcessingStarted(ComponentEventHandlerArgs args)
        {
            ComponentProcessingStarted?.Invoke(args);
        }

        #endregion Delegates

        #endregion Methods

        #region Variables and Properties

        /// <summary>
        /// The first threaded DoWork sets this, and nothing resets it. Only its null check is used.
        /// </summary>
        private Thread _thread = null;
        private ExecutionPaths _execPath;

        #endregion Variables and Properties
    }
}
