using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security;

namespace SourceCode.WebDesigner.Designer.ObjectModel
{
	/// <summary>
	/// Dictionary wrapper that raises KeyValueChanged when an entry is added, changed or removed,
	/// and that MVCBaseObject serializes as a "dictionary" property value. It is also the property
	/// bag of every MVCBaseObject.
	/// </summary>
	public class EventedDictionary<TKey, TValue> : ISerializableEventedDictionary, IParentedObject, IContainerObject, IEnumerable<KeyValuePair<TKey, TValue>>
	{
		Dictionary<TKey, TValue> _dictionary;
		MVCBaseObject _parent;
		string _propertyName;

		public event EventHandler<EventedDictionaryKeyValueChangedEventArgs<TKey, TValue>> KeyValueChanged;

		public EventedDictionary()
		{
			_dictionary = new Dictionary<TKey, TValue>();
		}

		public MVCBaseObject Parent
		{
			get { return _parent; }
			set
			{
				// As with EventedList, the first parent sticks.
				if (_parent == null)
					_parent = value;
			}
		}

		public string PropertyName
		{
			get { return _propertyName; }
			set { _propertyName = value; }
		}

		public int Count
		{
			get { return _dictionary.Count; }
		}

		public TValue this[TKey key]
		{
			get { return _dictionary[key]; }
			set
			{
				TValue old;
				bool existed = _dictionary.TryGetValue(key, out old);
				_dictionary[key] = value;
				if (!existed || !Equals(old, value))
					OnKeyValueChanged(key, value);
			}
		}

		public void Add(TKey key, TValue value)
		{
			_dictionary.Add(key, value);
			OnKeyValueChanged(key, value);
		}

		public bool ContainsKey(TKey key)
		{
			return _dictionary.ContainsKey(key);
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			return _dictionary.TryGetValue(key, out value);
		}

		public bool Remove(TKey key)
		{
			bool removed = _dictionary.Remove(key);
			if (removed)
				OnKeyValueChanged(key, default(TValue));
			return removed;
		}

		public void Clear()
		{
			// Each key goes through Remove, so a listener hears of every entry that goes.
			foreach (TKey key in new List<TKey>(_dictionary.Keys))
				Remove(key);
		}

		public Dictionary<TKey, TValue>.Enumerator GetEnumerator()
		{
			return _dictionary.GetEnumerator();
		}

		void OnKeyValueChanged(TKey key, TValue value)
		{
			if (KeyValueChanged != null)
				KeyValueChanged(this, new EventedDictionaryKeyValueChangedEventArgs<TKey, TValue>(key, value));
		}

		#region ISerializableEventedDictionary Members

		public Type KeyType
		{
			get { return typeof(TKey); }
		}

		public Type ValueType
		{
			get { return typeof(TValue); }
		}

		/// <summary>
		/// Writes one entry element a key. An MVCBaseObject value is written as its own object
		/// XML with its type, any other value as text.
		/// </summary>
		public string Serialize()
		{
			System.Text.StringBuilder result = new System.Text.StringBuilder();

			result.Append("<eventedDictionary>");

			foreach (KeyValuePair<TKey, TValue> pair in _dictionary)
			{
				string key = SecurityElement.Escape(Convert.ToString(pair.Key, CultureInfo.InvariantCulture));
				if (pair.Value is MVCBaseObject)
					result.Append("<entry key=\"" + key + "\" type=\"" + pair.Value.GetType().FullName + "\">" + (pair.Value as MVCBaseObject).Serialize() + "</entry>");
				else
					result.Append("<entry key=\"" + key + "\">" + SecurityElement.Escape(Convert.ToString(pair.Value, CultureInfo.InvariantCulture)) + "</entry>");
			}

			result.Append("</eventedDictionary>");

			return result.ToString();
		}

		/// <summary>
		/// Reads what Serialize writes, leaving the reader on the dictionary's end tag as
		/// EventedList.LoadFromXML does. Entries are stored directly and raise no events.
		/// </summary>
		public void LoadFromXML(System.Xml.XmlReader reader)
		{
			_dictionary.Clear();

			reader.Read();
			while (reader.Read())
			{
				if (reader.Name != "entry")
					break;

				reader.MoveToFirstAttribute();
				TKey key = (TKey)Convert.ChangeType(reader.Value, typeof(TKey), CultureInfo.InvariantCulture);

				if (reader.MoveToNextAttribute())
				{
					// An object entry must name an MVCBaseObject that is also a TValue.
					Type entryType = Type.GetType(reader.Value);
					if (entryType == null || !typeof(TValue).IsAssignableFrom(entryType) || !typeof(MVCBaseObject).IsAssignableFrom(entryType))
						throw new InvalidOperationException("An EventedDictionary can only load entries that are of type " + typeof(TValue).FullName + " and derive from MVCBaseObject.");

					MVCBaseObject value = (MVCBaseObject)Activator.CreateInstance(entryType);
					_dictionary.Add(key, (TValue)(object)value);
					value.Parent = Parent;
					value.LoadFromXML(reader);
					reader.Read();
				}
				else
				{
					string text = string.Empty;
					reader.Read();
					if (reader.NodeType == System.Xml.XmlNodeType.Text)
					{
						text = reader.Value;
						reader.Read();
					}
					_dictionary.Add(key, (TValue)Convert.ChangeType(text, typeof(TValue), CultureInfo.InvariantCulture));
				}
			}
		}

		public void Dispose()
		{
			foreach (TValue value in _dictionary.Values)
				if (value is MVCBaseObject)
					(value as MVCBaseObject).Dispose();

			_dictionary.Clear();
		}

		#endregion

		#region IEnumerable Members

		IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator()
		{
			return _dictionary.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return _dictionary.GetEnumerator();
		}

		#endregion
	}
}
