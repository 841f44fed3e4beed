using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace SourceCode.SharePoint.Client
{
    public partial class DocumentSetFunctions
    {
        /// <summary>
        /// Creates the document set in the folder with the field values, copies its content
        /// type's default documents into it and stamps its refresh time.
        /// </summary>
        internal ListItem addDocSet(string docSetName, string folderPath, RuntimeField[] fields)
        {
            Context.ClientContext.Load(_docSetContentType, ct => ct.Id, ct => ct.Name, ct => ct.SchemaXml);
            Context.ClientContext.ExecuteQuery();

            ListItem item = createDocSetItem(docSetName, fields, _docSetContentType, getDocSetRelativeUrl(docSetName, folderPath));

            Folder folder = item.Folder;
            Context.ClientContext.Load(folder, f => f.Name, f => f.ServerRelativeUrl);
            Context.ClientContext.Load(item, i => i.Id);
            Context.ClientContext.ExecuteQuery();

            // Shared fields are matched on the titles of the fields given.
            var properties = fields.Select(f => new KeyValuePair<string, string>(f.DisplayName ?? f.InternalName, f.Value == null ? null : f.Value.ToString()));
            setDefaultDocuments(_docSetContentType, folder, docSetName, properties);

            updateFolder(item.Id.ToString());

            return item;
        }
    }
}
