namespace SourceCode.Workflow.Authoring
{
    /// <summary>
    /// Encapsulates a collection of DataField objects.
    /// </summary>
    public class DataFieldCollection : K2ObjectCollection<K2Object, DataField>
    {
        /// <summary>
        /// Initializes a new instance of the DataFieldCollection class.
        /// </summary>
        internal DataFieldCollection(K2Object parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Adds an item to the collection.
        /// </summary>
        public override int Add(DataField item)
        {
            // Check item name.
            if (Activity != null)
            {
                // The name is settled before the duplicate check, so a generated name is checked
                // too. An activity anywhere up the container chain takes precedence over a
                // process.
                Activity.EnsureName(item);
            }
            else if (Process != null)
            {
                Process.EnsureName(item);
            }

            // Names compare case-insensitively under the current culture, so "Amount" and "amount"
            // collide. An unnamed item skips the check. The throw comes before the add, leaving
            // the collection unchanged.
            if (item.Name != null && GetItemIndexByName(item.Name) > -1)
            {
                throw new SourceCode.Framework.DuplicateNameException(Resources.ErrorDuplicateNameExists);
            }

            return base.Add(item);
        }

        /// <summary>
        /// Inserts an item to the collection at the specified index.
        /// </summary>
        /// <param name="index">
        /// The zero-based index at which an item should be inserted.
        /// </param>
        /// <param name="item">
        /// The object to insert into this list.
        /// </param>
        public override void Insert(int index, DataField item)
        {
            // Check item name.
            if (Activity != null)
            {
                Activity.EnsureName(item);
            }
            else if (Process != null)
            {
                Process.EnsureName(item);
            }

            // The same naming and duplicate rules apply as in Add.
            if (item.Name != null && GetItemIndexByName(item.Name) > -1)
            {
                throw new SourceCode.Framework.DuplicateNameException(Resources.ErrorDuplicateNameExists);
            }

            base.Insert(index, item);
        }

        /// <summary>
        /// Retrieves the activity that owns this collection, if any.
        /// </summary>
        protected Activity Activity
        {
            get
            {
                SourceCode.Framework.PersistableContainerObject parent = Parent;
                // Walks up the containers until an Activity is found, giving null if there is
                // none. Every ancestor passed on the way must be a PersistableObject, or the cast
                // throws.
                while (parent != null)
                {
                    if (parent is Activity) break;
                    parent = ((SourceCode.Framework.PersistableObject)parent).Container;
                }

                return parent as Activity;
            }
        }

        /// <summary>
        /// Gets the index for the item with the specified name in this container.
        /// </summary>
        /// <param name="name">The name of the item.</param>
        /// <returns>The index of the item with the specified name.</returns>
        protected override int GetItemIndexByName(string name)
        {
            for (int i = 0; i < InnerList.Count; i++)
            {
                if (string.Compare(((DataField)InnerList[i]).Name, name, true/*ignorecase*/) == 0)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
