using System;
using System.Collections.Generic;

using SourceCode.Framework;
using SourceCode.Framework.Collections;

namespace SourceCode.Workflow.Design
{
	/// <summary>
	/// Activity layouts of one DocumentView, looked up by activity name.
	/// </summary>
	internal class DocumentViewActivityLayoutDataCollection : PersistableObjectCollectionBase<DocumentView, DocumentViewActivityLayoutData>
	{
		#region Constructors

		public DocumentViewActivityLayoutDataCollection(DocumentView parent) : base(parent)
		{
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Adds a new item to the collection using the specified given name and item.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="item">The item.</param>
		/// <returns></returns>
		public int Add(string name, DocumentViewActivityLayoutData item)
		{
			// The given name overwrites the item's own Name so that name lookups find it. This
			// method does not check for an existing item with that name.
			item.Name = name;
			return base.Add(item);
		}

		/// <summary>
		/// Removes the item with the specified name from the collection.
		/// </summary>
		/// <param name="name">The name of the item to remove.</param>
		public void Remove(string name)
		{
			this.Remove(this[name]);
		}

		/// <summary>
		/// Determines whether the <see cref="DocumentViewActivityLayoutDataCollection"/> contains the item with the specified name.
		/// </summary>
		/// <param name="name">The name of the item.</param>
		/// <returns>
		/// 	<c>true</c> if the item exists; otherwise, <c>false</c>.
		/// </returns>
		public bool Contains(string name)
		{
			return GetItemIndexByName(name) >= 0;
		}

		#endregion
		#region Overridden Methods

		/// <summary>
		/// Gets the index of an item in the collection by its name.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns></returns>
		protected override int GetItemIndexByName(string name)
		{
			// Linear scan with a case-insensitive, current-culture comparison. The first match
			// wins, so "Approve" and "APPROVE" resolve to the same item. Returns -1 when none
			// matches.
			for (int i = 0; i < InnerList.Count; i++)
			{
				if (String.Compare(((DocumentViewActivityLayoutData)InnerList[i]).Name, name, true) == 0)
				{
					return i;
				}
			}

			return -1;
		}

		#endregion
	}
}
