/*
 * Keeps an ordered, typed list of EventPolicyMapping objects on CollectionBase, with lookup and
 * removal by position, by reference or by the mapping's ID; CustomEvent holds one of these beside
 * an ActionPolicyMappings.
 */
using System;
using System.Collections;

namespace SourceCode.EventBus.Common
{
    /// <summary>
    /// ConditionalPolicyMapping collection class
    /// </summary>
    [Serializable]
    public class ConditionalPolicyMappings : CollectionBase
    {
        public void Add(EventPolicyMapping eventPolicyMapping)
        {
            this.InnerList.Add(eventPolicyMapping);
        }
        public EventPolicyMapping Item(int index)
        {
            return (EventPolicyMapping)this.InnerList[index];
        }
        /// <summary>
        /// Linear scan that returns the first mapping whose ID equals id, or null when none does;
        /// Add allows repeated IDs, so later matches are never returned here.
        /// </summary>
        public EventPolicyMapping ItemByID(int id)
        {
            for (int i = 0; i < this.InnerList.Count; i++)
            {
                EventPolicyMapping eventPolicyMapping = (EventPolicyMapping)this.InnerList[i];
                if (eventPolicyMapping.ID == id)
                {
                    return eventPolicyMapping;
                }
            }

            return null;
        }
        public void Remove(EventPolicyMapping eventPolicyMapping)
        {
            this.InnerList.Remove(eventPolicyMapping);
        }
        /// <summary>
        /// Reading the entry first makes an index outside 0..Count-1 throw; the null check only
        /// skips a stored null, and removal by value drops the first occurrence of that object.
        /// </summary>
        public void Remove(int index)
        {
            EventPolicyMapping eventPolicyMapping = (EventPolicyMapping)this.InnerList[index];
            if (eventPolicyMapping != null)
            {
                this.InnerList.Remove(eventPolicyMapping);
            }
        }
        /// <summary>
        /// Removes every entry whose ID matches, not just the first, walking from the last index
        /// down to zero.
        /// </summary>
        public void RemoveByID(int id)
        {
            for (int i = this.InnerList.Count - 1; i >= 0; i--)
            {
                EventPolicyMapping eventPolicyMapping = (EventPolicyMapping)this.InnerList[i];
                if (eventPolicyMapping.ID == id)
                {
                    this.InnerList.Remove(eventPolicyMapping);
                }
            }
        }
    }
}
