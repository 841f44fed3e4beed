using System;

namespace SourceCode.Forms.AppFramework
{
    /// <summary>
    /// TResult <see cref="IAsyncResult"/> class for processing an operation asynchronously.
    /// </summary>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    public class AsyncResult<TResult> : AsyncResult
    {
        /// <summary>
        /// Written before the base Complete signals waiters, so EndRequest never returns a stale
        /// value after its wait ends.
        /// </summary>
        private TResult _result;

        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncResult"/> class.
        /// </summary>
        public AsyncResult()
            : this(null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncResult"/> class.
        /// </summary>
        /// <param name="callback">The <see cref="AsyncCallback"/> delegate that is called when the asynchronous operation completes.</param>
        /// <param name="state">A user-provided object that distinguishes this particular asynchronous request from other requests.</param>
        public AsyncResult(AsyncCallback callback, object state)
            : base(callback, state)
        {
        }

        /// <summary>
        /// Sets the status as complete.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="completedSynchronously">if set to <c>true</c> the completion was made synchronously.</param>
        /// <param name="exception">The exception that caused an error during the operation (if any, otherwise <c>null</c>).</param>
        public void Complete(TResult result, bool completedSynchronously, Exception exception)
        {
            // The result must be stored before calling the base Complete, because that call sets
            // the handle and runs the callback, and either may read the result straight away.
            this._result = result;
            // If this instance was already completed, the base call throws but the result field
            // has already been overwritten.
            this.Complete(completedSynchronously, exception);
        }

        /// <summary>
        /// Used to wait for the asynchronous request to complete if needed. It also ensures the <see cref="AsyncResult.AsyncWaitHandle" /> Handle is properly closed.
        /// </summary>
        /// <returns>The result of the asynchronous operation.</returns>
        public new TResult EndRequest()
        {
            // Waits for completion and throws AsyncException if the operation failed, so on
            // failure the result is never returned.
            base.EndRequest();

            // The default value of TResult comes back when completion passed no result.
            return this._result;
        }
    }
}
