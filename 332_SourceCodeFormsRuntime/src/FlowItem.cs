/*
 * One entry in a flow layout: an item type, a control id used only for Control items, and an
 * optional nested layout. When that nested layout is a grid it is also kept as the default layout,
 * and Columns and Rows reach the grid's columns and rows through it; in every other case both
 * return null. Save writes the item to a binary archive. ReadXml and WriteXml map it to an element
 * named after its item type, with the nested layout as a child element.
 */
using System;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
	internal sealed class FlowItem
	{
		internal const string COLLECTION_NODE_NAME = "Items";
		internal const string ITEM_NODE_NAME = "Item";

		private FlowLayout _parentLayout;

		// Common members
		private FlowItemType _itemType;

		// Control members
		private Guid _controlGuid;
		/// <summary>
		/// Any nested layout; _defaultLayout points at the same object only when it is a
		/// GridLayout.
		/// </summary>
		private ILayout _layout;
		private GridLayout _defaultLayout;

		private FlowItem()
		{
		}

		internal FlowItem(FlowLayout parentLayout, FlowItemType itemType)
		{
			_parentLayout = parentLayout;
			_itemType = itemType;
		}

		internal FlowLayout ParentLayout
		{
			get
			{
				return _parentLayout;
			}
		}

		internal FlowItemType ItemType
		{
			get
			{
				return _itemType;
			}
		}

		internal ILayout Layout
		{
			get
			{
				return _layout;
			}
		}

		internal GridColumnCollection Columns
		{
			get
			{
				if (_itemType == FlowItemType.Control && _defaultLayout != null)
					return _defaultLayout.Columns;
				return null;
			}
		}

		internal GridRowCollection Rows
		{
			get
			{
				if (_itemType == FlowItemType.Control && _defaultLayout != null)
					return _defaultLayout.Rows;
				return null;
			}
		}

		#region Serialization

		internal void Save(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			#region Common

			ax.AddInt32((int)_itemType);

			#endregion

			#region Control

			// The control id is written only for Control items, so a reader of the archive must
			// check the type it has read before expecting a Guid.
			if (_itemType == FlowItemType.Control)
				ax.AddGuid(_controlGuid);

			#endregion

			if (_layout != null)
			{
				ax.AddBool(true);
				LayoutUtil.Save(ax, _layout);
			}
			else
			{
				ax.AddBool(false);
			}
		}

		internal void ReadXml(XmlReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			#region Attributes

			// Stays null when there is no LayoutType attribute, and then every child element is
			// skipped, so a nested layout is read only if its type was written.
			LayoutType? lt = null;

			if (reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();
				do
				{
					switch (reader.Name)
					{
						case "ID":
							// ID is read for any item type, although WriteXml writes it only for
							// Control items.
							_controlGuid = new Guid(reader.Value);
							break;
						case "LayoutType":
							lt = (LayoutType)Enum.Parse(typeof(LayoutType), reader.Value, true);
							break;
					}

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
				if (lt.HasValue && LayoutUtil.IsLayoutElement(reader.Name))
				{
					// The nested layout is created under the same container, with this item's flow
					// layout as its parent.
					_layout = LayoutUtil.ReadLayoutXml(reader, _parentLayout.Container, _parentLayout, false, false, lt.Value);
					if (_layout is GridLayout)
						_defaultLayout = _layout as GridLayout;
				}
				else
				{
					reader.Skip();
				}
			}

			#endregion

			reader.ReadEndElement();
		}

		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			// Control members
			if (_itemType == FlowItemType.Control)
				writer.WriteAttributeString("ID", _controlGuid.ToString());

			// WriteXml writes LayoutType whenever a layout exists, and that is what lets ReadXml
			// load the layout again.
			if (_layout != null)
				writer.WriteAttributeString("LayoutType", _layout.LayoutType.ToString());

			if (_layout != null)
				LayoutUtil.WriteLayoutXml(writer, _layout);
		}

		#endregion
	}
}
