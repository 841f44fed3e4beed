/*
 * Exposes a client SmartObjectCollection as an enumerable of ISmartObject, wrapping each member in
 * a SmartObjectProxy once, at construction.
 */
namespace SourceCode.Client.SmartObjects
{
    using SourceCode.SmartObjects.Client;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Proxy for <see cref="ISmartObjectCollection"/> which uses the SourceCode.SmartObjects.Client service dll.
    /// </summary>
    public class SmartObjectCollectionProxy : ISmartObjectCollection, IWrap<SmartObjectCollection>
    {
        private readonly IList<ISmartObject> _smartObjects;

        #region Constructors

        public SmartObjectCollectionProxy(SmartObjectCollection smartObjectsList)
        {
            WrappedObject = smartObjectsList;
            // Wrapping happens only here, so every enumeration returns the same proxy instances,
            // and SmartObjects added to the wrapped collection later are not seen.
            _smartObjects = new List<ISmartObject>();
            foreach (SmartObject so in smartObjectsList)
            {
                _smartObjects.Add(new SmartObjectProxy(so));
            }
        }

        #endregion Constructors

        #region Public Methods

        /// <inheritdoc />
        public IEnumerator<ISmartObject> GetEnumerator()
        {
            return _smartObjects.GetEnumerator();
        }

        /// <summary>
        /// The non-generic enumerator defers to the generic one, so both walk the same proxy list.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        /// <inheritdoc />
        public SmartObjectCollection WrappedObject { get; private set; }
    }
}
