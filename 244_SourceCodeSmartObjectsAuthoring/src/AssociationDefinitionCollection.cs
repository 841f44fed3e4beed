using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;

using SourceCode.Framework;

namespace SourceCode.SmartObjects.Authoring
{
	/// <summary>
	/// Collection containing instances of <see cref="AssociationDefinition"/>
	/// </summary> 
	public class AssociationDefinitionCollection : ReadOnlyPersistableObjectCollectionBaseXmlTextSerializable<PersistableContainerObjectXmlTextSerializable, AssociationDefinition>
	{
		/// <summary>
		/// Holds every association, including those marked for deletion, so that deletions are also
		/// written out; the base list holds only live ones.
		/// </summary>
		private AllAssociations _allAssociations;

		internal AssociationDefinitionCollection(PersistableContainerObjectXmlTextSerializable smartObjectDefinition)
			: base(smartObjectDefinition)
		{
			_allAssociations = new AllAssociations();
		}

		internal AllAssociations AllAssociations
		{
			get
			{
				return _allAssociations;
			}
		}

		/// <summary>
		/// Inserts a <see cref="AssociationDefinition"/> at the specified index
		/// </summary>
		public new void Insert(int index, AssociationDefinition item)
		{
			// Re-inserting an item clears its delete mark.
			item.Delete = false;

			base.Insert(index, item);

			if (!_allAssociations.Contains(item))
			{
				// New entries go one place before the last, not at the end; with an empty list
				// they go first.
				_allAssociations.Insert(Math.Max(0, _allAssociations.Count - 1), item);
			}
		}

		/// <summary>
		/// Removes a item from the <see cref="AssociationDefinitionCollection"/>
		/// </summary> 
		public void RemoveAt(int index)
		{
			// Items removed by index are only marked for deletion here and are not added to
			// AllAssociations.
			this[index].Delete = true;
			base.RemoveAt(index);
		}

		public new void Add(AssociationDefinition associationDefinition)
		{
			associationDefinition.Delete = false;
			this.AllAssociations.Add(associationDefinition);
			base.Add(associationDefinition);
		}

		/// <summary>
		/// Removed items stay in AllAssociations with Delete set, so they are still saved.
		/// </summary>
		public new void Remove(AssociationDefinition associationDefinition)
		{
			if (!this.AllAssociations.Contains(associationDefinition))
			{
				this.AllAssociations.Add(associationDefinition);
			}
			associationDefinition.Delete = true;
			base.Remove(associationDefinition);
		}

		/// <summary>
		/// Get the collection index corresponding to a specified system name
		/// </summary>
		/// <param name="systemName">
		/// System name for the object
		/// </param>
		/// <returns>
		/// Returns the items collection index, or -1 if no match
		/// </returns>
		public int FindItemIndexByName(System.String systemName)
		{
			for (int i = 0; i < Count; i++)
			{
				if (string.Compare(this[i].Name, systemName, StringComparison.CurrentCultureIgnoreCase) == 0)
				{
					return i;
				}
			}

			return -1;
		}

		#region IXmlTextSerialization Members
		/// <summary>
		/// Writes every association, deleted ones included, not just the visible list.
		/// </summary>
		public override void WriteXml(XmlTextWriter writer)
		{
			// collecting all associations
			_allAssociations.WriteXml(writer);
		}

		/// <summary>
		/// Loads all associations, then shows only those not marked deleted. The visible list is
		/// not cleared first, so reading twice adds items again.
		/// </summary>
		public override void ReadXml(XmlTextReader reader)
		{
			_allAssociations.ReadXml(reader);
			foreach (AssociationDefinition assocDef in _allAssociations)
			{
				if (!assocDef.Delete)
				{
					base.Add(assocDef);
				}
			}
		}
		#endregion

		#region IEnumerable Members

		public override IEnumerator GetEnumerator()
		{
			return base.GetEnumerator();
		}

		#endregion

		#region overrides

		public override int Count
		{
			get
			{
				return base.Count;
			}
		}

		public override bool Contains(AssociationDefinition item)
		{
			return base.Contains(item);
		}

		public override int IndexOf(AssociationDefinition item)
		{
			return base.IndexOf(item);
		}

		public override int IndexOf(AssociationDefinition item, int startIndex, int count)
		{
			return base.IndexOf(item, startIndex, count);
		}

