namespace SourceCode.Client.SmartObjects
{
    using SourceCode.SmartObjects.Client;
    using SourceCode.SmartObjects.Client.BaseClasses;

    /// <summary>
    /// Proxy for <see cref="ISmartPropertyCollection"/> which uses the SourceCode.SmartObjects.Client service dll.
    /// </summary>
    public class SmartPropertyCollectionProxy : ISmartPropertyCollection, IWrap<SmartObject>
    {
        /// <summary>
        /// Indexes the SmartObject's own properties, so the proxies read and write live values
        /// rather than copies.
        /// </summary>
        public SmartPropertyCollectionProxy(SmartObject smartObject)
        {
            WrappedObject = smartObject;
        }

        /// <inheritdoc />
        public ISmartProperty this[string index]
        {
            // A new proxy per access; writes still reach the same underlying property.
            get { return new SmartPropertyProxy(WrappedObject.Properties[index]); }
        }

        /// <inheritdoc />
        public SmartObject WrappedObject { get; private set; }
    }

    /// <summary>
    /// Proxy for <see cref="PropertyReferenceCollection"/> which uses the SourceCode.SmartObjects.Client service dll.
    /// </summary>
    public class SmartInputPropertyCollectionProxy : ISmartPropertyCollection, IWrap<PropertyReferenceCollection>
    {
        /// <summary>
        /// Wraps a method's input-property references so they can be read like object properties.
        /// </summary>
        public SmartInputPropertyCollectionProxy(PropertyReferenceCollection propertyReferenceCollection)
        {
            WrappedObject = propertyReferenceCollection;
        }

        /// <inheritdoc />
        public ISmartProperty this[string index]
        {
            get { return new SmartPropertyProxy(WrappedObject[index]); }
        }

        /// <inheritdoc />
        public PropertyReferenceCollection WrappedObject { get; private set; }
    }
}
