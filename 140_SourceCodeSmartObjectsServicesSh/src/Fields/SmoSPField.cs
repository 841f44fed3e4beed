/*
 * Turns a field of a list, library or content type into a SmartObject property and into schema
 * XML. Each constructor copies the field's settings into flat properties, so GetProperty,
 * GetPropertyMetaData and DiscoverSchema read only those copies and never the source. A field made
 * by the service carries only its names and type. GetProperty builds a new Property on every call,
 * so the same field can go into a method's inputs and its returns as separate objects.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Fields
{
    using System;
    using System.Xml;
    using Microsoft.SharePoint.Client;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.SharePoint15.Common;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;

    /// <summary>
    /// One field of a list, library or content type as a SmartObject property: read from a client
    /// field, from a field of the broker's list model, or made by the service (folder, link).
    /// </summary>
    public class SmoSPField : ISmoSPField
    {
        /// <summary>
        /// A field made by the service sets only its names and type and is marked ServiceDefined,
        /// so Id keeps its default and every flag stays false.
        /// </summary>
        public SmoSPField(string internalName, string title, string typeAsString)
        {
            InternalName = internalName;
            Title = title;
            TypeAsString = typeAsString;
            ServiceDefined = true;
        }

        public SmoSPField(Field field, bool useInternalFieldNames)
        {
            SourceField = field;
            Id = field.Id;
            InternalName = field.InternalName;
            // With useInternalFieldNames the shown title is the internal name as well. For
            // example, a field with the internal name "Due_x0020_Date" and the title "Due Date"
            // shows as Due_x0020_Date.
            Title = useInternalFieldNames ? field.InternalName : field.Title;
            Description = field.Description;
            Sealed = field.Sealed;
            Hidden = field.Hidden;
            Required = field.Required;
            ReadOnly = field.ReadOnlyField;
            TypeAsString = field.TypeAsString;
            DefaultValue = field.DefaultValue;
            ValidationFormula = field.ValidationFormula;
            ValidationMessage = field.ValidationMessage;
        }

        public SmoSPField(K2Field field, bool useInternalFieldNames)
        {
            InternalName = field.GetProperty<string>(SharePointField.InternalName);
            // The title and the default value come through the K2Field helpers rather than a plain
            // property lookup.
            Title = useInternalFieldNames ? InternalName : K2Field.GetFieldTitle(field);
            Description = field.GetProperty<string>(SharePointField.Description);
            Sealed = field.GetProperty<bool>(SharePointField.Sealed);
            Hidden = field.GetProperty<bool>(SharePointField.Hidden);
            Required = field.GetProperty<bool>(SharePointField.Required);
            ReadOnly = field.GetProperty<bool>(SharePointField.ReadOnlyField);
            TypeAsString = field.GetProperty<string>(SharePointField.TypeAsString);
            DefaultValue = K2Field.GetFieldDefaultValue(field);
            // Id is set only when the stored text parses as a Guid; otherwise it keeps its
            // default.
            Guid id;
            if (Guid.TryParse(field.GetProperty<string>(SharePointField.Id), out id))
                Id = id;
        }

        /// <summary>
        /// Only the client-field constructor sets this, so it is null for fields built from the
        /// list model or made by the service.
        /// </summary>
        public Field SourceField { get; }

        public Guid Id { get; set; }

        public string Title { get; set; }

        public string InternalName { get; set; }

        public string Description { get; set; }

        public bool Sealed { get; set; }

        public bool Hidden { get; set; }

        public bool Required { get; set; }

        public bool ReadOnly { get; set; }

        public string TypeAsString { get; set; }

        public bool ServiceDefined { get; set; }

        /// <summary>
        /// SmoType repeats TypeAsString, so the property type and the SPField.Type service property
        /// always match.
        /// </summary>
        public string SmoType => TypeAsString;

        public string EntityPropertyName { get; set; }

        public string SourceId { get; set; }

        public string DefaultValue { get; set; }

        public string ValidationFormula { get; set; }

        public string ValidationMessage { get; set; }

        /// <summary>
        /// The property is named by the internal name, so titles can change without renaming it.
        /// </summary>
        public Property GetProperty()
        {
            var property = new Property
            {
                Name = InternalName,
                Type = TypeAsString,
                MetaData =
                {
                    DisplayName = Title,
                    Description = Description
                }
            };

            // The flags go in as service properties, so the source field's settings travel with
            // the property beyond its name and type.
            property.MetaData.ServiceProperties.Add("hidden", Hidden);
            property.MetaData.ServiceProperties.Add("readonly", ReadOnly);
            property.MetaData.ServiceProperties.Add("required", Required);
            property.MetaData.ServiceProperties.Add("sealed", Sealed);
            property.MetaData.ServiceProperties.Add("servicedefined", ServiceDefined);
            property.MetaData.ServiceProperties.Add("SPField.Type", TypeAsString);

            return property;
        }

        public string GetPropertyMetaData()
        {
            // The Fields root exists only to give DiscoverSchema a parent inside a document; its
            // InnerXml returns just the single Field element, without the root.
            var schema = new XmlDocument();
            var fields = schema.CreateElement("Fields");
            schema.AppendChild(fields);
            DiscoverSchema(schema, fields);
            return fields.InnerXml;
        }

        /// <summary>
        /// Writes one Field element under xFields, which the schema document must own.
        /// </summary>
        public void DiscoverSchema(XmlDocument schema, XmlElement xFields)
        {
            var fieldElement = schema.CreateElement("Field");
            fieldElement.SetAttribute("internalname", InternalName);
            fieldElement.SetAttribute("type", TypeAsString);
            fieldElement.SetAttribute("description", Description);
            // bool.ToString writes the flags as capitalized "True" or "False".
            fieldElement.SetAttribute("hidden", Hidden.ToString());
            fieldElement.SetAttribute("id", Id.ToString());
            fieldElement.SetAttribute("readonly", ReadOnly.ToString());
            fieldElement.SetAttribute("required", Required.ToString());
            fieldElement.SetAttribute("sealed", Sealed.ToString());
            fieldElement.SetAttribute("title", Title);

            xFields.AppendChild(fieldElement);
        }
    }
}
