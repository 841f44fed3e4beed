/*
 * Maps SmartObject property types onto the EDM kinds used in the OData model and onto CLR types.
 * It turns a property's stored string value into a typed object. For file and image properties, it
 * reads the MIME type and the content.
 */
using Microsoft.OData.Edm;
using SmartObjectService.Web.Models;
using SourceCode.SmartObjects.Client;
using System;
using System.Web;

namespace SmartObjectService.Web.Extensions
{
    public static class SmartPropertyExtensions
    {
        /// <summary>
        /// Text, Memo and Xml become String and Number becomes Int64. Image and File become Stream
        /// here, although TypeKind treats them as string. Any unmapped type yields None.
        /// </summary>
        public static EdmPrimitiveTypeKind EdmTypeKind(this SmartPropertyFacade property)
        {
            switch (property.Type)
            {
                case PropertyType.Text:
                case PropertyType.Memo:
                case PropertyType.Xml:
                    return EdmPrimitiveTypeKind.String;
                case PropertyType.Guid:
                case PropertyType.AutoGuid:
                    return EdmPrimitiveTypeKind.Guid;
                case PropertyType.Number:
                case PropertyType.Autonumber:
                    return EdmPrimitiveTypeKind.Int64;
                case PropertyType.DateTime:
                case PropertyType.Date:
                    return EdmPrimitiveTypeKind.DateTimeOffset;
                case PropertyType.Decimal:
                    return EdmPrimitiveTypeKind.Decimal;
                case PropertyType.Time:
                    return EdmPrimitiveTypeKind.TimeOfDay;
                case PropertyType.YesNo:
                    return EdmPrimitiveTypeKind.Boolean;
                case PropertyType.Image:
                case PropertyType.File:
                    return EdmPrimitiveTypeKind.Stream;
                default:
                    return EdmPrimitiveTypeKind.None;
            }
        }
        /// <summary>
        /// Parses the stored string with TypeKind and Type.GetValueOf. For example, a Number
        /// property holding "42" resolves to typeof(long) and returns 42L. A type with no mapping
        /// returns null.
        /// </summary>
        public static object GetValue(this SmartProperty property)
        {
            if (property.Value == null)
                return null;

            var toType = property.TypeKind();
            return toType == null ? null : toType.GetValueOf(property.Value);
        }
        /// <summary>
        /// Number maps to non-nullable long, while the other value types map to nullable types.
        /// GetValueOf reaches these through different TypeCode branches.
        /// </summary>
        public static Type TypeKind(this SmartProperty property)
        {
            switch (property.Type)
            {
                case PropertyType.Text:
                case PropertyType.Memo:
                case PropertyType.Image:
                case PropertyType.File:
                case PropertyType.Xml:
                    return typeof(string);
                case PropertyType.Guid:
                case PropertyType.AutoGuid:
                    return typeof(Guid?);
                case PropertyType.Number:
                case PropertyType.Autonumber:
                    return typeof(long);
                case PropertyType.DateTime:
                case PropertyType.Date:
                    return typeof(DateTime?);
                case PropertyType.Decimal:
                    return typeof(decimal?);
                case PropertyType.Time:
                    return typeof(TimeSpan?);
                case PropertyType.YesNo:
                    return typeof(bool?);
                default:
                    return null;
            }
        }
        /// <summary>
        /// Gets the mime type for the File or Image smart object property.
        /// </summary>
        /// <param name="property">the file or image property.</param>
        /// <returns>The mime type of the file or image.</returns>
        public static string GetMimeType(this SmartProperty property) => GetMimeType(property, null);

        /// <summary>
        /// The MIME type is looked up from the file name's extension. If the file name is blank, or
        /// the property is not the matching subclass, the given default is returned, or an empty
        /// string when there is none. Types other than Image and File always return an empty
        /// string.
        /// </summary>
        public static string GetMimeType(this SmartProperty property, string defaultMimeType)
        {
            if (property == null)
                throw new ArgumentNullException(nameof(property));

            switch (property.Type)
            {
                case PropertyType.Image:
                    {
                        if (property is SmartImageProperty imageProperty && !string.IsNullOrWhiteSpace(imageProperty.FileName))
                            return MimeMapping.GetMimeMapping(imageProperty.FileName);
                        return string.IsNullOrEmpty(defaultMimeType) ? string.Empty : defaultMimeType;
                    }
                case PropertyType.File:
                    {
                        if (property is SmartFileProperty fileProperty && !string.IsNullOrWhiteSpace(fileProperty.FileName))
                            return MimeMapping.GetMimeMapping(fileProperty.FileName);
                        return string.IsNullOrEmpty(defaultMimeType) ? string.Empty : defaultMimeType;
                    }
            }

            return string.Empty;
        }
        /// <summary>
        /// Returns the content of file and image properties and an empty string for any other
        /// property.
        /// </summary>
        public static string GetContent(this SmartProperty property)
        {
            if (property == null)
                throw new ArgumentNullException(nameof(property));

            if (property is SmartFileProperty fileProperty)
                return fileProperty.Content;

            if (property is SmartImageProperty imageProperty)
                return imageProperty.Content;

            return string.Empty;
        }
    }
}
