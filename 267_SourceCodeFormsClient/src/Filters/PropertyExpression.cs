/*
 * Describes a filter operand that refers to a named member of a form, view, style profile, object,
 * process or link instead of holding a literal value. The private lookup tables turn a
 * FilterProperty value into three parts: SourceType names the family, SourceID names the member
 * within it, and ExpressionType gives the data type of its value. The expression round-trips
 * through a binary ArchiveX stream, where Save and Load must handle the same fields in the same
 * order. It also round-trips through XML, where every field is an attribute on one element.
 * Translate leaves the expression unchanged.
 */
using System;
using System.Diagnostics;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client.Filters
{
    /// <summary>
    /// For FilterProperty.FormName the debugger shows "FormMember Name (Text)".
    /// </summary>
    [DebuggerDisplay("{SourceType} {SourceID} ({ExpressionType})")]
    public class PropertyExpression : Expression
    {
        #region Constructors

        /// <summary>
        /// Only NodeName is set here; SourceType and SourceID stay null until they are assigned or
        /// read from XML or an archive.
        /// </summary>
        public PropertyExpression()
        {
            NodeName = "Item";
        }

        /// <summary>
        /// Trace for FilterProperty.ViewCreatedDate: ExpressionType becomes DateTime, SourceID
        /// becomes "CreatedDate" and SourceType becomes "ViewMember". A value absent from all three
        /// tables gets Text, with null SourceID and SourceType. ExpressionType is set through the
        /// property here rather than through the base constructor.
        /// </summary>
        public PropertyExpression(FilterProperty property)
        {
            ExpressionType = GetExpressionType(property);
            NodeName = "Item";
            SourceID = GetSourceID(property);
            SourceType = GetSourceType(property);
        }

        /// <summary>
        /// Takes the family, member and data type directly, without the FilterProperty lookups.
        /// </summary>
        internal PropertyExpression(string sourceType, string sourceID, ExpressionType expressionType)
            : base(expressionType)
        {
            NodeName = "Item";
            SourceID = sourceID;
            SourceType = sourceType;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Element name recorded by ReadXml. WriteXml writes only attributes, so the element itself
        /// is opened and closed by its caller.
        /// </summary>
        public string NodeName { get; set; }
        /// <summary>
        /// Member name within the family, such as "Name" or "CreatedDate". WriteXml writes the
        /// three GUID attributes only when this is non-empty.
        /// </summary>
        public string SourceID { get; set; }
        public string SourceName { get; set; }
        public string SourceDisplayName { get; set; }
        /// <summary>
        /// Family name such as "FormMember" or "ViewMember". It is the one string attribute
        /// WriteXml writes with no empty check.
        /// </summary>
        public string SourceType { get; set; }
        public string SourcePath { get; set; }
        public string SourcePathName { get; set; }
        public string SourcePathDisplayName { get; set; }
        public string DisplayPath { get; set; }
        /// <summary>
        /// Guid.Empty means not set: ReadXml resets these three to it, and WriteXml omits any that
        /// still equal it.
        /// </summary>
        public Guid SourceSubFormGuid { get; set; }
        public Guid SourceInstanceGuid { get; set; }
        public Guid SourceSubFormInstanceGuid { get; set; }

        /// <summary>
        /// Not read or written by Load, Save, ReadXml or WriteXml in this class.
        /// </summary>
        [Obsolete]
        public string Value { get; set; }

        #endregion Properties

        #region Methods

        internal override void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);
            // Fields are read in the exact order Save writes them, starting with NodeName; the
            // version number that Save writes first is not read here.
            NodeName = ax.GetString();
            ExpressionType = (ExpressionType) ax.GetInt32();
            SourceType = ax.GetString();
            SourceID = ax.GetString();
            SourceName = ax.GetString();
            SourceDisplayName = ax.GetString();
            SourcePath = ax.GetString();
            SourcePathName = ax.GetString();
            SourcePathDisplayName = ax.GetString();
            DisplayPath = ax.GetString();
            // The four GUIDs follow the strings in the same order as in Save: instance, sub-form,
            // sub-form instance, then template.
            SourceInstanceGuid = ax.GetGuid();
            SourceSubFormGuid = ax.GetGuid();
            SourceSubFormInstanceGuid = ax.GetGuid();
            SourceTemplateId = ax.GetGuid();
        }

        internal override void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);
            // Format version 2 goes ahead of the fields, and any change to the order or count of
            // fields below must be mirrored in Load.
            ax.AddInt32(2); // Version
            ax.AddString(NodeName);
            ax.AddInt32((int)ExpressionType);
            ax.AddString(SourceType);
            ax.AddString(SourceID);
            ax.AddString(SourceName);
            ax.AddString(SourceDisplayName);
            ax.AddString(SourcePath);
            ax.AddString(SourcePathName);
            ax.AddString(SourcePathDisplayName);
            ax.AddString(DisplayPath);
            ax.AddGuid(SourceInstanceGuid);
            ax.AddGuid(SourceSubFormGuid);
            ax.AddGuid(SourceSubFormInstanceGuid);
            ax.AddGuid(SourceTemplateId);
        }

        internal override void ReadXml(XmlReader reader)
        {
            ThrowHelper.CheckNull("reader", reader);
            // Taken before moving to the attributes, because reader.Name then reports attribute
            // names instead of the element name.
            NodeName = reader.Name;
            // Every field the XML may supply is cleared first, so a missing attribute does not
            // keep a value from an earlier read.
            SourceType = null;
            SourceID = null;
            SourceName = null;
            SourceDisplayName = null;
            SourcePath = null;
            SourcePathName = null;
            SourcePathDisplayName = null;
            DisplayPath = null;
            SourceInstanceGuid = Guid.Empty;
            SourceSubFormGuid = Guid.Empty;
            SourceSubFormInstanceGuid = Guid.Empty;

            if(reader.HasAttributes)
            {
                // Each attribute is matched by name, and names not listed below are ignored.
                reader.MoveToFirstAttribute();
                do
                {
                    var name = reader.Name;
                    switch(name)
                    {
                        case "SourceID":
                            SourceID = reader.Value;
                            break;

                        case "SourceName":
                            SourceName = reader.Value;
                            break;

                        case "SourceDisplayName":
                            SourceDisplayName = reader.Value;
                            break;

                        case "SourceType":
                            SourceType = reader.Value;
                            break;

                        case "SourcePath":
                            SourcePath = reader.Value;
                            break;

                        case "SourcePathName":
                            SourcePathName = reader.Value;
                            break;

                        case "SourcePathDisplayName":
                            SourcePathDisplayName = reader.Value;
                            break;

                        case "DisplayPath":
                            DisplayPath = reader.Value;
                            break;

                        // These attribute names end in "ID" while the properties end in "Guid".
                        // Text that does not parse as a GUID leaves the property at the Guid.Empty
                        // set by the reset above.
                        case "SourceInstanceID":
                            if(GuidHelper.TryParse(reader.Value, out Guid guid))
                            {
                                SourceInstanceGuid = guid;
                            }
                            break;

                        case "SourceSubFormID":
                            if(GuidHelper.TryParse(reader.Value, out Guid smGuid))
                            {
                                SourceSubFormGuid = smGuid;
                            }
                            break;

                        case "SourceSubFormInstanceID":
                            if(GuidHelper.TryParse(reader.Value, out Guid siGuid))
                            {
                                SourceSubFormInstanceGuid = siGuid;
                            }
                            break;

                        case "DataType":
                            // Matching is case-insensitive, so "datetime" and "DateTime" both give
                            // ExpressionType.DateTime; a name that is not a member throws.
                            ExpressionType = (ExpressionType)Enum.Parse(typeof(ExpressionType), reader.Value, true);
                            break;

                        case "SourceTemplateId":
                            // Unlike the three ID attributes above, malformed text here throws
                            // instead of being ignored.
                            SourceTemplateId = new Guid(reader.Value);
                            break;
                    }
                } while(reader.MoveToNextAttribute());
                // Returns the reader from the last attribute to the element, so that
                // IsEmptyElement and ReadStartElement act on the element.
                reader.MoveToElement();
            }

            // Name kept so the loop can find this element's own end tag.
            var name2 = reader.Name;
            var isEmptyElement = reader.IsEmptyElement;
            reader.ReadStartElement();

            // A self-closing element is fully consumed by ReadStartElement and has no end tag to
            // read.
            if(isEmptyElement)
            {
                return;
            }

            // Child nodes carry nothing for this type, so each one is skipped whole until the
            // matching end tag.
            while(reader.NodeType != XmlNodeType.EndElement || reader.Name != name2)
            {
                        // skip unsupported content
                        reader.Skip();
            }

            reader.ReadEndElement();
        }

        internal override void WriteXml(XmlWriter writer)
        {
            ThrowHelper.CheckNull("writer", writer);

            // Attribute order does not matter on reading, because ReadXml switches on each name.
            writer.WriteAttributeString("SourceType", SourceType);

            // Empty and null strings are both omitted, so after a round trip they come back as
            // null.
            if(!String.IsNullOrEmpty(SourceName))
            {
                writer.WriteAttributeString("SourceName", SourceName);
            }

            if(!String.IsNullOrEmpty(SourceDisplayName))
            {
                writer.WriteAttributeString("SourceDisplayName", SourceDisplayName);
            }

            // Without a SourceID none of the three GUID attributes is written, so a GUID set on an
            // expression that lacks SourceID is not kept through XML.
            if(!String.IsNullOrEmpty(SourceID))
            {
                if(SourceSubFormGuid != Guid.Empty)
                {
                    writer.WriteAttributeString("SourceSubFormID", SourceSubFormGuid.ToString());
                }

                if(SourceInstanceGuid != Guid.Empty)
                {
                    writer.WriteAttributeString("SourceInstanceID", SourceInstanceGuid.ToString());
                }

                if(SourceSubFormInstanceGuid != Guid.Empty)
                {
                    writer.WriteAttributeString("SourceSubFormInstanceID", SourceSubFormInstanceGuid.ToString());
                }

                writer.WriteAttributeString("SourceID", SourceID);
            }

            if(!String.IsNullOrEmpty(SourcePath))
            {
                writer.WriteAttributeString("SourcePath", SourcePath);
            }

            if(!String.IsNullOrEmpty(SourcePathName))
            {
                writer.WriteAttributeString("SourcePathName", SourcePathName);
            }

            if(!String.IsNullOrEmpty(SourcePathDisplayName))
            {
                writer.WriteAttributeString("SourcePathDisplayName", SourcePathDisplayName);
            }

            if(!String.IsNullOrEmpty(DisplayPath))
            {
                writer.WriteAttributeString("DisplayPath", DisplayPath);
            }

            // Unknown is omitted, so a read leaves ExpressionType as it was before ReadXml.
            if(ExpressionType != ExpressionType.Unknown)
            {
                // Written as the enum member name, which is the form ReadXml parses back with
                // Enum.Parse.
                writer.WriteAttributeString("DataType", ExpressionType.ToString());
            }

            // Omitted when empty. ReadXml does not reset SourceTemplateId, so reading this output
            // keeps whatever template id the target already had.
            if(SourceTemplateId != Guid.Empty)
            {
                writer.WriteAttributeString("SourceTemplateId", SourceTemplateId.ToString());
            }
        }

        /// <summary>
        /// Groups properties by their family prefix into six family names: FormMember,
        /// StyleProfileMember, ObjectMember, ProcessMember, ViewMember and LinkMember. Any other
        /// value gives null. ObjectGuid is the only object property listed, and ProcessName and
        /// ProcessMethod are the only process properties listed.
        /// </summary>
        private static string GetSourceType(FilterProperty property)
        {
            switch(property)
            {
                case FilterProperty.FormGuid:
                case FilterProperty.FormIsSystem:
                case FilterProperty.FormIsInternal:
                case FilterProperty.FormIsAnonymous:
                case FilterProperty.FormIsApplication:
                case FilterProperty.FormIsOffline:
                case FilterProperty.FormIsGenerated:
                case FilterProperty.FormIsUserModified:
                case FilterProperty.FormFlags:
                case FilterProperty.FormType:
                case FilterProperty.FormName:
                case FilterProperty.FormDisplayName:
                case FilterProperty.FormDescription:
                case FilterProperty.FormCategoryPath:
                case FilterProperty.FormVersion:
                case FilterProperty.FormCreatedBy:
                case FilterProperty.FormCreatedDate:
                case FilterProperty.FormModifiedBy:
                case FilterProperty.FormModifiedDate:
                case FilterProperty.FormIsCheckedOut:
                case FilterProperty.FormCheckedOutBy:
                    return "FormMember";
                case FilterProperty.StyleProfileGuid:
                case FilterProperty.StyleProfileIsSystem:
                case FilterProperty.StyleProfileIsInternal:
                case FilterProperty.StyleProfileFlags:
                case FilterProperty.StyleProfileName:
                case FilterProperty.StyleProfileDisplayName:
                case FilterProperty.StyleProfileDescription:
                case FilterProperty.StyleProfileCategoryPath:
                case FilterProperty.StyleProfileVersion:
                case FilterProperty.StyleProfileCreatedBy:
                case FilterProperty.StyleProfileCreatedDate:
                case FilterProperty.StyleProfileModifiedBy:
                case FilterProperty.StyleProfileModifiedDate:
                case FilterProperty.StyleProfileIsCheckedOut:
                case FilterProperty.StyleProfileCheckedOutBy:
                    return "StyleProfileMember";
                case FilterProperty.ObjectGuid:
                    return "ObjectMember";
                case FilterProperty.ProcessName:
                case FilterProperty.ProcessMethod:
                    return "ProcessMember";
                case FilterProperty.ViewGuid:
                case FilterProperty.ViewIsSystem:
                case FilterProperty.ViewIsInternal:
                case FilterProperty.ViewIsAnonymous:
                case FilterProperty.ViewIsOffline:
                case FilterProperty.ViewIsGenerated:
                case FilterProperty.ViewIsUserModified:
                case FilterProperty.ViewFlags:
                case FilterProperty.ViewType:
                case FilterProperty.ViewName:
                case FilterProperty.ViewDisplayName:
                case FilterProperty.ViewDescription:
                case FilterProperty.ViewCategoryPath:
                case FilterProperty.ViewVersion:
                case FilterProperty.ViewCreatedBy:
                case FilterProperty.ViewCreatedDate:
                case FilterProperty.ViewModifiedBy:
                case FilterProperty.ViewModifiedDate:
                case FilterProperty.ViewIsCheckedOut:
                case FilterProperty.ViewCheckedOutBy:
                    return "ViewMember";
                case FilterProperty.LinkGuid:
                case FilterProperty.LinkName:
                case FilterProperty.LinkDisplayName:
                case FilterProperty.LinkUrl:
                case FilterProperty.LinkCategoryPath:
                case FilterProperty.LinkVersion:
                case FilterProperty.LinkCreatedBy:
                case FilterProperty.LinkCreatedDate:
                case FilterProperty.LinkModifiedBy:
                case FilterProperty.LinkModifiedDate:
                    return "LinkMember";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Drops the family prefix so that equivalent members share one ID across families; for
        /// example, FormName, ViewName, ProcessName, StyleProfileName and LinkName all give "Name".
        /// A few IDs do not follow the plain suffix: FormType and ViewType give "TypeID", LinkUrl
        /// gives "Url" and ProcessMethod gives "Method". Values not listed give null.
        /// </summary>
        private static string GetSourceID(FilterProperty property)
        {
            switch(property)
            {
                case FilterProperty.FormGuid:
                case FilterProperty.ViewGuid:
                case FilterProperty.ObjectGuid:
                case FilterProperty.StyleProfileGuid:
                case FilterProperty.LinkGuid:
                    return "Guid";
                // IsSystem is shared by forms, views and style profiles, so the member ID alone
                // does not tell the families apart; SourceType does that.
                case FilterProperty.FormIsSystem:
                case FilterProperty.ViewIsSystem:
                case FilterProperty.StyleProfileIsSystem:
                    return "IsSystem";
                case FilterProperty.FormIsInternal:
                case FilterProperty.ViewIsInternal:
                case FilterProperty.StyleProfileIsInternal:
                    return "IsInternal";
                case FilterProperty.FormType:
                case FilterProperty.ViewType:
                    return "TypeID";
                case FilterProperty.FormVersion:
                case FilterProperty.ViewVersion:
                case FilterProperty.StyleProfileVersion:
                case FilterProperty.LinkVersion:
                    return "Version";
                case FilterProperty.FormCreatedDate:
                case FilterProperty.ViewCreatedDate:
                case FilterProperty.StyleProfileCreatedDate:
                case FilterProperty.LinkCreatedDate:
                    return "CreatedDate";
                case FilterProperty.FormModifiedDate:
                case FilterProperty.ViewModifiedDate:
                case FilterProperty.StyleProfileModifiedDate:
                case FilterProperty.LinkModifiedDate:
                    return "ModifiedDate";
                case FilterProperty.FormIsCheckedOut:
                case FilterProperty.ViewIsCheckedOut:
                case FilterProperty.StyleProfileIsCheckedOut:
                    return "IsCheckedOut";
                case FilterProperty.FormName:
                case FilterProperty.ViewName:
                case FilterProperty.ProcessName:
                case FilterProperty.StyleProfileName:
                case FilterProperty.LinkName:
                    return "Name";
                case FilterProperty.ProcessMethod:
                    return "Method";
                case FilterProperty.FormDisplayName:
                case FilterProperty.ViewDisplayName:
                case FilterProperty.StyleProfileDisplayName:
                case FilterProperty.LinkDisplayName:
                    return "DisplayName";
                case FilterProperty.FormDescription:
                case FilterProperty.ViewDescription:
                case FilterProperty.StyleProfileDescription:
                    return "Description";
                case FilterProperty.FormCategoryPath:
                case FilterProperty.ViewCategoryPath:
                case FilterProperty.StyleProfileCategoryPath:
                case FilterProperty.LinkCategoryPath:
                    return "CategoryPath";
                case FilterProperty.FormCreatedBy:
                case FilterProperty.ViewCreatedBy:
                case FilterProperty.StyleProfileCreatedBy:
                case FilterProperty.LinkCreatedBy:
                    return "CreatedBy";
                case FilterProperty.FormModifiedBy:
                case FilterProperty.ViewModifiedBy:
                case FilterProperty.StyleProfileModifiedBy:
                case FilterProperty.LinkModifiedBy:
                    return "ModifiedBy";
                case FilterProperty.FormCheckedOutBy:
                case FilterProperty.ViewCheckedOutBy:
                case FilterProperty.StyleProfileCheckedOutBy:
                    return "CheckedOutBy";
                case FilterProperty.FormIsAnonymous:
                case FilterProperty.ViewIsAnonymous:
                    return "IsAnonymous";
                case FilterProperty.FormFlags:
                case FilterProperty.ViewFlags:
                case FilterProperty.StyleProfileFlags:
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
                case FilterProperty.LinkUrl:
                    return "Url";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Data type of the property's value. Anything not listed falls to Text. This includes
        /// names, paths, users, FormType, ViewType, LinkUrl and LinkVersion.
        /// </summary>
        private static ExpressionType GetExpressionType(FilterProperty property)
        {
            switch(property)
            {
                case FilterProperty.FormGuid:
                case FilterProperty.ViewGuid:
                case FilterProperty.ObjectGuid:
                case FilterProperty.StyleProfileGuid:
                case FilterProperty.LinkGuid:
                    return ExpressionType.Guid;
                // The created and modified dates of all four dated families become DateTime.
                case FilterProperty.FormCreatedDate:
                case FilterProperty.FormModifiedDate:
                case FilterProperty.ViewCreatedDate:
                case FilterProperty.ViewModifiedDate:
                case FilterProperty.StyleProfileCreatedDate:
                case FilterProperty.StyleProfileModifiedDate:
                case FilterProperty.LinkCreatedDate:
                case FilterProperty.LinkModifiedDate:
                    return ExpressionType.DateTime;
                // Flags and Version are numeric for forms, views and style profiles.
                case FilterProperty.FormFlags:
                case FilterProperty.FormVersion:
                case FilterProperty.ViewFlags:
                case FilterProperty.ViewVersion:
                case FilterProperty.StyleProfileFlags:
                case FilterProperty.StyleProfileVersion:
                    return ExpressionType.Number;
                // Every listed Is-flag of forms, views and style profiles is Boolean, and each has
                // a matching Is-prefixed SourceID in GetSourceID.
                case FilterProperty.FormIsSystem:
                case FilterProperty.FormIsInternal:
                case FilterProperty.FormIsAnonymous:
                case FilterProperty.FormIsApplication:
                case FilterProperty.FormIsOffline:
                case FilterProperty.FormIsGenerated:
                case FilterProperty.FormIsUserModified:
                case FilterProperty.FormIsCheckedOut:
                case FilterProperty.ViewIsSystem:
                case FilterProperty.ViewIsInternal:
                case FilterProperty.ViewIsAnonymous:
                case FilterProperty.ViewIsOffline:
                case FilterProperty.ViewIsGenerated:
                case FilterProperty.ViewIsUserModified:
                case FilterProperty.ViewIsCheckedOut:
                case FilterProperty.StyleProfileIsSystem:
                case FilterProperty.StyleProfileIsInternal:
                case FilterProperty.StyleProfileIsCheckedOut:
                    return ExpressionType.Boolean;
                default:
                    return ExpressionType.Text;
            }
        }

        /// <summary>
        /// Empty: no part of a property reference is passed through the translate function.
        /// </summary>
        internal override void Translate(Func<string, string> translate)
        {
        }

        #endregion Methods
    }
}
