/*
 * Holds the ExportProcessStringTable entries of a parent object, adds new entries from key/value
 * strings, and finds them by position or by key.
 */
using System;

using SourceCode.Framework;

namespace SourceCode.Workflow.Design.Export
{
	public class ExportProcessStringTableCollection : ReadOnlyPersistableObjectCollectionBase<PersistableContainerObject, ExportProcessStringTable>
	{
		internal ExportProcessStringTableCollection(PersistableContainerObject Parent)
			: base(Parent)
		{
		}
		public int Add(string Key, string Value)
		{
			return base.Add(new ExportProcessStringTable(Key, Value));
		}

		protected override int GetItemIndexByName(string name)
		{
			// This override always reports no match, so key lookup goes through the string indexer
			// below.
			return -1;
		}

		public ExportProcessStringTable this[string name]
		{
			get
			{
				// Does a linear, case-insensitive scan using the invariant culture. With duplicate
				// keys the earliest entry in the list wins, and no match returns null.
				foreach (ExportProcessStringTable item in InnerList)
				{
					if (String.Compare(item.Key, name, StringComparison.InvariantCultureIgnoreCase) == 0)
						return item;
				}
				return null;
			}
		}

		public ExportProcessStringTable this[int index]
		{
			get
			{
				return (ExportProcessStringTable)InnerList[index];
			}
		}

		public void Clear()
		{
			InnerList.Clear();
		}
	}
}
