/*
 * A column of a grid layout that persists only the id of the control behind it; its size is read
 * from that control's Size property. The control is looked up by id in the layout's container on
 * first access. Save and WriteXml write the id, and WriteXml adds Size when the control has one.
 * ReadXml takes back only the ID attribute and skips every child element.
 */
using System;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
	internal sealed class GridColumn
	{
		internal const string COLLECTION_NODE_NAME = "Columns";
		internal const string ITEM_NODE_NAME = "Column";

		private Guid _guid;

		private GridLayout _parentLayout;

		// Non-serialized members
		private Control _control;

		private GridColumn()
		{
		}

		internal GridColumn(GridLayout parentLayout)
		{
			_parentLayout = parentLayout;
		}

		#region Properties

		internal GridLayout ParentLayout
		{
			get
			{
				return _parentLayout;
			}
		}

		internal string Size
		{
			get
			{
				return this.Control != null ? this.Control.Properties.GetString("Size", null) : null;
			}
		}

		/// <summary>
		/// Returns null when the layout, the container or the control is missing; nothing is cached
		/// in that case, so each call repeats the lookup.
		/// </summary>
		internal Control Control
		{
			get
			{
				if (_control == null)
				{
					GridLayout layout = this.ParentLayout;
					if (layout != null)
					{
						IControlContainer container = layout.Container;
						if (container != null &&
							container.Controls.Contains(_guid))
						{
							_control = container.Controls[_guid];
						}
					}
				}
				return _control;
			}
		}

		#endregion

		#region Serialization

		internal void Save(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			ax.AddGuid(_guid);
		}

		internal void ReadXml(XmlReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			#region Attributes

			if (reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();
				do
				{
					string attributeName = reader.Name;

						if (attributeName == "ID")
						_guid = new Guid(reader.Value);
				} while (reader.MoveToNextAttribute());
				reader.MoveToElement();
			}

			#endregion

			string nodeName = reader.Name;

			bool isEmpty = reader.IsEmptyElement;

			reader.ReadStartElement();

			if (isEmpty)
				return;

			#region Elements

			while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == nodeName))
			{
				reader.Skip();
			}

			#endregion

			reader.ReadEndElement();
		}

		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			writer.WriteAttributeString("ID", _guid.ToString());

			// ReadXml ignores this attribute; after loading, Size is again taken from the control.
			if (!String.IsNullOrEmpty(this.Size))
				writer.WriteAttributeString("Size", this.Size.ToString());
		}

		#endregion
	}
}
