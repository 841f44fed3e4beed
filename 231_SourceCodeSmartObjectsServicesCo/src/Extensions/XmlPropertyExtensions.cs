/*
 * Reads an XML property's schema to build service properties. The schema's first global element is
 * the connect node, and the first element in its sequence is the parameter node. Each child of the
 * parameter node becomes one property, and IsArray tells whether the parameter node may repeat.
 * ConvertToProperty instead builds a single text property that carries a whole serialized item or
 * array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System.Xml.Schema;

namespace SourceCode.SmartObjects.Services.ConnectService.Extensions
{
    public static class XmlPropertyExtensions
    {
        /// <summary>
        /// The property is always a string-typed Text property. Its display name joins a resource
        /// label with the source display name, adding [] for arrays, and its name is the
        /// system-name form of that display name. Other serialization types leave the display name
        /// as a new Property has it.
        /// </summary>
        public static Property ConvertToProperty(this XmlProperty xmlProperty, SerializationPropertyType serializationPropertyType)
        {
            Property property = new Property();
            property.Type = typeof(string).FullName;
            property.SoType = SoType.Text;
            property.MetaData.Description = ((Property)xmlProperty).MetaData.Description;
            property.MetaData.AddXmlProperty(xmlProperty);
            property.MetaData.AddSerializationPropertyType(serializationPropertyType);

            switch (serializationPropertyType)
            {
                case SerializationPropertyType.SerializedItem:
                    property.MetaData.DisplayName = string.Format("{0} ({1})", Properties.Resources.SerializedItem_DisplayName, ((Property)xmlProperty).MetaData.DisplayName);
                    break;
                case SerializationPropertyType.SerializedArray:
                    property.MetaData.DisplayName = string.Format("{0} ({1}[])", Properties.Resources.SerializedArray_DisplayName, ((Property)xmlProperty).MetaData.DisplayName);
                    break;
            }

            property.Name = FormatText.SystemName(property.MetaData.DisplayName);
            return property;
        }

        /// <summary>
        /// Returns null when the schema has no global element or the first one has no inline
        /// complex type.
        /// </summary>
        public static XmlSchemaComplexType GetConnectNodeType(this XmlProperty value)
        {
            var element = value.Schema.Elements.Values.OfType<XmlSchemaElement>().FirstOrDefault();
            if (element == null)
                return null;

            if (!(element.SchemaType is XmlSchemaComplexType))
                return null;

            return (XmlSchemaComplexType)element.SchemaType;
        }

        /// <summary>
        /// Runs lazily and yields nothing when the parameter node type cannot be found. Each child
        /// element needs a simple type, because its Datatype value type gives the CLR type and,
        /// through the mappings, the SoType.
        /// </summary>
        public static IEnumerable<Property> GetElementProperties(this XmlProperty value)
        {
            XmlSchemaComplexType connectNodeType = value.GetParamNodeType();
            if (connectNodeType == null)
                yield break;

            TypeMappings typeMappings = value.GetTypeMappings();

            foreach (var schemaElement in connectNodeType.GetChildElements())
            {
                Property p = new Property();
                p.Name = FormatText.SystemName(schemaElement.Name);
                p.MetaData.DisplayName = schemaElement.Name;
                p.MetaData.AddXmlSchemaElement(schemaElement);

                Type valueType = schemaElement.ElementSchemaType.Datatype.ValueType;
                p.Type = valueType.FullName;
                p.SoType = valueType.GetSoType(typeMappings);

                yield return p;
            }
        }

        /// <summary>
        /// The connect type's content must be a sequence or the cast throws; the result is null
        /// when the sequence's first item is not an element with a complex type.
        /// </summary>
        public static XmlSchemaComplexType GetParamNodeType(this XmlProperty value)
        {
            XmlSchemaComplexType connectNodeType = value.GetConnectNodeType();
            if (connectNodeType == null)
                return null;

            XmlSchemaElement paramNode = ((XmlSchemaSequence)connectNodeType.ContentTypeParticle).Items[0] as XmlSchemaElement;
            if (paramNode == null)
                return null;

            if (!(paramNode.ElementSchemaType is XmlSchemaComplexType))
                return null;

            return (XmlSchemaComplexType)paramNode.ElementSchemaType;
        }

        /// <summary>
        /// Any maxOccurs other than 1, such as unbounded, counts as an array; the connect type must
        /// exist here.
        /// </summary>
        public static bool IsArray(this XmlProperty xmlProperty)
        {
            XmlSchemaElement paramNode = (XmlSchemaElement)((XmlSchemaSequence)xmlProperty.GetConnectNodeType().Particle).Items[0];
            return paramNode.MaxOccurs != 1;
        }        
    }
}
