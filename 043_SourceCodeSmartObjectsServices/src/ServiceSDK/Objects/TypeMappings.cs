/*
 * Maps lowercase type names to SoType values in a HybridDictionary and serializes each pair as a
 * typemapping element with name and sotype attributes. Lookups by Type use the lowered Type.Name,
 * so typeof(Int32) is stored under "int32". Types with the same short name in different namespaces
 * therefore share one entry. The SoType indexer goes the other way, scanning every entry to list
 * the names mapped to one SoType.
 */
namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
	#region Imports

	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Xml;
	using System.Xml.Schema;
	using System.Xml.Serialization;
	using SourceCode.SmartObjects.Services.ServiceSDK.Resources;
	using SourceCode.SmartObjects.Services.ServiceSDK.Types;

	#endregion

	[XmlRoot("typemappings")]
	public class TypeMappings : IXmlSerializable {
		protected HybridDictionary _dictionary;

		public TypeMappings() : this(new HybridDictionary()) {
		}

		public TypeMappings(HybridDictionary mappings) {
			this._dictionary = mappings ?? new HybridDictionary();
		}

		/// <summary>
		/// Gets the number of contained items.
		/// </summary>
		public int Count {
			get {
				return this._dictionary.Count;
			}
		}
		/// <summary>
		/// Performs a linear scan over all entries and returns an empty list, not null, when no
		/// name maps to type.
		/// </summary>
		public List<string> this[SoType type] {
			get {
				List<string> values = new List<string>();

				IDictionaryEnumerator enumerator = (IDictionaryEnumerator) this.GetEnumerator();
				while (enumerator.MoveNext()) {
					if ((SoType) enumerator.Value == type) {
						values.Add((string) enumerator.Key);
					}
				}

				return values;
			}
			// Adds or overwrites each name in value; names mapped to type before but absent from
			// value keep their mapping.
			set {
				foreach (string item in value) {
					this.Add(item, type);
				}
			}
		}

		/// <summary>
		/// The key is lowered the same way as in Add(Type), so typeof(String) reads the "string"
		/// entry. A missing entry gives null, and the unboxing cast then throws.
		/// </summary>
		public SoType this[Type key] {
			get {
				// Get value, value needs to be downcast.
				return (SoType) this._dictionary[key.Name.ToLowerInvariant()];
			}
			set {
				this[key.Name.ToLowerInvariant()] = value;
			}
		}

		/// <summary>
		/// The string key is used exactly as given, so with the default case-sensitive dictionary,
		/// "String" does not find "string".
		/// </summary>
		public SoType this[string key] {
			// Get value, value needs to be downcast.
			get {
				return (SoType)this._dictionary[key];
			}
			set {
				if (this._dictionary.Contains(key)) {
					this._dictionary[key] = value;
				}
				else {
					this.Add(key, value);
				}
			}
		}

		public void Add(string key, SoType value) {
			if (this._dictionary == null) {
				this._dictionary = new HybridDictionary();
			}

			// A null key is ignored rather than passed to HybridDictionary, which would throw.
			if (key != null)
			{
				if (this._dictionary.Contains(key)) {
					this._dictionary[key] = value;
				}
				else {
					this._dictionary.Add(key, value);
				}
			}
		}

		public void Add(Type key, SoType value) {
			this.Add(key.Name.ToLowerInvariant(), value);
		}

		public bool Contains(object obj) {
			return this._dictionary.Contains(obj);
		}

		public void Clear() {
			this._dictionary.Clear();
		}

		public void Remove(object obj) {
			this._dictionary.Remove(obj);
		}

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public void ReadXml(XmlReader reader) {
			if (reader.IsStartElement(ServiceLookupResource.TypeMappings)) {
				if (!reader.IsEmptyElement) {
					reader.ReadStartElement(ServiceLookupResource.TypeMappings);

					while (reader.IsStartElement(ServiceLookupResource.TypeMapping)) {
						string name = reader.GetAttribute(ServiceLookupResource.Name);
						// Enum.Parse ignores case, so it can read the lowercased names WriteXml
						// writes. A repeated name overwrites the earlier mapping.
						this.Add(name, (SoType)Enum.Parse(typeof(SoType), reader.GetAttribute(ServiceLookupResource.SOType), true));
						// The mapping is attribute-only, so Skip moves the reader past the whole
						// element to the next sibling.
						reader.Skip();
					}

					reader.ReadEndElement();
				}
				else {
					reader.Skip();
				}
			}
		}

		public void WriteXml(XmlWriter writer) {
			IDictionaryEnumerator enumerator = (IDictionaryEnumerator)this.GetEnumerator();
			while (enumerator.MoveNext()) {
				writer.WriteStartElement(ServiceLookupResource.TypeMapping);
				writer.WriteAttributeString(ServiceLookupResource.Name, (string)enumerator.Key);

				writer.WriteAttributeString(ServiceLookupResource.SOType,
					Enum.GetName(typeof(SoType), (SoType)enumerator.Value).ToLowerInvariant());

				writer.WriteEndElement();
			}
		}

		#endregion

		public IEnumerator GetEnumerator() {
			return this._dictionary.GetEnumerator();
		}
	}
}
