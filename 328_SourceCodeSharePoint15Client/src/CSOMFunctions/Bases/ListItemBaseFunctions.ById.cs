// Ignore Spelling: Csom

using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client.Shared;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Web.Services.Description;
using System.Linq.Expressions;

namespace SourceCode.SharePoint15.Client.CSOMFunctions.Bases
{
    /// <summary>
    /// The set of base functions available for all child functions of <see cref="CSOMListItem"/>
    /// </summary>
    /// <seealso cref="SourceCode.SharePoint15.Client.CSOMFunctions.Bases.ListBaseFunctions" />
    public partial class ListItemBaseFunctions : ListBaseFunctions
    {
        /// <summary>
        /// Backing field for the list property; every item lookup in this class goes through it, so
        /// it must be set before any of the query methods run.
        /// </summary>
        private List _list;
        internal List List { get { return _list; } set { _list = value; } }
        /// <summary>
        /// Gets or sets the filter.
        /// </summary>
        /// <value>
        /// The filter.
        /// </value>
        public CAMLLogicalFilter Filter { get; set; }

        #region Constructors
        /// <summary>
        /// Leaves the list unset, so the List property has to be assigned before
        /// GetListItemFieldValues(int) is called, or this.List is null when it is dereferenced.
        /// </summary>
        public ListItemBaseFunctions() { }
        /// <summary>
        /// Stores the list as given with no null check and no load; a null list only fails later,
        /// when a method dereferences List.
        /// </summary>
        public ListItemBaseFunctions(Context context, List list) : base(context)
        {
            this._list = list;
        }
        public ListItemBaseFunctions(Context context, string listTitle) : base(context)
        {
            // Checked here because the base constructor has already received the context, and the
            // next line dereferences context.ClientContext.
            if (context == null)
                throw new ArgumentNullException(nameof(context));
            
            // GetByTitle only builds a client-side reference; nothing is sent to the server until
            // a later ExecuteQuery.
            _list = context.ClientContext.Web.Lists.GetByTitle(listTitle);
            LoadList(_list);
        }
        #endregion

