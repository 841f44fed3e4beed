/*
 * Keeps groups in a Visual Basic Collection keyed by each group's GroupID, skipping any whose ID
 * is empty or already present, and exposes them through an enumerator and an indexer.
 */
using System;
using System.Collections;
using Microsoft.VisualBasic;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.Security.Providers.LdapProvider.Trusted
{
    [System.Serializable]
    public class GroupCollection : IGroupCollection, IEnumerable
    {
        private Microsoft.VisualBasic.Collection _groupCollection;
        public GroupCollection()
        {
            this._groupCollection = new Microsoft.VisualBasic.Collection();
        }

        public IEnumerator GetEnumerator()
        {
            return this._groupCollection.GetEnumerator();
        }

        public IGroup this[int index]
        {
            // Visual Basic Collection indexes start at 1, so this[1] is the first group added.
            get { return (IGroup)_groupCollection[index]; }
        }

        public void Add(IGroup group)
        {
            if (!string.IsNullOrEmpty(group.GroupID))
            {
                if (!_groupCollection.Contains(group.GroupID))
                    _groupCollection.Add(group, group.GroupID, null, null);
            }
        }
    }
}
