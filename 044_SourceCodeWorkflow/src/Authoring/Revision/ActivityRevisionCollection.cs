/*
 * Holds the activities of one process revision and compares them with another process's activities
 * by name. Add re-parents each activity to the owning process and Find pairs activities by exact
 * name. Compare walks the source side for matched and removed activities, then the destination
 * side for new ones.
 */
using System.Collections.Generic;
using System.Security.Cryptography;

namespace SourceCode.Workflow.Authoring.Revision
{
    public class ActivityRevisionCollection : System.Collections.IEnumerable
    {
        private System.Collections.ArrayList m_Items = new System.Collections.ArrayList();
        internal ProcessRevision m_Parent;

        internal ActivityRevisionCollection(ProcessRevision Process)
        {
            m_Parent = Process;
        }

        public ProcessRevision Process
        {
            get
            {
                return m_Parent;
            }
        }

        /// <summary>
        /// Overwrites the activity's parent with this collection's process.
        /// </summary>
        internal void Add(ActivityRevision act)
        {
            act.m_Parent = m_Parent;
            m_Items.Add(act);
        }

        /// <summary>
        /// Case-sensitive, first match wins, null when absent.
        /// </summary>
        internal ActivityRevision Find(string name)
        {
            foreach (ActivityRevision act in m_Items)
            {
                if (act.m_Name == name)
                {
                    return act;
                }
            }
            return null;
        }

        /// <summary>
        /// Unmatched source activities are deleted or, when destRevisions is null, added. Their
        /// children are reported the same way: against null as added, against an empty activity
        /// as deleted.
        /// </summary>
        public void Compare(RevisionResult result, ActivityRevisionCollection destRevisions)
        {
            foreach (ActivityRevision revision in this)
            {
                ActivityRevision destRevision = null;
                if (destRevisions != null)
                {
                    destRevision = destRevisions.Find(revision.Name);
                }

                if (destRevision == null)
                {
                    if (destRevisions == null)
                    {
                        result.m_AddedItems.Add(revision);
                    }
                    else
                    {
                        result.m_DeletedItems.Add(revision);
                    }
                    // Example: source activity "Review" holding data field "Amount" is absent from
                    // the destination. "Review" is listed as deleted, and comparing its fields
                    // against the empty activity's empty collection lists "Amount" as deleted too.
                    revision.CompareStructure(result, destRevisions == null ? null : new ActivityRevision(m_Parent));
                }
                else
                {
                    revision.Compare(result, destRevision);
                }
            }

            if (destRevisions != null)
            {
                foreach (ActivityRevision destRevision in destRevisions)
                {
                    ActivityRevision compareRevision = Find(destRevision.Name);
                    if (compareRevision == null)
                    {
                        result.m_AddedItems.Add(destRevision);
                        // compareRevision is null here, so every child of a destination-only
                        // activity is listed as added.
                        destRevision.CompareStructure(result, compareRevision);
                    }
                }
            }
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return m_Items.GetEnumerator();
        }

        public int Count
        {
            get { return m_Items.Count; }
        }
    }
}
