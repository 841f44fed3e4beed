/*
 * Maps SmartObject property types to OData EDM primitive kinds and to CLR types, and reads file
 * and image details from properties. GetValue ties these together: TypeKind picks a CLR type and
 * TypeExtensions.GetValueOf parses the property's string value into it. EdmTypeKind works on
 * SmartPropertyFacade, while the other methods take SmartProperty. GetMimeType and GetContent
 * handle only file and image properties and return an empty string for every other kind.
 */
using System;
using System.Web;
using Microsoft.Data.Edm;
using SmartObjectService.Web.Models;
using SourceCode.SmartObjects.Client;

namespace SmartObjectService.Web.Extensions
{
    public static class SmartPropertyExtensions
    {
        /// <summary>
        /// Image and File become Stream here, although TypeKind treats the same two types as
        /// string. Any type not listed yields None.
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
                    return EdmPrimitiveTypeKind.DateTime;
                case PropertyType.Decimal:
                    return EdmPrimitiveTypeKind.Decimal;
                case PropertyType.Time:
                    return EdmPrimitiveTypeKind.Time;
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
        /// Example: a YesNo property holding "true" gets the type bool? from TypeKind, and
        /// GetValueOf hands "true" to SafeConversion with bool.Parse. A null value or an unmapped
        /// type returns null before any parsing is tried.
        /// </summary>
        public static object GetValue(this SmartProperty property)
        {
            if (property.Value == null)
            {
                return null;
            }
            Type typeKind = property.TypeKind();
            if(typeKind == null)
            {
                return null;
            }
            return typeKind.GetValueOf(property.Value);
        }

        /// <summary>
        /// Number and Autonumber map to plain long and every other value type maps to its nullable
        /// form. Both forms are handled by GetValueOf: long through TypeCode.Int64 and the nullable
        /// types through TypeCode.Object. Image and File map to string, so GetValue returns their
        /// raw value unparsed.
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
        /// Passes a null default, so an Image or File property without a usable file name gives an
        /// empty string.
        /// </summary>
        public static string GetMimeType(this SmartProperty property)
        {
            return GetMimeType(property, null);
        }

        /// <summary>
        /// The MIME type comes from the file name's extension through MimeMapping. If the type says
        /// Image or File but the object is not the matching class, or its file name is blank, the
        /// default is used instead.
        /// </summary>
        public static string GetMimeType(this SmartProperty property, string defaultMimeType)
        {
            if (property == null) throw new ArgumentNullException("property");

            switch (property.Type)
            {
                case PropertyType.Image:
                    var imageProp = property as SmartImageProperty;
                    if (imageProp != null && !String.IsNullOrWhiteSpace(imageProp.FileName))
                    {
                        return MimeMapping.GetMimeMapping(imageProp.FileName);
                    }

                    // A null or empty default becomes String.Empty, so this method never returns
                    // null.
                    if (String.IsNullOrEmpty(defaultMimeType))
                    {
                        return String.Empty;
                    }

                    return defaultMimeType;
                case PropertyType.File:
                    var fileProp = property as SmartFileProperty;
                    if (fileProp != null && !String.IsNullOrWhiteSpace(fileProp.FileName))
                    {
                        return MimeMapping.GetMimeMapping(fileProp.FileName);
                    }

                    if (String.IsNullOrEmpty(defaultMimeType))
                    {
                        return String.Empty;
                    }

                    return defaultMimeType;
            }

            // Reached for every property type other than Image and File, whatever default was
            // passed.
            return String.Empty;
        }

        /// <summary>
        /// Unlike GetMimeType, this checks the runtime class and not the Type value. A file
        /// property is tried first, then an image property; anything else gives an empty string.
        /// </summary>
        public static string GetContent(this SmartProperty property)
        {
            if (property == null) throw new ArgumentNullException("property");

            var fileProp = property as SmartFileProperty;
            if (fileProp != null)
            {
                return fileProp.Content;
            }

            var imageProp = property as SmartImageProperty;
            if (imageProp != null)
            {
                return imageProp.Content;
            }

            return String.Empty;
        }
    }
}
