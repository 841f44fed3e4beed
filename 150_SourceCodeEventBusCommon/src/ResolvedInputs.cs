/*
 * Typed CollectionBase list of ResolvedInput entries, of which ResolvedPolicyMapping holds one;
 * the five-argument Add builds each entry through ResolvedInput's constructor that takes a value.
 */
using System;
using System.Collections;

namespace SourceCode.EventBus.Common
{
    /// <summary>
    /// ResolvedInput collection class.
    /// </summary>
    [Serializable]
    public class ResolvedInputs : CollectionBase
    {
        public void Add(ResolvedInput resolvedInput)
        {
            this.InnerList.Add(resolvedInput);
        }
        public void Add(string name, string type, bool isList, bool isRequired, object value)
        {
            ResolvedInput resolvedInput = new ResolvedInput(name, type, isList, isRequired, value);
            this.InnerList.Add(resolvedInput);
        }
        public ResolvedInput Item(int index)
        {
            return (ResolvedInput)this.InnerList[index];
        }
        /// <summary>
        /// Returns the first input whose Name equals the argument under ordinal, case-sensitive
        /// comparison, or null if none; Add does not keep names unique.
        /// </summary>
        public ResolvedInput Item(string Name)
        {
            for (int i = 0; i < this.InnerList.Count; i++)
            {
                ResolvedInput resolvedInput = (ResolvedInput)this.InnerList[i];
                if (resolvedInput.Name == Name)
                {
                    return resolvedInput;
                }
            }

            return null;
        }
        public void Remove(ResolvedInput resolvedInput)
        {
            this.InnerList.Remove(resolvedInput);
        }
        /// <summary>
        /// An index outside 0..Count-1 throws on the read; removal then goes by value, dropping the
        /// first occurrence of that object.
        /// </summary>
        public void Remove(int index)
        {
            ResolvedInput resolvedInput = (ResolvedInput)this.InnerList[index];
            if (resolvedInput != null)
            {
                this.InnerList.Remove(resolvedInput);
            }
        }
    }
}
