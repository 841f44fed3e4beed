/*
 * Holds a grid layout as columns and rows, where each row owns its own collection of cells.
 * GridLayout owns a GridColumnCollection and a GridRowCollection, which are created on demand or
 * sized by the constructors, and each collection creates, reads and writes its own items. The XML
 * form nests Columns/Column and Rows/Row/Cells/Cell elements: each collection writes the wrapper
 * element and each item writes only its own attributes and children. The ISerializationInfo path
 * stores the same collections as list properties. Clone rebuilds the columns, rows and cells from
 * clones, and UpdateClonedGuids walks the same tree down to the cells.
 */
using System;
using System.Collections;
using System.Xml;

namespace SourceCode.Forms.Authoring
{
    public sealed class GridLayout : BaseControlObject, ILayoutInternal
    {
        private GridColumnCollection _columns;
        private GridRowCollection _rows;

        #region Constructors
        public GridLayout()
            : base()
        { }
        /// <summary>
        /// Builds a filled grid in which every row gets one cell per column. For columns=3 and
        /// rows=2 the layout holds 3 columns and 2 rows of 3 cells each. A count below 1 throws
        /// ArgumentOutOfRangeException from the collection constructors.
        /// </summary>
        public GridLayout(int columns, int rows)
            : base()
        {
            _columns = new GridColumnCollection(this, columns);
            _rows = new GridRowCollection(this, rows, columns);
        }

        /// <summary>
        /// Sets the container at construction; the collections stay null until first accessed or
        /// read.
        /// </summary>
        internal GridLayout(BaseObject parent)
            : base()
        {
            Container = parent;
        }
        internal GridLayout(BaseObject parent, int columns, int rows)
            : base()
        {
            Container = parent;
            _columns = new GridColumnCollection(this, columns);
            _rows = new GridRowCollection(this, rows, columns);
        }
        #endregion

