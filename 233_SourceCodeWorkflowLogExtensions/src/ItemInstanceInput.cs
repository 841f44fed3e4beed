/*
 * Holds one named input value of an item instance. Two inputs are equal when both Name and Value
 * match under culture-sensitive comparison. The cache key reaches through Parent to the owning
 * definition.
 */
namespace SourceCode.Workflow.LogExtensions
{
    public class ItemInstanceInput : ICachedItemReferenceItem
    {
        #region Public Variables
        public ItemInstance Parent;
        public string Name;
        public string Value;
        #endregion

        #region Overrides

        public override bool Equals(object obj)
        {
            if (obj is ItemInstanceInput)
            {
                var tmpObj = (ItemInstanceInput)obj;

                if (string.Compare(Name, tmpObj.Name) == 0)
                {
                    if (string.Compare(Value, tmpObj.Value) == 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public override int GetHashCode()
        {
            return AdvancedMath.CalculateHashCode(Name, Value);
        }
        #endregion

        #region Cached Item Reference Item Members
        public bool Modified { get; set; }

        public string GetCacheKey(int processInstanceID, int itemID)
        {
            // Parent and Parent.Parent must be set, or this throws; example: definition "Order",
            // process 42, item 3, instance 5, input "Qty" gives
            // "ItemInstanceInput_Order_42_3_5_Qty". Value is not part of the key.
            return string.Format("{0}_{1}_{2}_{3}_{4}_{5}", "ItemInstanceInput", Parent.Parent.Name, processInstanceID, itemID, Parent.InstanceID, Name);
        }
        #endregion        
    }
}
