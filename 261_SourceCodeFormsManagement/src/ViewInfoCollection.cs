/*
 * Stores ViewInfo items keyed both by Guid and by name, with names compared case-insensitively,
 * and exposes read-only lookups and enumeration to callers. Adding and removing items is internal.
 * The collection serializes as a count followed by each view in order, and Load rebuilds the views
 * with the explorer's manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SourceCode.Serialization;

namespace SourceCode.Forms.Management
{
	[System.Diagnostics.DebuggerDisplayAttribute("Count = {Count}")]
	[System.Diagnostics.DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
	public sealed class ViewInfoCollection : IEnumerable<ViewInfo>, IStateContainerCollection
	{
		internal ViewInfoCollection(ViewExplorer explorer)
		{
			this.Explorer = explorer;
			this.Items = new InnerCollection();
		}

		internal ViewExplorer Explorer {
			get;
			set;
		}

		InnerCollection Items {
			get;
			set;
		}

		public int Count {
			get {
				return this.Items.Count;
			}
		}

		public ViewInfo this[int index] {
			get {
				return this.Items[index];
			}
		}
		public ViewInfo this[Guid key] {
			get {
				return this.Items[key];
			}
		}
		public ViewInfo this[string key] {
			get {
				return this.Items[key];
			}
		}

		internal void Add(ViewInfo item)
		{
			ThrowHelper.CheckNull("item", item);

			this.Items.Add(item);
		}
		internal void AddRange(List<ViewInfo> items)
		{
			ThrowHelper.CheckNull("items", items);

			this.Items.AddRange(items);
		}

		public bool Contains(Guid guid)
		{
			return this.Items.Contains(guid);
		}
		public bool Contains(string name)
		{
			return this.Items.Contains(name);
		}

		internal void Remove(Guid guid)
		{
			this.Items.Remove(guid);
		}
		internal void Remove(string name)
		{
			this.Items.Remove(name);
		}

		/// <summary>
		/// Existing items are cleared first, so the stream replaces the contents. A count of 0
		/// leaves the collection empty. Each view gets the explorer's manager, so its states can be
		/// fetched later.
		/// </summary>
		internal void Load(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			this.Items.Clear();

			for (int i = ax.GetInt32(), j = 0; j < i; j++) {
				ViewInfo view = new ViewInfo(this.Explorer.Manager);
				view.Load(ax);
				this.Items.Add(view);
			}
		}
		internal void Save(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			// The count written here tells Load how many views to read back.
			ax.AddInt32(this.Items.Count);
			
			foreach (ViewInfo item in this.Items) {
				item.Save(ax);
			}
		}

		IEnumerator<ViewInfo> IEnumerable<ViewInfo>.GetEnumerator()
		{
			return this.Items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.Items.GetEnumerator();
		}

		/// <summary>
		/// Lets state-container code look up views by Guid through the interface.
		/// </summary>
		IStateContainer IStateContainerCollection.this[Guid guid] {
			get {
				return this[guid];
			}
		}

		/// <summary>
		/// Guid is the primary key and Name is the secondary key, compared with OrdinalIgnoreCase,
		/// so "Orders" and "orders" count as the same name.
		/// </summary>
		class InnerCollection : DualKeyedCollection<Guid, string, ViewInfo>
		{
			public InnerCollection() : base(EqualityComparer<Guid>.Default, StringComparer.OrdinalIgnoreCase)
			{
			}

			protected override Guid GetPrimaryKeyForItem( ViewInfo item )
			{
				ThrowHelper.CheckNull("item", item);

				return item.Guid;
			}
			protected override string GetSecondaryKeyForItem( ViewInfo item )
			{
				ThrowHelper.CheckNull("item", item);

				return item.Name;
			}
		}
	}
}
