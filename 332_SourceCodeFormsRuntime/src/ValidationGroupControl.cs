#region Using Directives

using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

using SourceCode.Forms.Runtime.Filters;

using SourceCode.Serialization;
using SourceCode.Helpers;

#endregion

namespace SourceCode.Forms.Runtime {
    /// <summary>
    /// Represents a <see cref="Control"/> that has been registered to a group of
    /// controls, to be validated within that group.
    /// </summary>
    sealed class ValidationGroupControl {
        #region Xml

        /// <summary>
        /// Name of the collection node that contains a collection of notification views
        /// in Xml.
        /// </summary>
        internal const string COLLECTION_NODE_NAME = "ValidationGroupControls";

        /// <summary>
        /// Name of the node that contains a single instance serialized to Xml.
        /// </summary>
        internal const string ITEM_NODE_NAME = "ValidationGroupControl";

        #endregion Xml

        #region Fields

        /// <summary>
        /// Guid.Empty marks an unset id; WriteXml and AsTable leave out an empty instance id rather
        /// than writing it.
        /// </summary>
        Guid _guid = Guid.Empty;
        Guid _contextGuid = Guid.Empty;
        Guid _groupGuid = Guid.Empty;
        /// <summary>
        /// Null means no control id, which is different from Guid.Empty; Save writes a presence
        /// flag ahead of the value so the two cases stay apart.
        /// </summary>
        Guid? _controlGuid = null;
        string _controlName = null;
        string _controlDisplayName = null;
        Guid _instanceGuid = Guid.Empty;
        bool _isRequired = false;

        /// <summary>
        /// Assigned only by the constructor. AsTable reads its Guid, so a row cannot be built
        /// without a parent group.
        /// </summary>
        ValidationGroup _validationGroup = default;

        /// <summary>
        /// Left null until Conditions is first read or one is loaded. Save uses null to decide its
        /// presence flag, so reading Conditions before saving changes the archive from false to
        /// true with an empty collection.
        /// </summary>
        LogicalExpressionCollection _conditions = null;

        /// <summary>
        /// Name of the table type used to pass instances to the database.
        /// </summary>
        internal const string DATA_TABLE_TYPE_NAME = "Form.ValidationGroupControlTableType";

        #endregion Fields

        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationGroupControl"/> class for deserialization.
        /// </summary>
        internal ValidationGroupControl(ValidationGroup parent)
            => _validationGroup = parent;

        #region Properties

        /// <summary>
        /// Gets the Id of this instance.
        /// </summary>
        /// <value>The Id of this instance.</value>
        internal Guid Guid
            => _guid;

        /// <summary>
        /// Gets the Id of the context where this controls holder exist.
        /// </summary>
        /// <value>The control's context guid.</value>
        internal Guid ContextGuid
            => _contextGuid;

        /// <summary>
        /// Gets the Id of the control this instance references.
        /// </summary>
        /// <value>The control's Id.</value>
        internal Guid? ControlGuid
            => _controlGuid;

        /// <summary>
        /// Gets the name of the control this instance references.
        /// </summary>
        /// <value>The control's name.</value>
        internal string ControlName
            => _controlName;

        /// <summary>
        /// Gets the display name of the control this instance references.
        /// </summary>
        /// <value>The control's display name.</value>
        internal string ControlDisplayName
            => _controlDisplayName;

        /// <summary>
        /// Gets whether this control is required or not.
        /// </summary>
        /// <value>
        /// True if this control is required, false otherwise.
        /// </value>
        internal bool IsRequired
            => _isRequired;

        /// <summary>
        /// Gets the validation group this instance belongs to.
        /// </summary>
        /// <value>
        /// The the validation group this instance belongs to.
        /// </value>
        internal ValidationGroup ValidationGroup
            => _validationGroup;

        /// <summary>
        /// Gets the logical expressions used to determine whether this control should be
        /// required or not.
        /// </summary>
        /// <value>
        /// The logical expression used to enable or disable this control.
        /// </value>
        internal LogicalExpressionCollection Conditions
            => _conditions ??= new LogicalExpressionCollection();

