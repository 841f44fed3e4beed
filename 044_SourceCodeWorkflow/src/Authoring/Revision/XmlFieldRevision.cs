/*
 * Compares the XML fields of two revisions by name and marks matched fields as modified when their
 * Shared flags differ, identical otherwise. The collection pairs fields by exact name and reports
 * source-only fields as deleted, or as added when there is no destination collection.
 * Destination-only fields are reported as added. XML fields have no child collections or rule
 * items, so no later step changes their entries.
 */
using System;
using System.Collections.Generic;


using SourceCode.Framework;

namespace SourceCode.Workflow.Authoring.Revision
{
    public class XmlFieldRevision : IRevision
    {
        /// <summary>
        /// Matched exactly by Find and case-insensitively by Compare.
        /// </summary>
        internal string m_Name;
        internal bool m_Shared;

        internal IRevision m_Parent;

        internal XmlFieldRevision(IRevision parent)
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

        public bool Shared
        {
            get
            {
                return m_Shared;
            }
        }

        public void CompareStructure(RevisionResult result, XmlFieldRevision destRevision)
        {

        }

        /// <summary>
        /// Pairs made by Find always pass the name check; it throws only when differently named
        /// fields are compared directly.
        /// </summary>
        public void Compare(RevisionResult result, XmlFieldRevision destRevision)
        {
            if (String.Compare(Name, destRevision.Name, true) != 0)
            {
                throw new Exception(Resources.ErrorRevisionCompareInvalid);
            }

            // Shared is the only property compared, and the source field is the one listed; e.g. a
            // field shared in the source but not in the destination goes into modified.
            if (Shared != destRevision.Shared)
            {
                result.m_ModifiedItems.Add(this);
            }
            else
            {
                result.m_IdenticalItems.Add(this);
            }
        }
    }

    public class XmlFieldRevisionCollection : System.Collections.IEnumerable
    {
        private System.Collections.ArrayList m_Items = new System.Collections.ArrayList();
        internal IRevision m_Parent;

        internal XmlFieldRevisionCollection(IRevision parent)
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
        /// Re-parents the field to the collection's owner.
        /// </summary>
        internal void Add(XmlFieldRevision xmlfield)
        {
            xmlfield.m_Parent = m_Parent;
            m_Items.Add(xmlfield);
        }

        /// <summary>
        /// Case-sensitive, first match wins, null when absent.
        /// </summary>
        internal XmlFieldRevision Find(string name)
        {
            foreach (XmlFieldRevision xmlfield in m_Items)
            {
                if (xmlfield.m_Name == name)
                {
                    return xmlfield;
                }
            }
            return null;
        }

        /// <summary>
        /// Example: source {Order} and destination {Order, Invoice}: Order is compared pairwise and
        /// Invoice is listed as added. Against a null destination Order itself would be listed as
        /// added.
        /// </summary>
        public void Compare(RevisionResult result, XmlFieldRevisionCollection destRevisions)
        {
            foreach (XmlFieldRevision revision in this)
            {
                XmlFieldRevision destRevision = null;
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
                    destRevision.CompareStructure(result, revision);
                }
            }

            if (destRevisions != null)
            {
                foreach (XmlFieldRevision destRevision in destRevisions)
                {
                    // Looks up in the source, so only fields absent from it are added here.
                    XmlFieldRevision compareRevision = this.Find(destRevision.Name);
                    if (compareRevision == null)
                    {
                        result.m_AddedItems.Add(destRevision);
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
