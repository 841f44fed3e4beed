namespace SourceCode.Threading
{
    using System;
    using System.Threading;

    public static partial class ThreadingExtensions
    {
        /// <summary>
        /// Masks out Background and WaitSleepJoin, so a sleeping background thread reads as
        /// Running, which is 0.
        /// </summary>
        const ThreadState UnimportantStates = ~(ThreadState.Background | ThreadState.WaitSleepJoin);

        const ThreadState InvalidStartStates = ThreadState.StopRequested |
            ThreadState.Stopped | ThreadState.AbortRequested | ThreadState.Aborted;

        /// <summary>
        /// Starts the thread if it is stopped.
        /// </summary>
        /// <param name="thread">The thread.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when thread is null.
        /// </exception>
        /// <exception cref="System.Threading.ThreadStartException">
        /// Thrown when the thread fails to start.
        /// </exception>
        /// <exception cref="System.ObjectDisposedException">
        /// Thrown when the thread may have been disposed by another thread.
        /// </exception>
        /// <exception cref="System.Threading.ThreadStateException">
        /// Thrown when a resume failed on a Suspended thread.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// Thrown when the thread was started (again) and is still not running.
        /// </exception>
        /// <example>
        /// <para>Intended usage:</para>
        /// <code>
        ///   // Threading namespace extensions
        ///   using SourceCode.Threading;
        ///   
        ///   // ...
        ///   thread.StartIfStopped();
        ///   
        ///   // ...
        /// </code>
        /// </example>
        public static void StartIfStopped(this Thread thread)
        {
            if (thread == null)
                throw new ArgumentNullException("thread");

            // A live thread is left alone.
            if (thread.IsAlive)
                return;

            ThreadState state = (thread.ThreadState & UnimportantStates);

            // Zero after masking means Running.
            if (state == 0)
                return;

            // A thread that has stopped or been aborted cannot be started again; Start throws
            // here.
            if ((state & InvalidStartStates) != 0)
                thread.Start();

            while ((state & ThreadState.SuspendRequested) == ThreadState.SuspendRequested)
                Thread.Sleep(0);

            if ((state & ThreadState.Suspended) == ThreadState.Suspended)
            {
                // A failure is rethrown only if the thread is still not running afterward.
                try { thread.Resume(); }
                catch
                {
                    if ((state = (thread.ThreadState & UnimportantStates)) != 0)
                        throw;
                }
            }
            else if ((state & ThreadState.Unstarted) == ThreadState.Unstarted)
            {
                try { thread.Start(); }
                catch
                {
                    if ((state = (thread.ThreadState & UnimportantStates)) != 0)
                        throw;
                }
            }

            // Re-reads the state. Anything other than Running after the attempts above is reported
            // as a failure to start.
            if ((state = (thread.ThreadState & UnimportantStates)) != 0)
                throw new InvalidOperationException(Resources.Threading_UnableToStartThread);
        }
    }
}
