using SourceCode.Framework;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	/// Represents a strongly typed collection of <see cref="CodeFile"/> objects.
	/// </summary>
	public sealed class CodeFileCollection : PersistableObjectCollectionBase<Extender, CodeFile>
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="parent">The instance of the <see cref="Extender"/> that owns this collection.</param>
		public CodeFileCollection(Extender parent) : base(parent) {}

		/// <summary>
		/// Removes the specified item from the collection.
		/// </summary>
		/// <param name="item">The item to be removed from the collection.</param>
		public override void Remove(CodeFile item)
		{
			base.Remove(item);
		}

		/// <summary>
		/// Performs additional custom processes when clearing the contents of the <see cref="PersistableObjectCollectionBase{TContainer,T}"/> instance.
		/// </summary>
		protected override void OnClear()
		{
			base.OnClear();
		}

		/// <summary>
		/// Determines the index of a specific item in the <see cref="PersistableObjectCollectionBase{TContainer,T}"/> instance.
		/// </summary>
		/// <param name="item">The item to locate in the <see cref="PersistableObjectCollectionBase{TContainer,T}"/> instance.</param>
		/// <returns>The index of item if found in the list; otherwise, -1.</returns>
		public override int IndexOf(CodeFile item)
		{
			// Lookup is by file name, not by reference, so a different instance with the same name
			// returns the same index.
			return GetItemIndexByName(item.OriginalFileName);
		}

		/// <summary>
		/// Inserts an element into the <see cref="PersistableObjectCollectionBase{TContainer,T}"/> instance at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which value should be inserted.</param>
		/// <param name="item">The object to insert into the <see cref="PersistableObjectCollectionBase{TContainer,T}"/> instance..</param>
		public override void Insert(int index, CodeFile item)
		{
			// no 2 code files can have the same file name
			if (item.OriginalFileName != null && GetItemIndexByName(item.OriginalFileName) > -1)
				throw new DuplicateNameException(Resources.ErrorDuplicateNameExists);

			base.Insert(index, item);
		}

		/// <summary>
		/// Adds an item to the end of the <see cref="PersistableObjectCollectionBase{TContainer,T}"/>.
		/// </summary>
		/// <param name="item">The item to add to the end of the <see cref="PersistableObjectCollectionBase{TContainer,T}"/>.</param>
		/// <returns>The position into which the item was inserted.</returns>
		public override int Add(CodeFile item)
		{
			// no 2 code files can have the same file name
			if (item.OriginalFileName != null && GetItemIndexByName(item.OriginalFileName) > -1)
				throw new DuplicateNameException(Resources.ErrorDuplicateNameExists);

			return base.Add(item);
		}

		/// <summary>
		/// Gets the item index of the item with a particular name.
		/// </summary>
		/// <param name="name">The name of the item whose index to retrieve.</param>
		/// <returns>The item index of the item with a particular name or -1 if not found.</returns>
		protected override int GetItemIndexByName(string name)
		{
			for (int i = 0; i < this.InnerList.Count; i++)
			{
				CodeFile codeFile = (CodeFile) this.InnerList[i];
				// A new name clashes with either an existing file's substituted name or its raw
				// original name.
				if (string.Compare(codeFile.FileName, name, true) == 0 || string.Compare(codeFile.OriginalFileName, name, true) == 0)
					return i;
			}
			return -1;
		}
	}
}
