using System;
using System.Threading;
using System.Web;

namespace SourceCode.Forms.AppFramework
{
    /// <summary>
    /// <see cref="IAsyncResult"/> class for processing an operation asynchronously.
    /// </summary>
    public class AsyncResult : IAsyncResult
    {
        /// <summary>
        /// Status moves once, from Pending to one of the two completed values; Complete throws if
        /// it is called again.
        /// </summary>
        private enum AsyncResultStatus
        {
            Pending = 0,
            CompletedSynchronously = 1,
            CompletedAsynchronously = 2,
        }

        /// <summary>
        /// Written under the lock in Complete but read without a lock by IsCompleted,
        /// CompletedSynchronously and EndRequest.
        /// </summary>
        private AsyncResult.AsyncResultStatus _status;
        /// <summary>
        /// Created lazily by AsyncWaitHandle, so a caller that never waits never allocates a kernel
        /// event.
        /// </summary>
        private ManualResetEvent _asyncWaitHandle;
        private AsyncCallback _callback;
        private Exception _exception;
        private object _state;

        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncResult"/> class.
        /// </summary>
        /// <param name="callback">The <see cref="AsyncCallback"/> delegate that is called when the asynchronous operation completes.</param>
        /// <param name="state">A user-provided object that distinguishes this particular asynchronous request from other requests.</param>
        public AsyncResult(AsyncCallback callback, object state)
        {
            this._callback = callback;
            this._state = state;
            this._status = AsyncResult.AsyncResultStatus.Pending;
        }

        #region Public Methods

        /// <summary>
        /// Sets the status as complete.
        /// </summary>
        /// <param name="completedSynchronously">if set to <c>true</c> the completion was made synchronously.</param>
        /// <param name="exception">The exception that caused an error during the operation (if any, otherwise <c>null</c>).</param>
        public void Complete(bool completedSynchronously, Exception exception)
        {
            // The lock makes the Pending check and the status change one step, so only one of two
            // racing callers can win and the other gets InvalidOperationException.
            lock (this)
            {
                if (this._status != AsyncResultStatus.Pending)
                {
                    throw new InvalidOperationException();
                }

                if (completedSynchronously)
                {
                    this._status = AsyncResult.AsyncResultStatus.CompletedSynchronously;
                }
                else
                {
                    this._status = AsyncResult.AsyncResultStatus.CompletedAsynchronously;
                }
            }

            // The exception is stored after the status has left Pending, so a waiter that sees
            // IsCompleted true may still briefly read a null exception.
            if (exception != null)
            {
                this._exception = exception;
            }

            // The callback runs on the completing thread before the handle is set; it may call
            // EndRequest without blocking, as the status has already left Pending. Mono's page runs
            // its end handler here and does not take the handler's exception (which would end the
            // process): it becomes the request's error, as .NET's page makes it, before a page waiting
            // on the handle goes on.
            if (this._callback != null)
            {
                try
                {
                    this._callback(this);
                }
                catch (Exception callbackException) when (HttpContext.Current != null)
                {
                    HttpContext.Current.AddError(callbackException);
                }
            }

            // A handle created before completion started unsignalled and must be set here; one
            // created afterwards starts signalled because IsCompleted is already true.
            if (this._asyncWaitHandle != null)
            {
                this._asyncWaitHandle.Set();
            }
        }

        /// <summary>
        /// Sets the status as completed asynchronously, without an error.
        /// </summary>
        public void Complete()
        {
            this.Complete(false, null);
        }

        /// <summary>
        /// Used to wait for the asynchronous request to complete if needed. It also ensures the <see cref="AsyncWaitHandle" /> Handle is properly closed.
        /// </summary>
        public void EndRequest()
        {
            // The wait and the close only happen when the result is still pending; a handle
            // created after completion stays open.
            if (this._status == AsyncResult.AsyncResultStatus.Pending)
            {
                this.AsyncWaitHandle.WaitOne();
                this.AsyncWaitHandle.Close();
            }

            if (this._exception != null)
            {
                // The original failure is wrapped, so callers catch AsyncException and read
                // InnerException for the cause.
                throw new AsyncException(this._exception);
            }
        }

        #endregion Public Methods

        #region Public Properties

        /// <summary>
        /// Gets a user-defined object that qualifies or contains information about an asynchronous operation.
        /// </summary>
        /// <value></value>
        /// <returns>A user-defined object that qualifies or contains information about an asynchronous operation.</returns>
        public virtual object AsyncState
        {
            get
            {
                return this._state;
            }
        }

        /// <summary>
        /// Gets a <see cref="WaitHandle"/> that is used to wait for an asynchronous operation to complete.
        /// </summary>
        /// <value></value>
        /// <returns>
        ///   A <see cref="WaitHandle"/> that is used to wait for an asynchronous operation to complete.
        /// </returns>
        public WaitHandle AsyncWaitHandle
        {
            get
            {
                // Double-checked creation: the outer test skips the lock in the common case, and
                // the inner test stops two threads from each creating an event.
                if (this._asyncWaitHandle == null)
                {
                    lock (this)
                    {
                        if (this._asyncWaitHandle == null)
                        {
                            // The initial state follows IsCompleted, so asking for the handle
                            // after completion gives one that is already signalled and WaitOne
                            // returns at once.
                            this._asyncWaitHandle = new ManualResetEvent(this.IsCompleted);
                        }
                    }
                }
                return this._asyncWaitHandle;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the asynchronous operation completed synchronously.
        /// </summary>
        /// <value></value>
        /// <returns>
        ///   <c>true</c> if the asynchronous operation completed synchronously; otherwise <c>false</c>.
        /// </returns>
        public bool CompletedSynchronously
        {
            get
            {
                return this._status == AsyncResult.AsyncResultStatus.CompletedSynchronously;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the asynchronous operation has completed.
        /// </summary>
        /// <value></value>
        /// <returns>
        ///   <c>true</c> if the operation is complete; otherwise <c>false</c>.
        /// </returns>
        public bool IsCompleted
        {
            get
            {
                return this._status != AsyncResult.AsyncResultStatus.Pending;
            }
        }

        #endregion Public Properties
    }
}
