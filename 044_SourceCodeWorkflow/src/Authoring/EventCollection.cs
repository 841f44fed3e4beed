using System;
using SourceCode.Framework.Collections;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	/// Defines a collection of <see cref="Event"/> instances.
	/// </summary>
	public class EventCollection : K2ObjectCollection<Activity, Event>
	{
		/// <summary>
		/// Every event added through this collection belongs to the given activity.
		/// </summary>
		internal EventCollection(Activity parent)
			: base(parent)
		{ }

		/// <summary>
		/// Adds a event to the collection.
		/// </summary>
		/// <param name="item">Event to add.</param>
		/// <returns>The position into which the new element was inserted.</returns>
		public override int Add(Event item)
		{
			// name
			Parent.EnsureName(item);

			// duplicate name?
			if (item.Name != null && GetItemIndexByName(item.Name) > -1)
				throw new Framework.DuplicateNameException(SourceCode.Workflow.Authoring.Resources.ErrorDuplicateNameExists);

			return base.Add(item);
		}

		/// <summary>
		/// Removes the first occurrence of a specific object from the collection.
		/// </summary>
		/// <param name="item">Event to remove.</param>
		public override void Remove(Event item)
		{
			// Overrides only to pass through; removing needs no name checks.
			base.Remove(item);
		}

		/// <summary>
		/// Inserts an element into the collection at the specified index.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="item">Event to insert.</param>
		public override void Insert(int index, Event item)
		{
			// name
			Parent.EnsureName(item);

			// duplicate name?
			if (item.Name != null && GetItemIndexByName(item.Name) > -1)
				throw new Framework.DuplicateNameException(SourceCode.Workflow.Authoring.Resources.ErrorDuplicateNameExists);

			base.Insert(index, item);
		}

		/// <summary>
		/// Gets the zero-based index of the event with the specified name.
		/// </summary>
		/// <param name="name">The name to evaluate.</param>
		/// <returns></returns>
		protected override int GetItemIndexByName(string name)
		{
			// Comparison ignores case, which is what duplicate detection in Add and Insert depends
			// on.
			for (int index = 0; index < InnerList.Count; index++)
				if (String.Compare(((Event)InnerList[index]).Name, name, true) == 0)
					return index;

			return -1;
		}
	}
}
