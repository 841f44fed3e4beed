#region Using Directives

using System;

#endregion

namespace SourceCode
{
    /// <summary>
    ///  Provides a mechanism for receiving push-based notifications.
    /// </summary>
    public interface IObservable<T>
    {
        /// <summary>
        /// Notifies the provider that an observer is to receive notifications.
        /// </summary>
        /// <param name="observer">The object that is to receive notifications.</param>
        IDisposable Subscribe(IObserver<T> observer);
    }
}
