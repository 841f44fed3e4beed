/*
 * Describes which directory properties users and groups expose, and turns property lookups into
 * OData filter strings for Microsoft Graph. BuildAADObjectProperties lists the properties for each
 * object type. GetCachedAADProperties builds each list once per type and keeps it in a static
 * dictionary shared by all callers. The filter builders and BuildQueryProperties read those cached
 * lists, so a key takes part in filtering only when its Graph property name is set. SecurityLabel
 * is static state written by AADGraphClientContext's constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SourceCode.Azure.ActiveDirectory.Models;
using SourceCode.Azure.ActiveDirectory.Properties;
using Microsoft.Graph;

namespace SourceCode.Azure.ActiveDirectory
{
    internal static class AADObjectFactory
    {
        #region Cache

        /// <summary>
        /// Filled lazily, one entry per object type, and never cleared.
        /// </summary>
        private static Dictionary<AADObjectType, IEnumerable<AADProperty>> _cachedAADProperties =
            new Dictionary<AADObjectType, IEnumerable<AADProperty>>();


        internal static IEnumerable<AADProperty> GetCachedAADProperties(AADObjectType aadObjectType)
        {
            // The first request for a type builds and stores its list; later requests return that
            // same stored list.
            if (!_cachedAADProperties.ContainsKey(aadObjectType))
            {
                _cachedAADProperties.Add(aadObjectType, BuildAADObjectProperties(aadObjectType));
            }
            return _cachedAADProperties[aadObjectType];
        }

        #endregion

        internal static string SecurityLabel { get; set; }

        /// <summary>
        /// In each entry the first argument is the key callers use, and the last is the Graph
        /// property name used in filters; a null Graph name makes a key unfilterable.
        /// </summary>
        internal static IEnumerable<AADProperty> BuildAADObjectProperties(AADObjectType aadObjectType)
        {
            List<AADProperty> aadProperties = new List<AADProperty>();
            switch (aadObjectType)
            {
                case AADObjectType.User:
                    // ID and Name both map to userPrincipalName, so filtering on either compares
                    // the same Graph property.
                    aadProperties.Add(new AADProperty("ID", "UserPrincipalName", "userPrincipalName"));
                    aadProperties.Add(new AADProperty("ObjectId", "ObjectId", "id") { PropertyType = typeof(Guid) });
                    // ObjectSID duplicates ObjectId: both filter on the Graph id and report the
                    // Guid type.
                    aadProperties.Add(new AADProperty("ObjectSID", "ObjectId", "id") { PropertyType = typeof(Guid) });
                    aadProperties.Add(new AADProperty("Name", "UserPrincipalName", "userPrincipalName"));
                    aadProperties.Add(new AADProperty("Email", "Mail", "mail"));
                    // GroupID and Manager have no Graph name, so BuildFilterGenerator skips them.
                    aadProperties.Add(new AADProperty("GroupID", null,null));
                    aadProperties.Add(new AADProperty("Manager", "Manager",null));
                    aadProperties.Add(new AADProperty("FaxNumber", "FacsimileTelephoneNumber", "faxNumber"));
                    aadProperties.Add(new AADProperty("GivenName", "GivenName", "givenName"));
                    aadProperties.Add(new AADProperty("Surname", "Surname", "surname"));
                    aadProperties.Add(new AADProperty("DisplayName", "DisplayName", "displayName"));
                    aadProperties.Add(new AADProperty("City", "City", "city"));
                    aadProperties.Add(new AADProperty("Country", "Country", "country"));
                    aadProperties.Add(new AADProperty("Department", "Department", "department"));
                    aadProperties.Add(new AADProperty("JobTitle", "JobTitle", "jobTitle"));
                    aadProperties.Add(new AADProperty("PostalCode", "PostalCode", "postalCode"));
                    aadProperties.Add(new AADProperty("State", "State", "state"));
                    aadProperties.Add(new AADProperty("StreetAddress", "StreetAddress", "streetAddress"));
                    // businessPhones is a collection in Graph, which is why the filter builder
                    // wraps it in an any() lambda.
                    aadProperties.Add(new AADProperty("TelephoneNumber", "TelephoneNumber", "businessPhones"));
                    return aadProperties;

                case AADObjectType.Group:
                    // For groups the ID key is the display name, and
                    // BuildFilterGeneratorForGroupName relies on that.
                    aadProperties.Add(new AADProperty("ID", "DisplayName", "displayName"));
                    aadProperties.Add(new AADProperty("ObjectId", "ObjectId", "id") { PropertyType = typeof(Guid) });
                    aadProperties.Add(new AADProperty("Name", "DisplayName", "displayName"));
                    aadProperties.Add(new AADProperty("Email", "Mail", "mail"));
                    aadProperties.Add(new AADProperty("Description", "Description", "description"));
                    return aadProperties;

                default:
                    // Only User and Group have property lists; any other type throws.
                    throw new ArgumentOutOfRangeException("aadObjectType");
            }
        }

        /// <summary>
        /// Joins one clause per usable property with " and ". It skips null values, keys not in the
        /// type's list, and keys without a Graph name, and returns an empty string when nothing
        /// qualifies.
        /// </summary>
        internal static string BuildFilterGenerator<T>(AADObjectType aadObjectType, IDictionary<String, Object> properties) where T : DirectoryObject
        {
            StringBuilder sb = new StringBuilder();

            if (properties != null) {
                foreach (KeyValuePair<String, Object> property in properties) {
                    if (property.Value != null) {
                        AADProperty aadProperty = GetCachedAADProperties(aadObjectType).FirstOrDefault(i => i.PropertyKey == property.Key);

                        if (aadProperty != null && !String.IsNullOrEmpty(aadProperty.GraphPropertyName)) {
                            // A trailing asterisk turns an equality test into a prefix match.
                            if (property.Value != null && property.Value.ToString().EndsWith("*")) {
                                // Every asterisk is removed, not only the trailing one, and single
                                // quotes are doubled as OData string literals require. Example:
                                // Surname "O'Br*" becomes startsWith(surname, 'O''Br').
                                string value = property.Value.ToString().Replace("*", "").Replace("'", "''");
                                if (sb.Length > 0) {
                                    sb.Append(" and ");
                                }
                                // Example: TelephoneNumber "555*" gives
                                // businessPhones/any(p:startsWith(p, '555')).
                                sb.Append(String.Format(aadProperty.GraphPropertyName == "businessPhones" ? "{0}/any(p:startsWith(p, '{1}'))" : "startsWith({0}, '{1}')", aadProperty.GraphPropertyName, value));
                            } else {

                                if (sb.Length > 0) {
                                    sb.Append(" and ");
                                }

                                // Example: City "Oslo" following an earlier clause appends " and
                                // city eq 'Oslo'".
                                sb.Append(String.Format(aadProperty.GraphPropertyName == "businessPhones" ? "{0}/any(p:p eq '{1}')" : "{0} eq '{1}'", aadProperty.GraphPropertyName, property.Value.ToString().Replace("'", "''")));
                            }
                        }
                    }
                }
            }

            return sb.ToString();
        }
        
        /// <summary>
        /// Builds "id eq '&lt;id&gt;'" from the group ObjectId entry, which the list above always
        /// provides with a Graph name.
        /// </summary>
        internal static string BuildFilterGeneratorForGroupId(string id)
        {
            if (String.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException("id");
            }
            StringBuilder sb = new StringBuilder();
            AADProperty aadProperty = GetCachedAADProperties(AADObjectType.Group).FirstOrDefault(i => i.PropertyKey == "ObjectId");
            
            if (aadProperty == null)
            {
                throw new ArgumentNullException(string.Format(Resources.error_GroupNotFound, "Group id: " + id));
            }
            
            if (aadProperty.GraphPropertyName == null)
            {
                throw new ArgumentNullException(string.Format(Resources.error_GraphPropertyNull, "Group id: " + id));
            }
           

            sb.Append(String.Format("{0} eq '{1}'", aadProperty.GraphPropertyName, id.Replace("'", "''")));
        
            return sb.ToString();
        }

        /// <summary>
        /// Example: group name "Sales 'East'" gives displayName eq 'Sales ''East'''.
        /// </summary>
        internal static string BuildFilterGeneratorForGroupName(string groupName)
        {
            if (String.IsNullOrEmpty(groupName))
            {
                throw new ArgumentNullException("groupName");
            }
            StringBuilder sb = new StringBuilder();
            AADProperty aadProperty = GetCachedAADProperties(AADObjectType.Group).FirstOrDefault(i => i.PropertyKey == "ID");
            if (aadProperty == null)
            {
                throw new ArgumentNullException(string.Format(Resources.error_GroupNotFound, "Group name: " + groupName));
            }
            
            if (aadProperty.GraphPropertyName == null)
            {
                throw new ArgumentNullException(string.Format(Resources.error_GraphPropertyNull, "Group name: " + groupName));
            }

            sb.Append(String.Format("{0} eq '{1}'", aadProperty.GraphPropertyName, groupName.Replace("'", "''")));
            
            return sb.ToString();
        }

        internal static Dictionary<String, String> BuildQueryProperties(AADObjectType aadObjectType)
        {
            // Maps each key to its type's short name, such as ObjectId to "Guid". ToDictionary
            // needs unique keys, and both lists above satisfy that.
            return GetCachedAADProperties(aadObjectType).ToDictionary(i => i.PropertyKey, i => i.PropertyType.Name);
        }

    }
}
