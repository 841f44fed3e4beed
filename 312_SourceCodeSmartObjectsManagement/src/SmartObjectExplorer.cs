/*
 * Holds SmartObject information in a collection that is created on the first read of SmartObjects,
 * with this explorer as its parent, and reused afterwards; ContainedList gives null.
 */
using System.Collections;
using SourceCode.SmartObjects.Management.BaseClasses;

namespace SourceCode.SmartObjects.Management
{
    /// <summary>
    /// A set of SmartObjects read from the server.
    /// </summary>
    public class SmartObjectExplorer : BaseContainer
    {
        private SmartObjectInfoCollection _smartObjects;

        internal SmartObjectExplorer()
        {
        }

        public SmartObjectInfoCollection SmartObjects
        {
            get
            {
                if (_smartObjects == null)
                    _smartObjects = new SmartObjectInfoCollection(this);
                return _smartObjects;
            }
        }

        public SmartObjectInfoCollection SmartObjectList
        {
            // Returns the same collection as SmartObjects, creating it if needed, so the two
            // properties never differ.
            get { return SmartObjects; }
        }

        protected internal override IEnumerable ContainedList
        {
            get { return null; }
        }
    }
}
