using System;
using System.Xml;

namespace SourceCode.Forms.Authoring.Eventing
{
	///<summary>
	/// Collection for <see cref="Action"/>'s.
	///</summary>
	public sealed class ActionCollection : BaseCollection<Handler, Action>
	{
		///<summary>
		/// Constructor for the <see cref="ActionCollection"/> class.
		///</summary>
		///<param name="parent"></param>
		internal ActionCollection(Handler parent) : base(parent) { }

	    /// <summary>
		/// Adds an action with the specifies action type.
		/// </summary>
		/// <param name="actionType"></param>
		public Action Add(ActionType actionType)
		{
			// Add runs before the handler-derived values are copied, because action.Handler is
			// null until the action is contained.
			var action = new Action {ActionType = actionType};

		    Add(action);

			if (action.Handler != null)
			{
				// The new action takes the handler's inherited, reference and enabled state,
				// overriding the defaults.
				action.IsInherited = action.Handler.IsInherited;
				action.IsReference = action.Handler.IsReference;
				action.IsEnabled = action.Handler.IsEnabled;

				//try to add subform and instance guid if available
			    Event parent = action.GetParentEvent();
				if (parent != null)
				{
					// SubFormInstanceGuid is not copied from the event.
					action.InstanceGuid = parent.InstanceGuid;
					action.SubFormGuid = parent.SubFormGuid;
				}
			}

			return action;
		}

		/// <summary>
		/// Loads the object from the Xml
		/// </summary>
		/// <param name="reader"></param>
		internal void ReadXml(XmlReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));
			}

			// Existing actions are discarded before reading, even when the element turns out to be
			// empty.
			Clear();

			bool skip = reader.IsEmptyElement;
			reader.ReadStartElement();

			// End processing in case of empty elements
			if (skip)
			{
				return;
			}

			//Parse sub elements until end element is found
			while (reader.NodeType != XmlNodeType.EndElement)
			{
				// Only "Action" children are loaded; any other child is skipped.
				if (reader.Name.Equals(Action.ITEM_NODE_NAME))
				{
					var action = new Action();
					action.ReadXml(reader);
					Add(action);
				}
				else
				{
					reader.Skip();
				}
			}

			reader.ReadEndElement();
		}

		/// <summary>
		/// Writes the collection of actions as XML
		/// </summary>
		/// <param name="writer"></param>
		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null)
			{
                throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));
			}

			foreach (Action action in this)
			{
				//Start element
				writer.WriteStartElement(Action.ITEM_NODE_NAME);

				//Write object
				action.WriteXml(writer);

				//End element
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Gets the index of the action with the specified guid.
		/// </summary>
		/// <param name="name"></param>
		protected override int GetItemIndexByName(string name)
		{
			for (int index = 0; index < Count; index++)
			{
				// The "name" lookup matches an action's Guid string, ignoring case. It returns -1
				// when nothing matches.
				if (this[index].Guid.ToString().Equals(name, StringComparison.OrdinalIgnoreCase))
				{
					return index;
				}
			}
			return -1;
		}
	}
}
