#region Using Directives

using System;

#endregion

namespace SourceCode
{
    /// <summary>
    /// Provides a mechanism for receiving push-based notifications.
    /// </summary>
    public interface IObserver<T>
    {
        /// <summary>
        /// Provides the observer with new data.
        /// </summary>
        /// <param name="value">The value.</param>
        void OnNext(T value);

        /// <summary>
        /// Notifies the observer that the provider has experienced an error condition.
        /// </summary>
        /// <param name="error">An object that provides additional information about the error.</param>
        void OnError(Exception error);

        /// <summary>
        /// Notifies the observer that the provider has finished sending push-based notifications.
        /// </summary>
        void OnCompleted();
    }
}