        /// <summary>
        /// Gets the Id of the control instance this instance references, or null.
        /// </summary>
        /// <value>The control instance's Id.</value>
        internal Guid InstanceGuid
            => _instanceGuid;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Writes the contents of this instance to the specified <see cref="ArchiveX"/>.
        /// </summary>
        /// <param name="ax">The <see cref="ArchiveX"/> to save the contents of this
        /// instance to.</param>
        internal void Save(ArchiveX ax) {
            // Archive field order is guid, context, required, control flag and guid, name, display
            // name, instance, conditions flag and body. A reader has to consume fields in exactly
            // this order.
            if (ax == null) {
                throw new ArgumentNullException(nameof(ax));
            }

            ax.AddGuid(_guid);
            ax.AddGuid(_contextGuid);
            ax.AddBool(_isRequired);

            if (_controlGuid != null) {
                ax.AddBool(true);
                ax.AddGuid(_controlGuid.Value);
            }
            else {
                ax.AddBool(false);
            }

            ax.AddString(_controlName);
            ax.AddString(_controlDisplayName);
            ax.AddGuid(_instanceGuid);

            // Checks the field, not the Conditions property, so an instance that never touched its
            // conditions writes false rather than an empty collection.
            if (_conditions != null) {
                ax.AddBool(true);
                _conditions.Save(ax);
            }
            else {
                ax.AddBool(false);
            }
        }

        /// <summary>
        /// Reads in and converts the corresponding object graph from the specified
        /// <see cref="XmlReader"/>.
        /// </summary>
        /// <param name="reader">The <see cref="XmlReader"/> to deserialize from.</param>
        internal void ReadXml(XmlReader reader) {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader), SR.GetString("ErrorArgumentNull", nameof(reader)));

            // Reads attributes before the element is consumed. The group guid and context guid
            // never appear in Xml, so they stay Guid.Empty after an Xml load.
            if (reader.HasAttributes) {
                reader.MoveToFirstAttribute();
                do {
                    switch (reader.Name) {
                        case "ID":
                            _guid = new Guid(reader.Value);
                            break;

                        case "ControlID":
                            _controlGuid = new Guid?(new Guid(reader.Value));
                            break;

                        case "InstanceID":
                            _instanceGuid = new Guid(reader.Value);
                            break;

                        case "IsRequired":
                            // The value is lower-cased because WriteXml emits bool.ToString(),
                            // which gives "True" or "False", and XmlConvert only accepts
                            // lower-case "true" or "false".
                            _isRequired = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
                            break;

                        case "ControlName":
                            _controlName = reader.Value;
                            break;

                        case "ControlDisplayName":
                            _controlDisplayName = reader.Value;
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());

                // Move the reader back to the element node.
                reader.MoveToElement();
            }

            // Remember the element name so the loop below stops at this element's own end tag and
            // not at a nested one.
            string parent = reader.Name;
            bool isEmptyElement = reader.IsEmptyElement;
            // ReadStartElement moves past a self-closing element entirely, so there is no end tag
            // to read afterwards; returning early avoids reading past it.
            reader.ReadStartElement();
            if (isEmptyElement)
                return;

            // Every branch has to advance the reader. LogicalExpressionCollection.ReadXml must
            // consume its whole Conditions element, or this loop never ends.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != parent) {
                switch (reader.Name) {
                    case "Conditions":
                        _conditions = new LogicalExpressionCollection();
                        _conditions.ReadXml(reader);
                        break;

                    default:
                        reader.Skip();
                        break;
                }
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Converts the current state of this instance to the equivalent Xml
        /// representation and writes in the specified <paramref name="writer"/>.
        /// </summary>
        /// <param name="writer">The <see cref="XmlWriter"/> to serialize this instance to.</param>
        internal void WriteXml(XmlWriter writer) {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer), SR.GetString("ErrorArgumentNull", nameof(writer)));

            // Attributes have to be written before any child element, so the caller must not have
            // written content yet. The element itself is opened and closed by the collection.
            writer.WriteAttributeString("ID", _guid.ToString());

            if (_controlGuid != null)
                writer.WriteAttributeString("ControlID", _controlGuid.ToString());

            if (_instanceGuid != Guid.Empty)
                writer.WriteAttributeString("InstanceID", _instanceGuid.ToString());

            writer.WriteAttributeString("IsRequired", _isRequired.ToString());

            if (!string.IsNullOrEmpty(_controlName))
                writer.WriteAttributeString("ControlName", _controlName);

            if (!string.IsNullOrEmpty(_controlDisplayName))
                writer.WriteAttributeString("ControlDisplayName", _controlDisplayName);

