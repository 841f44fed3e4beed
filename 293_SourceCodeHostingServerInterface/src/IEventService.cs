namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// Interface for the EventService, which provides Event support within the framework.
    /// </summary>
    public interface IEventService : IHostableService, IHostableType
    {
        #region Methods
        /// <summary>
        /// Registers a event by type and name.
        /// </summary>
        /// <param name="publisherTypeName">Registered type.</param>
        /// <param name="eventName">Name of the event published.</param>
        void RegisterEvent(string publisherTypeName, string eventName);

        /// <summary>
        /// Subscribes an event delegate to an event.
        /// </summary>
        /// <param name="publisherTypeName">Registered type.</param>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="callback">Callback to call during event raise.</param>
        void SubscribeEvent(string publisherTypeName, string eventName, EventServiceDelegate callback);

        /// <summary>
        /// Unsubscribes an event delegate to an event.
        /// </summary>
        /// <param name="publisherTypeName">Registered type.</param>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="callback">Callback to call during event raise.</param>
        void UnsubscribeEvent(string publisherTypeName, string eventName, EventServiceDelegate callback);

        /// <summary>
        /// Raises the event.
        /// </summary>
        /// <param name="publisherTypeName">Registered type.</param>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="eventData">The event data.</param>
        void RaiseEvent(string publisherTypeName, string eventName, object eventData);

        /// <summary>
        /// Determines whether [is event registered] [the specified publisher type name].
        /// </summary>
        /// <param name="publisherTypeName">Type or type instance that threw the event.</param>
        /// <param name="eventName">Name of the event.</param>
        /// <returns>
        /// 	<c>true</c> if [is event registered] [the specified publisher type name]; otherwise, <c>false</c>.
        /// </returns>
        bool IsEventRegistered(string publisherTypeName, string eventName);
        #endregion
    }
}
