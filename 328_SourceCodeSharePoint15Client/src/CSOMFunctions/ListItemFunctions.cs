/*
 * Creates a SharePoint list item from the data carried in an execution plan context. It first
 * checks that the plan data holds a list and its fields, and can place the item inside a folder.
 * For folder content types it adds a folder item named from the LinkFilename field; otherwise it
 * adds a normal item and fills it through UpdateMetadataFields. The server call runs only when the
 * context is terminal.
 */
using System.Linq;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    public partial class ListItemFunctions : SourceCode.SharePoint15.Client.CSOMFunctions.Bases.ListItemBaseFunctions
    {
        public ListItemFunctions()
        {
        }

        public ListItemFunctions(Context context, Microsoft.SharePoint.Client.List list) : base(context, list)
        {
        }

        public ListItemFunctions(Context context, Microsoft.SharePoint.Client.List list, Microsoft.SharePoint.Client.ContentType contentType) : base(context, list)
        {
            ContentType = contentType;
        }

        public ListItemFunctions(Context context, string listTitle) : base(context, listTitle)
        {
        }

        public Microsoft.SharePoint.Client.ListItem CreateListItem(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            dynamic d = clientExecutionPlanContext.PlanData;
            this.Context = clientExecutionPlanContext.Context;
            // The cast to the concrete type is needed to call PropertyExistsInPlanData, and any
            // other implementation of the interface makes it throw InvalidCastException.
            var context = (ClientExecutionPlanContext)clientExecutionPlanContext;
            if (!context.PropertyExistsInPlanData("List"))
            {
                throw new System.ArgumentException(SourceCode.SharePoint15.Client.Properties.Resources.error_ListNotLoaded);
            }

            if (!context.PropertyExistsInPlanData("Fields"))
            {
                throw new System.ArgumentException(SourceCode.SharePoint15.Client.Properties.Resources.error_FieldCollectionMissing);
            }

            Microsoft.SharePoint.Client.ListItemCreationInformation itemCreateInfo = new Microsoft.SharePoint.Client.ListItemCreationInformation();
            var list = (Microsoft.SharePoint.Client.List)d.List;
            var fields = (System.Collections.Generic.List<RuntimeField>)d.Fields;

            Microsoft.SharePoint.Client.ListItem oListItem;

            if (context.PropertyExistsInPlanData("Folder"))
            {
                // A null or empty Folder value leaves FolderUrl unset, so the item is created at
                // the list root.
                if (!string.IsNullOrEmpty(d.Folder))
                {
                    Microsoft.SharePoint.Client.Folder folder = CreateFolder(list, d.Folder);
                    itemCreateInfo.FolderUrl = folder.ServerRelativeUrl;
                }
            }

            if (context.PropertyExistsInPlanData("ContentType"))
            {
                // Content type ids starting with 0x0120 mark folder types; for example, 0x012000
                // takes this branch, and the match ignores case.
                if (d.ContentType != null && d.ContentType.Id.ToString().StartsWith("0x0120", System.StringComparison.OrdinalIgnoreCase))
                {
                    // First throws if no field with the internal name LinkFilename is present.
                    itemCreateInfo.LeafName = fields.First(rtf => rtf.InternalName.Equals("LinkFilename")).Value.ToString();
                    itemCreateInfo.UnderlyingObjectType = Microsoft.SharePoint.Client.FileSystemObjectType.Folder;
                    oListItem = list.AddItem(itemCreateInfo);
                    d.ListItem = oListItem;
                }
                else
                {
                    oListItem = list.AddItem(itemCreateInfo);
                    d.ListItem = oListItem;
                    // This only queues the listed properties for retrieval; they are filled when
                    // the query executes.
                    clientExecutionPlanContext.Context.ClientContext.Load(oListItem, d.ListItemRetrievals);
                    UpdateMetadataFields(clientExecutionPlanContext);
                }
            }
            else
            {
                oListItem = list.AddItem(itemCreateInfo);
                d.ListItem = oListItem;
                clientExecutionPlanContext.Context.ClientContext.Load(oListItem, d.ListItemRetrievals);
                UpdateMetadataFields(clientExecutionPlanContext);
            }

            // Update is queued on the client and is only sent with the next ExecuteQuery.
            oListItem.Update();
            // A non-terminal step leaves its queued work to be sent by a later ExecuteQuery on the
            // same client context.
            if (clientExecutionPlanContext.IsTerminal)
            {
                clientExecutionPlanContext.Context.ClientContext.ExecuteQuery();
            }

            return oListItem;

        }
    }
}
