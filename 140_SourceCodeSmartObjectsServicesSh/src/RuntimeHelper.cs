namespace SourceCode.SmartObjects.Services.SharePoint
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using Microsoft.SharePoint.Client;
    using Newtonsoft.Json.Linq;
    using SourceCode.Hosting.Server.Interfaces;
    using SourceCode.SharePoint15.Client;
    using SourceCode.SharePoint15.Client.CSOMFunctions;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.ServiceSDK.Types;
    using SourceCode.SmartObjects.Services.SharePoint.Operations;
    using SourceCode.SmartObjects.Services.SharePoint.Providers.SPConfig;
    using SourceCode.SmartObjects.Services.SharePoint.Properties;
    using SourceCode.SmartObjects.Services.SharePoint15.Common;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Parameters;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;

    /// <summary>
    /// Helper methods for runtime operations
    /// </summary>
    public static class RuntimeHelper
    {
        /// <summary>
        /// Instantiates the result table for DataTable return types.
        /// </summary>
        /// <param name="returns">Collection of return parameters.</param>
        /// <returns>
        /// An instance of a result table with columns mapped from the expected return parameters.
        /// </returns>
        public static DataTable InstantiateResultTable(IList<Property> returns)
        {
            var resultTable = new DataTable("ResultTable");
            // The table locale follows the current culture of the calling thread.
            resultTable.Locale = CultureInfo.CurrentCulture;

            IEnumerable<string> returnPropNames = returns.Select(returnProp => returnProp.Name);
            IList<string> returnPropNamesList = returnPropNames as IList<string> ?? returnPropNames.ToList();

            // Columns are added in display-name order, not in the order of the returns.
            foreach (Property returnProp 
                in returns.OrderBy(prop => prop.MetaData.DisplayName).Where(prop => returnPropNamesList.Contains(prop.Name)))
            {
                resultTable.Columns.Add(returnProp.ToColumn);
            }

            return resultTable;
        }

        /// <summary>
        /// Gets the return properties by view fields.
        /// </summary>
        /// <param name="viewFields">The view fields.</param>
        /// <param name="returnProperties">The return properties.</param>
        /// <returns>
        /// Collection of return properties.
        /// </returns>
        public static IList<Property> FilterReturnPropertiesByViewFields(List<string> viewFields, IList<Property> returnProperties)
        {
            var properties = new List<Property>();

            foreach (string viewField in viewFields)
            {
                foreach (Property returnProperty in returnProperties)
                {
                    if (returnProperty.Name.Equals(viewField, StringComparison.OrdinalIgnoreCase))
                    {
                        properties.Add(returnProperty);

                        // Every matched property must have a "typeasstring" entry. View field
                        // names match ignoring case.
                        var type = ((object)returnProperty.MetaData.ServiceProperties["typeasstring"]).ToString();

                        // Lookup, user and taxonomy types have a companion property holding the
                        // display value, and it is returned next to the ID.
                        bool isLookup = type.Equals("Lookup") || type.Equals("LookupMulti") || type.Equals("User")
                            || type.Equals("UserMulti") || type.Equals("TaxonomyFieldType") || type.Equals("TaxonomyFieldTypeMulti");
                        if (isLookup)
                        {                            
                            // Add value properties, i.e. Taxonomy ID will also return Taxonomy_Value.
                            var valueProperty = returnProperties.FirstOrDefault(p => p.Name.Equals(returnProperty.Name + "_Value"));
                            if (valueProperty != null)
                            {
                                properties.Add(valueProperty);
                            }
                        }
                    }
                }
            }

            return properties;
        }

        /// <summary>
        /// Gets the search properties.
        /// </summary>
        /// <param name="inputs">The in parameters for a method.</param>
        /// <returns>
        /// A dictionary of properties.
        /// </returns>
        public static Dictionary<string, string> GetSearchProperties(IList<Property> inputs)
        {
            if (inputs == null)
            {
                throw new ArgumentNullException(nameof(inputs));
            }

            Dictionary<string, string> searchProperties = new Dictionary<string, string>();
            foreach (Property prop in inputs)
            {
                bool isPropertyTagInternalOnly = false;

                if (prop.MetaData.ServiceProperties.Contains("InternalUse"))
                {
                    // InternalUse is cast directly here, so the stored value must be a boxed bool,
                    // otherwise an InvalidCastException is thrown.
                    isPropertyTagInternalOnly = (bool)prop.MetaData.ServiceProperties["InternalUse"];
                }

                // Cleared and null inputs are left out. Two inputs with the same name would make
                // Dictionary.Add throw ArgumentException.
                if ((!prop.IsClear && prop.Value != null) && !isPropertyTagInternalOnly)
                {
                    searchProperties.Add(prop.Name, prop.Value.ToString());
                }
            }

            return searchProperties;
        }

        /// <summary>
        /// Gets the narrowed population of input properties as runtime fields.
        /// </summary>
        /// <param name="inputs">The in parameters for a method.</param>
        /// <returns>
        /// A collection of runtime fields.
        /// </returns>
        public static IList<RuntimeField> GetPopulatedInputPropertiesAsRumtimeFields(IList<Property> inputs)
        {
            return GetPopulatedInputPropertiesAsRumtimeFields(null, inputs);
        }

        /// <summary>
        /// Gets the narrowed population of input properties as runtime fields.
        /// </summary>
        /// <param name="context">The SharePoint context</param>
        /// <param name="inputs">The in parameters for a method.</param>
        /// <returns>
        /// A collection of runtime fields.
        /// </returns>
        public static IList<RuntimeField> GetPopulatedInputPropertiesAsRumtimeFields(Context context, IList<Property> inputs)
        {
            if (inputs == null)
            {
                throw new ArgumentNullException(nameof(inputs));
            }

            var runtimeFields = new List<RuntimeField>();
            foreach (Property prop in inputs)
            {
                bool isPropertyTagInternalOnly = false;

                if (prop.MetaData.ServiceProperties.Contains("InternalUse"))
                {
                    // InternalUse is parsed from its string form here, so both a boxed bool and
                    // the text "True"/"False" are accepted. Any other text throws FormatException.
                    isPropertyTagInternalOnly = bool.Parse(((object)prop.MetaData.ServiceProperties["InternalUse"]).ToString());
                }

                // The w/f variable that is only used to pointfully set a "Row Limit" value cannot be process here because there is no associated
                // column for it in the SharePoint list and, therefore, cannot be process into a runtime field.
                if (!((prop.Value == null && !prop.IsClear) || (isPropertyTagInternalOnly || prop.SoType == SoType.File
                    || prop.Name.Equals("Folder") || prop.Name.Equals(PropertyDefinitions.RowLimit.Name))))
                {
                    // Set an empty string for clear value, typically for update operations.
                    object propValue = prop.IsClear && prop.Value == null ? string.Empty : prop.Value;

                    // Reached only for properties with a value, or cleared ones, that are not
                    // internal, files, the "Folder" property or the row-limit property. A cleared
                    // null value has been turned into an empty string above.
                    if (prop.MetaData.ServiceProperties["typeasstring"] != null
                        && ((object)prop.MetaData.ServiceProperties["typeasstring"]).ToString().Equals("URL", StringComparison.OrdinalIgnoreCase))
                    {
                        // Normalize the Url value so that a single space follows the comma i.e. "Site name, http://site.example"
                        string normalizedUrlValue = propValue.ToString();
                        if (!string.IsNullOrEmpty(normalizedUrlValue))
                        {
                            int commaPos = normalizedUrlValue.Contains(", ") ? normalizedUrlValue.IndexOf(", ", StringComparison.OrdinalIgnoreCase) : normalizedUrlValue.IndexOf(',');
                            // A comma at position 0, or no comma at all, leaves the value
                            // unchanged.
                            if (commaPos > 0)
                            {
                                var description = normalizedUrlValue.Substring(0, commaPos);
                                string url = normalizedUrlValue.Substring(commaPos + 1, normalizedUrlValue.Length - commaPos - 1);
                                // When the value already had ", ", the url part already starts
                                // with a space, so nothing is added.
                                if (!url.StartsWith(" ", StringComparison.OrdinalIgnoreCase))
                                {
                                    url = " " + url;
                                }

                                propValue = $"{description},{url}";
                            }
                        }
                    }

                    if (prop.MetaData.ServiceProperties["servicedefined"] != null)
                    {
                        // Companion "<name>_Value" properties hold display values and are skipped.
                        // A name ending in "_x0020_Value" is a real column whose display name ends
                        // in " Value", so it is still processed.
                        if (!prop.Name.EndsWith("_Value") || prop.Name.EndsWith("_x0020_Value"))
                        {
                            // For service-defined properties, the "readonly" and "hidden" entries
                            // must hold boxed bools, and "typeasstring" must be present.
                            bool readOnly = (bool)prop.MetaData.ServiceProperties["readonly"];
                            bool hidden = (bool)prop.MetaData.ServiceProperties["hidden"];
                            string typeAsString = ((object)prop.MetaData.ServiceProperties["typeasstring"]).ToString();

                            switch (typeAsString.ToUpper(CultureInfo.InvariantCulture))
                            {
                                case "TEXT":
                                    runtimeFields.Add(GetTextField(propValue, prop, readOnly, hidden, typeAsString));
                                    break;
                                case "USER":
                                case "USERMULTI":
                                    // User and group names or IDs are resolved to numeric IDs
                                    // against the site. This needs a non-null context: the
                                    // overload without one yields an empty value here.
                                    propValue = EnsureUserOrGroupValue(context, propValue);
                                    runtimeFields.Add(new RuntimeField(prop.MetaData.DisplayName, prop.Name, typeAsString, readOnly, hidden, propValue, string.Empty));
                                    break;
                                case "BUSINESSDATA":
                                    // Business data fields carry the internal name of their
                                    // related field as their data.
                                    runtimeFields.Add(new RuntimeField(prop.MetaData.DisplayName, prop.Name, typeAsString, readOnly, hidden, propValue, ((object)prop.MetaData.ServiceProperties["relatedfieldinternalname"]).ToString()));
                                    break;
                                case "NUMBER":
                                case "CURRENCY":
                                case "INTEGER":
                                case "RATINGCOUNT":
                                    // A cleared numeric field skips parsing and range checks,
                                    // because its empty-string value would not parse as a number.
                                    runtimeFields.Add(!prop.IsClear ? GetNumberField(propValue, prop, readOnly, hidden, typeAsString) : new RuntimeField(prop.MetaData.DisplayName, prop.Name, typeAsString, readOnly, hidden, propValue, string.Empty));
                                    break;
                                case "TAXONOMYFIELDTYPE":
                                case "TAXONOMYFIELDTYPEMULTI":
                                    // Taxonomy fields carry "termstoreid;termsetid" as their data,
                                    // so both service properties must be present.
                                    string data = ((object)prop.MetaData.ServiceProperties["termstoreid"]).ToString() + ";" + ((object)prop.MetaData.ServiceProperties["termsetid"]).ToString();
                                    runtimeFields.Add(new RuntimeField(prop.MetaData.DisplayName, prop.Name, typeAsString, readOnly, hidden, propValue, data));
                                    break;
                                case "CALCULATED":
                                    // The type entry on the caller's property is overwritten with
                                    // the calculated result type before recursing. The change
                                    // stays on that property afterwards. The recursive call passes
                                    // no context, so a calculated user-type result resolves to an
                                    // empty value.
                                    prop.MetaData.ServiceProperties["typeasstring"] = prop.MetaData.ServiceProperties["calculatedfieldtypeasstring"];
                                    IList<RuntimeField> rfields = GetPopulatedInputPropertiesAsRumtimeFields(new Property[] { prop });
                                    runtimeFields.AddRange(rfields);
                                    break;
                                default:
                                    runtimeFields.Add(new RuntimeField(prop.MetaData.DisplayName, prop.Name, typeAsString, readOnly, hidden, propValue, string.Empty));
                                    break;
                            }
                        }
                    }

                    // fields meatdata associated with SmartObjects
                    // this if statement is needed to pick up the actual InternalName for which it derives from the SO.
                    // it is otherwise overwritten in the approach above.
                    if (prop.Name.ToLowerInvariant().StartsWith("k2_int_"))
                    {
                        // This field carries just the name and value, with no display name or
                        // type.
                        runtimeFields.Add(new RuntimeField(prop.Name, propValue));
                    }
                }
            }

            return runtimeFields;
        }

        /// <summary>
        /// Gets ordering field collection.
        /// </summary>
        /// <returns>
        /// Dictionary collection of sorting field.
        /// </returns>
        public static Dictionary<string, string> GetOrderByFields(
            IEnumerable<Property> inputProperties,
            Dictionary<string, string> orderByFields) =>
            orderByFields
                .Where(field => inputProperties.Any(inputProperty => inputProperty.Name.Equals(field.Key, StringComparison.Ordinal)))
                .ToDictionary(field => field.Key, field => field.Value);

        /// <summary>
        /// Parses the lookup field.
        /// </summary>
        /// <param name="parse">The parse.</param>
        /// <param name="newRow">The new row.</param>
        /// <param name="propName">Name of the property.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="value">The value.</param>
        /// <param name="isLookupThresholdSafe">True if lookup threshold exceeded</param>
        public static void ParseLookupField(bool parse, DataRow newRow, string propName, string id, string value, bool isLookupThresholdSafe = false)
        {
            if (newRow == null)
            {
                throw new ArgumentNullException(nameof(newRow));
            }

            if (parse)
            {
                // In parse mode the ID and the display value go to separate columns, "<name>" and
                // "<name>_Value". The row must already contain both columns.
                newRow[propName] = id;

                // When the lookup threshold flag is set, only the ID column is written.
                if (!isLookupThresholdSafe)
                {
                    newRow[propName + "_Value"] = value;
                }
            }
            else
            {
                // Otherwise both parts are combined in the list's lookup format. For example, ID
                // "3" and value "Sales" become "3;#Sales".
                newRow[propName] = id + ";#" + value;
            }
        }

        private static RuntimeField GetTextField(object propValue, Property prop, bool readOnly, bool hidden, string typeAsString)
        {
            // Set to default field length.
            int maxLength = 255;

            if (prop.MetaData.ServiceProperties.Contains("CharacterLength"))
            {
                // CharacterLength must be a boxed int. When it is absent, the limit is 255
                // characters.
                maxLength = (int)prop.MetaData.ServiceProperties["CharacterLength"];
            }

            // A value exactly at the limit is accepted. One character more throws
            // ArgumentOutOfRangeException naming the field and the limit.
            if (propValue.ToString().Length > maxLength)
            {
                throw new ArgumentOutOfRangeException(nameof(propValue), string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_TextValueNotInExpectedRange, prop.MetaData.DisplayName, maxLength));
            }

            return new RuntimeField(
                 prop.MetaData.DisplayName,
                 prop.Name,
                 typeAsString,
                 readOnly,
                 hidden,
                 propValue,
                 String.Empty);
        }

        private static string EnsureUserOrGroupValue(Context context, object propValue)
        {
            StringBuilder sb = new StringBuilder();

            // Fail safe - would scenario ever be possible.
            if (context == null)
            {
                // With no context, no user or group can be resolved, so the field value becomes
                // empty.
                return string.Empty;
            }

            // Pending client requests are executed first, so the user and group lookups below run
            // against an up-to-date context.
            context.ClientContext.ExecuteQuery();

            UserFunctions userFunctions = new UserFunctions(context);
            GroupFunctions groupFunctions = new GroupFunctions(context);

            // Non-string values become an empty member list. Empty segments are dropped, so
            // "5;;jdoe" yields two members: "5" and "jdoe".
            string[] members = (propValue as string ?? string.Empty).Trim().Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);

            bool first = true;
            foreach (var member in members)
            {
                // Members are rejoined with ";" between them, with no leading or trailing
                // separator.
                if (!first)
                {
                    sb.Append(";");
                }

                // Determine if this is a user or group based on integer ID or partial string match (by vs d:)
                int id;
                // A purely numeric member is treated as an ID. It must exist as a user or, failing
                // that, as a group, otherwise an exception naming the ID is thrown. The ID is
                // written back unchanged.
                if (int.TryParse(member, out id))
                {
                    if ((userFunctions.GetUser(id, false).Count == 0) && (groupFunctions.GetGroup(id, false) == null))
                    {
                        throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_UserOrGroupWithIdNotFound, id));
                    }

                    sb.Append(member);
                }
                else
                {
                    // A name is tried as a user first and then as a group. Each attempt uses its
                    // own claim conversion, and the resolved numeric ID replaces the name.
                    var users = userFunctions.GetUser(GetSharePointFQN(member, false), false);
                    if (users.Count == 0)
                    {
                        Group grp = groupFunctions.GetGroup(GetSharePointFQN(member, true), false);
                        if (grp == null)
                        {
                            throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_UserOrGroupWithNameNotFound, member));
                        }

                        sb.Append(grp.Id);
                    }
                    else
                    {
                        sb.Append(users.First().Id);
                    }
                }

                first = false;
            }

            return sb.ToString();
        }

        private static string GetSharePointFQN(string propvalue, bool isGroup)
        {
            // Only names that contain ":" and are not already claims starting with "i:0" or "c:0"
            // are converted. All other names are passed through unchanged.
            if (propvalue.Contains(":") && !propvalue.StartsWith("i:0") && !propvalue.StartsWith("c:0"))
            {
                // Domain\Group get's converted to outbound claims using Trusted Identity Token Issuer
                // AD Groups K2K://AD:SharePoint Site Members convert to i:0e.t|AD Provider|S-1-1-00-0000000000-0000000000-000000000-00000000
                FQName nameParts = new FQName(propvalue);
                IIdentityService service = (IIdentityService)SharePointService.ServiceMarshalling.GetHostedService(typeof(IIdentityService));

                string spClaim = null;
                // Conversion also requires a label, an enabled identity of the requested kind, and
                // a label entry in the matching claim map.
                if (!string.IsNullOrEmpty(nameParts.Label))
                {
                    if (!isGroup && service.GetIdentityFromName(nameParts, IdentityType.User, null).Enabled)
                    {
                        // The label is matched ignoring case. No match gives the pair's default,
                        // whose Value is null. More than one match makes SingleOrDefault throw.
                        spClaim = SharePointService.SecurityManager.LabelToUserSPStsRstrMap().SingleOrDefault(m => m.Key.Equals(nameParts.Label, StringComparison.InvariantCultureIgnoreCase)).Value;
                    }
                    else if (isGroup && service.GetIdentityFromName(nameParts, IdentityType.Group, null).Enabled)
                    {
                        spClaim = SharePointService.SecurityManager.LabelToGroupSPStsRstrMap().SingleOrDefault(m => m.Key.Equals(nameParts.Label, StringComparison.InvariantCultureIgnoreCase)).Value;
                    }

                    // When a claim prefix is found, the value becomes "<claim>|<full name>".
                    // Otherwise the original value is returned unchanged.
                    if (spClaim != null)
                    {
                        propvalue = $"{spClaim}|{nameParts.FullName}";
                    }
                }
            }

            return propvalue;
        }

        private static RuntimeField GetNumberField(object propValue, Property prop, bool readOnly, bool hidden, string typeAsString)
        {
            // The input is parsed with the current culture, while the bounds below are parsed
            // invariantly. Text that does not parse throws FormatException.
            double parsedInput = Convert.ToDouble(propValue.ToString(), CultureInfo.CurrentCulture);
            // The range is enforced only when both bounds are set. Both ends are inclusive.
            if (prop.MetaData.ServiceProperties["MinimumValue"] != null && prop.MetaData.ServiceProperties["MaximumValue"] != null)
            {
                double minimumValue = Convert.ToDouble(prop.MetaData.ServiceProperties["MinimumValue"], CultureInfo.InvariantCulture);
                double maximumValue = Convert.ToDouble(prop.MetaData.ServiceProperties["MaximumValue"], CultureInfo.InvariantCulture);
                if (parsedInput < minimumValue || parsedInput > maximumValue)
                {
                    throw new Exception(Resources.error_NumericValueNotInExpectedRange);
                }
            }

            // The field value is the parsed double, not the original text.
            return new RuntimeField(
                prop.MetaData.DisplayName,
                prop.Name,
                typeAsString,
                readOnly,
                hidden,
                parsedInput,
                string.Empty);
        }

        /// <summary>
        /// Gets the delimited share point object properties.
        /// </summary>
        /// <param name="semiColonDelimitedString">String consisting of comma separated values of friendly display names (semi-colon delimited).</param>
        /// <returns>An array containing the spcific SharePoint object names which needs to be modified or updated.</returns>
        /// <exception cref="System.ArgumentNullException">String consisting of comma separated values. - is not as expected.</exception>
        public static string[] GetDelimitedSharePointObjectProperties(string semiColonDelimitedString)
        {
            if (string.IsNullOrEmpty(semiColonDelimitedString))
            {
                throw new ArgumentNullException(Properties.Resources.error_SpecifiedInputPropertyNullOrInvalid);
            }

            // Empty segments are dropped, so "Title;;Description" gives two names. Null or empty
            // input throws.
            return semiColonDelimitedString.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Get list of lambda expressions for each property in the names collection
        /// </summary>
        /// <param name="propertyNameCollection">Collection of property names</param>
        /// <returns>
        /// Collection of lambda expressions whose body returns the property value.
        /// </returns>
        public static System.Linq.Expressions.Expression<Func<List, object>>[] CreateListPropertyExpressionsFromPropertyNameCollection(string[] propertyNameCollection)
        {
            // Each name becomes a lambda "l => l.<name>" over a list. Value-type properties are
            // boxed so that every lambda fits Func<List, object>. A name that is not a property of
            // List makes Expression.Property throw ArgumentException.
            return propertyNameCollection
                    .Select(propertyName => new { propertyName, param = System.Linq.Expressions.Expression.Parameter(typeof(List), "l") })
                    .Select(f => new { f, body = System.Linq.Expressions.Expression.Property(f.param, f.propertyName) })
                    .Select(f => f.body.Type.IsValueType
                    ? System.Linq.Expressions.Expression.Lambda<Func<List, object>>(System.Linq.Expressions.Expression.Convert(f.body, typeof(object)), f.f.param)
                    : System.Linq.Expressions.Expression.Lambda<Func<List, object>>(f.body, f.f.param))
                    .ToArray();
        }

        /// <summary>
        /// Gets the dynamic parameter list identifier.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <returns>
        /// The list identifier defined from the dynamic input parameter.
        /// </returns>
        public static Guid GetDynamicParameterListId(IList<MethodParameter> parameters)
        {
            Guid listId = Guid.Empty;
            if (parameters == null)
            {
                return listId;
            }

            // A missing, cleared or unparsable list ID leaves Guid.Empty, because TryParse sets
            // its output to empty on failure.
            Guid.TryParse(GetMethodParameterValue(parameters, ParameterDefinitions.ListId.Name)?.Trim(), out listId);

            return listId;
        }

        /// <summary>
        /// Gets the dynamic parameter list identifier.
        /// </summary>
        /// <param name="operationContext">The operation context.</param>
        /// <param name="fallbackToServiceProperty">A value indicating whether or not the list ID should default to the value in the service properties.</param>
        /// <returns>
        /// The list identifier defined from the dynamic input parameter.
        /// </returns>
        public static Guid GetDynamicParameterListId(IOperationContext operationContext, bool fallbackToServiceProperty)
        {
            Guid listId = Guid.Empty;
            if (operationContext?.Parameters == null)
            {
                return listId;
            }

            string listIdString = GetMethodParameterValue(operationContext.Parameters, ParameterDefinitions.ListId.Name)?.Trim();
            if (!Guid.TryParse(listIdString, out listId) && fallbackToServiceProperty)
            {
                // The service-property list ID is used only as a fallback when the parameter does
                // not hold a valid GUID.
                string listIdServicePropertyValue = operationContext.ServiceAssemblyBase.GetServiceProperties().GetServicePropertyValue(PropertyDefinitions.ListId.Name);
                if (!string.IsNullOrEmpty(listIdServicePropertyValue))
                {
                    Guid.TryParse(listIdServicePropertyValue, out listId);
                }
            }

            return listId;
        }

        /// <summary>
        /// Gets the dynamic parameter site URL.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <returns>
        /// The site URL defined from the input parameters.
        /// </returns>
        public static string GetDynamicParameterSiteUrl(IList<MethodParameter> parameters)
        {
            // Returns null when the parameter is absent, cleared or whitespace.
            return GetMethodParameterValue(parameters, ParameterDefinitions.SiteUrl.Name)?.Trim();
        }

        /// <summary>
        /// Gets the site parent web server relative URL.
        /// </summary>
        /// <param name="siteServerRelativeUrl">The site server relative URL.</param>
        /// <returns>Parent server relative URL for sub web.</returns>
        public static string GetSiteParentWebServerRelativeUrl(string siteServerRelativeUrl)
        {
            // For example, "/sites/a/b" gives "/sites/a". A single segment such as "/sites", where
            // the only slash is at index 0, and a path with no slash both give "/".
            int indexOfParentSiteSegment = siteServerRelativeUrl.LastIndexOf("/", StringComparison.Ordinal);
            return indexOfParentSiteSegment > 0 ? siteServerRelativeUrl.Remove(indexOfParentSiteSegment) : "/";
        }

        /// <summary>
        /// Gets the version of the SharePoint environment the service is being invoked against.
        /// </summary>
        /// <param name="context">SharePoint context class.</param>
        /// <returns>A value indicating the SharePoint version.</returns>
        public static SharePointVersion GetSharePointVersion(Context context)
        {
            int majorVersion = GetSharePointMajorVersion(context);

            switch (majorVersion)
            {
                case 14:
                    return SharePointVersion.Version14;
                case 15:
                    // On major version 15, a web with UI version 4 runs in compatibility mode. The
                    // UIVersion value must already be loaded on the web.
                    int UIVersion = context.ClientContext.Web.UIVersion;
                    if (UIVersion == 4)
                    {
                        return SharePointVersion.Version15Compatibility;
                    }
                    else
                    {
                        return SharePointVersion.Version15;
                    }
                case 16:
                    return SharePointVersion.Version16;
                default:
                    return SharePointVersion.Unknown;
            }
        }

        /// <summary>
        /// Gets the major version of the SharePoint environment the service is being invoked against.
        /// </summary>
        /// <param name="context">The SharePoint context to use when retrieving the value.</param>
        /// <returns>A value indicating the SharePoint major version.</returns>
        private static int GetSharePointMajorVersion(Context context)
        {
            try
            {
                // Some versions of the SharePoint client SDK are broken and will throw PropertyOrFieldNotInitializedException
                // if we don't execute the query first. This is fine, and returns the correct value for the server version.
                return context.ClientContext.ServerVersion.Major;
            }
            catch (PropertyOrFieldNotInitializedException)
            {
                // Retried once after executing the query. A second failure is not caught.
                context.ClientContext.ExecuteQuery();
                return context.ClientContext.ServerVersion.Major;
            }
        }

        /// <summary>
        /// Builds the basic runtime field list from return properties.
        /// </summary>
        /// <param name="properties">The properties.</param>
        /// <returns>A collection of runtime fields.</returns>
        public static List<RuntimeField> BuildBasicRuntimeFieldListFromProperties(IList<Property> properties)
        {
            if (properties == null)
            {
                throw new ArgumentNullException(nameof(properties));
            }

            List<RuntimeField> runtimeFields = new List<RuntimeField>();
            foreach (Property property in properties)
            {
                // Prefixed "k2_int_" properties, null values and untyped properties are left out.
                if (!property.Name.ToLowerInvariant().StartsWith("k2_int_")
                        && property.Value != null && property.MetaData.ServiceProperties["typeasstring"] != null)
                {
                    RuntimeField runtimeField = null;

                    string propertyTypeAsString = ((object)property.MetaData.ServiceProperties["typeasstring"]).ToString();

                    // A calculated property without a result type is dropped. Otherwise it takes
                    // on that result type.
                    if (propertyTypeAsString.Equals("Calculated", StringComparison.OrdinalIgnoreCase))
                    {
                        if (property.MetaData.ServiceProperties["calculatedfieldtypeasstring"] != null)
                        {
                            string calculatedTypeAsString =
                                ((object)property.MetaData.ServiceProperties["calculatedfieldtypeasstring"]).ToString();
                            runtimeField = new RuntimeField(property.Name, property.Value)
                            {
                                TypeAsString = calculatedTypeAsString
                            };
                        }
                    }
                    else
                    {
                        runtimeField = new RuntimeField(property.Name, property.Value)
                        {
                            TypeAsString = propertyTypeAsString
                        };
                    }

                    if (runtimeField != null)
                    {
                        runtimeFields.Add(runtimeField);
                    }
                }
            }

            return runtimeFields;
        }

        /// <summary>
        /// Gets the schema XML attribute value.
        /// </summary>
        /// <param name="schemaXml">The schema XML.</param>
        /// <param name="attributeName">Name of the attribute.</param>
        /// <returns>String representation of requested attribute value.</returns>
        public static string GetSchemaXmlAttributeValue(string schemaXml, string attributeName)
        {
            // Throws on malformed XML. A missing attribute returns null.
            return System.Xml.Linq.XElement.Parse(schemaXml).Attribute(attributeName)?.Value;
        }

        /// <summary>
        /// Checks to see if the passed in CAML expression contains the Folder expression.
        /// </summary>
        /// <param name="methodFilter">CAML expression to parse.</param>
        /// <returns>Boolean designating whether or not the Folder expression is included.</returns>
        public static bool ContainsFolderExpression(string methodFilter)
        {
            // This is a plain, case-sensitive substring test for the Folder property expression.
            return !string.IsNullOrEmpty(methodFilter) && methodFilter.Contains("propertyexp name=\"Folder\"");
        }

        /// <summary>
        /// Gets the list item fields that support selection within a query.
        /// </summary>
        /// <param name="returns">The list of return properties.</param>
        /// <param name="deferredFieldsResult">Additional select fields required to resolve deferred props.</param>
        /// <param name="selectFieldsResult">The list of selctable fields.</param>
        public static void GetListItemSelectAndDeferredFields(IList<Property> returns, out List<RuntimeField> deferredFieldsResult, out List<RuntimeField> selectFieldsResult)
        {
            if (returns == null)
            {
                throw new ArgumentNullException(nameof(returns));
            }

            // Include some base fields
            var selectFields = new List<RuntimeField>();
            var deferredFields = new List<RuntimeField>();
            // These file-path fields and ContentTypeId are always selected, ahead of any return
            // property.
            RuntimeField leaf = new RuntimeField("FileLeafRef", null);
            leaf.EntityPropertyName = "FileLeafRef";
            selectFields.Add(leaf);

            RuntimeField fileRef = new RuntimeField("FileRef", null);
            fileRef.EntityPropertyName = "FileRef";
            selectFields.Add(fileRef);

            RuntimeField fileRefDir = new RuntimeField("FileDirRef", null);
            fileRefDir.EntityPropertyName = "FileDirRef";
            selectFields.Add(fileRefDir);

            // needed to link SmartObject methods together.
            RuntimeField contentTypeId = new RuntimeField("ContentTypeId", null);
            contentTypeId.EntityPropertyName = "ContentTypeId";
            selectFields.Add(contentTypeId);

            foreach (Property property in returns)
            {
                object servicedefinedObject = property.MetaData.ServiceProperties["servicedefined"];
                bool servicedefined;
                // A property is skipped only when "servicedefined" is present and parses. It is
                // skipped when it is service-defined or lacks a type or entity name. An absent or
                // unparsable flag falls through to the checks below.
                if (servicedefinedObject != null && bool.TryParse(servicedefinedObject.ToString(), out servicedefined)
                    && (property.MetaData.ServiceProperties["typeasstring"] == null
                        || property.MetaData.ServiceProperties["entitypropertyname"] == null
                        || servicedefined))
                {
                    continue;
                }

                var propertyName = property.Name;
                // Names that the REST endpoint cannot select are left out entirely.
                if (IsUnSelectableFieldForREST(propertyName))
                {
                    continue;
                }

                var propertyTypeAsString = property.MetaData.ServiceProperties["typeasstring"];
                if (propertyTypeAsString != null)
                {
                    string stringTypeAsString = propertyTypeAsString.ToString();
                    var entityPropertyNameObject = property.MetaData.ServiceProperties["entitypropertyname"];
                    if (entityPropertyNameObject != null)
                    {
                        var entityPropertayName = entityPropertyNameObject.ToString();
                        RuntimeField addedField = new RuntimeField(propertyName, property.Value);
                        // ContentTypeId is keyed by its property name, matching
                        // BuildRuntimeFieldFromReturnPropertyCollection.
                        if (propertyName.Equals("ContentTypeId", StringComparison.OrdinalIgnoreCase) && entityPropertayName != propertyName)
                        {
                            entityPropertayName = propertyName;
                        }

                        // deffered fields
                        if (IsDeferredField(stringTypeAsString, propertyName))
                        {
                            // The deferred list keeps the bare entity name, which is used to
                            // expand the related object.
                            RuntimeField deferredField = new RuntimeField(propertyName, property.Value) { EntityPropertyName = entityPropertayName };
                            deferredFields.Add(deferredField);
                            addedField.EntityPropertyName = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", entityPropertayName, GetDeferredFieldPrimaryPropertyName(stringTypeAsString, property));

                            // Non-ContentType deferred fields also select the related ID through a
                            // "<name>Id" field. For example, "Editor/Id" is selected as
                            // "EditorId".
                            if (!propertyName.Equals("ContentType", StringComparison.OrdinalIgnoreCase))
                            {

                                RuntimeField idField = new RuntimeField(propertyName + "Id", null) { EntityPropertyName = string.Format(CultureInfo.InvariantCulture, "{0}/{1}", entityPropertayName, "Id") };
                                selectFields.Add(idField);
                            }
                        }
                        else
                        {
                            addedField.EntityPropertyName = entityPropertayName;
                        }

                        selectFields.Add(addedField);
                    }
                }
            }

            selectFieldsResult = selectFields;
            deferredFieldsResult = deferredFields;
        }

        /// <summary>
        /// Gets the filter fields.
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        /// <param name="listServerRelativeUrl">List server relative URL.</param>
        /// <returns>Collection of runtime fields.</returns>
        public static List<RuntimeField> GetFilterFields(IList<Property> inputs, string listServerRelativeUrl = null)
        {
            if (inputs == null)
            {
                throw new ArgumentNullException(nameof(inputs));
            }

            List<RuntimeField> runtimeFields = new List<RuntimeField>();
            foreach (Property prop in inputs)
            {
                if (prop.Value != null)
                {
                    // InternalUse and servicedefined must parse as bool text when present,
                    // otherwise FormatException is thrown.
                    if (prop.MetaData.ServiceProperties["InternalUse"] == null || !bool.Parse(((object)prop.MetaData.ServiceProperties["InternalUse"]).ToString()))
                    {
                        if (prop.MetaData.ServiceProperties["servicedefined"] != null && bool.Parse(((object)prop.MetaData.ServiceProperties["servicedefined"]).ToString()))
                        {
                            var propName = prop.Name.ToUpper(CultureInfo.InvariantCulture);
                            // Among service-defined inputs, only these three are usable as REST
                            // filters. The match on the property name ignores case.
                            switch (propName)
                            {
                                case "LINKFILENAME":
                                case "CONTENTTYPEID":
                                case "FOLDER":
                                    var entityPropertyNameObject = prop.MetaData.ServiceProperties["entitypropertyname"];
                                    if (entityPropertyNameObject != null)
                                    {
                                        RuntimeField runTimeField = new RuntimeField(prop.Name, prop.Value)
                                        {
                                            EntityPropertyName = entityPropertyNameObject.ToString(),
                                            TypeAsString = ((object)prop.MetaData.ServiceProperties["typeasstring"]).ToString(),
                                            ParentListRelativeUrl = listServerRelativeUrl,
                                            DisplayName = prop.MetaData.DisplayName
                                        };
                                        runtimeFields.Add(runTimeField);
                                    }

                                    break;
                            }
                        }
                        else
                        {
                            // fields metadata associated with SmartObjects
                            // this if statement is needed to pick up the actual InternalName for which it derives from the SO.
                            var propName = prop.Name;
                            var propTypeAsString = ((object)prop.MetaData.ServiceProperties["typeasstring"])?.ToString();
                            var propEntityPropertyName = ((object)prop.MetaData.ServiceProperties["entitypropertyname"])?.ToString();
                            // Prefixed "k2_int_" properties bypass the filterability check. They
                            // are still kept only when they have a type.
                            if (propName.ToLowerInvariant().StartsWith("k2_int_") || (propEntityPropertyName != null && !IsUnFilterableFieldForREST(propEntityPropertyName, propTypeAsString)))
                            {
                                if (!string.IsNullOrEmpty(propTypeAsString))
                                {
                                    RuntimeField runTimeField = new RuntimeField(propName, prop.Value)
                                    {
                                        EntityPropertyName = propEntityPropertyName,
                                        TypeAsString = propTypeAsString,
                                        ParentListRelativeUrl = listServerRelativeUrl,
                                        DisplayName = prop.MetaData.DisplayName
                                    };

                                    if (prop.SoType == SoType.YesNo)
                                    {
                                        bool valueAsBoolean = ServiceObjectHelper.GetPropertyValue(prop.Name, inputs, false);
                                        // Yes/No values are sent as "1" or "0".
                                        runTimeField.Value = valueAsBoolean.ToString().Equals("true", StringComparison.OrdinalIgnoreCase) ? "1" : "0";
                                        runtimeFields.Add(runTimeField);
                                    }
                                    else
                                    {
                                        runtimeFields.Add(runTimeField);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return runtimeFields;
        }

        /// <summary>
        /// Determinnes if the combination of return and input properties are supported by SharePoint's REST API.
        /// </summary>
        /// <param name="returnProperties">The list of return properties on the target method.</param>
        /// <param name="inputProperties">The list of input properties.</param>
        /// <param name="majorVersion">The major version of the SharePoint environment.</param>
        /// <param name="pagingEnabled">Determines if paging has been enabled.</param>
        /// <returns>Boolean indicating whether or not REST is supported.</returns>
        public static bool IsRESTSupported(IList<Property> returnProperties, IList<Property> inputProperties, int majorVersion, bool pagingEnabled)
        {
            if (returnProperties == null)
            {
                throw new ArgumentNullException(nameof(returnProperties));
            }

            if (inputProperties == null)
            {
                throw new ArgumentNullException(nameof(inputProperties));
            }

            // Paging always forces the client object model path.
            if (pagingEnabled)
            {
                return false;
            }

            // Linked hyperlinks etc are only supported in 2013
            if (majorVersion <= 14)  /* SP2010 = 14 */
            {
                return false;
            }

            if (majorVersion > 15)  /* SP2019 or greater */
            {
                return false;
            }

            foreach (Property prop in inputProperties)
            {
                if (prop.MetaData.ServiceProperties["typeasstring"] != null)
                {
                    // Any URL, calculated or lookup input rules out REST.
                    switch (((object)prop.MetaData.ServiceProperties["typeasstring"]).ToString().ToUpper())
                    {
                        case "URL":
                        case "CALCULATED":
                            return false;

                        // The REST API currently cannot determine the object type associated with a request with only a GUID provided.
                        // Therefore, creation and updates with a SharePoint Web or List cannot be handled by the REST API.
                        // See: https://social.msdn.microsoft.com/Forums/sharepoint/en-US/828cdf2d-a8a8-4c85-b629-083fd776a0cd/possible-bug-getting-specific-webs-using-sharepoint-rest-but-getting-all-webs-works?forum=sharepointgeneraldevelopment
                        // and https://social.msdn.microsoft.com/Forums/sharepoint/en-US/aac07af6-e36a-421a-b2eb-0213c0347605/cannot-update-list-item-due-to-complex-type-sharepointmodelstaskcalendarentity-cannot-be-deserialized?forum=sharepointdevelopment
                        case "LOOKUP":
                        case "LOOKUPMULTI":
                            return false;
                    }
                }
            }

            // We are currently assuming the REST API implicitly handles the following item types.
            // - Document Set
            // - File
            // - Folder
            // - List Item
            foreach (Property prop in returnProperties)
            {
                if (prop.MetaData.ServiceProperties["typeasstring"] != null
                    && prop.MetaData.ServiceProperties["entitypropertyname"] != null)
                {
                    string propName = prop.Name;
                    string propTypeAsString = ((object)prop.MetaData.ServiceProperties["typeasstring"]).ToString();

                    // Note: Hashtags are a "key benefit of managed metadata (Taxonomy) fields",
                    // yet they are not supported in REST API queries and have no entity property name specified.
                    // The exclusion of hashtags may break existing integrations that use hashtags to query across lists.
                    if ((propTypeAsString.Equals("TaxonomyFieldType", StringComparison.OrdinalIgnoreCase)
                           || propTypeAsString.Equals("TaxonomyFieldTypeMulti", StringComparison.OrdinalIgnoreCase))
                            && !propName.Equals("hashtags", StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }

                    if (propTypeAsString.Equals("Lookup", StringComparison.OrdinalIgnoreCase))
                    {
                        return false;
                    }

                    // Every return property that reaches this point must have "readonly" as a
                    // boxed bool.
                    bool readOnly = (bool)prop.MetaData.ServiceProperties["readonly"];
                    if (propTypeAsString.Equals("LookupMulti", StringComparison.OrdinalIgnoreCase) ||
                        propTypeAsString.Equals("UserMulti", StringComparison.OrdinalIgnoreCase) ||
                        (prop.MetaData.DisplayName.Contains(":") & readOnly))
                    {
                        return false;
                    }

                    if (propTypeAsString.Equals("User", StringComparison.OrdinalIgnoreCase))
                    {
                        // If MyEditor is defined in the list schema as current user, then reading these is not supported in REST API.
                        if (((object)prop.MetaData.ServiceProperties["entitypropertyname"]).ToString()
                                .Equals("MyEditor", StringComparison.OrdinalIgnoreCase))
                        {
                            return false;
                        }

                        // REST does not support anonymous un related user like Team Site -> Picture Library and Team Site -> Contract Library fields
                        if (prop.MetaData.ServiceProperties["LookupField"] == null)
                        {
                            return false;
                        }

                        // SP REST does not support reading lookup fields that do not exist. This means ImnName, Taxonomy for example
                        // Some User fields in SharePoint have a target of PictureOnlyImageIndicator and PictureOnlyTimeLastModified or ContentType. Both do not exist and cannot be selected with REST.
                        // It also does not support reading taxonomy lookup fields or "Yes/No" fields. Yet these don't exist on user fields in list - these exist on the site (yet?)
                        if (((object)prop.MetaData.ServiceProperties["LookupField"]).ToString().Equals("ImnName")
                        || ((object)prop.MetaData.ServiceProperties["LookupField"]).ToString().ToUpper().Contains("PICTURE")
                        || ((object)prop.MetaData.ServiceProperties["LookupField"]).ToString().ToUpper().Contains("CONTENTTYPE"))
                        {
                            prop.MetaData.ServiceProperties["LookupField"] = "Title";
                        }
                    }

                    // Target To has no target specified, mode is Lookup, and if present will break select when using REST
                    if (StringComparer.OrdinalIgnoreCase.Equals(propTypeAsString, "TargetTo"))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Determines if the given field name is an attachment as it cannot be selected.
        /// </summary>
        /// <param name="fieldInternalName">Name of the field's internal reference.</param>
        /// <returns>A boolean indicating whether or not the field is a valid selectable field</returns>
        public static bool IsUnSelectableFieldForREST(string fieldInternalName)
        {
            if (string.IsNullOrEmpty(fieldInternalName))
            {
                throw new ArgumentNullException(nameof(fieldInternalName));
            }

            // Columns whose internal name contains this encoded "linked to item" title cannot be
            // selected.
            if (fieldInternalName.ToUpper(CultureInfo.InvariantCulture).Contains("TITLE_X0020__X0028_LINKED_X0020_TO_X0020_ITEM_X0029_"))
            {
                return true;
            }

            string upperFullName = fieldInternalName.ToUpper(CultureInfo.InvariantCulture);
            switch (upperFullName)
            {
                case "FOLDERCHILDCOUNT":
                case "ITEMCHILDCOUNT":
                case "APPEDITOR":
                case "APPAUTHOR":
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Determines if the given field name is unfilterable.
        /// </summary>
        /// <param name="entityPropertyName">Name of the field's entity property.</param>
        /// <param name="typeAsString">The field's type.</param>
        /// <returns>A boolean indicating whether or not the field is filterable</returns>
        public static bool IsUnFilterableFieldForREST(string entityPropertyName, string typeAsString)
        {
            if (string.IsNullOrEmpty(typeAsString))
            {
                throw new ArgumentNullException(nameof(typeAsString));
            }

            if (string.IsNullOrEmpty(entityPropertyName))
            {
                throw new ArgumentNullException(nameof(entityPropertyName));
            }

            string typeAsStringUpper = typeAsString.ToUpper(CultureInfo.InvariantCulture);
            switch (typeAsStringUpper)
            {
                case "NOTE":
                case "USERMULTI":
                case "LOOKUPMULTI":
                // Any type listed here, matched ignoring case, cannot be filtered.
                case "TAXONOMY":
                case "TAXONOMYMULTI":
                    return true;
            }

            string entityPropertyNameUpperCase = entityPropertyName.ToUpper(CultureInfo.InvariantCulture);
            switch (entityPropertyNameUpperCase)
            {
                // The document ID URL field is never filterable, whatever its type.
                case "ODATA__DLC_DOCIDURL":
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Determine if property is SharePoint 2013 deferred field type.
        /// </summary>
        /// <param name="typeAsString">The type as string.</param>
        /// <param name="internalName">The internal name.</param>
        /// <returns>Boolean value</returns>
        public static bool IsDeferredField(string typeAsString, string internalName)
        {
            if (string.IsNullOrEmpty(typeAsString))
            {
                throw new ArgumentNullException(nameof(typeAsString));
            }

            if (string.IsNullOrEmpty(internalName))
            {
                throw new ArgumentNullException(nameof(internalName));
            }

            // Lookup and user types, plus the ContentType field, are expanded, except
            // "_CheckinComment". Type and name matches here are case-sensitive.
            if (typeAsString.Equals("Lookup") || typeAsString.Equals("LookupMulti") || typeAsString.Equals("User") || typeAsString.Equals("UserMulti") || internalName.Equals("ContentType"))
            {
                if (!internalName.Equals("_CheckinComment"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Parses the runtime fields from a multi REST result.
        /// This approach is not optimized as the select property can take multiple columns of a purticular lookup
        /// meaning that there may be multiple fields relating back to the same lookup column.
        /// </summary>
        /// <param name="restResult">The result of the rest query.</param>
        /// <param name="listServerRelativeUrl">List server relative URL.</param>
        /// <param name="returns">The return properties.</param>
        /// <returns>
        /// A collection of runtime fields.
        /// </returns>
        public static List<List<RuntimeField>> ParseRuntimeFieldsFromMultiRESTResult(List<Dictionary<string, object>> restResult, string listServerRelativeUrl, IList<Property> returns)
        {
            if (restResult == null)
            {
                throw new ArgumentNullException(nameof(restResult));
            }

            // For each REST item, the "__metadata" entry is skipped. The remaining keys are
            // matched against the return properties. A key with no matching property is still
            // kept, using the key itself as its name and entity property name.
            return restResult.Select(item => item.Where(restField => !restField.Key.Equals("__metadata", StringComparison.OrdinalIgnoreCase)).Select(restField =>
            {
                RuntimeField runtimeField = BuildRuntimeFieldFromReturnPropertyCollection(returns, restField.Key, restField.Value, listServerRelativeUrl);
                if (runtimeField == null)
                {
                    runtimeField = new RuntimeField(restField.Key, restField.Value);
                    runtimeField.EntityPropertyName = restField.Key;
                }

                return runtimeField;
            }).ToList()).ToList();
        }

        /// <summary>
        /// Parses the lookup single or multi value field.
        /// </summary>
        /// <param name="jObject">The result of the rest query.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="displayName">Display name of the property.</param>
        /// <param name="entityPropertyName">Name of the entity property.</param>
        /// <param name="typeAsString">Type of the field as a string.</param>
        /// <param name="listServerRelativeUrl">List server relative URL.</param>
        /// <returns>
        /// A collection of runtime fields.
        /// </returns>
        public static RuntimeField ParseLookupSingleOrMultiValueField(JObject jObject, string propertyName, string displayName, string entityPropertyName, string typeAsString, string listServerRelativeUrl)
        {
            if (string.IsNullOrEmpty(typeAsString))
            {
                throw new ArgumentNullException(nameof(typeAsString));
            }

            if (jObject == null)
            {
                throw new ArgumentNullException(nameof(jObject));
            }

            if (typeAsString.Equals("multichoice", StringComparison.OrdinalIgnoreCase))
            {
                // CALRELIO Fix for Multichoice
                if (jObject["results"] is JArray resultsArray)
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (JToken value in resultsArray)
                    {
                        if (!string.IsNullOrEmpty(value?.ToString()) && value.ToString().Contains(";"))
                        {
                            // A semicolon inside a choice value is replaced with a fixed token
                            // before joining. Otherwise the ";" separator between choices would
                            // split that value in two.
                            var encodedValue = value.ToString().Replace(";", "Ow==");
                            sb.Append($"{encodedValue};");
                        }
                        else
                        {
                            // Values with no semicolon, including empty or null tokens, are
                            // appended as they stand, each followed by the separator.
                            sb.Append(string.Format(CultureInfo.InvariantCulture, "{0};", value));
                        }
                    }

                    if (sb.Length > 0)
                    {
                        // Drops the trailing separator, so the choices A and B become "A;B". An
                        // empty results array gives an empty string.
                        sb.Remove(sb.Length - 1, 1);
                    }

                    return new RuntimeField(propertyName, sb.ToString())
                    {
                        EntityPropertyName = entityPropertyName,
                        ParentListRelativeUrl = listServerRelativeUrl,
                        TypeAsString = typeAsString,
                        DisplayName = displayName
                    };
                }
            }

            // CALRELIO Fix for popular articles parsing - this would be the case if the result comes back as a complex object
            if (jObject.Children().Count() > 1)
            {
                RuntimeField runtimeField = new RuntimeField(propertyName, null)
                {
                    EntityPropertyName = entityPropertyName,
                    ParentListRelativeUrl = listServerRelativeUrl,
                    TypeAsString = typeAsString,
                    DisplayName = displayName,
                    AssociatedRuntimeFields = new List<RuntimeField>(),
                };

                var value = (Dictionary<string, object>)jObject.ToObject(typeof(Dictionary<string, object>));
                runtimeField.AssociatedRuntimeFields.AddRange(RuntimeHelper.BuildRuntimeFieldsFromJObject(value, typeAsString, propertyName, entityPropertyName, listServerRelativeUrl));
                return runtimeField;
            }

            // CALRELIO Fix for multi value lookup fields
            if (jObject.Children().Children().Any())
            {
                var genericValue = SourceCode.SharePoint15.Client.Shared.REST.JObjectHelper.ParseMultiLevelJSONResult(jObject, "results");
                if (genericValue != null)
                {
                    RuntimeField runtimeField = new RuntimeField(propertyName, null)
                    {
                        EntityPropertyName = entityPropertyName,
                        ParentListRelativeUrl = listServerRelativeUrl,
                        TypeAsString = typeAsString,
                        DisplayName = displayName,
                        AssociatedRuntimeFields = new List<RuntimeField>()
                    };

                    foreach (var item in genericValue)
                    {
                        RuntimeField associatedRuntimeField = new RuntimeField(propertyName, null)
                        {
                            EntityPropertyName = entityPropertyName,
                            ParentListRelativeUrl = listServerRelativeUrl,
                            DisplayName = displayName,
                            TypeAsString = typeAsString,
                            AssociatedRuntimeFields = new List<RuntimeField>(),
                        };

                        foreach (var restField in item)
                        {
                            // OData metadata entries are not field values and are left out of the
                            // associated fields.
                            if (!restField.Key.Equals("__metadata", StringComparison.OrdinalIgnoreCase))
                            {
                                var value = new Dictionary<string, object>() { { restField.Key, restField.Value } };
                                associatedRuntimeField.AssociatedRuntimeFields.AddRange(RuntimeHelper.BuildRuntimeFieldsFromJObject(value, typeAsString, propertyName, entityPropertyName, listServerRelativeUrl));
                            }
                        }

                        runtimeField.AssociatedRuntimeFields.Add(associatedRuntimeField);
                    }

                    return runtimeField;
                }
            }

            // Anything else, such as a single scalar child, yields a field with a null value that
            // carries only its descriptive metadata.
            return new RuntimeField(propertyName, null)
            {
                EntityPropertyName = entityPropertyName,
                ParentListRelativeUrl = listServerRelativeUrl,
                DisplayName = displayName,
                TypeAsString = typeAsString
            };
        }

        /// <summary>
        /// Builds the runtime fields from an R.E.S.T JObject.
        /// </summary>
        /// <param name="jObject">The R.E.S.T JObject.</param>
        /// <param name="typeAsString">Type of the field as a string.</param>
        /// <param name="internalName">Name of the runtime field.</param>
        /// <param name="entityPropertyName">Name of the entity property.</param>
        /// <param name="listServerRelativeUrl">List server relative URL.</param>
        /// <returns>
        /// A collection of runtime fields.
        /// </returns>
        public static List<RuntimeField> BuildRuntimeFieldsFromJObject(Dictionary<string, object> jObject, string typeAsString, string internalName, string entityPropertyName, string listServerRelativeUrl)
        {
            if (jObject == null)
            {
                throw new ArgumentNullException(nameof(jObject));
            }

            // Every entry except "__metadata" becomes a field whose entity and display names are
            // both the JSON key. Data is set to "Extended" to mark these as sub-fields of an
            // expanded value.
            return jObject.Where(jObjectEntry => !jObjectEntry.Key.Equals("__metadata", StringComparison.OrdinalIgnoreCase)).Select(jObjectEntry => new RuntimeField(jObjectEntry.Key, jObjectEntry.Value)
            {
                TypeAsString = typeAsString,
                EntityPropertyName = jObjectEntry.Key,
                DisplayName = jObjectEntry.Key,
                ParentListRelativeUrl = listServerRelativeUrl,
                Data = "Extended"
            }).ToList();
        }

        /// <summary>
        /// Gets the runtime field by entity property name.
        /// </summary>
        /// <param name="runtimeFields">The runtime fields.</param>
        /// <param name="entityPropertyName">Name of the entity property.</param>
        /// <returns>
        /// Runtime field object.
        /// </returns>
        public static RuntimeField GetRuntimeFieldByEntityPropertyName(List<RuntimeField> runtimeFields, string entityPropertyName)
        {
            if (runtimeFields == null)
            {
                throw new ArgumentNullException(nameof(runtimeFields));
            }

            if (string.IsNullOrEmpty(entityPropertyName))
            {
                throw new ArgumentNullException(nameof(entityPropertyName));
            }

            // Returns the first field whose entity name matches ignoring case. Fields with no
            // entity name are skipped, and null is returned when nothing matches.
            return runtimeFields.FirstOrDefault(runtimeField => runtimeField.EntityPropertyName != null && runtimeField.EntityPropertyName.Equals(entityPropertyName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Builds the runtime field from returned property collection.
        /// </summary>
        /// <param name="returnProperties">The return properties.</param>
        /// <param name="restFieldEntityPropertyName">Name of the REST field entity property.</param>
        /// <param name="restFieldValue">The REST field value.</param>
        /// <param name="listServerRelativeUrl">List server relative URL.</param>
        /// <returns>
        /// Runtime field object.
        /// </returns>
        public static RuntimeField BuildRuntimeFieldFromReturnPropertyCollection(IList<Property> returnProperties, string restFieldEntityPropertyName, object restFieldValue, string listServerRelativeUrl)
        {
            if (returnProperties == null)
            {
                throw new ArgumentNullException(nameof(returnProperties));
            }

            // The first return property whose entity property name matches (ignoring case) wins.
            // Null is returned when none match.
            foreach (Property property in returnProperties)
            {
                var entityPropertyNameObject = property.MetaData.ServiceProperties["entitypropertyname"];
                if (entityPropertyNameObject != null)
                {
                    // Fix for ContentTypeId
                    string entityPropertyName = ((object)entityPropertyNameObject).ToString();
                    // ContentTypeId is always keyed by its property name rather than by its stored
                    // entity property name. GetListItemSelectAndDeferredFields applies the same
                    // rule, so selected keys and parsed keys line up.
                    if (property.Name.Equals("ContentTypeId", StringComparison.OrdinalIgnoreCase) && entityPropertyName != property.Name)
                    {
                        entityPropertyName = property.Name;
                    }

                    string propertyTypeAsString = ((object)property.MetaData.ServiceProperties["typeasstring"]).ToString();
                    if (entityPropertyName.Equals(restFieldEntityPropertyName, StringComparison.OrdinalIgnoreCase))
                    {
                        // A JObject value comes from an expanded (deferred) field and needs
                        // structural parsing. Plain values are wrapped directly.
                        JObject jObject = restFieldValue as JObject;
                        if (jObject != null)
                        {
                            return ParseLookupSingleOrMultiValueField(jObject, property.Name, property.MetaData.DisplayName, entityPropertyName, propertyTypeAsString, listServerRelativeUrl);
                        }
                        else
                        {
                            RuntimeField runtimeField;

                            // A calculated field reports the type of its computed result, so
                            // downstream conversion sees the real data type. This reads
                            // "calculatedfieldtypeasstring", which must be present for calculated
                            // properties.
                            if (propertyTypeAsString.Equals("Calculated", StringComparison.OrdinalIgnoreCase))
                            {
                                string calculatedTypeAsString = ((object)property.MetaData.ServiceProperties["calculatedfieldtypeasstring"]).ToString();
                                runtimeField = new RuntimeField(property.Name, restFieldValue)
                                    {
                                        EntityPropertyName = entityPropertyName,
                                        DisplayName = property.MetaData.DisplayName,
                                        ParentListRelativeUrl = listServerRelativeUrl,
                                        TypeAsString = calculatedTypeAsString
                                    };
                            }
                            else
                            {
                                runtimeField = new RuntimeField(property.Name, restFieldValue)
                                    {
                                        EntityPropertyName = entityPropertyName,
                                        DisplayName = property.MetaData.DisplayName,
                                        ParentListRelativeUrl = listServerRelativeUrl,
                                        TypeAsString = propertyTypeAsString
                                    };
                            }

                            return runtimeField;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the name of the deferred field primary property.
        /// </summary>
        /// <param name="typeAsString">The type as string.</param>
        /// <param name="property">The property.</param>
        /// <returns>String value of property name.</returns>
        public static string GetDeferredFieldPrimaryPropertyName(string typeAsString, Property property)
        {
            if (string.IsNullOrEmpty(typeAsString))
            {
                throw new ArgumentNullException(nameof(typeAsString));
            }

            string upper = typeAsString.ToUpper(CultureInfo.InvariantCulture);
            switch (upper)
            {
                // These are the property names selected on the expanded object. Lookups default to
                // "Title" when no target is set.
                case "COMPUTED":
                case "CONTENTTYPE":
                    return "Name";
                case "URL":
                    return "Url";
                case "LOOKUP":
                    return property.MetaData.ServiceProperties["LookupField"] == null ? "Title" : ((object)property.MetaData.ServiceProperties["LookupField"]).ToString();
                case "USER":
                    if (property.MetaData.ServiceProperties["LookupField"] == null)
                    {
                        return "Title";
                    }

                    string lookupField = ((object)property.MetaData.ServiceProperties["LookupField"]).ToString();
                    // Picture, content type and ImnName targets cannot be selected, so "Title" is
                    // used instead.
                    if (lookupField.ToUpper().Contains("PICTURE") || lookupField.ToUpper().Contains("CONTENTTYPE") || lookupField.Equals("ImnName", StringComparison.OrdinalIgnoreCase))
                    {
                        lookupField = "Title";
                    }

                    return lookupField;
                default:
                    return "Title";
            }
        }

        /// <summary>
        /// Gets the name of the deferred field data property.
        /// </summary>
        /// <param name="typeAsString">The type as string.</param>
        /// <returns>String value of property name.</returns>
        public static string GetDeferredFieldDataPropertyName(string typeAsString)
        {
            if (string.IsNullOrEmpty(typeAsString))
            {
                throw new ArgumentNullException(nameof(typeAsString));
            }

            string upper = typeAsString.ToUpper(CultureInfo.InvariantCulture);
            switch (upper)
            {
                // URL fields read their data from "Description". All other types use "Id".
                case "URL":
                    return "Description";
                default:
                    return "Id";
            }
        }

        /// <summary>
        /// Translates the string value of the ID into a standard content type name.
        /// This is used when attempting to use content type Id fields to create list items.
        /// Per https://msdn.microsoft.com/en-au/library/office/dn500526.aspx, the service requires the string value
        /// of the id being given. This method effectively translates the string value into the friendly name of the content type.
        /// </summary>
        /// <param name="stringId">The string representation of the ID.</param>
        /// <returns>The friendly name for the content type.</returns>
        public static string GetContentTypeNameFromStringId(string stringId)
        {
            // Keys are content type ID prefixes and values are friendly names. Only the prefix is
            // compared, so a child content type ID that begins with a listed key resolves to that
            // key's name.
            var contentTypes = new Dictionary<string, string>()
            {
               {"0x010802", "Administrative Task"},
               {"0x0104", "Announcement"},
               {"0x010100C568DB52D9D0A14D9B2FDCC96666E9F2007948130EC3DB064584E219954237AF3900242457EFB8B24247815D688C526CD44D", "Article Page"},
               {"0x0101009148F5A04DDD49CBA7127AADA5FB792B006973ACD696DC4858A76371B2FB2F439A", "Audio"},
               {"0x010109", "Basic Page"},
               {"0x010019ACC57FBA4146AFA4C822E719824BED", "Category"},
               {"0x01000F389E14C9CE4CE486270B9D4713A5D6", "Circulation"},
               {"0x0111", "Comment"},
               {"0x00A7470EADF4194E2E9ED1031B61DA0884", "Common Indicator Columns"},
               {"0x010027FC2137D8DE4B00A40E14346D070D5201", "Community Member"},
               {"0x0106", "Contact"},
               {"0x010100C5033D6CFB8447359FB795C8A73A2B19", "Design File"},
               {"0x012002", "Discussion"},
               {"0x0101002039C03B61C64EC4A04F5361F3851066", "Display Template"},
               {"0x0101002039C03B61C64EC4A04F5361F385106605", "Display Template Code"},
               {"0x0101", "Document"},
               {"0x0120D5", "Document Collection Folder"},
               {"0x0120D520", "Document Set"},
               {"0x010C", "Domain Group"},
               {"0x01010B", "Dublic Core Columns"},
               {"0x0116", "East Asia Contact"},
               {"0x010100C568DB52D9D0A14D9B2FDCC96666E9F2007948130EC3DB064584E219954237AF39004C1F8B46085B4D22B1CDC3DE08CFFB9C", "Enterprise Wiki Page"},
               {"0x0102", "Event"},
               {"0x00A7470EADF4194E2E9ED1031B61DA088403", "Excel bases Status Indicator"},
               {"0x00A7470EADF4194E2E9ED1031B61DA088401", "Fixed value status based indicator"},
               {"0x0120", "Folder"},
               {"0x010101", "Form"},
               {"0x0120008DA1DFDB55E84aa7BE833756C834A9AD", "Help Category"},
               {"0x01200096501358E9504b1a98FE7E8AC436060F", "Help Collection"},
               {"0x0100F95DB3A97E8046B58C6A54FB31F2BD46", "Health Analyser Report"},
               {"0x01003A8AA7A4F53046158C5ABD98036A01D5", "Health Analyser Rule Definition"},
               {"0x01009BE2AB5291BF4C1A986910BD278E4F18", "Holiday"},
               {"0x0101009148F5A04DDD49CBA7127AADA5FB792B00AADE34325A8B49CDA8BB4DB53328F214", "Image"},
               {"0x010100F8EF98760CBA4A94994F13BA881038FA", "Infopath Form Template"},
               {"0x0103", "Issue"},
               {"0x01", "Item"},
               {"0x0101002039C03B61C64EC4A04F5361F3851068", "Javascript Display Template"},
               {"0x0105", "Link"},
               {"0x01010A", "Link To Document"},
               {"0x010100734778F2B7DF462491FC91844AE431CF", "List View Style"},
               {"0x010105", "Master Page"},
               {"0x010106", "Master Page Preview"},
               {"0x0107", "Message"},
               {"0x010018F21907ED4E401CB4F14422ABC65304", "New Word"},
               {"0x010100629D00608F814DD6AC8A86903AEE72AA", "New Data Connection File"},
               {"0x01007CE30DD1206047728BAFD1C39A850120", "Official Notice"},
               {"0x01002DDC53CB1D5F4520BE0568558051291F06", "PerformancePoint Dashboard"},
               {"0x01002DDC53CB1D5F4520BE0568558051291F05", "PerformancePoint Filter"},
               {"0x01002DDC53CB1D5F4520BE0568558051291F03", "PerformancePoint Indicator"},
               {"0x01002DDC53CB1D5F4520BE0568558051291F01", "PerformancePoint KPI"},
               {"0x01002DDC53CB1D5F4520BE0568558051291F04", "PerformancePoint Report"},
               {"0x01002DDC53CB1D5F4520BE0568558051291F02", "PerformancePoint ScoreCard"},
               {"0x010A", "Person"},
               {"0x0100807FBAC5EB8A4653B8D24775195B5463", "Phone Call Memo"},
               {"0x010102", "Picture"},
               {"0x0110", "Post"},
               {"0x010085EC78BE64F9478AAE3ED069093B9963", "Project Policy"},
               {"0x010100C568DB52D9D0A14D9B2FDCC96666E9F2007948130EC3DB064584E219954237AF39004C1F8B46085B4D22B1CDC3DE08CFFB9C0055EF50AAFF2E4BADA437E4BAE09A30F8", "Project Page"},
               {"0x010100C568DB52D9D0A14D9B2FDCC96666E9F2007948130EC3DB064584E219954237AF3900FD0E870BA06948879DBD5F9813CD8799", "Redirect Page"},
               {"0x01010058DDEB47312E4967BFC1576B96E8C3D4", "Report"},
               {"0x010100D8704AF8ED734F4088724751E0F2727D", "Report Builder Model"},
               {"0x0101007DFDDF56F8A9492DAA9366B83A95B3A0", "Report Data Source"},
               {"0x0102004F51EFDEA49C49668EF9C6744C8CF87D", "Reservations"},
               {"0x01004C9F4486FBF54864A7B0A33D02AD19B1", "Resource"},
               {"0x0100CA13F2F8D61541B180952DFB25E3E8E4", "Resource Group"},
               {"0x0101009148F5A04DDD49CBA7127AADA5FB792B", "Rich Media Asset"},
               {"0x012001", "RootOfList"},
               {"0x0100DC2417D125A4489CA59DCC70E3F152B2", "Rule"},
               {"0x0102007DBDC1392EAF4EBBBF99E41D8922B264", "Schedule"},
               {"0x01020072BB2A38F0DB49C3A96CF4FA85529956", "Schedule and Reservations"},
               {"0x00A7470EADF4194E2E9ED1031B61DA088402", "SharePoint List based Status indicator"},
               {"0x01080100C9C9515DE4E24001905074F980F93160", "SharePoint Server Workflow Task (Hidden)"},
               {"0x010B", "SharePoint Group"},
               {"0x010027FC2137D8DE4B00A40E14346D070D52", "Site Membership"},
               {"0x00A7470EADF4194E2E9ED1031B61DA088404", "SQL Server Analysis Services based Status Indicator"},
               {"0x012004", "Summary Task"},
               {"0x0108", "Task"},
               {"0x0100C30DDA8EDB2E434EA22D793D9EE42058", "TimeCard"},
               {"0x010100B4CBD48E029A4AD8B62CB0E41868F2B0", "Universal Data Connection File"},
               {"0x010104", "Unknown Document Type"},
               {"0x010107", "User Workflow Document"},
               {"0x0100FBEEE6F0C500489B99CDA6BB16C398F7", "Users"},
               {"0x0120D520A808", "Video"},
               {"0x0101009148F5A04DDD49CBA7127AADA5FB792B00291D173ECE694D56B19D111489C4369D", "Video Rendition"},
               {"0x01010901", "Web Part Page"},
               {"0x010100A2E3C117A0C5482FAEE3D57C48CB042F", "Web Part Page with Status List"},
               {"0x010108", "Wiki Page"},
               {"0x0109", "Workflow History"},
               {"0x010801", "Workflow (Hidden)"},
               {"0x0108003365C4474CAE8C42BCE396314E88E51F", "Workflow Task (SharePoint 2013) (Hidden)"},
               {"0x01002A2479FF33DD4BC3B1533A012B653717", "WorkflowServiceDefinition"},
               {"0x0100AA27A923036E459D9EF0D18BBD0B9587", "WorkflowServiceSubscription"},
            };

            // The string value starts with the appropriate value - the rest of the string is ignored.
            foreach (KeyValuePair<string, string> contentType in contentTypes.OrderByDescending(ct => ct.Key.Length))
            {
                // Returns the content type name for the longest key that is a prefix of the given
                // ID. The comparison is case-sensitive and culture-sensitive.
                // An ID that matches no key returns null.
                if (stringId.StartsWith(contentType.Key))
                {
                    return contentType.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns method parameter value in trimmed string form, or null if provided collection is null or parameter is not found.
        /// </summary>
        /// <param name="parameters">Collection of method parameters to search.</param>
        /// <param name="parameterName">Name of method parameter to search for.</param>
        /// <returns>String value of method parameter, trimmed or null if not found.</returns>
        internal static string GetMethodParameterValue(IList<MethodParameter> parameters, string parameterName)
        {
            if (parameters == null || string.IsNullOrWhiteSpace(parameterName))
            {
                return null;
            }

            // Names are matched exactly and are case-sensitive. Parameters with blank names are
            // ignored.
            var methodParameter = parameters?.FirstOrDefault(p => !string.IsNullOrWhiteSpace(p.Name) && p.Name.Equals(parameterName));
            var methodParameterValue = methodParameter?.Value?.ToString();
            // A cleared parameter, or one whose value is null or whitespace, gives null. The
            // returned value is not trimmed here, and callers trim it.
            return !methodParameter?.IsClear == true && !string.IsNullOrWhiteSpace(methodParameterValue)
                ? methodParameterValue
                : null;
        }
    }
}
