/*
 * Holds the actions a worklist item offers, keyed by name and kept in insertion order, and reads
 * and writes them in the server archive layout. The dictionary is created only when the first
 * action is added or loaded, so Count, GetItem, the enumerator and the string indexer treat a null
 * m_Items as empty. SaveServer leaves out actions marked denied and corrects the count it wrote up
 * front.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using SourceCode.Workflow.Runtime;

namespace SourceCode.Workflow.Client
{
    /// <summary>
    /// The Actions of a WorklistItem
    /// </summary>
    public class Actions : IEnumerable
    {
        /// <summary>
        /// Created on first use with a current-culture, case-insensitive comparer, so "Approve" and
        /// "approve" are the same key and adding the second throws.
        /// </summary>
        internal OrderedDictionary m_Items;
        internal WorklistItem m_WI;

        /// <summary>
        /// Enumerator for this class
        /// </summary>
        /// <returns></returns>
        public virtual System.Collections.IEnumerator GetEnumerator()
        {
            return m_Items != null ? m_Items.Values.GetEnumerator() : new EmptyEnumerator();
        }

        /// <summary>
        /// Returns the Action object with the specified name
        /// </summary>
        public Action this[string value]
        {
            get
            {
                Action action = m_Items != null ? (Action) m_Items[value] : null;
                if (action == null)
                    throw new ClientException("Action " + value + " not found");
                return action;
            }
        }

		/// <summary>
		/// Returns the Action object at the specified 0-based index
		/// </summary>
		public Action this[int value] => (Action) m_Items[value];

		/// <summary>
		/// Returns the number of actions
		/// </summary>
        public int Count => m_Items?.Count ?? 0;

		internal Actions(WorklistItem wi)
        {
            m_Items = null;
            m_WI = wi;
        }

        internal Action GetItem(string key)
        {
            return m_Items != null ? (Action) m_Items[key] : null;
        }

        /// <summary>
        /// Writes the full count first, then each non-denied action; if any were skipped it
        /// overwrites the count at the saved position. Example: three actions with one denied
        /// writes 3, then two actions, then sets the count to 2.
        /// </summary>
        internal void SaveServer(ArchiveX ar)
        {
            int pos = ar.Position;
            int cnt = m_Items?.Count ?? 0;
            ar.AddInt32(cnt);

            if (cnt > 0)
            {
                IEnumerator en = m_Items.Values.GetEnumerator();
                while (en.MoveNext())
                {
                    Action action = (Action) en.Current;
                    if (!action.m_Denied)
                        action.SaveServer(ar);
                    else
                        --cnt;
                }

                if (cnt < (m_Items?.Count ?? 0))
                    ar.SetInt32(pos, cnt);
            }
        }

        internal void LoadServer(ArchiveX ar)
        {
            int cnt = ar.GetInt32();
            // Each action is read as name, metadata and batchable flag in that order; a count of
            // zero or less reads nothing and leaves m_Items null.
            for (int i = cnt; i > 0; --i)
            {
                Action action = new Action(m_WI) {m_Name = ar.GetString(), m_MetaData = ar.GetString(), m_Batchable = ar.GetBool()};

                if (m_Items == null)
                    m_Items = new OrderedDictionary(StringComparer.CurrentCultureIgnoreCase);
                m_Items.Add(action.m_Name, action);
            }
        }

        internal void Add(Action action)
        {
            if (m_Items == null)
                m_Items = new OrderedDictionary(StringComparer.CurrentCultureIgnoreCase);
            m_Items.Add(action.m_Name, action);
        }
    }
}
