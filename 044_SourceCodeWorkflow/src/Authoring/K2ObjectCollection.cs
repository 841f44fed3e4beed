using System;
using SourceCode.Framework;

namespace SourceCode.Workflow.Authoring
{
    ///<summary>
    /// This class encapsulates an extension of <see cref="PersistableObjectCollectionBase{TParent,TItem}"/> which allows for a collection of objects inheriting from <see cref="K2Object"/>.
    ///</summary>
    ///<typeparam name="TParent">The Type of the parent for this collection. This type must be based on <see cref="K2Object"/>.</typeparam>
    ///<typeparam name="TItem">The Type of the child objects stored in this collection. This type must be based on <see cref="K2Object"/>.</typeparam>
    /// <remarks>This collection only allows for PersistableContainer objects to be added and will throw an exception if the type added is not based of the <see cref="PersistableContainerObject"/>. See <seealso cref="PersistableObject.IsPersistableContainer"/>.</remarks>
    public abstract class K2ObjectCollection<TParent, TItem> : PersistableObjectCollectionBase<TParent, TItem> where TParent : K2Object where TItem : K2Object
    {
        /// <summary>
        /// Constructor to build a new instance of a <see cref="K2ObjectCollection{TParent,TItem}"/>.
        /// </summary>
        /// <param name="parent">The PersistableContainerObject that owns this collection.</param>
        public K2ObjectCollection(TParent parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Returns the <see cref="Process"/> that this collection belongs to.
        /// </summary>
        protected Process Process
        {
            // Climbs the Container chain from the parent until a Process is found. Collections
            // nested under activities or events therefore still reach their owning process. The
            // result is null if the chain ends without one.
            get
            {
                var parent = (PersistableContainerObject)Parent;
                // Starts at Parent itself, so a Parent that is a Process is returned directly.
                while (parent != null && !(parent is Process))
                    parent = parent.Container;

                return parent as Process;
            }
        }
    }
}
