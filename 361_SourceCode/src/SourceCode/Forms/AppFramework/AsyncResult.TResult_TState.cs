using System;

namespace SourceCode.Forms.AppFramework
{
    /// <summary>
    /// TResult, TState <see cref="IAsyncResult"/> class for processing an operation asynchronously.
    /// </summary>
    /// <typeparam name="TResult">The type of the result.</typeparam>
    /// <typeparam name="TState">The type of the state.</typeparam>
    public class AsyncResult<TResult, TState> : AsyncResult<TResult>
    {
        /// <summary>
        /// The typed copy of the state; the base class keeps the same value boxed as object.
        /// </summary>
        private TState _state;

        /// <summary>
        /// Initializes a new instance of the <see cref="AsyncResult"/> class.
        /// </summary>
        /// <param name="callback">The <see cref="AsyncCallback"/> delegate that is called when the asynchronous operation completes.</param>
        /// <param name="state">A value typed object that distinguishes this particular asynchronous request from other requests.</param>
        public AsyncResult(AsyncCallback callback, TState state)
            : base(callback, state)
        {
            // The same value is also passed to the base class, so both AsyncState paths return it.
            this._state = state;
        }

        /// <summary>
        /// Gets a user-defined typed object that qualifies or contains information about an asynchronous operation.
        /// </summary>
        /// <value>
        /// A user-defined <see typeparamref="TState"/> object that qualifies or contains information about an asynchronous operation.
        /// </value>
        public TState State
        {
            get
            {
                return this._state;
            }
        }

        /// <summary>
        /// Gets a user-defined object that qualifies or contains information about an asynchronous operation.
        /// </summary>
        /// <value></value>
        /// <returns>A user-defined object that qualifies or contains information about an asynchronous operation.</returns>
        public override object AsyncState
        {
            get
            {
                // Returns the typed field boxed, so callers of IAsyncResult.AsyncState see the
                // same value as State.
                return this._state;
            }
        }
    }
}
