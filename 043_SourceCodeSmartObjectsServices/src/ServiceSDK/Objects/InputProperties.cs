using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SourceCode.SmartObjects.Services.ServiceSDK.Resources;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
	/// <summary>
	/// Custom input properties class for .NET serialisation
	/// </summary>
	[Serializable]
	[XmlRoot("input")]
	public class InputProperties : IEnumerable<string>, IXmlSerializable
	{
		#region Fileds

		private Method _parent;

		private List<string> _input;

		#endregion

		#region Construction

		/// <summary>
		/// Parameterless constructor required for .NET serialisation
		/// </summary>
		public InputProperties()
			: this(new List<string>())
		{
		}

		private readonly object _createLock = new Object();

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="input">Mother input list to use for initialisation</param>
		public InputProperties(List<string> input)
		{
			// A list passed in is used directly, not copied, so later changes by the caller show
			// up here.
			_input = input ?? new List<string>();
		}

		/// <summary>Copy Constructor</summary>
		/// <param name="progenitor">Instance from which to copy</param>
		/// <param name="parent">Clones parent</param>
		protected InputProperties(InputProperties progenitor, Method parent)
		{
			if (progenitor == null)
				throw new ArgumentNullException("progenitor");

			this._parent = parent;
			// When the source list is null, the clone's list also stays null until Add or Merge
			// creates it.
			if (progenitor._input != null)
				this._input = new List<string>(progenitor._input);
		}

		#endregion

		#region Public Properties

		public Method Parent
		{
			get { return this._parent; }
			set { this._parent = value; }
		}

		/// <summary>
		/// Number of items the internal input list can hold before resizing.
		/// </summary>
		public int Capacity
		{
			get { return this._input.Capacity; }
		}

		/// <summary>
		/// Number of properties in the internal input list.
		/// </summary>
		public int Count
		{
			get { return this._input.Count; }
		}

		/// <summary>
		/// Property get/set according to Name token passed to indexer
		/// </summary>
		public string this[int index]
		{
			get { return this._input[index]; }
			set { this._input[index] = value; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Add input
		/// </summary>
		/// <param name="input">Input property name</param>
		public void Add(string input)
		{
			// Only Add and Merge take the lock. Reads, Insert, Remove and Clear do not.
			lock (_createLock)
			{
				if (_input == null)
					_input = new List<string>();
				// The duplicate check uses List.Contains, which compares names exactly and is
				// case-sensitive. The builder's dictionary, by contrast, ignores case.
				if (input != null && !this.Contains(input))
					this._input.Add(input);
			}
		}

		/// <summary>
		/// Add input from the Property class
		/// </summary>
		/// <param name="property">Property value to add</param>
		public void Add(Property property)
		{
			if (property != null)
				this.Add(property.Name);
		}

		/// <summary>
		/// Merge to Input list
		/// </summary>
		/// <param name="source">Source to merge from</param>
		public void Merge(InputProperties source)
		{
			if (source == null)
				return;

			lock (_createLock)
			{
				if (_input == null)
					_input = new List<string>();
				// Merge is an extension method defined elsewhere. Passing null as the second
				// argument relies on how it handles that value.
				_input.Merge(source._input, null);
			}
		}

		/// <summary>
		/// Check whether an input abject exists in the internal list
		/// </summary>
		/// <param name="obj">Object to compare to</param>
		/// <returns>True if already exists</returns>
		public bool Contains(Property obj)
		{
			return this.Contains(obj.Name);
		}

		/// <summary>
		/// Check whether an input abject exists in the internal list
		/// </summary>
		/// <param name="name">Object name to compare to</param>
		/// <returns>True if already exists</returns>
		public bool Contains(string name)
		{
			return this._input.Contains(name);
		}

		/// <summary>
		/// Remove all elements from the internal list.
		/// </summary>
		public void Clear()
		{
			this._input.Clear();
		}

		/// <summary>
		/// Locates the specified input item in the internal input list.
		/// </summary>
		/// <param name="obj">Input Item</param>
		/// <returns>Index</returns>
		public int IndexOf(string obj)
		{
			return this._input.IndexOf(obj);
		}

		/// <summary>
		/// Locates the specified input item in the internal input list.
		/// </summary>
		/// <param name="obj">Input Item</param>
		/// <param name="startindex">Index to start search from</param>
		/// <returns>Index</returns>
		public int IndexOf(string obj, int startindex)
		{
			return this._input.IndexOf(obj, startindex);
		}

		/// <summary>
		/// Locates the specified input item in the internal input list.
		/// </summary>
		/// <param name="obj">Input Item</param>
		/// <param name="startindex">Index to start search from</param>
		/// <param name="endindex">Index to end search from</param>
		/// <returns>Index</returns>
		public int IndexOf(string obj, int startindex, int endindex)
		{
			// List.IndexOf takes a count as its third argument, so endindex here means a count of
			// elements, not an end index.
			return this._input.IndexOf(obj, startindex, endindex);
		}

		/// <summary>
		/// Locates the specified input item in the internal input list.
		/// </summary>
		/// <param name="obj">Input Item</param>
		/// <returns>Index</returns>
		public int IndexOf(Property obj)
		{
			return this.IndexOf(obj.Name);
		}

		/// <summary>
		/// Locates the specified input item in the internal input list.
		/// </summary>
		/// <param name="obj">Input Item</param>
		/// <param name="startindex">Index to start search from</param>
		/// <returns>Index</returns>
		public int IndexOf(Property obj, int startindex)
		{
			return this.IndexOf(obj.Name, startindex);
		}

		/// <summary>
		/// Locates the specified input item in the internal input list.
		/// </summary>
		/// <param name="obj">Input Item</param>
		/// <param name="startindex">Index to start search from</param>
		/// <param name="endindex">Index to end search from</param>
		/// <returns>Index</returns>
		public int IndexOf(Property obj, int startindex, int endindex)
		{
			return this.IndexOf(obj.Name, startindex, endindex);
		}

		/// <summary>
		/// Insert an object into the internal input list
		/// </summary>
		/// <param name="index">Index to insert at</param>
		/// <param name="obj">Object to insert</param>
		public void Insert(int index, Property obj)
		{
			this.Insert(index, obj.Name);
		}

		/// <summary>
		/// Insert an object into the internal input list
		/// </summary>
		/// <param name="index">Index to insert at</param>
		/// <param name="obj">Object to insert</param>
		public void Insert(int index, string obj)
		{
			this._input.Insert(index, obj);
		}

		/// <summary>
		/// Remove an object from the internal input list
		/// </summary>
		/// <param name="obj">Object to remove</param>
		public void Remove(Property obj)
		{
			this.Remove(obj.Name);
		}

		/// <summary>
		/// Remove an object from the internal input list
		/// </summary>
		/// <param name="obj">Object to remove</param>
		public void Remove(string obj)
		{
			this._input.Remove(obj);
		}

		/// <summary>Duplicates the current instance.</summary>
		/// <returns>A clone of this instance.</returns>
		internal virtual InputProperties DeepClone(Method parent)
		{
			return new InputProperties(this, parent);
		}

		#endregion

		#region IEnumerable<string> Members

		public IEnumerator<string> GetEnumerator()
		{
			return this._input.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			// The non-generic enumerator runs over a snapshot array. The generic one runs over the
			// live list and fails if the list changes during enumeration.
			return this._input.ToArray().GetEnumerator();
		}

		#endregion

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public void ReadXml(XmlReader reader)
		{
			// If the current element is not the input element, nothing is read and the reader does
			// not move.
			if (reader.IsStartElement(ServiceLookupResource.Input))
			{
				if (!reader.IsEmptyElement)
				{
					reader.ReadStartElement();

					string name = null;

					while (reader.IsStartElement(ServiceLookupResource.Property))
					{
						if (reader.IsEmptyElement)
						{
							name = reader.GetAttribute(ServiceLookupResource.Name);
							// When there is no Name attribute, the ExtendType attribute is used as
							// the name. If both are missing, the null name is ignored by Add.
							name = name == null ? reader.GetAttribute(ServiceLookupResource.ExtendType) : name;
							reader.Skip();
						}
						else
						{
							name = reader.GetAttribute(ServiceLookupResource.Name);
							name = name == null ? reader.GetAttribute(ServiceLookupResource.ExtendType) : name;
							// A non-empty property element is expected to hold no child content,
							// since ReadEndElement follows straight after.
							reader.ReadStartElement();
							reader.ReadEndElement();
						}
						this.Add(name);
					}

					reader.ReadEndElement();
				}
				else
				{
					reader.Skip();
				}
			}
		}

		/// <summary>
		/// Writes only the child property elements. The input wrapper element is expected to come
		/// from the caller or the serialiser.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			var enumerator = this.GetEnumerator();
			while (enumerator.MoveNext())
			{
				writer.WriteStartElement(ServiceLookupResource.Property);
				writer.WriteAttributeString(ServiceLookupResource.Name, enumerator.Current);
				writer.WriteEndElement();
			}
		}

		#endregion
	}
}
