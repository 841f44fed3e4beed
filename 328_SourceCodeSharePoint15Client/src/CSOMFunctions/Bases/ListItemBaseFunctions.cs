/*
 * Reads items of one SharePoint list through the client object model, with the target list held in
 * a field that a constructor either receives directly or looks up by title and passes to LoadList.
 * Both GetListItemFieldValues methods load an item, pass it through FormatDateTimeFieldValues, and
 * then flatten its field values into a dictionary: URL fields become their URL, single lookups
 * become an id plus a "_Value" text entry, and multi-value lookups and string arrays become
 * semicolon-joined text. The GetListItem overloads fill in defaults and hand off to overloads that
 * take more parameters. GetListItemById turns plan data into an ID query limited to one row.
 */
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client.Exceptions;
using SourceCode.SharePoint15.Client.Extensions;
using SourceCode.SharePoint15.Client.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace SourceCode.SharePoint15.Client.CSOMFunctions.Bases
{
    public partial class ListItemBaseFunctions : ListBaseFunctions
    {
        /// <summary>
        /// Stays null after the parameterless constructor, so List must be assigned before any
        /// method that reads List.GetItemById is called.
        /// </summary>
        private List _list;
        internal List List
        {
            get { return this._list; }
            set { this._list = value; }
        }

        public CAMLLogicalFilter Filter { get; set; }

        public ListItemBaseFunctions() { }

        public ListItemBaseFunctions(Context context, List list)
            : base(context)
        {
            // The list is stored as given; unlike the title constructor, nothing is passed to
            // LoadList here.
            this._list = list;
        }

        public ListItemBaseFunctions(Context context, string listTitle)
            : base(context)
        {
            // The base constructor has already run with this value; this check only protects the
            // ClientContext dereference below.
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // GetByTitle matches on the list's display title, and the resulting reference goes
            // straight to LoadList.
            this._list = context.ClientContext.Web.Lists.GetByTitle(listTitle);
            LoadList(this._list, false);
        }

        /// <summary>
        /// This method gets list item field values.
        /// </summary>
        /// <returns>Dictionary containing field names and values.</returns>
        public Dictionary<string, object> GetListItemFieldValues(int listItemId)
        {
            var item = this.List.GetItemById(listItemId);
            // CSOM batches requests, so the item's FieldValues are not populated until
            // ExecuteQuery finishes this round trip.
            this.Context.ClientContext.Load(item);
            this.Context.ClientContext.ExecuteQuery();
            // Date formatting happens before the loop, so any DateTime entries in the result are
            // the values produced by FormatDateTimeFieldValues.
            item = FormatDateTimeFieldValues(item);

            // Keys are the FieldValues keys plus derived names, and Dictionary.Add throws if two
            // entries produce the same key.
            var result = new Dictionary<string, object>();
            foreach (var field in item.FieldValues)
            {
                var fieldValue = field.Value;
                //Lookup field
                if (field.Value is FieldUrlValue)
                {
                    fieldValue = ((FieldUrlValue)field.Value).Url;
                    result.Add(field.Key, fieldValue);
                }
                else if (field.Value is FieldLookupValue)
                {
                    fieldValue = ((FieldLookupValue)field.Value).LookupValue;
                    int lookupId = ((FieldLookupValue)field.Value).LookupId;
                    // A single lookup with id 7 and text "Sales" on field Dept yields Dept = 7 as
                    // an int and Dept_Value = "Sales".
                    result.Add(field.Key, lookupId);
                    result.Add(field.Key + "_Value", fieldValue);
                }
                else if (field.Value is FieldLookupValue[])
                {
                    //multi-value lookup fields
                    string lookupIds = string.Empty;
                    fieldValue = string.Empty;
                    // Ids and texts build up in parallel. For example, (3,"A") and (5,"B") give
                    // Dept = "3;5" and Dept_Value = "A;B", while an empty array gives two empty
                    // strings. The id entry is a string here but an int for a single lookup.
                    foreach (FieldLookupValue lookup in (FieldLookupValue[])field.Value)
                    {
                        fieldValue = fieldValue + lookup.LookupValue + ";";
                        lookupIds = lookupIds + lookup.LookupId + ";";
                    }

                    fieldValue = fieldValue.ToString().TrimEnd(';');
                    lookupIds = lookupIds.TrimEnd(';');
                    result.Add(field.Key + "_Value", fieldValue);
                    result.Add(field.Key, lookupIds);
                }
                else if (field.Value is string[])
                {
                    // {"Red","Blue"} becomes "Red;Blue". TrimEnd strips every trailing semicolon,
                    // including one that belongs to the last value itself.
                    fieldValue = ((string[])field.Value).Aggregate(string.Empty, (current, item1) => current + (item1 + ";"));
                    fieldValue = fieldValue.ToString().TrimEnd(';');
                    result.Add(field.Key, fieldValue);
                }
                else if (field.Key.Equals("FileLeafRef", StringComparison.OrdinalIgnoreCase))
                {
                    //Special case to get filename from property and not FileLeafRef
                    result.Add("LinkFilename", field.Value);
                    // The same value is stored under both LinkFilename and the original key, so a
                    // separate LinkFilename entry in FieldValues would make Add throw.
                    result.Add(field.Key, fieldValue);
                }
                else
                {
                    // Anything not matched above, null included, is copied through unchanged.
                    result.Add(field.Key, fieldValue);
                }
            }
            return result;
        }

        /// <summary>
        /// This method gets list item field values.
        /// </summary>
        /// <returns>Dictionary containing field names and values.</returns>
        public Dictionary<string, object> GetListItemFieldValues(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            // The list, the context and the item id all come from the plan context, not from this
            // instance's List or Context properties.
            var planData = clientExecutionPlanContext.PlanData;
            var context = clientExecutionPlanContext.Context;
            var listItemId = planData.ListItemId;
            List list = planData.List;
            ListItem listItemFromDb = list.GetItemById(listItemId);
            // Both variables refer to the same ListItem, so the second load and the date
            // formatting act on one object.
            var listItem = listItemFromDb;
            context.ClientContext.Load(listItem);
            // The first round trip loads the item's default properties, including FieldValues.
            context.ClientContext.ExecuteQuery();

            // Expand All does not return content type field so we load it manually and add it as an extra field
            context.ClientContext.Load(listItem, planData.ListItemRetrievals);
            // The second round trip adds the expressions in planData.ListItemRetrievals to the
            // same item object.
            context.ClientContext.ExecuteQuery();

            var item = FormatDateTimeFieldValues(listItemFromDb);

            var result = new Dictionary<string, object>();

            // ContentType is read only after the second load, and only if
            // planData.ListItemRetrievals requests it; otherwise the key is skipped. The key is
            // added before the loop, so a field value keyed "ContentType" would be a duplicate and
            // make Add throw.
            if (listItem.ContentType.IsPropertyAvailable("Name") && !string.IsNullOrEmpty(listItem.ContentType.Name))
            {
                result.Add("ContentType", listItem.ContentType.Name);
            }

            // Each field is flattened with the same rules as the id-based overload above.
            foreach (var field in item.FieldValues)
            {
                var fieldValue = field.Value;
                //Lookup field
                if (field.Value is FieldUrlValue)
                {
                    fieldValue = ((FieldUrlValue)field.Value).Url;
                    result.Add(field.Key, fieldValue);
                }
                else if (field.Value is FieldLookupValue)
                {
                    fieldValue = ((FieldLookupValue)field.Value).LookupValue;
                    int lookupId = ((FieldLookupValue)field.Value).LookupId;
                    result.Add(field.Key, lookupId);
                    result.Add(field.Key + "_Value", fieldValue);
                }
                else if (field.Value is FieldLookupValue[])
                {
                    //multi-value lookup fields
                    string lookupIds = string.Empty;
                    fieldValue = string.Empty;
                    foreach (FieldLookupValue lookup in (FieldLookupValue[])field.Value)
                    {
                        fieldValue = fieldValue + lookup.LookupValue + ";";
                        lookupIds = lookupIds + lookup.LookupId + ";";
                    }

                    fieldValue = fieldValue.ToString().TrimEnd(';');
                    lookupIds = lookupIds.TrimEnd(';');
                    result.Add(field.Key + "_Value", fieldValue);
                    result.Add(field.Key, lookupIds);
                }
                else if (field.Value is string[])
                {
                    fieldValue = ((string[])field.Value).Aggregate(string.Empty, (current, item1) => current + (item1 + ";"));
                    fieldValue = fieldValue.ToString().TrimEnd(';');
                    result.Add(field.Key, fieldValue);
                }
                else if (field.Key.Equals("FileLeafRef", StringComparison.OrdinalIgnoreCase))
                {
                    //Special case to get filename from property and not FileLeafRef
                    result.Add("LinkFilename", field.Value);
                    result.Add(field.Key, fieldValue);
                }
                else
                {
                    result.Add(field.Key, fieldValue);
                }
            }
            return result;
        }

        /// <summary>
        /// The parameterless call chain goes GetListItem(5) to (5,"") to (5,"",true) to
        /// (5,"",true,false).
        /// </summary>
        public ListItem GetListItem(int listItemId, params Expression<Func<ListItem, object>>[] retrievals)
        {
            // Null and empty retrievals are treated alike, and the overload without retrievals is
            // chosen.
            if (retrievals != null && retrievals.Any())
            {
                return GetListItem(listItemId, "", retrievals);
            }

            return GetListItem(listItemId, "");
        }

        public ListItem GetListItem(int listItemId, string folderpath, params Expression<Func<ListItem, object>>[] retrievals)
        {
            if (retrievals != null && retrievals.Any())
            {
                return GetListItem(listItemId, folderpath, true, retrievals);
            }

            return GetListItem(listItemId, folderpath, true);
        }

        /// <summary>
        /// Uses an empty folder path and recursive lookup, and passes returnNullIfNotExists through
        /// as given.
        /// </summary>
        public ListItem GetListItem(int listItemId, bool returnNullIfNotExists, params Expression<Func<ListItem, object>>[] retrievals)
        {
            if (retrievals != null && retrievals.Any())
            {
                return GetListItem(listItemId, "", true, returnNullIfNotExists, retrievals);
            }

            return GetListItem(listItemId, "", true, returnNullIfNotExists);
        }

        /// <summary>
        /// returnNullIfNotExists is fixed to false on this path.
        /// </summary>
        public ListItem GetListItem(int listItemId, string folderpath, bool recursiveAll, params Expression<Func<ListItem, object>>[] retrievals)
        {
            if (retrievals != null && retrievals.Any())
            {
                return GetListItem(listItemId, folderpath, recursiveAll, false, retrievals);
            }

            return GetListItem(listItemId, folderpath, recursiveAll, false);
        }

        public ListItem GetListItemById(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            var planData = clientExecutionPlanContext.PlanData;

            // These settings overwrite whatever query settings the plan data already held, so the
            // caller's planData is changed. "Counter" is the SharePoint field type of the ID
            // column, and a limit of one row is enough because IDs are unique within a list.
            planData.RowLimit = 1u;
            planData.RecursiveAll = true;
            planData.ScalarFieldName = "ID";
            planData.ScalarFieldValue = planData.ListItemId;
            planData.ScalarFieldType = "Counter";

            var listItem = GetListItemByScalarField(clientExecutionPlanContext);
            // The found item is kept on planData as well as being returned.
            planData.ListItem = listItem;
            return listItem;

        }

    }
}
