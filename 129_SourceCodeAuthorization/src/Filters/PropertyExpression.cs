/*
 * Represents a filter operand that names a property of a source item by a source type and a source
 * id, and carries a data type. It also keeps any extra XML attributes and child elements, so they
 * survive a round trip. It is built either from a FilterProperty, using three private lookups that
 * supply the data type, source id and source type, or filled by Load from a binary archive or by
 * ReadXml from an XML element. Save writes the same fields as Load after a leading marker, and
 * WriteXml writes back what ReadXml keeps. The two dictionaries are created lazily, and both
 * readers reset them first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using SourceCode.Serialization;

namespace SourceCode.Authorization.Filters
{
	/// <summary>
	/// Specifies a source property.
	/// </summary>
	[DebuggerDisplay("{SourceType} {SourceId} ({ExpressionType})")]
	public class PropertyExpression : Expression
	{
		// Fields
		private string _sourceId;
		private string _sourceType;
		private string _value;
		/// <summary>
		/// Every attribute read by ReadXml lands here, the recognized ones included; the field
		/// stays null until first touched through Attributes.
		/// </summary>
		private Dictionary<string, string> _attributes;
		/// <summary>
		/// Maps a child element name to its inner XML as read; WriteXml writes it back verbatim.
		/// </summary>
		private Dictionary<string, string> _elements;

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyExpression"/> class. 
		/// </summary>
		public PropertyExpression()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyExpression"/> class. 
		/// </summary>
		/// <param name="property">The <see cref="FilterProperty"/> of the <see cref="PropertyExpression"/>.</param>
		public PropertyExpression(FilterProperty property)
		{
			// The three lookups run independently, so one may return a value while another returns
			// null: for ActionName the source type is "ActionMember", the source id is null, and
			// the data type falls to Text.
			ExpressionType = GetExpressionType(property);
			_sourceId = GetSourceId(property);
			_sourceType = GetSourceType(property);
		}

		internal PropertyExpression(string sourceType, string sourceId, ExpressionType expressionType)
			: base(expressionType)
		{
			_sourceId = sourceId;
			_sourceType = sourceType;
		}

		/// <inheritdoc/>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Only the id and type strings are cleared; the value and the dictionaries are
				// left as they are.
				_sourceId = null;
				_sourceType = null;
			}
		}

		internal override void Load(ArchiveX ax)
		{
			if(ax is null)
			{
				throw new ArgumentNullException(nameof(ax));
			}

			// Clearing the backing fields makes Attributes and Elements start empty below, so
			// Dictionary.Add sees no keys from an earlier load.
			_value = null;
			_elements = null;
			_attributes = null;

			// The read order must match Save after its leading marker: data type, source type,
			// source id, value, then two counted key/value lists.
			ExpressionType = (ExpressionType)ax.GetInt32();
			_sourceType = ax.GetString();
			_sourceId = ax.GetString();
			_value = ax.GetString();

			// A count of zero or less skips the loop; a repeated key makes Dictionary.Add throw
			// partway through the list.
			for(int i = ax.GetInt32(); i > 0; i--)
			{
				Attributes.Add(ax.GetString(), ax.GetString());
			}

			for(int i = ax.GetInt32(); i > 0; i--)
			{
				Elements.Add(ax.GetString(), ax.GetString());
			}
		}

		internal override void Save(ArchiveX ax)
		{
			if(ax is null)
			{
				throw new ArgumentNullException(nameof(ax));
			}
			// Load does not read this leading 2; it starts at the data type. ValueExpression.Save
			// writes 1 in the same position.
			ax.AddInt32(2);
			ax.AddInt32((int)ExpressionType);
			ax.AddString(_sourceType);
			ax.AddString(_sourceId);
			ax.AddString(_value);
			// A null dictionary and an empty one are both written as a count of 0, so both reload
			// as having no entries.
			if(_attributes is not null && _attributes.Count > 0)
			{
				ax.AddInt32(_attributes.Count);
				foreach(var attr in _attributes)
				{
					ax.AddString(attr.Key);
					ax.AddString(attr.Value);
				}
			}
			else
			{
				ax.AddInt32(0);
			}

			if(_elements is not null && _elements.Count > 0)
			{
				ax.AddInt32(_elements.Count);
				foreach(var element in _elements)
				{
					ax.AddString(element.Key);
					ax.AddString(element.Value);
				}
			}
			else
			{
				ax.AddInt32(0);
			}
		}

		internal override void ReadXml(XmlReader reader)
		{
			if(reader is null)
			{
				throw new ArgumentNullException(nameof(reader));
			}

			// As in Load, the lazy dictionaries are reset so a second read neither merges with nor
			// collides with the first.
			_value = null;
			_attributes = null;
			_elements = null;

			if(reader.HasAttributes)
			{
				_ = reader.MoveToFirstAttribute();
				do
				{
					// Recognized attributes are stored as well, so the dictionary holds the raw
					// input; WriteXml filters those keys out again.
					Attributes.Add(reader.Name, reader.Value);
					switch(reader.Name)
					{
						case "SourceId":
						case "TreeNodeId": // v4 compat
							_sourceId = reader.Value;
							break;
						case "SourceType":
						case "ItemType": // v4 compat
							_sourceType = reader.Value;
							break;
						case "DataType":
							// Matching ignores case, so "guid" and "Guid" both parse; a name that
							// is not in ExpressionType makes Enum.Parse throw.
							ExpressionType = (ExpressionType)Enum.Parse(typeof(ExpressionType), reader.Value, true);
							break;
					}
				} while(reader.MoveToNextAttribute());

				// Moves the reader from the last attribute back to the element node, so Name and
				// IsEmptyElement below describe the element itself.
				_ = reader.MoveToElement();
			}

			string name = reader.Name;
			bool empty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if(empty)
			{
				return;
			}

			// Only element children are kept; text, whitespace and comments are skipped, so
			// ReadXml never sets the value and Value stays null after it.
			while((reader.NodeType is not XmlNodeType.EndElement) && (reader.Name != name))
			{
				_ = reader.Name;

				if(reader.NodeType is XmlNodeType.Element)
				{
					// ReadInnerXml moves past the whole child element, which is how the loop
					// advances; a second child with the same name makes Add throw.
					Elements.Add(reader.Name, reader.ReadInnerXml());
				}
				else
				{
					reader.Skip();
				}
			}

			reader.ReadEndElement();
		}

		internal override void WriteXml(XmlWriter writer)
		{
			if(writer is null)
			{
				throw new ArgumentNullException(nameof(writer));
			}

			// DataType, SourceId and SourceType are always written from the current fields. The
			// stored copies are skipped below so no attribute is written twice or stale.
			writer.WriteAttributeString("DataType", ExpressionType.ToString());
			if(_sourceId is not null)
			{
				writer.WriteAttributeString("SourceId", _sourceId);
			}
			if(_sourceType is not null)
			{
				writer.WriteAttributeString("SourceType", _sourceType);
			}
			if(_attributes is not null && _attributes.Count > 0)
			{
				foreach(var attr in _attributes)
				{
					if(!attr.Key.Equals("DataType") && !attr.Key.Equals("TreeType")
						&& !attr.Key.Equals("SourceId") && !attr.Key.Equals("TreeNodeId")
						&& !attr.Key.Equals("SourceType") && !attr.Key.Equals("ItemType"))
					{
						writer.WriteAttributeString(attr.Key, attr.Value);
					}
				}
			}
			// Element content starts here, so every attribute has to be written before this point,
			// because XmlWriter rejects attributes once content has begun.
			if(_value is not null)
			{
				writer.WriteString(Value);
			}
			if(_elements is not null && _elements.Count > 0)
			{
				foreach(var elem in _elements)
				{
					writer.WriteStartElement(elem.Key);
					// WriteRaw emits the stored inner XML unescaped, so markup captured by
					// ReadInnerXml comes back as markup rather than as escaped text.
					writer.WriteRaw(elem.Value);
					writer.WriteEndElement();
				}
			}
		}

		/// <summary>
		/// Gets or sets the source id of the <see cref="PropertyExpression"/>.
		/// </summary>
		public string SourceId
		{
			get => _sourceId;
			set => _sourceId = value;
		}

		/// <summary>
		/// Gets or sets the source type of the <see cref="PropertyExpression"/>.
		/// </summary>
		public string SourceType
		{
			get => _sourceType;
			set => _sourceType = value;
		}

		/// <summary>
		/// Gets the property value of the <see cref="PropertyExpression"/>.
		/// </summary>
		public string Value => _value;

		/// <summary>
		/// Gets the attributes of the property.
		/// </summary>
		public Dictionary<string, string> Attributes => _attributes ?? (_attributes = new Dictionary<string, string>());

		/// <summary>
		/// Gets the element dictionary.
		/// </summary>
		public Dictionary<string, string> Elements => _elements ?? (_elements = new Dictionary<string, string>());

		/// <summary>
		/// Groups each FilterProperty by the kind of item it reads. Properties not listed, such as
		/// IdentityId, return null, so a PropertyExpression built from them has no SourceType.
		/// </summary>
		private static string GetSourceType(FilterProperty property)
		{
			switch(property)
			{
				case FilterProperty.ActionId:
				case FilterProperty.ActionName:
				case FilterProperty.ActionClassId:
				case FilterProperty.ActionClassName:
				case FilterProperty.ActionMask:
					return "ActionMember";
				case FilterProperty.ClassId:
				case FilterProperty.ClassName:
				case FilterProperty.ClassOwnerId:
				case FilterProperty.ClassOwnerName:
				case FilterProperty.ClassInherit:
				case FilterProperty.ClassPropagate:
				case FilterProperty.ClassParentId:
				case FilterProperty.ClassParentName:
					return "ClassMember";
				case FilterProperty.IdentityContainerName:
				case FilterProperty.IdentityContainerType:
					return "IdentityContainerMember";
				case FilterProperty.IdentityMemberName:
				case FilterProperty.IdentityMemberType:
					return "IdentityMemberMember";
				case FilterProperty.IdentityName:
				case FilterProperty.IdentityType:
					return "IdentityMember";
				case FilterProperty.ObjectId:
				case FilterProperty.ObjectName:
				case FilterProperty.ObjectOwnerId:
				case FilterProperty.ObjectOwnerName:
				case FilterProperty.ObjectClassId:
				case FilterProperty.ObjectClassName:
				case FilterProperty.ObjectInherit:
				case FilterProperty.ObjectPropagate:
				case FilterProperty.ObjectParentId:
				case FilterProperty.ObjectParentName:
				case FilterProperty.ObjectParentClassId:
				case FilterProperty.ObjectParentClassName:
					return "ObjectMember";
				case FilterProperty.AuditId:
				case FilterProperty.AuditTimestamp:
				case FilterProperty.AuditAction:
				case FilterProperty.AuditName:
				case FilterProperty.AuditRights:
					return "AuditEntryMember";
				case FilterProperty.AffectedIdentityId:
				case FilterProperty.AffectedIdentityName:
				case FilterProperty.AffectedIdentityType:
					return "AffectedIdentityMember";
				default:
					return null;
			}
		}

		/// <summary>
		/// Gives the member name within the source type. Names repeat across groups: ClassId,
		/// ObjectId, AuditId and AffectedIdentityId all yield "Id", so only the pairing with the
		/// source type tells them apart. The Action properties are not listed and yield null.
		/// </summary>
		private static string GetSourceId(FilterProperty property)
		{
			switch(property)
			{
				case FilterProperty.ClassId:
					return "Id";
				case FilterProperty.ClassName:
					return "Name";
				case FilterProperty.ClassOwnerId:
					return "OwnerId";
				case FilterProperty.ClassOwnerName:
					return "OwnerName";
				case FilterProperty.ClassParentId:
					return "ParentId";
				case FilterProperty.ClassParentName:
					return "ParentName";
				case FilterProperty.ClassInherit:
					return "Inherit";
				case FilterProperty.ClassPropagate:
					return "Propagate";
				case FilterProperty.IdentityContainerId:
					return "ContainerId";
				case FilterProperty.IdentityContainerName:
					return "ContainerName";
				case FilterProperty.IdentityContainerType:
					return "ContainerType";
				case FilterProperty.IdentityMemberId:
					return "MemberId";
				case FilterProperty.IdentityMemberName:
					return "MemberName";
				case FilterProperty.IdentityMemberType:
					return "MemberType";
				case FilterProperty.IdentityId:
					return "IdentityId";
				case FilterProperty.IdentityName:
					return "Name";
				case FilterProperty.IdentityType:
					return "IdentityType";
				case FilterProperty.ObjectClassId:
					return "ClassId";
				case FilterProperty.ObjectClassName:
					return "ClassName";
				case FilterProperty.ObjectId:
					return "Id";
				case FilterProperty.ObjectName:
					return "Name";
				case FilterProperty.ObjectOwnerId:
					return "OwnerId";
				case FilterProperty.ObjectOwnerName:
					return "OwnerName";
				case FilterProperty.ObjectParentId:
					return "ParentId";
				case FilterProperty.ObjectParentName:
					return "ParentName";
				case FilterProperty.ObjectParentClassId:
					return "ParentClassId";
				case FilterProperty.ObjectParentClassName:
					return "ParentClassName";
				case FilterProperty.ObjectInherit:
					return "Inherit";
				case FilterProperty.ObjectPropagate:
					return "Propagate";
				case FilterProperty.AuditAction:
					return "Action";
				case FilterProperty.AuditId:
					return "Id";
				case FilterProperty.AuditName:
					return "Name";
				case FilterProperty.AuditRights:
					return "Rights";
				case FilterProperty.AuditTimestamp:
					return "Timestamp";
				case FilterProperty.AffectedIdentityId:
					return "Id";
				case FilterProperty.AffectedIdentityName:
					return "Name";
				case FilterProperty.AffectedIdentityType:
					return "Type";
				default:
					return null;
			}
		}

		/// <summary>
		/// ActionId, ClassId, ClassParentId, ObjectId, ObjectClassId and ObjectParentId are typed
		/// Guid. The identity, audit and affected-identity ids, types, action and rights are typed
		/// Number, and AuditTimestamp is typed DateTime. Every other property, including the owner
		/// ids, ObjectParentClassId and the Inherit and Propagate flags, falls to Text.
		/// </summary>
		private static ExpressionType GetExpressionType(FilterProperty property)
		{
			switch(property)
			{
				case FilterProperty.ActionId:
				case FilterProperty.ClassId:
				case FilterProperty.ClassParentId:
				case FilterProperty.ObjectId:
				case FilterProperty.ObjectClassId:
				case FilterProperty.ObjectParentId:
					return ExpressionType.Guid;
				case FilterProperty.IdentityId:
				case FilterProperty.IdentityType:
				case FilterProperty.IdentityMemberId:
				case FilterProperty.AuditId:
				case FilterProperty.AuditAction:
				case FilterProperty.AuditRights:
				case FilterProperty.AffectedIdentityId:
				case FilterProperty.AffectedIdentityType:
					return ExpressionType.Number;
				case FilterProperty.AuditTimestamp:
					return ExpressionType.DateTime;
				default:
					return ExpressionType.Text;
			}
		}
	}
}
