namespace SourceCode.Client.SmartObjects
{
    using SourceCode.SmartObjects.Client;

    /// <summary>
    /// Proxy for <see cref="ISmartObjectList"/> which uses the SourceCode.SmartObjects.Client service dll.
    /// </summary>
    public class SmartObjectListProxy : ISmartObjectList, IWrap<SmartObjectList>
    {
        /// <summary>
        /// Wraps the result list and its items once, when constructed.
        /// </summary>
        public SmartObjectListProxy(SmartObjectList subject)
        {
            WrappedObject = subject;
            SmartObjectsList = new SmartObjectCollectionProxy(subject.SmartObjectsList);
        }

        /// <inheritdoc />
        public ISmartObjectCollection SmartObjectsList { get; private set; }

        /// <inheritdoc />
        public SmartObjectList WrappedObject { get; private set; }
    }
}
