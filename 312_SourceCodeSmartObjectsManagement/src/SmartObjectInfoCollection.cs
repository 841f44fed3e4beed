/*
 * Holds SmartObjectInfo items owned by a SmartObjectExplorer. Lookups, Contains and the string
 * indexer find items by name with a linear, case-insensitive scan.
 */
#region Namespaces

using System.Collections.Generic;
using SourceCode.SmartObjects.Management.BaseClasses;

#endregion

namespace SourceCode.SmartObjects.Management
{
	/// <summary>
	/// Collection of SmartObjectInfo
	/// </summary>
	public class SmartObjectInfoCollection : ContainerCollectionBase<SmartObjectExplorer, SmartObjectInfo>
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="smartObjectExplorer">SmartObjectExplorer Reference</param>
		public SmartObjectInfoCollection(SmartObjectExplorer smartObjectExplorer) : base(smartObjectExplorer)
		{
		}

		#region OverridesOf ContainerCollectionBase<SmartObjectExplorer,SmartObjectInfo>

		/// <summary>
		/// Compares names case-insensitively under the current culture, so "Order" matches "order".
		/// When names repeat, the first match wins. Returns -1 when nothing matches.
		/// </summary>
		protected override int GetItemIndexByName(string name)
		{
			for (int i = 0; i < InnerList.Count; i++)
			{
				if (string.Compare(((SmartObjectInfo) InnerList[i]).Name, name, true) == 0)
					return i;
			}
			return -1;
		}

		#endregion

		#region IContainerCollection Members

		public void Sort()
		{
			// Orders items with their default comparison.
			InnerList.Sort();
		}

		public override bool Contains(string systemName)
		{
			return GetItemIndexByName(systemName) > -1;
		}

		public override SmartObjectInfo this[string systemName]
		{
			get
			{
				// Only the getter returns null for a null or empty key. The setter instead
				// searches and throws.
				if (string.IsNullOrEmpty(systemName))
					return null;

				int idx = GetItemIndexByName(systemName);
				if (idx == -1)
					throw new KeyNotFoundException("Key could not be found in the collection!");

				return this[idx];
			}
			set
			{
				// The setter only replaces an existing entry and never adds one, so an unknown
				// name throws KeyNotFoundException.
				int idx = GetItemIndexByName(systemName);
				if (idx == -1)
					throw new KeyNotFoundException("Key could not be found in the collection!");

				this[idx] = value;
			}
		}

		#endregion
	}
}
