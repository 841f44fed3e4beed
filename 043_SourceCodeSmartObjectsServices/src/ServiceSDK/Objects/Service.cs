/*
 * Keeps a string-keyed bag of arbitrary values in a HybridDictionary and round-trips it through
 * XML. Adding a key that already exists overwrites its value and null keys are dropped, so the bag
 * never holds duplicates. On write, each entry becomes a key element. Its content is plain text
 * for a string and nothing for null; any other value gets an object element carrying its type
 * name, its assembly when needed, and either its XML-serialized form or Base64 for byte arrays.
 * ReadXml reverses each of these forms.
 */
namespace SourceCode.SmartObjects.Services.ServiceSDK.Objects
{
	#region Imports

	using System;
	using System.Collections;
	using System.Collections.Specialized;
	using System.Reflection;
	using System.Xml;
	using System.Xml.Schema;
	using System.Xml.Serialization;
	using SourceCode.SmartObjects.Services.ServiceSDK.Resources;

	#endregion

	[Serializable]
	[XmlRoot("service")]
	public class Service : MarshalByRefObject, IEnumerable, IXmlSerializable
	{
		private HybridDictionary _dictionary;

		public Service() : this(new HybridDictionary()) { }

		/// <summary>
		/// The given dictionary is used as is, not copied, so later changes made through either
		/// reference show in both.
		/// </summary>
		public Service( HybridDictionary authentication ) {
			this._dictionary = authentication != null ? authentication : new HybridDictionary();
		}

		/// <summary>
		/// Entries are copied one by one into a new dictionary, but the values themselves are the
		/// same objects as in the progenitor.
		/// </summary>
		protected Service(Service progenitor) {
			if (progenitor == null) {
				throw new ArgumentNullException("progenitor");
			}

			if (progenitor._dictionary != null) {
				this._dictionary = new HybridDictionary();
				foreach (DictionaryEntry item in progenitor._dictionary) {
					this._dictionary.Add(item.Key, item.Value);
				}
			}
		}

		/// <summary>
		/// Gets the number of contained items.
		/// </summary>
		public int Count {
			get {
				return this._dictionary.Count;
			}
		}

		public object this[string key] {
			get {
				return this._dictionary[key];
			}
			set {
				// Gives the same outcome as Add: an existing key is overwritten and a new key is
				// appended.
				if (this._dictionary.Contains(key)) {
					this._dictionary[key] = value;
				}
				else {
					this.Add(key, value);
				}
			}
		}

		/// <summary>
		/// A null key returns without any change instead of reaching HybridDictionary.Add, which
		/// would throw.
		/// </summary>
		public void Add(string key, object value) {
			if (this._dictionary == null) {
				this._dictionary = new HybridDictionary();
			}

			if (key != null)
			{
				if (this._dictionary.Contains(key)) {
					this._dictionary[key] = value;
				}
				else
				{
					this._dictionary.Add(key, value);
				}
			}
		}

		/// <summary>
		/// Replaces rather than combines: every current entry is cleared, then every entry of
		/// service is copied in, so keys only this bag had are lost. The self check matters because
		/// clearing first would otherwise empty both sides.
		/// </summary>
		public void Merge(Service service)
		{
			if (object.ReferenceEquals(service, this)) {
				return;
			}
			this._dictionary.Clear();
			foreach (object key in service._dictionary.Keys)
			{
				object value = service._dictionary[key];
				this._dictionary.Add(key, value);
			}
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

		internal virtual Service DeepClone() {
			return new Service(this);
		}

		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		public void ReadXml(XmlReader reader) {
			if (reader.IsStartElement(ServiceLookupResource.Service)) {

				if (!reader.IsEmptyElement) {
					reader.ReadStartElement(ServiceLookupResource.Service);

					// Each key element becomes one entry, and the loop stops at the first sibling
					// that is not a key element.
					while (reader.IsStartElement(ServiceLookupResource.Key)) {
						string name = reader.GetAttribute(ServiceLookupResource.Name);

						if (!reader.IsEmptyElement) {
							reader.ReadStartElement(ServiceLookupResource.Key);

							object source = null;

							if (reader.IsStartElement(ServiceLookupResource.Object)) {

								if (!reader.IsEmptyElement) {
									string assemblyQualifiedName = reader.GetAttribute(ServiceLookupResource.Type);
									string assemblyName = reader.GetAttribute(ServiceLookupResource.Assembly);
									reader.ReadStartElement();

									// With no assembly attribute, the name goes to Type.GetType,
									// which for a name that is not assembly-qualified searches
									// only the executing assembly and the core library. Those are
									// the same types WriteXml writes without an assembly.
									Type type = assemblyName != null ? Assembly.Load(assemblyName).GetType(assemblyQualifiedName) : Type.GetType(assemblyQualifiedName);
									// Byte arrays were written as Base64 text, so they are decoded
									// directly rather than passed through a serializer.
									if (type != typeof(byte[])) {
										source = SerializerCache.Instance.GetSerializer(type.TypeHandle).Deserialize(reader);
									}
									else {
										source = Convert.FromBase64String(reader.ReadString());
									}

									reader.ReadEndElement();
								}
								else {
									reader.Skip();
								}

								reader.ReadEndElement();
							}
							else if (!reader.IsStartElement()) {
								source = reader.ReadString();
								reader.ReadEndElement();
							}
							else {
								source = reader.ReadOuterXml();
								reader.ReadEndElement();
							}

							this.Add(name, source);
						}
						else {
							// An empty key element stands for a null value, which matches what
							// WriteXml emits for null.
							this.Add(name, null);
							reader.Skip();
						}
					}

					reader.ReadEndElement();
				}
				else {
					reader.Skip();
				}
			}
		}

		public void WriteXml(XmlWriter writer) {
			foreach (DictionaryEntry entry in this) {
				writer.WriteStartElement(ServiceLookupResource.Key);
				// Keys must be strings, because this cast throws InvalidCastException for any
				// other key type.
				writer.WriteAttributeString(ServiceLookupResource.Name, (string)entry.Key);

				if (entry.Value is string) {

					// Normal
					writer.WriteString((string)entry.Value);
				}
				else if (entry.Value != null) {
					writer.WriteStartElement(ServiceLookupResource.Object);

					Type type = entry.Value.GetType();
					// Only FullName is written here; the assembly attribute below is what lets
					// ReadXml find types outside the core library and this SDK.
					writer.WriteAttributeString(ServiceLookupResource.Type, type.FullName);

					// Types from the core library and from this SDK assembly are available server side, so their assembly is not written.
					string assemblyName = type.Assembly.FullName;
					if (assemblyName != typeof(string).Assembly.FullName && assemblyName != typeof(ServiceAssemblyBase).Assembly.FullName) {
						writer.WriteAttributeString(ServiceLookupResource.Assembly, type.Assembly.FullName);
					}

					if (type != typeof(byte[])) {
						SerializerCache.Instance.GetSerializer(type.TypeHandle).Serialize(writer, entry.Value);
					}
					else {
						writer.WriteString(Convert.ToBase64String((byte[])entry.Value));
					}

					writer.WriteEndElement();
				}

				writer.WriteEndElement();
			}
		}

		#endregion

		#region IEnumerable Members

		public IEnumerator GetEnumerator() {
			return this._dictionary.GetEnumerator();
		}

		#endregion
	}
}
