/*
 * Keeps themes in a private collection keyed by Guid and by name. Load and Save use an archive
 * form of a count followed by each theme in order. ToXml wraps WriteXml in a "Themes" root
 * element, so WriteXml can also be used inside a larger document the caller writes.
 */
using System;
using System.IO;
using System.Text;
using System.Data;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

using SourceCode.Forms.Management.Filters;
using SourceCode.Serialization;
using System.Diagnostics;

namespace SourceCode.Forms.Management
{
	[DebuggerDisplay("Count = {Count}")]
	[DebuggerTypeProxy(typeof(EnumerableDebuggerProxy))]
	public sealed class ThemeCollection : IEnumerable<Theme>
	{
		internal ThemeCollection(ThemeExplorer explorer)
		{
			this.Explorer = explorer;
			this.Items = new InnerCollection();
		}

		internal ThemeExplorer Explorer
		{
			get;
			private set;
		}

		private InnerCollection Items
		{
			get;
			set;
		}

		#region Properties

		public Int32 Count
		{
			get
			{
				return this.Items.Count;
			}
		}

		public Theme this[Int32 index]
		{
			get
			{
				return this.Items[index];
			}
		}

		public Theme this[Guid guid]
		{
			get
			{
				return this.Items[guid];
			}
		}

		public Theme this[String name]
		{
			get
			{
				return this.Items[name];
			}
		}

		#endregion

		#region Methods

		internal void Add(Theme item)
		{
			ThrowHelper.CheckNull("item", item);

			this.Items.Add(item);
		}

		internal Boolean Contains(Guid guid)
		{
			return this.Items.Contains(guid);
		}

		public Boolean Contains(String name)
		{
			return this.Items.Contains(name);
		}

		internal void Load(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			// Clearing first makes the archive replace the current themes.
			this.Items.Clear();

			Int32 count = ax.GetInt32();
			for (Int32 i = 0; i < count; i++)
			{
				// Theme.Create reads exactly one theme's fields, leaving the archive at the start
				// of the next theme.
				this.Items.Add(Theme.Create(ax));
			}
		}

		internal void Save(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			// The count prefix tells Load how many themes follow.
			ax.AddInt32(this.Count);
			foreach (Theme theme in this)
			{
				theme.Save(ax);
			}
		}

		/// <summary>
		/// Gives a "Themes" element with one "Theme" child per theme. Each child carries a Guid
		/// attribute and Name, IsSystem and IsInternal elements. With no themes, only the empty
		/// root is written.
		/// </summary>
		public String ToXml()
		{
			StringBuilder sb = new StringBuilder();
			using (XmlWriter writer = XmlHelper.CreateXmlWriter(sb))
			{
				writer.WriteStartElement("Themes");

				this.WriteXml(writer);

				writer.WriteEndElement();
			}

			return sb.ToString();
		}

		/// <summary>
		/// Writes only the "Theme" children; the caller supplies the enclosing element. Null
		/// entries are skipped.
		/// </summary>
		internal void WriteXml(XmlWriter writer)
		{
			ThrowHelper.CheckNull("writer", writer);

			if (this.Count > 0)
			{
				foreach (Theme theme in this)
				{
					if (theme != null)
					{
						writer.WriteStartElement("Theme");
						theme.WriteXml(writer);
						writer.WriteEndElement();
					}
				}
			}
		}

		#endregion

		#region InnerCollection

		private class InnerCollection : DualKeyedCollection<Guid, String, Theme>
		{
			/// <summary>
			/// Guid is the primary key and Name the secondary key, so a theme can be found by
			/// either.
			/// </summary>
			protected override Guid GetPrimaryKeyForItem(Theme item)
			{
				ThrowHelper.CheckNull("item", item);

				return item.Guid;
			}

			protected override String GetSecondaryKeyForItem(Theme item)
			{
				ThrowHelper.CheckNull("item", item);

				return item.Name;
			}
		}

		#endregion

		#region IEnumerable<Theme> Members

		public IEnumerator<Theme> GetEnumerator()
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
