/*
 * Compares the data fields of two revisions by name and marks each matched field as modified or
 * identical based on its Shared flag and data type. The collection pairs fields by exact name.
 * Source-only fields are reported as deleted, or as added when the destination collection is null,
 * and destination-only fields as added. Data fields have no children and no rule items, so
 * CompareStructure does nothing and no later step removes a field's entry.
 */
using System;
using System.Collections.Generic;
using SourceCode.Framework;
using System.Security.Cryptography;

namespace SourceCode.Workflow.Authoring.Revision
{
    public class DataFieldRevisionCollection : System.Collections.IEnumerable
    {
        private System.Collections.ArrayList m_Items = new System.Collections.ArrayList();
        internal IRevision m_Parent;

        internal DataFieldRevisionCollection(IRevision parent)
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
        /// Sets the field's parent to the collection's owner, whatever parent the field was built
        /// with.
        /// </summary>
        internal void Add(DataFieldRevision datafield)
        {
            datafield.m_Parent = m_Parent;
            m_Items.Add(datafield);
        }

        /// <summary>
        /// Case-sensitive linear search; with duplicate names only the first is found, and null is
        /// returned when none matches.
        /// </summary>
        internal DataFieldRevision Find(string name)
        {
            foreach (DataFieldRevision datafield in m_Items)
            {
                if (datafield.m_Name == name)
                {
                    return datafield;
                }
            }
            return null;
        }

        /// <summary>
        /// Example: source fields {Amount, Note} and destination {Amount, Total}: Amount is
        /// compared pairwise, Note is listed as deleted and Total as added.
        /// </summary>
        public void Compare(RevisionResult result, DataFieldRevisionCollection destRevisions)
        {
            foreach (DataFieldRevision revision in this)
            {
                DataFieldRevision destRevision = null;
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
                foreach (DataFieldRevision destRevision in destRevisions)
                {
                    // Searches this collection, not the destination, so only fields missing from
                    // the source are added here; matched fields were handled by the first loop.
                    DataFieldRevision compareRevision = Find(destRevision.Name);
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

    public class DataFieldRevision : IRevision
    {
        internal string m_Name;
        internal DataTypes m_Type;
        internal bool m_Shared;

        internal IRevision m_Parent;

        internal DataFieldRevision(IRevision parent)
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

        public string Name
        {
            get
            {
                return m_Name;
            }
        }

        public DataTypes Type
        {
            get
            {
                return m_Type;
            }
        }

        public bool Shared
        {
            get
            {
                return m_Shared;
            }
        }

        public void CompareStructure(RevisionResult result, DataFieldRevision destRevision)
        {

        }

        public void Compare(RevisionResult result, DataFieldRevision destRevision)
        {
            // Pairs made by Find always pass this check; it throws only when Compare is called
            // directly with differently named fields.
            if (String.Compare(Name, destRevision.Name, true) != 0)
            {
                throw new Exception(Resources.ErrorRevisionCompareInvalid);
            }

            // Either difference marks the field as modified. Example: Amount shared on one side
            // and not on the other is modified even with equal types, and the source field is the
            // one listed.
            if (Shared != destRevision.Shared || m_Type != destRevision.m_Type)
            {
                result.m_ModifiedItems.Add(this);
            }
            else
            {
                result.m_IdenticalItems.Add(this);
            }
        }
    }
}