            // An empty collection writes nothing, so after a round trip the conditions field is
            // null instead of empty.
            if (_conditions != null && _conditions.Count > 0) {
                writer.WriteStartElement("Conditions");
                _conditions.WriteXml(writer);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Populate a collection of <see cref="ValidationGroupControl"/> instances from
        /// the specified <see cref="IDataReader"/>.
        /// </summary>
        /// <param name="parents">The collection of <see cref="ValidationGroup"/>s this
        /// loaded <see cref="ValidationGroupControl"/>s should belong to.</param>
        /// <param name="reader">The <see cref="IDataReader"/> to read from.</param>
        /// <returns>
        /// A new collection of <see cref="ValidationGroupControl"/> instances populated
        /// with data from the specified <paramref name="reader"/>.
        /// </returns>
        internal static ValidationGroupControlCollection Read(ValidationGroupCollection parents, IDataReader reader) {
            if (parents == null)
                throw new ArgumentNullException(nameof(parents));
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            // Looks up ordinals once by column name; a missing column throws here before any row
            // is read.
            int ordID = reader.GetOrdinal("ID");
            int ordContextID = reader.GetOrdinal("ContextID");
            int ordGroupID = reader.GetOrdinal("GroupID");
            int ordIsRequired = reader.GetOrdinal("IsRequired");
            int ordControlID = reader.GetOrdinal("ControlID");
            int ordControlName = reader.GetOrdinal("ControlName");
            int ordControlDisplayName = reader.GetOrdinal("ControlDisplayName");
            int ordInstanceID = reader.GetOrdinal("InstanceID");
            int ordConditions = reader.GetOrdinal("Conditions");
            var result = new ValidationGroupControlCollection();

            ValidationGroup parent = null;
            while (reader.Read()) {
                // GetGuid is called before the IsDBNull check below, so a null GroupID throws
                // here; the check further down only guards the field copy.
                var groupGuid = reader.GetGuid(ordGroupID);
                // Rows are expected to be grouped by GroupID. The last parent is cached, so a
                // lookup happens only when the group changes, for example A,A,B needs two lookups.
                if (parent == null || parent.Guid != groupGuid)
                    parent = parents[groupGuid];
                // The parent indexer is expected to throw for an unknown group id, so the
                // Controls.Add below never sees a null parent.
                var item = new ValidationGroupControl(parent);

                if (!reader.IsDBNull(ordID))
                    item._guid = reader.GetGuid(ordID);
                if (!reader.IsDBNull(ordContextID))
                    item._contextGuid = reader.GetGuid(ordContextID);
                if (!reader.IsDBNull(ordGroupID))
                    item._groupGuid = reader.GetGuid(ordGroupID);
                if (!reader.IsDBNull(ordIsRequired))
                    item._isRequired = reader.GetBoolean(ordIsRequired);

                if (!reader.IsDBNull(ordControlID))
                    item._controlGuid = new Guid?(reader.GetGuid(ordControlID));
                else
                    item._controlGuid = null;

                if (!reader.IsDBNull(ordControlName))
                    item._controlName = reader.GetString(ordControlName);
                else
                    item._controlName = null;

                if (!reader.IsDBNull(ordControlDisplayName))
                    item._controlDisplayName = reader.GetString(ordControlDisplayName);
                else
                    item._controlDisplayName = null;

                if (!reader.IsDBNull(ordInstanceID))
                    item._instanceGuid = reader.GetGuid(ordInstanceID);

                if (!reader.IsDBNull(ordConditions))
                    item._conditions = LogicalExpressionCollection.FromXml(reader.GetString(ordConditions));

                // The item is added both to its group and to the returned collection. A duplicate
                // ID throws from the keyed collections.
                parent.Controls.Add(item);
                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Column order has to match the positional values in AsTable and the database table type
        /// named by DATA_TABLE_TYPE_NAME.
        /// </summary>
        internal static DataTable CreateTable()
            => new DataTable() {
                Columns = {
                    { "ID", typeof(Guid) },
                    { "ContextID", typeof(Guid) },
                    { "GroupID", typeof(Guid) },
                    { "ControlID", typeof(Guid) },
                    { "ControlName", typeof(string) },
                    { "ControlDisplayName", typeof(string) },
                    { "InstanceID", typeof(Guid) },
                    { "IsRequired", typeof(bool) },
                    { "Conditions", typeof(string) },
                    { "Order", typeof(int) },
                },
            };

        /// <summary>
        /// Appends one row to the given table, or to a new one when none is passed, so several
        /// items can share a table. The order argument fills the Order column.
        /// </summary>
        internal static DataTable AsTable(ValidationGroupControl item, Guid contextGuid, int order, DataTable table = null) {
            var t = table ?? CreateTable();

            // Reading the Conditions property creates an empty collection if there was none, which
            // changes what a later Save writes.
            string conditionsXml = item.Conditions.Count > 0
                                 ? item.Conditions.ToXml()
                                 : null;

            // Values are positional and must follow CreateTable's column order. A null controlGuid
            // or instance id becomes DBNull.
            t.Rows.Add(
                item.Guid,
                contextGuid,
                item._validationGroup.Guid,
                item.ControlGuid,
                item.ControlName,
                item.ControlDisplayName,
                item.InstanceGuid == Guid.Empty ? null : new Guid?(item.InstanceGuid),
                item.IsRequired,
                conditionsXml,
                order
            );

            return t;
        }

        #endregion Methods
    }
}
