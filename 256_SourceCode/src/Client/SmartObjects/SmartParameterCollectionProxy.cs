namespace SourceCode.Client.SmartObjects
{
    using SourceCode.SmartObjects.Client;

    /// <summary>
    /// Proxy for <see cref="SmartParameterCollection"/> which uses the SourceCode.SmartObjects.Client service dll.
    /// </summary>
    public class SmartParameterCollectionProxy : IWrap<SmartParameterCollection>
    {
        public SmartParameterCollectionProxy(SmartParameterCollection smartParameterCollection)
        {
            WrappedObject = smartParameterCollection;
        }

        /// <inheritdoc />
        public SmartParameterCollection WrappedObject { get; private set; }
    }
}
