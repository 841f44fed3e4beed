/*
 * Narrows the SharePoint fields that become service object properties.
 * FilterFieldsByConfiguredProperties runs a collection through the configured exclude rules, then
 * the include rules, and returns the original fields that survive both. ShouldIgnoreFieldCreation
 * decides for each field whether to skip it because it is hidden or because it appears in a fixed
 * list of display-only names. Both methods read field metadata through GetProperty lookups.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Microsoft.CSharp;
using Microsoft.SharePoint.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Providers;
using SourceCode.SmartObjects.Services.SharePoint.Providers.SPConfig;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.K2Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using SRResources = SourceCode.SmartObjects.Services.SharePoint.Properties.Resources;

namespace SourceCode.SmartObjects.Services.SharePoint.Extensions.K2Objects
{
    internal static class FieldExtensions
    {
        /// <summary>
        /// The result keeps input order, and each input field is added at most once. A field stays
        /// if its InternalName matches a filter that survived both passes.
        /// </summary>
        public static IList<IK2Field> FilterFieldsByConfiguredProperties(this IList<IK2Field> fieldCollection, Providers.SPConfig.SharePointVersion sharePointVersion)
        {
            if (fieldCollection == null)
                throw new ArgumentNullException(nameof(fieldCollection));

            //First convert the properties to filters
            List<FieldExpressionFilter> filters = fieldCollection.Select(field => new FieldExpressionFilter(field)).ToList();

            //First we filter them by the Excludes
            var excludedFields = filters.FilterFieldsByExcludeConfiguration(sharePointVersion);

            List<FieldExpressionFilter> includedProperties;
            // A null from the exclude pass means no exclusion was applied, so the include pass
            // runs on the full filter list instead.
            if (excludedFields != null)
                includedProperties = excludedFields.FilterFieldsByIncludeConfiguration(sharePointVersion);
            else
                includedProperties = filters.FilterFieldsByIncludeConfiguration(sharePointVersion);

            // The include pass must return a list, even an empty one; a null is treated as broken
            // inclusion configuration and aborts the call.
            if (includedProperties == null)
                throw new ConfigurationErrorsException(string.Format(SRResources.error_InvalidInclusionConfiguration, "Fields"));

            //Finally filter our original collection on the includes
            List<IK2Field> resultcolection = new List<IK2Field>();
            foreach (IK2Field field in fieldCollection)
            {
                foreach (var expressionProperty in includedProperties)
                {
                    if (expressionProperty.InternalName == field.GetProperty<string>("InternalName"))
                    {
                        resultcolection.Add(field);
                        // Stops at the first matching filter so a field is not added twice when
                        // several included filters share its InternalName.
                        break;
                    }
                }
            }
            return resultcolection;
        }

        public static bool ShouldIgnoreFieldCreation(this IK2Field k2Field, BaseType listBaseType,
            bool includeHiddenLibraryFields, bool includeHiddenListFields)
        {
            // Document libraries and other lists have separate hidden-field switches; only the one
            // matching the list's base type applies.
            bool currentIncludeHiddenFields = (listBaseType == BaseType.DocumentLibrary) ? includeHiddenLibraryFields : includeHiddenListFields;

            string internalName = k2Field.GetProperty<string>(SharePointField.InternalName);
            // These three names are never skipped, even when they are hidden and hidden fields are
            // excluded.
            if (internalName.Equals("FileLeafRef")
                || internalName.Equals("BdcIdentity")
                || internalName.Equals("RecurrenceData"))
            {
                return false;
            }

            // Example: a hidden field on a library with includeHiddenLibraryFields false returns
            // true. A visible field named "DocIcon" also returns true because UsedProperty matches
            // it.
            if ((k2Field.GetProperty<bool>(SharePointField.Hidden) && !currentIncludeHiddenFields)
                || UsedProperty(internalName))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Makes an exact, case-sensitive match against a fixed set of names; any other name,
        /// including a differently cased variant, gives false.
        /// </summary>
        private static bool UsedProperty(string internalName)
        {
            switch (internalName)
            {
                case "Edit":
                case "LinkTitle":
                case "LinkTitleNoMenu":
                case "DocIcon":
                case "LinkFilename":
                case "LinkFilenameNoMenu":
                case "FileSizeDisplay":
                case "ParentVersionString":
                case "ParentLeafName":
                case "SelectFilename":
                case "NameOrTitle":
                case "PreviewOnForm":
                case "_dlc_DocId":
                case "URLNoMenu":
                case "WorkspaceLink":
                    return true;
                default:
                    return false;
            }
        }
    }
}
