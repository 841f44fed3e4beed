namespace SourceCode.SharePoint15.Client
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using Microsoft.SharePoint.Client;

    /// <summary>
    /// Result converter which returns a single object only
    /// </summary>
    public class SPClientCommandSingleResultConverter : TypeConverter
    {
        /// <summary>
        /// Checks if convertion from the source type can be done
        /// </summary>
        /// <param name="context">convertion context</param>
        /// <param name="sourceType">object type to convert from</param>
        /// <returns>true if convertion from the source type to destination type can be done</returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Single objects and collections are both reported as convertible, though ConvertFrom
            // only matches the single types below.
            if (sourceType == typeof(ClientObject) || sourceType == typeof(ClientObjectCollection))
            {
                return true;
            }

            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Converts from the source type to destination type
        /// </summary>
        /// <param name="context">context of convertion</param>
        /// <param name="culture">culture of convertion</param>
        /// <param name="value">object value to convert</param>
        /// <returns>converted value</returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Each branch returns the value unchanged, confirming its type; the order matters only
            // where a value could match more than one type.
            if (value is ListItem listItem)
            {
                return listItem;
            }
            else if (value is List list)
            {
                return list;
            }
            else if (value is Folder folder)
            {
                return folder;
            }
            else if (value is ContentType contentType)
            {
                return contentType;
            }
            else if (value is File file)
            {
                return file;
            }
            else if (value is ListTemplate listTemplate)
            {
                return listTemplate;
            }
            else if (value is User user)
            {
                return user;
            }
            else if (value is Group group)
            {
                return group;
            }
            else if (value is Web web)
            {
                return web;
            }
            else if (value is WebTemplate webTemplate)
            {
                return webTemplate;
            }
            else if (value is Site site)
            {
                return site;
            }
            else if (value is RoleDefinition roleDefinition)
            {
                return roleDefinition;
            }
            else if (value is FileInfoStruct)
            {
                // FileInfoStruct is a value type, so it is tested without a pattern variable and
                // returned boxed.
                return (FileInfoStruct)value;
            }
            else if (value is RecycleBinItem recycleBinItem)
            {
                return recycleBinItem;
            }

            // Any other type, including collections, falls to the base converter, which throws
            // NotSupportedException.
            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// Support convertion from the object type to a destination type
        /// </summary>
        /// <param name="context">convertion context</param>
        /// <param name="destinationType">destination type</param>
        /// <returns>true if convertion to the destination type is possible</returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(ClientObject))
            {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Converts value to a destination type
        /// </summary>
        /// <param name="context">convertion context</param>
        /// <param name="culture">culture to use for convertion</param>
        /// <param name="value">object to convert</param>
        /// <param name="destinationType">destination type to convert to</param>
        /// <returns>converted value</returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Only ClientObject is a valid target; any other type throws InvalidCastException.
            if (destinationType != typeof(ClientObject))
            {
                throw new InvalidCastException();
            }

            return (value as ClientObject) ?? base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
