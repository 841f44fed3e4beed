/*
 * Turns SmartObject property lists and SharePoint field lists into query inputs.
 * FilterOnProperties picks fields by type, title or internal name, and
 * GetQueryFieldsFromSearchProperties converts filled-in input properties into AND-joined query
 * fields. GetQuickLaunchOptions reads the OnQuickLaunch input. GetListItemSelectAndDeferredFields
 * splits return properties into the fields to select for a list item and the deferred fields that
 * need expansion. Property metadata comes from the ServiceProperties bag under keys such as
 * "typeasstring" and "entitypropertyname".
 */
#region using directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using Microsoft.SharePoint.Client;

#endregion

namespace SourceCode.SmartObjects.Services.SharePoint.Extensions.System.GenericsExtensions
{
    public static class EnumerableOfISmoSPFieldExtensions
    {
        /// <summary>
        /// Criteria are tried in a fixed order of precedence, and only the first combination that
        /// applies is used, all compared case-insensitively: type with title, type with internal
        /// name, type alone, internal name, then title. Example: internalName "Title" and title
        /// "Name" with no type filters on internal name only and ignores the title. With no
        /// criteria the whole input comes back as a new list.
        /// </summary>
        public static IList<IK2Field> FilterOnProperties(this IEnumerable<IK2Field> fields, string internalName,
            string title, string typeAsString)
        {
            var foundfields = new List<IK2Field>();
            // Materialized once so the input sequence is enumerated a single time.
            List<IK2Field> listToSearch = fields.ToList();

            if (!string.IsNullOrEmpty(typeAsString) && !string.IsNullOrEmpty(title))
            {
                foundfields.AddRange(listToSearch.Where(f =>
                    f.GetProperty<string>(SharePointField.TypeAsString).Equals(typeAsString,
                        StringComparison.OrdinalIgnoreCase)
                    &&
                    f.GetProperty<string>(SharePointField.Title).Equals(title,
                        StringComparison.OrdinalIgnoreCase)));
                return foundfields;
            }

            if (!string.IsNullOrEmpty(typeAsString) && !string.IsNullOrEmpty(internalName))
            {
                foundfields.AddRange(listToSearch.Where(f =>
                    f.GetProperty<string>(SharePointField.TypeAsString).Equals(typeAsString,
                        StringComparison.OrdinalIgnoreCase)
                    &&
                    f.GetProperty<string>(SharePointField.InternalName).Equals(internalName,
                        StringComparison.OrdinalIgnoreCase)));
                return foundfields;
            }

            if (!string.IsNullOrEmpty(typeAsString))
            {
                foundfields.AddRange(listToSearch.Where(f =>
                    f.GetProperty<string>(SharePointField.TypeAsString).Equals(typeAsString,
                        StringComparison.OrdinalIgnoreCase)));
                return foundfields;
            }

            if (!string.IsNullOrEmpty(internalName))
            {
                foundfields.AddRange(listToSearch.Where(f =>
                    f.GetProperty<string>(SharePointField.InternalName).Equals(internalName,
                        StringComparison.OrdinalIgnoreCase)));
                return foundfields;
            }

            if (!string.IsNullOrEmpty(title))
            {
                foundfields.AddRange(listToSearch.Where(f =>
                    f.GetProperty<string>(SharePointField.Title).Equals(title,
                        StringComparison.OrdinalIgnoreCase)));
                return foundfields;
            }

            return listToSearch;
        }
    }

    public static class EnumerableOfPropertyExtensions
    {
        public static List<QueryField> GetQueryFieldsFromSearchProperties(this IList<Property> inputs)
        {
            if (inputs == null)
                throw new ArgumentNullException(nameof(inputs));

            var queryFields = new List<QueryField>();

            foreach (Property p in inputs)
            {

                // A property flagged "internaluse" in its service metadata never becomes a query
                // field.
                bool isInternalProperty = false;
                if (p.MetaData.ServiceProperties.Contains("internaluse"))
                    isInternalProperty = (bool)p.MetaData.ServiceProperties["internaluse"];

                // Cleared or null-valued properties are skipped, so only inputs the caller
                // actually set become filters.
                if (p.IsClear || p.Value == null || isInternalProperty == true)
                {
                    continue;
                }

                // Yes/No inputs given as text are normalized in place on the caller's Property:
                // "yes" or "1" becomes true, and "no" or "0" becomes false. Any other value is
                // left unchanged. After the first conversion the value reads "True", so the second
                // check cannot undo it.
                if (p.SoType == SoType.YesNo)
                {
                    if (p.Value.ToString().Equals("yes", StringComparison.OrdinalIgnoreCase) ||
                        p.Value.ToString().Equals("1", StringComparison.OrdinalIgnoreCase))
                    {
                        p.Value = true;
                    }
                    if (p.Value.ToString().Equals("no", StringComparison.OrdinalIgnoreCase) ||
                        p.Value.ToString().Equals("0", StringComparison.OrdinalIgnoreCase))
                    {
                        p.Value = false;
                    }
                }

                // Every query field is joined with And; no Or filters are produced here.
                QueryField queryField = new QueryField
                {
                    PropertyName = p.Name,
                    PropertyValue = p.Value,
                    QueryFieldOperator = QueryFieldOperator.And
                };

                queryFields.Add(queryField);
            }

            return queryFields;
        }

