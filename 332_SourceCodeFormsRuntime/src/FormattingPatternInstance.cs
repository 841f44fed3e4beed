/*
 * Holds culture-specific variants of a formatting pattern and attaches them, row by row from a
 * data reader, to patterns already loaded into a FormattingPatternCollection. Each row names its
 * parent pattern by ID. GetByCulture then picks the variant for a culture and falls back to one
 * with no culture set. Save writes a count and then each variant's five fields in a fixed order.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
	public class FormattingPatternInstance
	{
		#region Constructors

		internal FormattingPatternInstance()
		{
		}

		#endregion Constructors

		#region Properties

		public Guid Guid { get; internal set; }
		public string Name { get; internal set; }
		public string PreviewText { get; internal set; }
		public string Culture { get; internal set; }
		public string Pattern { get; internal set; }

		#endregion Properties

		#region Methods

		#region Serialization Methods

		internal void Save(ArchiveX ax)
		{
			ThrowHelper.CheckNull(nameof(ax), ax);

			ax.AddGuid(Guid);
			ax.AddString(Name);
			ax.AddString(PreviewText);
			ax.AddString(Culture);
			ax.AddString(Pattern);
		}

		internal static void Read(IDataReader reader, FormattingPatternCollection formattingPatterns)
		{
			ThrowHelper.CheckNull(nameof(reader), reader);

			int colID = reader.GetOrdinal("ID");
			int colParentID = reader.GetOrdinal("FormattingPatternID");
			int colName = reader.GetOrdinal("Name");
			int colPreviewText = reader.GetOrdinal("PreviewText");
			int colCulture = reader.GetOrdinal("Culture");
			int colPattern = reader.GetOrdinal("Pattern");

			while (reader.Read())
			{
				// Rows without a parent ID are skipped entirely.
				if (!reader.IsDBNull(colParentID))
				{
					var parentID = reader.GetGuid(colParentID);

					var instance = new FormattingPatternInstance();

					if (!reader.IsDBNull(colID))
					{
						instance.Guid = reader.GetGuid(colID);
					}

					if (!reader.IsDBNull(colName))
					{
						instance.Name = reader.GetString(colName);
					}

					if (!reader.IsDBNull(colPreviewText))
					{
						instance.PreviewText = reader.GetString(colPreviewText);
					}

					if (!reader.IsDBNull(colCulture))
					{
						instance.Culture = reader.GetString(colCulture);
					}

					if (!reader.IsDBNull(colPattern))
					{
						instance.Pattern = reader.GetString(colPattern);
					}

					// Rows whose parent is not in the collection are read but dropped; a duplicate
					// ID within one parent makes Add throw ArgumentException.
					if (formattingPatterns.Contains(parentID))
					{
						formattingPatterns[parentID].Instances.Add(instance);
					}
				}
			}
		}

		#endregion Serialization Methods

		#endregion Methods
	}

	public class FormattingPatternInstanceCollection : KeyedCollection<Guid, FormattingPatternInstance>
	{
		#region Constructors

		internal FormattingPatternInstanceCollection()
		{
		}

		#endregion Constructors

		#region Methods

		protected override Guid GetKeyForItem(FormattingPatternInstance item) => item.Guid;

		#region Serialization Methods

		/// <summary>
		/// Entries with a null Culture serve as the fallback. Take entries A (no culture), B
		/// ("en-US") and C (no culture). "EN-us" returns B, because the match ignores case. "fr"
		/// returns C, the last entry without a culture seen. Null returns A, because the loop stops
		/// at the first entry without a culture. With no match and no entry without a culture, the
		/// result is null.
		/// </summary>
		public FormattingPatternInstance GetByCulture(string culture = null)
		{
			FormattingPatternInstance defaultInstance = null;

			FormattingPatternInstance instance = null;

			foreach (FormattingPatternInstance item in this)
			{
				if (item.Culture is null)
				{
					defaultInstance = item;
				}

				if (item.Culture is null && culture is null)
				{
					break;
				}

				if (item.Culture != null && item.Culture.Equals(culture, StringComparison.OrdinalIgnoreCase))
				{
					instance = item;
					break;
				}
			}

			return instance ?? defaultInstance;
		}

		internal void Save(ArchiveX ax)
		{
			ThrowHelper.CheckNull(nameof(ax), ax);

			ax.AddInt32(Count);

			// Items holds the same entries, in the same order, as enumerating the collection
			// itself.
			foreach (FormattingPatternInstance instance in Items)
			{
				instance.Save(ax);
			}
		}

		#endregion Serialization Methods

		#endregion Methods
	}
}
