/*
 * Represents a validation group: an ID, name, message, order, a set of logical-expression
 * conditions and the controls it covers. It is loaded from XML through ReadXml, or from data
 * reader rows by four Read overloads that attach each group to a single Form or View, or to the
 * matching owner found in a Form or View collection. WriteXml and Save write it back, and
 * CreateTable with AsTable shape it as a table row. Order is set only by the two single-parent
 * Read overloads; ReadXml, WriteXml and Save do not carry it.
 */
using System.Data;
using System.Xml;
using SourceCode.Forms.Runtime.Filters;
using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime
{
   internal sealed class ValidationGroup
   {
      public ValidationGroup()
      {
      }

      internal System.Guid Guid
      {
         get { return _guid; }
      }

      internal string Name
      {
         get { return _name; }
      }

      internal string Message
      {
         get { return _message; }
      }

      internal int Order
      {
         get { return _order; }
      }

      /// <summary>
      /// Created empty on first access; since WriteXml and Save write Conditions whenever the field
      /// is not null, touching this property, as AsTable does, makes an empty Conditions block
      /// appear in their output.
      /// </summary>
      internal LogicalExpressionCollection Conditions
      {
         get
         {
            if (_conditions == null)
            {
               _conditions = new LogicalExpressionCollection();
            }

            return _conditions;
         }
      }

      /// <summary>
      /// Created empty on first access; unlike Conditions, an empty collection is left out by
      /// WriteXml and Save.
      /// </summary>
      internal ValidationGroupControlCollection Controls
      {
         get
         {
            if (_controls == null)
            {
               _controls = new ValidationGroupControlCollection();
            }

            return _controls;
         }
      }

      /// <summary>
      /// Expects the reader on the ValidationGroup element; only the ID attribute is used and
      /// others are passed over. A malformed ID makes the Guid constructor throw.
      /// </summary>
      internal void ReadXml(XmlReader reader)
      {
         if (reader == null)
         {
            throw new System.ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));
         }

         if (reader.HasAttributes)
         {
            reader.MoveToFirstAttribute();

            do
            {
               string name = reader.Name;

               if (name == "ID")
               {
                  _guid = new System.Guid(reader.Value);
               }
            }
            while (reader.MoveToNextAttribute());

            reader.MoveToElement();
         }

         // Emptiness is read before ReadStartElement moves on, because a self-closing element has
         // no end tag for the ReadEndElement below.
         bool isEmptyElement = reader.IsEmptyElement;
         reader.ReadStartElement();

         if (isEmptyElement)
         {
            return;
         }

         // Stops at the first end tag it meets, which is this element's own as long as each case
         // consumes its whole child; unknown children are skipped.
         while (reader.NodeType != XmlNodeType.EndElement)
         {
            switch (reader.Name)
            {
               case "Name":
                  _name = reader.ReadElementString();
                  break;

               case "Message":
                  _message = reader.ReadElementString();
                  break;

               case "Conditions":
                  _conditions = new LogicalExpressionCollection();
                  _conditions.ReadXml(reader);
                  break;

               case "ValidationGroupControls":
                  _controls = new ValidationGroupControlCollection();
                  // The group itself is passed as the owner of the controls being read.
                  _controls.ReadXml(reader, this);
                  break;

               default:
                  reader.Skip();
                  break;
            }
         }

         reader.ReadEndElement();
      }

      /// <summary>
      /// Writes only the ID attribute and children; the caller supplies the enclosing element, as
      /// ValidationGroupCollection.WriteXml does.
      /// </summary>
      internal void WriteXml(XmlWriter writer)
      {
         if (writer == null)
         {
            throw new System.ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));
         }

         writer.WriteAttributeString("ID", _guid.ToString());

         if (Name != null)
            writer.WriteElementString("Name", Name);

         if (Message != null)
            writer.WriteElementString("Message", Message);

         if (_conditions != null)
         {
            writer.WriteStartElement("Conditions");
            _conditions.WriteXml(writer);
            writer.WriteEndElement();
         }

         if (_controls != null && _controls.Count > 0)
         {
            writer.WriteStartElement("ValidationGroupControls");
            _controls.WriteXml(writer);
            writer.WriteEndElement();
         }
      }

      /// <summary>
      /// The archive layout is guid, name, message, then a flag and the conditions, then a flag and
      /// the controls; the conditions flag is true even when that collection is empty, while empty
      /// controls write false.
      /// </summary>
      internal void Save(ArchiveX ax)
      {
         if (ax == null)
         {
            throw new System.ArgumentNullException("ax");
         }

         ax.AddGuid(_guid);
         ax.AddString(_name);
         ax.AddString(_message);

         if (_conditions != null)
         {
            ax.AddBool(true);
            _conditions.Save(ax);
         }
         else
         {
            ax.AddBool(false);
         }

         if (_controls != null && _controls.Count > 0)
         {
            ax.AddBool(true);
            _controls.Save(ax);
         }
         else
         {
            ax.AddBool(false);
         }
      }

      /// <summary>
      /// Reads every row as a group of this form, adding each to parent.ValidationGroups and to the
      /// returned collection; unlike the collection overloads it also reads the Order column.
      /// </summary>
      internal static ValidationGroupCollection Read(Form parent, IDataReader reader)
      {
         if (parent == null)
         {
            throw new System.ArgumentNullException("parent");
         }

         if (reader == null)
         {
            throw new System.ArgumentNullException("reader");
         }

         int xID = reader.GetOrdinal("ID");
         int xName = reader.GetOrdinal("Name");
         int xMessage = reader.GetOrdinal("Message");
         int xConditions = reader.GetOrdinal("Conditions");
         int xOrder = reader.GetOrdinal("Order");

         ValidationGroupCollection items = new ValidationGroupCollection();

         while (reader.Read())
         {
            ValidationGroup item = new ValidationGroup();

            if (!reader.IsDBNull(xID))
               item._guid = reader.GetGuid(xID);
            if (!reader.IsDBNull(xName))
               item._name = reader.GetString(xName);
            if (!reader.IsDBNull(xMessage))
               item._message = reader.GetString(xMessage);
            if (!reader.IsDBNull(xOrder))
               item._order = reader.GetInt32(xOrder);
            // The Conditions column holds XML text that is parsed into a collection; when it is
            // null the field stays null.
            if (!reader.IsDBNull(xConditions))
               item._conditions = LogicalExpressionCollection.FromXml(reader.GetString(xConditions));

            parent.ValidationGroups.Add(item);
            items.Add(item);
         }

         return items;
      }

      /// <summary>
      /// Same as the Form overload, with a view as the owner.
      /// </summary>
      internal static ValidationGroupCollection Read(View parent, IDataReader reader)
      {
         if (parent == null)
         {
            throw new System.ArgumentNullException("parent");
         }

         if (reader == null)
         {
            throw new System.ArgumentNullException("reader");
         }

         int xID = reader.GetOrdinal("ID");
         int xName = reader.GetOrdinal("Name");
         int xMessage = reader.GetOrdinal("Message");
         int xConditions = reader.GetOrdinal("Conditions");
         int xOrder = reader.GetOrdinal("Order");

         ValidationGroupCollection items = new ValidationGroupCollection();

         while (reader.Read())
         {
            ValidationGroup item = new ValidationGroup();

            if (!reader.IsDBNull(xID))
               item._guid = reader.GetGuid(xID);
            if (!reader.IsDBNull(xName))
               item._name = reader.GetString(xName);
            if (!reader.IsDBNull(xMessage))
               item._message = reader.GetString(xMessage);
            if (!reader.IsDBNull(xOrder))
               item._order = reader.GetInt32(xOrder);
            if (!reader.IsDBNull(xConditions))
               item._conditions = LogicalExpressionCollection.FromXml(reader.GetString(xConditions));

            parent.ValidationGroups.Add(item);
            items.Add(item);
         }

         return items;
      }

      /// <summary>
      /// Each row names its owning form in the ContextID column. The last form found is reused
      /// while consecutive rows share it, so for ContextIDs A, A, B the collection is searched
      /// twice. No Order column is read, so Order stays 0.
      /// </summary>
      internal static ValidationGroupCollection Read(FormCollection parents, IDataReader reader)
      {
         if (parents == null)
         {
            throw new System.ArgumentNullException("parents");
         }

         if (reader == null)
         {
            throw new System.ArgumentNullException("reader");
         }

         int xID = reader.GetOrdinal("ID");
         int xParent = reader.GetOrdinal("ContextID");
         int xName = reader.GetOrdinal("Name");
         int xMessage = reader.GetOrdinal("Message");
         int xConditions = reader.GetOrdinal("Conditions");

         ValidationGroupCollection items = new ValidationGroupCollection();
         Form parent = null;

         while (reader.Read())
         {
            System.Guid parentGuid = reader.GetGuid(xParent);

            if (parent == null || parent.Guid != parentGuid)
            {
               parent = parents[parentGuid];
            }

            ValidationGroup item = new ValidationGroup();

            if (!reader.IsDBNull(xID))
               item._guid = reader.GetGuid(xID);
            if (!reader.IsDBNull(xName))
               item._name = reader.GetString(xName);
            if (!reader.IsDBNull(xMessage))
               item._message = reader.GetString(xMessage);
            if (!reader.IsDBNull(xConditions))
               item._conditions = LogicalExpressionCollection.FromXml(reader.GetString(xConditions));

            parent.ValidationGroups.Add(item);
            items.Add(item);
         }

         return items;
      }

      /// <summary>
      /// The view counterpart of the FormCollection overload, with the same reuse of the last owner
      /// and the same Order of 0.
      /// </summary>
      internal static ValidationGroupCollection Read(ViewCollection parents, IDataReader reader)
      {
         if (parents == null)
         {
            throw new System.ArgumentNullException("parents");
         }

         if (reader == null)
         {
            throw new System.ArgumentNullException("reader");
         }

         int xID = reader.GetOrdinal("ID");
         int xParent = reader.GetOrdinal("ContextID");
         int xName = reader.GetOrdinal("Name");
         int xMessage = reader.GetOrdinal("Message");
         int xConditions = reader.GetOrdinal("Conditions");

         ValidationGroupCollection items = new ValidationGroupCollection();
         View parent = null;

         while (reader.Read())
         {
            System.Guid parentGuid = reader.GetGuid(xParent);

            if (parent == null || parent.Guid != parentGuid)
            {
               parent = parents[parentGuid];
            }

            ValidationGroup item = new ValidationGroup();

            if (!reader.IsDBNull(xID))
               item._guid = reader.GetGuid(xID);
            if (!reader.IsDBNull(xName))
               item._name = reader.GetString(xName);
            if (!reader.IsDBNull(xMessage))
               item._message = reader.GetString(xMessage);
            if (!reader.IsDBNull(xConditions))
               item._conditions = LogicalExpressionCollection.FromXml(reader.GetString(xConditions));

            parent.ValidationGroups.Add(item);
            items.Add(item);
         }

         return items;
      }

      /// <summary>
      /// Column order here must match the positional values AsTable adds; ContextID holds the owner
      /// guid passed to AsTable.
      /// </summary>
      internal static DataTable CreateTable()
      {
         DataTable table = new DataTable
                           {
                              Columns =
                              {
                                 { "ID", typeof(System.Guid) },
                                 { "ContextID", typeof(System.Guid) },
                                 { "Name", typeof(string) },
                                 { "Message", typeof(string) },
                                 { "Conditions", typeof(string) },
                                 { "Order", typeof(int) }
                              }
                           };

         return table;
      }

      /// <summary>
      /// Appends one row and returns the table, creating it when none is given. The order written
      /// is the order argument, not item.Order, and conditions are stored as XML only when there is
      /// at least one, otherwise as null.
      /// </summary>
      internal static DataTable AsTable(ValidationGroup item, System.Guid contextGuid, int order, DataTable table = null)
      {
         DataTable tbl = table ?? CreateTable();

         string conditions = item.Conditions.Count > 0 ? item.Conditions.ToXml() : null;

         tbl.Rows.Add(item.Guid, contextGuid, item.Name, item.Message, conditions, order);

         return tbl;
      }

      private System.Guid _guid;
      private string _name;
      private string _message;
      private int _order;
      private LogicalExpressionCollection _conditions;
      private ValidationGroupControlCollection _controls;

      internal const string COLLECTION_NODE_NAME = "ValidationGroups";
      internal const string ITEM_NODE_NAME = "ValidationGroup";
      internal const string DATA_TABLE_TYPE_NAME = "Form.ValidationGroupTableType";
   }
}