        public static QuickLaunchOptions GetQuickLaunchOptions(this IList<Property> inputs)
        {
            var property = ServiceObjectHelper.GetProperty("OnQuickLaunch", inputs);
            var propertyValue = property.Value;
            // A missing value keeps the default quick-launch setting rather than forcing it on or
            // off.
            if (propertyValue == null)
            {
                return QuickLaunchOptions.DefaultValue;
            }

            // Only the text "true", in any case, switches quick launch on; any other non-null
            // value, such as "yes" or "1", turns it off.
            if (propertyValue.ToString().ToUpper(CultureInfo.InvariantCulture)
                .Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                return QuickLaunchOptions.On;
            }

            return QuickLaunchOptions.Off;
        }

        /// <summary>
        /// The four file and content-type fields are always selected first, then each return
        /// property adds one select field. A deferred property also goes into the deferred list;
        /// when lookup values are wanted and it is not ContentType, it adds an extra "{name}Id"
        /// select field. Example: a deferred "Author" with withoutLookupValues true selects
        /// "Author/Id". With it false, it selects "Author/" plus the name from
        /// GetDeferredFieldPrimaryPropertyName, and adds "AuthorId" as "Author/Id".
        /// </summary>
        public static void GetListItemSelectAndDeferredFields(this IList<Property> returns,
            out List<RuntimeField> deferredFieldsResult, out List<RuntimeField> selectFieldsResult,
            bool withoutLookupValues)
        {
            if (returns == null)
                throw new ArgumentNullException(nameof(returns));

            var selectFields = new List<RuntimeField>();
            var deferredFields = new List<RuntimeField>();

            var fileLeafRefRuntimeField = new RuntimeField("FileLeafRef", null) { EntityPropertyName = "FileLeafRef" };
            selectFields.Add(fileLeafRefRuntimeField);

            var fileRefRuntimeField = new RuntimeField("FileRef", null) { EntityPropertyName = "FileRef" };
            selectFields.Add(fileRefRuntimeField);

            var fileDirRefRuntimeField = new RuntimeField("FileDirRef", null) { EntityPropertyName = "FileDirRef" };
            selectFields.Add(fileDirRefRuntimeField);

            var contentTypeIdRuntimeField =
                new RuntimeField("ContentTypeId", null)
                {
                    EntityPropertyName = "ContentTypeId"
                };
            selectFields.Add(contentTypeIdRuntimeField);

            foreach (var returnProperty in returns)
            {
                var value = returnProperty.MetaData.ServiceProperties["servicedefined"];
                // When "servicedefined" parses as a boolean, the property is skipped if it is
                // service-defined or lacks a type or entity name. When it does not parse, the null
                // checks below still skip properties missing either value.
                if (value != null && bool.TryParse(value.ToString(), out var bServiceDefined))
                    if (returnProperty.MetaData.ServiceProperties["typeasstring"] == null ||
                        returnProperty.MetaData.ServiceProperties["entitypropertyname"] ==
                        null ||
                        bServiceDefined)
                        continue;

                var name = returnProperty.Name;

                // Fields the REST endpoint cannot select are left out of both lists.
                if (RuntimeHelper.IsUnSelectableFieldForREST(name))
                    continue;

                var typeAsStringObj = returnProperty.MetaData.ServiceProperties["typeasstring"];
                if (typeAsStringObj == null)
                    continue;

                var typeAsString = typeAsStringObj.ToString();
                var entityPropertyNameObj =
                    returnProperty.MetaData.ServiceProperties["entitypropertyname"];
                if (entityPropertyNameObj == null)
                    continue;

                var entityPropertyName = entityPropertyNameObj.ToString();

                var runtimeField = new RuntimeField(name, returnProperty.Value);

                // ContentTypeId always uses its own name as the entity property, whatever the
                // metadata says.
                if (name.Equals("ContentTypeId",
                        StringComparison.OrdinalIgnoreCase) && entityPropertyName != name)
                    entityPropertyName = name;

                if (RuntimeHelper.IsDeferredField(typeAsString, name))
                {
                    // The deferred entry keeps the bare entity name, while the select entry built
                    // below points into its sub-properties.
                    var deferredField = new RuntimeField(name, returnProperty.Value)
                    {
                        EntityPropertyName = entityPropertyName
                    };
                    deferredFields.Add(deferredField);

                    if (withoutLookupValues)
                    {
                        runtimeField.EntityPropertyName = $"{entityPropertyName}/Id";
                    }
                    else
                    {
                        runtimeField.EntityPropertyName =
                            $"{entityPropertyName}/{RuntimeHelper.GetDeferredFieldPrimaryPropertyName(typeAsString, returnProperty)}";

                        if (!name.Equals("ContentType", StringComparison.OrdinalIgnoreCase))
                        {
                            var lookupIdRuntimeField = new RuntimeField($"{name}Id", null)
                            {
                                EntityPropertyName = $"{entityPropertyName}/Id"
                            };
                            selectFields.Add(lookupIdRuntimeField);
                        }
                    }
                }
                else
                {
                    // Non-deferred fields select the entity property directly.
                    runtimeField.EntityPropertyName = entityPropertyName;
                }

                selectFields.Add(runtimeField);
            }

            selectFieldsResult = selectFields;
            deferredFieldsResult = deferredFields;
        }
    }
}
