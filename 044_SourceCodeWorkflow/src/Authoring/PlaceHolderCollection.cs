using System;
using System.Collections;
using System.Collections.Generic;

using SourceCode.Framework;
using SourceCode.Workflow.Authoring.Design.Serialization;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	/// Represents a collection of <see cref="PlaceHolder"/> objects.
	/// </summary>
	/// <remarks>A <see cref="PlaceHolderCollection"/> always belongs to a parent <see cref="ExecutableItem"/> type.</remarks>
	public sealed class PlaceHolderCollection : CollectionBase
	{
		private ExecutableItem _parent;
		private bool _isReadOnly;

		/// <summary>
		/// Initializes a new instance of <see cref="PlaceHolderCollection"/>.
		/// </summary>
		/// <param name="parent">The parent of the collection.</param>
		public PlaceHolderCollection(ExecutableItem parent)
		{
			_parent = parent;
			// Collections start writable; MakeReadOnly is a one-way switch with no way to reset
			// it.
			_isReadOnly = false;
		}

		/// <summary>
		/// Gets or sets the parent <see cref="ExecutableItem"/> object of the collection.
		/// </summary>
		internal ExecutableItem Parent
		{
			get => _parent;
			set => _parent = value;
		}

		/// <summary>
		/// Determines whether the specified item exists in the collection.
		/// </summary>
		/// <param name="item">The item to check for existence in the collection.</param>
		/// <returns><c>true</c> if <paramref name="item"/> exists in the collection, otherwise <c>false</c>.</returns>
		public bool Contains(PlaceHolder item)
		{
			return InnerList.Contains(item);
		}

		/// <summary>
		/// Determines whether an item with the specified name exists in the collection.
		/// </summary>
		/// <param name="name">The name of the item to check for existence.</param>
		/// <returns><c>true</c> if an item with <paramref name="name"/> exists in the collection, otherwise <c>false</c>.</returns>
		public bool Contains(string name)
		{
			return GetItemIndexByName(name) != -1;
		}

		/// <summary>
		/// Gets a <see cref="PlaceHolder"/> at the specified index.
		/// </summary>
		/// <param name="index">The index location of the object.</param>
		/// <returns>The <see cref="PlaceHolder"/> located at the specified index.</returns>
		public new PlaceHolder this[int index] => (PlaceHolder)InnerList[index];

		/// <summary>
		/// Gets a <see cref="PlaceHolder"/> with the specified name.
		/// </summary>
		/// <param name="name">The name of the object.</param>
		/// <returns>An instance of <see cref="PlaceHolder"/>.</returns>
		public PlaceHolder this[string name]
		{
			get
			{
				// A null or empty name returns null, while an unknown name throws
				// KeyNotFoundException.
				if (string.IsNullOrEmpty(name))
					return null;

			    var index = GetItemIndexByName(name);
                return index != -1
                    ? this[index]
                    : throw new KeyNotFoundException();
			}
		}

		/// <summary>
		/// Adds a <see cref="PlaceHolder"/> to the collection.
		/// </summary>
		/// <param name="item">The item to add to the collection.</param>
		/// <returns>The index of the item added.</returns>
		public int Add(PlaceHolder item)
		{
			// Add does not check names, so duplicates are possible; name lookups return the first
			// match.
			if (_isReadOnly)
				throw new Exception(Resources.ErrorPlaceHolderCollectionIsReadOnly);

			// The owner is set before insertion so the placeholder knows its task once it is in
			// the list.
			item.Owner = this.Parent;

			return InnerList.Add(item);
		}

		/// <summary>
		/// Returns the zero-based index of the item with the specified case-insensitive name,
		/// or -1 if no such item exists.
		/// </summary>
		/// <param name="name">The name of the placeholder to find.</param>
		/// <returns>The index in the collection of the placeholder with a matching name, or -1.</returns>
		private int GetItemIndexByName(string name)
		{
			for (int i = 0; i < InnerList.Count; i++)
				if (string.Compare(((PlaceHolder)InnerList[i]).Name, name, true) == 0)
					return i;

			return -1;
		}

		/// <summary>
		/// Removes the item at the specified location in the collection.
		/// </summary>
		/// <param name="index">The index location of the item to remove.</param>
		public void RemoveAt(int index)
		{
			if (_isReadOnly)
				throw new Exception(Resources.ErrorPlaceHolderCollectionIsReadOnly);

			// Goes through Remove so the owner reference is cleared as well.
			Remove((PlaceHolder)InnerList[index]);
		}

		/// <summary>
		/// Returns the zero-based index of the specified item or -1 if the object is not found.
		/// </summary>
		/// <param name="item">The item to find in the collection.</param>
		/// <returns>The zero-based index of the item, or -1 if not found.</returns>
		public int IndexOf(PlaceHolder item)
		{
			return InnerList.IndexOf(item);
		}

		/// <summary>
		/// Returns the zero-based index of the specified item or -1 if the object is not found.
		/// </summary>
		/// <param name="item">The item to find in the collection.</param>
		/// <param name="startIndex">The index to start searching from.</param>
		/// <returns>The zero-based index of the item, or -1 if not found.</returns>
		public int IndexOf(PlaceHolder item, int startIndex)
		{
			return InnerList.IndexOf(item, startIndex);
		}

		/// <summary>
		/// Returns the zero-based index of the specified item or -1 if the object is not found.
		/// </summary>
		/// <param name="item">The item to find in the collection.</param>
		/// <param name="startIndex">The index to start searching from.</param>
		/// <param name="count">The number of items in the collection to check.</param>
		/// <returns>The zero-based index of the item, or -1 if not found.</returns>
		public int IndexOf(PlaceHolder item, int startIndex, int count)
		{
			return InnerList.IndexOf(item, startIndex, count);
		}

		/// <summary>
		/// Removes the specified item from the collection.
		/// </summary>
		/// <param name="item">The item to remove from the collection.</param>
		public void Remove(PlaceHolder item)
		{
			if (_isReadOnly)
				throw new Exception(Resources.ErrorPlaceHolderCollectionIsReadOnly);

			// Removing an item not in the list still clears its Owner.
			item.Owner = null;
			InnerList.Remove(item);
		}

		internal void MakeReadOnly()
		{
			_isReadOnly = true;
		}
	}
}
