using System.Collections;

namespace SourceCode.SmartObjects.Management.BaseClasses
{
    /// <summary>
    /// Base of the management objects that sit in a collection: each one knows the container that
    /// holds it, and the list it shares with its siblings.
    /// </summary>
    public abstract class BaseContainer
    {
        private BaseContainer _container;

        /// <summary>
        /// The list this object belongs to, or null when it has no container.
        /// </summary>
        protected internal abstract IEnumerable ContainedList { get; }

        /// <summary>
        /// Set by the collection that adds the object, and cleared when it is removed.
        /// </summary>
        public BaseContainer Container
        {
            get { return _container; }
            protected internal set { _container = value; }
        }
    }
}
