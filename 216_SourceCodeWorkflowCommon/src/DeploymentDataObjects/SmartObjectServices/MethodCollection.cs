/*
 * Typed CollectionBase list of MethodItem, which SmartObjectItem.Dispose walks to dispose each
 * item before clearing the list. Remove matches by reference and throws ArgumentException when the
 * item is absent.
 */
using System.Collections;

namespace SourceCode.Workflow.Common.DeploymentDataObjects.SmartObjectServices
{
    public class MethodCollection : CollectionBase
    {
        #region Construction
        public MethodCollection() { }
        #endregion

        #region Methods
        public void Add(MethodItem item)
        {
            List.Add(item);
        }

        public void Remove(MethodItem item)
        {
            List.Remove(item);
        }
        #endregion

        #region Properties
        public MethodItem this[int i]
        {
            get { return ((MethodItem)(List[i])); }
        }
        #endregion
    }
}
