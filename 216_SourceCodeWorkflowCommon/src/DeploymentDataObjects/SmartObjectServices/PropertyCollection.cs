/*
 * Typed CollectionBase list of PropertyItem that can be looked up by position or by name.
 */
using System.Collections;

namespace SourceCode.Workflow.Common.DeploymentDataObjects.SmartObjectServices
{
    public class PropertyCollection : CollectionBase
    {
        #region Construction
        public PropertyCollection() { }
        #endregion

        #region Methods
        public void Add(PropertyItem item)
        {
            List.Add(item);
        }

        public void Remove(PropertyItem item)
        {
            List.Remove(item);
        }
        #endregion

        #region Properties
        public PropertyItem this[int i]
        {
            get { return ((PropertyItem)(List[i])); }
        }

        /// <summary>
        /// Scans in list order and returns the first item whose Name equals name under the ordinal,
        /// case-sensitive == operator, or null if none matches. A null name matches items whose
        /// Name is null, such as disposed ones.
        /// </summary>
        public PropertyItem this[string name]
        {
            get
            {
                foreach(PropertyItem item in List)
                {
                    if (item.Name == name)
                        return item;
                }
                return null;
            }
        }
        #endregion
    }
}
