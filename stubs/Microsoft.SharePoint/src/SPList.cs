// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// A list of a web, holding its fields and items in memory. Every list has a Title field.
    /// </summary>
    public class SPList : SPSecurableObject
    {
        readonly List<SPListItem> _items = new List<SPListItem>();
        int _lastId;

        internal SPList(SPWeb web, string title, string description, SPListTemplateType templateType)
        {
            ParentWeb = web;
            ID = Guid.NewGuid();
            Title = title;
            Description = description;
            BaseTemplate = templateType;
            Fields = new SPFieldCollection();
            EventReceivers = new SPEventReceiverDefinitionCollection(ID);
            Fields.Add("Title", SPFieldType.Text, false);
        }

        public Guid ID { get; private set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public bool Hidden { get; set; }

        public bool ContentTypesEnabled { get; set; }

        public bool EnableAssignToEmail { get; set; }

        public bool EnableAttachments { get; set; }

        public bool EnableDeployingList { get; set; }

        public bool EnableFolderCreation { get; set; }

        public bool EnableMinorVersions { get; set; }

        public bool EnableModeration { get; set; }

        public bool EnableVersioning { get; set; }

        public bool ForceCheckout { get; set; }

        public bool OnQuickLaunch { get; set; }

        public SPListTemplateType BaseTemplate { get; private set; }

        public SPWeb ParentWeb { get; private set; }

        /// <summary>
        /// An external list's data source; null for a list that holds its own items.
        /// </summary>
        public SPListDataSource DataSource { get; internal set; }

        public SPFieldCollection Fields { get; private set; }

        public SPEventReceiverDefinitionCollection EventReceivers { get; private set; }

        public SPFolder RootFolder
        {
            // Rebuilt under /Lists/ from the current Title on every read. In SharePoint a list's
            // URL is fixed when the list is created, and a document library has no /Lists/
            // segment.
            get { return new SPFolder(ParentWeb.ServerRelativeUrl.TrimEnd('/') + "/Lists/" + Title) { ParentListId = ID }; }
        }

        internal override SPSecurableObject ParentSecurable
        {
            get { return ParentWeb; }
        }

        public SPBaseType BaseType
        {
            get { return BaseTemplate == SPListTemplateType.DocumentLibrary ? SPBaseType.DocumentLibrary : SPBaseType.GenericList; }
        }

        /// <summary>
        /// The view of all the list's fields.
        /// </summary>
        public SPView DefaultView
        {
            get { return new SPView(this); }
        }

        public SPListItem GetItemByUniqueId(Guid uniqueId)
        {
            foreach (SPListItem item in _items)
                if (item.UniqueId == uniqueId)
                    return item;
            throw new ArgumentException("Value does not fall within the expected range: no item " + uniqueId + ".");
        }

        public SPListItemCollection Items
        {
            get { return new SPListItemCollection(this, new List<SPListItem>(_items)); }
        }

        public int ItemCount
        {
            get { return _items.Count; }
        }

        public SPListItem AddItem()
        {
            return new SPListItem(this);
        }

        public SPListItemCollection GetItems(SPQuery query)
        {
            // Only the query's Where clause is applied, and RowLimit, ViewFields and OrderBy are
            // ignored, whereas SharePoint honours them.
            return new SPListItemCollection(this, _items.FindAll(item => CamlWhere.Matches(query.Query, item)));
        }

        public SPListItem GetItemById(int id)
        {
            foreach (SPListItem item in _items)
                if (item.ID == id)
                    return item;
            throw new ArgumentException("Item does not exist: " + id);
        }

        /// <summary>
        /// Empty, since property changes already hold in memory, whereas SharePoint saves them only
        /// when Update is called.
        /// </summary>
        public void Update()
        {
        }

        public void Delete()
        {
            ParentWeb.Lists.Delete(ID);
        }

        internal void Save(SPListItem item)
        {
            if (item.ID == 0)
            {
                item.ID = ++_lastId;
                _items.Add(item);
            }
        }

        internal void Remove(SPListItem item)
        {
            _items.Remove(item);
        }
    }
}
