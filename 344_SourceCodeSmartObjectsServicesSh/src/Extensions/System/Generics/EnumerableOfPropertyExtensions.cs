using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics
{
    /// <summary>
    /// Lookup and shaping helpers for service SDK properties.
    /// </summary>
    public static class EnumerableOfPropertyExtensions
    {
        /// <summary>
        /// Gets the folder value.
        /// </summary>
        /// <param name="properties">The properties.</param>
        /// <returns>the folder value of the incomming folder property</returns>
        public static string GetFolderValue(this IList<Property> properties)
        {
            // The name match is case-sensitive, unlike the other lookups in this class. Properties
            // with a null value are ignored, and when there are several, the first non-null one is
            // used.
            List<Property> folderProperty = properties.Where(input => input.Name == "Folder").Where(input => input.Value != null).ToList();

            var folder = string.Empty;

            if (folderProperty.Any())
            {
                folder = folderProperty.First().Value.ToString();
            }

            // A missing Folder property produces "", which passes the check and is returned as "".
            folder = folder.Trim();

            // Folder values that contain "..", or are exactly ".", are rejected, with each dot in
            // literal or percent-encoded form. The check runs before unescaping, so an encoded
            // "%2e%2e" or ".%2e" cannot become ".." afterwards.
            var dotted = folder.ToLowerInvariant().Replace("%2e", ".");
            if (dotted.Contains("..") || dotted.Equals("."))
            {
                throw new ArgumentException(Resources.error_InvalidFolder);
            }

            return folder.UnEscapeUrl();
        }

        /// <summary>
        /// Determines if the incoming property exists in the collection.
        /// </summary>
        /// <param name="properties">The properties.</param>
        /// <param name="propertyName">The property name.</param>
        /// <returns>
        ///   <c>true</c> if [is property existing] [the specified properties]; otherwise, <c>false</c>.
        /// </returns>
        public static bool PropertyExists(this IList<Property> properties, string propertyName)
        {
            // Names are compared ignoring case. A property with a null Name throws.
            return properties.Any(property => property.Name.Equals(propertyName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Gets the property by the property name.
        /// </summary>
        /// <param name="properties">The properties.</param>
        /// <param name="name">The name.</param>
        /// <returns>The property based on the property name</returns>
        public static Property GetPropertyByName(this IEnumerable<Property> properties, string name)
        {
            return properties.FirstOrDefault(property => property.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Get the boolean value for a specific property
        /// </summary>
        /// <param name="properties">Collection of ServiceSDK Properties</param>
        /// <param name="name">Name of property to lookup</param>
        /// <param name="defaultValue">If the valie is empty then what should be the default value.</param>
        /// <returns>
        /// The boolean value of the incomming property
        /// </returns>
        public static bool? GetPropertyBoolValue(this IEnumerable<Property> properties, string name, bool? defaultValue = null)
        {
            var p = GetPropertyByName(properties, name);
            if (p != null)
            {
                if (p.Value != null)
                {
                    // The "scnull" marker is compared with exact case and maps to the default
                    // value, the same as a null value.
                    if (p.Value.ToString().Equals("scnull"))
                    {
                        return defaultValue;
                    }

                    // "yes" and "1" mean true, and "no" and "0" mean false, ignoring case. Any
                    // other text goes to bool.Parse, which accepts "true" or "false" in any case
                    // and throws FormatException otherwise.
                    if (p.Value.ToString().Equals("yes", StringComparison.OrdinalIgnoreCase) || p.Value.ToString().Equals("1", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }

                    if (p.Value.ToString().Equals("no", StringComparison.OrdinalIgnoreCase) || p.Value.ToString().Equals("0", StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }

                    return bool.Parse(p.Value.ToString());
                }

                return defaultValue;
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets the property of type string.
        /// </summary>
        /// <param name="properties">The properties.</param>
        /// <param name="name">The name.</param>
        /// <returns>The value of the incomming property</returns>
        public static string GetPropertyStringValue(this IEnumerable<Property> properties, string name)
        {
            var p = GetPropertyByName(properties, name);
            if (p != null)
            {
                // A cleared property yields "", which is different from the null returned when the
                // property is absent or its value is null.
                if (p.IsClear)
                {
                    return string.Empty;
                }

                // Values are trimmed, so "  a " becomes "a".
                return p.Value != null ? p.Value.ToString().Trim() : null;
            }

            return null;
        }

        /// <summary>
        /// Determines if the display name exists in the collection.
        /// </summary>
        /// <param name="properties">The properties.</param>
        /// <param name="displayName">Display name of the property.</param>
        /// <returns><c>true</c> if [is property existing] [the specified properties]; otherwise, <c>false</c>.</returns>
        public static bool PropertyDisplayNameExists(this IList<Property> properties, string displayName)
        {
            // Assumes that every property has MetaData with a non-null DisplayName.
            return properties.Any(property => property.MetaData.DisplayName.Equals(displayName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Initializes a new empty return table for the return values.
        /// </summary>
        /// <param name="returns">The returns.</param>
        /// <returns>A new empty table to be used for the results</returns>
        public static DataTable InstantiateNewResultTableForReturnProperties(this IList<Property> returns)
        {
            // Columns are added in DisplayName order. Every property's own Name comes from
            // returns, so the Contains filter keeps them all.
            using (DataTable dataReturnTable = new DataTable("ResultTable"))
            {
                dataReturnTable.Locale = CultureInfo.InvariantCulture;

                // Very confusing, the names are in the Property.Name, but the fields are sharepoint field InternalName and the Property.MetaData.DisplayName is SharePoint.Field.DisplayName
                IEnumerable<string> names = returns.Select(input => input.Name);
                // The names are copied once into a list so the Where below does not enumerate the
                // Select again for every property.
                IList<string> inputs = names as IList<string> ?? names.ToList();
                IEnumerable<Property> orderedListOfInterest = returns.OrderBy(prop => prop.MetaData.DisplayName).Where(prop => inputs.Contains(prop.Name));
                foreach (Property property in orderedListOfInterest)
                {
                    dataReturnTable.Columns.Add(property.ToColumn);
                }

                return dataReturnTable;
            }
        }

        /// <summary>
        /// Gets the list of properties where the property name matches the internal name of the content type.
        /// </summary>
        /// <param name="properties">The properties.</param>
        /// <param name="contentTypeFields">The content type fields.</param>
        /// <returns>The property list for content type fields</returns>
        public static IList<Property> GetPropertiesForContentTypeFields(this IList<Property> properties, IEnumerable<IK2Field> contentTypeFields)
        {
            var propertiesForContentType = new List<Property>();
            // The order follows contentTypeFields. A property matched by more than one field is
            // added only once.
            foreach (IK2Field field in contentTypeFields)
            {
                var internalName = field.GetProperty<string>(SharePointField.InternalName);
                Property p = properties.GetPropertyByName(internalName);
                if (p != null)
                {
                    if (!propertiesForContentType.Contains(p))
                    {
                        propertiesForContentType.Add(p);
                    }
                }
            }

            return propertiesForContentType;
        }

        /// <summary>
        /// Adds the property to method as an input property
        /// </summary>
        /// <param name="properties">The properties.</param>
        /// <param name="method">The method.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="required">if set to <c>true</c> [required].</param>
        /// <param name="isReturn">If this property is a return value for a method, this should be true, otherwise if this is a set value for a SO method false.</param>
        public static void AddPropertyToMethod(this IEnumerable<Property> properties, Method method, string propertyName, bool required = false, bool isReturn = true)
        {
            // If the name is unknown, an exception is thrown instead of the method being skipped
            // silently. The lookup ignores case.
            Property property = properties.GetPropertyByName(propertyName);
            if (property != null)
            {
                if (isReturn)
                {
                    method.ReturnProperties.Add(property);
                }
                else
                {
                    method.AddInputProperty(property, required);
                }
            }
            else
            {
                throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, Resources.error_ServiceObjectPropertyNotFound, propertyName));
            }
        }

        /// <summary>
        /// Filters the non content type specific properties.
        /// </summary>
        /// <param name="properties">The properties.</param>
        /// <param name="k2ContentType">Type of the k2 content.</param>
        /// <param name="showHidden">if set to <c>true</c> [show hidden].</param>
        /// <returns>A collection of CALRELIO objects which is filtered depending on the parameters.</returns>
        public static IList<Property> FilterNonContentTypeSpecificProperties(this IList<Property> properties, IK2ContentType k2ContentType, bool showHidden = true)
        {
            // Stays "" when TryGetProperty finds no Name, so the Document Set check below does not
            // match.
            string name = "";

            // A null content type gives null, not an empty list.
            if (k2ContentType != null)
            {
                // ContentType.Name is required because we cannot use contentType.Id to compare style because the string is now longer than 128, and is not a valid Guid
                k2ContentType.TryGetProperty("Name", out name);

                var outgoing = new List<Property>();
                // Output follows field order, and each field contributes at most one property,
                // because of the break. The property's readonly and required service metadata are
                // overwritten in place.
                foreach (IK2Field field in k2ContentType.Fields)
                {
                    // Even with showHidden true, hidden fields are still excluded by the Hidden
                    // check below. The name match there is case-sensitive.
                    if (showHidden || !field.GetProperty<bool>(SharePointField.Hidden))
                    {
                        foreach (Property property in properties)
                        {
                            // The Title property is skipped for the "Document Set" content type.
                            if (StringComparer.OrdinalIgnoreCase.Equals(property.Name, "Title") && StringComparer.OrdinalIgnoreCase.Equals(name, "Document Set"))
                            {
                                continue;
                            }

                            if (property.Name.Equals(field.GetProperty<string>(SharePointField.InternalName)) && !field.GetProperty<bool>(SharePointField.Hidden))
                            {
                                bool isReadOnlyProperty = field.GetProperty<bool>(SharePointField.ReadOnlyField);

                                property.MetaData.ServiceProperties["readonly"] = isReadOnlyProperty;
                                bool isRequiredProperty = field.GetProperty<bool>(SharePointField.Required);

                                property.MetaData.ServiceProperties["required"] = isRequiredProperty;

                                outgoing.Add(property);
                                break;
                            }
                        }
                    }
                }

                return outgoing;
            }
            return null;
        }
    }
}
