/*
 * Typed CollectionBase list of Local pairs, filled either with a built Local or with a name and
 * value that Add wraps in a new one.
 */
using System;
using System.Collections;

namespace SourceCode.EventBus.Common
{
    /// <summary>
    /// Local collection class
    /// </summary>
    [Serializable]
    public class Locals : CollectionBase
    {
        public void Add(Local local)
        {
            this.InnerList.Add(local);
        }
        public void Add(string name, string value)
        {
            Local local = new Local(name, value);
            this.InnerList.Add(local);
        }
        public Local Item(int index)
        {
            return (Local)this.InnerList[index];
        }
        /// <summary>
        /// Returns the first Local whose Name equals the argument under ordinal, case-sensitive
        /// equality, or null; Add does not reject duplicate names.
        /// </summary>
        public Local Item(string name)
        {
            for (int i = 0; i < this.InnerList.Count; i++)
            {
                Local local = (Local)this.InnerList[i];
                if (local.Name == name)
                {
                    return local;
                }
            }

            return null;
        }
        public void Remove(Local local)
        {
            this.InnerList.Remove(local);
        }
        /// <summary>
        /// An index outside 0..Count-1 throws on the read; removal is by value, so it drops the
        /// first occurrence of that object.
        /// </summary>
        public void Remove(int index)
        {
            Local local = (Local)this.InnerList[index];
            if (local != null)
            {
                this.InnerList.Remove(local);
            }
        }
    }
}
