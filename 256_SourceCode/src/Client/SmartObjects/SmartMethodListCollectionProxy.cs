/*
 * Gives indexed access to a SmartObject's list methods, by name or by position, and hands each one
 * back wrapped in a SmartListMethodProxy.
 */
namespace SourceCode.Client.SmartObjects
{
    using SourceCode.SmartObjects.Client;

    /// <summary>
    /// Proxy for <see cref="ISmartMethodListCollection"/> which uses the SourceCode.SmartObjects.Client service dll.
    /// </summary>
    public class SmartMethodListCollectionProxy : ISmartMethodListCollection, IWrap<SmartObject>
    {
        public SmartMethodListCollectionProxy(SmartObject smartObject)
        {
            WrappedObject = smartObject;
        }

        /// <inheritdoc />
        public ISmartListMethod this[string index]
        {
            // Each lookup wraps the entry afresh, so a filter set on the returned proxy lands on
            // the SmartObject's own list method.
            get { return new SmartListMethodProxy(WrappedObject.ListMethods[index]); }
        }

        /// <inheritdoc />
        public SmartObject WrappedObject { get; private set; }

        /// <inheritdoc />
        public ISmartListMethod this[int index]
        {
            get { return new SmartListMethodProxy(WrappedObject.ListMethods[index]); }
        }
    }
}
