/*
 * Models one grid row: an ID, lazily created cells, and a link to a control found by that ID in
 * the layout's container. Save writes the ID, then a flag, then the cells when any exist. ReadXml
 * takes the ID from an ID attribute, reads a nested Cells element and skips anything else,
 * consuming the row element's own start and end tags. WriteXml writes only the ID attribute and
 * the Cells element, so the caller must open and close the Row element around it.
 */
using System;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
    internal sealed class GridRow
    {
        internal const string COLLECTION_NODE_NAME = "Rows";
        internal const string ITEM_NODE_NAME = "Row";

        /// <summary>
        /// Key used to find the bound control; in this class it is set only from the ID attribute
        /// during ReadXml.
        /// </summary>
        private Guid _guid;
        private GridLayout _parentLayout;
        private GridCellCollection _cells;
        private Control _control;

        private GridRow() { }

        internal GridRow(GridLayout parentLayout)
        {
            _parentLayout = parentLayout;
        }

        internal Guid Guid
        {
            get { return _guid; }
        }

        internal GridLayout ParentLayout
        {
            get { return _parentLayout; }
        }

        internal GridCellCollection Cells
        {
            get
            {
                if (_cells == null)
                    _cells = new GridCellCollection(this);
                return _cells;
            }
        }

        internal Control Control
        {
            get
            {
                // The lookup repeats on each access until it succeeds, and then the found control
                // is cached in _control.
                if (_control == null)
                {
                    ILayout parent = ParentLayout;
                    if (parent != null)
                    {
                        // The parent layout implements ILayoutInternal, which exposes the
                        // container that holds the controls.
                        IControlContainer container = (parent as ILayoutInternal).Container;
                        if (container != null && container.Controls.Contains(_guid))
                            _control = container.Controls[_guid];
                    }
                }

                // If there is no parent, the container is null, or the container has no control
                // with this ID, the getter throws instead of returning null.
                if (_control == null)
                    throw new InvalidOperationException(SR.GetString("ErrorLinkedControlCouldNotBeFoundInContainer", GetType().Name, Guid));

                return _control;
            }
        }

        #region Serialization

        internal void Save(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");

            // The ID is written first, ahead of the cells flag.
            ax.AddGuid(_guid);

            if (_cells == null || _cells.Count <= 0)
            {
                ax.AddBool(false);
            }
            else
            {
                ax.AddBool(true);
                _cells.Save(ax);
            }
        }

        #endregion

        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            if (reader.HasAttributes)
            {
                // Every attribute is visited, but only ID is used and the others are ignored.
                reader.MoveToFirstAttribute();
                do
                {
                    string name = reader.Name;
                    if (name == "ID")
                        _guid = new Guid(reader.Value);
                }
                while (reader.MoveToNextAttribute());

                // Returns the reader to the element so ReadStartElement below can consume it.
                reader.MoveToElement();
            }

            // The element's name is kept so the loop stops at this element's own end tag.
            string parent = reader.Name;
            bool isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();

            if (isEmptyElement)
                return;

            while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == parent))
            {
                string name = reader.Name;
                if (name == "Cells")
                {
                    _cells = new GridCellCollection(this);
                    _cells.ReadXml(reader);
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
                throw new ArgumentNullException("writer");

            // Attributes must precede child elements in XmlWriter, so the ID is written before
            // Cells.
            writer.WriteAttributeString("ID", _guid.ToString());

            if (_cells != null && _cells.Count > 0)
            {
                writer.WriteStartElement("Cells");
                _cells.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
    }
}
