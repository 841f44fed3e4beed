/*
 * A cell of a grid row: the id of the control it shows, its column and row span, and an optional
 * nested layout. By default that layout is a flow layout, and its items are then available through
 * Items. The control is found by id in the container of the row's parent layout on first access
 * and then cached. Save writes to a binary archive, and ReadXml and WriteXml map the cell to a
 * Cell element with the nested layout as a child element.
 */
using System;
using System.Xml;
using System.Globalization;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
	internal sealed class GridCell
	{
		internal const string COLLECTION_NODE_NAME = "Cells";
		internal const string ITEM_NODE_NAME = "Cell";

		private GridRow _row;

		private Guid _guid;

		private int _columnSpan;

		private int _rowSpan;

		private ILayout _layout;

		/// <summary>
		/// The same object as _layout when that layout is a FlowLayout, otherwise null, which makes
		/// Items return null.
		/// </summary>
		private FlowLayout _defaultLayout;

		// Non-serialized members
		private Control _control;

		private GridCell()
		{
		}

		internal GridCell(GridRow row)
		{
			_row = row;
		}

		#region Properties

		internal Guid Guid
		{
			get
			{
				return _guid;
			}
		}

		internal GridRow Row
		{
			get
			{
				return _row;
			}
		}

		internal int ColumnSpan
		{
			get
			{
				return _columnSpan;
			}
		}

		internal int RowSpan
		{
			get
			{
				return _rowSpan;
			}
		}

		internal ILayout Layout
		{
			get
			{
				return _layout;
			}
		}

		internal FlowItemCollection Items
		{
			get
			{
				if (_defaultLayout != null)
					return _defaultLayout.Items;
				return null;
			}
		}

		/// <summary>
		/// Throws InvalidOperationException when no control with this cell's id exists in the
		/// container, or when the row, its parent layout or the container is missing. A found
		/// control is cached, so later changes to the container are not seen.
		/// </summary>
		internal Control Control
		{
			get
			{
				if (_control == null)
				{
					GridRow row = this.Row;
					if (row != null)
					{
						ILayout parentLayout = row.ParentLayout;
						if (parentLayout != null)
						{
							IControlContainer container = (parentLayout as ILayoutInternal).Container;
							if (container != null &&
								container.Controls.Contains(_guid))
							{
								_control = container.Controls[_guid];
							}
						}
					}
				}

				if (_control == null)
					throw new InvalidOperationException(SR.GetString("ErrorLinkedControlCouldNotBeFoundInContainer", GetType().Name, this.Guid));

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
			// The archive keeps spans exactly as they are, including 0 and 1, which WriteXml
			// leaves out.
			ax.AddInt32(_columnSpan);
			ax.AddInt32(_rowSpan);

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

			// Flow is the default because WriteXml leaves out the LayoutType attribute for flow
			// layouts.
			LayoutType lt = LayoutType.Flow;

			if (reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();
				do
				{
					switch (reader.Name)
					{
						case "ID":
							_guid = new Guid(reader.Value);
							break;
						// An absent span attribute leaves 0, the field default. WriteXml writes
						// only spans above 1, so a span of 0 or 1 both come back as 0.
						case "ColumnSpan":
							_columnSpan = Convert.ToInt32(reader.Value, CultureInfo.InvariantCulture);
							break;
						case "RowSpan":
							_rowSpan = Convert.ToInt32(reader.Value, CultureInfo.InvariantCulture);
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
				if (LayoutUtil.IsLayoutElement(reader.Name))
				{
					// The nested layout gets the row's parent layout as its parent and shares that
					// layout's container.
					_layout = LayoutUtil.ReadLayoutXml(reader, this.Row.ParentLayout.Container, this.Row.ParentLayout, false, false, lt);
					if (_layout is FlowLayout)
						_defaultLayout = _layout as FlowLayout;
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

			writer.WriteAttributeString("ID", _guid.ToString());
			// Write LayoutType only if not Flow (and not null)
			if (_layout != null && _layout.LayoutType != LayoutType.Flow)
				writer.WriteAttributeString("LayoutType", _layout.LayoutType.ToString());

			if (_columnSpan > 1)
				writer.WriteAttributeString("ColumnSpan", _columnSpan.ToString(CultureInfo.InvariantCulture));

			if (_rowSpan > 1)
				writer.WriteAttributeString("RowSpan", _rowSpan.ToString(CultureInfo.InvariantCulture));

			if (_layout != null)
				LayoutUtil.WriteLayoutXml(writer, _layout);
		}

		#endregion
	}
}
