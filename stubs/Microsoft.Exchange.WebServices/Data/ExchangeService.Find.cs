// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>The find requests: FindItem and FindFolder with their views and restrictions.</summary>
    public partial class ExchangeService
    {
        public FindItemsResults<Item> FindItems(FolderId parentFolderId, ItemView view)
        {
            return FindItems(parentFolderId, null, view);
        }

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, SearchFilter searchFilter, ItemView view)
        {
            var response = Execute(writer =>
            {
                writer.WriteStartElement("FindItem", MessagesNamespace);
                writer.WriteAttributeString("Traversal", view.Traversal.ToString());
                ServiceObject.WriteShape(writer, "ItemShape", view.PropertySet);
                WritePage(writer, "IndexedPageItemView", view.PageSize, view.Offset);
                WriteRestriction(writer, searchFilter);
                view.OrderBy.WriteTo(writer);
                WriteParent(writer, parentFolderId);
                writer.WriteEndElement();
            });
            return ReadItems<Item>(response);
        }

        public FindItemsResults<Appointment> FindAppointments(FolderId parentFolderId, CalendarView calendarView)
        {
            var response = Execute(writer =>
            {
                writer.WriteStartElement("FindItem", MessagesNamespace);
                writer.WriteAttributeString("Traversal", "Shallow");
                ServiceObject.WriteShape(writer, "ItemShape", calendarView.PropertySet);
                writer.WriteStartElement("CalendarView", MessagesNamespace);
                if (calendarView.MaxItemsReturned.HasValue)
                    writer.WriteAttributeString("MaxEntriesReturned", calendarView.MaxItemsReturned.Value.ToString());
                writer.WriteAttributeString("StartDate", ServiceObject.ToText(calendarView.StartDate));
                writer.WriteAttributeString("EndDate", ServiceObject.ToText(calendarView.EndDate));
                writer.WriteEndElement();
                WriteParent(writer, parentFolderId);
                writer.WriteEndElement();
            });
            return ReadItems<Appointment>(response);
        }

        public FindFoldersResults FindFolders(FolderId parentFolderId, FolderView view)
        {
            return FindFolders(parentFolderId, null, view);
        }

        public FindFoldersResults FindFolders(FolderId parentFolderId, SearchFilter searchFilter, FolderView view)
        {
            var response = Execute(writer =>
            {
                writer.WriteStartElement("FindFolder", MessagesNamespace);
                writer.WriteAttributeString("Traversal", view.Traversal.ToString());
                ServiceObject.WriteShape(writer, "FolderShape", view.PropertySet);
                WritePage(writer, "IndexedPageFolderView", view.PageSize, view.Offset);
                WriteRestriction(writer, searchFilter);
                WriteParent(writer, parentFolderId);
                writer.WriteEndElement();
            });
            var root = response.Descendants().FirstOrDefault(x => x.Name.LocalName == "RootFolder");
            var folders = Folder.FolderElements(response).Select(e => Folder.Create(this, e)).ToList();
            return new FindFoldersResults(folders, (int?)root?.Attribute("TotalItemsInView") ?? folders.Count);
        }

        private static void WritePage(XmlWriter writer, string name, int pageSize, int offset)
        {
            writer.WriteStartElement(name, MessagesNamespace);
            writer.WriteAttributeString("MaxEntriesReturned", pageSize.ToString());
            writer.WriteAttributeString("Offset", offset.ToString());
            // BasePoint is fixed at Beginning here; the library's views have an OffsetBasePoint
            // that may also be End.
            writer.WriteAttributeString("BasePoint", "Beginning");
            writer.WriteEndElement();
        }

        private static void WriteRestriction(XmlWriter writer, SearchFilter searchFilter)
        {
            if (searchFilter == null)
                return;
            writer.WriteStartElement("Restriction", MessagesNamespace);
            searchFilter.WriteTo(writer);
            writer.WriteEndElement();
        }

        private static void WriteParent(XmlWriter writer, FolderId parentFolderId)
        {
            writer.WriteStartElement("ParentFolderIds", MessagesNamespace);
            parentFolderId.WriteTo(writer);
            writer.WriteEndElement();
        }

        private FindItemsResults<TItem> ReadItems<TItem>(XElement response) where TItem : Item
        {
            var root = response.Descendants().FirstOrDefault(x => x.Name.LocalName == "RootFolder");
            var items = Item.ItemElements(response).Select(e => Item.Create(this, e)).OfType<TItem>().ToList();
            return new FindItemsResults<TItem>(items, (int?)root?.Attribute("TotalItemsInView") ?? items.Count, root != null && (string)root.Attribute("IncludesLastItemInRange") == "false");
        }
    }
}
