/*
 * Theme holds a guid, name and flag set. It can be read from an ArchiveX, built from data reader
 * rows by Read, or written to XML. The static Get looks a theme up through a ThemeCollection held
 * in a static field. That cache is shared by every caller in the process, whatever manager they
 * pass.
 */
using System;
using System.Data;
using System.Xml;

using SourceCode.Forms.Management.Filters;
using SourceCode.Serialization;

namespace SourceCode.Forms.Management
{
	public class Theme
	{
		/// <summary>
		/// Replaced as a whole each time Get misses, never updated item by item.
		/// </summary>
		private static ThemeCollection _cache;
		private Guid _guid;
		private String _name;
		private ThemeFlags _flags;

		#region Constructors

		internal Theme()
		{
			_guid = Guid.NewGuid();
			_flags = ThemeFlags.None;
		}

		#endregion

		#region Properties

		public Guid Guid
		{
			get
			{
				return _guid;
			}
		}

		public String Name
		{
			get
			{
				return _name;
			}
		}

		internal ThemeFlags Flags
		{
			get
			{
				return _flags;
			}
		}

		public Boolean IsSystem
		{
			get
			{
				return ((_flags & ThemeFlags.IsSystem) == ThemeFlags.IsSystem);
			}
		}

		public Boolean IsInternal
		{
			get
			{
				return ((_flags & ThemeFlags.IsInternal) == ThemeFlags.IsInternal);
			}
		}

		public Boolean IsDisabled
		{
			get
			{
				return ((_flags & ThemeFlags.IsDisabled) == ThemeFlags.IsDisabled);
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Each miss calls manager.GetThemes again and replaces the cache. A guid that is still
		/// absent after that refresh returns null, so repeated lookups of an unknown guid query the
		/// manager every time.
		/// </summary>
		internal static Theme Get(FormsManager manager, Guid guid)
		{
			if (_cache == null || !_cache.Contains(guid))
			{
				ThemeExplorer explorer = manager.GetThemes();
				if (explorer != null)
				{
					_cache = explorer.Themes;
				}
			}

			if (_cache.Contains(guid))
			{
				return _cache[guid];
			}

			return null;
		}

		internal static Theme Create(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			Theme t = new Theme();
			t.Load(ax);

			return t;
		}

		internal void Load(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			_guid = ax.GetGuid();
			_name = ax.GetString();
			_flags = (ThemeFlags)ax.GetInt32();
		}

		internal void Save(ArchiveX ax)
		{
			ThrowHelper.CheckNull("ax", ax);

			ax.AddGuid(_guid);
			ax.AddString(_name);
			ax.AddInt32((Int32)_flags);
		}

		internal void WriteXml(XmlWriter writer)
		{
			ThrowHelper.CheckNull("writer", writer);

			// The attribute is written before the child elements, because an XmlWriter cannot add
			// attributes once element content has started.
			writer.WriteAttributeString("Guid", _guid.ToString());
			writer.WriteElementString("Name", _name);
			// Boolean.ToString writes "True" or "False".
			writer.WriteElementString("IsSystem", this.IsSystem.ToString());
			writer.WriteElementString("IsInternal", this.IsInternal.ToString());
		}

		/// <summary>
		/// Builds one Theme per row. Columns holding DBNull keep the constructor's defaults: a new
		/// random Guid, a null name, and ThemeFlags.None.
		/// </summary>
		internal static ThemeCollection Read(IDataReader reader)
		{
			ThrowHelper.CheckNull("reader", reader);

			int ord_ThemeID = reader.GetOrdinal("ID");
			int ord_ThemeName = reader.GetOrdinal("Name");
			int ord_ThemeFlags = reader.GetOrdinal("Flags");

			ThemeExplorer result = new ThemeExplorer(null);
			ThemeCollection themes = result.Themes;

			while (reader.Read())
			{
				Theme theme = new Theme();
				if (!reader.IsDBNull(ord_ThemeID))
				{
					theme._guid = reader.GetGuid(ord_ThemeID);
				}
				if (!reader.IsDBNull(ord_ThemeName))
				{
					theme._name = reader.GetString(ord_ThemeName);
				}
				if (!reader.IsDBNull(ord_ThemeFlags))
				{
					theme._flags = (ThemeFlags)reader.GetInt32(ord_ThemeFlags);
				}
				themes.Add(theme);
			}

			return themes;
		}

		#endregion Methods
	}
}
