/*
 * Represents a named, typed event with its actions, escalations and three lazily created
 * executable items, plus the collection an activity keeps of its events. A matched event is listed
 * as modified when the types differ and as identical otherwise. Its actions and escalations are
 * then matched by name and its three items compared; a differing item removes the event from the
 * identical list. A source event missing from the destination has its children compared against an
 * empty event, so they are reported as deleted. Destination-only events compare against null, so
 * their children are reported as added.
 */
using System;
using System.Collections.Generic;
using SourceCode.Framework;
using System.Security.Cryptography;

namespace SourceCode.Workflow.Authoring.Revision
{
    public class EventRevision : IRevision
    {
        internal string m_Name;
        internal EventTypes m_Type;

        /// <summary>
        /// Created in the constructor with this event as owner, so Add into them re-parents each
        /// action or escalation to this event.
        /// </summary>
        internal ActionRevisionCollection m_Actions;
        internal EscalationRevisionCollection m_Escalations;

        /// <summary>
        /// Null until first read through its property.
        /// </summary>
        internal ExecutableItemRevision m_EventItem;
        internal ExecutableItemRevision m_SucceedingRule;
        internal ExecutableItemRevision m_ExceptionRule;

        internal IRevision m_Parent;

        internal EventRevision(IRevision parent)
        {
            m_Actions = new ActionRevisionCollection(this);
            m_Escalations = new EscalationRevisionCollection(this);

            m_Parent = parent;
        }

        public IRevision Parent
        {
            get
            {
                return m_Parent;
            }
        }

        public ExecutableItemRevision EventItem
        {
            get
            {
                if (m_EventItem == null)
                {
                    m_EventItem = new ExecutableItemRevision(this, ExecutableItemType.Event);
                }
                return m_EventItem;
            }
        }

        public ExecutableItemRevision SucceedingRule
        {
            get
            {
                if (m_SucceedingRule == null)
                {
                    m_SucceedingRule = new ExecutableItemRevision(this, ExecutableItemType.SucceedingRule);
                }
                return m_SucceedingRule;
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

        public ActionRevisionCollection Actions
        {
            get { return m_Actions; }
        }

        public EscalationRevisionCollection Escalations
        {
            get { return m_Escalations; }
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
        }

        public EventTypes Type
        {
            get
            {
                return m_Type;
            }
        }

        /// <summary>
        /// A null destination makes each child collection list all its items as added; an empty
        /// event makes them all deleted, because Find never matches in an empty collection.
        /// </summary>
        public void CompareStructure(RevisionResult result, EventRevision destRevision)
        {
            if (destRevision != null)
            {
                Escalations.Compare(result, destRevision.Escalations);
                Actions.Compare(result, destRevision.Actions);
            }
            else
            {
                Escalations.Compare(result, null);
                Actions.Compare(result, null);
            }
        }

        public void Compare(RevisionResult result, EventRevision destRevision)
        {
            if (String.Compare(Name, destRevision.Name, true) != 0)
            {
                throw new Exception(Resources.ErrorRevisionCompareInvalid);
            }

            // Type is the only own property compared here; the name was checked just above.
            if (Type != destRevision.Type)
            {
                result.m_ModifiedItems.Add(this);
            }
            else
            {
                result.m_IdenticalItems.Add(this);
            }

            // Runs after the event is listed; child comparisons add their own entries and never
            // move the event between lists.
            CompareStructure(result, destRevision);

            // These item comparisons can only take the event out of the identical list; an event
            // already in modified because of its type stays there, and any differing item is
            // listed as well.
            EventItem.Compare(result, destRevision.EventItem);
            SucceedingRule.Compare(result, destRevision.SucceedingRule);
            ExceptionRule.Compare(result, destRevision.ExceptionRule);
        }
    }

    public class EventRevisionCollection : System.Collections.IEnumerable
    {
        private System.Collections.ArrayList m_Items = new System.Collections.ArrayList();
        internal IRevision m_Parent;

        internal EventRevisionCollection(IRevision parent)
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
        /// Overwrites the event's parent with the collection's owner.
        /// </summary>
        internal void Add(EventRevision ev)
        {
            ev.m_Parent = m_Parent;
            m_Items.Add(ev);
        }

        /// <summary>
        /// Case-sensitive, first match wins, null when none.
        /// </summary>
        internal EventRevision Find(string name)
        {
            foreach (EventRevision ev in m_Items)
            {
                if (ev.m_Name == name)
                {
                    return ev;
                }
            }
            return null;
        }

        public void Compare(RevisionResult result, EventRevisionCollection destRevisions)
        {
            foreach (EventRevision revision in this)
            {
                EventRevision destRevision = null;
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
                    // The new EventRevision has empty action and escalation collections. Example:
                    // source event "Submit" with action "Notify" is absent from the destination,
                    // so both are listed as deleted; against a null destination both would be
                    // listed as added.
                    revision.CompareStructure(result, destRevisions == null ? null : new EventRevision(m_Parent));
                }
                else
                {
                    revision.Compare(result, destRevision);
                }
            }

            if (destRevisions != null)
            {
                foreach (EventRevision destRevision in destRevisions)
                {
                    EventRevision compareRevision = Find(destRevision.Name);
                    if (compareRevision == null)
                    {
                        result.m_AddedItems.Add(destRevision);
                        // compareRevision is null, so the destination-only event's actions and
                        // escalations are listed as added.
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
