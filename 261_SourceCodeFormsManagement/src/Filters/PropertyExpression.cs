/*
 * Describes one property of a form, view, style profile, object or process that a filter refers
 * to. Its location is given by a source type and a source ID, with optional names, paths and
 * instance GUIDs. It can be built from a FilterProperty value, which three lookup switches turn
 * into the source type string, the source ID string and the expression type. The same fields
 * round-trip through a binary ArchiveX stream (Save and Load) and through XML attributes on an
 * element (WriteXml and ReadXml). Child content of the element is ignored.
 */
using System;
using System.Diagnostics;
using System.Xml;
using SourceCode.Forms.Management.Utilities;
using SourceCode.Serialization;

namespace SourceCode.Forms.Management.Filters
{
    [DebuggerDisplay("{SourceType} {SourceID} ({ExpressionType})")]
    public class PropertyExpression : Expression
    {
        #region Constructors

        /// <summary>
        /// Only NodeName is set here; ExpressionType and every source field keep their defaults
        /// until assigned, loaded or read.
        /// </summary>
        public PropertyExpression()
        {
            this.NodeName = "Item";
        }

        /// <summary>
        /// Derives all three identifying values from the same enum member. ViewCreatedDate, for
        /// example, gives SourceType "ViewMember", SourceID "CreatedDate" and ExpressionType
        /// DateTime. A member that neither string switch lists gives null SourceType and SourceID,
        /// while its expression type falls back to Text.
        /// </summary>
        public PropertyExpression(FilterProperty property)
        {
            this.ExpressionType = GetExpressionType(property);
            this.NodeName = "Item";
            this.SourceID = GetSourceID(property);
            this.SourceType = GetSourceType(property);
        }

