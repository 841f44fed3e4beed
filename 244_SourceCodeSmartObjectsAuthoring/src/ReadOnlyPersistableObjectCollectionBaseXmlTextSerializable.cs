/*
 * Base for collections that serialize as XML text. Subclasses supply ReadXml and WriteXml, and
 * this class adds string conversion through XMLHelper, swapping and sorting of the inner list,
 * name and display-name checks, and removal of all items. Swap is the only member here that asks
 * the parent container to save.
 */
namespace SourceCode.SmartObjects.Authoring
{
	using System;
	using System.Xml;
	using System.Collections;
	using SourceCode.Framework;

	/// <summary>
    /// This class is a customization of ReadOnlyPersistableObjectCollectionBase.
	/// </summary>
	public abstract class ReadOnlyPersistableObjectCollectionBaseXmlTextSerializable<TParent, TItem> : ReadOnlyPersistableObjectCollectionBase<TParent, TItem>, IXmlTextSerialization, IPersistableObjectCollection
		where TParent : PersistableContainerObjectXmlTextSerializable
		where TItem : PersistableContainerObjectXmlTextSerializable
	{
        #region IXmlTextSerialization Members

		public abstract void WriteXml(XmlTextWriter writer);
		public abstract void ReadXml(XmlTextReader reader);

        #endregion

        protected ReadOnlyPersistableObjectCollectionBaseXmlTextSerializable(TParent parent)
            : base(parent)
		{
		}

		#region Public Methods

		public string ToXml()
		{
			return XMLHelper.ToXml(this);
		}

		public void FromXml(string strXml)
		{
			XMLHelper.FromXml(this, strXml);
		}

		public Type GetItemType()
		{
			return typeof(TItem);
		}

		/// <summary>
		/// Trace for [A,B,C,D] swapping B (index 1) with D (index 3): removing index 1 gives
		/// [A,C,D]; removing index 2 (index 3 shifted down by one) gives [A,C]; inserting D at 1
		/// gives [A,D,C]; inserting B at 3 gives [A,D,C,B].
		/// </summary>
		public void Swap(PersistableContainerObjectXmlTextSerializable firstObject, PersistableContainerObjectXmlTextSerializable secondObject)
		{
			int index1 = this.InnerList.IndexOf(firstObject);
			int index2 = this.InnerList.IndexOf(secondObject);

			TItem itemFirst = (TItem)firstObject;
			TItem itemSecond = (TItem)secondObject;

			// Nothing changes and no save is triggered when both objects are the same or either is
			// missing. The casts above run first, so an object that is not a TItem throws even
			// when it is absent.
			if (index1 == index2 || index1 == -1 || index2 == -1)
			{
				return;
			}

			if (index2 > index1)
			{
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

		/// <summary>
		/// Uses exact, case-sensitive equality, unlike GetItemIndexByName, which ignores case.
		/// </summary>
		public bool ContainsDisplayName(string DisplayName)
		{
			foreach (TItem item in this)
			{
				if (((IMetadata)item).Metadata.DisplayName == DisplayName)
				{
					return true;
				}
			}

			return false;
		}
		
		public bool ContainsName(string Name)
		{
			foreach (TItem item in this)
			{
				if (item.Name == Name)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// ArrayList.Sort with no comparer relies on each item's IComparable implementation and
		/// throws if the items lack one.
		/// </summary>
		public void Sort()
		{
			this.InnerList.Sort();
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
		}

		#region Removal of all items

		/// <summary>
		/// This method removes all items from the collection one by one.
		/// </summary>
        internal new void Clear()
		{
            // Items are copied out first because removing from the collection while enumerating it
            // would invalidate the enumerator.
            ArrayList arrItems = new ArrayList();

            foreach (TItem item in this)
            {
                arrItems.Add(item); 
            }

            foreach (TItem item in arrItems)
            {
                this.Remove(item);
            }
		}

		#endregion

		/// <summary>
		/// Returns the first index whose Name matches ignoring case, so "Folder1" finds "FOLDER1".
		/// Returns -1 when nothing matches.
		/// </summary>
		protected override int GetItemIndexByName(string systemName)
		{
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
