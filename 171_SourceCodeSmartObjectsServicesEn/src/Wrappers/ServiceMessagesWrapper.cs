namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers
{
    using System.Collections;
    using System.Collections.Generic;
    using Interfaces;
    using ServiceSDK.Objects;
    using ServiceSDK.Types;

    /// <summary>
    /// Service messages Wrapper.
    /// </summary>
    /// <seealso cref="IServiceMessages" />
    internal sealed class ServiceMessagesWrapper : IServiceMessages
    {
        /// <summary>
        /// The service messages.
        /// </summary>
        private readonly ServiceMessages _serviceMessages;

        /// <summary>
        /// Number of messages in the collection
        /// </summary>
        public int Count => _serviceMessages.Count;

        /// <summary>
        /// A null collection is accepted here, but every member then fails when called.
        /// </summary>
        public ServiceMessagesWrapper(ServiceMessages serviceMessages) => _serviceMessages = serviceMessages;

        /// <summary>
        /// Adds a new <see cref="!:ServiceMessages" /> object without a specific severity.
        /// </summary>
        /// <param name="message">Message to be added.</param>
        public void Add(string message) => _serviceMessages.Add(message);

        /// <summary>
        /// Adds a new <see cref="!:ServiceMessages" /> object.
        /// </summary>
        /// <param name="message">Message to be added.</param>
        /// <param name="serverity">Severity of the message.</param>
        public void Add(string message, MessageSeverity serverity) => _serviceMessages.Add(message, serverity);

        /// <summary>
        /// Adds a new <see cref="ServiceMessages" /> object.
        /// </summary>
        /// <param name="message">Message to be added.</param>
        /// <param name="serverity">Severity of the message.</param>
        /// <param name="stackTrace">Stack trace.</param>
        public void Add(string message, MessageSeverity serverity, string stackTrace) => _serviceMessages.Add(message, serverity, stackTrace);

        /// <summary>
        /// Clears the collection.
        /// </summary>
        public void Clear() => _serviceMessages.Clear();

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        public IEnumerator<ServiceMessage> GetEnumerator() => _serviceMessages.GetEnumerator();

        /// <summary>
        /// Merges the specified source.
        /// </summary>
        /// <param name="source">The <see cref="IServiceMessages" /> source to merge into this collection.</param>
        public void Merge(IServiceMessages source) => _serviceMessages.Merge((source as ServiceMessagesWrapper)?._serviceMessages);
    }
}
