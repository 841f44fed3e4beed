using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SourceCode.Forms.Management.Filters;
using SourceCode.Serialization;

namespace SourceCode.Forms.Management
{
    /// <summary>
    /// Holds a set of forms together with the groups they were sorted into.
    /// </summary>
    public class FormExplorer
    {
        #region Construction

        /// <summary>
        /// Creates an explorer with no criteria.
        /// </summary>
        internal FormExplorer(FormsManager manager)
            : this(manager, null)
        {
        }

        /// <summary>
        /// Criteria may be null. Forms and Groups start empty and are bound to this explorer, so
        /// groups can resolve their members through its Forms.
        /// </summary>
        internal FormExplorer(FormsManager manager, Criteria criteria)
        {
            this.Manager = manager;
            this.Criteria = criteria;
            this.Forms = new FormInfoCollection(this);
            this.Groups = new GroupCollection(this);
        }

        #endregion

        #region Internal Properties

        internal FormsManager Manager { get; private set; }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the criteria used to retrieve the forms.
        /// </summary>
        public Criteria Criteria { get; private set; }

        /// <summary>
        /// Gets the forms that were retrieved.
        /// </summary>
        public FormInfoCollection Forms { get; private set; }

        /// <summary>
        /// Gets the groups the forms were sorted into.
        /// </summary>
        public GroupCollection Groups { get; private set; }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Forms must be loaded before Groups, because Group.Load resolves each member Guid through
        /// Explorer.Forms. The order must also match Save.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);
            this.Forms.Load(ax);
            this.Groups.Load(ax);
        }

        /// <summary>
        /// Writes all forms first and then the group tree, in the order Load reads them back.
        /// </summary>
        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);
            this.Forms.Save(ax);
            this.Groups.Save(ax);
        }

        #endregion

        #region Group

        /// <summary>
        /// Represents a group of forms.
        /// </summary>
        public class Group
        {
            /// <summary>
            /// Creates a group with a null key. Load fills in the key later.
            /// </summary>
            internal Group(FormExplorer explorer)
                : this(explorer, null)
            {
            }

            internal Group(FormExplorer explorer, string key)
            {
                this.Key = key;
                this.Explorer = explorer;
                this.Members = new FormInfoCollection(explorer);
                this.Groups = new GroupCollection(explorer);
            }

            /// <summary>
            /// Gets the explorer the group belongs to.
            /// </summary>
            public FormExplorer Explorer { get; private set; }

            /// <summary>
            /// Gets the key of the group.
            /// </summary>
            public string Key { get; private set; }

            /// <summary>
            /// Gets the sub groups of the group.
            /// </summary>
            public GroupCollection Groups { get; private set; }

            /// <summary>
            /// Gets the forms in the group.
            /// </summary>
            public FormInfoCollection Members { get; private set; }

            /// <summary>
            /// Builds a group and reads its key, members and sub groups from the archive.
            /// </summary>
            internal static Group Create(ArchiveX ax, FormExplorer explorer)
            {
                ThrowHelper.CheckNull("ax", ax);
                Group group = new Group(explorer);
                group.Load(ax);
                return group;
            }

            /// <summary>
            /// Reads the key, a member count, that many member Guids, and then the sub group
            /// collection, which nests the same layout recursively. Members are the explorer's own
            /// FormInfo instances, looked up by Guid.
            /// </summary>
            internal void Load(ArchiveX ax)
            {
                ThrowHelper.CheckNull("ax", ax);
                this.Key = ax.GetString();
                int count = ax.GetInt32();
                // A count of zero or less reads no member Guids.
                while (count-- > 0)
                {
                    Guid guid = ax.GetGuid();
                    FormInfo form = this.Explorer.Forms[guid];
                    this.Members.Add(form);
                }
                this.Groups.Load(ax);
            }

            /// <summary>
            /// Writes only member Guids, not the forms. Loading therefore relies on the explorer's
            /// Forms already holding every member.
            /// </summary>
            internal void Save(ArchiveX ax)
            {
                ThrowHelper.CheckNull("ax", ax);
                ax.AddString(this.Key);
                ax.AddInt32(this.Members.Count);
                foreach (FormInfo form in (IEnumerable<FormInfo>)this.Members)
                {
                    ax.AddGuid(form.Guid);
                }
                this.Groups.Save(ax);
            }
        }

        #endregion

        #region GroupCollection

        /// <summary>
        /// Represents a collection of <see cref="Group"/> objects.
        /// </summary>
        public class GroupCollection : IEnumerable<Group>
        {
            internal GroupCollection(FormExplorer explorer)
            {
                this.Explorer = explorer;
                this.Items = new Collection<Group>();
            }

            /// <summary>
            /// Gets the explorer the collection belongs to.
            /// </summary>
            public FormExplorer Explorer { get; private set; }

            private Collection<Group> Items { get; set; }

            /// <summary>
            /// Gets the number of groups in the <see cref="GroupCollection"/>.
            /// </summary>
            public int Count
            {
                get { return this.Items.Count; }
            }

            /// <summary>
            /// Gets the <see cref="Group"/> at the given index.
            /// </summary>
            public Group this[int index]
            {
                get { return this.Items[index]; }
            }

            /// <summary>
            /// Gets the group with the given key.
            /// </summary>
            /// <param name="key">Case-insensitive key of the <see cref="Group"/> to get.</param>
            /// <returns>The <see cref="Group"/> with the given key, or null if none exists.</returns>
            public Group this[string key]
            {
                // Scans the groups in order and returns the first one whose key matches ignoring
                // case. Returns null when no group matches.
                get
                {
                    foreach (Group group in this.Items)
                    {
                        if (group.Key.Equals(key, StringComparison.OrdinalIgnoreCase))
                        {
                            return group;
                        }
                    }
                    return null;
                }
            }

            internal void Add(Group item)
            {
                ThrowHelper.CheckNull("item", item);
                this.Items.Add(item);
            }

            /// <summary>
            /// Builds and returns a new collection for the given explorer. The instance this is
            /// called on is left unchanged.
            /// </summary>
            internal GroupCollection Create(ArchiveX ax, FormExplorer explorer)
            {
                ThrowHelper.CheckNull("ax", ax);
                GroupCollection collection = new GroupCollection(explorer);
                collection.Load(ax);
                return collection;
            }

            /// <summary>
            /// Appends to the existing items without clearing them, so loading twice duplicates
            /// every group.
            /// </summary>
            internal void Load(ArchiveX ax)
            {
                ThrowHelper.CheckNull("ax", ax);
                int count = ax.GetInt32();
                while (count-- > 0)
                {
                    this.Items.Add(Group.Create(ax, this.Explorer));
                }
            }

            /// <summary>
            /// Writes the group count, then each group with its members and sub groups.
            /// </summary>
            internal void Save(ArchiveX ax)
            {
                ThrowHelper.CheckNull("ax", ax);
                ax.AddInt32(this.Count);
                foreach (Group group in (IEnumerable<Group>)this)
                {
                    group.Save(ax);
                }
            }

            IEnumerator<Group> IEnumerable<Group>.GetEnumerator()
            {
                return this.Items.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return this.Items.GetEnumerator();
            }
        }

        #endregion
    }
}