        #region Internal Helpers
        /// <summary>
        /// Walks up the Parent chain and returns the first View found, or null when the chain ends
        /// without one.
        /// </summary>
        internal View View
        {
            get
            {
                BaseObject bo = Parent;
                while (bo != null && !(bo is View))
                {
                    bo = bo.Parent;
                }
                return bo as View;
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Created empty on first access, so this getter never returns null. Code that must not
        /// create a collection tests _columns directly instead.
        /// </summary>
        public GridColumnCollection Columns
        {
            get
            {
                if (_columns == null)
                {
                    _columns = new GridColumnCollection(this);
                }
                return _columns;
            }
        }
        public GridRowCollection Rows
        {
            get
            {
                if (_rows == null)
                {
                    _rows = new GridRowCollection(this);
                }
                return _rows;
            }
        }
        #endregion

        #region ILayoutInternal Members
        BaseObject ILayoutInternal.Container
        {
            get { return Container as BaseObject; }
            set { Container = value; }
        }
        /// <summary>
        /// Reads from the reader's current position, skipping whitespace nodes. It then reads an
        /// optional Columns element followed by an optional Rows element, in that order; a Columns
        /// element that comes after Rows is not read here. Each element found replaces the existing
        /// collection with a new one.
        /// </summary>
        void ILayoutInternal.ReadXml(XmlReader reader)
        {
            while (reader.NodeType == XmlNodeType.Whitespace) { reader.Read(); }
            if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("Columns", StringComparison.Ordinal))
            {
                _columns = new GridColumnCollection(this);
                _columns.ReadXml(reader);
            }

            while (reader.NodeType == XmlNodeType.Whitespace) { reader.Read(); }
            if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("Rows", StringComparison.Ordinal))
            {
                _rows = new GridRowCollection(this);
                _rows.ReadXml(reader);
            }
        }
        /// <summary>
        /// Empty or never-created collections are left out entirely. Reading such XML back leaves
        /// the field null, and the lazy getters then return empty collections.
        /// </summary>
        void ILayoutInternal.WriteXml(XmlWriter writer)
        {
            if (_columns != null && _columns.Count > 0)
            {
                writer.WriteStartElement("Columns");
                _columns.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (_rows != null && _rows.Count > 0)
            {
                writer.WriteStartElement("Rows");
                _rows.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
        /// <summary>
        /// Fixed value, which FlowItem writes as the LayoutType attribute.
        /// </summary>
        public LayoutType LayoutType
        {
            get { return LayoutType.Grid; }
        }
        #endregion

        #region Overrides
        protected override IEnumerable ContainedList
        {
            get { return null; }
        }
        protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
        {
            // Uses the Columns and Rows getters so that the collections exist before
            // GetListProperty fills them.
            base.OnLoad(content);

            // check for GridColumns property
            if (content.HasProperty("Columns"))
            {
                 content.GetListProperty("Columns", Columns);
            }

            // check for GridRows property
            if (content.HasProperty("Rows"))
            {
                content.GetListProperty("Rows", Rows);
            }
        }
        protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
        {
            // Tests the fields so that saving never creates an empty collection; only non-empty
            // lists are stored.
            base.OnSave(content);

            if (_columns != null && _columns.Count > 0)
            {
                content.SetListProperty("Columns", Columns);
            }

            if (_rows != null && _rows.Count > 0)
            {
                content.SetListProperty("Rows", Rows);
            }
        }
        protected override void Dispose(bool disposing)
        {
            // Rows and columns are disposed only on the disposing path, but both references are
            // dropped either way.
            if (!IsDisposed)
            {
                if (disposing)
                {
                    if (_rows != null) 
                    { 
                        _rows.Dispose();
                    }
                    if (_columns != null) 
                    { 
                        _columns.Dispose();
                    }
                }
                _columns = null;
                _rows = null;
            }

            base.Dispose(disposing);
        }
        #endregion

        #region Guid Helpers
        /// <summary>
        /// Pushes Guid remapping down to every column and row; each row in turn remaps its cells.
        /// </summary>
        internal override void UpdateClonedGuids()
        {
            if (_columns != null)
            {
                foreach (GridColumn gc in _columns)
                {
                    gc.UpdateClonedGuids();
                }
            }
            if (_rows != null)
            {
                foreach (GridRow gr in _rows)
                {
                    gr.UpdateClonedGuids();
                }
            }

        }
        public override T Clone<T>()
        {
            // While the base clone is taken, this instance carries a newly generated Guid;
            // afterwards its Guid is set to its ControlGuid, and the clone receives that
            // ControlGuid through SetClonedControlGuid. The clone's columns and rows are then
            // cleared and refilled with each source item's Clone result, in the same order.
            Guid = Guid.NewGuid();
            GridLayout gl = base.Clone<GridLayout>();
            gl.SetClonedControlGuid(ControlGuid);
            if (_columns != null)
            {
                gl.Columns.Clear();
                foreach (GridColumn gc in _columns)
                {
                    gl.Columns.Add(gc.Clone<GridColumn>());
                }
            }
            if (_rows != null)
            {
                gl.Rows.Clear();
                foreach (GridRow gr in _rows)
                {
                    gl.Rows.Add(gr.Clone<GridRow>());
                }
            }
            Guid = ControlGuid;
            return gl as T;
        }
        #endregion
    }

    public sealed class GridColumnCollection : BaseCollection<GridLayout, GridColumn>
    {
        private GridColumnCollection()
            : base()
        { }
        internal GridColumnCollection(GridLayout layout)
            : base(layout)
        { }
        /// <summary>
        /// Adds exactly as many columns as the count given; a count below 1 throws. The
        /// post-decrement test runs the body for the values 3, 2 and 1 when columns is 3.
        /// </summary>
        internal GridColumnCollection(GridLayout layout, int columns)
            : base(layout)
        {
            if (columns < 1)
                throw new ArgumentOutOfRangeException("columns");
            while (columns-- > 0)
            {
                Add(new GridColumn());
            }
        }
        /// <summary>
        /// Creates, appends and returns a new column, so the caller can set it up in place.
        /// </summary>
        public GridColumn Add()
        {
            GridColumn o = new GridColumn();
            Add(o);
            return o;
        }
        public GridColumn Add(Guid guid)
        {
            GridColumn o = new GridColumn(guid);
            Add(o);
            return o;
        }
        protected override int GetItemIndexByName(string name)
        {
            return -1; // Not used on GridColumnCollection
        }

        /// <summary>
        /// Clears the existing columns, then reads one column per Column child; unknown children
        /// are skipped. The loop ends at the first EndElement, which is this collection's own
        /// closing tag, because GridColumn.ReadXml and Skip each consume a child whole.
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            Clear();
            bool empty = reader.IsEmptyElement;

            reader.ReadStartElement();
            if (empty) { return; }

            while (!(reader.NodeType == XmlNodeType.EndElement))
            {
                if (reader.Name.Equals("Column"))
                {
                    // The column is added to this collection before its ReadXml fills it.
                    GridColumn gc = new GridColumn();
                    Add(gc);
                    gc.ReadXml(reader);
                }
                else 
                {
                    reader.Skip();
                }
            }

            reader.ReadEndElement();
        }
        /// <summary>
        /// Wraps each column in a Column element; the enclosing Columns element is written by
        /// GridLayout.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            foreach (GridColumn gc in this)
            {
                writer.WriteStartElement("Column");
                gc.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
    }

    public sealed class GridColumn : BaseControlObject
    {
        internal GridColumn()
            : base() 
        { }
        internal GridColumn(Guid guid)
            : base()
        {
            ControlGuid = guid;
        }

        /// <summary>
        /// Element names that match the literals used by the readers and writers in this file.
        /// </summary>
        internal const string COLLECTION_NODE_NAME = "Columns";
        internal const string ITEM_NODE_NAME = "Column";

        /// <summary>
        /// Stored in Properties under the key Size, and null when that key is absent. The value is
        /// kept as text and written back only when non-empty.
        /// </summary>
        public string Size
        {
            get { return Properties.Contains("Size") ? Properties["Size"] : null; }
            set { Properties["Size"] = value; }
        }
        public GridLayout Layout
        {
            get { return Container as GridLayout; }
        }

        protected override System.Collections.IEnumerable ContainedList
        {
            // A column's siblings are the Columns of the owning GridLayout.
            get { return Container != null && Container is GridLayout ? (Container as GridLayout).Columns : null; }
        }
        protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnLoad(content);
        }
        protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnSave(content);
        }
        /// <summary>
        /// The ID attribute sets ControlGuid, Size sets Size, and any other attribute goes to
        /// ReadXmlAttribute. A column has no child content: every child element is skipped up to
        /// the matching end tag.
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);
            if (reader == null)
                throw new ArgumentNullException("reader");

            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "ID":
                            ControlGuid = new Guid(reader.Value);
                            break;
                        case "Size":
                            Size = reader.Value;
                            break;
                        default:
                            ReadXmlAttribute(reader);
                            break;
                    }
                } while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }

            string nodeName = reader.Name;
            bool empty = reader.IsEmptyElement;

            reader.ReadStartElement();
            if (empty) { return; }

            while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == nodeName))
            {
                string readerName = reader.Name;
                switch (readerName)
                {
                    default:
                        reader.Skip();
                        break;
                }
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes attributes only, into the Column element opened by GridColumnCollection.WriteXml.
        /// ID is taken from Guid, and Size is left out when null or empty.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteAttributeString("ID", Guid.ToString());
            if (!String.IsNullOrEmpty(Size))
            {
                writer.WriteAttributeString("Size", Size);
            }

            WriteXmlAttributes(writer);
        }

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                }
            }
            base.Dispose(disposing);
        }
        public override T Clone<T>()
        {
            // Uses the same Guid swap as GridLayout.Clone: a fresh Guid while the base clone is
            // taken, then this column's Guid is set to ControlGuid, and the clone is given that
            // ControlGuid.
            Guid = Guid.NewGuid();
            GridColumn gc = base.Clone<GridColumn>();
            gc.SetClonedControlGuid(ControlGuid);
            Guid = ControlGuid;
            return gc as T;
        }
    }

    public sealed class GridRowCollection : BaseCollection<GridLayout, GridRow>
    {
        private GridRowCollection()
            : base()
        { }
        internal GridRowCollection(GridLayout layout)
            : base(layout)
        { }
        /// <summary>
        /// Creates the given number of rows, each holding the given number of cells. For rows=2 and
        /// cells=4 that is 2 rows with 4 cells each. Either count below 1 throws.
        /// </summary>
        internal GridRowCollection(GridLayout layout, int rows, int cells)
            : base(layout)
        {
            if (rows < 1)
                throw new ArgumentOutOfRangeException("rows");
            if (cells < 1)
                throw new ArgumentOutOfRangeException("cells");
            while (rows-- > 0)
            {
                Add(new GridRow(cells));
            }
        }
        public GridRow Add()
        {
            GridRow o = new GridRow();
            Add(o);
            return o;
        }
        public GridRow Add(Guid guid)
        {
            GridRow o = new GridRow(guid);
            Add(o);
            return o;
        }
        protected override int GetItemIndexByName(string name)
        {
            return -1; // Not used on GridRowCollection
        }

        /// <summary>
        /// Same scheme as GridColumnCollection.ReadXml but with Row elements: existing rows are
        /// cleared, and each Row is added to the collection and then read.
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            Clear();
            bool empty = reader.IsEmptyElement;

            reader.ReadStartElement();
            if (empty) { return; }

            while (!(reader.NodeType == XmlNodeType.EndElement))
            {
                if (reader.Name.Equals("Row"))
                {
                    GridRow gr = new GridRow();
                    Add(gr);
                    gr.ReadXml(reader);
                }
                else
                {
                    reader.Skip();
                }
            }

            reader.ReadEndElement();
        }
        /// <summary>
        /// Wraps each row in a Row element; the enclosing Rows element is written by GridLayout.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            foreach (GridRow gr in this)
            {
                writer.WriteStartElement("Row");
                gr.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
    }

    public sealed class GridRow : BaseControlObject
    {
        internal GridRow()
            : base()
        { }
        internal GridRow(Guid guid)
            : base()
        {
            ControlGuid = guid;
        }
        /// <summary>
        /// Fills the row with the given number of new cells; a count below 1 throws here before
        /// GridCellCollection checks it again.
        /// </summary>
        internal GridRow(int cells)
            : base()
        {
            if (cells < 1)
                throw new ArgumentOutOfRangeException("cells");
            _cells = new GridCellCollection(this, cells);
        }
        GridCellCollection _cells;

        internal const string COLLECTION_NODE_NAME = "Rows";
        internal const string ITEM_NODE_NAME = "Row";

        public GridLayout Layout
        {
            get { return Container as GridLayout; }
        }
        /// <summary>
        /// Created empty on first access; code that must not create a collection tests _cells
        /// directly.
        /// </summary>
        public GridCellCollection Cells
        {
            get
            {
                if (_cells == null)
                {
                    _cells = new GridCellCollection(this);
                }
                return _cells;
            }
        }

        protected override System.Collections.IEnumerable ContainedList
        {
            get { return Container != null && Container is GridLayout ? (Container as GridLayout).Rows : null; }
        }
        protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
        {
            // Uses the Cells getter so that the collection exists before GetListProperty fills it.
            base.OnLoad(content);

            if (content.HasProperty("Cells"))
            {
                content.GetListProperty("Cells", Cells);
            }
        }
        protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnSave(content);
            if (_cells != null && _cells.Count > 0)
            {
                content.SetListProperty("Cells", Cells);
            }
        }
        /// <summary>
        /// The ID attribute sets ControlGuid, and any other attribute goes to ReadXmlAttribute. A
        /// Cells child replaces the whole cell collection with a newly read one, so a second Cells
        /// element would replace the first. Other children are skipped.
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);
            if (reader == null)
                throw new ArgumentNullException("reader");

            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    string attrName = reader.Name;
                    switch (attrName)
                    {
                        case "ID":
                            ControlGuid = new Guid(reader.Value);
                            break;
                        default:
                            ReadXmlAttribute(reader);
                            break;
                    }
                } while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }

            string elementName = reader.Name;
            bool empty = reader.IsEmptyElement;

            reader.ReadStartElement();
            if (empty) { return; }

            while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == elementName))
            {
                string nodeName = reader.Name;
                switch (nodeName)
                {
                    case "Cells":
                        _cells = new GridCellCollection(this);
                        _cells.ReadXml(reader);
                        break;
                    default:
                        reader.Skip();
                        break;
                }

            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// ID and the generic attributes are written before the Cells child, because XmlWriter
        /// requires attributes ahead of content. An empty or absent cell list writes no Cells
        /// element.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(GetType().Name);
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteAttributeString("ID", Guid.ToString());
            WriteXmlAttributes(writer);

            if (_cells != null && _cells.Count > 0)
            {
                writer.WriteStartElement("Cells");
                _cells.WriteXml(writer);
                writer.WriteEndElement();
            }

        }
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                }
            }
            // The _cells reference is cleared on every call, even when the row is already
            // disposed, before the base class disposes.
            _cells = null;
            base.Dispose(disposing);
        }
        /// <summary>
        /// Remaps only the Guids of the cells; the row itself is handled by the Clone Guid swap.
        /// </summary>
        internal override void UpdateClonedGuids()
        {
            if (_cells != null)
            {
                foreach (GridCell gc in _cells)
                {
                    gc.UpdateClonedGuids();
                }
            }
        }
        public override T Clone<T>()
        {
            // Uses the same Guid swap as the other grid items, then replaces the clone's cells
            // with each source cell's Clone result, in the same order.
            Guid = Guid.NewGuid();
            GridRow gr = base.Clone<GridRow>();
            gr.SetClonedControlGuid(ControlGuid);
            if (_cells != null)
            {
                gr.Cells.Clear();
                foreach (GridCell gc in _cells)
                {
                    gr.Cells.Add(gc.Clone<GridCell>());
                }
            }
            Guid = ControlGuid;
            return gr as T;
        }
    }

    public sealed class GridCellCollection : BaseCollection<GridRow, GridCell>
    {
        #region Constructors
        private GridCellCollection()
            : base()
        { }
        internal GridCellCollection(GridRow row)
            : base(row)
        { }
        /// <summary>
        /// Adds exactly as many new cells as the count given; a count below 1 throws.
        /// </summary>
        internal GridCellCollection(GridRow row, int cells)
            : base(row)
        {
            if (cells < 1)
                throw new ArgumentOutOfRangeException("cells");
            while (cells-- > 0)
            {
                Add(new GridCell());
            }
        }
        #endregion

        #region Collection Helper Methods
        public GridCell Add()
        {
            GridCell o = new GridCell();
            Add(o);
            return o;
        }
        public GridCell Add(Guid guid)
        {
            GridCell o = new GridCell(guid);
            Add(o);
            return o;
        }
        /// <summary>
        /// Clears the existing cells, then for each Cell child adds a new cell and reads it. Other
        /// children are skipped, and the loop stops at the first EndElement it reaches.
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            Clear();
            bool empty = reader.IsEmptyElement;

            reader.ReadStartElement();
            if (empty) { return; }

            while (!(reader.NodeType == XmlNodeType.EndElement))
            {
                if (reader.Name.Equals("Cell"))
                {
                    GridCell gt = new GridCell();
                    Add(gt);
                    gt.ReadXml(reader);
                }
                else
                {
                    reader.Skip();
                }
            }

            reader.ReadEndElement();
        }
        /// <summary>
        /// Wraps each cell in a Cell element inside the Cells element that GridRow.WriteXml opens.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            foreach (GridCell gc in this)
            {
                writer.WriteStartElement("Cell");
                gc.WriteXml(writer);
                writer.WriteEndElement();
            }
        }
        protected override int GetItemIndexByName(string name)
        {
            return -1; // Not used on GridCellCollection
        }
        #endregion
    }
}
