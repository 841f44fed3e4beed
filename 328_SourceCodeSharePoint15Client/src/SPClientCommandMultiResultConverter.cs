namespace SourceCode.SharePoint15.Client
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using Microsoft.SharePoint.Client;

    /// <summary>
    /// Converter for the query result
    /// </summary>
    public class SPClientCommandMultiResultConverter : TypeConverter
    {
        /// <summary>
        /// Checks if it is possible to convert from the source type
        /// </summary>
        /// <param name="context">context of convertion</param>
        /// <param name="sourceType">object type to convert from</param>
        /// <returns>true if conversion is possible</returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Only the exact type IEnumerable<ClientObject> is accepted; sequences of derived
            // types are not matched by this equality test.
            if (sourceType == typeof(IEnumerable<ClientObject>))
            {
                return true;
            }

            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Converts from the object from type
        /// </summary>
        /// <param name="context">context of convertion</param>
        /// <param name="culture">culture for convertion</param>
        /// <param name="value">object to convert</param>
        /// <returns>converted value</returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // List items are the only case copied into a List; every other sequence is returned as
            // it came in, without enumeration.
            if (value is IEnumerable<ListItem> listItems)
            {
                return listItems.ToList();
            }
            else if (value is IEnumerable<List> lists)
            {
                return lists;
            }
            else if (value is IEnumerable<Folder> folders)
            {
                return folders;
            }
            else if (value is IEnumerable<Field> fields)
            {
                return fields;
            }
            else if (value is IEnumerable<ContentType> contentTypes)
            {
                return contentTypes;
            }
            else if (value is IEnumerable<File> files)
            {
                return files;
            }
            else if (value is IEnumerable<ListTemplate> listTemplates)
            {
                return listTemplates;
            }
            else if (value is IEnumerable<Group> groups)
            {
                return groups;
            }
            else if (value is IEnumerable<User> users)
            {
                return users;
            }
            else if (value is IEnumerable<Web> webs)
            {
                return webs;
            }
            else if (value is IEnumerable<WebTemplate> webTemplates)
            {
                return webTemplates;
            }
            else if (value is IEnumerable<Site> sites)
            {
                return sites;
            }
            else if (value is IEnumerable<FileInfoStruct> fileInfoStructs)
            {
                return fileInfoStructs;
            }
            else if (value is IEnumerable<RecycleBinItem> recycleBinItems)
            {
                return recycleBinItems;
            }
            else if (value is IEnumerable<RoleDefinition> roleDefinitions)
            {
                return roleDefinitions;
            }
            else if (value is IEnumerable<EventReceiverDefinition> eventReceiverDefinitions)
            {
                return eventReceiverDefinitions;
            }

            // The base converter throws NotSupportedException for any value not matched above.
            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// Support convertion from the object type to a destination type
        /// </summary>
        /// <param name="context">convertion context</param>
        /// <param name="destinationType">destination type to convert to</param>
        /// <returns>true if convertion to the destination type is possible</returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(IEnumerable<ClientObject>))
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
            // Only IEnumerable<ClientObject> is a valid target; anything else throws
            // InvalidCastException rather than NotSupportedException.
            if (destinationType != typeof(IEnumerable<ClientObject>))
            {
                throw new InvalidCastException();
            }

            return (value as IEnumerable<ClientObject>) ?? base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
