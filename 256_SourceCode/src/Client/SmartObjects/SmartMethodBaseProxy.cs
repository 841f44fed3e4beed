/*
 * Wraps a client SmartMethodBase behind ISmartMethodBase and exposes its parameters and input
 * properties as proxy collections over the wrapped object's own collections.
 */
namespace SourceCode.Client.SmartObjects
{
    using SourceCode.SmartObjects.Client;

    /// <summary>
    /// Proxy for <see cref="ISmartMethodBase"/> which uses the SourceCode.SmartObjects.Client service dll.
    /// </summary>
    public class SmartMethodBaseProxy : ISmartMethodBase, IWrap<SmartMethodBase>
    {
        public SmartMethodBaseProxy(SmartMethodBase smartMethodBase)
        {
            WrappedObject = smartMethodBase;
        }

        /// <inheritdoc />
        public SmartParameterCollectionProxy Parameters
        {
            // A new collection proxy is built on every read, so two reads give different proxies
            // over the same wrapped Parameters; InputProperties behaves the same way.
            get { return new SmartParameterCollectionProxy(WrappedObject.Parameters); }
        }

        /// <inheritdoc />
        public SmartInputPropertyCollectionProxy InputProperties
        {
            get { return new SmartInputPropertyCollectionProxy(WrappedObject.InputProperties); }
        }

        /// <inheritdoc />
        public SmartMethodBase WrappedObject { get; private set; }
    }
}
