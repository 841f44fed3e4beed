/*
 * Typed CollectionBase list of SmartObjectItem, owned by ServiceItem, with lookup by position or
 * by case-insensitive name.
 */
using System;
using System.Collections;

namespace SourceCode.Workflow.Common.DeploymentDataObjects.SmartObjectServices
{
    public class SmartObjectCollection : CollectionBase
    {
        #region Construction
        public SmartObjectCollection() { }
        #endregion

        #region Methods
        public void Add(SmartObjectItem item)
        {
            List.Add(item);
        }

        public void Remove(SmartObjectItem item)
        {
            List.Remove(item);
        }
        #endregion

        #region Properties
        public SmartObjectItem this[int i]
        {
            get { return ((SmartObjectItem)(List[i])); }
        }

        /// <summary>
        /// Returns the first item in list order whose Name matches name while ignoring case under
        /// the current culture, or null if none matches. For example, "Customer" finds an item
        /// named "customer".
        /// </summary>
        public SmartObjectItem this[string name]
        {
            get 
            {
                foreach(SmartObjectItem si in List)
                {
                    if (String.Compare(si.Name, name, true) == 0)
                        return si;
                }
                return null;
            }
        }
        #endregion
    }
}
