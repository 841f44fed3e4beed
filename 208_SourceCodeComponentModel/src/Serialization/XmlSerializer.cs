/*
 * Writes a tree of model items as one XML document. WriteXml switches on ItemType and calls a
 * per-type Write, which opens an element, writes its attributes and then its child elements. The
 * attribute overloads each call the overload for a base type first, and every chain ends at
 * ModelItemBase. The content overloads recurse into child items through WriteXml. The _writer and
 * _isRoot fields are shared across the recursion, and _isRoot makes only the first element carry
 * the namespace and the "apiver" attribute. Attributes must be written before content, because
 * XmlWriter rejects attributes once a child element has started.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using SourceCode.ComponentModel;

namespace SourceCode.ComponentModel.Serialization
{
	internal class XmlSerializer : IXmlSerializer
	{
		/// <summary>
		/// Written as the "apiver" attribute on the root element.
		/// </summary>
		int CurrentSerializationVersion;
		/// <summary>
		/// Written as "minorApiVer" on every model element.
		/// </summary>
		const int MinorSerializationVersion = 5;
		/// <summary>
		/// A version of 0 means the newest format, 9. Any other value, including a negative one the
		/// factory lets through, is kept as given.
		/// </summary>
		public XmlSerializer(int version = 0)
		{
			CurrentSerializationVersion = version;
			if (this.CurrentSerializationVersion == 0)
			{
				this.CurrentSerializationVersion = 9;
			}
		}

		private XmlWriter _writer;

		/// <summary>
		/// The writer is stored in a field so that every helper writes to it. WriteEndDocument
		/// closes any elements still open.
		/// </summary>
		public void Serialize(XmlWriter writer, INamedItem item)
		{
			this._writer = writer;
			this._writer.WriteStartDocument();
			this.WriteXml(item);
			this._writer.WriteEndDocument();
		}

		public int Version
		{
			get { return CurrentSerializationVersion; }
		}

		/// <summary>
		/// Starts true and is only ever set to false, so only the first element written gets
		/// root-only output.
		/// </summary>
		private bool _isRoot = true;
		private void WriteXml(INamedItem item)
		{
			// A missing item becomes a <null> element that holds its place among the siblings. The
			// early return skips clearing _isRoot, so a null root leaves it set.
			if (item == null)
			{
				_writer.WriteElementString("null", _isRoot ? "urn:SourceCode/ComponentModel" : string.Empty, null);
				return;
			}

			// No default case: an item type with no case writes no element at all.
			switch (item.ItemType)
			{
			case ItemTypes.File:
				this.Write((FileItem)item);
				break;
			case ItemTypes.FileReference:
				this.Write((FileItemRef)item);
				break;
			case ItemTypes.Model:
				this.Write((Model)item);
				break;
			case ItemTypes.PropertyReference:
				this.Write((PropertyRef)item);
				break;
			case ItemTypes.ItemContainer:
				this.Write((SourceCode.ComponentModel.Collections.IModelItemSet)item);
				break;
			case ItemTypes.MethodReference:
				this.Write((MethodRef)item);
				break;
			case ItemTypes.ValueReference:
				this.Write((ValueRef)item);
				break;
			case ItemTypes.ParameterReference:
				this.Write((ParameterRef)item);
				break;
			case ItemTypes.ListOfTypeReference:
				this.Write((ListOfTypeRef)item);
				break;
			case ItemTypes.TypeReference:
				this.Write((TypeRef)item);
				break;
			case ItemTypes.ComplexType:
				this.Write((ComplexType)item);
				break;
			case ItemTypes.Method:
				this.Write((Method)item);
				break;
			case ItemTypes.Parameter:
				this.Write((Parameter)item);
				break;
			case ItemTypes.Property:
				this.Write((Property)item);
				break;
			case ItemTypes.Variable:
				this.Write((Variable)item);
				break;
			case ItemTypes.VariableReference:
				this.Write((VariableRef)item);
				break;
			case ItemTypes.ModelReference:
				this.Write((ModelReference)item);
				break;
			}

			// _isRoot is cleared once the root's attributes are written, and also here for an
			// item type with no case, so nested elements get no namespace or "apiver".
			_isRoot = false;
		}

		private void Write(ModelReference item)
		{
			// While _isRoot is true, the element is placed in the urn:SourceCode/ComponentModel
			// namespace. After that, string.Empty asks for no namespace.
			this._writer.WriteStartElement("modelRef", _isRoot ? "urn:SourceCode/ComponentModel" : string.Empty);
			this.WriteXmlAttributes(item);
			this.WriteXmlContent(item);
			this._writer.WriteEndElement();
		}
		private void Write(VariableRef item)
		{
			this._writer.WriteStartElement("varref", _isRoot ? "urn:SourceCode/ComponentModel" : string.Empty);
			this.WriteXmlAttributes(item);
			this.WriteXmlContent(item);
			this._writer.WriteEndElement();
		}
		private void Write(Variable item)
		{
			// This writer, like those for ct, tref, m, fi and model, passes no namespace argument
			// even when the element is the root.
			this._writer.WriteStartElement("var");
			this.WriteXmlAttributes(item);
			this.WriteXmlContent(item);
			this._writer.WriteEndElement();
		}
		private void Write(ComplexType item)
		{
			this._writer.WriteStartElement("ct");
			this.WriteXmlAttributes(item);
			this.WriteXmlContent(item);
			this._writer.WriteEndElement();
		}
		private void Write(TypeRef item)
		{
			this._writer.WriteStartElement("tref");
			this.WriteXmlAttributes(item);
			this.WriteXmlContent(item);
			this._writer.WriteEndElement();
		}
		private void Write(ListOfTypeRef item)
		{
			this._writer.WriteStartElement("listref", _isRoot ? "urn:SourceCode/ComponentModel" : string.Empty);
			this.WriteXmlAttributes(item);
			this.WriteXmlContent(item);
			this._writer.WriteEndElement();
		}
		private void Write(Parameter item)
		{
			this._writer.WriteStartElement("param", _isRoot ? "urn:SourceCode/ComponentModel" : string.Empty);
			this.WriteXmlAttributes(item);
			this.WriteXmlContent(item);
			this._writer.WriteEndElement();
		}
		private void Write(ParameterRef item)
		{
			this._writer.WriteStartElement("paramref", _isRoot ? "urn:SourceCode/ComponentModel" : string.Empty);
			this.WriteXmlAttributes(item);
			this.WriteXmlContent(item);
			this._writer.WriteEndElement();
		}
		private void Write(ValueRef item)
		{
			this._writer.WriteStartElement("valueref", _isRoot ? "urn:SourceCode/ComponentModel" : string.Empty);
			this.WriteXmlAttributes(item);
			this.WriteXmlContent(item);
			this._writer.WriteEndElement();
		}
		private void Write(Method item)
		{
			this._writer.WriteStartElement("m");
			this.WriteXmlAttributes(item);
			this.WriteXmlContent(item);
			this._writer.WriteEndElement();
		}
		private void Write(MethodRef item)
		{
			this._writer.WriteStartElement("mref", _isRoot ? "urn:SourceCode/ComponentModel" : string.Empty);
			this.WriteXmlAttributes(item);
			this.WriteXmlContent(item);
			this._writer.WriteEndElement();
		}
		private void Write(SourceCode.ComponentModel.Collections.IModelItemSet item)
		{
			this._writer.WriteStartElement("set", _isRoot ? "urn:SourceCode/ComponentModel" : string.Empty);
			this.WriteXmlAttributes(item);
			this.WriteXmlContent(item);
			this._writer.WriteEndElement();
		}
		private void Write(PropertyRef item)
		{
			this._writer.WriteStartElement("propref", _isRoot ? "urn:SourceCode/ComponentModel" : string.Empty);
			this.WriteXmlAttributes(item);
			this.WriteXmlContent(item);
			this._writer.WriteEndElement();
		}
		private void Write(Property item)
		{
			this._writer.WriteStartElement("prop", _isRoot ? "urn:SourceCode/ComponentModel" : string.Empty);
			this.WriteXmlAttributes(item);
			this.WriteXmlContent(item);
			this._writer.WriteEndElement();
		}
		private void Write(FileItemRef item)
		{
			this._writer.WriteStartElement("firef", _isRoot ? "urn:SourceCode/ComponentModel" : string.Empty);
			this.WriteXmlAttributes(item);
			this.WriteXmlContent(item);
			this._writer.WriteEndElement();
		}
		private void Write(FileItem item)
		{
			this._writer.WriteStartElement("fi");
			this.WriteXmlAttributes(item);
			this.WriteXmlContent(item);
			this._writer.WriteEndElement();
		}
		private void Write(Model item)
		{
			this._writer.WriteStartElement("model");
			this.WriteXmlAttributes(item);
			this.WriteXmlContent(item);
			this._writer.WriteEndElement();
		}

		/// <summary>
		/// Attribute order follows the chain from the base type up. For a Variable the chain is
		/// ModelItemBase (id, name, itemtype, apiver on the root), then TypedItemBase (ns, excl,
		/// desc), then MemberItemBase (displayname, scope), then valueNull and modAttr.
		/// </summary>
		private void WriteXmlAttributes(ModelReference item)
		{
			this.WriteXmlAttributes((TypedItemRefBase)item);
		}
		private void WriteXmlAttributes(VariableRef item)
		{
			this.WriteXmlAttributes((MemberRefBase)item);
			// The flag is written in addition to the <null> child that WriteXmlContent still emits
			// for the missing Value.
			if (item.Value == null) _writer.WriteAttributeString("valueNull", "true");
			// The enum is written as its integer value, so renumbering the enum changes the
			// meaning of existing output.
			_writer.WriteAttributeString("modAttr", ((int)item.ModifierAttributes).ToString());
		}
		private void WriteXmlAttributes(Variable item)
		{
			this.WriteXmlAttributes((MemberItemBase)item);
			if (item.Value == null) _writer.WriteAttributeString("valueNull", "true");
			_writer.WriteAttributeString("modAttr", ((int)item.ModifierAttributes).ToString());
		}
		private void WriteXmlAttributes(ComplexType item)
		{
			this.WriteXmlAttributes((MemberItemBase)item);
			if (item.Version != null) _writer.WriteAttributeString("version", item.Version.ToString());
			if (item.HostVersion != null) _writer.WriteAttributeString("hostversion", item.HostVersion.ToString());
			// Flags are widened to long and written as their 64-bit numeric value.
			_writer.WriteAttributeString("flags", ((long)item.Flags).ToString());
		}
		private void WriteXmlAttributes(TypeRef item)
		{
			this.WriteXmlAttributes((MemberRefBase)item);
			_writer.WriteAttributeString("dataType", ((int)item.DataType).ToString());
			if (item.Version != null) _writer.WriteAttributeString("version", item.Version.ToString());
			_writer.WriteAttributeString("flags", ((long)item.Flags).ToString());
		}
		private void WriteXmlAttributes(ListOfTypeRef item)
		{
			// ListOfTypeRef writes the same attributes as TypeRef and differs only in its extra
			// ElementType child.
			this.WriteXmlAttributes((TypeRef)item);
		}
		private void WriteXmlAttributes(Parameter item)
		{
			this.WriteXmlAttributes((TypedItemBase)item);
			_writer.WriteAttributeString("modAttr", ((int)item.ModifierAttributes).ToString());
		}
		private void WriteXmlAttributes(ParameterRef item)
		{
			this.WriteXmlAttributes((TypedItemRefBase)item);
			// When there is no return type, "dataTypeNull" is set and a <null> child still follows
			// in the content.
			if (item.ReturnType == null) _writer.WriteAttributeString("dataTypeNull", "true");
			if (item.Value == null) _writer.WriteAttributeString("valueNull", "true");
			_writer.WriteAttributeString("modAttr", ((int)item.ModifierAttributes).ToString());
		}
		private void WriteXmlAttributes(ValueRef item)
		{
			this.WriteXmlAttributes((RefBase)item);
			_writer.WriteAttributeString("type", ((int)item.DataType).ToString());
			// The "value" attribute is left out when Value is null. GetValueForXml can also return
			// null, for DBNull.
			if (item.Value != null) _writer.WriteAttributeString("value", GetValueForXml(item.Value));
		}
		/// <summary>
		/// Produces culture-invariant text in XmlConvert's forms. For example, true gives "true",
		/// double.PositiveInfinity gives "INF", and a UTC DateTime ends in "Z" because
		/// RoundtripKind keeps its Kind. Strings pass through unchanged, and DBNull and Empty yield
		/// null.
		/// </summary>
		private string GetValueForXml(object value)
		{
			if (value == null)
			{
				return null;
			}

			Type type = value.GetType();
			TypeCode code = Type.GetTypeCode(type);
			switch (code)
			{
			case TypeCode.Boolean:
				return XmlConvert.ToString((bool)value);
			case TypeCode.Byte:
				return XmlConvert.ToString((byte)value);
			case TypeCode.Char:
				return XmlConvert.ToString((char)value);
			case TypeCode.DBNull:
				return null;
			case TypeCode.DateTime:
				return XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind);
			case TypeCode.Decimal:
				return XmlConvert.ToString((decimal)value);
			case TypeCode.Double:
				return XmlConvert.ToString((double)value);
			case TypeCode.Empty:
				return null;
			case TypeCode.Int16:
				return XmlConvert.ToString((Int16)value);
			case TypeCode.Int32:
				return XmlConvert.ToString((Int32)value);
			case TypeCode.Int64:
				return XmlConvert.ToString((Int64)value);
			case TypeCode.SByte:
				return XmlConvert.ToString((SByte)value);
			case TypeCode.Single:
				return XmlConvert.ToString((Single)value);
			case TypeCode.String:
				return (string)value;
			case TypeCode.UInt16:
				return XmlConvert.ToString((UInt16)value);
			case TypeCode.UInt32:
				return XmlConvert.ToString((UInt32)value);
			case TypeCode.UInt64:
				return XmlConvert.ToString((UInt64)value);

			case TypeCode.Object:
			default:
				// DateTimeOffset is tested first because it is not IConvertible; it would
				// otherwise reach the IFormattable branch rather than XmlConvert's format.
				if (value is DateTimeOffset)
				{
					return XmlConvert.ToString((DateTimeOffset)value);
				}
				IConvertible convertable = value as IConvertible;
				if (convertable != null)
				{
					return convertable.ToString(CultureInfo.InvariantCulture);
				}
				IFormattable formattable = value as IFormattable;
				if (formattable != null)
				{
					return formattable.ToString(null, CultureInfo.InvariantCulture);
				}
				// This is the last resort for types that are neither convertible nor formattable,
				// so the result depends on that type's own ToString.
				return value.ToString();
			}
		}
		private void WriteXmlAttributes(Method item)
		{
			this.WriteXmlAttributes((MemberItemBase)item);
			// A method with no return type is flagged with "voidreturn". Its content still writes
			// a <null> child for ReturnType.
			if (item.ReturnType == null) _writer.WriteAttributeString("voidreturn", "true");
		}
		private void WriteXmlAttributes(MethodRef item)
		{
			this.WriteXmlAttributes((MemberRefBase)item);
			if (item.ReturnType == null) _writer.WriteAttributeString("voidreturn", "true");
		}
		private void WriteXmlAttributes(MemberItemBase item)
		{
			this.WriteXmlAttributes((TypedItemBase)item);
			if (item.DisplayName != null) _writer.WriteAttributeString("displayname", item.DisplayName);
			_writer.WriteAttributeString("scope", ((int)item.Scope).ToString());
		}
		private void WriteXmlAttributes(MemberRefBase item)
		{
			this.WriteXmlAttributes((TypedItemRefBase)item);
			if (item.DisplayName != null) _writer.WriteAttributeString("displayname", item.DisplayName);
			_writer.WriteAttributeString("scope", ((int)item.Scope).ToString());
		}
		private void WriteXmlAttributes(PropertyRef item)
		{
			this.WriteXmlAttributes((MemberRefBase)item);
			_writer.WriteAttributeString("modAttr", ((int)item.ModifierAttributes).ToString());
			if (item.Value == null) _writer.WriteAttributeString("valueNull", "true");
		}
		private void WriteXmlAttributes(Property item)
		{
			this.WriteXmlAttributes((MemberItemBase)item);
			// bool.ToString writes "True" or "False" with a capital letter, unlike the lowercase
			// "true" used by the null flags. The same holds for "excl", "required" and "readonly".
			_writer.WriteAttributeString("unique", item.Unique.ToString());
			_writer.WriteAttributeString("modAttr", ((int)item.ModifierAttributes).ToString());
			if (item.Value == null) _writer.WriteAttributeString("valueNull", "true");
		}
		private void WriteXmlAttributes(TypedItemRefBase item)
		{
			this.WriteXmlAttributes((RefBase)item);
			// Unlike TypedItemBase, which skips a null Namespace, references always pass "ns" to
			// the writer.
			_writer.WriteAttributeString("ns", item.Namespace);
		}
		private void WriteXmlAttributes(RefBase item)
		{
			this.WriteXmlAttributes((ModelItemBase)item);
			_writer.WriteAttributeString("required", item.Required.ToString());
		}
		private void WriteXmlAttributes(FileItemRef item)
		{
			this.WriteXmlAttributes((TypedItemRefBase)item);
			if (item.ContentSHA != null) _writer.WriteAttributeString("sha", item.ContentSHA);
		}
		private void WriteXmlAttributes(FileItem item)
		{
			this.WriteXmlAttributes((MemberItemBase)item);
			if (item.ContentSHA != null) _writer.WriteAttributeString("sha", item.ContentSHA);
			if (item.FileName != null) _writer.WriteAttributeString("fileName", item.FileName);
		}
		private void WriteXmlAttributes(SourceCode.ComponentModel.Collections.IModelItemSet item)
		{
			// The cast goes through object because the set is known only by its interface. It
			// throws InvalidCastException if the object does not derive from ModelItemBase.
			this.WriteXmlAttributes((ModelItemBase)(object)item);
			_writer.WriteAttributeString("readonly", item.IsReadOnly.ToString());
			// The count equals the number of child elements that the content loop writes, as long
			// as each item is null or of a handled type.
			_writer.WriteAttributeString("count", item.Count.ToString());
		}
		/// <summary>
		/// Every attribute chain ends here, so id, name and itemtype come first on every element.
		/// </summary>
		private void WriteXmlAttributes(ModelItemBase item)
		{
			_writer.WriteAttributeString("id", item.Id.ToString());
			_writer.WriteAttributeString("name", item.Name);
			_writer.WriteAttributeString("itemtype", ((int)item.ItemType).ToString());
			// "apiver" must be written before the flag is cleared on the next line. By then the
			// root's start element has already been opened with the namespace.
			if (this._isRoot) _writer.WriteAttributeString("apiver", this.CurrentSerializationVersion.ToString());
			// Clearing the flag here, before WriteXmlContent runs, is what keeps child elements
			// out of the root namespace.
			this._isRoot = false;
		}
		private void WriteXmlAttributes(TypedItemBase item)
		{
			this.WriteXmlAttributes((ModelItemBase)item);
			if (item.Namespace != null) _writer.WriteAttributeString("ns", item.Namespace);
			_writer.WriteAttributeString("excl", item.Exclude.ToString());
			if (item.Description != null) _writer.WriteAttributeString("desc", item.Description);
		}
		private void WriteXmlAttributes(Model item)
		{
			this.WriteXmlAttributes((TypedItemBase)item);
			_writer.WriteAttributeString("nextid", item.NextId.ToString());
			_writer.WriteAttributeString("minorApiVer", MinorSerializationVersion.ToString());
			if (item.Version != null) _writer.WriteAttributeString("version", item.Version.ToString());
		}

		/// <summary>
		/// The base of the content chain writes nothing. Subtypes add their children after calling
		/// their base overload.
		/// </summary>
		private void WriteXmlContent(ModelItemBase item)
		{
		}
		private void WriteXmlContent(RefBase item)
		{
			this.WriteXmlContent((ModelItemBase)item);
		}
		private void WriteXmlContent(TypedItemRefBase item)
		{
			this.WriteXmlContent((RefBase)item);
		}
		private void WriteXmlContent(MemberRefBase item)
		{
			this.WriteXmlContent((TypedItemRefBase)item);
			// Target is written before any subtype's own children. For a VariableRef the child
			// order is Target, ReturnType, Value.
			this.WriteXml(item.Target);
		}
		private void WriteXmlContent(ModelReference item)
		{
			this.WriteXmlContent((RefBase)item);
		}
		private void WriteXmlContent(VariableRef item)
		{
			this.WriteXmlContent((MemberRefBase)item);
			this.WriteXml(item.ReturnType);
			this.WriteXml(item.Value);
		}
		private void WriteXmlContent(Variable item)
		{
			this.WriteXmlContent((MemberItemBase)item);
			this.WriteXml(item.ReturnType);
			this.WriteXml(item.Value);
		}
		private void WriteXmlContent(ComplexType item)
		{
			this.WriteXmlContent((MemberItemBase)item);
			this.WriteXml(item.BaseType);
			this.WriteXml(item.Definition);
			// Each WriteXml call writes one element, or <null> when the value is missing, so the
			// four children always appear in this order: BaseType, Definition, Members,
			// References.
			this.WriteXml(item.Members);
			this.WriteXml(item.References);
		}
		private void WriteXmlContent(TypeRef item)
		{
			this.WriteXmlContent((MemberRefBase)item);
			this.WriteXml(item.BaseType);
		}
		private void WriteXmlContent(ListOfTypeRef item)
		{
			this.WriteXmlContent((TypeRef)item);
			this.WriteXml(item.ElementType);
		}
		private void WriteXmlContent(ParameterRef item)
		{
			this.WriteXmlContent((TypedItemRefBase)item);
			this.WriteXml(item.ReturnType);
			this.WriteXml(item.Value);
		}
		private void WriteXmlContent(Parameter item)
		{
			this.WriteXmlContent((TypedItemBase)item);
			this.WriteXml(item.ReturnType);
			this.WriteXml(item.Value);
		}
		private void WriteXmlContent(ValueRef item)
		{
			this.WriteXmlContent((RefBase)item);
		}
		private void WriteXmlContent(MethodRef item)
		{
			this.WriteXmlContent((MemberRefBase)item);
			this.WriteXml(item.ReturnType);
			this.WriteXml(item.Parameters);
		}
		private void WriteXmlContent(Method item)
		{
			this.WriteXmlContent((MemberItemBase)item);
			this.WriteXml(item.Parameters);
			// The order here is Parameters, then ReturnType, then References. MethodRef writes
			// ReturnType before Parameters.
			this.WriteXml(item.ReturnType);
			this.WriteXml(item.References);
		}
		private void WriteXmlContent(SourceCode.ComponentModel.Collections.IModelItemSet item)
		{
			this.WriteXmlContent((ModelItemBase)(object)item);
			// Items are written by index in set order, and null entries become <null> elements.
			for (int i = 0; i < item.Count; i++)
			{
				this.WriteXml((INamedItem)item[i]);
			}
		}
		private void WriteXmlContent(PropertyRef item)
		{
			this.WriteXmlContent((MemberRefBase)item);
			this.WriteXml(item.ReturnType);
			this.WriteXml(item.Value);
		}
		private void WriteXmlContent(FileItemRef item)
		{
			this.WriteXmlContent((RefBase)item);
		}
		private void WriteXmlContent(FileItem item)
		{
			this.WriteXmlContent((TypedItemBase)item);
		}

		private void WriteXmlContent(TypedItemBase item)
		{
			this.WriteXmlContent((ModelItemBase)item);
		}
		private void WriteXmlContent(MemberItemBase item)
		{
			this.WriteXmlContent((TypedItemBase)item);
		}
		private void WriteXmlContent(Property item)
		{
			this.WriteXmlContent((MemberItemBase)item);
			this.WriteXml(item.ReturnType);
			this.WriteXml(item.Value);
			// Value and OriginalValue are written as separate children, Value first.
			this.WriteXml(item.OriginalValue);
			this.WriteXml(item.References);
		}
		private void WriteXmlContent(Model item)
		{
			this.WriteXmlContent((TypedItemBase)item);
			this.WriteXml(item.Members);
			// After Members, the model writes a <typedItems> index with one <key> per named item.
			// For example, an entry with name "Order", ns "Sales" and id 12, whose refs are [15,
			// 20], gives <key id="12" name="Order" ns="Sales"> with <ref id="15"/> and <ref
			// id="20"/>.
			this._writer.WriteStartElement("typedItems");
			foreach (var kvp in item._namedModelItems)
			{
				this._writer.WriteStartElement("key");
				this._writer.WriteAttributeString("id", kvp.Value.ToString());
				this._writer.WriteAttributeString("name", kvp.Key.Item1);
				this._writer.WriteAttributeString("ns", kvp.Key.Item2);
				// A name with no entry in _namedItemRefs gets an empty <key> element.
				if (item._namedItemRefs.ContainsKey(kvp.Key))
				{
					foreach (var refId in item._namedItemRefs[kvp.Key])
					{
						this._writer.WriteStartElement("ref");
						this._writer.WriteAttributeString("id", refId.ToString());
						this._writer.WriteEndElement();
					}
				}
				this._writer.WriteEndElement();
			}
			this._writer.WriteEndElement();
		}
	}
}
