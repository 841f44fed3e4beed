using System;
using System.Text;
using System.Xml;
using SourceCode.Forms.Authoring.Properties;
using SourceCode.Framework;
using SourceCode.Framework.Collections;

namespace SourceCode.Forms.Authoring
{
	/// <summary>
	/// Represents a collection of control object in a view.
	/// </summary>
	public sealed class ControlCollection : BaseCollection<BaseObject, Control>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ControlCollection"/> class.
		/// </summary>
		internal ControlCollection(BaseObject parent)
			: base(parent)
		{
		}

		/// <summary>
		/// Adds a new control to the view.
		/// </summary>
		/// <param name="type">Name of the type of the control to add to the view.</param>
		/// <param name="field">Name of the field of recordset that the control is tied to.</param>
		/// <returns>The new control that was added to this view.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="type"/> parameter is
		/// a null reference (<b>Nothing</b> in VisualBasic).</exception>
		/// <exception cref="ArgumentException"><paramref name="type"/> parameter is
		/// an empty string ("").</exception>
		public Control Add(string type, Field field)
		{
			Control control = new Control(type, field);
			Add(control);
			return control;
		}

		/// <summary>
		/// Adds a new control to the view.
		/// </summary>
		/// <param name="name">The name of the control.</param>
		/// <param name="type">The type of the control.</param>
		/// <returns>The new control that was added to this view.</returns>
		public Control Add(string name, string type)
		{
			Control control = new Control(name, type);
			Add(control);
			return control;
		}

		/// <summary>
		/// Adds a new control to the view.
		/// </summary>
		/// <param name="name">The name of the control.</param>
		/// <param name="type">The type of the control.</param>
		/// <param name="field">The control's field.</param>
		/// <returns>The new control that was added to this view.</returns>
		public Control Add(string name, string type, Field field)
		{
			Control control = new Control(name, type, field);
			Add(control);
			return control;
		}

		/// <summary>
		/// Adds a control to the <see cref="ControlCollection"/> instance after ensuring its name is unique.
		/// </summary>
		/// <param name="item">The object to add.</param>
		/// <returns>The zero-based sequence number of the added item.</returns>
		/// <exception cref="ArgumentException">A control with the same name already exists.</exception>
		public override int Add(Control item)
		{
			// The name must be unique in the collection before the control is added. A duplicate
			// throws, and the collection is left unchanged.
			EnsureUniqueControlName(item.Name);
			return base.Add(item);
		}

		internal void EnsureUniqueControlName(string name)
		{
			// The comparison ignores case and leading or trailing whitespace. So " Name" clashes
			// with "name", and a null name clashes with another control's null name.
			foreach(var control in this)
			{
				if(string.Equals((control as Control)?.Name?.Trim(), name?.Trim(), StringComparison.InvariantCultureIgnoreCase))
					throw new ArgumentException(SR.GetString(SR.ErrorControlNameExists, name));
			}		
		}

		/// <summary>
		/// Removes all references to the specified Field from this collection.
		/// </summary>
		/// <param name="value">The Field instance whose references will be removed.</param>
		internal void RemoveReferences(Field value)
		{
			// Controls bound to the removed field become unbound. Their other settings are kept.
			foreach (Control item in this)
			{
				if (item.FieldGuid.HasValue)
				{
					if (item.FieldGuid.Value == value.Guid)
					{
						item.FieldGuid = null;
					}
				}
			}
		}


		internal void ReadXml(XmlReader reader)
		{
			if (reader == null)
			{
				throw new ArgumentNullException("reader", SR.GetString(SR.ErrorArgumentNull, "reader"));
			}
			// Any existing controls are discarded, even if the XML that follows is empty.
			Clear();
			bool isEmpty = reader.IsEmptyElement;

			reader.ReadStartElement();
			// Check if it's an empty element...
			if (isEmpty)
			{
				return;
			}
			while (reader.NodeType != XmlNodeType.EndElement)
			{
				string localName = reader.Name;
				if (localName == Control.ITEM_NODE_NAME)
				{
					// Each control is read in full before Add. A duplicate name in the XML throws
					// partway through and leaves a partial collection.
					Control control = new Control();
					control.ReadXml(reader);
					Add(control);
				}
				else
				{
					reader.Skip();
				}
			}
			reader.ReadEndElement();
		}

		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer", SR.GetString(SR.ErrorArgumentNull, "writer"));
			}
			foreach (Control control in this)
			{
				writer.WriteStartElement(Control.ITEM_NODE_NAME);
				control.WriteXml(writer);
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Overridding the GetItemIndexByName Method from our base class.
		/// </summary>
		/// <returns>The index number of the item in the collection.</returns>
		protected override int GetItemIndexByName(string name)
		{
			for (int i = 0; i < Count; i++)
			{
				if (this[i].Name != null) {
					// The lookup ignores case but not whitespace, unlike EnsureUniqueControlName.
					// It returns the first match, or -1 when there is none.
					if (this[i].Name.Equals(name, StringComparison.OrdinalIgnoreCase))
					{
						return i;
					}
				}
			}
			return -1;
		}
	}
}
