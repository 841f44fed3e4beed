using System;
using System.Collections.Generic;
using SourceCode.Framework;
using SourceCode.Framework.Collections;
using Resources = SourceCode.Framework.Resources;

namespace SourceCode.ProjectSystem
{
	/// <summary>
	/// Represents a collection of <see cref="SourceCode.ProjectSystem.SubProject"/> objects.
	/// </summary>
	public class SubProjectCollection : 
		PersistableObjectCollectionBase<Project, SubProject>, ISubProjectCollection
	{
		public SubProjectCollection(Project project)
			: base(project)
		{ }

		/// <summary>
		/// Determines whether a project item whose name matches that of the 
		/// specified object is in the collection.
		/// </summary>
		/// <param name="item">The project item to check for.</param>
		/// <returns>True when the object's name exists in the collection; otherwise false.</returns>
		public override bool Contains(SubProject item)
		{
			// Matches by name, not by instance, so a different object with the same name counts as
			// contained.
			return Contains(item.Name);
		}

		public override int Add(SubProject item)
		{
			// Names are unique ignoring case; items with a null Name skip the check. There is no
			// exemption while the parent is loading, so duplicates in a saved list throw on load.
			if(item.Name != null && GetItemIndexByName(item.Name) > -1)
				throw new DuplicateNameException(Resources.ErrorDuplicateNameExists);

			return base.Add(item);
		}

		public override void Insert(int index, SubProject item)
		{
			if(item.Name != null && GetItemIndexByName(item.Name) > -1)
				throw new DuplicateNameException(Resources.ErrorDuplicateNameExists);

			base.Insert(index, item);
		}

		protected override int GetItemIndexByName(string name)
		{
			// Linear scan that returns the first case-insensitive ordinal match, or -1.
			for (int i=0; i<this.InnerList.Count; i++)
			{
				if (String.Compare(((SubProject)this.InnerList[i]).Name, name, StringComparison.OrdinalIgnoreCase) == 0)
					return i;
			}

			return -1;
		}

		#region ISubProjectCollection Members

		int ISubProjectCollection.Add(ISubProject item)
		{
			// A non-SubProject ISubProject throws InvalidCastException here.
			return Add((SubProject)item);
		}

		void ISubProjectCollection.Remove(ISubProject item)
		{
			Remove((SubProject)item);
		}

		ISubProject ISubProjectCollection.this[int index]
		{
			get
			{
				return this[index];
			}
		}

		ISubProject ISubProjectCollection.this[string name]
		{
			get
			{
				return this[name];
			}
		}

		bool ISubProjectCollection.Contains(ISubProject item)
		{
			return Contains((SubProject)item);
		}

		#endregion
	}
}
