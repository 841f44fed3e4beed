/*
 * Loads named formatting patterns from data-reader rows into a collection keyed by ID, and writes
 * each pattern together with its instances to a binary archive. Read fills only ID and Name;
 * FormattingPatternInstance.Read is the later step that attaches instances to patterns already in
 * the collection.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
	public class FormattingPattern
	{
		#region Constructors

		internal FormattingPattern() => Instances = new FormattingPatternInstanceCollection();

		#endregion Constructors

		#region Properties

		public Guid Guid { get; internal set; }
		public string Name { get; internal set; }
		public FormattingPatternInstanceCollection Instances { get; private set; }

		#endregion Properties

		#region Methods

		#region Serialization Methods

		internal void Save(ArchiveX ax)
		{
			ThrowHelper.CheckNull(nameof(ax), ax);

			ax.AddGuid(Guid);
			ax.AddString(Name);

			// The instance collection writes its own count and entries right after the pattern's
			// ID and name.
			Instances.Save(ax);
		}

		internal static FormattingPatternCollection Read(IDataReader reader)
		{
			ThrowHelper.CheckNull(nameof(reader), reader);

			int colID = reader.GetOrdinal("ID");
			int colName = reader.GetOrdinal("Name");

			var instances = new FormattingPatternCollection();

			while (reader.Read())
			{
				var instance = new FormattingPattern();

				// A null ID leaves Guid.Empty as the key, and a null name leaves Name null.
				if (!reader.IsDBNull(colID))
				{
					instance.Guid = reader.GetGuid(colID);
				}

				if (!reader.IsDBNull(colName))
				{
					instance.Name = reader.GetString(colName);
				}

				// The collection is keyed by Guid, so two rows with the same ID, or two rows with
				// a null ID, make Add throw ArgumentException.
				instances.Add(instance);
			}

			return instances;
		}

		#endregion Serialization Methods

		#endregion Methods
	}

	public class FormattingPatternCollection : KeyedCollection<Guid, FormattingPattern>
	{
		#region Constructors

		internal FormattingPatternCollection()
		{
		}

		#endregion Constructors

		#region Methods

		protected override Guid GetKeyForItem(FormattingPattern item) => item.Guid;

		#region Serialization Methods

		internal void Save(ArchiveX ax)
		{
			ThrowHelper.CheckNull(nameof(ax), ax);

			ax.AddInt32(Count);

			foreach (FormattingPattern instance in this)
			{
				instance.Save(ax);
			}
		}

		#endregion Serialization Methods

		#endregion Methods
	}
}
