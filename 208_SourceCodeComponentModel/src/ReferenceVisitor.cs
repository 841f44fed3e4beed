using System.Collections.Generic;

namespace SourceCode.ComponentModel
{
    /// <summary>
    /// Gets all reference instances on the item
    /// </summary>
    public class ReferenceVisitor : VisitorBase
    {
        private List<RefBase> _references;

        /// <summary>
        /// Creates an instance of ReferenceVisitor
        /// </summary>
        private ReferenceVisitor()
        {
            // The constructor is private, so a visitor is only made inside GetReferences and its
            // list starts empty for every traversal.
            _references = new List<RefBase>();
        }

        /// <summary>
        /// Gets an enumerable list <see cref="ModelItemBase"/> references
        /// </summary>
        /// <param name="start">The item to traverse</param>
        /// <returns>Returns all references <see cref="ModelItemBase"/> or an empty list if no references were found</returns>
        public static ICollection<RefBase> GetReferences(ModelItemBase start)
        {
            return GetReferences(start, -1);
        }

        /// <summary>
        /// Gets an enumerable list <see cref="ModelItemBase"/> references
        /// </summary>
        /// <param name="start">The item to traverse</param>
        /// <param name="limitLevel">A number to limit the nested level of parents</param>
        /// <returns>Returns all references <see cref="ModelItemBase"/> or an empty list if no references were found</returns>
        public static ICollection<RefBase> GetReferences(ModelItemBase start, int limitLevel)
        {
            var visitor = new ReferenceVisitor();
            visitor.Begin(start, limitLevel);

            // The caller receives the list this visitor filled, not a copy. Each call builds a new
            // visitor, so lists from separate calls are never shared.
            return visitor._references;
        }

        /// <summary>
        /// Called when the next item is visited
        /// </summary>
        /// <param name="item">The item that is being visited</param>
        protected override void OnVisit(INamedItem item)
        {
            // Only RefBase items are collected and every other visited item is ignored. There is
            // no duplicate check, so an item visited more than once is added once per visit.
            if (item != null && item is RefBase)
                _references.Add((RefBase)item);
        }
    }
}
