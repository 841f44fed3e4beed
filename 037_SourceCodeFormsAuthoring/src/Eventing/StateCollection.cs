using System;
using System.Text;
using System.Xml;
using SourceCode.Forms.Authoring.Properties;

namespace SourceCode.Forms.Authoring.Eventing
{
	/// <summary>
	/// A collection of <see cref="State"/>.
	/// </summary>
	public sealed class StateCollection : BaseCollection<BaseObject, State>
	{
		internal const string STATE_BASE_NAME = "_base";

		internal StateCollection(Form parent): base(parent)
		{
		}

		internal StateCollection(View parent): base(parent)
		{
		}

		internal StateCollection(State parent): base(parent)
		{
		}

		/// <summary>
		/// Adds the specified <see cref="State"/> instance.
		/// </summary>
		/// <param name="name">The <see cref="State"/> name.</param>
		public State Add(string name)
		{
			State state = new State(name);
			base.Add(state);
			return state;
		}

		/// <summary>
		/// Adds the specified <see cref="State"/> instance.
		/// </summary>
		/// <param name="name">The <see cref="State"/> name.</param>
		/// <param name="description">The <see cref="State"/> description.</param>
		public State Add(string name, string description)
		{
			State state = new State(name, description);
			base.Add(state);
			return state;
		}

		/// <summary>
		/// Adds the specified <see cref="State"/> instance.
		/// </summary>
		/// <param name="name">The <see cref="State"/> name.</param>
		/// <param name="displayName">The <see cref="State"/> display name.</param>
		/// <param name="description">The <see cref="State"/> description.</param>
		public State Add(string name, string displayName, string description)
		{
			State state = new State(name, displayName, description);
			base.Add(state);
			return state;
		}

		/// <summary>
		/// Finds the state in the collection by name. Also if the name is empty string it will look for the default state.
		/// </summary>
		/// <param name="stateName">Name of the state.</param>
		/// <returns></returns>
		public State FindState(string stateName)
		{
			State state = null;
			foreach (State s in this)
			{
				// handle the special case when the name is empty string, use the default state
				if (string.IsNullOrEmpty(stateName))
				{
					// With no name given, the first base state is kept as a fallback, but a
					// default state found later replaces it and ends the search.
					if (s.IsBase == true && string.IsNullOrEmpty(stateName) && state == null)
					{
						state = s;
					}
					//otherwise go for the default state
					if (s.IsDefault == true && string.IsNullOrEmpty(stateName))
					{
						state = s;
						break;
					}
			    }
				else
				{
					//if the name is same as the state name, we found it
					if (string.IsNullOrEmpty(s.Name) == false && s.Name.Equals(stateName, StringComparison.OrdinalIgnoreCase))
					{
						state = s;
						break;
					}

					//if name is _base, find the base state
					if ((string.IsNullOrEmpty(stateName) == false) && (stateName.Equals(StateCollection.STATE_BASE_NAME, StringComparison.OrdinalIgnoreCase)) && (s.IsBase))
					{
						state = s;
						break;
					}
				}

				// Nested states are searched while nothing is found or only the base fallback is
				// held, so a nested default can win over a top-level base state. The first nested
				// match ends the search.
				if (state == null || (state.IsBase && !state.IsDefault))
				{
					if (s.States.Count > 0)
					{
						State nestedState = s.States.FindState(stateName);
						if (nestedState != null)
						{
							state = nestedState;
							break;
						}
					}
				}

			}

			return state;
		}

		#region XML Serialization

		internal void ReadXml(XmlReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			// Existing states are dropped before reading, so the result holds only what the XML
			// contains.
			this.Clear();
			bool isEmpty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (isEmpty)
			{
				return;
			}

			// Each State element is read fully by State.ReadXml, which leaves the reader on the
			// next sibling; other elements are skipped so the loop always moves forward.
			while (reader.NodeType != XmlNodeType.EndElement)
			{
				// handle State
				if (reader.Name.Equals("State"))
				{
					State state = new State();
					state.ReadXml(reader);
					this.Add(state);
				}
				else
				{
					reader.Skip();
				}
			}
			reader.ReadEndElement();
		}

		internal string ToXml()
		{
			StringBuilder result = new StringBuilder();
			using (XmlWriter writer = XmlHelper.CreateXmlWriter(result))
			{
				writer.WriteStartElement("States");
				this.WriteXml(writer);
				writer.WriteEndElement();
			}

			return result.ToString();

		}

		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			foreach (State state in this)
			{
				writer.WriteStartElement("State");
				state.WriteXml(writer);
				writer.WriteEndElement();
			}
		}

		#endregion

		/// <summary>
		/// Gets the item index by it's name.
		/// </summary>
		/// <param name="name">The item name.</param>
		/// <returns></returns>
		protected override int GetItemIndexByName(string name)
		{
			for (int i = 0; i < this.Count; i++)
			{
				// A null or empty name matches the first state that has no name, which is normally
				// the base state.
				if ((string.IsNullOrEmpty(name) && string.IsNullOrEmpty(this[i].Name)) ||
					(!string.IsNullOrEmpty(this[i].Name) && this[i].Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Gets or sets the <see cref="State"/> with the specified name.
		/// </summary>
		/// <value></value>
		public override State this[string name]
		{
			get
			{
				int index = this.GetItemIndexByName(name);
				if (index == -1)
				{
					return null;
				}
				// The integer indexer is used here; a missing name gives null instead of an
				// exception.
				return this[index];
			}
			set
			{
				base[name] = value;
			}
		}
	}
}
