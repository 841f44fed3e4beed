using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace SourceCode.SharePoint.Client
{
    public partial class ListItemBaseFunctions
    {
        /// <summary>
        /// The item with the id, with its content type; dates come back in local time.
        /// </summary>
        internal ListItem getListItem(int listItemId)
        {
            ListItem item = List.GetItemById(listItemId);
            Context.ClientContext.Load(item);
            Context.ClientContext.Load(item, li => li.ContentType);
            Context.ClientContext.ExecuteQuery();

            return formatDateTimeFieldValues(item);
        }

        /// <summary>
        /// The item whose leaf name (FileLeafRef) is the name, in the folder; null when there is
        /// none.
        /// </summary>
        internal ListItem getListItem(string name, string folderPath)
        {
            RuntimeField[] fields = { new RuntimeField("FileLeafRef", "File", false, false, name) };

            return getListItem(fields, folderPath);
        }

        /// <summary>
        /// The first item in the folder whose fields equal the values given; null when there is
        /// none.
        /// </summary>
        internal ListItem getListItem(RuntimeField[] searchFields, string folderPath)
        {
            Context.ClientContext.Load(List, l => l.Fields, l => l.RootFolder.ServerRelativeUrl);
            Context.ClientContext.ExecuteQuery();

            return getListItem(CamlQueryFunctions.CreateCamlQuery(1u, searchFields, CamlQueryFunctions.EQUALS, List, folderPath, false, Filter));
        }

        /// <summary>
        /// The first item the query selects, with its content type; null when there is none.
        /// </summary>
        internal ListItem getListItem(CamlQuery query)
        {
            IEnumerable<ListItem> items = Context.ClientContext.LoadQuery(List.GetItems(query).IncludeWithDefaultProperties(li => li.ContentType));
            Context.ClientContext.ExecuteQuery();

            ListItem item = items.FirstOrDefault();
            return item == null ? null : formatDateTimeFieldValues(item);
        }

        /// <summary>
        /// The documents of the file items the query selects, with their contents, at most
        /// rowLimit of them (0: all).
        /// </summary>
        internal IEnumerable<FileInfoStruct> GetDocuments(CamlQuery query, uint rowLimit)
        {
            IEnumerable<ListItem> items = Context.ClientContext.LoadQuery(List.GetItems(query).IncludeWithDefaultProperties(
                li => li.File.Name, li => li.File.ServerRelativeUrl, li => li.File.ListItemAllFields));
            Context.ClientContext.ExecuteQuery();

            IEnumerable<ListItem> files = items.Where(li => li.FileSystemObjectType == FileSystemObjectType.File);
            if (rowLimit > 0)
                files = files.Take((int)rowLimit);

            var fileFunctions = new FileFunctions(Context, List);
            return files.Select(li => fileFunctions.getFile(li.File)).ToList();
        }

        /// <summary>
        /// The earlier versions of the file.
        /// </summary>
        internal FileVersionCollection getVersions(File file)
        {
            FileVersionCollection versions = file.Versions;
            Context.ClientContext.Load(versions);
            Context.ClientContext.ExecuteQuery();

            return versions;
        }

        /// <summary>
        /// The version of the file with the label, or null when the file has none with it.
        /// </summary>
        internal K2FileVersion getVersion(File file, string versionLabel)
        {
            FileVersion version = getVersions(file).FirstOrDefault(v => v.VersionLabel == versionLabel);

            return version == null ? null
                : new K2FileVersion(version.ID, version.CheckInComment, version.Url, version.Created, version.CreatedBy, version.IsCurrentVersion, version.VersionLabel);
        }
    }
}
