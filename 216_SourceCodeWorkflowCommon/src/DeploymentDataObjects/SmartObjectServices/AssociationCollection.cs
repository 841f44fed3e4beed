/*
 * Typed CollectionBase list of AssociationItem, which SmartObjectItem disposes item by item.
 * CollectionBase rejects a null item with ArgumentNullException, and Remove matches by reference
 * and throws ArgumentException when the item is not in the list.
 */
using System.Collections;

namespace SourceCode.Workflow.Common.DeploymentDataObjects.SmartObjectServices
{
    public class AssociationCollection : CollectionBase
    {
        #region Construction

        public AssociationCollection() { }

        #endregion

        #region Methods
        public void Add(AssociationItem item)
        {
            List.Add(item);
        }

        public void Remove(AssociationItem item)
        {
            List.Remove(item);
        }
        #endregion

        #region Properties
        public AssociationItem this[int i]
        {
            get { return ((AssociationItem)(List[i])); }
        }
        #endregion
    }
}
