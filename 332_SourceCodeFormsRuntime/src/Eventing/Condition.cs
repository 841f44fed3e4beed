/*
 * Holds one condition under an owning Handler (identity GUIDs, flags, a property bag and logical
 * expressions) and converts it between three stored forms. These are XML attributes and children
 * (ReadXml/WriteXml), a sequential archive (Save), and database rows (Read from an IDataReader,
 * AsTable into a DataTable laid out by CreateTable). Read attaches each row to a handler taken
 * from the supplied collection and adds it both to that handler's Conditions and to the returned
 * list. ConditionCollection writes a count-prefixed archive and wraps each item's XML in a
 * Condition element, whose attributes and children Condition itself writes.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Xml;
using SourceCode.Serialization;
using SourceCode.Forms.Runtime.Filters;

namespace SourceCode.Forms.Runtime.Eventing
{
    internal sealed class Condition : IPredecessorSortable<Condition>
    {
        #region Private Fields

        /// <summary>
        /// Set once by the constructor; PredecessorGuid searches this handler's Conditions, and
        /// AsTable writes this handler's Guid as the row's HandlerInstanceID.
        /// </summary>
        private Handler _handler;

        /// <summary>
        /// Starts true, and WriteXml omits the attribute in that case; Read, however, sets false
        /// when the IsEnabled column is null.
        /// </summary>
        private bool _isEnabled = true;

        #endregion Private Fields

        #region Public Constructors

        internal Condition(Handler handler)
        {
            this._handler = handler;
        }

        #endregion Public Constructors

        #region Public Properties

        internal Handler Handler
        {
            get { return this._handler; }
        }

        internal Guid Guid
        {
            get { return this._guid; }
            set { this._guid = value; }
        }
        private Guid _guid = new Guid();

        public Guid DefinitionGuid
        {
            get { return this._definitionGuid; }
            internal set { this._definitionGuid = value; }
        }
        private Guid _definitionGuid;

        private Guid _contextGuid;

        private Guid _handlerGuid;

        private Guid _stateGuid;

        internal Guid InstanceGuid
        {
            get { return this._instanceGuid; }
            set { this._instanceGuid = value; }
        }
        private Guid _instanceGuid;

        internal Guid SubFormGuid
        {
            get { return this._subFormGuid; }
            set { this._subFormGuid = value; }
        }
        private Guid _subFormGuid;

        internal Guid SubFormInstanceGuid
        {
            get { return this._subFormInstanceGuid; }
            set { this._subFormInstanceGuid = value; }
        }
        private Guid _subFormInstanceGuid;

        public bool IsEnabled
        {
            get { return this._isEnabled; }
            internal set { this._isEnabled = value; }
        }

        public bool IsReference
        {
            get { return this._isReference; }
            internal set { this._isReference = value; }
        }
        private bool _isReference;

        public bool IsInherited 
        {
            get { return this._isInherited; }
            internal set { this._isInherited = value; }
        }
        private bool _isInherited;

        internal bool IsExternal
        {
            get { return this._isExternal; }
            set { this._isExternal = value; }
        }
        private bool _isExternal;

        /// <summary>
        /// Returns a stored value when non-empty; otherwise asks Helper for one from the handler's
        /// conditions and caches it. An empty lookup result is not cached, so the lookup repeats on
        /// every get.
        /// </summary>
        public Guid PredecessorGuid
        {
            get
            {
                if (!this._predecessorGuid.Equals(Guid.Empty))
                    return this._predecessorGuid;

                this._predecessorGuid = Helper.FindPredecessorGuid(this.Handler.Conditions, this);

                return this._predecessorGuid;
            }
            internal set { this._predecessorGuid = value; }
        }
        private Guid _predecessorGuid;

        /// <summary>
        /// Filled only by Read; AsTable writes its own order argument to the Order column, not this
        /// value.
        /// </summary>
        internal int Order
        {
            get { return this._order; }
            set { this._order = value; }
        }
        private int _order;

        /// <summary>
        /// Created on first access, so callers never see null, but the field itself stays null
        /// until then; WriteXml checks the field so it does not create an empty collection.
        /// </summary>
        internal PropertyCollection Properties
        {
            get
            {
                if (this._properties == null)
                    this._properties = new PropertyCollection();

                return this._properties;
            }
        }
        private PropertyCollection _properties;

        internal LogicalExpressionCollection Expressions
        {
            get
            {
                if (this._expressions == null)
                    this._expressions = new LogicalExpressionCollection();

                return this._expressions;
            }
        }
        private LogicalExpressionCollection _expressions;

        #endregion Public Properties

        public override string ToString()
        {
            return String.Format("DefinitionGuid={0}, InstanceGuid={1}, SubFormGuid={2}, SubFormInstanceGuid={3}, IsEnabled={4}, IsReference={5}, IsInherited={6}", DefinitionGuid, InstanceGuid, SubFormGuid, SubFormInstanceGuid, IsEnabled, IsReference, IsInherited);
        }

        #region Internal Methods

        /// <summary>
        /// Writes fields in a fixed sequence: ID, definition ID, the four flags, then properties
        /// and expressions. Changing this sequence changes the archive layout that anything reading
        /// it back depends on. Instance and sub-form GUIDs are not part of this layout.
        /// </summary>
        internal void Save(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");

            ax.AddGuid(this._guid);
            ax.AddGuid(this._definitionGuid);
            ax.AddBool(this._isEnabled);
            ax.AddBool(this._isReference);
            ax.AddBool(this._isInherited);
            ax.AddBool(this._isExternal);

            this.Properties.Save(ax);
            this.Expressions.Save(ax);
        }

        #endregion Internal Methods

        #region XML Methods

        /// <summary>
        /// Expects the reader on the condition's start element; it consumes attributes, then child
        /// elements, and leaves the reader after the matching end element.
        /// </summary>
        internal void ReadXml(XmlReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            // Attribute names the switch does not recognise are stored as name/value pairs in
            // Properties instead of being dropped.
            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();

                do
                {
                    switch (reader.Name)
                    {
                        case "ID":
                            this._guid = new Guid(reader.Value);
                            break;
                        case "DefinitionID":
                            this.DefinitionGuid = new Guid(reader.Value);
                            break;
                        case "IsEnabled":
                            // WriteXml produces bool.ToString output such as "False", and
                            // XmlConvert.ToBoolean accepts only lowercase "true"/"false" or
                            // "1"/"0", so the value is lowercased first.
                            this.IsEnabled = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                            break;
                        case "IsReference":
                            this.IsReference = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                            break;
                        case "IsInherited":
                            this.IsInherited = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                            break;
                        case "InstanceID":
                            this._instanceGuid = new Guid(reader.Value);
                            break;
                        case "SubFormID":
                            this._subFormGuid = new Guid(reader.Value);
                            break;
                        case "SubFormInstanceID":
                            this._subFormInstanceGuid = new Guid(reader.Value);
                            break;
                        default:
                            this.Properties.Set(reader.Name, reader.Value);
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());
                // The reader is positioned on the last attribute after the loop; ReadStartElement
                // needs it back on the element node.
                reader.MoveToElement();
            }

            // Captured before ReadStartElement, because afterwards Name and IsEmptyElement
            // describe the next node instead. The name bounds the child loop below.
            string elementName = reader.Name;
            bool isEmptyElement = reader.IsEmptyElement;

            reader.ReadStartElement();

            if (isEmptyElement)
                return;

            // Each branch must move the reader off the current node, otherwise this loop would not
            // advance.
            while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == elementName))
            {
                switch (reader.Name)
                {
                    case "Properties":
                        // A Properties child replaces the whole collection, including any values
                        // that unrecognised attributes placed there earlier in this call.
                        this._properties = new PropertyCollection();
                        this._properties.ReadXml(reader);
                        break;
                    case "Expressions":
                        this._expressions = new LogicalExpressionCollection();
                        this._expressions.ReadXml(reader);
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes only attributes and child elements; the caller opens and closes the Condition
        /// element, as ConditionCollection.WriteXml does. Attributes holding their default are
        /// omitted: IsEnabled only when false, the other flags only when true, and GUIDs only when
        /// non-empty, while ID is always written.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteAttributeString("ID", _guid.ToString());

            if (this._definitionGuid != Guid.Empty)
                writer.WriteAttributeString("DefinitionID", this._definitionGuid.ToString());

            if (!this._isEnabled)
                writer.WriteAttributeString("IsEnabled", this._isEnabled.ToString());

            if (this._isReference)
                writer.WriteAttributeString("IsReference", this._isReference.ToString());

            if (this._isInherited)
                writer.WriteAttributeString("IsInherited", this._isInherited.ToString());

            if (!this._instanceGuid.Equals(Guid.Empty))
                writer.WriteAttributeString("InstanceID", this._instanceGuid.ToString());

            if (!this._subFormGuid.Equals(Guid.Empty))
                writer.WriteAttributeString("SubFormID", this._subFormGuid.ToString());

            if (!this._subFormInstanceGuid.Equals(Guid.Empty))
                writer.WriteAttributeString("SubFormInstanceID", this._subFormInstanceGuid.ToString());

            // Both children are skipped when their collection is null or empty, so ReadXml then
            // keeps its lazily created empty collections.
            if (this._properties != null && this._properties.Count > 0)
            {
                writer.WriteStartElement("Properties");

                this._properties.WriteXml(writer);

                writer.WriteEndElement();
            }

            if (this._expressions != null && this._expressions.Count > 0)
            {
                writer.WriteStartElement("Expressions");

                this._expressions.WriteXml(writer);

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Builds one Condition per row. It assumes the rows arrive grouped by HandlerInstanceID so
        /// that the cached handler can be reused between consecutive rows.
        /// </summary>
        internal static ConditionCollection Read(HandlerCollection parents, IDataReader reader)
        {
            if (parents == null)
                throw new ArgumentNullException("parents");
            if (reader == null)
                throw new ArgumentNullException("reader");

            // Column ordinals are resolved once by name, so the result set may order its columns
            // freely, but every named column must exist.
            int iID = reader.GetOrdinal("ID");
            int iDefinitionID = reader.GetOrdinal("ConditionID");
            int iContextID = reader.GetOrdinal("ContextID");
            int iStateID = reader.GetOrdinal("StateID");
            int iHandlerInstanceID = reader.GetOrdinal("HandlerInstanceID");
            int iInstanceID = reader.GetOrdinal("InstanceID");
            int iSubFormID = reader.GetOrdinal("SubFormID");
            int iSubFormInstanceID = reader.GetOrdinal("SubFormInstanceID");
            int iIsEnabled = reader.GetOrdinal("IsEnabled");
            int iIsReference = reader.GetOrdinal("IsReference");
            int iIsInherited = reader.GetOrdinal("IsInherited");
            int iPredecessorGuid = reader.GetOrdinal("PredecessorID");
            int iOrder = reader.GetOrdinal("Order");
            int iProperties = reader.GetOrdinal("Properties");
            int iExpressions = reader.GetOrdinal("Expressions");

            ConditionCollection items = new ConditionCollection();
            Handler handler = null;

            while (reader.Read())
            {
                Guid handlerInstanceGuid = reader.GetGuid(iHandlerInstanceID);

                // A new lookup happens only when the handler changes. For example, with rows for
                // handlers A, A, B where B is not in parents, the first A row looks up A, the
                // second reuses it, and the B row resets the cache and is skipped. A later B row
                // would look it up again.
                if (handler == null || handler.Guid != handlerInstanceGuid)
                {
                    if (parents.Contains(handlerInstanceGuid))
                        handler = parents[handlerInstanceGuid];
                    else { handler = null; continue; }
                }

                Condition item = new Condition(handler);

                if (!reader.IsDBNull(iID))
                    item._guid = reader.GetGuid(iID);

                if (!reader.IsDBNull(iDefinitionID))
                    item._definitionGuid = reader.GetGuid(iDefinitionID);

                if (!reader.IsDBNull(iContextID))
                    item._contextGuid = reader.GetGuid(iContextID);

                if (!reader.IsDBNull(iStateID))
                    item._stateGuid = reader.GetGuid(iStateID);

                if (!reader.IsDBNull(iHandlerInstanceID))
                    item._handlerGuid = handlerInstanceGuid;

                // Nullable GUID and flag columns are set explicitly to empty or false on null. ID,
                // definition, predecessor, order, properties and expressions keep their
                // constructor defaults instead.
                if (!reader.IsDBNull(iInstanceID))
                    item._instanceGuid = reader.GetGuid(iInstanceID);
                else
                    item._instanceGuid = Guid.Empty;

                if (!reader.IsDBNull(iSubFormID))
                    item._subFormGuid = reader.GetGuid(iSubFormID);
                else
                    item._subFormGuid = Guid.Empty;

                if (!reader.IsDBNull(iSubFormInstanceID))
                    item._subFormInstanceGuid = reader.GetGuid(iSubFormInstanceID);
                else
                    item._subFormInstanceGuid = Guid.Empty;

                if (!reader.IsDBNull(iIsEnabled))
                    item._isEnabled = reader.GetBoolean(iIsEnabled);
                else
                    item._isEnabled = false;

                if (!reader.IsDBNull(iIsReference))
                    item._isReference = reader.GetBoolean(iIsReference);
                else
                    item._isReference = false;

                if (!reader.IsDBNull(iIsInherited))
                    item._isInherited = reader.GetBoolean(iIsInherited);
                else
                    item._isInherited = false;

                if (!reader.IsDBNull(iPredecessorGuid))
                    item._predecessorGuid = reader.GetGuid(iPredecessorGuid);

                if (!reader.IsDBNull(iOrder))
                    item._order = reader.GetInt32(iOrder);

                // These columns hold the XML text produced by AsTable; null means the collection
                // is left unset and is created empty on first access.
                if (!reader.IsDBNull(iProperties))
                    item._properties = PropertyCollection.FromXml(reader.GetString(iProperties));

                if (!reader.IsDBNull(iExpressions))
                    item._expressions = LogicalExpressionCollection.FromXml(reader.GetString(iExpressions));

                // The condition joins the handler's own list as well as the flat list returned to
                // the caller.
                handler.Conditions.Add(item);
                items.Add(item);
            }

            return items;
        }

        internal const string COLLECTION_NODE_NAME = "Conditions";
        internal const string ITEM_NODE_NAME = "Condition";

        #endregion

        #region Data Methods

        internal const string DATA_TABLE_TYPE_NAME = "Form.ConditionTableType";

        /// <summary>
        /// Column order here must match the positional values in AsTable's Rows.Add, because those
        /// values are matched by position, not by name.
        /// </summary>
        internal static DataTable CreateTable()
        {
            DataTable table = new DataTable();

            table.Columns.Add("ID", typeof(Guid));
            table.Columns.Add("ContextID", typeof(Guid));
            table.Columns.Add("StateID", typeof(Guid));
            table.Columns.Add("HandlerInstanceID", typeof(Guid));
            table.Columns.Add("ConditionID", typeof(Guid));
            table.Columns.Add("InstanceID", typeof(Guid));
            table.Columns.Add("SubFormID", typeof(Guid));
            table.Columns.Add("SubFormInstanceID", typeof(Guid));
            table.Columns.Add("IsEnabled", typeof(bool));
            table.Columns.Add("IsReference", typeof(bool));
            table.Columns.Add("IsInherited", typeof(bool));
            table.Columns.Add("PredecessorID", typeof(Guid));
            table.Columns.Add("Order", typeof(int));
            table.Columns.Add("Properties", typeof(string));
            table.Columns.Add("Expressions", typeof(string));

            return table;
        }

        /// <summary>
        /// Appends one row for item to table, creating a new table when none is passed, and returns
        /// the same table so repeated calls can fill one table.
        /// </summary>
        internal static DataTable AsTable(Condition item, Guid contextGuid, Guid stateGuid, int order, DataTable table = null)
        {
            if (table == null)
                table = CreateTable();

            string xmlProperties;
            string xmlExpressions;

            // Reference and inherited conditions store no properties or expressions XML, and empty
            // collections are also stored as null rather than as empty XML.
            if (!item.IsReference && !item.IsInherited)
            {
                xmlProperties = item.Properties.Count > 0 ? item.Properties.ToXml(false) : null;
                xmlExpressions = item.Expressions.Count > 0 ? item.Expressions.ToXml() : null;
            }
            else
            {
                xmlProperties = null;
                xmlExpressions = null;
            }

            // Falls back to the definition GUID. For example, with no predecessor and definition
            // D, PredecessorID holds D; with both empty it holds null. Reading PredecessorGuid
            // here may trigger the Helper lookup and cache its result.
            Guid predecessor = item.PredecessorGuid == Guid.Empty ? item.DefinitionGuid : item.PredecessorGuid;

            // Empty optional GUIDs are passed as null instead of Guid.Empty, so those columns
            // carry no value; Read maps null back to Guid.Empty.
            table.Rows.Add(
                item.Guid,
                contextGuid,
                stateGuid,
                item.Handler.Guid,
                item.DefinitionGuid,
                item.InstanceGuid == Guid.Empty ? (Guid?)null : item.InstanceGuid,
                item.SubFormGuid == Guid.Empty ? (Guid?)null : item.SubFormGuid,
                item.SubFormInstanceGuid == Guid.Empty ? (Guid?)null : item.SubFormInstanceGuid,
                item.IsEnabled,
                item.IsReference,
                item.IsInherited,
                predecessor == Guid.Empty ? (Guid?)null : predecessor,
                order,
                xmlProperties,
                xmlExpressions);

            return table;
        }

        #endregion

        /// <summary>
        /// Delegates to Helper, passing this condition, its handler, and the view-instance and
        /// sub-form GUIDs; the returned Condition comes from Helper.
        /// </summary>
        public Condition AsReference(Guid viewInstanceGuid, Guid subFormGuid)
        {
            return Helper.CreateConditionReference(this.Handler, this, viewInstanceGuid, subFormGuid);
        }

        /// <summary>
        /// Returns this after Helper merges source into it, so calls can be chained.
        /// </summary>
        public Condition MergeReference(Condition source, Guid viewInstanceGuid, Guid subFormGuid)
        {
            Helper.MergeCondition(source, this, viewInstanceGuid, subFormGuid);
            return this;
        }
    }

    /// <summary>
    /// Keeps insertion order; ReadXml and Read append in document or row order.
    /// </summary>
    internal sealed class ConditionCollection : Collection<Condition>
    {
        internal ConditionCollection() { }

        internal void Save(ArchiveX ax)
        {
            if (ax == null)
                throw new ArgumentNullException("ax");

            // The count prefix tells a reader of the archive how many condition records follow.
            ax.AddInt32(this.Count);

            foreach (Condition th in this.Items)
                th.Save(ax);
        }

        #region XML Methods

        /// <summary>
        /// Every Condition element read here gets parent as its handler, regardless of any handler
        /// data in the XML.
        /// </summary>
        internal void ReadXml(XmlReader reader, Handler parent)
        {
            if (reader == null)
                throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));

            // Clears existing items first, so reading replaces the collection's contents rather
            // than appending to them.
            this.Clear();

            bool isEmptyElement = reader.IsEmptyElement;

            reader.ReadStartElement();

            if (isEmptyElement)
                return;

            // Elements other than Condition are skipped; the loop ends at the first end element,
            // which is expected to be the collection's own.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.Name.Equals(Condition.ITEM_NODE_NAME))
                {
                    Condition item = new Condition(parent);
                    item.ReadXml(reader);
                    this.Add(item);
                }
                else
                    reader.Skip();
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes only the item elements; the enclosing collection element is left to the caller.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));

            foreach (Condition item in this)
            {
                writer.WriteStartElement(Condition.ITEM_NODE_NAME);

                item.WriteXml(writer);

                writer.WriteEndElement();
            }
        }

        #endregion
    }
}
