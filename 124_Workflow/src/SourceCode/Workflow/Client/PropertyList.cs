using System.Collections;
using System.Collections.Generic;

namespace SourceCode.Workflow.Client
{
	/// <summary>
	/// A list of custom properties of a worklist item. The key is the name of the property and the value is the text value that was stored.
	/// </summary>
	public class PropertyList : IEnumerable
	{
		/// <summary>
		/// Returns an enumerator for the worklist custom property list.
		/// </summary>
		public virtual IEnumerator GetEnumerator()
		{
			// Enumerates key and value pairs in the dictionary's order.
			return m_Properties.GetEnumerator();
		}

		/// <summary>
		/// Retrieves a property value given the specified key. 
		/// </summary>
		public virtual string this[string index]
		{
			get
			{
				// Reading a missing key throws from the dictionary rather than returning null.
				return m_Properties[index];
			}
			set
			{
				m_Properties[index] = value;
			}
		}

		/// <summary>
		/// Returns the number of custom properties for this worklist item.
		/// </summary>
		public virtual int Count
		{
			get
			{
				return m_Properties.Count;
			}
		}

		/// <summary>
		/// Returns true if the specified custom property exists in this worklist item.
		/// </summary>
		public virtual bool ContainsKey(string key)
		{
			return m_Properties.ContainsKey(key);
		}

		// Implementation
		internal PropertyList()
		{
			m_Properties = new Dictionary<string, string>();
		}

		internal void Save(Runtime.ArchiveX ar)
		{
			int itemCount;

			// The format is a count followed by that many name and value string pairs.
			itemCount = this.Count;
			ar.AddInt32(itemCount);
			if (itemCount > 0)
			{
				Dictionary<string,string>.Enumerator enumerator;
				KeyValuePair<string, string> item;

				enumerator = m_Properties.GetEnumerator();
				if (enumerator.MoveNext())
				{
					do
					{
						item = enumerator.Current;
                        ar.AddString(item.Key);
                        ar.AddString(item.Value);
					}
					while (enumerator.MoveNext());
				}
			}
		}

		internal void Load(Runtime.ArchiveX ar)
		{
			string name;
			string value;
			int itemCount;

			// Entries are added to any that are already present, so load into a cleared list.
			itemCount = ar.GetInt32();
			if (itemCount > 0)
			{
				for (; itemCount > 0; itemCount--)
				{
					name = ar.GetString();
					value = ar.GetString();
					// A duplicate name in the data throws, since Add does not overwrite.
					m_Properties.Add(name, value);
				}
			}
		}

		internal void Add(string key, string value)
		{
			// Throws if the key already exists; the indexer setter overwrites instead.
			m_Properties.Add(key, value);
		}

		internal void Remove(string key)
		{
			m_Properties.Remove(key);
		}

		internal void Clear()
		{
			m_Properties.Clear();
		}

		private Dictionary<string, string> m_Properties;
	}
}
