/*
 * Stores NotificationItem objects in the list CollectionBase manages and gives typed Add, Remove
 * and a read-only integer indexer that casts each stored entry back to NotificationItem.
 */
using System.Collections;

namespace SourceCode.Workflow.Common.DeploymentDataObjects.NotificationService
{
    public class NotificationCollection : CollectionBase
    {
        #region Construction
        public NotificationCollection() { }
        #endregion

        #region Methods
        public void Add(NotificationItem item)
        {
            List.Add(item);
        }

        public void Remove(NotificationItem item)
        {
            List.Remove(item);
        }
        #endregion

        #region Properties
        /// <summary>
        /// The underlying list throws ArgumentOutOfRangeException when i is negative or not below
        /// Count.
        /// </summary>
        public NotificationItem this[int i]
        {
            get { return ((NotificationItem)(List[i])); }
        }
        #endregion
    }
}
