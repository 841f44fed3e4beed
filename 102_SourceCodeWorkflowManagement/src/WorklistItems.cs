/*
 * Holds a page of worklist items together with a total page count. It round-trips them through an
 * ArchiveX as the page count, the item count and then each item in turn.
 */
using System;
using System.Collections;

namespace SourceCode.Workflow.Management
{
    [Serializable()]
    public class WorklistItems : IEnumerable, Worklist.IArchiveXSerializable
    {
        private int _totalPages;
        public int Count
        {
            get
            {
                // Treats a null list as empty.
                if (_list == null)
                    return 0;
                return _list.Count;
            }
        }
        /// <summary>
        /// Throws ArgumentOutOfRangeException for an index outside 0 to Count - 1.
        /// </summary>
        public WorklistItem this[int index]
        {
            get
            {
                return _list[index];
            }
        }
        System.Collections.Generic.List<WorklistItem> _list = new System.Collections.Generic.List<WorklistItem>();

        internal WorklistItems()
        {
        }

        public int TotalPages
        {
            get
            {
                return _totalPages;
            }
            set
            {
                _totalPages = value;
            }
        }
        internal void Add(WorklistItem wlItem)
        {
            if (_list == null)
                _list = new System.Collections.Generic.List<WorklistItem>();
            _list.Add(wlItem);
        }

        internal void Remove(WorklistItem wlItem)
        {
            _list.Remove(wlItem);
        }

        public IEnumerator GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        #region { Serialization Methods (Save/Load) } 
        public void Save(SourceCode.Serialization.ArchiveX ar)
        {
            // TotalPages comes first and the item count second; Load reads them in the same order.
            ar.AddInt32(this.TotalPages);
            ar.AddInt32(this.Count);

            for (int i = 0; i < this.Count; ++i)
            {
                this[i].Save(ar);
            }
        }

        public void Load(SourceCode.Serialization.ArchiveX ar)
        {
            this.TotalPages = ar.GetInt32();
            int count = ar.GetInt32();

            // Load must start on an empty collection: it fills this[i], the i-th item of the whole
            // list, which is the new item only when nothing was there before.
            for (int i = 0; i < count; ++i)
            {
                this.Add(new WorklistItem());
                this[i].Load(ar);
            }
        }
        #endregion { Serialization Methods (Save/Load) }
    }
}
