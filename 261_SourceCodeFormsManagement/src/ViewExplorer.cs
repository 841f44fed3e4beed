namespace SourceCode.Forms.Management
{
    using System;
    using System.Collections.ObjectModel;
    using SourceCode.Forms.Management.Filters;
    using SourceCode.Serialization;

    /// <summary>
    /// Represents a searchable collection of views as provided by an underlying data source.
    /// </summary>
    public class ViewExplorer
    {
        internal ViewExplorer(FormsManager manager) : this(manager, null) { }
        internal ViewExplorer(FormsManager manager, Criteria criteria)
        {
            Manager = manager;
            Criteria = criteria;
            Views = new ViewInfoCollection(this);
            Groups = new GroupCollection(this);
        }
        internal FormsManager Manager { get; private set; }

        /// <summary>
        /// Gets the set of criteria used during querying.
        /// </summary>
        public Criteria Criteria { get; private set; }
        public ViewInfoCollection Views { get; private set; }
        public GroupCollection Groups { get; private set; }

        /// <summary>
        /// Views must be loaded before groups, because group members are stored only as view
        /// identifiers and are resolved against Views during the load.
        /// </summary>
        internal void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            Views.Load(ax);
            Groups.Load(ax);
        }

        internal void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            Views.Save(ax);
            Groups.Save(ax);
        }

        public class Group
        {
            internal Group(ViewExplorer explorer) : this(explorer, null) { }
            internal Group(ViewExplorer explorer, String key)
            {
                Key = key;
                Explorer = explorer;
                Members = new ViewInfoCollection(explorer);
                Groups = new GroupCollection(explorer);
            }

            /// <summary>Gets the <see cref="ViewExplorer"/> that creates this <see cref="Group"/> object.</summary>
            public ViewExplorer Explorer { get; private set; }
            /// <summary>Gets the group key value.</summary>
            public string Key { get; private set; }
            /// <summary>Gets the subgroups contained in this <see cref="Group"/> object.</summary>
            public GroupCollection Groups { get; private set; }
            /// <summary>Gets the members contained in this <see cref="Group"/> object.</summary>
            public ViewInfoCollection Members { get; private set; }

            /// <summary>
            /// Builds a group bound to the given explorer and fills it from the archive.
            /// </summary>
            internal static Group Create(ArchiveX ax, ViewExplorer explorer)
            {
                ThrowHelper.CheckNull("ax", ax);

                var item = new Group(explorer);
                item.Load(ax);
                return item;
            }

            /// <summary>
            /// Each member is stored as a view identifier and resolved against the explorer's
            /// already loaded Views, so the group holds the same instances as the view list. Nested
            /// groups follow the members.
            /// </summary>
            internal void Load(ArchiveX ax)
            {
                ThrowHelper.CheckNull("ax", ax);

                Key = ax.GetString();
                var count = ax.GetInt32();
                for (var i = 0; i < count; i++)
                {
                    var guid = ax.GetGuid();
                    var member = Explorer.Views[guid];
                    Members.Add(member);
                }
                Groups.Load(ax);
            }
            internal void Save(ArchiveX ax)
            {
                ThrowHelper.CheckNull("ax", ax);

                ax.AddString(Key);
                ax.AddInt32(Members.Count);
                // Only identifiers are written, keeping each view's data in the view list alone.
                foreach (ViewInfo member in Members) { ax.AddGuid(member.Guid); }
                Groups.Save(ax);
            }
        }

        public class GroupCollection : System.Collections.Generic.IEnumerable<Group>
        {
            internal GroupCollection(ViewExplorer explorer)
            {
                Explorer = explorer;
                Items = new Collection<Group>();
            }
            /// <summary>
            /// Gets the <see cref="ViewExplorer"/> that created this object.
            /// </summary>
            public ViewExplorer Explorer { get; private set; }
            private Collection<Group> Items { get; set; }

            /// <summary>
            /// Gets the number of contained members.
            /// </summary>
            public int Count { get { return Items.Count; } }
            /// <summary>
            /// Returns a <see cref="Group"/> object from the collection located at the specified index.
            /// </summary>
            /// <param name="index">The zero-based index of the object to retrieve.</param>
            /// <returns>The <see cref="Group"/> located at the specified index.</returns>
            public Group this[Int32 index] { get { return Items[index]; } }
            /// <summary>
            /// Gets the member with the specified key value.
            /// </summary>
            /// <param name="key">The key to match. Value should not be null.</param>
            /// <returns>
            /// The <see cref="Group"/> with the specified key value; if no members have this key then null.
            /// </returns>
            public Group this[String key]
            {
                get
                {
                    // Returns the first group whose key matches case-insensitively, so with
                    // duplicate keys later groups are unreachable here. A group with a null key
                    // throws when compared.
                    foreach (Group group in Items) { if (group.Key.Equals(key, StringComparison.OrdinalIgnoreCase)) { return group; } }
                    return null;
                }
            }

            internal void Add(Group item)
            {
                ThrowHelper.CheckNull("item", item);

                Items.Add(item);
            }

            internal GroupCollection Create(ArchiveX ax, ViewExplorer explorer)
            {
                ThrowHelper.CheckNull("ax", ax);

                var item = new GroupCollection(explorer);
                item.Load(ax);
                return item;
            }

            /// <summary>
            /// Appends without clearing, so loading into a collection that already has groups adds
            /// to them.
            /// </summary>
            internal void Load(ArchiveX ax)
            {
                ThrowHelper.CheckNull("ax", ax);

                var count = ax.GetInt32();
                for (var i = 0; i < count; i++) { Items.Add(Group.Create(ax, Explorer)); }
            }

            internal void Save(ArchiveX ax)
            {
                ThrowHelper.CheckNull("ax", ax);

                ax.AddInt32(Count);
                foreach (var group in this) { group.Save(ax); }
            }

            System.Collections.Generic.IEnumerator<Group> System.Collections.Generic.IEnumerable<Group>.GetEnumerator() { return Items.GetEnumerator(); }
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return Items.GetEnumerator(); }
        }
    }
}
