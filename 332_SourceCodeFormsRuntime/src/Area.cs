/*
 * Holds one area of a panel: its Guid, a size and an optional item collection, and moves that
 * state between a binary ArchiveX stream, XML and ADO.NET rows. XML reading and the static row
 * reader set the Guid and size. The constructor only binds the owning panel and sets size to 1,
 * and the XML writer treats 1 as the value it need not write. The linked control is found lazily
 * through Panel.Form.Controls by the area's Guid, so it resolves only once the panel's form holds
 * a control with that Guid. CreateTable and AsTable build the row shape the row reader expects,
 * plus FormID and Order.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
    /// <summary>
    /// An Area has Guid.Empty until ReadXml or Read assigns one, so lookups and collection keys
    /// based on Guid only work after loading.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Excessive Class Coupling is restricted to less than 50, but is at 51")]
    internal sealed class Area
    {
        #region Fields

        internal const String COLLECTION_NODE_NAME = "Areas";
        internal const String ITEM_NODE_NAME = "Area";
        private Guid _guid;
        private Int32 _size;
        private Panel _panel;
        /// <summary>
        /// Cache for the resolved control; it stays null until a lookup through the form succeeds.
        /// </summary>
        private Control _control;
        /// <summary>
        /// Null means no item collection was ever created or read; Save and WriteXml test for this
        /// instead of forcing one into existence.
        /// </summary>
        private AreaItemCollection _items;
        internal const String DATA_TABLE_TYPE_NAME = "Form.AreaTableType";

        #endregion

        #region Constructors

        /// <summary>
        /// Size starts at 1, which both XML and row loading keep when the source gives no size.
        /// </summary>
        internal Area(Panel panel)
        {
            _panel = panel;
            _size = 1;
        }

        #endregion

        #region Read-Only Properties

        internal Guid Guid
        {
            get { return _guid; }
        }

        internal Int32 Size
        {
            get { return _size; }
        }

        internal Panel Panel
        {
            get { return _panel; }
        }

        internal Control Control
        {
            get
            {
                // A failed lookup is not cached, so each read retries until the form contains a
                // control with this Guid.
                if(_control == null)
                {
                    Panel panel = this.Panel;
                    if(panel != null)
                    {
                        Form form = panel.Form;
                        if(form != null)
                        {
                            _control = form.Controls[_guid];
                        }
                    }                    
                }

                // Reached when the panel, its form or the matching control is missing; the caller
                // gets an exception rather than null.
                if(_control == null)
                {
                    throw new InvalidOperationException(SR.GetString("ErrorLinkedControlCouldNotBeFoundInContainer", this.GetType().Name, this.Guid));
                }

                return _control;
            }
        }

        internal AreaItemCollection Items
        {
            get
            {
                // Creating the collection here makes Save later write the has-items flag as true,
                // even if the collection stays empty.
                if(_items == null)
                {
                    _items = new AreaItemCollection();
                }

                return _items;
            }
        }

        #endregion

        #region Methods

        internal void Save(ArchiveX ax)
        {
            #region Sanity Checks

            if(ax == null)
            {
                throw new ArgumentNullException("ax");
            }

            #endregion

            // The write order is the archive layout: Guid, size, a has-items flag, then the items
            // only when the flag is true.
            ax.AddGuid(_guid);
            ax.AddInt32(_size);
            ax.AddBool(_items != null);
            if(_items != null)
            {
                _items.Save(ax);
            }
        }

        internal void ReadXml(XmlReader reader)
        {
            #region Sanity Checks

            if(reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            #endregion

            #region Attributes

            if(reader.HasAttributes)
            {
                // Only ID and Size are read; other attributes are ignored, and a missing Size
                // leaves the constructor's 1.
                reader.MoveToFirstAttribute();
                do
                {
                    switch(reader.Name)
                    {
                        case "ID":
                            {
                                _guid = new Guid(reader.Value);
                                break;
                            }

                        case "Size":
                            {
                                _size = Convert.ToInt32(reader.Value);
                                break;
                            }
                    }
                } while(reader.MoveToNextAttribute());
                // Returns the reader to the element itself so that Name and IsEmptyElement below
                // describe the element, not its last attribute.
                reader.MoveToElement();
            }

            #endregion

            #region Nodes

            // The element name is kept so the loop stops at this element's own end tag.
            String startNodeName = reader.Name;
            Boolean isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if(isEmpty)
            {
                // A self-closing element has no end tag, so calling ReadEndElement would fail.
                return;  // Guard for an empty element
            }

            while(reader.NodeType != XmlNodeType.EndElement || reader.Name != startNodeName)
            {
                switch(reader.Name)
                {
                    case "Items":
                        {
                            // A later Items element replaces any earlier one; children that are
                            // not Items are skipped.
                            _items = new AreaItemCollection();
                            _items.ReadXml(reader, this);
                            break;
                        }

                    default:
                        {
                            reader.Skip();
                            break;
                        }
                }
            }

            reader.ReadEndElement();

            #endregion
        }

        internal void WriteXml(XmlWriter writer)
        {
            #region Sanity Checks

            if(writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            #endregion

            #region Attributes

            writer.WriteAttributeString("ID", _guid.ToString());
            // Size 1 is left out; reading the element back yields 1 again from the constructor.
            if(_size != 1)
            {
                writer.WriteAttributeString("Size", _size.ToString(CultureInfo.InvariantCulture));
            }

            #endregion

            #region Nodes

            // An empty or never-created collection writes no Items element, so an empty collection
            // reads back as null.
            if(_items != null && _items.Count > 0)
            {
                writer.WriteStartElement("Items");
                _items.WriteXml(writer);
                writer.WriteEndElement();
            }

            #endregion
        }

        internal static AreaCollection Read(PanelCollection parents, IDataReader reader)
        {
            #region Sanity Checks

            if(parents == null)
            {
                throw new ArgumentNullException("parents");
            }
            else if(reader == null)
            {
                throw new ArgumentNullException("reader");
            }

            #endregion

            AreaCollection result = new AreaCollection();
            // Column ordinals are resolved once, before the loop, instead of per row.
            Int32 idOrdinal = reader.GetOrdinal("ID");
            Int32 panelIDOrdinal = reader.GetOrdinal("PanelID");
            Int32 sizeOrdinal = reader.GetOrdinal("Size");

            Panel parent = null;
            while(reader.Read())
            {
                Guid panelID = reader.GetGuid(panelIDOrdinal);
                // The parent lookup is repeated only when PanelID changes between rows; runs of
                // rows for one panel reuse it.
                if(parent == null ||
                    parent.Guid != panelID)
                {
                    parent = parents[panelID];
                }

                Area output = new Area(parent);
                // A null ID leaves Guid.Empty and a null Size leaves 1.
                if(!reader.IsDBNull(idOrdinal))
                {
                    output._guid = reader.GetGuid(idOrdinal);
                }
                if(!reader.IsDBNull(sizeOrdinal))
                {
                    output._size = reader.GetInt32(sizeOrdinal);
                }
                // Each area is attached to its panel and also returned in a flat collection of all
                // areas read.
                parent.Areas.Add(output);

                result.Add(output);
            }

            return result;
        }

        internal static DataTable CreateTable()
        {
            // The column order must match the value order in AsTable, which adds rows
            // positionally.
            return new DataTable
            {
                Columns =
                    {
                        { "ID", typeof(Guid) },
                        { "FormID", typeof(Guid) },
                        { "PanelID", typeof(Guid) },
                        { "Order", typeof(Int32) },
                        { "Size", typeof(Int32) }
                    }
            };
        }

        internal static DataTable AsTable(Area item, Int32 order, DataTable table = null)
        {
            // Passing an existing table appends to it, so one table can collect rows for many
            // areas; the caller supplies each Order value.
            DataTable result = table ?? CreateTable();
            result.Rows.Add(new Object[] { item.Guid, item.Panel.Form.Guid, item.Panel.Guid, order, item.Size });
            return result;
        }

        #endregion
    }
}
