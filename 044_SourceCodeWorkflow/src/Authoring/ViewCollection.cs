using System;
using SourceCode.Framework.Collections;

namespace SourceCode.Workflow.Authoring
{
    /// <summary>
    /// This class inherits from <see cref="ViewCollection{TItem}"/> and stores <see cref="WorkflowView"/>.
    /// </summary>
    public sealed class ViewCollection : ViewCollection<WorkflowView>
    {
        /// <summary>
        /// Initializes an instance of the <see cref="ViewCollection"/>.
        /// </summary>
        internal ViewCollection(Process process)
            : base(process)
        {
            
        }

        /// <summary>
        /// Direct parent only, with no ancestor walk. This is null when the parent is not a
        /// Process.
        /// </summary>
        private Process Process
        {
            get { return Parent as Process; }
        }

        /// <summary>
        /// Adds an item to the <see cref="ViewCollection"/>.
        /// </summary>
        /// <param name="item">The System.Object to add to the collection</param>
        /// <returns>The index at which the item has been added</returns>
        public override int Add(WorkflowView item)
        {
            // Only naming is ensured here. This override adds no duplicate-name check before
            // base.Add.
            Process.EnsureName(item);
            return base.Add(item);
        }


        /// <summary>
        /// Insert an item into the <see cref="ViewCollection"/> at a specific index.
        /// </summary>
        /// <param name="index">The zero based index to insert at</param>
        /// <param name="item">The System.Object to add to the collection</param>
        public override void Insert(int index, WorkflowView item)
        {
            // Same naming as Add, applied before the view is placed at the given index.
            Process.EnsureName(item);
            base.Insert(index, item);
        }

        /// <summary>
        /// Returns a specified <see cref="WorkflowView"/> by the index in the collection.
        /// </summary>
        /// <param name="index">The zero-based index of the <see cref="WorkflowView"/> to return.</param>
        /// <returns>The specified <see cref="WorkflowView"/></returns>
        public override WorkflowView this[int index]
        {
            get
            {
                // Casts the base result to WorkflowView for typed access.
                return (WorkflowView)base[index];
            }
            set
            {
                // Assignment goes straight to the base, so EnsureName is not applied to views set
                // through the indexer.
                base[index] = value;
            }
        }

        /// <summary>
        /// Returns a specified <see cref="WorkflowView"/> by its name in the collection.
        /// </summary>
        /// <param name="name">The <see cref="WorkflowView"/> name.</param>
        /// <returns>The specified <see cref="WorkflowView"/></returns>
        public override WorkflowView this[string name]
        {
            get
            {
                return (WorkflowView)base[name];
            }
            set
            {
                // As with the integer indexer, views set by name bypass EnsureName.
                base[name] = value;
            }
        }
    }
}
