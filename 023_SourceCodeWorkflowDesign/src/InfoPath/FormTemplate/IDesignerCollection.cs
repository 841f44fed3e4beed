using System;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Core;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate
{
    /// <summary>
    /// Designer item collection.
    /// </summary>
    public interface IDesignerCollection
    {
        /// <summary>
        /// Event occurring before an item is added to the collection to allow processing before.
        /// </summary>
        event EventHandler<CollectionEventArgs> ItemAdding;

        /// <summary>
        /// Event occurring before an item is inserted to the collection to allow processing before.
        /// </summary>
        event EventHandler<CollectionEventArgs> ItemInserting;

        /// <summary>
        /// Event occurring before an item is removed from the collection to allow processing before.
        /// </summary>
        event EventHandler<CollectionEventArgs> ItemRemoving;

        /// <summary>
        /// Gets the parent item.
        /// </summary>
        IDesignerObject Parent { get; }
    }
}
