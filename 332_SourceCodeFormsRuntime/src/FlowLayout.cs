/*
 * A layout whose content is an ordered list of flow items inside a control container; it reports
 * LayoutType.Flow through ILayout and exposes its container through ILayoutInternal. Items are
 * created on first access. Save writes a bool flag followed by the items only when there is at
 * least one item, and WriteXml likewise writes nothing for an empty list.
 */
using System;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
	internal sealed class FlowLayout : ILayoutInternal, ILayout
	{
		private IControlContainer _container;

		private ILayout _parentLayout;

		private FlowItemCollection _items;

		private FlowLayout()
		{
		}

		#region Constructor

		internal FlowLayout(IControlContainer container, ILayout parentLayout)
		{
			_container = container;
			_parentLayout = parentLayout;
		}

		#endregion

		#region Properties

		internal IControlContainer Container
		{
			get
			{
				return _container;
			}
		}

		internal ILayout ParentLayout
		{
			get
			{
				return _parentLayout;
			}
		}

		internal FlowItemCollection Items
		{
			get
			{
				if (_items == null)
					_items = new FlowItemCollection(this);
				return _items;
			}
		}

		#endregion

		#region Serialization

		internal void Save(ArchiveX ax)
		{
			if (ax == null)
				throw new ArgumentNullException("ax");

			if (_items != null && (_items.Count > 0))
			{
				ax.AddBool(true);
				_items.Save(ax);
			}
			else
			{
				ax.AddBool(false);
			}
		}

		#endregion

		#region IXmlSerializable Members

		/// <summary>
		/// Skips whitespace nodes. If the reader then stands on an element, the items are replaced
		/// with ones read from the following elements; on any other node the current items are
		/// kept.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			while (reader.NodeType == XmlNodeType.Whitespace)
				reader.Read();

			if (reader.NodeType == XmlNodeType.Element)
			{
				_items = new FlowItemCollection(this);
				_items.ReadXml(reader);
			}
		}

		public void WriteXml(XmlWriter writer)
		{
			if (_items != null && (_items.Count > 0))
			{
				_items.WriteXml(writer);
			}
		}

		#endregion

		#region ILayout Members

		LayoutType ILayout.LayoutType
		{
			get
			{
				return LayoutType.Flow;
			}
		}

		#endregion

		#region ILayoutInternal Members

		IControlContainer ILayoutInternal.Container
		{
			get
			{
				return _container;
			}
		}

		#endregion
	}
}
