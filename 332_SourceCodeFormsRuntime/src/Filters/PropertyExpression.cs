/*
 * Describes where a filter value is read from: a source type, a source member ID, optional names
 * and paths, and three GUIDs that narrow it to a subform or instance. The constructor that takes a
 * FilterProperty runs it through three static switches to set the data type, SourceID and
 * SourceType together. The same state is persisted in two ways: a binary ArchiveX layout, where
 * Save and Load must use the same field order, and XML attributes, where ReadXml clears every
 * source field before reading and WriteXml writes only non-empty values. Nothing in this type is
 * translated.
 */
using System;

namespace SourceCode.Forms.Runtime.Filters {
    /// <summary>
    /// Represents a property-access expression.
    /// </summary>
    [global::System.Diagnostics.DebuggerDisplay("{SourceType} {SourceID} ({ExpressionType})")]
    public class PropertyExpression : Expression {
        /// <summary>
        /// The element name. Every constructor sets it to "Item", ReadXml replaces it with the name
        /// of the element being read, and Load takes it from the archive.
        /// </summary>
        private string m_nodeName;
        private string m_sourceID;
        private string m_sourceName;
        private string m_sourceDisplayName;
        private string m_sourceType;
        private string m_sourcePath;
        private string m_sourcePathName;
        private string m_sourcePathDisplayName;
        /// <summary>
        /// The three GUIDs default to Guid.Empty, which WriteXml treats as absent and leaves out.
        /// </summary>
        private Guid m_sourceSubFormGuid;
        private Guid m_sourceInstanceGuid;
        private Guid m_sourceSubFormInstanceGuid;

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyExpression"/> class.
        /// </summary>
        public PropertyExpression() {
            m_nodeName = "Item";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyExpression"/> class.
        /// </summary>
        /// <param name="property">The property to access.</param>
        public PropertyExpression(FilterProperty property) {
            // Sets the data type, SourceID and SourceType from the same property. For example,
            // FormGuid gives ExpressionType.Guid, SourceID "Guid" and SourceType "FormMember". A
            // FilterProperty value not listed in the switches gives null for both strings and the
            // Text type.
            this.ExpressionType = GetExpressionType(property);
            m_nodeName = "Item";
            this.SourceID = GetSourceID(property);
            this.SourceType = GetSourceType(property);
        }

        /// <summary>
        /// Unlike the public constructors, this one passes the data type to the base constructor
        /// instead of setting it afterwards.
        /// </summary>
        internal PropertyExpression(string sourceType, string sourceID, ExpressionType expressionType): base(expressionType) {
            m_nodeName = "Item";
            this.SourceID = sourceID;
            this.SourceType = sourceType;
        }

        /// <summary>
        /// Gets or sets the node name of the property.
        /// </summary>
        public string NodeName {
            get { return this.m_nodeName; }
            set { this.m_nodeName = value; }
        }

        /// <summary>
        /// Gets the source identifier of the property.
        /// This member is discovered at runtime, and is present only for those properties of the <see cref="FilterProperty"/> enumeration that have a corresponding property member expression.
        /// For example, for the <see cref="FilterProperty.FormGuid"/>, this member is set to "Guid".
        /// </summary>
        public string SourceID {
            get { return this.m_sourceID; }
            set { this.m_sourceID = value; }
        }

        /// <summary>
        /// Gets or sets the source name of the property.
        /// </summary>
        public string SourceName {
            get { return this.m_sourceName; }
            set { this.m_sourceName = value; }
        }

        /// <summary>
        /// Gets or sets the source display name of the property.
        /// </summary>
        public string SourceDisplayName {
            get { return this.m_sourceDisplayName; }
            set { this.m_sourceDisplayName = value; }
        }

        /// <summary>
        /// Gets the source type of the property.
        /// This member is discovered at runtime.
        /// For example, for the <see cref="FilterProperty.FormGuid"/>, this member is set to <c>FormMember</c>, whereas for the <see cref="FilterProperty.FormIsSystem"/>, this member is set to <c>FormMember</c>.
        /// </summary>
        public string SourceType {
            get { return this.m_sourceType; }
            set { this.m_sourceType = value; }
        }

        /// <summary>
        /// Gets or sets the source path of the property.
        /// </summary>
        public string SourcePath {
            get { return this.m_sourcePath; }
            set { this.m_sourcePath = value; }
        }

        /// <summary>
        /// Gets or sets the source path name of the property.
        /// </summary>
        public string SourcePathName {
            get { return this.m_sourcePathName; }
            set { this.m_sourcePathName = value; }
        }

        /// <summary>
        /// Gets or sets the source path display name of the property.
        /// </summary>
        public string SourcePathDisplayName {
            get { return this.m_sourcePathDisplayName; }
            set { this.m_sourcePathDisplayName = value; }
        }

        /// <summary>
        /// Gets or sets the source sub form guid of the property.
        /// </summary>
        public Guid SourceSubFormGuid {
            get { return m_sourceSubFormGuid; }
            set { m_sourceSubFormGuid = value; }
        }

        /// <summary>
        /// Gets or sets the source instance guid of the property.
        /// </summary>
        public Guid SourceInstanceGuid {
            get { return m_sourceInstanceGuid; }
            set { m_sourceInstanceGuid = value; }
        }

		/// <summary>
		/// Gets or sets the source sub form instance guid of the property.
		/// </summary>
		public Guid SourceSubFormInstanceGuid {
			get { return m_sourceSubFormInstanceGuid; }
			set { m_sourceSubFormInstanceGuid = value; }
		}

		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		[Obsolete]
        public string Value { get; set; }

        /// <summary>
        /// Reads fields in exactly the order Save writes them after its leading version number, so
        /// that number must already have been consumed before this is called. Reordering a read
        /// here or a write in Save without the other misaligns every later field.
        /// </summary>
        internal override void Load(SourceCode.Serialization.ArchiveX ax) {
            ThrowHelper.CheckNull("ax", ax);
            this.NodeName = ax.GetString();
            // The data type is stored as the enum's integer value, so it only round-trips while
            // the ExpressionType numbering stays the same.
            this.ExpressionType = (ExpressionType)ax.GetInt32();
            this.SourceType = ax.GetString();
            this.SourceID = ax.GetString();
            this.SourceName = ax.GetString();
            this.SourceDisplayName = ax.GetString();
            this.SourcePath = ax.GetString();
            this.SourcePathName = ax.GetString();
            this.SourcePathDisplayName = ax.GetString();
            // The instance GUID comes before the subform GUID here and in Save, which is not the
            // order the properties are declared in.
            this.SourceInstanceGuid = ax.GetGuid();
            this.SourceSubFormGuid = ax.GetGuid();
            this.SourceSubFormInstanceGuid = ax.GetGuid();
		}

        internal override void Save(SourceCode.Serialization.ArchiveX ax) {
            ThrowHelper.CheckNull("ax", ax);
            // Version marker, written ahead of every field. Load does not read it.
            ax.AddInt32(2); // Version
            ax.AddString(this.NodeName);
            ax.AddInt32((int)this.ExpressionType);
            ax.AddString(this.SourceType);
            ax.AddString(this.SourceID);
            ax.AddString(this.SourceName);
            ax.AddString(this.SourceDisplayName);
            ax.AddString(this.SourcePath);
            ax.AddString(this.SourcePathName);
            ax.AddString(this.SourcePathDisplayName);
            ax.AddGuid(this.SourceInstanceGuid);
            ax.AddGuid(this.SourceSubFormGuid);
            ax.AddGuid(this.SourceSubFormInstanceGuid);
		}

        internal override void ReadXml(System.Xml.XmlReader reader) {
            ThrowHelper.CheckNull("reader", reader);

            // The name is taken before any attribute is visited, while the reader is still on the
            // element.
            this.NodeName = reader.Name;
            // Clears every source field first, so an attribute missing from this element cannot
            // keep a value from an earlier read. ExpressionType is not cleared, so it keeps its
            // current value when DataType is absent.
            this.SourceType = null;
            this.SourceID = null;
            this.SourceName = null;
            this.SourceDisplayName = null;
            this.SourcePath = null;
            this.SourcePathName = null;
            this.SourcePathDisplayName = null;
            this.SourceInstanceGuid = Guid.Empty;
            this.SourceSubFormGuid = Guid.Empty;
            this.SourceSubFormInstanceGuid = Guid.Empty;

            if (reader.HasAttributes) {
                // Each attribute is visited in turn and unknown names fall through the switch and
                // are ignored, so order and extra attributes do not matter.
                reader.MoveToFirstAttribute();
                do {
                    string attributeName = reader.Name;

                    switch (attributeName) {
                        case "SourceID":
                            this.SourceID = reader.Value;
                            break;
                        case "SourceName":
                            this.SourceName = reader.Value;
                            break;
                        case "SourceDisplayName":
                            this.SourceDisplayName = reader.Value;
                            break;
                        case "SourceType":
                            this.SourceType = reader.Value;
                            break;
                        case "SourcePath":
                            this.SourcePath = reader.Value;
                            break;
                        case "SourcePathName":
                            this.SourcePathName = reader.Value;
                            break;
                        case "SourcePathDisplayName":
                            this.SourcePathDisplayName = reader.Value;
                            break;
                        // The XML attribute names end in "ID", while the properties they fill end
                        // in "Guid".
                        case "SourceInstanceID":
                            Guid instanceGuid;
                            // A value that does not parse leaves the GUID at Guid.Empty from the
                            // reset above, without raising an error.
                            if (GuidHelper.TryParse(reader.Value, out instanceGuid))
                                this.SourceInstanceGuid = instanceGuid;
                            break;
                        case "SourceSubFormID":
                            Guid subFormGuid;
                            if (GuidHelper.TryParse(reader.Value, out subFormGuid))
                                this.SourceSubFormGuid = subFormGuid;
                            break;
                        case "SourceSubFormInstanceID":
                            Guid subFormInstanceGuid;
                            if (GuidHelper.TryParse(reader.Value, out subFormInstanceGuid))
                                this.SourceSubFormInstanceGuid = subFormInstanceGuid;
                            break;
                        case "DataType":
                            // Parsed without regard to case, matching the enum name WriteXml
                            // writes with ToString. A name that is not an ExpressionType member
                            // makes Enum.Parse throw ArgumentException.
                            this.ExpressionType = (ExpressionType)Enum.Parse(typeof(ExpressionType), reader.Value, true);
                            break;
                    }
                } while (reader.MoveToNextAttribute());

                // Returns the reader from the last attribute to the element, because the name,
                // IsEmptyElement and ReadStartElement below must act on the element itself.
                reader.MoveToElement();
            }

            var nodeName = reader.Name;

            bool isEmpty = reader.IsEmptyElement;

            // For an empty element this consumes the whole element, so the method returns at once
            // and there is no end tag to read.
            reader.ReadStartElement();

            if (isEmpty)
                return;

            // Child content is not used. Every node up to this element's own end tag is skipped,
            // and the loop compares the name so a nested end tag does not stop it early.
            while (reader.NodeType != System.Xml.XmlNodeType.EndElement || reader.Name != nodeName) {
                // Skip unknown elements...
                reader.Skip();
            }

            // Consumes the closing tag so the reader is left on the node after this element, where
            // the caller expects the next sibling.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes attributes only, so the caller must already have opened the element and must
        /// close it; NodeName is not written here.
        /// </summary>
        internal override void WriteXml(System.Xml.XmlWriter writer) {
            ThrowHelper.CheckNull("writer", writer);

            // SourceType is the only attribute written without checking whether it is empty.
            writer.WriteAttributeString("SourceType", this.SourceType);

            if (!string.IsNullOrEmpty(this.SourceName))
                writer.WriteAttributeString("SourceName", this.SourceName);

            if (!string.IsNullOrEmpty(this.SourceDisplayName))
                writer.WriteAttributeString("SourceDisplayName", this.SourceDisplayName);

            // The GUID attributes are written only when SourceID is set, so GUIDs on an expression
            // with no SourceID read back from XML as Guid.Empty. Any empty string is also left out
            // and reads back as null.
            if (!string.IsNullOrEmpty(this.SourceID)) {
                if (this.SourceSubFormGuid != Guid.Empty)
                    writer.WriteAttributeString("SourceSubFormID", this.SourceSubFormGuid.ToString());
                if (this.SourceInstanceGuid != Guid.Empty)
                    writer.WriteAttributeString("SourceInstanceID", this.SourceInstanceGuid.ToString());
                if (this.SourceSubFormInstanceGuid != Guid.Empty)
                    writer.WriteAttributeString("SourceSubFormInstanceID", this.SourceSubFormInstanceGuid.ToString());
                writer.WriteAttributeString("SourceID", this.SourceID);
            }
            // The path attributes do not depend on SourceID.
            if (!string.IsNullOrEmpty(this.SourcePath))
                writer.WriteAttributeString("SourcePath", this.SourcePath);

            if (!string.IsNullOrEmpty(this.SourcePathName))
                writer.WriteAttributeString("SourcePathName", this.SourcePathName);

            if (!string.IsNullOrEmpty(this.SourcePathDisplayName))
                writer.WriteAttributeString("SourcePathDisplayName", this.SourcePathDisplayName);

            // Unknown is left out, which keeps the type's initial value when the XML is read
            // back.
            if (this.ExpressionType != ExpressionType.Unknown)
                writer.WriteAttributeString("DataType", this.ExpressionType.ToString());
        }

        /// <summary>
        /// Groups each FilterProperty by the kind of item it belongs to; for example FormIsSystem
        /// gives "FormMember" and ProcessMethod gives "ProcessMember". Values not listed give null.
        /// </summary>
        private static string GetSourceType(FilterProperty property) {
            switch (property) {
                case FilterProperty.FormDescription:
                case FilterProperty.FormDisplayName:
                case FilterProperty.FormGuid:
                case FilterProperty.FormName:
                case FilterProperty.FormIsApplication:
                case FilterProperty.FormIsCheckedOut:
                case FilterProperty.FormIsGenerated:
                case FilterProperty.FormIsUserModified:
                case FilterProperty.FormIsOffline:
                case FilterProperty.FormIsAnonymous:
                case FilterProperty.FormIsInternal:
                case FilterProperty.FormIsSystem:
                case FilterProperty.FormFlags:
                case FilterProperty.FormType:
                case FilterProperty.FormVersion:
                case FilterProperty.FormCheckedOutBy:
                case FilterProperty.FormCreatedBy:
                case FilterProperty.FormCreatedDate:
                case FilterProperty.FormModifiedBy:
                case FilterProperty.FormModifiedDate:
                case FilterProperty.FormCategoryPath:
                    return "FormMember";
                case FilterProperty.StyleProfileDescription:
                case FilterProperty.StyleProfileDisplayName:
                case FilterProperty.StyleProfileGuid:
                case FilterProperty.StyleProfileName:
                case FilterProperty.StyleProfileIsInternal:
                case FilterProperty.StyleProfileIsSystem:
                case FilterProperty.StyleProfileFlags:
                case FilterProperty.StyleProfileVersion:
                case FilterProperty.StyleProfileCheckedOutBy:
                case FilterProperty.StyleProfileCreatedBy:
                case FilterProperty.StyleProfileCreatedDate:
                case FilterProperty.StyleProfileModifiedBy:
                case FilterProperty.StyleProfileModifiedDate:
                case FilterProperty.StyleProfileIsCheckedOut:
                case FilterProperty.StyleProfileCategoryPath:
                    return "StyleProfileMember";
                case FilterProperty.ObjectGuid:
                    return "ObjectMember";
                case FilterProperty.ProcessName:
                case FilterProperty.ProcessMethod:
                    return "ProcessMember";
                case FilterProperty.ViewDescription:
                case FilterProperty.ViewDisplayName:
                case FilterProperty.ViewGuid:
                case FilterProperty.ViewName:
				case FilterProperty.ViewIsOffline:
                case FilterProperty.ViewIsCheckedOut:
                case FilterProperty.ViewIsInternal:
                case FilterProperty.ViewIsSystem:
                case FilterProperty.ViewIsUserModified:
                case FilterProperty.ViewIsGenerated:
                case FilterProperty.ViewIsAnonymous:
                case FilterProperty.ViewFlags:
                case FilterProperty.ViewType:
                case FilterProperty.ViewVersion:
                case FilterProperty.ViewCheckedOutBy:
                case FilterProperty.ViewCreatedBy:
                case FilterProperty.ViewCreatedDate:
                case FilterProperty.ViewModifiedBy:
                case FilterProperty.ViewModifiedDate:
                case FilterProperty.ViewCategoryPath:
                    return "ViewMember";

                default:
                    return null;
            }
        }

        /// <summary>
        /// Gives the member name, which is shared across kinds of item: FormCreatedDate,
        /// StyleProfileCreatedDate and ViewCreatedDate all give "CreatedDate". SourceID is
        /// therefore only unique when paired with SourceType. Values not listed give null.
        /// </summary>
        private static string GetSourceID(FilterProperty property) {
            switch (property) {
                case FilterProperty.FormGuid:
                case FilterProperty.StyleProfileGuid:
                case FilterProperty.ViewGuid:
                case FilterProperty.ObjectGuid:
                    return "Guid";
                case FilterProperty.StyleProfileIsInternal:
                case FilterProperty.FormIsInternal:
                case FilterProperty.ViewIsInternal:
                    return "IsInternal";
                case FilterProperty.FormIsSystem:
                case FilterProperty.StyleProfileIsSystem:
                case FilterProperty.ViewIsSystem:
                    return "IsSystem";
                case FilterProperty.FormType:
                case FilterProperty.ViewType:
                    return "TypeID";
                case FilterProperty.FormVersion:
                case FilterProperty.StyleProfileVersion:
                case FilterProperty.ViewVersion:
                    return "Version";
                case FilterProperty.FormCreatedDate:
                case FilterProperty.StyleProfileCreatedDate:
                case FilterProperty.ViewCreatedDate:
                    return "CreatedDate";
                case FilterProperty.FormModifiedDate:
                case FilterProperty.StyleProfileModifiedDate:
                case FilterProperty.ViewModifiedDate:
                    return "ModifiedDate";
                case FilterProperty.FormIsCheckedOut:
                case FilterProperty.StyleProfileIsCheckedOut:
                case FilterProperty.ViewIsCheckedOut:
                    return "IsCheckedOut";
                case FilterProperty.FormName:
                case FilterProperty.StyleProfileName:
                case FilterProperty.ViewName:
                case FilterProperty.ProcessName:
                    return "Name";
                case FilterProperty.ProcessMethod:
                    return "Method";
                case FilterProperty.FormDisplayName:
                case FilterProperty.StyleProfileDisplayName:
                case FilterProperty.ViewDisplayName:
                    return "DisplayName";
                case FilterProperty.FormDescription:
                case FilterProperty.StyleProfileDescription:
                case FilterProperty.ViewDescription:
                    return "Description";
                case FilterProperty.FormCategoryPath:
                case FilterProperty.StyleProfileCategoryPath:
                case FilterProperty.ViewCategoryPath:
                    return "CategoryPath";
                case FilterProperty.FormCreatedBy:
                case FilterProperty.StyleProfileCreatedBy:
                case FilterProperty.ViewCreatedBy:
                    return "CreatedBy";
                case FilterProperty.FormModifiedBy:
                case FilterProperty.StyleProfileModifiedBy:
                case FilterProperty.ViewModifiedBy:
                    return "ModifiedBy";
                case FilterProperty.FormCheckedOutBy:
                case FilterProperty.StyleProfileCheckedOutBy:
                case FilterProperty.ViewCheckedOutBy:
                    return "CheckedOutBy";
                case FilterProperty.FormIsAnonymous:
                case FilterProperty.ViewIsAnonymous:
                    return "IsAnonymous";
                case FilterProperty.FormFlags:
                case FilterProperty.StyleProfileFlags:
                case FilterProperty.ViewFlags:
                    return "Flags";
                case FilterProperty.FormIsApplication:
                    return "IsApplication";
                case FilterProperty.FormIsOffline:
                case FilterProperty.ViewIsOffline:
                    return "IsOffline";
                case FilterProperty.FormIsGenerated:
                case FilterProperty.ViewIsGenerated:
                    return "IsGenerated";
                case FilterProperty.FormIsUserModified:
                case FilterProperty.ViewIsUserModified:
                    return "IsUserModified";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only GUID, date, number and flag-like boolean properties are listed. Anything else, such
        /// as FormName or FormType, falls to the Text default.
        /// </summary>
        private static ExpressionType GetExpressionType(FilterProperty property) {
            switch (property) {
                case FilterProperty.FormGuid:
                case FilterProperty.ObjectGuid:
                case FilterProperty.ViewGuid:
                case FilterProperty.StyleProfileGuid:
                    return ExpressionType.Guid;
                case FilterProperty.FormCreatedDate:
                case FilterProperty.FormModifiedDate:
                case FilterProperty.StyleProfileCreatedDate:
                case FilterProperty.StyleProfileModifiedDate:
                case FilterProperty.ViewCreatedDate:
                case FilterProperty.ViewModifiedDate:
                    return ExpressionType.DateTime;
                case FilterProperty.FormVersion:
                case FilterProperty.FormFlags:
                case FilterProperty.StyleProfileFlags:
                case FilterProperty.ViewVersion:
                case FilterProperty.ViewFlags:
                    return ExpressionType.Number;
                case FilterProperty.FormIsApplication:
                case FilterProperty.FormIsCheckedOut:
                case FilterProperty.FormIsGenerated:
                case FilterProperty.FormIsUserModified:
                case FilterProperty.FormIsOffline:
                case FilterProperty.FormIsAnonymous:
                case FilterProperty.FormIsInternal:
                case FilterProperty.FormIsSystem:
                case FilterProperty.StyleProfileIsInternal:
                case FilterProperty.StyleProfileIsSystem:
                case FilterProperty.ViewIsCheckedOut:
                case FilterProperty.ViewIsGenerated:
                case FilterProperty.ViewIsUserModified:
                case FilterProperty.ViewIsOffline:
                case FilterProperty.ViewIsAnonymous:
                case FilterProperty.ViewIsInternal:
                case FilterProperty.ViewIsSystem:
                    return ExpressionType.Boolean;

                default:
                    return ExpressionType.Text;
            }
        }

        /// <summary>
        /// Left empty: none of these values are text that should be translated, so the expression
        /// is unchanged.
        /// </summary>
        internal override void Translate( Func<string, string> translate ) {
            // There is nothing that translates in property
        }
    }
}
