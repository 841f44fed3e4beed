/*
 * Represents a filter operand that points at a named member of a source, such as a form or view
 * field, by carrying identifying strings and instance GUIDs rather than a value. Instances come
 * from a FilterProperty through three lookup switches, from an archive through Load, or from an
 * XML element through ReadXml. Save and WriteXml write the same state back out. Load and Save must
 * read and write the fields in the same order. ReadXml clears every source field first, so
 * attributes absent from the element don't keep values from before.
 */
namespace SourceCode.Forms.Client.Filters
{
	using System;
	using System.Diagnostics;
	using System.Xml;

	/// <summary>
	/// The debugger shows, for example, "FormMember Name (Text)" for an expression built from
	/// FilterProperty.FormName.
	/// </summary>
	[DebuggerDisplay("{SourceType} {SourceID} ({ExpressionType})")]
	public class PropertyExpression : Expression
	{
		/// <summary>
		/// NodeName defaults to "Item"; ReadXml replaces it with the name of the element it reads,
		/// and Load replaces it with the archived name.
		/// </summary>
		public PropertyExpression()
		{
			NodeName = "Item";
		}

		/// <summary>
		/// Maps the property through three switches; for example FilterProperty.ViewModifiedDate
		/// gives SourceType "ViewMember", SourceID "ModifiedDate" and type DateTime. A property
		/// that none of the switches lists ends with null SourceType and SourceID and type Text.
		/// </summary>
		public PropertyExpression(FilterProperty property)
		{
			ExpressionType = GetExpressionType(property);
			NodeName = "Item";
			SourceID = GetSourceID(property);
			SourceType = GetSourceType(property);
		}

		/// <summary>
		/// Sets the expression type through the base constructor, whereas the public FilterProperty
		/// constructor assigns ExpressionType after construction.
		/// </summary>
		internal PropertyExpression(string sourceType, string sourceID, ExpressionType expressionType)
			: base(expressionType)
		{
			NodeName = "Item";
			SourceID = sourceID;
			SourceType = sourceType;
		}

		public string NodeName
		{
			get;
			set;
		}

		public string SourceID
		{
			get;
			set;
		}

		public string SourceName
		{
			get;
			set;
		}

		public string SourceDisplayName
		{
			get;
			set;
		}

		public string SourceType
		{
			get;
			set;
		}

		public string SourcePath
		{
			get;
			set;
		}

		public string SourcePathName
		{
			get;
			set;
		}

		public string SourcePathDisplayName
		{
			get;
			set;
		}

		/// <summary>
		/// Guid.Empty marks an unset GUID: WriteXml leaves empty ones out and ReadXml resets all
		/// three to it before reading attributes.
		/// </summary>
		public Guid SourceSubFormGuid
		{
			get;
			set;
		}

		public Guid SourceInstanceGuid
		{
			get;
			set;
		}

		public Guid SourceSubFormInstanceGuid
		{
			get;
			set;
		}

		[Obsolete]
		public string Value
		{
			get;
			set;
		}

		/// <summary>
		/// Reads the fields in exactly the order Save writes them, starting at NodeName. The number
		/// Save writes first is not read here, so whoever reads the archive must consume it before
		/// calling Load. The three GUIDs come instance, sub-form, sub-form instance, which must
		/// also match Save.
		/// </summary>
		internal override void Load(SourceCode.Serialization.ArchiveX ax)
		{
			ThrowHelper.CheckNull(nameof(ax), ax);
			NodeName = ax.GetString();
			ExpressionType = (ExpressionType)ax.GetInt32();
			SourceType = ax.GetString();
			SourceID = ax.GetString();
			SourceName = ax.GetString();
			SourceDisplayName = ax.GetString();
			SourcePath = ax.GetString();
			SourcePathName = ax.GetString();
			SourcePathDisplayName = ax.GetString();
			SourceInstanceGuid = ax.GetGuid();
			SourceSubFormGuid = ax.GetGuid();
			SourceSubFormInstanceGuid = ax.GetGuid();
		}

		internal override void Save(SourceCode.Serialization.ArchiveX ax)
		{
			ThrowHelper.CheckNull(nameof(ax), ax);
			// A fixed 2 goes ahead of the fields; changing it or the field order below breaks
			// archives that Load reads.
			ax.AddInt32(2);
			ax.AddString(NodeName);
			ax.AddInt32((int)ExpressionType);
			ax.AddString(SourceType);
			ax.AddString(SourceID);
			ax.AddString(SourceName);
			ax.AddString(SourceDisplayName);
			ax.AddString(SourcePath);
			ax.AddString(SourcePathName);
			ax.AddString(SourcePathDisplayName);
			ax.AddGuid(SourceInstanceGuid);
			ax.AddGuid(SourceSubFormGuid);
			ax.AddGuid(SourceSubFormInstanceGuid);
		}

