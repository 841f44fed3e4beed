/*
 * Typed CollectionBase list of Return entries, of which ResolvedPolicyMapping holds one; the
 * five-argument Add constructs the Return and appends it.
 */
using System;
using System.Collections;

namespace SourceCode.EventBus.Common
{
    /// <summary>
    /// Return collection class.
    /// </summary>
    [Serializable]
    public class Returns : CollectionBase
    {
        public void Add(Return Return)
        {
            this.InnerList.Add(Return);
        }
        public void Add(string name, string type, bool isList, bool isSelected, object value)
        {
            Return Return = new Return(name, type, isList, isSelected, value);
            this.InnerList.Add(Return);
        }
        public Return Item(int index)
        {
            return (Return)this.InnerList[index];
        }
        /// <summary>
        /// Returns the first entry whose Name equals the argument under ordinal, case-sensitive
        /// comparison, or null; Add does not reject duplicate names.
        /// </summary>
        public Return Item(string Name)
        {
            for (int i = 0; i < this.InnerList.Count; i++)
            {
                Return Return = (Return)this.InnerList[i];
                if (Return.Name == Name)
                {
                    return Return;
                }
            }

            return null;
        }
        public void Remove(Return Return)
        {
            this.InnerList.Remove(Return);
        }
        /// <summary>
        /// An out-of-range index throws on the read; removal by value then drops the first
        /// occurrence of that object.
        /// </summary>
        public void Remove(int index)
        {
            Return Return = (Return)this.InnerList[index];
            if (Return != null)
            {
                this.InnerList.Remove(Return);
            }
        }
    }
}
