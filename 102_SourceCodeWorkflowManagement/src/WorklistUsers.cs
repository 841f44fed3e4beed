/*
 * Keeps the users of a worklist item in a list that can be enumerated and indexed. Save writes
 * them to an ArchiveX as a count followed by each user, Load reads them back, and Dispose empties
 * the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.Workflow.Management
{
    [Serializable()]
    public class WorklistUsers : System.Collections.IEnumerable, IDisposable, Worklist.IArchiveXSerializable
    {
        public WorklistUser this[int index]
        {
            get
            {
                return list[index];
            }
        }
        public int Count
        {
            get
            {
                return list.Count;
            }
        }

        List<WorklistUser> list = new List<WorklistUser>();

        public void Add(WorklistUser item)
        {
            list.Add(item);
        }

        public void Remove(WorklistUser item)
        {
            list.Remove(item);
        }
        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }
        #region IDisposable Members

        /// <summary>
        /// After Dispose the list is null, so Count, the indexer, Add, Save and enumeration all
        /// throw NullReferenceException; the object must not be used again.
        /// </summary>
        public void Dispose()
        {
            if (list != null)
            {
                list.Clear();
            }
            list = null;
        }

        #endregion

        #region { Serialization Methods (Save/Load) } 
        public void Save(SourceCode.Serialization.ArchiveX ar)
        {
            // The count goes first so that Load knows how many users follow.
            ar.AddInt32(this.Count);

            for (int i = 0; i < this.Count; ++i)
            {
                this[i].Save(ar);
            }
        }

        public void Load(SourceCode.Serialization.ArchiveX ar)
        {
            int count = ar.GetInt32();

            // Load must start empty, because it loads into this[i], which is the new user only
            // when the list held no users before.
            for (int i = 0; i < count; ++i)
            {
                this.Add(new WorklistUser());
                this[i].Load(ar);
            }
        }
        #endregion { Serialization Methods (Save/Load) }
    }
}
