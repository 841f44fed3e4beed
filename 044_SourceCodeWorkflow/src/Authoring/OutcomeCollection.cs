using System;

using SourceCode.Framework;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	/// Represents a collection of <see cref="Outcome"/> objects.
	/// </summary>
	/// <remarks>An <see cref="OutcomeCollection"/> always belongs to a parent <see cref="Activity"/>.</remarks>
	public sealed class OutcomeCollection : K2ObjectCollection<Activity, Outcome>
	{
		internal OutcomeCollection(Activity parent)
			: base(parent)
		{
		}

		/// <summary>
		/// Returns the zero-based index of an <see cref="Outcome"/> instance that has the
		/// specified case-insensitive name, or -1 if the name doesn't exist.
		/// </summary>
		/// <param name="name">The name of the <see cref="Outcome"/> instance to retrieve.</param>
		/// <returns>
		/// The zero-based index of the outcome, or -1 when there is no outcome with a matching
		/// case-insensitive <paramref name="name"/>.
		/// </returns>
		protected override int GetItemIndexByName(string name)
		{
			for (int i = 0; i < InnerList.Count; i++)
				if (string.Equals(((Outcome)InnerList[i]).Name, name, StringComparison.OrdinalIgnoreCase))
					return i;

			return -1;
		}

		/// <summary>
		/// Validates that the specified name doesn't already exist in the collection.
		/// </summary>
		/// <param name="item">The name to validate.</param>
		private void ValidateOutcomeName(Outcome item)
		{
			// An outcome with no name takes its name from its display name from now on.
			if (string.IsNullOrEmpty(item.Name))
				item.EnableSystemNameSync = true;

			// The parent activity assigns a name if one is still missing, before the duplicate
			// check runs.
			Parent.EnsureName(item);

			// Validation runs before insertion so a duplicate is rejected without altering the
			// collection.
			if (item.Name != null && GetItemIndexByName(item.Name) > -1)
				throw new DuplicateNameException(Resources.ErrorDuplicateNameExists);
		}

		/// <summary>
		/// Adds an <see cref="Outcome"/> object to the collection.
		/// </summary>
		/// <param name="item">The <see cref="Outcome"/> object to add to the collection.</param>
		/// <returns>The index value of the <see cref="Outcome"/> added to the collection.</returns>
		/// <exception cref="DuplicateNameException">Thrown when an item with the same name already
		/// exists in the collection.</exception>
		public override int Add(Outcome item)
		{
			ValidateOutcomeName(item);
			return base.Add(item);
		}

		/// <summary>
		/// Inserts an <see cref="Outcome"/> object into the collection at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of where to insert the item.</param>
		/// <param name="item">The <see cref="Outcome"/> object to add to the collection.</param>
		/// <exception cref="DuplicateNameException">Thrown when an item with the same name already
		/// exists in the collection.</exception>
		public override void Insert(int index, Outcome item)
		{
			ValidateOutcomeName(item);
			base.Insert(index, item);
		}
	}
}
