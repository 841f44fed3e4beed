/*
 * Reads an XML tree of model items back into INamedItem objects. Each element carries an
 * "itemtype" attribute, which ReadXml<T> uses to create the matching concrete item.
 * ReadXml(INamedItem) then sends that item to a typed Read method. A Read method checks the
 * element name and reads the attributes through a chain of ReadXmlAttributes overloads that climb
 * from the concrete type to ModelItemBase. It then steps inside the element and reads the children
 * through ReadXmlContent overloads, which call ReadXml<T> again for nested items, so nesting in
 * the XML becomes recursion here. The first item read fixes the document's serialization version
 * from its "apiver" attribute, and later attribute and content parsing branches on that version.
 */
using SourceCode.ComponentModel.Collections;

namespace SourceCode.ComponentModel.Serialization
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using System.ComponentModel;

    /// <summary>
    /// All parsing state lives in instance fields, so one instance reads one stream at a time.
    /// Deserialize resets only the reader, so a reused instance keeps the version taken from the
    /// first document it read.
    /// </summary>
    internal class XmlDeserializer : IXmlDeserializer
    {
        /// <summary>
        /// Upper bound on the "apiver" a document may declare; ModelItemBase attribute reading
        /// rejects anything above it.
        /// </summary>
        private int RequestedSerializationVersion;
        /// <summary>
        /// Stays 0 until the first ModelItemBase attributes are read, then holds the document's
        /// "apiver" for the rest of the parse; version checks in the attribute readers compare
        /// against it.
        /// </summary>
        private int CurrentSerializationVersion;
        /// <summary>
        /// Minor version that counts as current: Model content reading skips the legacy "refs" and
        /// "nameRefs" blocks and flags the model for upgrade unless the document's minor version
        /// equals this.
        /// </summary>
        private const int MinorSerializationVersion = 5;
        /// <summary>
        /// Taken from "minorApiVer" on the first item; stays 0 when the attribute is absent, which
        /// always makes a Model count as needing upgrade (0 differs from 5).
        /// </summary>
        private int CurrentMinorSerializationVersion;
        /// <summary>
        /// Cursor shared by every Read method; each method leaves it just past what it consumed, so
        /// the order of calls in the content readers must match the order of child elements.
        /// </summary>
        private XmlReader reader;

        /// <summary>
        /// A version of 0 means the default upper bound 9, so new XmlDeserializer() accepts apiver
        /// 7, 8 or 9; passing 8 instead makes a document declaring apiver 9 fail.
        /// </summary>
        public XmlDeserializer(int version = 0)
        {
            RequestedSerializationVersion = version;
            if (RequestedSerializationVersion == 0)
                RequestedSerializationVersion = 9;
        }

        /// <summary>
        /// Creates the root item from the element's "itemtype" attribute; the root therefore needs
        /// that attribute naming an ItemTypes member.
        /// </summary>
        public INamedItem Deserialize(XmlReader reader)
        {
            this.reader = reader;
            // Skips the XML declaration, whitespace and comments so the reader sits on the root
            // element before its name and attributes are inspected.
            reader.MoveToContent();
            return ReadXml<INamedItem>();
        }

        /// <summary>
        /// Fills an existing item instead of creating one; the dispatch uses item.ItemType, so if
        /// the root element name does not match that type, the Read method returns without reading
        /// or moving the reader.
        /// </summary>
        public void Deserialize(XmlReader reader, INamedItem item)
        {
            this.reader = reader;
            reader.MoveToContent();
            ReadXml(item);
        }

        /// <summary>
        /// The "apiver" found on the first item read, or 0 if nothing has been read yet.
        /// </summary>
        public int Version
        {
            get { return CurrentSerializationVersion; }
        }

        /// <summary>
        /// When names are given, an element whose local name is not among them yields default(T)
        /// without moving the reader, so the caller's next read still sees that element. For
        /// example, ComplexType content asks for "tref" or "listref" and then for "fi"; if the
        /// first child is "fi", BaseType stays null and the same element becomes Definition.
        /// </summary>
        private T ReadXml<T>(params string[] localName) where T : INamedItem
        {
            // With no names passed, params gives an empty array, not null, and any element is
            // read.
            if (localName != null && localName.Length > 0 && localName.Contains(reader.LocalName) == false ||
                reader.LocalName == "null")
            {
                // A "null" element is consumed as a placeholder meaning no item; Read advances one
                // node, which steps past an empty <null/>.
                if (reader.LocalName == "null")
                    reader.Read();
                return default(T);
            }
            // Enum.Parse takes the member name, or a numeric string, from "itemtype"; the name
            // decides which concrete class is created, independent of the element name.
            var type = (ItemTypes)Enum.Parse(typeof(ItemTypes), reader.GetAttribute("itemtype"));
            INamedItem returnValue;
            switch (type)
            {
                case ItemTypes.File: returnValue = new FileItem(); break;
                case ItemTypes.FileReference: returnValue = new FileItemRef(); break;
                case ItemTypes.Model: returnValue = new Model(); break;
                case ItemTypes.PropertyReference: returnValue = new PropertyRef(); break;
                case ItemTypes.MethodReference: returnValue = new MethodRef(); break;
                case ItemTypes.ValueReference: returnValue = new ValueRef(); break;
                case ItemTypes.ParameterReference: returnValue = new ParameterRef(); break;
                case ItemTypes.ListOfTypeReference: returnValue = new ListOfTypeRef(); break;
                case ItemTypes.TypeReference: returnValue = new TypeRef(); break;
                case ItemTypes.ComplexType: returnValue = new ComplexType(); break;
                case ItemTypes.Method: returnValue = new Method(); break;
                case ItemTypes.Parameter: returnValue = new Parameter(); break;
                case ItemTypes.Property: returnValue = new Property(); break;
                case ItemTypes.Variable: returnValue = new Variable(); break;
                case ItemTypes.VariableReference: returnValue = new VariableRef(); break;
                case ItemTypes.ModelReference: returnValue = new ModelReference(); break;
                default: returnValue = null; break;
            }
            ReadXml(returnValue);
            // The cast throws InvalidCastException when the created item is not a T, for example
            // when a child placed where a TypeRef is expected has an itemtype naming a Method.
            return (T)returnValue;
        }

        /// <summary>
        /// Dispatch by the item's own ItemType; the casts rely on each concrete class reporting its
        /// matching ItemTypes value, and unlisted types are left unread with the reader unmoved.
        /// </summary>
        private void ReadXml(INamedItem item)
        {
            switch (item.ItemType)
            {
                case ItemTypes.File: Read((FileItem)item); break;
                case ItemTypes.FileReference: Read((FileItemRef)item); break;
                case ItemTypes.Model: Read((Model)item); break;
                case ItemTypes.PropertyReference: Read((PropertyRef)item); break;
                case ItemTypes.MethodReference: Read((MethodRef)item); break;
                case ItemTypes.ValueReference: Read((ValueRef)item); break;
                case ItemTypes.ParameterReference: Read((ParameterRef)item); break;
                case ItemTypes.ListOfTypeReference: Read((ListOfTypeRef)item); break;
                case ItemTypes.TypeReference: Read((TypeRef)item); break;
                case ItemTypes.ComplexType: Read((ComplexType)item); break;
                case ItemTypes.Method: Read((Method)item); break;
                case ItemTypes.Parameter: Read((Parameter)item); break;
                case ItemTypes.Property: Read((Property)item); break;
                case ItemTypes.Variable: Read((Variable)item); break;
                case ItemTypes.VariableReference: Read((VariableRef)item); break;
                case ItemTypes.ModelReference: Read((ModelReference)item); break;
                case ItemTypes.ItemContainer: Read((IModelItemSet)item); break;
                default: break;
            }
        }

        /// <summary>
        /// Same pattern as every typed Read below. If the element name does not match, nothing is
        /// read. Attributes are read while the reader is still on the start tag, because
        /// GetAttribute only sees them there. An empty element is then stepped over. Otherwise the
        /// reader enters the element, reads the content, and consumes the end tag only when it has
        /// reached it.
        /// </summary>
        private void Read(ModelReference item)
        {
            if (reader.LocalName.Equals("modelRef"))
            {
                ReadXmlAttributes(item);
                if (reader.IsEmptyElement == false)
                {
                    reader.ReadStartElement("modelRef");
                    ReadXmlContent(item);
                    // ModelReference content reads nothing, so the end tag is consumed here only
                    // if no child elements sit between it and the start tag.
                    if (reader.EOF == false && reader.NodeType == XmlNodeType.EndElement)
                        reader.ReadEndElement();
                }
                else
                    reader.Read();
            }
        }

        /// <summary>
        /// Content order for this element: Target, then an optional "tref"/"listref" return type,
        /// then an optional value.
        /// </summary>
        private void Read(VariableRef item)
        {
            if (reader.LocalName.Equals("varref"))
            {
                ReadXmlAttributes(item);
                if (reader.IsEmptyElement == false)
                {
                    reader.ReadStartElement("varref");
                    ReadXmlContent(item);
                    if (reader.EOF == false && reader.NodeType == XmlNodeType.EndElement)
                        reader.ReadEndElement();
                }
                else
                    reader.Read();
            }
        }

        /// <summary>
        /// Variable content has no Target; it starts with the return type, then an optional value.
        /// </summary>
        private void Read(Variable item)
        {
            if (reader.LocalName.Equals("var"))
            {
                ReadXmlAttributes(item);
                if (reader.IsEmptyElement == false)
                {
                    reader.ReadStartElement("var");
                    ReadXmlContent(item);
                    if (reader.EOF == false && reader.NodeType == XmlNodeType.EndElement)
                        reader.ReadEndElement();
                }
                else
                    reader.Read();
            }
        }

        /// <summary>
        /// Content order: base type, "fi" definition, member set, reference set.
        /// </summary>
        private void Read(ComplexType item)
        {
            if (reader.LocalName.Equals("ct"))
            {
                ReadXmlAttributes(item);
                if (reader.IsEmptyElement == false)
                {
                    reader.ReadStartElement("ct");
                    ReadXmlContent(item);
                    if (reader.EOF == false && reader.NodeType == XmlNodeType.EndElement)
                        reader.ReadEndElement();
                }
                else
                    reader.Read();
            }
        }

        /// <summary>
        /// Content order: Target, then an optional base type.
        /// </summary>
        private void Read(TypeRef item)
        {
            if (reader.LocalName.Equals("tref"))
            {
                ReadXmlAttributes(item);
                if (reader.IsEmptyElement == false)
                {
                    reader.ReadStartElement("tref");
                    ReadXmlContent(item);
                    if (reader.EOF == false && reader.NodeType == XmlNodeType.EndElement)
                        reader.ReadEndElement();
                }
                else
                    reader.Read();
            }
        }

        /// <summary>
        /// Reads like a TypeRef, then one more "tref"/"listref" child for the element type.
        /// </summary>
        private void Read(ListOfTypeRef item)
        {
            if (reader.LocalName.Equals("listref"))
            {
                ReadXmlAttributes(item);
                if (reader.IsEmptyElement == false)
                {
                    reader.ReadStartElement("listref");
                    ReadXmlContent(item);
                    if (reader.EOF == false && reader.NodeType == XmlNodeType.EndElement)
                        reader.ReadEndElement();
                }
                else
                    reader.Read();
            }
        }

        /// <summary>
        /// Content order: optional return type, then an optional value; no Target is read.
        /// </summary>
        private void Read(Parameter item)
        {
            if (reader.LocalName.Equals("param"))
            {
                ReadXmlAttributes(item);
                if (reader.IsEmptyElement == false)
                {
                    reader.ReadStartElement("param");
                    ReadXmlContent(item);
                    if (reader.EOF == false && reader.NodeType == XmlNodeType.EndElement)
                        reader.ReadEndElement();
                }
                else
                    reader.Read();
            }
        }

        /// <summary>
        /// ParameterRef content starts at TypedItemRefBase, so unlike other references no Target
        /// child is expected before the return type.
        /// </summary>
        private void Read(ParameterRef item)
        {
            if (reader.LocalName.Equals("paramref"))
            {
                ReadXmlAttributes(item);
                if (reader.IsEmptyElement == false)
                {
                    reader.ReadStartElement("paramref");
                    ReadXmlContent(item);
                    if (reader.EOF == false && reader.NodeType == XmlNodeType.EndElement)
                        reader.ReadEndElement();
                }
                else
                    reader.Read();
            }
        }

        /// <summary>
        /// ValueRef keeps its payload in attributes; its content readers read no child elements.
        /// </summary>
        private void Read(ValueRef item)
        {
            if (reader.LocalName.Equals("valueref"))
            {
                ReadXmlAttributes(item);
                if (reader.IsEmptyElement == false)
                {
                    reader.ReadStartElement("valueref");
                    ReadXmlContent(item);
                    if (reader.EOF == false && reader.NodeType == XmlNodeType.EndElement)
                        reader.ReadEndElement();
                }
                else
                    reader.Read();
            }
        }

        /// <summary>
        /// Content order: parameter set, return type, reference set.
        /// </summary>
        private void Read(Method item)
        {
            if (reader.LocalName.Equals("m"))
            {
                ReadXmlAttributes(item);
                if (reader.IsEmptyElement == false)
                {
                    reader.ReadStartElement("m");
                    ReadXmlContent(item);
                    if (reader.EOF == false && reader.NodeType == XmlNodeType.EndElement)
                        reader.ReadEndElement();
                }
                else
                    reader.Read();
            }
        }

        /// <summary>
        /// Content order: Target, return type, parameter set; the return type comes before the
        /// parameters here, the reverse of Method.
        /// </summary>
        private void Read(MethodRef item)
        {
            if (reader.LocalName.Equals("mref"))
            {
                ReadXmlAttributes(item);
                if (reader.IsEmptyElement == false)
                {
                    reader.ReadStartElement("mref");
                    ReadXmlContent(item);
                    if (reader.EOF == false && reader.NodeType == XmlNodeType.EndElement)
                        reader.ReadEndElement();
                }
                else
                    reader.Read();
            }
        }

        /// <summary>
        /// Reads exactly "count" children into an existing set, each of any item type; a
        /// &lt;null/&gt; child passes null to Add.
        /// </summary>
        private void Read(IModelItemSet item)
        {
            if (reader.LocalName.Equals("set"))
            {
                ReadXmlAttributes(item);
                // "count" must be present and numeric: Int32.Parse throws on a missing attribute.
                // It is read before ReadStartElement moves the reader off the start tag.
                int count = Int32.Parse(reader.GetAttribute("count"));
                if (reader.IsEmptyElement == false)
                {
                    reader.ReadStartElement("set");
                    // The loop trusts "count" instead of looking for the end tag; for example,
                    // count="2" with children <prop .../><null/> adds a Property and then null.
                    for (int i = 0; i < count; i++)
                    {
                        var child = ReadXml<INamedItem>();
                        item.Add(child);
                    }
                    if (reader.EOF == false && reader.NodeType == XmlNodeType.EndElement)
                        reader.ReadEndElement();
                }
                else
                    reader.Read();
            }
        }

        /// <summary>
        /// Content order: Target, return type, optional value.
        /// </summary>
        private void Read(PropertyRef item)
        {
            if (reader.LocalName.Equals("propref"))
            {
                ReadXmlAttributes(item);
                if (reader.IsEmptyElement == false)
                {
                    reader.ReadStartElement("propref");
                    ReadXmlContent(item);
                    if (reader.EOF == false && reader.NodeType == XmlNodeType.EndElement)
                        reader.ReadEndElement();
                }
                else
                    reader.Read();
            }
        }

        /// <summary>
        /// Content order: return type, optional value, optional original value, reference set.
        /// </summary>
        private void Read(Property item)
        {
            if (reader.LocalName.Equals("prop"))
            {
                ReadXmlAttributes(item);
                if (reader.IsEmptyElement == false)
                {
                    reader.ReadStartElement("prop");
                    ReadXmlContent(item);
                    if (reader.EOF == false && reader.NodeType == XmlNodeType.EndElement)
                        reader.ReadEndElement();
                }
                else
                    reader.Read();
            }
        }

        /// <summary>
        /// Attributes add a content hash to the reference; its content reads no child elements.
        /// </summary>
        private void Read(FileItemRef item)
        {
            if (reader.LocalName.Equals("firef"))
            {
                ReadXmlAttributes(item);
                if (reader.IsEmptyElement == false)
                {
                    reader.ReadStartElement("firef");
                    ReadXmlContent(item);
                    if (reader.EOF == false && reader.NodeType == XmlNodeType.EndElement)
                        reader.ReadEndElement();
                }
                else
                    reader.Read();
            }
        }

        /// <summary>
        /// Attributes carry the file name and content hash; its content reads no child elements.
        /// </summary>
        private void Read(FileItem item)
        {
            if (reader.LocalName.Equals("fi"))
            {
                ReadXmlAttributes(item);
                if (reader.IsEmptyElement == false)
                {
                    reader.ReadStartElement("fi");
                    ReadXmlContent(item);
                    if (reader.EOF == false && reader.NodeType == XmlNodeType.EndElement)
                        reader.ReadEndElement();
                }
                else
                    reader.Read();
            }
        }

        /// <summary>
        /// Model content reads legacy blocks, members, the "typedItems" name table, and then runs
        /// id generation over the model.
        /// </summary>
        private void Read(Model item)
        {
            if (reader.LocalName.Equals("model"))
            {
                ReadXmlAttributes(item);
                if (reader.IsEmptyElement == false)
                {
                    reader.ReadStartElement("model");
                    ReadXmlContent(item);
                    if (reader.EOF == false && reader.NodeType == XmlNodeType.EndElement)
                        reader.ReadEndElement();
                }
                else
                    reader.Read();
            }
        }

        /// <summary>
        /// Reads only the common reference attributes: id, name, association and "required".
        /// </summary>
        private void ReadXmlAttributes(ModelReference item)
        {
            ReadXmlAttributes(item as RefBase);
        }

        private void ReadXmlAttributes(VariableRef item)
        {
            ReadXmlAttributes(item as MemberRefBase);
            // "modAttr" is required on this element; int.Parse throws if it is absent.
            item.ModifierAttributes = (AssignableModifiers)int.Parse(reader.GetAttribute("modAttr"));
        }

        private void ReadXmlAttributes(Variable item)
        {
            ReadXmlAttributes(item as MemberItemBase);
            item.ModifierAttributes = (AssignableModifiers)int.Parse(reader.GetAttribute("modAttr"));
        }

        /// <summary>
        /// Versions below 9 store each complex-type flag as its own "1"/"0" attribute, while
        /// version 9 and later store one numeric "flags" attribute.
        /// </summary>
        private void ReadXmlAttributes(ComplexType item)
        {
            int currentVersion = this.CurrentSerializationVersion;
            int complexTypeFlagsVersion = 9;
            ReadXmlAttributes(item as MemberItemBase);
            var ctVersion = reader.GetAttribute("version");
            if (!string.IsNullOrEmpty(ctVersion))
            {
                item.Version = new Version(ctVersion);
            }
            var ctHostVersion = reader.GetAttribute("hostversion");
            if (!string.IsNullOrEmpty(ctHostVersion))
            {
                item.HostVersion = new Version(ctHostVersion);
            }
            else
            {
                // A missing host version becomes 0.0 instead of staying unset.
                item.HostVersion = new Version();
            }
            if (currentVersion < complexTypeFlagsVersion)
            {
                var deployableAttribute = reader.GetAttribute("deployable");
                // Flags are OR-ed in, which keeps the Dynamic bit MemberItemBase may already have
                // set from a legacy "attr" value; deployable="1" system="0" adds only Deployable.
                if (!string.IsNullOrEmpty(deployableAttribute) && Int32.Parse(deployableAttribute) == 1)
                {
                    item.Flags |= ComplexTypeFlags.Deployable;
                }
                var systemAttribute = reader.GetAttribute("system");
                if (!string.IsNullOrEmpty(systemAttribute) && Int32.Parse(systemAttribute) == 1)
                {
                    item.Flags |= ComplexTypeFlags.System;
                }
                var dynamicAttribute = reader.GetAttribute("dynamic");
                if (!string.IsNullOrEmpty(dynamicAttribute) && Int32.Parse(dynamicAttribute) == 1)
                {
                    item.Flags |= ComplexTypeFlags.Dynamic;
                }
            }
            else
            {
                var ctFlags = reader.GetAttribute("flags");
                if(!string.IsNullOrEmpty(ctFlags))
                {
                    // The numeric attribute replaces the whole flag set rather than merging bits.
                    item.Flags = (ComplexTypeFlags)Convert.ToInt64(ctFlags);
                }
            }
        }

        /// <summary>
        /// Base attributes are read first, so Namespace and Name are already set when the legacy
        /// type names are checked below.
        /// </summary>
        private void ReadXmlAttributes(TypeRef item)
        {
            int currentVersion = this.CurrentSerializationVersion;
            int complexTypeFlagsVersion = 9;
            ReadXmlAttributes(item as MemberRefBase);
            // Only types in this namespace are renamed: a stored "Integer" becomes "Int32", "Long"
            // becomes "Int64", "Float" becomes "Double"; names in other namespaces are kept as
            // stored.
            if (item.Namespace == "urn:SourceCode/ComponentModel")
                switch (item.Name)
                {
                    case "Integer":
                        item.Name = "Int32";
                        break;
                    case "Long":
                        item.Name = "Int64";
                        break;
                    case "Float":
                        item.Name = "Double";
                        break;
                }
            var dataType = reader.GetAttribute("dataType");
            // This camel-case "dataType" is cast straight to DataType, unlike the lower-case
            // "datatype" code table that ValueRef maps.
            if (!string.IsNullOrEmpty(dataType)) item.DataType = (DataType)int.Parse(dataType);
            var version = reader.GetAttribute("version");
            if (!string.IsNullOrEmpty(version)) item.Version = new Version(version);
            // Type-reference flags exist only from version 9 on; older documents leave Flags as
            // constructed.
            if (currentVersion >= complexTypeFlagsVersion)
            {
                var flags = reader.GetAttribute("flags");
                if (!string.IsNullOrEmpty(flags))
                {
                    var flagsValue = Convert.ToInt64(flags);
                    item.Flags = (ComplexTypeFlags)flagsValue;
                }
            }
        }

        /// <summary>
        /// A list reference has the same attributes as a type reference, legacy renaming and
        /// version-9 flags included.
        /// </summary>
        private void ReadXmlAttributes(ListOfTypeRef item)
        {
            ReadXmlAttributes(item as TypeRef);
        }

        /// <summary>
        /// "modAttr" is required; int.Parse throws when it is missing.
        /// </summary>
        private void ReadXmlAttributes(Parameter item)
        {
            ReadXmlAttributes(item as TypedItemBase);
            item.ModifierAttributes = (AssignableModifiers)int.Parse(reader.GetAttribute("modAttr"));
        }

        private void ReadXmlAttributes(ParameterRef item)
        {
            ReadXmlAttributes(item as TypedItemRefBase);
            item.ModifierAttributes = (AssignableModifiers)int.Parse(reader.GetAttribute("modAttr"));
        }

        /// <summary>
        /// DataType must be known before the value is parsed, because GetValueFromXml picks the
        /// parser from it.
        /// </summary>
        private void ReadXmlAttributes(ValueRef item)
        {
            ReadXmlAttributes(item as RefBase);
            // "datatype" holds a fixed code from 1 to 10 mapped to named members; a code outside
            // that range leaves DataType unchanged. For example, datatype="5" value="42" gives
            // Int32 and the boxed int 42.
            if (reader.GetAttribute("datatype") != null)
            {
                switch (int.Parse(reader.GetAttribute("datatype")))
                {
                    case 1: item.DataType = DataType.Boolean; break;
                    case 2: item.DataType = DataType.DateTime; break;
                    case 3: item.DataType = DataType.Decimal; break;
                    case 4: item.DataType = DataType.Double; break;
                    case 5: item.DataType = DataType.Int32; break;
                    case 6: item.DataType = DataType.Int64; break;
                    case 7: item.DataType = DataType.String; break;
                    case 8: item.DataType = DataType.Binary; break;
                    case 9: item.DataType = DataType.GUID; break;
                    case 10: item.DataType = DataType.XML; break;
                }
            }
            else
            {
                // Without "datatype" the "type" attribute is cast directly; if both are missing,
                // int.Parse throws.
                item.DataType = (DataType)int.Parse(reader.GetAttribute("type"));
            }

            item.Value = GetValueFromXml(item.DataType, reader.GetAttribute("value"));
        }

        /// <summary>
        /// Turns an attribute string into a value of the given type; a missing value gives that
        /// type's default, such as 0 for Int32, false for Boolean, Guid.Empty for GUID, and null
        /// for String, XML, Object, Binary and Url.
        /// </summary>
        private object GetValueFromXml(DataType expectedDataType, string value)
        {
            switch (expectedDataType)
            {
                case DataType.Byte: return value == null ? (byte)0 : XmlConvert.ToByte(value);
                case DataType.Char: return value == null ? '\0' : XmlConvert.ToChar(value);
                case DataType.SByte: return value == null ? (sbyte)0 : XmlConvert.ToSByte(value);
                case DataType.Object: return value == null ? null : value;
                case DataType.Boolean: if (value == null) return false;
                    // Accepts .NET spellings "True"/"False" through Boolean.Parse and XML Schema
                    // forms "true", "false", "1", "0" through XmlConvert, so both "True" and "1"
                    // give true.
                    if (bool.TrueString.Equals(value) || bool.FalseString.Equals(value))
                        return Boolean.Parse(value);
                    else
                        return XmlConvert.ToBoolean(value);
                case DataType.DateTime:
                // RoundtripKind keeps the time-zone kind in the text, so "…Z" yields a UTC
                // DateTime and no offset yields an unspecified kind.
                case DataType.Date: return value == null ? default(DateTime) : XmlConvert.ToDateTime(value, XmlDateTimeSerializationMode.RoundtripKind);
                // XmlConvert.ToTimeSpan expects an XML Schema duration such as "PT1H30M", not
                // "01:30:00".
                case DataType.Time: return value == null ? default(System.TimeSpan) : XmlConvert.ToTimeSpan(value);
                case DataType.Decimal: return value == null ? (decimal)0 : XmlConvert.ToDecimal(value);
                case DataType.Single: return value == null ? (float)0 : XmlConvert.ToSingle(value);
                case DataType.Double: return value == null ? (double)0 : XmlConvert.ToDouble(value);
                case DataType.Int16: return value == null ? (short)0 : XmlConvert.ToInt16(value);
                case DataType.Int32: return value == null ? (int)0 : XmlConvert.ToInt32(value);
                case DataType.Int64: return value == null ? (long)0 : XmlConvert.ToInt64(value);
                case DataType.UInt16: return value == null ? (UInt16)0 : XmlConvert.ToUInt16(value);
                case DataType.UInt32: return value == null ? (UInt32)0 : XmlConvert.ToUInt32(value);
                case DataType.UInt64: return value == null ? (UInt64)0 : XmlConvert.ToUInt64(value);
                case DataType.XML: return value;
                case DataType.String: return value;
                // Binary values are Base64 text decoded to a byte array.
                case DataType.Binary: return value == null ? value : Convert.FromBase64String(value.ToString());
                case DataType.GUID: return value == null ? Guid.Empty : new Guid(value);
                // new Uri(string) requires an absolute URI and throws UriFormatException for a
                // relative one.
                case DataType.Url: return value == null ? null : new Uri(value.ToString());
                // The message gets the DataType name and the value's runtime type, which is
                // System.String when a value is present, or "{null}".
                default: throw new InvalidCastException(string.Format(Resources.ErrorValueCannotBeCasted,
                                Enum.GetName(typeof(DataType), expectedDataType),
                                (value != null ? value.GetType().FullName : "{null}"))
                    );
            }
        }

        /// <summary>
        /// Method adds no attributes of its own beyond MemberItemBase.
        /// </summary>
        private void ReadXmlAttributes(Method item)
        {
            ReadXmlAttributes(item as MemberItemBase);
        }

        private void ReadXmlAttributes(MethodRef item)
        {
            ReadXmlAttributes(item as MemberRefBase);
        }

        /// <summary>
        /// Adds display name, scope and the legacy "attr" value on top of TypedItemBase; a missing
        /// "displayname" sets DisplayName to null.
        /// </summary>
        private void ReadXmlAttributes(MemberItemBase item)
        {
            ReadXmlAttributes(item as TypedItemBase);
            item.DisplayName = reader.GetAttribute("displayname");
            int attrValue;
            // Scope is optional here: a missing or non-numeric attribute leaves Scope unchanged,
            // unlike MemberRefBase, where "scope" is required.
            if (int.TryParse(reader.GetAttribute("scope"), out attrValue))
                item.Scope = (MemberScope)attrValue;
            if (int.TryParse(reader.GetAttribute("attr"), out attrValue))
            {
                int currentVersion = this.CurrentSerializationVersion;
                int conditionalDynamicVersion = 8;
                // Only documents before 8.4 encode a dynamic complex type as attr="5": apiver 8
                // with minorApiVer 3 adds the Dynamic flag, while 8 with minor 4, or any 9,
                // ignores "attr".
                if (currentVersion < conditionalDynamicVersion || (currentVersion == conditionalDynamicVersion && CurrentMinorSerializationVersion < 4))
                {
                    if (attrValue == 5)
                    {
                        var ct = item as ComplexType;
                        if (ct != null)
                        {
                            ct.Flags |= ComplexTypeFlags.Dynamic;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Without an "ns" attribute, the element's own namespace URI is used, which is the empty
        /// string when the element has none.
        /// </summary>
        private void ReadXmlAttributes(TypedItemRefBase item)
        {
            ReadXmlAttributes(item as RefBase);
            string ns = reader.GetAttribute("ns");
            if (ns == null) ns = reader.NamespaceURI;
            item.Namespace = ns;
        }

        private void ReadXmlAttributes(MemberRefBase item)
        {
            ReadXmlAttributes(item as TypedItemRefBase);

            // Display names are stored from version 8 on; older documents reuse the already-read
            // Name.
            if (this.CurrentSerializationVersion >= 8)
            {
                item.DisplayName = reader.GetAttribute("displayname");
            }
            else
            {
                item.DisplayName = item.Name;
            }
            // "scope" is required on references; int.Parse throws when it is missing.
            item.Scope = (MemberScope)int.Parse(reader.GetAttribute("scope"));
        }

        private void ReadXmlAttributes(PropertyRef item)
        {
            // After the member-reference attributes, "modAttr" is required and parsed as an
            // integer.
            ReadXmlAttributes(item as MemberRefBase);
            item.ModifierAttributes = (AssignableModifiers)int.Parse(reader.GetAttribute("modAttr"));
        }

        private void ReadXmlAttributes(Property item)
        {
            ReadXmlAttributes(item as MemberItemBase);
            // bool.Parse accepts "True"/"true"/"False"/"false" but throws on "1" or a missing
            // attribute.
            item.Unique = bool.Parse(reader.GetAttribute("unique"));
            item.ModifierAttributes = (AssignableModifiers)int.Parse(reader.GetAttribute("modAttr"));
        }

        /// <summary>
        /// The "required" flag is mandatory on every reference; bool.Parse throws when it is
        /// absent.
        /// </summary>
        private void ReadXmlAttributes(RefBase item)
        {
            ReadXmlAttributes(item as ModelItemBase);
            item.Required = bool.Parse(reader.GetAttribute("required"));
        }

        private void ReadXmlAttributes(FileItemRef item)
        {
            ReadXmlAttributes(item as TypedItemRefBase);
            // Overwrites the namespace chosen in TypedItemRefBase with the raw "ns" value, so a
            // missing "ns" leaves Namespace null instead of the element's namespace.
            item.Namespace = reader.GetAttribute("ns");
            item.ContentSHA = reader.GetAttribute("sha");
        }

        /// <summary>
        /// A missing "sha" or "fileName" sets the property to null.
        /// </summary>
        private void ReadXmlAttributes(FileItem item)
        {
            ReadXmlAttributes(item as MemberItemBase);
            item.ContentSHA = reader.GetAttribute("sha");
            item.FileName = reader.GetAttribute("fileName");
        }

        /// <summary>
        /// A set carries only the common id, name and association attributes.
        /// </summary>
        private void ReadXmlAttributes(IModelItemSet item)
        {
            ReadXmlAttributes(item as ModelItemBase);
        }

        /// <summary>
        /// Base of every attribute chain, so it runs first for every element and is where the
        /// document version is detected.
        /// </summary>
        private void ReadXmlAttributes(ModelItemBase item)
        {
            // "id" is required and must fit an unsigned 32-bit integer.
            item.Id = uint.Parse(reader.GetAttribute("id"));
            string name = reader.GetAttribute("name");
            // An empty or missing name keeps the item's current name, which matters when
            // Deserialize fills an existing item.
            if (!string.IsNullOrEmpty(name))
                item.Name = name;
            if (reader.GetAttribute("assoc") != null)
                item.Association = (AssociationType)int.Parse(reader.GetAttribute("assoc"));

            // Runs only until a version is known, so only the first item read sets it; later
            // "apiver" attributes are ignored.
            if (CurrentSerializationVersion == 0)
            {
                if (reader.GetAttribute("apiver") != null) CurrentSerializationVersion = int.Parse(reader.GetAttribute("apiver"));
                if (reader.GetAttribute("minorApiVer") != null) CurrentMinorSerializationVersion = int.Parse(reader.GetAttribute("minorApiVer"));

                // The first item must carry apiver between 7 and the requested version. A missing
                // apiver leaves 0, which fails the lower bound, so with the default bound of 9,
                // values 7, 8 and 9 pass, while 6 or 10 throw NotSupportedException.
                if (CurrentSerializationVersion > RequestedSerializationVersion || CurrentSerializationVersion < 7)
                    throw new NotSupportedException(Resources.ExpectedVersionMismatch);
            }
        }

        /// <summary>
        /// Reads namespace, description and exclude flag; here "ns" is taken as stored, with no
        /// fallback to the element's namespace.
        /// </summary>
        private void ReadXmlAttributes(TypedItemBase item)
        {
            ReadXmlAttributes(item as ModelItemBase);
            item.Namespace = reader.GetAttribute("ns");
            item.Description = reader.GetAttribute("desc");

            bool exclude;
            // A missing or unparsable "excl" leaves exclude false, so items are included unless
            // the attribute says "true".
            Boolean.TryParse(reader.GetAttribute("excl"), out exclude);

            item.Exclude = exclude;
        }

        private void ReadXmlAttributes(Model item)
        {
            ReadXmlAttributes(item as TypedItemBase);
            // "nextid" is required and must be an unsigned 32-bit integer.
            item.NextId = uint.Parse(reader.GetAttribute("nextid"));
            string version = reader.GetAttribute("version");
            if (!string.IsNullOrEmpty(version))
            {
                item.Version = new Version(version);
            }
        }

        /// <summary>
        /// Base of every content chain; no child elements belong to it.
        /// </summary>
        private void ReadXmlContent(ModelItemBase item)
        {
        }

        private void ReadXmlContent(TypedItemRefBase item)
        {
        }

        private void ReadXmlContent(RefBase item)
        {
            ReadXmlContent(item as ModelItemBase);
        }

        /// <summary>
        /// Every member reference reads its Target child before any subclass content, so that child
        /// must be the first element inside it.
        /// </summary>
        private void ReadXmlContent(MemberRefBase item)
        {
            ReadXmlContent(item as RefBase);
            // Called with no element names, so whatever element comes first is the target.
            item.Target = ReadXml<RefBase>();           
        }

        private void ReadXmlContent(ModelReference item)
        {
            ReadXmlContent(item as TypedItemRefBase);            
        }

        /// <summary>
        /// ReturnType is read only from "tref" or "listref"; otherwise it is null and the reader
        /// stays put for the value check that follows.
        /// </summary>
        private void ReadXmlContent(VariableRef item)
        {
            ReadXmlContent(item as MemberRefBase);
            item.ReturnType = ReadXml<TypeRef>("tref", "listref");
            // A value is read only when elements remain, so an element ending right after the
            // return type leaves Value unset.
            if (reader.Name != "varref" && reader.NodeType != XmlNodeType.EndElement)
                item.Value = ReadXml<RefBase>();
        }

        private void ReadXmlContent(Variable item)
        {
            ReadXmlContent(item as MemberItemBase);
            // Same layout as VariableRef but without a Target child: return type, then an optional
            // value.
            item.ReturnType = ReadXml<TypeRef>("tref", "listref");
            if (reader.Name != "varref" && reader.NodeType != XmlNodeType.EndElement)
                item.Value = ReadXml<RefBase>();
        }

        private void ReadXmlContent(ComplexType item)
        {
            ReadXmlContent(item as MemberItemBase);
            // Each optional child is read only when it has the expected name, so missing ones
            // become null and the next read sees the same element.
            item.BaseType = ReadXml<TypeRef>("tref", "listref");
            item.Definition = ReadXml<FileItem>("fi");
            // Members and References are filled in place, in that order, from the next two "set"
            // elements.
            ReadXml(item.Members);
            ReadXml(item.References);
        }

        private void ReadXmlContent(TypeRef item)
        {
            ReadXmlContent(item as MemberRefBase);
            // BaseType comes after Target, so the first "tref"/"listref" after the target is the
            // base type.
            item.BaseType = ReadXml<TypeRef>("tref", "listref");
        }

        private void ReadXmlContent(ListOfTypeRef item)
        {
            ReadXmlContent(item as TypeRef);
            // Position decides the role: a list reference with a target and a single "tref" child
            // stores it as BaseType and leaves ElementType null.
            item.ElementType = ReadXml<TypeRef>("tref", "listref");
        }

        private void ReadXmlContent(ParameterRef item)
        {
            ReadXmlContent(item as TypedItemRefBase);
            item.ReturnType = ReadXml<TypeRef>("tref", "listref");
            // Stops before the end tag so a missing value is not read from past the element.
            if (reader.Name != "paramref" && reader.NodeType != XmlNodeType.EndElement)
                item.Value = ReadXml<RefBase>();
        }

        private void ReadXmlContent(Parameter item)
        {
            ReadXmlContent(item as TypedItemBase);
            // ReturnType comes first here, since Parameter content has no Target child.
            item.ReturnType = ReadXml<TypeRef>("tref", "listref");
            if (reader.Name != "param" && reader.NodeType != XmlNodeType.EndElement)
                item.Value = ReadXml<RefBase>();
        }

        private void ReadXmlContent(ValueRef item)
        {
            // ValueRef adds no content of its own; its value comes from attributes.
            ReadXmlContent(item as RefBase);
        }

        private void ReadXmlContent(MethodRef item)
        {
            ReadXmlContent(item as MemberRefBase);
            item.ReturnType = ReadXml<TypeRef>("tref", "listref");
            // The parameter set is read after the return type, the reverse of Method below.
            ReadXml(item.Parameters);
        }

        private void ReadXmlContent(Method item)
        {
            ReadXmlContent(item as MemberItemBase);
            // For a Method the parameter set comes before the return type, and the reference set
            // last.
            ReadXml(item.Parameters);
            item.ReturnType = ReadXml<TypeRef>("tref", "listref");
            ReadXml(item.References);
        }

        private void ReadXmlContent(PropertyRef item)
        {
            ReadXmlContent(item as MemberRefBase);
            item.ReturnType = ReadXml<TypeRef>("tref", "listref");
            // A value is read only if something other than the end tag follows the return type.
            if (reader.Name != "propref" && reader.NodeType != XmlNodeType.EndElement)
                item.Value = ReadXml<RefBase>();
        }

        private void ReadXmlContent(FileItemRef item)
        {
            // File references read no child content beyond the base chain.
            ReadXmlContent(item as RefBase);
        }

        private void ReadXmlContent(FileItem item)
        {
            // File items read no child content beyond the base chain.
            ReadXmlContent(item as TypedItemBase);
        }

        private void ReadXmlContent(TypedItemBase item)
        {
            ReadXmlContent(item as ModelItemBase);
        }

        private void ReadXmlContent(MemberItemBase item)
        {
            // Member items add no content; subclasses read their own children after this call.
            ReadXmlContent(item as TypedItemBase);
        }

        private void ReadXmlContent(Property item)
        {
            ReadXmlContent(item as MemberItemBase);
            item.ReturnType = ReadXml<TypeRef>("tref", "listref");
            // The "set" check keeps an absent value from swallowing the References set:
            // <prop><tref/><set/></prop> leaves Value and OriginalValue unset and reads the set
            // into References.
            if (reader.Name != "set" && reader.NodeType != XmlNodeType.EndElement)
                item.Value = ReadXml<RefBase>();
            // The second value element, if present, is the original value; one value element
            // before the set fills only Value.
            if (reader.Name != "set" && reader.NodeType != XmlNodeType.EndElement)
                item.OriginalValue = ReadXml<RefBase>();
            ReadXml(item.References);
        }

        private void ReadXmlContent(Model item)
        {
            ReadXmlContent(item as TypedItemBase);

            // Any minor version other than 5, including a missing one, marks the model as needing
            // upgrade.
            var needsUpgrade = true;
            if (CurrentMinorSerializationVersion == MinorSerializationVersion) needsUpgrade = false;

            if (needsUpgrade)
            {
                // Legacy documents may carry "refs" and "nameRefs" blocks before the members; Skip
                // discards each whole subtree so the member set is next.
                if (reader.IsStartElement("refs")) reader.Skip();
                if (reader.IsStartElement("nameRefs")) reader.Skip();
            }

            ReadXml(item.Members);

            // The optional name table maps each (name, namespace) pair to an item id and to the
            // ids of items that refer to it.
            if (reader.IsStartElement("typedItems"))
            {
                reader.ReadStartElement("typedItems");

                while (reader.IsStartElement("key"))
                {
                    // Attributes are read before ReadStartElement moves the reader off the "key"
                    // start tag.
                    Tuple<string, string> namedTuple = new Tuple<string, string>(reader.GetAttribute("name"), reader.GetAttribute("ns"));
                    uint id = uint.Parse(reader.GetAttribute("id"));
                    reader.ReadStartElement("key");

                    uint existingId;
                    // For a pair already stored, the first id is kept and later ids are ignored.
                    if (!item._namedModelItems.TryGetValue(namedTuple, out existingId))
                        item._namedModelItems.Add(namedTuple, id);

                    HashSet<uint> refList;
                    // The reference set is created once per pair and shared by later keys with the
                    // same pair; HashSet drops repeated ids.
                    if (!item._namedItemRefs.TryGetValue(namedTuple, out refList))
                        item._namedItemRefs.Add(namedTuple, refList = new HashSet<uint>());

                    // Each "ref" child contributes one id; ReadStartElement moves past it to the
                    // next sibling.
                    while (reader.IsStartElement("ref"))
                    {
                        refList.Add(uint.Parse(reader.GetAttribute("id")));
                        reader.ReadStartElement("ref");
                    }

                    // The key's end tag is consumed when present, so the loop can test the next
                    // sibling for another "key".
                    if (reader.NodeType == XmlNodeType.EndElement)
                        reader.ReadEndElement();
                }

                // Consumes the end tag of the "typedItems" element.
                reader.ReadEndElement();
            }

            // Set only after all content is read, so the flag reflects the document's minor
            // version.
            item._shouldUpgrade = needsUpgrade;

            // Begin runs on the fully read model, after members and the name tables are loaded;
            // the generator is disposed when the block ends.
            using (var modelIdGen = new ModelIdGenerator(true))
            {
                modelIdGen.Begin(item);
            }
        }
    }
}