		public override AssociationDefinition this[int index]
		{
			get
			{
				return base[index];
			}
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override int IndexOf(AssociationDefinition item, int startIndex)
		{
			return base.IndexOf(item, startIndex);
		}

		/// <summary>
		/// Generates the XML for all associations
		/// </summary>
		public string ToXml()
		{
			return this.AllAssociations.ToXml();
		}

		/// <summary>
		/// Sets the AssociationDefinitionCollection based on XML
		/// </summary>
		public void FromXml(string strXml)
		{
			this.AllAssociations.FromXml(strXml);
		}
		#endregion
		#region Dispose

		/// <summary>
		/// Disposes every association, including deleted ones that the base list no longer holds.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// dispose of AllAssociations
				foreach (AssociationDefinition assocDef in this.AllAssociations)
				{
					if (assocDef != null)
						assocDef.Dispose();
				}
				this.AllAssociations.Clear();
			}
			_allAssociations = null;

			base.Dispose(disposing);
		}

		#endregion
	}

	/// <summary>
	/// Stores all Associations
	/// including those marked for deletion
	/// </summary>
	internal class AllAssociations : IXmlTextSerialization, IList<AssociationDefinition>
	{
		private List<AssociationDefinition> _associations;

		internal AllAssociations()
		{
			_associations = new List<AssociationDefinition>();
		}

		#region IXmlTextSerialization Members
		/// <summary>
		/// Read from an xml file
		/// </summary>
		/// <param name="reader">XmlTextReader</param>
		public void ReadXml(XmlTextReader reader)
		{
			ReadCollection("associations", "association", reader);
		}

		private void ReadCollection(string colName, string itemName, XmlTextReader reader)
		{
			if (!reader.IsStartElement(colName))
			{
				return;
			}

			if (reader.IsEmptyElement)
			{
				reader.Skip();
				return;
			}

			//Read past the start element <associations>
			reader.ReadStartElement();

			//If we have an empty <associations/> element go no further
			if (reader.IsEmptyElement && reader.AttributeCount <= 0)
			{
				reader.Skip();
				reader.ReadEndElement();
				return;
			}

			while (reader.IsStartElement(itemName))
			{
				//Save our start position, so we can check if we are inside
				// a dead-loop in the loader.
				// If we don't move by the end of this run it means we might
				// be stuck on something.
				int eleInitLinePos = reader.LinePosition;
				int eleInitLineNum = reader.LineNumber;

				AssociationDefinition assoc = new AssociationDefinition();
				// The item is added before it is read, so an item whose read fails stays in the
				// list.
				this.Add(assoc);
				assoc.ReadXml(reader);

				if (eleInitLinePos == reader.LinePosition && eleInitLineNum == reader.LineNumber)
				{
					throw new Exception(string.Format("Error intenal loop: {0}", "Associations"));
				}
			}

			//We close the <associations>.
			reader.ReadEndElement();
		}

		/// <summary>
		/// Write to an xml file
		/// </summary>
		public void WriteXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("associations");

			foreach (AssociationDefinition assoc in _associations)
			{
				assoc.WriteXml(writer);
			}

			writer.WriteEndElement();
		}
		#endregion

		/// <summary>
		/// Generates the XML for all associations,
		/// including those marked for deletion
		/// </summary>
		public string ToXml()
		{
			return XMLHelper.ToXml(this);
		}

		/// <summary>
		/// Sets the AllAssociations based on XML,
		/// including those marked for deletion
		/// </summary>
		public void FromXml(string strXml)
		{
			XMLHelper.FromXml(this, strXml);
		}

		#region IEnumerable Members

		public System.Collections.IEnumerator GetEnumerator()
		{
			return _associations.GetEnumerator();
		}

		#endregion

		#region IList<AssociationDefinition> Members

		/// <summary>
		/// Determines the index of a specific item in the <see cref="System.Collections.Generic.IList<AssociationDefinition>"/>
		/// </summary>
		/// <param name="item">The object to locate in the <see cref="System.Collections.Generic.IList<AssociationDefinition>"/>.</param>
		/// <returns>The index of <paramref name="item"/> if found in the list; otherwise, -1.</returns>
		public int IndexOf(AssociationDefinition item)
		{
			return _associations.IndexOf(item);
		}

		/// <summary>
		/// Inserts an item to the <see cref="System.Collections.Generic.IList<AssociationDefinition>"/> at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index at which <paramref name="item"/> should be inserted.</param>
		/// <param name="item">The object to insert into the <see cref="System.Collections.Generic.IList<AssociationDefinition>"/>.</param>
		public void Insert(int index, AssociationDefinition item)
		{
			_associations.Insert(index, item);
		}

		/// <summary>
		/// Gets the <see name="AssociationDefinition"/> for the specified index
		/// </summary>
		/// <param name="index"></param>
		public AssociationDefinition this[int index]
		{
			get
			{
				return _associations[index];
			}
			set
			{
				_associations[index] = value;
			}
		}

		/// <summary>
		/// Add a new association definition to the end of the collection
		/// </summary>
		/// <param name="item"></param>
		public void Add(AssociationDefinition item)
		{
			_associations.Add(item);
		}

		/// <summary>
		/// Determines whether the <see cref="System.Collections.Generic.IList<AssociationDefinition>"/> contains a specific value.
		/// </summary>
		/// <param name="item">The object to locate in the <see cref="System.Collections.Generic.IList<AssociationDefinition>"/>.</param>
		/// <returns>
		/// true if <paramref name="item"/> is found in the <see cref="System.Collections.Generic.IList<AssociationDefinition>"/>; otherwise, false.
		/// </returns>
		public bool Contains(AssociationDefinition item)
		{
			return _associations.Contains(item);
		}

		/// <summary>
		/// Copies the elements of the <see cref="System.Collections.Generic.IList<AssociationDefinition>"/> to an <see cref="T:System.Array"></see>, starting at a particular <see cref="T:System.Array"></see> index.
		/// </summary>
		/// <param name="array">The one-dimensional <see cref="T:System.Array"></see> that is the destination of the elements copied from <see cref="T:System.Collections.Generic.ICollection`1"></see>. The <see cref="T:System.Array"></see> must have zero-based indexing.</param>
		/// <param name="arrayIndex">The zero-based index in <paramref name="array"/> at which copying begins.</param>
		/// <exception cref="T:System.ArgumentNullException">
		/// 	<paramref name="array"/> is null. </exception><exception cref="T:System.ArgumentOutOfRangeException"><paramref name="array"/> is multidimensional.</exception>
		///
		///     <exception cref="T:System.ArgumentOutOfRangeException">
		/// 	<paramref name="arrayIndex"/> is less than 0.</exception>
		///
		///     <exception cref="T:System.ArgumentException">
		/// 	<paramref name="arrayIndex"/> is equal to or greater than the length of <paramref name="array"/>.-or-The number of elements in the source <see cref="T:System.Collections.Generic.ICollection`1"></see> is greater than the available space from arrayIndex to the end of the destination array.-or-Type <paramref name="T"/> cannot be cast automatically to the type of the destination <paramref name="array"/>.</exception>
		public void CopyTo(AssociationDefinition[] array, int arrayIndex)
		{
			_associations.CopyTo(array, arrayIndex);
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="System.Collections.Generic.IList<AssociationDefinition>"/> is read-only.
		/// </summary>
		/// <returns>true if the <see cref="System.Collections.Generic.IList<AssociationDefinition>"/> is read-only; otherwise, false.</returns>
		public bool IsReadOnly
		{
			get { return false; }
		}

		/// <summary>
		/// Removes the first occurrence of a specific object from the <see cref="System.Collections.Generic.IList<AssociationDefinition>"/>.
		/// </summary>
		/// <param name="item">The object to remove from the <see cref="System.Collections.Generic.IList<AssociationDefinition>"/>.</param>
		/// <returns>
		/// true if <paramref name="item"/> was successfully removed from the <see cref="System.Collections.Generic.IList<AssociationDefinition>"/>; otherwise, false. This method also returns false if <paramref name="item"/> is not found in the original <see cref="System.Collections.Generic.IList<AssociationDefinition>"/>.
		/// </returns>
		public bool Remove(AssociationDefinition item)
		{
			return _associations.Remove(item);
		}

		/// <summary>
		/// Removes the <see cref="System.Collections.Generic.IList<AssociationDefinition>"/> item at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the item to remove.</param>
		public void RemoveAt(int index)
		{
			_associations.RemoveAt(index);
		}

		/// <summary>
		/// Clears all the <see name="AssociationDefinition"/> in the underlying list.
		/// </summary>
		public void Clear()
		{
			_associations.Clear();
		}

		/// <summary>
		/// Gets the number of elements contained in the <see cref="System.Collections.Generic.ICollection<AssociationDefinition>"/>.
		/// </summary>
		/// <returns>The number of elements contained in the <see cref="System.Collections.Generic.ICollection<AssociationDefinition>"/>.</returns>
		public int Count
		{
			get { return _associations.Count; }
		}

		#endregion

		#region IEnumerable<AssociationDefinition> Members

		IEnumerator<AssociationDefinition> IEnumerable<AssociationDefinition>.GetEnumerator()
		{
			return _associations.GetEnumerator();
		}

		#endregion
	}
}
