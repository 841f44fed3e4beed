/*
 * Holds one entry of an area: its identifier, an optional referenced view (identifier, name,
 * display name, version), size, hidden flag, name, display name, optional canvas and lazily
 * created properties. It moves that state between four forms. ReadXml and WriteXml handle the
 * attributes and child elements of an Item element, and Save appends the fields to a binary
 * archive in a fixed order. Read builds items from data reader rows and adds them to their areas,
 * while CreateTable and AsTable produce the matching row shape. The owning area links the item to
 * its form, which both the canvas and the Control lookup reach through Area.Panel.Form.
 */
namespace SourceCode.Forms.Runtime
{
    using System;
    using System.Data;
    using System.Globalization;
    using System.Xml;

    using SourceCode.Serialization;

    /// <summary>
    /// </summary>
    internal sealed class AreaItem
    {
        /// <summary>
        /// Element name of the wrapping collection node; ITEM_NODE_NAME below names each entry and
        /// is what AreaItemCollection matches when reading.
        /// </summary>
        internal const String COLLECTION_NODE_NAME = "Items";
        internal const String ITEM_NODE_NAME = "Item";
        private Guid _guid;
        private Guid _areaGuid;
        private Guid _viewGuid;
        private String _viewName;
        private String _viewDisplayName;
        /// <summary>
        /// Zero when no version is set; WriteXml omits the attribute unless the value is positive,
        /// and Read stores 0 when the column is null.
        /// </summary>
        private int _viewVersion;
        private int _size;
        private bool _isHidden;
        private String _name;
        private String _displayName;
        private Canvas _canvas;
        private PropertyCollection _properties;

        /// <summary>
        /// Owning area, not checked for null here, but Control, canvas reading and AsTable all go
        /// through Area.Panel.Form.
        /// </summary>
        private Area _area;
        /// <summary>
        /// Cache for the Control property, filled on the first successful lookup.
        /// </summary>
        private Control _control;

        internal const String DATA_TABLE_TYPE_NAME = "Form.AreaItemTableType";

        /// <summary>
        /// </summary>
        /// <param name="area"></param>
        internal AreaItem(Area area)
        {
            _area = area;
            // Size starts at 1, and WriteXml omits the Size attribute when it is 1. An item saved
            // with the default therefore reads back as 1, because ReadXml only overwrites the
            // field when the attribute is present.
            _size = 1;
        }

        /// <summary>
        /// </summary>
        internal Guid Guid
        {
            get { return _guid; }
        }

        /// <summary>
        /// </summary>
        internal Guid ViewGuid
        {
            get { return _viewGuid; }
        }

        /// <summary>
        /// </summary>
        internal String ViewName
        {
            get { return _viewName; }
        }

        /// <summary>
        /// </summary>
        internal String ViewDisplayName
        {
            get { return _viewDisplayName; }
        }

        /// <summary>
        /// </summary>
        internal int ViewVersion
        {
            get { return _viewVersion; }
        }

        /// <summary>
        /// </summary>
        internal int Size
        {
            get { return _size; }
        }

        /// <summary>
        /// </summary>
        internal bool IsHidden
        {
            get { return _isHidden; }
        }

        /// <summary>
        /// </summary>
        internal String Name
        {
            get { return _name; }
        }

        /// <summary>
        /// </summary>
        internal String DisplayName
        {
            get { return _displayName; }
        }

        /// <summary>
        /// </summary>
        internal Canvas Canvas
        {
            get { return _canvas; }
        }

        /// <summary>
        /// </summary>
        internal PropertyCollection Properties
        {
            get
            {
                // Created on first access, so Properties never returns null; AsTable reads Count
                // through this getter and so leaves an empty collection on items that had none.
                if (_properties == null)
                {
                    _properties = new PropertyCollection();
                }

                return _properties;
            }
        }

        /// <summary>
        /// </summary>
        internal Area Area
        {
            get { return _area; }
        }

