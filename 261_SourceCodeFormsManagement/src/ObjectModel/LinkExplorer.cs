/*
 * Holds fetched Link objects together with an optional tree of named groups, and writes or reads
 * both to an ArchiveX binary archive. The explorer owns one LinkCollection and one
 * GroupCollection; each Group has a key, its own member LinkCollection and a nested
 * GroupCollection, all tied to the same explorer. Groups store only member Guids in the archive,
 * so on load they look each member up in the explorer's Links, which must already be filled.
 */
namespace SourceCode.Forms.Management.ObjectModel
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Data;
	using SourceCode.Forms.Management.Filters;
	using SourceCode.Serialization;

	/// <summary>
	/// Represents the explorer container for <see cref="Link"/> objects.
	/// </summary>
	public class LinkExplorer
	{
		#region Constructors

		internal LinkExplorer(FormsManager manager)
			: this(manager, null) { }

		/// <summary>
		/// Both collections start empty and point back to this explorer, which groups later use to
		/// resolve their members.
		/// </summary>
		internal LinkExplorer(FormsManager manager, Criteria criteria) {
			this.Manager = manager;
			this.Links = new LinkCollection(this);

			this.Groups = new GroupCollection(this);
		}

		#endregion

		#region Properties

		internal FormsManager Manager { get; private set; }

		/// <summary>
		/// Returns the collection of fetched <see cref="Link"/> objects.
		/// </summary>
		public LinkCollection Links { get; private set; }

		/// <summary>
		/// Returns the collection of identified groups, only if the fetch-operation was perfomed
		/// with a filtering criteria that result in objects being grouped.
		/// </summary>
		public GroupCollection Groups { get; private set; }

		#endregion

		#region Methods

		internal void Load(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			// Links must load before Groups, because each Group.Load resolves member Guids through
			// Links; with the order swapped, those lookups would run against an empty collection.
			this.Links.Load(ax);
			this.Groups.Load(ax);
		}

		internal void Save(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			this.Links.Save(ax);
			this.Groups.Save(ax);
		}

		#endregion

		#region Classes (Group, GroupCollection)

		/// <summary>
		/// Represents a group of <see cref="Link"/> objects.
		/// </summary>
		public class Group
		{
			#region Constructors

			internal Group(LinkExplorer explorer)
				: this(explorer, null) { }

			/// <summary>
			/// Members and nested Groups share the parent's explorer, so groups at any depth
			/// resolve members against the same top-level Links.
			/// </summary>
			internal Group(LinkExplorer explorer, string key) {
				this.Key = key;
				this.Explorer = explorer;
				this.Members = new LinkCollection(explorer);
				this.Groups = new GroupCollection(explorer);
			}
			#endregion

			#region Properties

			public LinkExplorer Explorer { get; private set; }

			public string Key { get; private set; }

			public GroupCollection Groups { get; private set; }
			public LinkCollection Members { get; private set; }

			#endregion

			#region Methods

			internal static Group Create(ArchiveX ax, LinkExplorer explorer)
			{
				ThrowHelper.CheckNull("ax", ax);

				var group = new Group(explorer);
				group.Load(ax);
				return group;
			}

			internal void Load(ArchiveX ax)
			{
				ThrowHelper.CheckNull("ax", ax);

				this.Key = ax.GetString();

				// Reads a count, then that many Guids; for example, a count of 2 consumes two
				// Guids and adds the two matching links from the explorer.
				int nMembers = ax.GetInt32();
				while (nMembers-- > 0) {
					Guid guid = ax.GetGuid();
					Link item = this.Explorer.Links[guid];
					this.Members.Add(item);
				}

				// Nested groups come after the members in the archive and are read recursively.
				this.Groups.Load(ax);
			}

			internal void Save(ArchiveX ax)
			{
				ThrowHelper.CheckNull("ax", ax);

				// The layout must mirror Load: key, member count, member Guids, then nested
				// groups. A group "A" with two members and no subgroups writes the string, 2, two
				// Guids and a nested count of 0.
				ax.AddString(this.Key);

				ax.AddInt32(this.Members.Count);
				foreach (Link item in this.Members) {
					ax.AddGuid(item.Guid);
				}

				this.Groups.Save(ax);
			}

			#endregion
		}

		/// <summary>
		/// A collection class that encapsulates a group of <see cref="Link"/> objects.
		/// </summary>
		public class GroupCollection : IEnumerable<Group>
		{
			#region Constructors

			internal GroupCollection(LinkExplorer explorer) {
				this.Explorer = explorer;
				this.Items = new Collection<Group>();
			}

			#endregion

			#region Properties

			public LinkExplorer Explorer { get; private set; }

			private Collection<Group> Items { get; set; }
			public int Count { get { return Items.Count; } }
			public Group this[int index] { get { return Items[index]; } }
			/// <summary>
			/// Searches linearly, comparing keys with ordinal case-insensitive matching, and
			/// returns null when no group matches.
			/// </summary>
			public Group this[string key] {
				get {
					foreach (var group in Items) {
						if (group.Key.Equals(key, StringComparison.OrdinalIgnoreCase)) {
							return group;
						}
					}

					return null;
				}
			}
			#endregion

			#region Methods

			internal void Add(Group item) {
				ThrowHelper.CheckNull("item", item);
				Items.Add(item);
			}

			/// <summary>
			/// Builds and loads a new collection for the given explorer; the collection it is
			/// called on is left unchanged.
			/// </summary>
			internal GroupCollection Create(ArchiveX ax, LinkExplorer explorer)
			{
				ThrowHelper.CheckNull("ax", ax);

				var groups = new GroupCollection(explorer);
				groups.Load(ax);
				return groups;
			}

			internal void Load(ArchiveX ax)
			{
				ThrowHelper.CheckNull("ax", ax);

				int nGroups = ax.GetInt32();
				while (nGroups-- > 0) {
					Group item = Group.Create(ax, this.Explorer);
					this.Items.Add(item);
				}
			}

			internal void Save(ArchiveX ax)
			{
				ThrowHelper.CheckNull("ax", ax);
				
				ax.AddInt32(this.Count);
				foreach (var item in this) {
					item.Save(ax);
				}
			}

			#endregion

			#region IEnumerable<Group> Members

			IEnumerator<Group> IEnumerable<Group>.GetEnumerator()
			{
				return Items.GetEnumerator();
			}

			#endregion

			#region IEnumerable Members

			IEnumerator IEnumerable.GetEnumerator()
			{
				return Items.GetEnumerator();
			}

			#endregion
		}

		#endregion
	}
}