        /// <summary>
        /// Passes the expression type to the base constructor instead of setting it afterwards. The
        /// optional names, paths and GUIDs stay null or Guid.Empty.
        /// </summary>
        internal PropertyExpression(string sourceType, string sourceID, ExpressionType expressionType)
            : base(expressionType)
        {
            this.NodeName = "Item";
            this.SourceID = sourceID;
            this.SourceType = sourceType;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Defaults to "Item". Load restores it and ReadXml sets it to the name of the element
        /// being read, but WriteXml never writes it.
        /// </summary>
        public string NodeName { get; set; }

        /// <summary>
        /// Used as a condition for output: WriteXml writes the three instance GUID attributes only
        /// when this is non-empty.
        /// </summary>
        public string SourceID { get; set; }

        public string SourceName { get; set; }

        public string SourceDisplayName { get; set; }

        public string SourceType { get; set; }

        public string SourcePath { get; set; }

        public string SourcePathName { get; set; }

        public string SourcePathDisplayName { get; set; }

        /// <summary>
        /// GUID values that ReadXml cannot parse leave these at Guid.Empty. WriteXml omits any that
        /// equal Guid.Empty.
        /// </summary>
        public Guid SourceSubFormGuid { get; set; }

        public Guid SourceInstanceGuid { get; set; }

        public Guid SourceSubFormInstanceGuid { get; set; }

        /// <summary>
        /// Not read or written by Load, Save, ReadXml or WriteXml, so its value does not survive
        /// either kind of round trip.
        /// </summary>
        [Obsolete]
        public string Value { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Reads fields in exactly the order Save writes them after its version number. Any change
        /// to the field order must be made in both methods together, or every later value would be
        /// read into the wrong field.
        /// </summary>
        internal override void Load(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            this.NodeName = ax.GetString();
            this.ExpressionType = (ExpressionType)ax.GetInt32();
            this.SourceType = ax.GetString();
            this.SourceID = ax.GetString();
            this.SourceName = ax.GetString();
            this.SourceDisplayName = ax.GetString();
            this.SourcePath = ax.GetString();
            this.SourcePathName = ax.GetString();
            this.SourcePathDisplayName = ax.GetString();
            // The GUIDs come back in the order Save writes them: instance first, then subform,
            // then subform instance. This is not the order in which the properties are declared.
            this.SourceInstanceGuid = ax.GetGuid();
            this.SourceSubFormGuid = ax.GetGuid();
            this.SourceSubFormInstanceGuid = ax.GetGuid();
        }

        internal override void Save(ArchiveX ax)
        {
            ThrowHelper.CheckNull("ax", ax);

            // The version number comes before all other data. This method reads none of it back.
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

        /// <summary>
        /// Resets every source field before looking at attributes, so an attribute that is absent
        /// ends as null or Guid.Empty instead of keeping an earlier value. ExpressionType is not
        /// reset, so it keeps its current value when no DataType attribute is present.
        /// </summary>
        internal override void ReadXml(XmlReader reader)
        {
            ThrowHelper.CheckNull("reader", reader);

            this.NodeName = reader.Name;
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

            // Walks every attribute by name and ignores names it does not know. This attribute
            // loop is the only place data is taken from the XML.
            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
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

                        // The XML attribute names use an "ID" suffix, while the properties use
                        // "Guid". A value that does not parse is ignored and the field stays
                        // Guid.Empty.
                        case "SourceInstanceID":
                            Guid instanceID;
                            if (GuidHelper.TryParse(reader.Value, out instanceID)) { this.SourceInstanceGuid = instanceID; }
                            break;

                        case "SourceSubFormID":
                            Guid subFormID;
                            if (GuidHelper.TryParse(reader.Value, out subFormID)) { this.SourceSubFormGuid = subFormID; }
                            break;

                        case "SourceSubFormInstanceID":
                            Guid subFormInstanceID;
                            if (GuidHelper.TryParse(reader.Value, out subFormInstanceID)) { this.SourceSubFormInstanceGuid = subFormInstanceID; }
                            break;

                        case "DataType":
                            // Enum.Parse is case-insensitive here, so "datetime" and "DateTime"
                            // give the same type. A name that is not an ExpressionType member
                            // throws.
                            this.ExpressionType = (ExpressionType)Enum.Parse(typeof(ExpressionType), reader.Value, true);
                            break;
                    }
                } while (reader.MoveToNextAttribute());

                // Moves the reader from the last attribute back to the element, so that
                // IsEmptyElement and ReadStartElement below act on the element itself.
                reader.MoveToElement();
            }

            string nodeName = reader.Name;
            bool isEmpty = reader.IsEmptyElement;

            reader.ReadStartElement();

            if (!isEmpty)
            {
                // Any child content is skipped node by node until the element's own end tag, so
                // nested nodes never change this expression.
                while (reader.NodeType != XmlNodeType.EndElement || reader.Name != nodeName)
                {
                    string n = reader.Name;
                    reader.Skip();
                }

                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// Writes attributes only. The caller must already have opened the element on the writer
        /// for these calls to succeed.
        /// </summary>
        internal override void WriteXml(XmlWriter writer)
        {
            ThrowHelper.CheckNull("writer", writer);

            // SourceType is the only attribute written unconditionally; every other optional
            // string is written only when non-empty.
            writer.WriteAttributeString("SourceType", this.SourceType);
            if (!String.IsNullOrEmpty(this.SourceName))
                writer.WriteAttributeString("SourceName", this.SourceName);
            if (!String.IsNullOrEmpty(this.SourceDisplayName))
                writer.WriteAttributeString("SourceDisplayName", this.SourceDisplayName);

            // Instance GUIDs are written only together with a SourceID, and only when they differ
            // from Guid.Empty. With an empty SourceID they are lost on an XML round trip even if
            // they are set.
            if (!String.IsNullOrEmpty(this.SourceID))
            {
                if (this.SourceSubFormGuid != Guid.Empty)
                    writer.WriteAttributeString("SourceSubFormID", this.SourceSubFormGuid.ToString());
                if (this.SourceInstanceGuid != Guid.Empty)
                    writer.WriteAttributeString("SourceInstanceID", this.SourceInstanceGuid.ToString());
                if (this.SourceSubFormInstanceGuid != Guid.Empty)
                    writer.WriteAttributeString("SourceSubFormInstanceID", this.SourceSubFormInstanceGuid.ToString());

                writer.WriteAttributeString("SourceID", this.SourceID);
            }

            if (!String.IsNullOrEmpty(this.SourcePath))
                writer.WriteAttributeString("SourcePath", this.SourcePath);
            if (!String.IsNullOrEmpty(this.SourcePathName))
                writer.WriteAttributeString("SourcePathName", this.SourcePathName);
            if (!String.IsNullOrEmpty(this.SourcePathDisplayName))
                writer.WriteAttributeString("SourcePathDisplayName", this.SourcePathDisplayName);

            // Unknown is left out, so reading the XML back keeps whatever type the instance had.
            if (this.ExpressionType != ExpressionType.Unknown)
                writer.WriteAttributeString("DataType", this.ExpressionType.ToString());
        }

        /// <summary>
        /// Maps a FilterProperty to the string naming the kind of item it belongs to. Form
        /// properties give "FormMember", style profile ones "StyleProfileMember", view ones
        /// "ViewMember", process ones "ProcessMember", and ObjectGuid gives "ObjectMember".
        /// Anything else gives null.
        /// </summary>
        private static string GetSourceType(FilterProperty property)
        {
            switch (property)
            {
                case FilterProperty.FormGuid:
                case FilterProperty.FormIsSystem:
                case FilterProperty.FormIsInternal:
                case FilterProperty.FormIsAnonymous:
                case FilterProperty.FormIsApplication:
                case FilterProperty.FormIsOffline:
                case FilterProperty.FormIsGenerated:
                case FilterProperty.FormIsUserModified:
                case FilterProperty.FormIsCheckedOut:
                case FilterProperty.FormCheckedOutBy:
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
                case FilterProperty.ViewIsCheckedOut:
                case FilterProperty.ViewCheckedOutBy:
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
                    return "ViewMember";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Maps a FilterProperty to the member name shared across item kinds. FormName, ViewName,
        /// ProcessName and StyleProfileName all give "Name", and the four Guid members all give
        /// "Guid". Anything not listed gives null.
        /// </summary>
        private static string GetSourceID(FilterProperty property)
        {
            switch (property)
            {
                case FilterProperty.FormGuid:
                case FilterProperty.ViewGuid:
                case FilterProperty.ObjectGuid:
                case FilterProperty.StyleProfileGuid:
                    return "Guid";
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
                    return "Version";
                case FilterProperty.FormCreatedDate:
                case FilterProperty.ViewCreatedDate:
                case FilterProperty.StyleProfileCreatedDate:
                    return "CreatedDate";
                case FilterProperty.FormModifiedDate:
                case FilterProperty.ViewModifiedDate:
                case FilterProperty.StyleProfileModifiedDate:
                    return "ModifiedDate";
                case FilterProperty.FormIsCheckedOut:
                case FilterProperty.ViewIsCheckedOut:
                case FilterProperty.StyleProfileIsCheckedOut:
                    return "IsCheckedOut";
                case FilterProperty.FormName:
                case FilterProperty.ViewName:
                case FilterProperty.ProcessName:
                case FilterProperty.StyleProfileName:
                    return "Name";
                case FilterProperty.ProcessMethod:
                    return "Method";
                case FilterProperty.FormDisplayName:
                case FilterProperty.ViewDisplayName:
                case FilterProperty.StyleProfileDisplayName:
                    return "DisplayName";
                case FilterProperty.FormDescription:
                case FilterProperty.ViewDescription:
                case FilterProperty.StyleProfileDescription:
                    return "Description";
                case FilterProperty.FormCategoryPath:
                case FilterProperty.ViewCategoryPath:
                case FilterProperty.StyleProfileCategoryPath:
                    return "CategoryPath";
                case FilterProperty.FormCreatedBy:
                case FilterProperty.ViewCreatedBy:
                case FilterProperty.StyleProfileCreatedBy:
                    return "CreatedBy";
                case FilterProperty.FormModifiedBy:
                case FilterProperty.ViewModifiedBy:
                case FilterProperty.StyleProfileModifiedBy:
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
                default:
                    return null;
            }
        }

        /// <summary>
        /// Picks the data type of the property from the listed cases and falls back to Text for all
        /// others. FormFlags gives Number, for example, and FormName reaches the default and gives
        /// Text.
        /// </summary>
        private static ExpressionType GetExpressionType(FilterProperty property)
        {
            switch (property)
            {
                case FilterProperty.FormGuid:
                case FilterProperty.ViewGuid:
                case FilterProperty.ObjectGuid:
                case FilterProperty.StyleProfileGuid:
                    return ExpressionType.Guid;

                case FilterProperty.FormCreatedDate:
                case FilterProperty.FormModifiedDate:
                case FilterProperty.ViewCreatedDate:
                case FilterProperty.ViewModifiedDate:
                case FilterProperty.StyleProfileCreatedDate:
                case FilterProperty.StyleProfileModifiedDate:
                    return ExpressionType.DateTime;

                case FilterProperty.FormFlags:
                case FilterProperty.FormVersion:
                case FilterProperty.ViewFlags:
                case FilterProperty.ViewVersion:
                case FilterProperty.StyleProfileFlags:
                    return ExpressionType.Number;

                case FilterProperty.FormIsAnonymous:
                case FilterProperty.FormIsApplication:
                case FilterProperty.FormIsCheckedOut:
                case FilterProperty.FormIsInternal:
                case FilterProperty.FormIsOffline:
                case FilterProperty.FormIsGenerated:
                case FilterProperty.FormIsSystem:
                case FilterProperty.FormIsUserModified:
                case FilterProperty.ViewIsAnonymous:
                case FilterProperty.ViewIsCheckedOut:
                case FilterProperty.ViewIsInternal:
                case FilterProperty.ViewIsOffline:
                case FilterProperty.ViewIsGenerated:
                case FilterProperty.ViewIsSystem:
                case FilterProperty.ViewIsUserModified:
                case FilterProperty.StyleProfileIsSystem:
                case FilterProperty.StyleProfileIsInternal:
                    return ExpressionType.Boolean;

                default:
                    return ExpressionType.Text;
            }
        }

        /// <summary>
        /// Does nothing: a property reference holds no text that this class passes through a
        /// translator.
        /// </summary>
        internal override void Translate(Func<string, string> translate)
        {
        }

        #endregion Methods
    }
}
