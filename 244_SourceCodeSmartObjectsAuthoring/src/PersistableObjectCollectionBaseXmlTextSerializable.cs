namespace SourceCode.SmartObjects.Authoring
{
	using System;
	using System.Xml;
	using SourceCode.Framework;

	/// <summary>
	///  Any classes need read and write XML must implement IXmlTextSerialization interface.
	/// </summary> 

	public abstract class PersistableObjectCollectionBaseXmlTextSerializable<TParent, TItem> : PersistableObjectCollectionBase<TParent, TItem>, IXmlTextSerialization, IPersistableObjectCollection
		where TParent : PersistableContainerObjectXmlTextSerializable
		where TItem : PersistableContainerObjectXmlTextSerializable
	{
        #region IXmlTextSerialization Members

		public abstract void WriteXml(XmlTextWriter writer);
		public abstract void ReadXml(XmlTextReader reader);

        #endregion

        protected PersistableObjectCollectionBaseXmlTextSerializable(TParent parent)
            : base(parent)
		{
		}

		#region Public Methods

        /// <summary>
        /// This method converts the <code>PersistableObjectCollectionBaseXmlTextSerializable</code> to its XML
        /// representation.
        /// </summary>
        /// <returns>XML string representing the <code>PersistableObjectCollectionBaseXmlTextSerializable</code>.</returns>
		public string ToXml()
		{
			return XMLHelper.ToXml(this);
		}

        /// <summary>
        /// The method constructs a new <code>PersistableObjectCollectionBaseXmlTextSerializable</code> whose value is
        /// the same as the provided XML string.
        /// </summary>
        /// <param name="strXml">XML string to deserialize.</param>
		public void FromXml(string strXml)
		{
			XMLHelper.FromXml(this, strXml);
		}

        /// <summary>
        /// Gets an object that represents the type found when this class was inherited. e.g. Folder
        /// </summary>
        /// <returns>Type object.</returns>
        public Type GetItemType()
        {
            return typeof(TItem);
        }

        /// <summary>
        /// Determines if an item exists in the collection using the display name.
        /// </summary>
        /// <param name="DisplayName">String variable containing the display name to verify against.</param>
        /// <returns>True if an item was found matching the display name provided, false if no items were found.</returns>
        public bool ContainsDisplayName(string DisplayName)
        {
            foreach (TItem item in this)
            {
                // Ignores case, and the item being tested is not excluded.
                if (String.Compare(((IMetadata)item).Metadata.DisplayName, DisplayName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines if an item exists in the collection using the display name.
        /// </summary>
        /// <param name="item">Metadata object containing the display name to verify against.</param>
        /// <returns>True if an item was found matching the display name provided, false if no items were found.</returns>
        public bool ContainsDisplayName(IMetadata item)
        {
            // Skips the check when the display name is empty, and skips the item itself, so it can
            // be tested while already in the collection.
            if (item.Metadata.DisplayName != string.Empty)
            {
                foreach (IMetadata arrayListItem in this)
                {
                    if (!arrayListItem.Equals(item))
                    {
                        if (String.Compare(arrayListItem.Metadata.DisplayName, item.Metadata.DisplayName, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

		/// <summary>
		/// This function determines if the object already exists in the collection.
		/// </summary>
		/// <param name="systemName">Unique identifier associated with the item.</param>
		/// <returns>Boolean value.</returns>
		public bool ContainsName(string systemName)
		{
			foreach (TItem item in this)
			{
                if (String.Compare(item.Name, systemName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return true;
                }
			}

			return false;
		}

        /// <summary>
        /// Determines if an item exists in the collection using the name.
        /// </summary>
        /// <param name="item">PersistableContainerObjectXmlTextSerializable object containing the name to verify against.</param>
        /// <returns>True if an item was found matching the name provided, false if no items were found.</returns>
        public bool ContainsName(PersistableContainerObjectXmlTextSerializable item)
        {
            // Skips the check when the name is empty, and skips the item itself by Equals. Names
            // are compared ignoring case.
            if (item.Name != string.Empty)
            {
                foreach (PersistableContainerObjectXmlTextSerializable arrayListItem in this)
                {
                    if (!arrayListItem.Equals(item))
                    {
                        if (String.Compare(arrayListItem.Name, item.Name, StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// This method allows the caller to change the order of entries in the collection by providing the method with
        /// two existing entries whose positions are to be swapped.
        /// </summary>
        /// <param name="firstObject">The first item whose position is to be swapped.</param>
        /// <param name="secondObject">The second item whose position is to be swapped.</param>
        public virtual void Swap(PersistableContainerObjectXmlTextSerializable firstObject, PersistableContainerObjectXmlTextSerializable secondObject)
        {
            int index1 = this.InnerList.IndexOf(firstObject);
            int index2 = this.InnerList.IndexOf(secondObject);

            TItem itemFirst = (TItem)firstObject;
            TItem itemSecond = (TItem)secondObject;

            if (index1 == index2 || index1 == -1 || index2 == -1)
            {
                return;
            }

            if (index2 > index1)
            {
                // Removing index1 first shifts later items down by one, so the second removal uses
                // index2 - 1. Inserting at the lower index first restores the original slot
                // positions.
                this.InnerList.RemoveAt(index1);
                this.InnerList.RemoveAt(index2 - 1);

                this.InnerList.Insert(index1, itemSecond);
                this.InnerList.Insert(index2, itemFirst);
            }
            else
            {
                this.InnerList.RemoveAt(index2);
                this.InnerList.RemoveAt(index1 - 1);

                this.InnerList.Insert(index2, itemFirst);
                this.InnerList.Insert(index1, itemSecond);
            }

            ((PersistableContainerObjectXmlTextSerializable)this.Parent).TriggerSave();
        }

		#endregion

		/// <summary>
		/// This method returns the collection as an array.
		/// </summary>
		/// <returns>The array representing the collection.</returns>
        public TItem[] ToArray()
        {
            return (TItem[])this.InnerList.ToArray(typeof(TItem));
        }

		public override TItem this[string systemName]
		{
			get
			{
				return base[systemName];
			}
			set
			{
				base[systemName] = value;
			}
		}

		public override bool Contains(string systemName)
		{
			return base.Contains(systemName);
		}

        /// <summary>
        /// This method finds the index of an item in the collection using the unique identifier property that was set when the item was added.
        /// </summary>
        /// <param name="systemName">The name associated with the item to search for.</param>
        /// <returns>Integer value representing the position of the item in the collection.</returns>
		protected override int GetItemIndexByName(string systemName)
		{
			// Compares names ignoring case, matching ContainsName.
			for (int i=0; i<this.InnerList.Count; i++)
			{
				if (String.Compare(((TItem)this.InnerList[i]).Name, systemName, true) == 0)
				{
					return i;
				}
			}

			return -1;
		}
	}
}
