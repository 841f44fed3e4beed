/*
 * Holds one panel of a form: its identifier, layout, name, display name and an optional collection
 * of areas. It moves that state between a database reader, XML, a binary archive and a data table.
 * The two static Read methods build panels from database rows, add each one to its owning form's
 * Panels, and also return them in a new collection. ReadXml fills a panel that a collection has
 * already created for a known form. Save writes a fixed-order archive, WriteXml writes into an
 * element the caller has opened, and CreateTable with AsTable flatten panels into table rows.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
    internal sealed class Panel
    {
        #region Constants

        internal const String COLLECTION_NODE_NAME = "Panels";

        /// <summary>
        /// Element name for each panel; PanelCollection matches it when reading and writes it
        /// around every panel.
        /// </summary>
        internal const String ITEM_NODE_NAME = "Panel";

        #endregion

        #region Fields (Private)

        private Guid _guid;

        private PanelLayout _layout;

        private String _name;

        private String _displayName;

        private AreaCollection _areas;

        /// <summary>
        /// Owning form's identifier; it starts as the parent's Guid and is overwritten by the
        /// FormID column in the database readers.
        /// </summary>
        private Guid _formID;

        private Form _form;

        /// <summary>
        /// Cached result of the Control lookup, filled on the first access that succeeds.
        /// </summary>
        private Control _control;

        #endregion

        #region Constructors

        /// <summary>
        /// A null parent is accepted and leaves the form reference null and the form identifier as
        /// Guid.Empty, in which case Control can only throw.
        /// </summary>
        internal Panel(Form parent)
        {
            if (parent != null)
            {
                _form = parent;
                _formID = parent.Guid;
            }
        }

        #endregion

        #region Properties (Internal)

        internal Guid Guid
        {
            get => _guid;
        }

        internal String Name
        {
            get => _name;
        }

        internal String DisplayName
        {
            get => _displayName;
        }

        internal Form Form
        {
            get => _form;
        }

        /// <summary>
        /// Created on first access, so merely reading this makes Save record the areas flag as true
        /// and write an empty collection, while WriteXml still omits the element because it checks
        /// Count.
        /// </summary>
        internal AreaCollection Areas
        {
            get
            {
                if (_areas == null)
                {
                    _areas = new AreaCollection();
                }

                return _areas;
            }
        }

        /// <summary>
        /// Resolves the control whose key in the form's Controls equals this panel's Guid and
        /// caches it; the lookup is repeated on each access until it succeeds. Throws
        /// InvalidOperationException when there is no form or no matching control, instead of
        /// returning null.
        /// </summary>
        internal Control Control
        {
            get
            {
                Form f = Form;
                if (_control == null && f != null)
                {
                    _control = f.Controls[_guid];
                }

                if (_control == null)
                {
                    throw new InvalidOperationException(SR.GetString("ErrorLinkedControlCouldNotBeFoundInContainer", GetType().Name, Guid));
                }

                return _control;
            }
        }

        #endregion

        #region Methods (Internal)

        /// <summary>
        /// Writes guid, layout as Int32, name, display name, then a flag telling whether an area
        /// collection exists, followed by that collection; whatever reads the archive must take the
        /// values in exactly this order.
        /// </summary>
        internal void Save(ArchiveX ax)
        {
            if (ax == null)
            {
                throw new ArgumentNullException(nameof(ax));
            }

            ax.AddGuid(_guid);
            ax.AddInt32((int)_layout);
            ax.AddString(_name);
            ax.AddString(_displayName);
            ax.AddBool(_areas != null);
            if (_areas != null)
            {
                _areas.Save(ax);
            }
        }

        /// <summary>
        /// Reads every remaining row for one form. Column ordinals are looked up by name before the
        /// loop, so a missing column fails before any row is read. A null column leaves the
        /// constructor default; in particular a null FormID keeps the parent's Guid, which then
        /// passes the ownership check below.
        /// </summary>
        internal static PanelCollection Read(Form parent, IDataReader reader)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(nameof(parent));
            }

            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            PanelCollection collection = new PanelCollection();

            Int32 oguid = reader.GetOrdinal("ID");
            Int32 oformId = reader.GetOrdinal("FormID");
            Int32 olayoutId = reader.GetOrdinal("LayoutID");
            Int32 oname = reader.GetOrdinal("Name");
            Int32 odisplayName = reader.GetOrdinal("DisplayName");

            while (reader.Read())
            {
                Panel panel = new Panel(parent);

                if (!reader.IsDBNull(oguid))
                {
                    panel._guid = reader.GetGuid(oguid);
                }

                if (!reader.IsDBNull(oformId))
                {
                    panel._formID = reader.GetGuid(oformId);
                }

                if (!reader.IsDBNull(olayoutId))
                {
                    panel._layout = (PanelLayout)reader.GetInt32(olayoutId);
                }

                if (!reader.IsDBNull(oname))
                {
                    panel._name = reader.GetString(oname);
                }

                if (!reader.IsDBNull(odisplayName))
                {
                    panel._displayName = reader.GetString(odisplayName);
                }

                // A row belonging to another form aborts the read with ArgumentException, while
                // panels from earlier rows stay added to the parent's Panels.
                if (parent.Guid != panel._formID)
                {
                    throw new System.ArgumentException();
                }

                // Each panel goes into both the form's own Panels and the returned collection, so
                // a duplicate ID among the rows throws on the first Add.
                parent.Panels.Add(panel);
                collection.Add(panel);
            }

            return collection;
        }

        /// <summary>
        /// Reads rows for several forms at once, taking each row's form from parents by its FormID.
        /// The form is looked up again only when FormID differs from the previous row, so rows with
        /// FormIDs A, A, B, A cost three lookups, and rows sorted by FormID need one per form.
        /// </summary>
        internal static PanelCollection Read(SourceCode.Forms.Runtime.FormCollection parents, IDataReader reader)
        {
            if (parents == null)
            {
                throw new ArgumentNullException(nameof(parents));
            }

            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            PanelCollection collection = new PanelCollection();

            Int32 oguid = reader.GetOrdinal("ID");
            Int32 oformId = reader.GetOrdinal("FormID");
            Int32 olayoutId = reader.GetOrdinal("LayoutID");
            Int32 oname = reader.GetOrdinal("Name");
            Int32 odisplayName = reader.GetOrdinal("DisplayName");
            Form parent = null;
            while (reader.Read())
            {
                Guid formGuid = reader.GetGuid(oformId);
                if (parent == null || parent.Guid != formGuid)
                {
                    parent = parents[formGuid];
                }

                Panel panel = new Panel(parent);

                if (!reader.IsDBNull(oguid))
                {
                    panel._guid = reader.GetGuid(oguid);
                }

                if (!reader.IsDBNull(oformId))
                {
                    panel._formID = reader.GetGuid(oformId);
                }

                if (!reader.IsDBNull(olayoutId))
                {
                    panel._layout = (PanelLayout)reader.GetInt32(olayoutId);
                }

                if (!reader.IsDBNull(oname))
                {
                    panel._name = reader.GetString(oname);
                }

                if (!reader.IsDBNull(odisplayName))
                {
                    panel._displayName = reader.GetString(odisplayName);
                }

                parent.Panels.Add(panel);
                collection.Add(panel);
            }

            return collection;
        }

        /// <summary>
        /// Expects the reader on the panel's start element. The ID and Layout attributes are taken
        /// first; Layout is matched to a PanelLayout name without regard to case, and an unknown
        /// name or a malformed ID throws. Child elements are then read until the end tag with the
        /// same name, and unknown children are skipped.
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }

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

                        case "Layout":
                            _layout = (PanelLayout)Enum.Parse(typeof(PanelLayout), reader.Value, true);
                            break;
                    }
                } while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }

            String name = reader.Name;
            Boolean isEmpty = reader.IsEmptyElement;

            reader.ReadStartElement();

            // A self-closing panel element has no end tag, and ReadStartElement has already moved
            // past it, so ReadEndElement must not be called.
            if (isEmpty)
            {
                return;
            }

            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != name)
            {
                switch (reader.Name)
                {
                    case "Name":
                        _name = reader.ReadElementString();
                        break;

                    case "DisplayName":
                        _displayName = reader.ReadElementString();
                        break;

                    // A new area collection replaces any earlier one and is given this panel as
                    // its owner.
                    case "Areas":
                        _areas = new AreaCollection();
                        _areas.ReadXml(reader, this);
                        break;

                    default:
                        reader.Skip();
                        break;
                }
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes attributes first, so the caller must have opened the panel element and written
        /// nothing else into it yet. An empty or null name or display name is left out and reads
        /// back as null; areas are written only when at least one exists.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.WriteAttributeString("ID", _guid.ToString());
            writer.WriteAttributeString("Layout", _layout.ToString());
            if (!String.IsNullOrEmpty(_name))
            {
                writer.WriteElementString("Name", _name);
            }

            if (!String.IsNullOrEmpty(_displayName))
            {
                writer.WriteElementString("DisplayName", _displayName);
            }

            if (_areas != null && _areas.Count > 0)
            {
                writer.WriteStartElement("Areas");
                _areas.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        #endregion

        #region Constants (Internal)

        internal const String DATA_TABLE_TYPE_NAME = "Form.PanelTableType";

        #endregion

        #region Methods (Internal, Static)

        /// <summary>
        /// Builds an empty table whose column order, ID, Layout, FormID, Name, DisplayName, Order,
        /// is the order AsTable relies on when it adds values by position. Layout is a string
        /// column here, unlike the Int32 LayoutID column the database readers expect.
        /// </summary>
        internal static DataTable CreateTable()
        {
            return new DataTable
            {
                Columns =
                    {
                        {
                            "ID", typeof(Guid)
                        },

                        {
                            "Layout", typeof(String)
                        },

                        {
                            "FormID", typeof(Guid)
                        },

                        {
                            "Name", typeof(String)
                        },

                        {
                            "DisplayName", typeof(String)
                        },

                        {
                            "Order", typeof(Int32)
                        }
                    }
            };
        }

        /// <summary>
        /// Appends one row for item and returns the table. Passing the table from an earlier call
        /// collects several panels in one table, while passing null starts a new one. The layout is
        /// stored by enum name, and order is the position the caller supplies, which the panel
        /// itself does not keep.
        /// </summary>
        internal static DataTable AsTable(Panel item, Int32 order, DataTable table = null)
        {
            DataTable dt = table ?? CreateTable();
            dt.Rows.Add(
                        item.Guid, item._layout.ToString(), item._formID, item.Name,
                        item.DisplayName, order);
            return dt;
        }

        #endregion
    }
}
