#region Imports

using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System.Collections.Generic;

#endregion

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers.Interfaces
{
    /// <summary>
    /// IServiceMessages interface.
    /// </summary>
    public interface IServiceMessages
    {
        #region Properties

        /// <summary>
        /// Gets count of messages.
        /// </summary>
        int Count { get; }

        #endregion

        /// <summary>
        /// Add new message and set severity to info.
        /// </summary>
        /// <param name="message">The message.</param>
        void Add(string message);

        /// <summary>
        /// Add new message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="serverity">The severity.</param>
        void Add(string message, MessageSeverity serverity);

        /// <summary>
        /// Adds the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="serverity">The severity.</param>
        /// <param name="stackTrace">The stack trace.</param>
        void Add(string message, MessageSeverity serverity, string stackTrace);

        /// <summary>
        /// Clear all messages.
        /// </summary>
        void Clear();

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns>The <see cref="IEnumerator{ServiceMessage}"/> object.</returns>
        IEnumerator<ServiceMessage> GetEnumerator();

        /// <summary>
        /// Merges messages from the source.
        /// </summary>
        /// <param name="source">The source package.</param>
        void Merge(IServiceMessages source);
    }
}
