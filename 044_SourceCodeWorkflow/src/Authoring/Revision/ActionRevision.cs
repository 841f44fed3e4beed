/*
 * Holds one named action of a revision tree and the collection of a parent's actions, and compares
 * them against another revision. Each compared action goes into the added, deleted, modified or
 * identical list of a RevisionResult. The collection pairs actions by exact name and sends matched
 * pairs to ActionRevision.Compare. Source-only actions are reported as deleted and
 * destination-only actions as added. A matched action is first listed as identical and then its
 * executable item is compared, which takes the action back out of that list when the item differs.
 */
using System;
using System.Collections.Generic;
using SourceCode.Framework;
using System.Security.Cryptography;

namespace SourceCode.Workflow.Authoring.Revision
{
    public class ActionRevision : IRevision
    {
        /// <summary>
        /// Matched exactly by the collection's Find and case-insensitively by Compare.
        /// </summary>
        internal string m_Name;
        internal ExecutableItemRevision m_ActionItem;

        internal IRevision m_Parent;

        internal ActionRevision(IRevision parent)
        {
            m_Parent = parent;
        }

        /// <summary>
        /// Created on first read, so a comparison always has an item to compare even when none was
        /// assigned; a fresh item has a null name and the Action type.
        /// </summary>
        public ExecutableItemRevision ActionItem
        {
            get
            {
                if (m_ActionItem == null)
                {
                    m_ActionItem = new ExecutableItemRevision(this, ExecutableItemType.Action);
                }
                return m_ActionItem;
            }
        }

        public IRevision Parent
        {
            get
            {
                return m_Parent;
            }
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
        }

        /// <summary>
        /// Empty: an action holds no child collections, so the collection's unmatched paths report
        /// nothing beyond the action itself.
        /// </summary>
        public void CompareStructure(RevisionResult result, ActionRevision destRevision)
        {

        }

        public void Compare(RevisionResult result, ActionRevision destRevision)
        {
            // Callers pair actions through Find, which needs an exact match, so this
            // case-insensitive check passes for any pair Find produced.
            if (String.Compare(Name, destRevision.Name, true) != 0)
            {
                throw new Exception(Resources.ErrorRevisionCompareInvalid);
            }

            // Listed before the item comparison because ExecutableItemRevision.Compare removes its
            // parent from the identical list on a difference; swapping these steps would leave a
            // changed action listed as identical.
            result.m_IdenticalItems.Add(this);

            ActionItem.Compare(result, destRevision.ActionItem);
        }
    }

    public class ActionRevisionCollection : System.Collections.IEnumerable
    {
        private System.Collections.ArrayList m_Items = new System.Collections.ArrayList();
        internal IRevision m_Parent;

        internal ActionRevisionCollection(IRevision parent)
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
        /// Overwrites the action's parent with this collection's parent, whatever parent the action
        /// was built with.
        /// </summary>
        internal void Add(ActionRevision action)
        {
            action.m_Parent = m_Parent;
            m_Items.Add(action);
        }

        /// <summary>
        /// Linear search with case-sensitive ==; with duplicate names only the first is ever
        /// paired, and null comes back when nothing matches.
        /// </summary>
        internal ActionRevision Find(string name)
        {
            foreach (ActionRevision action in m_Items)
            {
                if (action.m_Name == name)
                {
                    return action;
                }
            }
            return null;
        }

        /// <summary>
        /// Example: source {A, B} and destination {B, C} give B compared pairwise, A listed as
        /// deleted and C as added. Against a null destination every source action is listed as
        /// added.
        /// </summary>
        public void Compare(RevisionResult result, ActionRevisionCollection destRevisions)
        {
            foreach (ActionRevision revision in this)
            {
                ActionRevision destRevision = null;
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
                foreach (ActionRevision destRevision in destRevisions)
                {
                    ActionRevision compareRevision = Find(destRevision.Name);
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
