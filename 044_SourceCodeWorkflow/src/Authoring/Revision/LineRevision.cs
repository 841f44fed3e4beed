/*
 * Represents a line between two activities, with its name, start and finish activities and two
 * lazily created executable items, plus the collection that holds lines for a process or an
 * activity. A matched line is listed as modified when its start or finish activity names differ
 * and as identical otherwise. Its line rule and exception rule are then compared, and a differing
 * rule removes the line from the identical list. The collection pairs lines by exact name and
 * reports source-only lines as deleted and destination-only lines as added.
 */
using System;
using System.Collections.Generic;
using SourceCode.Framework;
using System.Security.Cryptography;

namespace SourceCode.Workflow.Authoring.Revision
{
    public class LineRevision : IRevision
    {
        /// <summary>
        /// Compared only by name, ignoring case.
        /// </summary>
        internal ActivityRevision m_FinishActivity;

        internal string m_Name;

        internal ActivityRevision m_StartActivity;
        internal ExecutableItemRevision m_LineRule;
        internal ExecutableItemRevision m_ExceptionRule;

        internal IRevision m_Parent;

        /// <summary>
        /// Only a process can be passed as parent; a collection with a process owner overwrites it
        /// again on Add.
        /// </summary>
        internal LineRevision(ProcessRevision parent)
        {
            m_Parent = parent;
        }

        public IRevision Parent
        {
            get
            {
                return m_Parent;
            }
        }

        /// <summary>
        /// Created on first read with the Line type, so every line has a rule to compare.
        /// </summary>
        public ExecutableItemRevision LineRule
        {
            get
            {
                if (m_LineRule == null)
                {
                    m_LineRule = new ExecutableItemRevision(this, ExecutableItemType.Line);
                }
                return m_LineRule;
            }
        }

        public ExecutableItemRevision ExceptionRule
        {
            get
            {
                if (m_ExceptionRule == null)
                {
                    m_ExceptionRule = new ExecutableItemRevision(this, ExecutableItemType.Exception);
                }
                return m_ExceptionRule;
            }
        }

        public ActivityRevision FinishActivity
        {
            get { return m_FinishActivity; }
        }

        public ActivityRevision StartActivity
        {
            get { return m_StartActivity; }
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
        }

        /// <summary>
        /// Empty: lines have no child collections, so an unmatched line is reported on its own.
        /// </summary>
        public void CompareStructure(RevisionResult result, LineRevision destRevision)
        {
        }

        public void Compare(RevisionResult result, LineRevision destRevision)
        {
            if (String.Compare(Name, destRevision.Name, true) != 0)
            {
                throw new Exception(Resources.ErrorRevisionCompareInvalid);
            }

            // Example: a line from "Draft" to "Review" against one from "draft" to "Approve"
            // passes the start check and is marked modified by the finish check.
            if (String.Compare(StartActivity.Name, destRevision.StartActivity.Name, true) != 0)
            {
                result.m_ModifiedItems.Add(this);
            }
            else if (String.Compare(FinishActivity.Name, destRevision.FinishActivity.Name, true) != 0)
            {
                result.m_ModifiedItems.Add(this);
            }
            else
            {
                result.m_IdenticalItems.Add(this);
            }

            // Run after the line is listed; a differing rule takes the line out of the identical
            // list but never out of modified.
            this.LineRule.Compare(result, destRevision.LineRule);
            this.ExceptionRule.Compare(result, destRevision.ExceptionRule);
        }
    }

    public class LineRevisionCollection : System.Collections.IEnumerable
    {
        private System.Collections.ArrayList m_Items = new System.Collections.ArrayList();
        /// <summary>
        /// Null for an activity's start and finish line collections, which keeps each line's parent
        /// as it was when the line was built.
        /// </summary>
        internal ProcessRevision m_Parent;

        internal LineRevisionCollection(ProcessRevision parent)
        {
            m_Parent = parent;
        }

        public ProcessRevision Parent
        {
            get
            {
                return m_Parent;
            }
        }


        internal void Add(LineRevision line)
        {
            // Only a process owner re-parents the line.
            if (m_Parent != null)
            {
                line.m_Parent = m_Parent;
            }
            m_Items.Add(line);
        }

        internal LineRevision Find(string name)
        {
            foreach (LineRevision v in m_Items)
            {
                if (v.m_Name == name)
                {
                    return v;
                }
            }
            return null;
        }

        /// <summary>
        /// Example: source lines {L1, L2} and destination {L2, L3}: L2 is compared pairwise, L1 is
        /// listed as deleted and L3 as added.
        /// </summary>
        public void Compare(RevisionResult result, LineRevisionCollection destRevisions)
        {
            foreach (LineRevision revision in this)
            {
                LineRevision destRevision = null;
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
                    revision.CompareStructure(result, destRevision);
                }
                else
                {
                    revision.Compare(result, destRevision);
                }
            }

            if (destRevisions != null)
            {
                foreach (LineRevision destRevision in destRevisions)
                {
                    LineRevision compareRevision = Find(destRevision.Name);
                    if (compareRevision == null)
                    {
                        result.m_AddedItems.Add(destRevision);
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
