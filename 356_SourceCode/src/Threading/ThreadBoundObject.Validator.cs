namespace SourceCode.Threading
{
    using System.Threading;

    /// <summary>
    /// Provides the ability to determine if a thread has exclusive
    /// access to a critical section.
    /// </summary>
    internal struct ThreadBoundObjectValidator
    {
        #region Public Constructors

        public ThreadBoundObjectValidator(Thread thread)
        {
            if (thread == null)
                throw new System.ArgumentNullException("thread");

            // Separates a constructed validator from the default value, whose fields are all false
            // or zero.
            _initialized = true;
            _managedThreadId = thread.ManagedThreadId;
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Default value with _initialized false, so Validate never throws for it.
        /// </summary>
        public static readonly ThreadBoundObjectValidator Any;

        /// <summary>
        /// Gets an instance of ThreadBoundObjectValidator bound to the
        /// current thread.
        /// </summary>
        public static ThreadBoundObjectValidator CurrentThread
        {
            get { return new ThreadBoundObjectValidator(Thread.CurrentThread); }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Validates the execution context in conjuction with the
        /// current thread.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">
        /// Thrown when the validator is comparing against a thread that is not
        /// the running thread.
        /// </exception>
        public void Validate()
        {
            // Throws only for a validator bound to a thread other than the caller's.
            if (_initialized && _managedThreadId != Thread.CurrentThread.ManagedThreadId)
                throw new System.InvalidOperationException(Resources.Threading_WrongThread);
        }

        #endregion Public Methods

        #region Private Fields

        private readonly bool _initialized;
        private readonly int _managedThreadId;

        #endregion Private Fields
    }
}
