/*
 * Keeps grouped key-value settings as items of a hidden generic list on the context's web, found
 * by title. InitializeList creates the list and must run before CreateListItem, which throws while
 * the list is missing. Lookups build CAML queries on Title (the group) and Key, and return null
 * when the list or the item is missing; updates throw on a missing item, while deletes skip it.
 * The key-only overloads match in any group and take the first item found.
 */
using System;
using Microsoft.SharePoint;

namespace SourceCode.SharePoint.Utilities
{
    /// <summary>
    /// The hidden settings list of a web: one item a setting, its group in Title, with Key and
    /// Value columns.
    /// </summary>
    [Serializable]
    public class SettingsList
    {
        /// <summary>
        /// Its Web is read on every access, so the list is always looked up on the web the context
        /// holds at that moment.
        /// </summary>
        private readonly K2SPContext _context;
        private readonly string _listTitle;

        public SettingsList(K2SPContext context, string listTitle)
        {
            _context = context;
            _listTitle = listTitle;
        }

        /// <summary>
        /// The list on the context's web, or null while it has not been created.
        /// </summary>
        private SPList List
        {
            // Looked up anew on every read; TryGetList gives null for a missing title rather than
            // throwing.
            get { return _context.Web == null ? null : _context.Web.Lists.TryGetList(_listTitle); }
        }

        /// <summary>
        /// Creates the list with its Key and Value columns, unless it is already there.
        /// </summary>
        public void InitializeList()
        {
            // Repeated calls find the list and change nothing.
            if (List != null)
                return;

            Guid listId = _context.Web.Lists.Add(_listTitle, "Internal settings", SPListTemplateType.GenericList);
            SPList list = _context.Web.Lists[listId];
            list.Hidden = true;
            list.OnQuickLaunch = false;
            // Key is a required single-line text column; Value is a multi-line note column and may
            // be left empty.
            list.Fields.Add("Key", SPFieldType.Text, true);
            list.Fields.Add("Value", SPFieldType.Note, false);
            list.Update();
        }

        public void CreateListItem(string group, string key, string value)
        {
            SPList list = List;
            if (list == null)
                throw new InvalidOperationException("The settings list '" + _listTitle + "' does not exist on " + _context.Web.Url + ".");

            // No duplicate check: adding the same group and key twice makes two items, and lookups
            // then return whichever the query lists first.
            SPListItem item = list.AddItem();
            item["Title"] = group;
            item["Key"] = key;
            item["Value"] = value;
            item.Update();
        }

        public void CreateListItem(Setting setting)
        {
            CreateListItem(setting.Group, setting.Key, setting.Value);
        }

        public void UpdateListItem(string key, string value)
        {
            // Matches the key in any group, so a key used in two groups updates only the first
            // item found.
            SPListItem item = GetListItem(key);
            if (item == null)
                throw new ArgumentException("The setting '" + key + "' was not found.", "key");

            item["Value"] = value;
            item.Update();
        }

        public void UpdateListItem(Setting setting)
        {
            SPListItem item = GetListItem(setting.Group, setting.Key);
            if (item == null)
                throw new ArgumentException("The setting '" + setting.Group + "/" + setting.Key + "' was not found.", "setting");

            item["Value"] = setting.Value;
            item.Update();
        }

        /// <summary>
        /// All items of the list, or null while it has not been created.
        /// </summary>
        public SPListItemCollection Items
        {
            get { return List == null ? null : List.Items; }
        }

        public void DeleteListItem(string key)
        {
            SPListItem item = GetListItem(key);
            // A missing item, or a missing list, is ignored.
            if (item != null)
                item.Delete();
        }

        public void DeleteListItem(string group, string key)
        {
            SPListItem item = GetListItem(group, key);
            if (item != null)
                item.Delete();
        }

        public SPListItem GetListItem(string key)
        {
            // Values are escaped so markup characters stay text inside the CAML, e.g. a&b is sent
            // as a&amp;b.
            return First(Query("<Where><Eq><FieldRef Name='Key'/><Value Type='Text'>" + Escape(key) + "</Value></Eq></Where>"));
        }

        public SPListItem GetListItem(string group, string key)
        {
            return First(Query("<Where><And><Eq><FieldRef Name='Title'/><Value Type='Text'>" + Escape(group) + "</Value></Eq><Eq><FieldRef Name='Key'/><Value Type='Text'>" + Escape(key) + "</Value></Eq></And></Where>"));
        }

        public SPListItemCollection GetListItems(string group)
        {
            return Query("<Where><Eq><FieldRef Name='Title'/><Value Type='Text'>" + Escape(group) + "</Value></Eq></Where>");
        }

        private SPListItemCollection Query(string caml)
        {
            SPList list = List;
            if (list == null)
                return null;

            SPQuery query = new SPQuery();
            query.Query = caml;
            return list.GetItems(query);
        }

        private static SPListItem First(SPListItemCollection items)
        {
            // Null (no list) and an empty result both give null.
            return items == null || items.Count == 0 ? null : items[0];
        }

        private static string Escape(string value)
        {
            return System.Security.SecurityElement.Escape(value);
        }
    }
}
