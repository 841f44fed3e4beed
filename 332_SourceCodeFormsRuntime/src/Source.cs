/*
 * Holds one data source attached to a view: its identity, the kind and version of the object it
 * points at, an optional context, and field and property collections created on demand. Instances
 * are filled from XML through ReadXml, or from data reader rows through the two static Read
 * overloads, which also add each new item to its view's Sources. The same state goes out again
 * through WriteXml, through Save into an ArchiveX stream, or as a DataTable row built by
 * CreateTable and AsTable, whose column order must stay in step with each other.
 */
using System.Data;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
   internal sealed class Source
   {
      /// <summary>
      /// A null parent leaves both the view and its guid at their defaults; the row readers later
      /// overwrite the guid from the ViewID column when that column is not null.
      /// </summary>
      internal Source(View parent)
      {
         if (parent != null)
         {
            _view = parent;
            _viewGuid = parent.Guid;
         }
      }

      internal View View
      {
         get { return _view; }
      }

      internal System.Guid Guid
      {
         get { return _guid; }
      }

      internal string Name
      {
         get { return _name; }
      }

      internal ViewSourceType SourceType
      {
         get { return _sourceType; }
      }

      internal string SourceID
      {
         get { return _sourceID; }
      }

      internal string SourceName
      {
         get { return _sourceName; }
      }

      internal string SourceDisplayName
      {
         get { return _sourceDisplayName; }
      }

      internal int SourceVersion
      {
         get { return _sourceVersion; }
      }

      internal SourceContextType ContextType
      {
         get { return _contextType; }
      }

      internal string ContextID
      {
         get { return _contextID; }
      }

      /// <summary>
      /// Created empty on first access, so reading this property gives an item with no fields an
      /// empty collection; Save and WriteXml still skip it while its Count is 0.
      /// </summary>
      internal FieldCollection Fields
      {
         get
         {
            if (_fields == null)
               _fields = new FieldCollection();

            return _fields;
         }
      }

      internal PropertyCollection Properties
      {
         get
         {
            if (_properties == null)
               _properties = new PropertyCollection();

            return _properties;
         }
      }

      /// <summary>
      /// Writes the values in a fixed sequence that forms the archive layout: guid, name, source
      /// type as an int, three source strings, version, context type as an int, context ID, then
      /// the two optional collections. Changing the order or number of these calls shifts every
      /// value that follows.
      /// </summary>
      internal void Save(ArchiveX ax)
      {
         if (ax == null)
            throw new System.ArgumentNullException("ax");

         ax.AddGuid(_guid);
         ax.AddString(_name);
         ax.AddInt32((int)_sourceType);
         ax.AddString(_sourceID);
         ax.AddString(_sourceName);
         ax.AddString(_sourceDisplayName);
         ax.AddInt32(_sourceVersion);
         ax.AddInt32((int)_contextType);
         ax.AddString(_contextID);

         // A presence flag comes before each collection; false is written both when the collection
         // was never created and when it is empty, so the two cases look the same in the archive.
         if (_properties != null && _properties.Count > 0)
         {
            ax.AddBool(true);
            _properties.Save(ax);
         }
         else
            ax.AddBool(false);

         if (_fields != null && _fields.Count > 0)
         {
            ax.AddBool(true);
            _fields.Save(ax);
         }
         else
            ax.AddBool(false);
      }

      /// <summary>
      /// Expects the reader to be positioned on the Source element itself; attributes are read
      /// first, then the child elements, and the reader is left just past the matching end tag.
      /// </summary>
      internal void ReadXml(XmlReader reader)
      {
         if (reader == null)
            throw new System.ArgumentNullException("reader");

         #region Attributes

         // Unknown attribute names are ignored. The enum values are parsed case-insensitively,
         // while a malformed ID or SourceVersion makes the Guid constructor or Convert throw and
         // stops the read.
         if (reader.HasAttributes)
         {
            reader.MoveToFirstAttribute();

            do
            {
               switch (reader.Name)
               {
                  case "ID":
                     _guid = new System.Guid(reader.Value);
                     break;

                  case "ContextType":
                     _contextType = (SourceContextType)System.Enum.Parse(typeof(SourceContextType), reader.Value, true);
                     break;

                  case "ContextID":
                     _contextID = reader.Value;
                     break;

                  case "SourceType":
                     _sourceType = (ViewSourceType)System.Enum.Parse(typeof(ViewSourceType), reader.Value, true);
                     break;

                  case "SourceID":
                     _sourceID = reader.Value;
                     break;

                  case "SourceName":
                     _sourceName = reader.Value;
                     break;

                  case "SourceDisplayName":
                     _sourceDisplayName = reader.Value;
                     break;

                  case "SourceVersion":
                     _sourceVersion = System.Convert.ToInt32(reader.Value);
                     break;
               }
            }
            while (reader.MoveToNextAttribute());

            // Returns from the attribute nodes to the element so that Name and IsEmptyElement
            // below refer to the Source element.
            reader.MoveToElement();
         }

         #endregion

         // The name and emptiness are captured before ReadStartElement moves the reader on; a
         // self-closing Source element has no end tag, so the method must return before the loop
         // and ReadEndElement.
         string nodeName = reader.Name;
         bool isEmptyElement = reader.IsEmptyElement;
         reader.ReadStartElement();

         if (isEmptyElement)
            return;

         #region Elements

         // Loops until the end tag with the same name as the opening one. Each case has to move
         // the reader past its child element, otherwise the loop would see the same node again;
         // unknown children are skipped whole.
         while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == nodeName))
         {
            switch (reader.Name)
            {
               case "Name":
                  _name = reader.ReadElementString();
                  break;

               case "Fields":
                  // A fresh collection replaces any earlier one, and this source is passed in as
                  // the owner of the fields being read.
                  _fields = new FieldCollection();
                  _fields.ReadXml(reader, this);
                  break;

               case "Properties":
                  _properties = new PropertyCollection();
                  _properties.ReadXml(reader);
                  break;

               default:
                  reader.Skip();
                  break;
            }
         }

         #endregion

         reader.ReadEndElement();
      }

      /// <summary>
      /// Writes only attributes and child content; the caller writes the enclosing Source element,
      /// as SourceCollection.WriteXml does. All attributes come before the first child element, as
      /// XmlWriter requires.
      /// </summary>
      internal void WriteXml(XmlWriter writer)
      {
         if (writer == null)
            throw new System.ArgumentNullException("writer");

         writer.WriteAttributeString("ID", _guid.ToString());
         writer.WriteAttributeString("SourceType", _sourceType.ToString());

         // Null or empty strings and a version of 0 are left out, so reading the result back
         // leaves those fields at null or 0.
         if (!string.IsNullOrEmpty(_sourceID))
            writer.WriteAttributeString("SourceID", _sourceID);

         if (!string.IsNullOrEmpty(_sourceName))
            writer.WriteAttributeString("SourceName", _sourceName);

         if (!string.IsNullOrEmpty(_sourceDisplayName))
            writer.WriteAttributeString("SourceDisplayName", _sourceDisplayName);

         if (_sourceVersion != 0)
            writer.WriteAttributeString("SourceVersion", _sourceVersion.ToString());

         // The context type is written only together with a non-empty context ID, so a context
         // type set without an ID does not survive a round trip.
         if (!string.IsNullOrEmpty(_contextID))
         {
            writer.WriteAttributeString("ContextType", _contextType.ToString());
            writer.WriteAttributeString("ContextID", _contextID);
         }

         if (Name != null)
            writer.WriteElementString("Name", Name);

         if (_properties != null && _properties.Count > 0)
         {
            writer.WriteStartElement("Properties");
            _properties.WriteXml(writer);
            writer.WriteEndElement();
         }

         if (_fields != null && _fields.Count > 0)
         {
            writer.WriteStartElement("Fields");
            _fields.WriteXml(writer);
            writer.WriteEndElement();
         }
      }

      /// <summary>
      /// Turns each row of the reader into a Source owned by parent and adds it to parent.Sources
      /// and to the returned collection. Column ordinals are resolved once up front, so a missing
      /// column fails before any row is read.
      /// </summary>
      internal static SourceCollection Read(View parent, IDataReader reader)
      {
         if (parent == null)
            throw new System.ArgumentNullException("parent");

         if (reader == null)
            throw new System.ArgumentNullException("reader");

         int xID = reader.GetOrdinal("ID");
         int xViewID = reader.GetOrdinal("ViewID");
         int xName = reader.GetOrdinal("Name");
         int xSourceType = reader.GetOrdinal("SourceTypeID");
         int xSourceID = reader.GetOrdinal("SourceID");
         int xSourceName = reader.GetOrdinal("SourceName");
         int xSourceDisplayName = reader.GetOrdinal("SourceDisplayName");
         int xSourceVersion = reader.GetOrdinal("SourceVersion");
         int xContextType = reader.GetOrdinal("ContextTypeID");
         int xContextID = reader.GetOrdinal("ContextID");
         int xProperties = reader.GetOrdinal("Properties");

         SourceCollection items = new SourceCollection();

         while (reader.Read())
         {
            Source item = new Source(parent);

            // A DBNull column leaves the field at its default; for ViewID that default is
            // parent.Guid, set by the constructor.
            if (!reader.IsDBNull(xID))
               item._guid = reader.GetGuid(xID);
            if (!reader.IsDBNull(xViewID))
               item._viewGuid = reader.GetGuid(xViewID);
            if (!reader.IsDBNull(xName))
               item._name = reader.GetString(xName);
            if (!reader.IsDBNull(xSourceType))
               item._sourceType = (ViewSourceType)reader.GetInt32(xSourceType);
            if (!reader.IsDBNull(xSourceID))
               item._sourceID = reader.GetString(xSourceID);
            if (!reader.IsDBNull(xSourceName))
               item._sourceName = reader.GetString(xSourceName);
            if (!reader.IsDBNull(xSourceDisplayName))
               item._sourceDisplayName = reader.GetString(xSourceDisplayName);
            if (!reader.IsDBNull(xSourceVersion))
               item._sourceVersion = reader.GetInt32(xSourceVersion);
            if (!reader.IsDBNull(xContextType))
               item._contextType = (SourceContextType)reader.GetInt32(xContextType);
            if (!reader.IsDBNull(xContextID))
               item._contextID = reader.GetString(xContextID);
            // The Properties column holds XML text that is parsed into a collection; a null column
            // clears the field explicitly.
            if (!reader.IsDBNull(xProperties))
               item._properties = PropertyCollection.FromXml(reader.GetString(xProperties));
            else
               item._properties = null;

            // Every row must belong to parent: a row whose non-null ViewID differs throws
            // ArgumentException, and items added for earlier rows stay in parent.Sources. For rows
            // with ViewID parent.Guid and then another guid, the first is added and the second
            // throws.
            if (parent.Guid != item._viewGuid)
               throw new System.ArgumentException();

            parent.Sources.Add(item);
            items.Add(item);
         }

         return items;
      }

      /// <summary>
      /// Loads sources for several views from one reader; each row picks its owner through its own
      /// ViewID column instead of being checked against a single parent.
      /// </summary>
      internal static SourceCollection Read(ViewCollection parents, IDataReader reader)
      {
         if (parents == null)
            throw new System.ArgumentNullException("parents");

         if (reader == null)
            throw new System.ArgumentNullException("reader");

         int xID = reader.GetOrdinal("ID");
         int xViewID = reader.GetOrdinal("ViewID");
         int xName = reader.GetOrdinal("Name");
         int xSourceType = reader.GetOrdinal("SourceTypeID");
         int xSourceID = reader.GetOrdinal("SourceID");
         int xSourceName = reader.GetOrdinal("SourceName");
         int xSourceDisplayName = reader.GetOrdinal("SourceDisplayName");
         int xSourceVersion = reader.GetOrdinal("SourceVersion");
         int xContextType = reader.GetOrdinal("ContextTypeID");
         int xContextID = reader.GetOrdinal("ContextID");
         int xProperties = reader.GetOrdinal("Properties");

         SourceCollection items = new SourceCollection();
         View parent = null;

         while (reader.Read())
         {
            System.Guid viewID = reader.GetGuid(xViewID);

            // The last view found is reused while consecutive rows share its guid, so rows sorted
            // by view need one lookup per run; for ViewIDs A, A, B, A the lookup happens three
            // times.
            if (parent == null || parent.Guid != viewID)
               parent = parents[viewID];

            Source item = new Source(parent);

            if (!reader.IsDBNull(xID))
               item._guid = reader.GetGuid(xID);
            if (!reader.IsDBNull(xViewID))
               item._viewGuid = reader.GetGuid(xViewID);
            if (!reader.IsDBNull(xName))
               item._name = reader.GetString(xName);
            if (!reader.IsDBNull(xSourceType))
               item._sourceType = (ViewSourceType)reader.GetInt32(xSourceType);
            if (!reader.IsDBNull(xSourceID))
               item._sourceID = reader.GetString(xSourceID);
            if (!reader.IsDBNull(xSourceName))
               item._sourceName = reader.GetString(xSourceName);
            if (!reader.IsDBNull(xSourceDisplayName))
               item._sourceDisplayName = reader.GetString(xSourceDisplayName);
            if (!reader.IsDBNull(xSourceVersion))
               item._sourceVersion = reader.GetInt32(xSourceVersion);
            if (!reader.IsDBNull(xContextType))
               item._contextType = (SourceContextType)reader.GetInt32(xContextType);
            if (!reader.IsDBNull(xContextID))
               item._contextID = reader.GetString(xContextID);
            if (!reader.IsDBNull(xProperties))
               item._properties = PropertyCollection.FromXml(reader.GetString(xProperties));
            else
               item._properties = null;

            parent.Sources.Add(item);
            items.Add(item);
         }

         return items;
      }

      /// <summary>
      /// Builds an empty table whose column order is the positional order AsTable passes to
      /// Rows.Add; reorder both together or values land in the wrong columns. Its SourceType and
      /// ContextType columns are named differently from the SourceTypeID and ContextTypeID columns
      /// the Read overloads expect.
      /// </summary>
      internal static DataTable CreateTable()
      {
         DataTable table = new DataTable
         {
            Columns =
            {
               { "ID", typeof(System.Guid) },
               { "ViewID", typeof(System.Guid) },
               { "SourceType", typeof(string) },
               { "SourceID", typeof(string) },
               { "SourceName", typeof(string) },
               { "SourceDisplayName", typeof(string) },
               { "SourceVersion", typeof(int) },
               { "ContextType", typeof(string) },
               { "ContextID", typeof(string) },
               { "Name", typeof(string) },
               { "Properties", typeof(string) }
            }
         };

         return table;
      }

      /// <summary>
      /// Appends one row for item and returns the table; passing the same table across calls
      /// collects many sources in one table, while a null table starts a new one.
      /// </summary>
      internal static DataTable AsTable(Source item, DataTable table = null)
      {
         DataTable tbl = table ?? CreateTable();

         // Properties are serialized only when there is at least one, otherwise the column gets
         // null; reading item.Properties creates an empty collection on the item as a side effect.
         string properties = item.Properties.Count > 0 ? item.Properties.ToXml(false) : null;

         tbl.Rows.Add(item.Guid, item._viewGuid, item.SourceType, item.SourceID, item.SourceName, item.SourceDisplayName,
                      item.SourceVersion, item.ContextType, item.ContextID, item.Name ?? string.Empty, properties);

         return tbl;
      }

      /// <summary>
      /// Kept apart from _view so the row readers can record the ViewID column independently of the
      /// View object.
      /// </summary>
      private System.Guid _viewGuid;
      private View _view;
      private System.Guid _guid;
      private string _name;
      private ViewSourceType _sourceType;
      private string _sourceID;
      private string _sourceName;
      private string _sourceDisplayName;
      private int _sourceVersion;
      private SourceContextType _contextType;
      private string _contextID;
      /// <summary>
      /// Both collections stay null until first accessed or read; Save and WriteXml treat null and
      /// empty alike.
      /// </summary>
      private FieldCollection _fields;
      private PropertyCollection _properties;

      internal const string COLLECTION_NODE_NAME = "Sources";
      internal const string ITEM_NODE_NAME = "Source";
      internal const string DATA_TABLE_TYPE_NAME = "Form.SourceTableType";
   }
}
