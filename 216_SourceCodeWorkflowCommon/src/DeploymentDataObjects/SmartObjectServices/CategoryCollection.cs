/*
 * Keeps strings in insertion order on CollectionBase, and SmartObjectItem uses it for its category
 * path. Remove matches by string value, drops only the first equal entry, and throws when none is
 * found.
 */
using System.Collections;

namespace SourceCode.Workflow.Common.DeploymentDataObjects.SmartObjectServices
{
    public class CategoryCollection : CollectionBase
    {
        #region Construction
        public CategoryCollection() { }
        #endregion

        #region Methods
        public void Add(string item)
        {
            List.Add(item);
        }

        public void Remove(string item)
        {
            List.Remove(item);
        }
        #endregion

        #region Properties
        public string this[int i]
        {
            get { return ((string)(List[i])); }
        }
        #endregion
    }
}
