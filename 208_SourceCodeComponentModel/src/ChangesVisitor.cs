using System.Collections.Generic;
using SourceCode.ComponentModel.Design;

namespace SourceCode.ComponentModel
{
    /// <summary>
    /// Gathers the changes recorded by the model's changeset manager for an item and everything
    /// below it.
    /// </summary>
    public class ChangesVisitor : VisitorBase
    {
        private List<IModelChange> _changes = new List<IModelChange>();

        /// <summary>
        /// Gets the changes found by the last walk, item by item in visiting order.
        /// </summary>
        public ICollection<IModelChange> Changes
        {
            get { return _changes; }
        }

        protected override void OnVisit(INamedItem modelItem)
        {
            // Throws, as GetChanges does, when the item's model has no changeset manager.
            _changes.AddRange(modelItem.GetChanges());
        }

        protected override void Reset()
        {
            base.Reset();
            _changes.Clear();
        }
    }
}