        /// <summary>
        /// </summary>
        internal Control Control
        {
            get
            {
                // The lookup walks Area, Panel and Form, stopping at the first null link, and
                // finds the control in the form's Controls by this item's Guid; once found, later
                // calls return the cached instance.
                if (_control == null)
                {
                    Area area = Area;

                    if (area != null)
                    {
                        Panel panel = area.Panel;

                        if (panel != null)
                        {
                            Form form = panel.Form;

                            if (form != null)
                            {
                                _control = form.Controls[_guid];
                            }
                        }
                    }
                }

                // Reached when any link in the chain is null or the lookup yields no control;
                // nothing is cached in that case, so the next call tries again.
                if (_control == null)
                {
                    throw new InvalidOperationException(SR.GetString("ErrorLinkedControlCouldNotBeFoundInContainer", GetType().Name, Guid));
                }

                return _control;
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="ax"></param>
        /// <exception cref="System.ArgumentNullException"></exception>
        internal void Save(ArchiveX ax)
        {
            if (ax == null)
            {
                throw new ArgumentNullException("ax");
            }

            // Fields are appended in a fixed order, ending with a canvas flag and, when true, the
            // canvas's own data; whatever reads this archive must consume them in the same
            // sequence. The owning area and the properties are not part of it.
            ax.AddGuid(_guid);
            ax.AddGuid(_viewGuid);
            ax.AddString(_viewName);
            ax.AddString(_viewDisplayName);
            ax.AddInt32(_viewVersion);
            ax.AddInt32(_size);
            ax.AddBool(_isHidden);
            ax.AddString(_name);
            ax.AddString(_displayName);

            if (_canvas != null)
            {
                ax.AddBool(true); // HasCanvas = true

                _canvas.Save(ax);
            }
            else
            {
                ax.AddBool(false); // HasCanvas = false
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="reader"></param>
        /// <exception cref="System.ArgumentNullException"></exception>
        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // The reader must be positioned on the Item element. Attributes are read first;
            // unknown names are ignored, and absent ones leave the constructor defaults, such as
            // Size 1.
            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();

                // Process the attributes first
                do
                {
                    switch (reader.Name)
                    {
                        case "ID":
                            _guid = new Guid(reader.Value);
                            break;

                        case "IsHidden":
                            // WriteXml emits bool.ToString(), which gives "True", while
                            // XmlConvert.ToBoolean accepts only lowercase "true" and "false" (or 1
                            // and 0), so the value is lowercased first.
                            _isHidden = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                            break;

                        case "ViewID":
                            _viewGuid = new Guid(reader.Value);
                            break;

                        case "ViewName":
                            _viewName = reader.Value;
                            break;

                        case "ViewDisplayName":
                            _viewDisplayName = reader.Value;
                            break;

                        case "ViewVersion":
                            _viewVersion = Convert.ToInt32(reader.Value);
                            break;

                        case "Size":
                            _size = Convert.ToInt32(reader.Value);
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());

                // Needed because the name and empty checks and ReadStartElement below must act on
                // the element, not on the last attribute visited.
                reader.MoveToElement(); // Moves from the attribute to the containing element
            }

            var elementName = reader.Name;
            // The name and empty flag are captured before ReadStartElement moves past the start
            // tag, after which they can no longer be read from it.
            var isEmptyElement = reader.IsEmptyElement;

            // Start processing elements
            reader.ReadStartElement(); // start at the first element after Item node

            // We will exit here if the Item node is self-closing (empty)
            if (isEmptyElement)
            {
                return;
            }

            // Loops until the end tag with this element's own name. Every branch advances the
            // reader (ReadElementString, the canvas read or Skip), which is what lets the loop
            // make progress.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != elementName)
            {
                switch (reader.Name)
                {
                    case "Name":
                        _name = reader.ReadElementString();

                        break;

                    case "DisplayName":
                        _displayName = reader.ReadElementString();

                        break;

                    case "Canvas":
                        // The canvas is built for the owning area's form, so this branch needs
                        // Area, Panel and Form to be set; Flow is the layout type assumed when the
                        // Canvas element has no LayoutType attribute.
                        _canvas = new Canvas(_area.Panel.Form);
                        _canvas.ReadXml(reader, LayoutType.Flow);
                        break;

                    default:
                        reader.Skip();

                        break;
                }
            }

            // Consumes the Item end tag so the caller's reader is left on the following node.
            reader.ReadEndElement();
        }

        /// <summary>
        /// </summary>
        /// <param name="writer"></param>
        /// <exception cref="System.ArgumentNullException"></exception>
        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // All attributes are written before any child element, as XmlWriter requires; the
            // caller has already opened the Item element. Optional attributes appear only when
            // they differ from their defaults: hidden true, a non-empty view Guid, a positive
            // version, non-empty names and a size other than 1.
            writer.WriteAttributeString("ID", _guid.ToString());

            if (_isHidden)
            {
                writer.WriteAttributeString("IsHidden", _isHidden.ToString());
            }

            if (!_viewGuid.Equals(Guid.Empty))
            {
                writer.WriteAttributeString("ViewID", _viewGuid.ToString());
            }

            if (_viewVersion > 0)
            {
                writer.WriteAttributeString("ViewVersion", _viewVersion.ToString(CultureInfo.InvariantCulture));
            }

            if (!String.IsNullOrEmpty(_viewName))
            {
                writer.WriteAttributeString("ViewName", _viewName);
            }

            if (!String.IsNullOrEmpty(_viewDisplayName))
            {
                writer.WriteAttributeString("ViewDisplayName", _viewDisplayName);
            }

            if (_size != 1)
            {
                writer.WriteAttributeString("Size", _size.ToString(CultureInfo.InvariantCulture));
            }

            // Write out elements
            if (!String.IsNullOrEmpty(_name))
            {
                writer.WriteElementString("Name", _name);
            }

            if (!String.IsNullOrEmpty(_displayName))
            {
                writer.WriteElementString("DisplayName", _displayName);
            }

            // The canvas is written only for items with no referenced view, so an item with a
            // ViewID never carries a Canvas element in this XML.
            if (_canvas != null && _viewGuid.Equals(Guid.Empty))
            {
                writer.WriteStartElement("Canvas");
                _canvas.WriteXml(writer, LayoutType.Flow);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="parents"></param>
        /// <param name="reader"></param>
        /// <exception cref="System.ArgumentNullException"></exception>
        internal static void Read(AreaCollection parents, IDataReader reader)
        {
            if (parents == null)
            {
                throw new ArgumentNullException("parents");
            }

            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            // Ordinals are resolved once before the loop; a missing column makes GetOrdinal throw
            // before any row is read.
            int idOrd = reader.GetOrdinal("ID");
            int areaIDOrd = reader.GetOrdinal("AreaID");
            int viewIDOrd = reader.GetOrdinal("ViewID");
            int viewNameOrd = reader.GetOrdinal("ViewName");
            int viewDisplayNameOrd = reader.GetOrdinal("ViewDisplayName");
            int viewVersionOrd = reader.GetOrdinal("ViewVersion");
            int sizeOrd = reader.GetOrdinal("Size");
            int hiddenOrd = reader.GetOrdinal("IsHidden");
            int nameOrd = reader.GetOrdinal("Name");
            int displayNameOrd = reader.GetOrdinal("DisplayName");
            int propertiesOrd = reader.GetOrdinal("Properties");
            int canvasOrd = reader.GetOrdinal("Canvas");

            // Holds the previous row's area so consecutive rows with the same AreaID reuse it; for
            // example, three rows for area A then one for B cost two lookups in parents.
            Area area = null;

            while (reader.Read())
            {
                // AreaID is read with GetGuid before any null check, so this column has to hold a
                // value in every row.
                Guid areaGuid = reader.GetGuid(areaIDOrd);

                if (area == null || (area.Guid != areaGuid))
                {
                    area = parents[areaGuid];
                }

                // Each row becomes a new item attached to the area; null columns leave the
                // constructor defaults, except version, hidden flag and names, which are set
                // explicitly.
                var item = new AreaItem(area);

                // Set the property instance as required.
                if (!reader.IsDBNull(idOrd))
                {
                    item._guid = reader.GetGuid(idOrd);
                   
                }

                // Set the property instance as required.
                if (!reader.IsDBNull(areaIDOrd))
                {
                    item._areaGuid = areaGuid;
                }

                // Set the property instance as required.
                if (!reader.IsDBNull(viewIDOrd))
                {
                    item._viewGuid = reader.GetGuid(viewIDOrd);
                }

                // Set the property instance as required.
                if (!reader.IsDBNull(viewNameOrd))
                {
                    item._viewName = reader.GetString(viewNameOrd);
                }

                // Set the property instance as required.
                if (!reader.IsDBNull(viewDisplayNameOrd))
                {
                    item._viewDisplayName = reader.GetString(viewDisplayNameOrd);
                }

                // Set the property instance as required.
                if (!reader.IsDBNull(viewVersionOrd))
                {
                    item._viewVersion = reader.GetInt32(viewVersionOrd);
                }
                else
                {
                    // NOTE: 0 means key fields points to data, so do not assume Latest i.e. -1.
                    item._viewVersion = 0;
                }

                // Set the property instance as required.
                if (!reader.IsDBNull(sizeOrd))
                {
                    item._size = reader.GetInt32(sizeOrd);
                }

                // Set the property instance as required.
                if (!reader.IsDBNull(hiddenOrd))
                {
                    item._isHidden = reader.GetBoolean(hiddenOrd);
                }
                else
                {
                    item._isHidden = false;
                }

                // Set the property instance as required.
                if (!reader.IsDBNull(nameOrd))
                {
                    item._name = reader.GetString(nameOrd);
                }
                else
                {
                    item._name = null;
                }

                // Set the property instance as required.
                if (!reader.IsDBNull(displayNameOrd))
                {
                    item._displayName = reader.GetString(displayNameOrd);
                }
                else
                {
                    item._displayName = null;
                }

                // Set the canvas
                if (!reader.IsDBNull(canvasOrd))
                {
                    // Canvas XML is parsed against the area's form with Flow as the default layout
                    // type; an empty string yields no canvas because FromXml returns null for it.
                    item._canvas = Canvas.FromXml(reader.GetString(canvasOrd), area.Panel.Form, LayoutType.Flow);
                }

                // Set the properties, if not null
                if (!reader.IsDBNull(propertiesOrd))
                {
                    item._properties = PropertyCollection.FromXml(reader.GetString(propertiesOrd));
                }

                // Items are appended in row order, so the reader's row order becomes the order
                // within each area.
                area.Items.Add(item);
            }
        }

        /// <summary>
        /// </summary>
        /// <returns></returns>
        internal static DataTable CreateTable()
        {
            // Column order matters: AsTable fills rows positionally, so any change here must be
            // mirrored in its Rows.Add arguments. FormID and Order exist only in the table; Read
            // does not look them up.
            return new DataTable()
            {
                Columns =
                {
                    {"ID", typeof (Guid)},
                    {"FormID",  typeof(Guid)},
                    {"AreaID", typeof (Guid)},
                    {"ViewID", typeof (Guid)},
                    {"ViewName", typeof (String)},
                    {"ViewDisplayName", typeof (String)},
                    {"ViewVersion", typeof (int)},
                    {"Order", typeof (int)},
                    {"Size", typeof (int)},
                    {"IsHidden", typeof (bool)},
                    {"Name", typeof (String)},
                    {"DisplayName", typeof (String)},
                    {"Canvas", typeof (String)},
                    {"Properties", typeof (String)}
                }
            };
        }

        /// <summary>
        /// </summary>
        /// <param name="item"></param>
        /// <param name="order"></param>
        /// <param name="table"></param>
        /// <returns></returns>
        internal static DataTable AsTable(AreaItem item, int order, DataTable table = null)
        {
            // Appends to the given table, or to a fresh one from CreateTable when none is passed,
            // so repeated calls can collect many items in one table; that same table is returned.
            DataTable tbl = table ?? CreateTable();

            // The canvas is stored as XML wrapped in its own Canvas element, written with Section
            // as the default layout type; properties become XML only when the collection has
            // entries, otherwise null.
            String canvas = (item._canvas != null) ? Canvas.AsTableXml(item._canvas) : null;
            String properties = (item.Properties.Count > 0) ? item.Properties.ToXml(false) : null;

            // An empty view Guid is stored as null and a null Name as an empty string, while
            // DisplayName and the view name fields pass through unchanged; the FormID column needs
            // Area.Panel.Form to be set.
            tbl.Rows.Add(
                item.Guid,
                item.Area.Panel.Form.Guid,
                item.Area.Guid,
                item.ViewGuid != Guid.Empty ? (Guid?) item.ViewGuid : null,
                item.ViewName,
                item.ViewDisplayName,
                item.ViewVersion,
                order,
                item.Size,
                item.IsHidden,
                item.Name ?? string.Empty,
                item.DisplayName,
                canvas,
                properties);

            return tbl;
        }
    }
}
