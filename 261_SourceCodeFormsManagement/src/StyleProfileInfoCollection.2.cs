/*
 * Keeps style profiles in a private collection keyed both by Guid and by case-insensitive name. It
 * offers public lookup by position, Guid or name, and internal add and remove. The archive form is
 * a count followed by each profile. Load creates its profiles with the Explorer's Manager, so
 * Explorer must be set before Load runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using SourceCode.Serialization;
using System.Diagnostics;

namespace SourceCode.Forms.Management
{
	[DebuggerDisplay("Count = {Count}")]
	[DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
	public sealed class StyleProfileInfoCollection: IEnumerable<StyleProfileInfo>
	{
		internal StyleProfileInfoCollection(StyleProfileExplorer explorer)
		{
			this.Explorer = explorer;
			this.Items = new InnerCollection();
		}

		internal StyleProfileExplorer Explorer
		{
			get;
			set;
		}

		private InnerCollection Items
		{
			get;
			set;
		}

		public Int32 Count
		{
			get
			{
				return this.Items.Count;
			}
		}

		public StyleProfileInfo this[Int32 index]
		{
			get
			{
				return this.Items[index];
			}
		}

		public StyleProfileInfo this[Guid key]
		{
			get
			{
				return this.Items[key];
			}
		}

		public StyleProfileInfo this[String key]
		{
			get
			{
				return this.Items[key];
			}
		}

		internal void Add(StyleProfileInfo item)
		{
			ThrowHelper.CheckNull("item", item);

			this.Items.Add(item);
		}

		internal void AddRange(List<StyleProfileInfo> items)
		{
			ThrowHelper.CheckNull("items", items);

			this.Items.AddRange(items);
		}

		public Boolean Contains(Guid guid)
		{
			return this.Items.Contains(guid);
		}

		public Boolean Contains(String name)
		{
			return this.Items.Contains(name);
		}

		internal void Remove(Guid guid)
		{
			this.Items.Remove(guid);
		}

		internal void Remove(String name)
		{
			this.Items.Remove(name);
		}

		internal void Load(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			// Clearing first makes the archive replace the contents instead of being added to
			// them.
			Items.Clear();

			Int32 count = ax.GetInt32();
			for (Int32 i = 0; i < count; i++)
			{
				// Explorer is dereferenced here, so Load on a collection whose Explorer is null
				// throws.
				StyleProfileInfo si = new StyleProfileInfo(this.Explorer.Manager);
				si.Load(ax);
				this.Items.Add(si);
			}
		}

		internal void Save(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			// The count prefix tells Load how many profiles to read back.
			ax.AddInt32(this.Items.Count);
			foreach (StyleProfileInfo si in this.Items)
			{
				si.Save(ax);
			}
		}

		private class InnerCollection : DualKeyedCollection<Guid, String, StyleProfileInfo>
		{
			/// <summary>
			/// Guids use default equality, and names use ordinal case-insensitive comparison, so
			/// "Main" and "MAIN" count as the same secondary key.
			/// </summary>
			public InnerCollection():base(EqualityComparer<Guid>.Default, StringComparer.OrdinalIgnoreCase)
			{
			}

			protected override Guid GetPrimaryKeyForItem(StyleProfileInfo item)
			{
				ThrowHelper.CheckNull("item", item);

				return item.Guid;
			}

			protected override String GetSecondaryKeyForItem(StyleProfileInfo item)
			{
				ThrowHelper.CheckNull("item", item);

				return item.Name;
			}
		}

		#region IEnumerable<StyleProfileInfo> Members

		IEnumerator<StyleProfileInfo> IEnumerable<StyleProfileInfo>.GetEnumerator()
		{
			return this.Items.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.Items.GetEnumerator();
		}

		#endregion
	}
}
