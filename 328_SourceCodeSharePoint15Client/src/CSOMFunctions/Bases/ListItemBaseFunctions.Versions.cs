using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using File = Microsoft.SharePoint.Client.File;

namespace SourceCode.SharePoint15.Client.CSOMFunctions.Bases
{
    /// <summary>
    /// The versions of a document's file, the documents a CAML query selects, and the field values
    /// an item's copy takes with it.
    /// </summary>
    public partial class ListItemBaseFunctions
    {
        /// <summary>
        /// The documents of the items the query selects, with their contents.
        /// </summary>
        public FileInfoStruct[] GetDocuments(CamlQuery camlQuery)
        {
            return GetListItems(camlQuery).Select(item => FileFunctions.GetFile(item, Context)).ToArray();
        }

        /// <summary>
        /// The earlier versions of the file.
        /// </summary>
        public FileVersionCollection GetVersions(File file)
        {
            FileVersionCollection versions = file.Versions;
            Context.ClientContext.Load(versions);
            Context.ClientContext.ExecuteQuery();
            return versions;
        }

        /// <summary>
        /// The version of the file with the label, or null when the file has none with it.
        /// </summary>
        public K2FileVersion GetVersion(File file, string versionLabel)
        {
            var version = GetVersions(file).FirstOrDefault(v => v.VersionLabel == versionLabel);
            return version == null ? null
                : new K2FileVersion(version.ID, version.CheckInComment, version.Url, version.Created, version.CreatedBy, version.IsCurrentVersion, version.VersionLabel);
        }

        public void RestoreVersion(File file, string versionLabel)
        {
            file.Versions.RestoreByLabel(versionLabel);
            Context.ClientContext.ExecuteQuery();
        }

        public void DeleteVersion(File file, string versionLabel)
        {
            file.Versions.DeleteByLabel(versionLabel);
            Context.ClientContext.ExecuteQuery();
        }

        public void DeleteAllVersions(File file)
        {
            file.Versions.DeleteAll();
            Context.ClientContext.ExecuteQuery();
        }

        /// <summary>
        /// Deletes the versions whose label has a minor number ("3.2"); major versions ("3.0")
        /// stay.
        /// </summary>
        public void DeleteMinorVersions(File file)
        {
            var minorLabels = GetVersions(file).Select(v => v.VersionLabel).Where(label => Convert.ToInt32(label.Split('.')[1]) > 0).ToList();
            foreach (var label in minorLabels)
                file.Versions.DeleteByLabel(label);
            Context.ClientContext.ExecuteQuery();
        }

        /// <summary>
        /// The plan step for the earlier versions of the file of the plan's ListItem.
        /// </summary>
        public FileVersionCollection GetVersions(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            return GetVersions(PlanFile(clientExecutionPlanContext));
        }

        /// <summary>
        /// The plan step for the version with the plan's VersionLabel of the file of its ListItem.
        /// </summary>
        public K2FileVersion GetVersion(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            return GetVersion(PlanFile(clientExecutionPlanContext), (string)clientExecutionPlanContext.PlanData.VersionLabel);
        }

        /// <summary>
        /// The plan step that restores the version with the plan's VersionLabel.
        /// </summary>
        public void RestoreVersion(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            RestoreVersion(PlanFile(clientExecutionPlanContext), (string)clientExecutionPlanContext.PlanData.VersionLabel);
        }

        /// <summary>
        /// The plan step that deletes the version with the plan's VersionLabel.
        /// </summary>
        public void DeleteVersion(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            DeleteVersion(PlanFile(clientExecutionPlanContext), (string)clientExecutionPlanContext.PlanData.VersionLabel);
        }

        private File PlanFile(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            Context = clientExecutionPlanContext.Context;
            return ((ListItem)clientExecutionPlanContext.PlanData.ListItem).File;
        }

        /// <summary>
        /// The values of item that its copy in a list with destinationFields can take: writable,
        /// visible fields other than attachments and the content type that the item has a value
        /// for; several lookup values go as one "id;id;" text.
        /// </summary>
        public List<RuntimeField> AddFieldsToRecreate(ListItem item, FieldCollection destinationFields)
        {
            var fields = new List<RuntimeField>();
            foreach (Field field in destinationFields)
            {
                if (field.ReadOnlyField || field.Hidden || field.FieldTypeKind == FieldType.Attachments || field.InternalName == "ContentType"
                    || !item.FieldValues.ContainsKey(field.InternalName) || item[field.InternalName] == null)
                    continue;

                if (field.TypeAsString == "LookupMulti")
                {
                    var ids = string.Concat(((FieldLookupValue[])item[field.InternalName]).Select(value => value.LookupId + ";"));
                    if (ids.Length > 0)
                        fields.Add(new RuntimeField(field, ids));
                }
                else
                    fields.Add(new RuntimeField(field, item[field.InternalName]));
            }

            return fields;
        }
    }
}
