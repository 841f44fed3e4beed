/*
 * Holds one item definition: its naming fields, a Primary flag and the ItemInstance objects
 * created from it. Equals treats two definitions as equal when every field matches and their
 * instance lists hold equal items in the same order, and GetHashCode is built from the same seven
 * values. Modified is left out of both equality and the cache key. The cache key combines the
 * process instance, item ID and four of the naming fields.
 */
using System.Collections.Generic;

namespace SourceCode.Workflow.LogExtensions
{
    public class ItemDefinition : ICachedItemReferenceItem
    {
        #region Public Variables
        public bool Primary;
        public string SystemName;
        public string DisplayName;
        public string MethodName;
        public string MethodType;
        public string Name;
        /// <summary>
        /// Created empty by the constructor; Equals reads its Count, so it must not be set to null.
        /// </summary>
        public List<ItemInstance> ItemInstanceList;
        #endregion        

        #region Constructors
        public ItemDefinition()
        {
            ItemInstanceList = new List<ItemInstance>();
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Fields are checked one at a time, and the first mismatch falls through to the final
        /// return false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ItemDefinition)
            {
                var tmpObj = (ItemDefinition)obj;

                if (Primary == tmpObj.Primary)
                {
                    // string.Compare here is culture-sensitive and case-sensitive; two nulls
                    // compare equal, and a null never equals a non-null string.
                    if (string.Compare(SystemName, tmpObj.SystemName) == 0)
                    {
                        if (string.Compare(DisplayName, tmpObj.DisplayName) == 0)
                        {
                            if (string.Compare(MethodName, tmpObj.MethodName) == 0)
                            {
                                if (string.Compare(MethodType, tmpObj.MethodType) == 0)
                                {
                                    if (string.Compare(Name, tmpObj.Name) == 0)
                                    {
                                        // The lists are compared by position, so the same
                                        // instances in a different order make the definitions
                                        // unequal.
                                        if (ItemInstanceList.Count == tmpObj.ItemInstanceList.Count)
                                        {
                                            for (var i = 0; i < ItemInstanceList.Count; i++)
                                            {
                                                if (!SystemExtensions.IsEqual(ItemInstanceList[i], tmpObj.ItemInstanceList[i]))
                                                {
                                                    return false;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            return false;
                                        }

                                        // Reached only when all six fields and every list element
                                        // match.
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        public override int GetHashCode()
        {
            return AdvancedMath.CalculateHashCode(Primary, SystemName, DisplayName, MethodName, MethodType, ItemInstanceList, Name);
        }
        #endregion

        #region Cached Item Reference Item Members
        /// <summary>
        /// Not part of Equals, GetHashCode or the cache key.
        /// </summary>
        public bool Modified { get; set; }

        public string GetCacheKey(int processInstanceID, int itemID)
        {
            // Example: process 42, item 3, DisplayName "Order", SystemName "ord", MethodName
            // "Load", Name "N" gives "ItemDefinition_42_3_Order_ord_Load_N"; Primary and
            // MethodType are not in the key, so definitions differing only there share one.
            return string.Format("{0}_{1}_{2}_{3}_{4}_{5}_{6}", "ItemDefinition", processInstanceID, itemID, DisplayName, SystemName, MethodName, Name);
        }
        #endregion                
    }
}