        /// <summary>
        /// Gets the list item field values using a known ListItemId
        /// </summary>
        /// <param name="listItemId">The ListItemId.</param>
        /// <returns>Dictionary&lt;System.String, System.Object&gt;.</returns>
        public Dictionary<string, object> GetListItemFieldValues(int listItemId)
        {
            // Only a reference is built here; Load plus ExecuteQuery below make the one server
            // round trip that fills FieldValues.
            var listItem = this.List.GetItemById(listItemId);
            this.Context.ClientContext.Load(listItem);
            this.Context.ClientContext.ExecuteQuery();
            listItem = FormatDateTimeFieldValues(listItem);
            Dictionary<string, object> fieldValues = new Dictionary<string, object>();
            // Flattens the client field value types into plain dictionary entries; each branch may
            // add one or two keys, and Dictionary.Add throws if a key is already present.
            foreach (KeyValuePair<string, object> fieldValue in listItem.FieldValues)
            {
                var value = fieldValue.Value;
                if (fieldValue.Value is FieldUrlValue)
                {
                    // A URL field keeps only its Url; its description text is not copied.
                    value = ((FieldUrlValue)fieldValue.Value).Url;
                    fieldValues.Add(fieldValue.Key, value);
                }
                else if (fieldValue.Value is FieldLookupValue)
                {
                    value = ((FieldLookupValue)fieldValue.Value).LookupValue;
                    var id = ((FieldLookupValue)fieldValue.Value).LookupId;
                    // A single lookup becomes two entries: the field name holds the numeric
                    // LookupId and the name plus "_Value" holds the display text, e.g. Author
                    // gives Author = 12 and Author_Value = "Jane".
                    fieldValues.Add(fieldValue.Key, id);
                    fieldValues.Add(fieldValue.Key + "_Value", value);
                }
                else if (fieldValue.Value is FieldLookupValue[])
                {
                    string ids = string.Empty;
                    value = string.Empty;
                    // For lookups with ids 3 and 7 and texts "A" and "B", the loop builds "3;7;"
                    // and "A;B;", and the TrimEnd calls below leave "3;7" and "A;B"; an empty
                    // array leaves both as empty strings.
                    foreach (FieldLookupValue lookup in (FieldLookupValue[])fieldValue.Value)
                    {
                        value += lookup.LookupValue + ";";
                        ids += lookup.LookupId + ";";
                    }
                    value = value.ToString().TrimEnd(new char[] { ';' });
                    ids = ids.TrimEnd(new char[] { ';' });
                    fieldValues.Add(fieldValue.Key + "_Value", value);
                    fieldValues.Add(fieldValue.Key, ids);
                }
                else if (fieldValue.Value is string[])
                {
                    // The seed is cast to object so the running total can stay in the object-typed
                    // value variable; ["x","y"] gives "x;y;" before the trailing separator is
                    // trimmed.
                    value = ((string[])fieldValue.Value).Aggregate((object)string.Empty, (current, item) => current + item + ";");
                    value = value.ToString().TrimEnd(new char[] { ';' });
                    fieldValues.Add(fieldValue.Key, value);
                }
                else if (fieldValue.Key.Equals("FileLeafRef",StringComparison.OrdinalIgnoreCase))
                {
                    // The file name is also exposed under LinkFilename, and the original key is
                    // kept as well.
                    fieldValues.Add("LinkFilename", fieldValue.Value);
                    fieldValues.Add(fieldValue.Key, value);
                }
                else
                {
                    fieldValues.Add(fieldValue.Key, value);
                }

            }
            return fieldValues;
        }
        /// <summary>
        /// Gets the list item field values using a known ListItemId
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        /// <returns>Dictionary&lt;System.String, System.Object&gt;.</returns>
        public Dictionary<string, object> GetListItemFieldValues(IClientExecutionPlanContext clientExecutionPlanContext)
        {

            // The plan data supplies the list, the item id and the extra retrievals, so it must be
            // filled in before this overload is called.
            var c = clientExecutionPlanContext.PlanData;
            var context = clientExecutionPlanContext.Context;
            var listItemId = c.ListItemId;
            List l = c.List;
            ListItem listItem = l.GetItemById(listItemId);
            // Both variables refer to the same ListItem object, so the second Load below adds
            // properties to the item that was already fetched.
            ListItem loadedItem = listItem;
            context.ClientContext.Load(listItem);
            // The first round trip loads the item's default properties; the second one adds the
            // plan's retrievals on top of them.
            context.ClientContext.ExecuteQuery();

            context.ClientContext.Load(loadedItem, c.ListItemRetrievals);
            context.ClientContext.ExecuteQuery();
            listItem = FormatDateTimeFieldValues(listItem);
            Dictionary<string, object> fieldValues = new Dictionary<string, object>();
            // In CSOM, reading a property that was not loaded throws, so Name is read only when
            // the retrievals actually loaded it.
            if (loadedItem.ContentType.IsPropertyAvailable("Name") && !string.IsNullOrEmpty(loadedItem.ContentType.Name))
            {
                // Added before the field loop, so a field that is also keyed ContentType would
                // make the later Add throw.
                fieldValues.Add("ContentType", loadedItem.ContentType.Name);
            }
            // Uses the same flattening rules as the id-based overload: URL, lookup, multi-lookup,
            // string array and FileLeafRef are each handled the same way.
            foreach (KeyValuePair<string, object> fieldValue in listItem.FieldValues)
            {
                var value = fieldValue.Value;
                if (fieldValue.Value is FieldUrlValue)
                {
                    value = ((FieldUrlValue)fieldValue.Value).Url;
                    fieldValues.Add(fieldValue.Key, value);
                }
                else if (fieldValue.Value is FieldLookupValue)
                {
                    value = ((FieldLookupValue)fieldValue.Value).LookupValue;
                    var id = ((FieldLookupValue)fieldValue.Value).LookupId;
                    fieldValues.Add(fieldValue.Key, id);
                    fieldValues.Add(fieldValue.Key + "_Value", value);
                }
                else if (fieldValue.Value is FieldLookupValue[])
                {
                    string ids = string.Empty;
                    value = string.Empty;
                    foreach (FieldLookupValue lookup in (FieldLookupValue[])fieldValue.Value)
                    {
                        value += lookup.LookupValue + ";";
                        ids += lookup.LookupId + ";";
                    }
                    value = value.ToString().TrimEnd(new char[] { ';' });
                    ids = ids.TrimEnd(new char[] { ';' });
                    fieldValues.Add(fieldValue.Key + "_Value", value);
                    fieldValues.Add(fieldValue.Key, ids);
                }
                else if (fieldValue.Value is string[])
                {
                    value = ((string[])fieldValue.Value).Aggregate((object)string.Empty, (current, item) => current + item + ";");
                    value = value.ToString().TrimEnd(new char[] { ';' });
                    fieldValues.Add(fieldValue.Key, value);
                }
                else if (fieldValue.Key.Equals("FileLeafRef",StringComparison.OrdinalIgnoreCase))
                {
                    fieldValues.Add("LinkFilename", fieldValue.Value);
                    fieldValues.Add(fieldValue.Key, value);
                }
                else
                {
                    fieldValues.Add(fieldValue.Key, value);
                }

            }
            return fieldValues;
        }

