// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>
    /// An item or folder: a bag of the properties its schema defines, read from and written to the
    /// element the service sends for it.
    /// </summary>
    public abstract class ServiceObject
    {
        internal const string T = ExchangeService.TypesNamespace;
        internal const string M = ExchangeService.MessagesNamespace;

        private readonly Dictionary<PropertyDefinitionBase, object> _values = new Dictionary<PropertyDefinitionBase, object>();
        private readonly HashSet<PropertyDefinitionBase> _changed = new HashSet<PropertyDefinitionBase>();
        internal readonly Dictionary<ExtendedPropertyDefinition, object> ExtendedProperties = new Dictionary<ExtendedPropertyDefinition, object>();

        internal ServiceObject(ExchangeService service)
        {
            Service = service;
        }

        public ExchangeService Service { get; private set; }

        /// <summary>The element name of this kind of object (Message, CalendarItem, Task, Folder).</summary>
        internal abstract string XmlElementName { get; }

        /// <summary>The schema class whose static fields define this object's properties.</summary>
        internal abstract Type Schema { get; }

        public bool IsDirty
        {
            get { return _changed.Count > 0 || ExtendedProperties.Count > 0 || _values.Values.OfType<IChangeTracked>().Any(v => v.IsChanged); }
        }

        /// <summary>
        /// Only schema properties are looked up here, so an extended property is never found and a
        /// type mismatch gives false, unlike the EWS managed API, which returns extended property
        /// values and throws ArgumentException on a mismatched type.
        /// </summary>
        public bool TryGetProperty<TValue>(PropertyDefinitionBase propertyDefinition, out TValue value)
        {
            object raw;
            if (_values.TryGetValue(propertyDefinition, out raw) && (raw == null || raw is TValue))
            {
                value = (TValue)raw;
                return true;
            }
            value = default(TValue);
            return false;
        }

        internal TValue Get<TValue>(PropertyDefinitionBase definition)
        {
            object raw;
            if (_values.TryGetValue(definition, out raw) && raw is TValue)
                return (TValue)raw;
            if (typeof(ICollection).IsAssignableFrom(typeof(TValue)) && !typeof(TValue).IsArray)
            {
                var created = (TValue)Activator.CreateInstance(typeof(TValue), true);
                _values[definition] = created;
                return created;
            }
            return default(TValue);
        }

        internal void Set(PropertyDefinitionBase definition, object value)
        {
            _values[definition] = value;
            _changed.Add(definition);
        }

        public void SetExtendedProperty(ExtendedPropertyDefinition extendedPropertyDefinition, object value)
        {
            ExtendedProperties[extendedPropertyDefinition] = value;
        }

        internal static IEnumerable<PropertyDefinition> Definitions(Type schema)
        {
            // The base schema's properties come first, as the service expects them.
            var schemas = new List<Type>();
            for (var type = schema; type != null && type != typeof(object); type = type.BaseType)
                schemas.Insert(0, type);
            return schemas.SelectMany(s => s.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
                .Where(f => typeof(PropertyDefinition).IsAssignableFrom(f.FieldType))
                .Select(f => (PropertyDefinition)f.GetValue(null));
        }

        /// <summary>Sets the properties from the element the service sent for this object.</summary>
        internal void Read(XElement element)
        {
            var definitions = Definitions(Schema).ToList();
            foreach (var child in element.Elements())
            {
                var definition = definitions.FirstOrDefault(d => d.XmlName == child.Name.LocalName);
                if (definition != null)
                    _values[definition] = ReadValue(definition.ValueType, child);
            }
            _changed.Clear();
            foreach (var tracked in _values.Values.OfType<IChangeTracked>())
                tracked.IsChanged = false;
        }

        /// <summary>Writes the element of this object with the properties set on it.</summary>
        internal void Write(XmlWriter writer, bool changedOnly)
        {
            writer.WriteStartElement(XmlElementName, T);
            foreach (var definition in Definitions(Schema))
            {
                object value;
                if (definition.IsReadOnly || !_values.TryGetValue(definition, out value) || value == null)
                    continue;
                if (changedOnly && !IsChanged(definition, value))
                    continue;
                WriteValue(writer, definition.XmlName, value);
            }
            foreach (var extended in ExtendedProperties)
            {
                writer.WriteStartElement("ExtendedProperty", T);
                WriteExtendedFieldUri(writer, extended.Key);
                writer.WriteElementString("Value", T, Convert.ToString(extended.Value, CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>Writes one SetItemField/SetFolderField change for each property changed since it was read.</summary>
        internal void WriteUpdates(XmlWriter writer, string setFieldName)
        {
            foreach (var definition in Definitions(Schema))
            {
                object value;
                // Attachments are added and removed by requests of their own.
                if (definition.IsReadOnly || !_values.TryGetValue(definition, out value) || !IsChanged(definition, value) || value is AttachmentCollection)
                    continue;
                bool delete = value == null || (value is ICollection && ((ICollection)value).Count == 0);
                writer.WriteStartElement(delete ? setFieldName.Replace("Set", "Delete") : setFieldName, T);
                writer.WriteStartElement("FieldURI", T);
                writer.WriteAttributeString("FieldURI", definition.FieldUri);
                writer.WriteEndElement();
                if (!delete)
                {
                    writer.WriteStartElement(XmlElementName, T);
                    WriteValue(writer, definition.XmlName, value);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            foreach (var extended in ExtendedProperties)
            {
                writer.WriteStartElement(setFieldName, T);
                WriteExtendedFieldUri(writer, extended.Key);
                writer.WriteStartElement(XmlElementName, T);
                writer.WriteStartElement("ExtendedProperty", T);
                WriteExtendedFieldUri(writer, extended.Key);
                writer.WriteElementString("Value", T, Convert.ToString(extended.Value, CultureInfo.InvariantCulture));
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        private bool IsChanged(PropertyDefinitionBase definition, object value)
        {
            var tracked = value as IChangeTracked;
            return _changed.Contains(definition) || (tracked != null && tracked.IsChanged);
        }

        internal void ClearChanges()
        {
            _changed.Clear();
            // This removes the extended property values themselves, so they are gone from the
            // object after ClearChanges, unlike the EWS managed API, which only clears its change
            // log and keeps the values on the item.
            ExtendedProperties.Clear();
            foreach (var tracked in _values.Values.OfType<IChangeTracked>())
                tracked.IsChanged = false;
        }

        internal static void WriteFieldUri(XmlWriter writer, PropertyDefinitionBase definition)
        {
            var extended = definition as ExtendedPropertyDefinition;
            if (extended != null)
            {
                WriteExtendedFieldUri(writer, extended);
                return;
            }
            writer.WriteStartElement("FieldURI", T);
            writer.WriteAttributeString("FieldURI", definition.FieldUri);
            writer.WriteEndElement();
        }

        internal static void WriteExtendedFieldUri(XmlWriter writer, ExtendedPropertyDefinition definition)
        {
            writer.WriteStartElement("ExtendedFieldURI", T);
            if (definition.Tag.HasValue)
                writer.WriteAttributeString("PropertyTag", "0x" + definition.Tag.Value.ToString("x"));
            else if (definition.DistinguishedPropertySetId.HasValue)
                writer.WriteAttributeString("DistinguishedPropertySetId", definition.DistinguishedPropertySetId.Value.ToString());
            else
                writer.WriteAttributeString("PropertySetId", definition.PropertySetId);
            if (definition.Name != null)
                writer.WriteAttributeString("PropertyName", definition.Name);
            writer.WriteAttributeString("PropertyType", definition.MapiType.ToString());
            writer.WriteEndElement();
        }

        internal static void WriteValue(XmlWriter writer, string name, object value)
        {
            writer.WriteStartElement(name, T);
            if (value is ServiceId)
            {
                var id = (ServiceId)value;
                if (name == "ItemId" || name == "FolderId" || name == "ConversationId")
                    id.WriteAttributes(writer);
                else
                    id.WriteTo(writer);
            }
            else if (value is MessageBody)
            {
                var body = (MessageBody)value;
                writer.WriteAttributeString("BodyType", body.BodyType.ToString());
                writer.WriteString(body.Text ?? string.Empty);
            }
            else if (value is EmailAddress)
                ((EmailAddress)value).WriteMailbox(writer);
            else if (value is AttendeeCollection)
            {
                foreach (var attendee in (AttendeeCollection)value)
                {
                    writer.WriteStartElement("Attendee", T);
                    attendee.WriteMailbox(writer);
                    writer.WriteEndElement();
                }
            }
            else if (value is EmailAddressCollection)
            {
                foreach (var address in (EmailAddressCollection)value)
                    address.WriteMailbox(writer);
            }
            else if (value is StringList)
            {
                foreach (var text in (StringList)value)
                    writer.WriteElementString("String", T, text);
            }
            else if (value is AttachmentCollection)
            {
                foreach (var attachment in (AttachmentCollection)value)
                    attachment.WriteTo(writer);
            }
            else if (value is MimeContent)
                writer.WriteString(Convert.ToBase64String(((MimeContent)value).Content ?? new byte[0]));
            else if (value is TimeZoneInfo)
                writer.WriteAttributeString("Id", ((TimeZoneInfo)value).Id);
            else
                writer.WriteString(ToText(value));
            writer.WriteEndElement();
        }

        internal static string ToText(object value)
        {
            if (value is DateTime)
                return XmlConvert.ToString((DateTime)value, XmlDateTimeSerializationMode.RoundtripKind);
            if (value is bool)
                return (bool)value ? "true" : "false";
            if (value is TimeSpan)
                return XmlConvert.ToString((TimeSpan)value);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        internal static object ReadValue(Type type, XElement element)
        {
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (underlying == typeof(string))
                return element.Value;
            if (underlying == typeof(ItemId))
                return ItemId.Read(element.Attribute("Id") != null ? element : element.Elements().FirstOrDefault() ?? element);
            if (underlying == typeof(ConversationId))
                return new ConversationId((string)element.Attribute("Id"));
            if (underlying == typeof(FolderId))
                return FolderId.Read(element.Attribute("Id") != null ? element : element.Elements().FirstOrDefault() ?? element);
            if (underlying == typeof(MessageBody))
                return new MessageBody((BodyType)Enum.Parse(typeof(BodyType), (string)element.Attribute("BodyType") ?? "Text"), element.Value);
            if (underlying == typeof(EmailAddress))
                return EmailAddress.ReadMailbox(element.Elements().FirstOrDefault() ?? element);
            if (underlying == typeof(AttendeeCollection))
            {
                var attendees = new AttendeeCollection();
                attendees.AddRange(element.Elements().Select(Attendee.Read));
                return attendees;
            }
            if (underlying == typeof(EmailAddressCollection))
            {
                var addresses = new EmailAddressCollection();
                addresses.AddRange(element.Elements().Select(EmailAddress.ReadMailbox));
                return addresses;
            }
            if (underlying == typeof(StringList))
            {
                var list = new StringList();
                list.AddRange(element.Elements().Select(e => e.Value));
                return list;
            }
            if (underlying == typeof(AttachmentCollection))
            {
                var attachments = new AttachmentCollection();
                attachments.AddRange(element.Elements().Select(Attachment.Read));
                return attachments;
            }
            if (underlying == typeof(MimeContent))
                return new MimeContent((string)element.Attribute("CharacterSet"), Convert.FromBase64String(element.Value));
            if (underlying == typeof(ResponseActions))
            {
                var actions = ResponseActions.None;
                foreach (var child in element.Elements())
                {
                    ResponseActions action;
                    var name = child.Name.LocalName.Replace("ToItem", string.Empty).Replace("Item", string.Empty).Replace("Tentatively", "Tentatively");
                    if (name == "AcceptTentatively")
                        name = "TentativelyAccept";
                    if (Enum.TryParse(name, out action))
                        actions |= action;
                }
                return actions;
            }
            if (underlying == typeof(TimeZoneInfo))
            {
                try { return TimeZoneInfo.FindSystemTimeZoneById((string)element.Attribute("Id") ?? element.Value); }
                catch (TimeZoneNotFoundException) { return null; }
            }
            if (underlying.IsEnum)
                return Enum.Parse(underlying, element.Value, true);
            if (underlying == typeof(DateTime))
                return XmlConvert.ToDateTime(element.Value, XmlDateTimeSerializationMode.RoundtripKind);
            if (underlying == typeof(bool))
                return XmlConvert.ToBoolean(element.Value);
            if (underlying == typeof(TimeSpan))
                return XmlConvert.ToTimeSpan(element.Value);
            return Convert.ChangeType(element.Value, underlying, CultureInfo.InvariantCulture);
        }

        /// <summary>Writes the BaseShape and AdditionalProperties of a property set.</summary>
        internal static void WriteShape(XmlWriter writer, string shapeName, PropertySet propertySet)
        {
            propertySet = propertySet ?? PropertySet.FirstClassProperties;
            writer.WriteStartElement(shapeName, M);
            writer.WriteElementString("BaseShape", T, propertySet.BasePropertySet == BasePropertySet.IdOnly ? "IdOnly" : "AllProperties");
            var additional = propertySet.Where(p => p.FieldUri != null || p is ExtendedPropertyDefinition).ToList();
            if (additional.Count > 0)
            {
                writer.WriteStartElement("AdditionalProperties", T);
                foreach (var definition in additional)
                    WriteFieldUri(writer, definition);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }
}
