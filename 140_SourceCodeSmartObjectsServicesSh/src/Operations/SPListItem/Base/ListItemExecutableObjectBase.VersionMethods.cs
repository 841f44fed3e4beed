/*
 * Defines two SmartObject methods for list items, DeleteMinorVersions and UnpublishVersion, and
 * fills result tables with version history. The version-list path reads a list, its file versions
 * and the current item from data already stored in the execution plan, then writes one row per
 * stored version and a final row for the live item. The single-version path fetches a version
 * through DocumentFunctions only for document libraries. Document libraries identify items by
 * LinkFilename and may take a Folder input, while other lists use ID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using System.Linq;
using SourceCode.SharePoint15.Client.Shared.RegionalSettings;
using SourceCode.SmartObjects.Services.SharePoint.Data.Content.SmoSPFields;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.Shared;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using Microsoft.SharePoint.Client;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Base
{
    public abstract partial class ListItemExecutableObjectBase
    {
        /// <summary>
        /// Builds a Delete-type method definition that requires the item ID property and, for
        /// document libraries only, accepts Folder as an optional input.
        /// </summary>
        private Method defineDeleteMinorVersionsMethod()
        {
            // The Folder field is looked up whatever the list type, so First throws
            // InvalidOperationException if _smoSPFields has no field named Folder; only the
            // assignment depends on this flag.
            var hasInternalName = _sourceList.BaseType == BaseType.DocumentLibrary;
            var deleteMinorVersions = new Method("DeleteMinorVersions");
            deleteMinorVersions.Type = MethodType.Delete;
            deleteMinorVersions.MetaData.DisplayName = Resources.label_DeleteMinorVersions;

            // In a dynamic service configuration the site URL is supplied at call time, so it is
            // added as a method parameter.
            if (SharePointService.Configuration.Dynamic)
                deleteMinorVersions.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());

            // Item ID
            Property idProperty = _smoSPFields.First(field => field.InternalName.Equals(GetIdField())).GetProperty();
            // Folder property
            Property internalNameProperty = _smoSPFields.First(field => field.InternalName.Equals("Folder")).GetProperty();

            // Assign required properties
            ServiceObjectHelper.AssignRequiredProperty(deleteMinorVersions, idProperty);

            // 'Folder'
            if (hasInternalName)
                ServiceObjectHelper.AssignNonRequiredProperty(deleteMinorVersions, internalNameProperty);

            return deleteMinorVersions;
        }

        /// <summary>
        /// Defines UnpublishVersion with the same ID and optional Folder inputs as
        /// DeleteMinorVersions, plus a required version-string property.
        /// </summary>
        private Method defineUnpublishVersionMethod()
        {
            var hasInternalName = _sourceList.BaseType == BaseType.DocumentLibrary;
            var publishVersion = new Method("UnpublishVersion");
            publishVersion.Type = MethodType.Read;
            publishVersion.MetaData.DisplayName = Resources.label_UnpublishVersion;

            if (SharePointService.Configuration.Dynamic)
                publishVersion.MethodParameters.Create(ServiceObjectHelper.SiteUrlParameter());

            // Item ID
            Property idProperty = _smoSPFields.First(field => field.InternalName.Equals(GetIdField())).GetProperty();
            // Folder property
            Property internalNameProperty = _smoSPFields.First(field => field.InternalName.Equals("Folder")).GetProperty();
            // Version property
            Property _uiVersionstringProperty = _smoSPFields.First(field => field.InternalName.Equals("_UIVersionString")).GetProperty();

            // Assign required properties
            ServiceObjectHelper.AssignRequiredProperty(publishVersion, idProperty);

            // 'Folder'
            if (hasInternalName)
                ServiceObjectHelper.AssignNonRequiredProperty(publishVersion, internalNameProperty);

            // The version string is required so the caller names which version, such as "1.0", the
            // method acts on.
            ServiceObjectHelper.AssignRequiredProperty(publishVersion, _uiVersionstringProperty);

            return publishVersion;
        }

        /// <summary>
        /// Appends one row for the live item, built from its field values, because the file version
        /// collection holds only earlier versions.
        /// </summary>
        private void CreateCurrentVersionRow(DataTable dt, String idFieldName, String idFieldValue, ListItem currentVersion)
        {
            DataRow currentVersionRow = dt.NewRow();

            // The as-cast yields null when Editor holds no user value, and then both Editor
            // columns stay DBNull.
            FieldUserValue editor = currentVersion.FieldValues["Editor"] as FieldUserValue;
            Object checkinComment = currentVersion.FieldValues["_CheckinComment"];
            currentVersionRow[idFieldName] = idFieldValue;
            currentVersionRow["_UIVersionString"] = currentVersion.FieldValues["_UIVersionString"];
            currentVersionRow["Modified"] = currentVersion.FieldValues["Modified"];
            if (editor != null)
            {
                // Editor stores the lookup id as text, so a user with lookup id 7 gives "7".
                currentVersionRow["Editor"] = ((FieldLookupValue)(editor)).LookupId.ToString();
                // The Modified_x0020_By text is preferred when present; otherwise the editor's
                // lookup display value is used.
                if (currentVersion.FieldValues["Modified_x0020_By"] == null)
                {
                    currentVersionRow["Editor_Value"] = ((FieldLookupValue)(editor)).LookupValue;
                }
                else
                {
                    currentVersionRow["Editor_Value"] = currentVersion.FieldValues["Modified_x0020_By"].ToString();
                }
            }

            if (checkinComment != null)
            {
                // A check-in comment returned as a lookup value is stored as its LookupValue text;
                // any other non-null value is copied as-is.
                if (checkinComment.GetType() == typeof(FieldLookupValue))
                {
                    if (checkinComment is FieldLookupValue lv)
                    {
                        currentVersionRow["_CheckinComment"] = lv.LookupValue;
                    }
                }
                else
                {
                    currentVersionRow["_CheckinComment"] = currentVersion.FieldValues["_CheckinComment"];
                }
            }

            dt.Rows.Add(currentVersionRow);
        }

        /// <summary>
        /// Builds the full version history from PlanData filled earlier in the execution plan;
        /// member names on the dynamic object are resolved only at run time. With stored versions
        /// 1.0 and 1.1 and a live 2.0, the table gets three rows in that order, the live item last.
        /// </summary>
        internal DataTable ExecuteGetVersionsMethod(IList<Property> returns)
        {
            dynamic planData = OperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;
            List sourceList = planData.List;

            DataTable result = RuntimeHelper.InstantiateResultTable(returns);

            String idFieldName = String.Empty;
            String idFieldValue = String.Empty;

            FileVersionCollection versions = planData.FileVersions;
            ListItem currentVersion = planData.ListItem;

            // Document libraries key each row by file name, and other lists key it by item ID.
            if (sourceList.BaseType == BaseType.DocumentLibrary)
            {
                idFieldName = "LinkFilename";
                idFieldValue = planData.FileName;
            }
            else
            {
                idFieldName = "ID";
                idFieldValue = planData.ID;
            }

            DataRow dr;
            foreach (FileVersion itemVersion in versions)
            {
                dr = result.NewRow();
                dr[idFieldName] = idFieldValue;
                dr["_UIVersionString"] = itemVersion.VersionLabel;
                // Created is converted with the site's regional time zone id; the live-item row
                // copies Modified without this conversion.
                dr["Modified"] = DateTimeFunctions.ConvertFromSharePointDateTime(itemVersion.Created, SharePointRegionalSettings.SharePointTimeZoneInfo.SharePointTimeZoneId);
                // Editor holds the creator's user id as text, and Editor_Value holds the login
                // name.
                dr["Editor"] = itemVersion.CreatedBy.Id.ToString();
                dr["Editor_Value"] = itemVersion.CreatedBy.LoginName;
                dr["_CheckinComment"] = itemVersion.CheckInComment;
                result.Rows.Add(dr);
            }

            // Add the current version to the result
            CreateCurrentVersionRow(result, idFieldName, idFieldValue, currentVersion);

            return result;
        }

        /// <summary>
        /// Returns a one-row table for the version named by the _UIVersionString input.
        /// </summary>
        internal DataTable ExecuteGetVersionMethod(IList<Property> inputs, IList<Property> returns)
        {
            var result = RuntimeHelper.InstantiateResultTable(returns);

            String idFieldName = String.Empty;
            String idFieldValue = String.Empty;

            // Stays null for lists that are not document libraries, so their row carries only the
            // ID column.
            K2FileVersion itemVersion = null;

            String versionName = ServiceObjectHelper.GetPropertyValue("_UIVersionString", inputs);
            if (_sourceList.BaseType == BaseType.DocumentLibrary)
            {
                var documentFunctions = new DocumentFunctions(_context, _sourceList);
                String filename = ServiceObjectHelper.GetPropertyValue("LinkFilename", inputs);
                // The file and folder inputs locate the document whose version label is searched.
                String folder = GetFolderValue(inputs);

                idFieldName = "LinkFilename";
                idFieldValue = filename;
                itemVersion = documentFunctions.GetVersion(filename, folder, versionName);
            }
            else
            {
                // Int32.Parse throws FormatException on a non-numeric ID, and the round trip
                // normalises the value, so "007" is stored as "7".
                Int32 itemId = Int32.Parse(ServiceObjectHelper.GetPropertyValue("ID", inputs));

                idFieldName = "ID";
                idFieldValue = itemId.ToString();
            }

            var dr = result.NewRow();
            dr[idFieldName] = idFieldValue;
            // When no version is found, the version columns stay DBNull and only the identifier is
            // filled.
            if (itemVersion != null)
            {
                dr["_UIVersionString"] = itemVersion.VersionLabel;
                dr["Modified"] = DateTimeFunctions.ConvertFromSharePointDateTime(itemVersion.Created, SharePointRegionalSettings.SharePointTimeZoneInfo.SharePointTimeZoneId);
                dr["Editor"] = itemVersion.CreatedBy.Id;
                dr["Editor_Value"] = itemVersion.CreatedBy.LoginName;
                dr["_CheckinComment"] = itemVersion.CheckInComment;
            }
            // Exactly one row is always added, even when no matching version exists.
            result.Rows.Add(dr);
            return result;
        }
    }
}
