/*
 * Represents one activity in a revision tree: its start flag, five lazily created rule items, and
 * collections of events, start and finish lines, data fields, XML fields and escalations. Compare
 * checks that the paired activity has the same name and lists the activity as identical. It then
 * compares each rule item, and any rule difference moves the activity out of the identical list.
 * Last, CompareStructure compares the child collections. CompareStructure is also used on the
 * collection's unmatched paths, where a null destination makes every child report as added.
 */
using System;
using SourceCode.Framework;
using System.Security.Cryptography;

namespace SourceCode.Workflow.Authoring.Revision
{
    public class ActivityRevision : IRevision
    {
        internal bool m_bStart = false;
        internal string m_Name;

        internal EventRevisionCollection m_Events;
        internal LineRevisionCollection m_FinishLines;
        internal LineRevisionCollection m_StartLines;
        internal DataFieldRevisionCollection m_DataFields;
        internal XmlFieldRevisionCollection m_XmlFields;
        internal EscalationRevisionCollection m_Escalations;

        internal ExecutableItemRevision m_PrecedingRule;
        internal ExecutableItemRevision m_StartRule;
        internal ExecutableItemRevision m_DestinationRule;
        internal ExecutableItemRevision m_SucceedingRule;
        internal ExecutableItemRevision m_ExceptionRule;

        internal IRevision m_Parent;

        /// <summary>
        /// Most child collections take this activity as parent, but the two line collections get a
        /// null parent so LineRevisionCollection.Add leaves each line's own parent unchanged.
        /// </summary>
        internal ActivityRevision(ProcessRevision Process)
        {
            m_Events = new EventRevisionCollection(this);
            m_FinishLines = new LineRevisionCollection(null);
            m_StartLines = new LineRevisionCollection(null);
            m_DataFields = new DataFieldRevisionCollection(this);
            m_XmlFields = new XmlFieldRevisionCollection(this);
            m_Escalations = new EscalationRevisionCollection(this);

            m_Parent = Process;
        }

        public IRevision Parent
        {
            get
            {
                return m_Parent;
            }
        }

        /// <summary>
        /// The rule getters here and below build their item on first read with a fixed type, so two
        /// activities always pair items of the same kind; an unset rule becomes an item with a null
        /// name.
        /// </summary>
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

        public ExecutableItemRevision DestinationRule
        {
            get
            {
                if (m_DestinationRule == null)
                {
                    m_DestinationRule = new ExecutableItemRevision(this, ExecutableItemType.Destination);
                }
                return m_DestinationRule;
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

        public ExecutableItemRevision StartRule
        {
            get
            {
                if (m_StartRule == null)
                {
                    m_StartRule = new ExecutableItemRevision(this, ExecutableItemType.StartRule);
                }
                return m_StartRule;
            }
        }

        public ExecutableItemRevision PrecedingRule
        {
            get
            {
                if (m_PrecedingRule == null)
                {
                    m_PrecedingRule = new ExecutableItemRevision(this, ExecutableItemType.PrecedingRule);
                }
                return m_PrecedingRule;
            }
        }

        public bool Start
        {
            get { return m_bStart; }
        }

        public EscalationRevisionCollection Escalations
        {
            get { return m_Escalations; }
        }

        public XmlFieldRevisionCollection XmlFields
        {
            get { return m_XmlFields; }
        }

        public DataFieldRevisionCollection DataFields
        {
            get { return m_DataFields; }
        }

        public EventRevisionCollection Events
        {
            get { return m_Events; }
        }

        public LineRevisionCollection StartLines
        {
            get { return m_StartLines; }
        }

        public LineRevisionCollection FinishLines
        {
            get { return m_FinishLines; }
        }

        public string Name
        {
            get
            {
                return m_Name;
            }
        }

        /// <summary>
        /// With a destination, each child collection is matched by name against the other side's;
        /// with null, each child collection lists all its items as added. The empty activity that
        /// ActivityRevisionCollection supplies for unmatched source activities has empty
        /// collections, so then every child is listed as deleted.
        /// </summary>
        public void CompareStructure(RevisionResult result, ActivityRevision destRevision)
        {
            if (destRevision != null)
            {
                DataFields.Compare(result, destRevision.DataFields);
                XmlFields.Compare(result, destRevision.XmlFields);
                Escalations.Compare(result, destRevision.Escalations);
                Events.Compare(result, destRevision.Events);
            }
            else
            {
                DataFields.Compare(result, null);
                XmlFields.Compare(result, null);
                Escalations.Compare(result, null);
                Events.Compare(result, null);
            }
        }

        /// <summary>
        /// Example: activities named "Approve" and "approve" pass the name check. If only the
        /// destination rule's settings hash differs, the activity is first listed as identical.
        /// DestinationRule.Compare then adds the rule to modified and removes the activity from
        /// identical.
        /// </summary>
        public void Compare(RevisionResult result, ActivityRevision destRevision)
        {
            if (String.Compare(Name, destRevision.Name, true) != 0)
            {
                throw new Exception(Resources.ErrorRevisionCompareInvalid);
            }

            // Must come before the rule comparisons, which remove this activity from the identical
            // list when any rule differs.
            result.m_IdenticalItems.Add(this);

            PrecedingRule.Compare(result, destRevision.PrecedingRule);
            StartRule.Compare(result, destRevision.StartRule);
            DestinationRule.Compare(result, destRevision.DestinationRule);
            SucceedingRule.Compare(result, destRevision.SucceedingRule);
            ExceptionRule.Compare(result, destRevision.ExceptionRule);

            // Child results go into the lists as their own entries, so a modified data field does
            // not by itself take this activity out of the identical list.
            CompareStructure(result, destRevision);
        }
    }
}
