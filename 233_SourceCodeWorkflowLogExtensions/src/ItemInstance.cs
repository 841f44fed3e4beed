/*
 * Represents one instance of an item definition for a process instance, with its list of inputs.
 * Equality covers ProcInstID and the inputs compared in order, while Parent and InstanceID are
 * ignored. The cache key uses InstanceID together with the process instance and item ID passed in.
 */
using System.Collections.Generic;

namespace SourceCode.Workflow.LogExtensions
{
    public class ItemInstance : ICachedItemReferenceItem
    {
        #region Public Variables
        /// <summary>
        /// Back-reference to the owning definition; ItemInstanceInput.GetCacheKey reads Parent.Name
        /// through it, and Equals does not follow it.
        /// </summary>
        public ItemDefinition Parent;
        public int ProcInstID;
        public List<ItemInstanceInput> InputList;
        #endregion                

        #region Constructors
        public ItemInstance()
        {
            InputList = new List<ItemInstanceInput>();
        }
        #endregion

        #region Overrides
        public override bool Equals(object obj)
        {
            if (obj is ItemInstance)
            {
                var tmpObj = (ItemInstance)obj;

                if (ProcInstID == tmpObj.ProcInstID)
                {
                    // The inputs are matched by position, so a reordered list compares unequal.
                    if (InputList.Count == tmpObj.InputList.Count)
                    {
                        for (var i = 0; i < InputList.Count; i++)
                        {
                            if (!SystemExtensions.IsEqual(InputList[i], tmpObj.InputList[i]))
                            {
                                return false;
                            }
                        }
                    }
                    else
                    {
                        return false;
                    }

                    return true;
                }
            }

            return false;
        }

        public override int GetHashCode()
        {
            // The hash uses only the fields that Equals compares; InstanceID is left out.
            return AdvancedMath.CalculateHashCode(ProcInstID, InputList);
        }
        #endregion

        #region Public Properties
        public int InstanceID { get; set; }
        #endregion

        #region Cached Item Reference Item Members
        public bool Modified { get; set; }

        public string GetCacheKey(int processInstanceID, int itemID)
        {
            // Example: process 42, item 3, InstanceID 5 gives "ItemInstance_42_3_5"; the
            // ProcInstID field is not used in the key.
            return string.Format("{0}_{1}_{2}_{3}", "ItemInstance", processInstanceID, itemID, InstanceID);
        }
        #endregion
    }
}
