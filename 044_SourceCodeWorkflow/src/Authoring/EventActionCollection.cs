using SourceCode.Framework;

namespace SourceCode.Workflow.Authoring
{
	/// <summary>
	/// Represents a strongly typed collection of <see cref="EventAction"/> objects.
	/// </summary>
	public sealed class EventActionCollection : PersistableObjectCollectionBase<Event, EventAction>
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="parent">The instance of the <see cref="Event"/> that owns this collection.</param>
		public EventActionCollection(Event parent) : base(parent) {}

		/// <summary>
		/// Gets the containing process.
		/// </summary>
		/// <value>The containing process.</value>
		private Process Process
		{
			get
			{
				PersistableContainerObject process = Parent;
				// Walks up the containers until a Process is found; null when the event is not yet
				// inside a process.
				while (process != null && !(process is Process))
					process = process.Container;
				return (process as Process);
			}
		}

		/// <summary>
		/// Adds an item to the end of the <see cref="PersistableObjectCollectionBase{TContainer,T}"/>.
		/// </summary>
		/// <param name="item">The item to add to the end of the <see cref="PersistableObjectCollectionBase{TContainer,T}"/>.</param>
		/// <returns>The position into which the item was inserted.</returns>
		/// <exception cref="Exception">Actions can only be added to Client events.</exception>
		public override int Add(EventAction item)
		{
			// Any event type other than Client throws before any name handling.
			if (this.Parent.Type != EventTypes.Client)
				throw new System.Exception(Resources.ErrorActionsCanBeAddedOnClientEventsOnly);

			// A name is made up only when a process is found; without one a null name skips the
			// duplicate check.
			if (item.Name == null)
				if (this.Process != null)
					this.Parent.EnsureName(item);

			if (item.Name != null && GetItemIndexByName(item.Name) > -1)
				throw new DuplicateNameException(Resources.ErrorDuplicateNameExists);

			return base.Add(item);
		}

		/// <summary>
		/// Inserts an element into the <see cref="PersistableObjectCollectionBase{TContainer,T}"/> instance at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which value should be inserted.</param>
		/// <param name="item">The object to insert into the <see cref="PersistableObjectCollectionBase{TContainer,T}"/> instance..</param>
		/// <exception cref="Exception">Actions can only be added to Client events.</exception>
		public override void Insert(int index, EventAction item)
		{
			if (this.Parent.Type != EventTypes.Client)
				throw new System.Exception(Resources.ErrorActionsCanBeAddedOnClientEventsOnly);

			if (item.Name == null)
				if (this.Process != null)
					this.Parent.EnsureName(item);

			if (item.Name != null && GetItemIndexByName(item.Name) > -1)
				throw new DuplicateNameException(Resources.ErrorDuplicateNameExists);

			base.Insert(index, item);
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
				// Names compare without case, so "Approve" and "approve" count as the same name.
				if (string.Compare(((EventAction) this.InnerList[i]).Name, name, true) == 0)
					return i;
			}
			return -1;
		}
	}
}