		/// <summary>
		/// Expects the reader on the element's start tag; on return the reader is past the
		/// element's end tag, or past the element itself when it is empty.
		/// </summary>
		internal override void ReadXml(XmlReader reader)
		{
			ThrowHelper.CheckNull(nameof(reader), reader);

			// Every source field is reset before attributes are read, so a reused instance keeps
			// nothing from a previous element; ExpressionType is the exception and changes only
			// when a DataType attribute is present.
			NodeName = reader.Name;
			SourceType = null;
			SourceID = null;
			SourceName = null;
			SourceDisplayName = null;
			SourcePath = null;
			SourcePathName = null;
			SourcePathDisplayName = null;
			SourceInstanceGuid = Guid.Empty;
			SourceSubFormGuid = Guid.Empty;
			SourceSubFormInstanceGuid = Guid.Empty;

			if (reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();
				do
				{
					switch (reader.Name)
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
						// A GUID attribute that fails to parse is ignored and the property stays
						// Guid.Empty.
						case "SourceInstanceID":
							Guid instanceGuid;
							if (GuidHelper.TryParse(reader.Value, out instanceGuid))
								SourceInstanceGuid = instanceGuid;
							break;
						case "SourceSubFormID":
							Guid subFormGuid;
							if (GuidHelper.TryParse(reader.Value, out subFormGuid))
								SourceSubFormGuid = subFormGuid;
							break;
						case "SourceSubFormInstanceID":
							Guid subFormInstanceGuid;
							if (GuidHelper.TryParse(reader.Value, out subFormInstanceGuid))
								SourceSubFormInstanceGuid = subFormInstanceGuid;
							break;
						// The name is matched ignoring case, so "datetime" gives
						// ExpressionType.DateTime; a name that is not an ExpressionType member
						// makes Enum.Parse throw.
						case "DataType":
							ExpressionType = (ExpressionType)Enum.Parse(typeof(ExpressionType), reader.Value, true);
							break;
					}
				}
				while (reader.MoveToNextAttribute());
				// Returns to the element node so that IsEmptyElement and ReadStartElement below
				// act on the element and not on the last attribute visited.
				reader.MoveToElement();
			}

			string nodeName = reader.Name;
			bool isEmpty = reader.IsEmptyElement;

			reader.ReadStartElement();

			if (isEmpty)
				return;

			// Child content carries no data for this type; each child subtree is skipped whole, so
			// a nested element with the same name cannot end the loop early.
			while (reader.NodeType != XmlNodeType.EndElement || reader.Name != nodeName)
			{
				reader.Skip();
			}

			reader.ReadEndElement();
		}

		/// <summary>
		/// Writes only attributes, so the element must already be started on the writer and be
		/// ended after this call; the attribute names are the ones ReadXml recognises.
		/// </summary>
		internal override void WriteXml(XmlWriter writer)
		{
			ThrowHelper.CheckNull(nameof(writer), writer);

			// SourceType is written in every case, while the attributes that follow are written
			// only when they have a value.
			writer.WriteAttributeString("SourceType", SourceType);

			if (!string.IsNullOrEmpty(SourceName))
				writer.WriteAttributeString("SourceName", SourceName);

			if (!string.IsNullOrEmpty(SourceDisplayName))
				writer.WriteAttributeString("SourceDisplayName", SourceDisplayName);

			// The three GUID attributes are written only together with a non-empty SourceID, so an
			// expression with an empty SourceID reads back with all three GUIDs empty.
			if (!string.IsNullOrEmpty(SourceID))
			{
				if (SourceSubFormGuid != Guid.Empty)
					writer.WriteAttributeString("SourceSubFormID", SourceSubFormGuid.ToString());

				if (SourceInstanceGuid != Guid.Empty)
					writer.WriteAttributeString("SourceInstanceID", SourceInstanceGuid.ToString());

				if (SourceSubFormInstanceGuid != Guid.Empty)
					writer.WriteAttributeString("SourceSubFormInstanceID", SourceSubFormInstanceGuid.ToString());

				writer.WriteAttributeString("SourceID", SourceID);
			}

			if (!string.IsNullOrEmpty(SourcePath))
				writer.WriteAttributeString("SourcePath", SourcePath);

			if (!string.IsNullOrEmpty(SourcePathName))
				writer.WriteAttributeString("SourcePathName", SourcePathName);

			if (!string.IsNullOrEmpty(SourcePathDisplayName))
				writer.WriteAttributeString("SourcePathDisplayName", SourcePathDisplayName);

			// ExpressionType.None is left out, and ReadXml then keeps whatever type the reading
			// instance already has.
			if (ExpressionType != ExpressionType.None)
				writer.WriteAttributeString("DataType", ExpressionType.ToString());
		}

		/// <summary>
		/// Returns the kind of source that owns the property, chosen by its prefix;
		/// FilterProperty.ProcessMethod gives "ProcessMember", and values not listed give null.
		/// </summary>
		static string GetSourceType(FilterProperty property)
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

				default:
					return null;
			}
		}

		/// <summary>
		/// Returns the member name without its owner prefix, so FormName, ViewName, ProcessName and
		/// StyleProfileName all give "Name"; paired with GetSourceType this identifies the member,
		/// and values not listed give null.
		/// </summary>
		static string GetSourceID(FilterProperty property)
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
		/// Anything not listed is Text, as are the process and CreatedBy-style properties.
		/// </summary>
		static ExpressionType GetExpressionType(FilterProperty property)
		{
			// FormType and ViewType are absent here, so they are typed Text even though their
			// SourceID is "TypeID".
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
				case FilterProperty.StyleProfileVersion:
					return ExpressionType.Number;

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
		/// Leaves the expression unchanged, since it holds no value text for the translate function
		/// to act on.
		/// </summary>
		internal override void Translate(Func<string, string> translate)
		{
		}
	}
}