        /// <summary>
        /// Gets a List Item
        /// </summary>
        /// <param name="listItemId">The ListItemId.</param>
        /// <param name="retrievals"></param>
        /// <returns>ListItem.</returns>
        public ListItem GetListItem(int listItemId,
                                    params Expression<Func<ListItem, object>>[] retrievals)
        {
            // Forwarding is split so that a null retrievals array is never passed on; the call
            // without retrievals hands the next overload an empty params array instead.
            if (retrievals != null && retrievals.Any())
                return GetListItem(listItemId, "", retrievals);
            else
                return GetListItem(listItemId, "");
        }
        /// <summary>
        /// Gets a List Item
        /// </summary>
        /// <param name="listItemId">The ListItemId.</param>
        /// <param name="folderpath">The folderpath.</param>
        /// <param name="retrievals"></param>
        /// <returns>ListItem.</returns>
        public ListItem GetListItem(int listItemId, string folderpath,
                                    params Expression<Func<ListItem, object>>[] retrievals)
        {
            if (retrievals != null && retrievals.Any())
                return GetListItem(listItemId, folderpath, true, retrievals);
            else
                return GetListItem(listItemId, folderpath, true);
        }
        /// <summary>
        /// Gets a List Item
        /// </summary>
        /// <param name="listItemId">The ListItemId.</param>
        /// <param name="returnNullIfNotExists"></param>
        /// <param name="retrievals"></param>
        /// <returns>ListItem.</returns>
        public ListItem GetListItem(int listItemId, bool returnNullIfNotExists,
                                    params Expression<Func<ListItem, object>>[] retrievals)
        {
            if (retrievals != null && retrievals.Any())
                return GetListItem(listItemId, "", true, returnNullIfNotExists, retrievals);
            else
                return GetListItem(listItemId, "", true, returnNullIfNotExists);
        }
        /// <summary>
        /// Gets a List Item
        /// </summary>
        /// <param name="listItemId">The ListItemId.</param>
        /// <param name="folderpath">The folderpath.</param>
        /// <param name="recursiveAll">RecursiveAll.</param>
        /// <param name="retrievals">Additional fields to load for the returned item.</param>
        /// <returns>The List Item</returns>
        public ListItem GetListItem(int listItemId, string folderpath, bool recursiveAll,
                                    params Expression<Func<ListItem, object>>[] retrievals)
        {
            if (retrievals != null && retrievals.Any())
                return GetListItem(listItemId, folderpath, recursiveAll, false, retrievals);
            else
                return GetListItem(listItemId, folderpath, recursiveAll, false);
        }

        /// <summary>
        /// Returns the ListItem that has the same ListItemId as specified
        /// </summary>
        /// <param name="clientExecutionPlanContext">The plan context.</param>
        /// <returns>ListItem.</returns>
        public ListItem GetListItemById(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            // The settings below are written onto the shared plan data and stay there after this
            // method returns, so later steps that use the same plan see them.
            var l = clientExecutionPlanContext.PlanData;
            // A row limit of one is enough because an ID matches at most a single item.
            l.RowLimit = 1u;
            // Recursive search is needed so that items inside subfolders are also found by their
            // ID.
            l.RecursiveAll = true;
            l.ScalarFieldName = "ID";
            // Ensure that only those records with the exact specified ID are returned
            l.ScalarFieldValue = l.ListItemId;
            // Counter is the type of the built-in ID field, so the scalar query compares the value
            // by number, not as text.
            l.ScalarFieldType = "Counter";
            ListItem item = GetListItemByScalarField(clientExecutionPlanContext);
            // The result, which may be null, is stored on the plan data so that later plan steps
            // can reuse the item without querying again.
            l.ListItem = item;
            return item;
        }
    }
}
