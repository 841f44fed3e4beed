/*
 * Models a named escalation with two lazily created executable items, its rule and its action, and
 * the collection that an activity or event keeps of them. The collection pairs escalations by
 * exact name. Matched pairs go to EscalationRevision.Compare, which lists the escalation as
 * identical and then compares both items; either item can remove the escalation from that list
 * when it differs. Unmatched source escalations are reported as deleted, or as added when the
 * destination collection is null, and destination-only escalations as added.
 */
using System;
using System.Collections.Generic;

using SourceCode.Framework;
using System.Security.Cryptography;

namespace SourceCode.Workflow.Authoring.Revision
{
    public class EscalationRevision : IRevision
    {
        internal string m_Name;
        /// <summary>
        /// Both items stay null until first read through their properties.
        /// </summary>
        internal ExecutableItemRevision m_EscalationRule;
        internal ExecutableItemRevision m_EscalationAction;

        internal IRevision m_Parent;

        internal EscalationRevision(IRevision parent)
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
        /// Created on demand with the Escalation type so every escalation has a rule to compare; a
        /// rule never set has a null name.
        /// </summary>
        public ExecutableItemRevision EscalationRule
        {
            get
            {
                if (m_EscalationRule == null)
                {
                    m_EscalationRule = new ExecutableItemRevision(this, ExecutableItemType.Escalation);
                }
                return m_EscalationRule;
            }
        }

        /// <summary>
        /// Created on demand with the EscalationAction type, so both sides of a comparison always
        /// have an action item.
        /// </summary>
        public ExecutableItemRevision EscalationAction
        {
            get
            {
                if (m_EscalationAction == null)
                {
                    m_EscalationAction = new ExecutableItemRevision(this, ExecutableItemType.EscalationAction);
                }
                return m_EscalationAction;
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
        /// Empty: escalations hold no child collections, so the collection's unmatched paths report
        /// only the escalation itself.
        /// </summary>
        public void CompareStructure(RevisionResult result, EscalationRevision destRevision)
        {

        }

        public void Compare(RevisionResult result, EscalationRevision destRevision)
        {
            if (String.Compare(Name, destRevision.Name, true) != 0)
            {
                throw new Exception(Resources.ErrorRevisionCompareInvalid);
            }

            // Listed before the item comparisons, which remove this escalation from the identical
            // list on any difference; if both the rule and the action differ, each item is listed
            // as modified.
            result.m_IdenticalItems.Add(this);

            EscalationRule.Compare(result, destRevision.EscalationRule);
            EscalationAction.Compare(result, destRevision.EscalationAction);
        }
    }

    public class EscalationRevisionCollection : System.Collections.IEnumerable
    {
        private System.Collections.ArrayList m_Items = new System.Collections.ArrayList();
        internal IRevision m_Parent;

        internal EscalationRevisionCollection(IRevision parent)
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
        /// Re-parents the escalation to the collection's owner, which may be an activity or an
        /// event.
        /// </summary>
        internal void Add(EscalationRevision esc)
        {
            esc.m_Parent = m_Parent;
            m_Items.Add(esc);
        }

        /// <summary>
        /// Exact, case-sensitive match; first one wins; null when absent.
        /// </summary>
        internal EscalationRevision Find(string name)
        {
            foreach (EscalationRevision esc in m_Items)
            {
                if (esc.m_Name == name)
                {
                    return esc;
                }
            }
            return null;
        }

        /// <summary>
        /// Example: source {Remind} with a changed rule hash and destination {Remind, Expire}.
        /// Remind's rule item is listed as modified and Remind is taken out of identical, and
        /// Expire is listed as added.
        /// </summary>
        public void Compare(RevisionResult result, EscalationRevisionCollection destRevisions)
        {
            foreach (EscalationRevision revision in this)
            {
                EscalationRevision destRevision = null;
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
                foreach (EscalationRevision destRevision in destRevisions)
                {
                    EscalationRevision compareRevision = Find(destRevision.Name);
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
