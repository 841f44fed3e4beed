/*
 * Works with SharePoint list items through the client object model: it moves a recurring calendar
 * occurrence's start and end onto the occurrence date, fetches items with a CAML query built from
 * runtime fields, and writes metadata values onto an item. Both GetListItems overloads first load
 * the list's Fields, then build the query, load it with extra includes, execute it and pass each
 * returned item to FormatDateTimeFieldValues. GetListItemsByFields returns its result and also
 * stores it on the plan data. UpdateMetadataFields clears taxonomy fields, sets the content type
 * id and file name, then hands the rest to UpdateFieldValue.
 */
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client.Shared;
using SourceCode.SharePoint15.Client.Shared.RecurrenceDates;
using SourceCode.SharePoint15.Client.Shared.Tracing;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SourceCode.SharePoint15.Client.CSOMFunctions.Bases
{
    public partial class ListItemBaseFunctions : ListBaseFunctions
    {
        /// <summary>
        /// Handling of Recurring calendar events creation and updation
        /// </summary>
        /// <param name="recurrenceIdString">Recurrence Id of Recurring event</param>
        /// <param name="listItem">List Item</param>
        private void HandleRecurringCalendarEvents(string recurrenceIdString, ListItem listItem)
        {
            RecurrenceId recurrenceId;
            if (RecurrenceId.TryParse(recurrenceIdString, out recurrenceId))
            {
                // Only a RecurrenceIdNormal is handled; any other parsed kind, or a string that
                // fails to parse, leaves the item unchanged.
                if (recurrenceId is RecurrenceIdNormal)
                {
                    DateTime occurenceIdValue = DateTime.Parse(((RecurrenceIdNormal)recurrenceId).RecurrenceDate);

                    // All-day is true only when the key exists, its value is non-null and its text
                    // parses as a boolean true.
                    bool allDayEvent = listItem.FieldValues.ContainsKey("fAllDayEvent") && listItem.FieldValues["fAllDayEvent"] != null && Boolean.Parse(listItem.FieldValues["fAllDayEvent"].ToString());
                    double duration = 0;
                    if (listItem.FieldValues.ContainsKey("Duration"))
                    {
                        // Duration is read as seconds, since it is later added with AddSeconds;
                        // without the key it stays 0, so EndDate equals EventDate.
                        duration = Double.Parse(listItem.FieldValues["Duration"].ToString(), NumberStyles.Any);
                    }
                    // ElementAt re-enumerates the dictionary on each pass, and only values of keys
                    // already present are reassigned.
                    for (int i = 0; i < listItem.FieldValues.Count; i++)
                    {
                        string fieldName = listItem.FieldValues.ElementAt(i).Key;
                        object fieldValue = listItem.FieldValues.ElementAt(i).Value;
                        if (fieldName.Equals("EventDate") || fieldName.Equals("EndDate"))
                        {
                            if (fieldValue is DateTime && fieldName.Equals("EventDate"))
                            {
                                // The occurrence date replaces the series start, so the item
                                // describes this single occurrence.
                                fieldValue = occurenceIdValue;
                            }
                            else if (fieldValue is DateTime && fieldName.Equals("EndDate"))
                            {
                                // For example, an occurrence at 09:00 with Duration 5400 gives an
                                // EndDate of 10:30.
                                fieldValue = occurenceIdValue.AddSeconds(duration);
                            }
                            if (allDayEvent)
                            {
                                // All-day values are converted to UTC before being written back.
                                fieldValue = ((DateTime)fieldValue).ToUniversalTime();
                            }
                            // The value is only written back when the field is EventDate or
                            // EndDate.
                            listItem.FieldValues[fieldName] = (DateTime)fieldValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get List Items by Fields in the Data Item
        /// </summary>
        /// <param name="clientExecutionPlanContext">Client Execution Plan Context</param>
        /// <returns>Updated List Items</returns>
        public IList<ListItem> GetListItemsByFields(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            // Besides being returned, the items are stored on PlanData.ListItems.
            var planData = clientExecutionPlanContext.PlanData;
            IList<ListItem> listItems = GetListItems(clientExecutionPlanContext);
            planData.ListItems = listItems;
            return listItems;
        }

        /// <summary>
        /// Gets the list item by fields.
        /// </summary>
        /// <param name="searchFields">The search fields.</param>
        /// <param name="folderPath">The folder path.</param>
        /// <returns>Resultant list item.</returns>
        public ListItem GetListItem(IList<RuntimeField> searchFields, string folderPath)
        {
            return GetListItem(searchFields, folderPath, true);
        }

        internal IList<ListItem> GetListItems(IList<RuntimeField> fields, string folder, bool includeFile, uint rowLimit, bool recursiveAll, uint? pagingIdStartingPosition, Dictionary<string, string> orderByFields = null)
        {
            // Fields must be loaded in a separate round trip before the query, because the loop
            // over List.Fields below reads them.
            Context.ClientContext.Load(List, l => l.Fields);
            Context.ClientContext.ExecuteQuery();

            // Search fields are compared with "Eq"; Filter, folder, paging start and ordering are
            // passed on to the query builder.
            CamlQuery camlQuery = CamlQueryFunctions.CreateCamlQuery(rowLimit, fields, "Eq", List, folder, recursiveAll, Filter, pagingIdStartingPosition, orderByFields);
            // Content type, its id, root folder name and URL, and list id are included so callers
            // can read them without another round trip.
            IQueryable<ListItem> allItems = List.GetItems(camlQuery).IncludeWithDefaultProperties(li => li.ContentType, li => li.ParentList.RootFolder.Name, li => li.ContentType.Id, li => li.ParentList.RootFolder.ServerRelativeUrl, li => li.ParentList.Id
                );
            if (includeFile)
            {
                // The File property is requested through this Include on the loaded query.
                allItems = allItems.Include(li => li.File);
            }
            foreach (var field in List.Fields)
            {
                // The result of Concat is discarded, so per-field includes do not change what
                // LoadQuery fetches; the default properties already carry the field values.
                allItems.Concat(allItems.Include(li => li[field.Title]));
            }
            IList<ListItem> allItemsList = Context.ClientContext.LoadQuery(allItems).ToList();
            Context.ClientContext.ExecuteQuery();

            foreach (var listItem in allItemsList)
            {
                // Each item is passed to FormatDateTimeFieldValues only after ExecuteQuery has
                // filled it.
                FormatDateTimeFieldValues(listItem);
            }
            return allItemsList;
        }

        internal IList<ListItem> GetListItems(IList<RuntimeField> fields, string folder, bool includeFile, uint rowLimit, FileSystemObjectType fsoType, bool recursiveAll, uint? pagingIdStartingPosition, Dictionary<string, string> orderByFields = null)
        {
            // Same round trip as in the other overload, needed for the field loop below.
            Context.ClientContext.Load(List, l => l.Fields);
            Context.ClientContext.ExecuteQuery();

            CamlQuery camlQuery = CamlQueryFunctions.CreateCamlQuery(rowLimit, fields, "Eq", List, folder, recursiveAll, Filter, pagingIdStartingPosition, orderByFields);
            // Unlike the other overload, this also includes the list's BaseType and filters on
            // FileSystemObjectType, so only items of fsoType are returned.
            IQueryable<ListItem> filterOnlyQuery = List.GetItems(camlQuery).IncludeWithDefaultProperties(li => li.ParentList.BaseType, li => li.ContentType, li => li.ParentList.RootFolder.Name, li => li.ContentType.Id, li => li.ParentList.RootFolder.ServerRelativeUrl, li => li.ParentList.Id
                ).Where(li => li.FileSystemObjectType == fsoType);

            if (includeFile)
            {
                // The File include is added to filterOnlyQuery.
                filterOnlyQuery = filterOnlyQuery.Include(li => li.File);
            }
            foreach (var field in List.Fields)
            {
                // As in the other overload, the Concat result is discarded.
                filterOnlyQuery.Concat(filterOnlyQuery.Include(li => li[field.Title]));
            }

            var allItemsList = Context.ClientContext.LoadQuery(filterOnlyQuery);
            Context.ClientContext.ExecuteQuery();
            // The loaded result is used directly when it is already an IList, otherwise it is
            // copied into a list.
            var allItems = allItemsList as IList<ListItem> ?? allItemsList.ToList();

            // An empty result skips formatting and is returned as it is.
            if (allItems.Any())
            {
                foreach (ListItem listItem in allItems)
                {
                    FormatDateTimeFieldValues(listItem);
                }
            }
            return allItems;
        }

        internal void UpdateMetadataFields(ListItem listItem, ContentType contentType, IList<RuntimeField> metadataFields)
        {
            // Set every taxonomy field that is not specified to null. This fixes the issue with setting required taxonomy fields to null.
            foreach (
                var item in metadataFields.Where(item => item.TypeAsString != null && (item.TypeAsString.Equals("TaxonomyFieldType") || item.TypeAsString.Equals("TaxonomyFieldTypeMulti")))
                ) listItem[item.InternalName] = null;

            if (contentType != null)
            {
                // The content type id is set before any other metadata, so it is present when the
                // remaining fields are written.
                listItem["ContentTypeId"] = contentType.Id;
            }
            if (metadataFields != null)
            {
                if (metadataFields.Any())
                {
                    ContentType resolvedContentType = null;


                    // A runtime field named ContentType carries the name of another content type
                    // to resolve in the parent list; only its first match is used.
                    var resolveContentType = metadataFields.Where(rtf => rtf.InternalName.Equals("ContentType"));

                    if (resolveContentType.Any())
                    {
                        resolvedContentType = GetContentType(listItem.ParentList, resolveContentType.First().Value.ToString());
                    }
                    var linkFilename = metadataFields.Where(rtf => rtf.InternalName.Equals("LinkFilename")).ToList();
                    if (linkFilename.Any())
                    {
                        // The display file name is written to FileLeafRef, the field that holds
                        // the item's file name.
                        listItem["FileLeafRef"] = linkFilename.First().Value;
                    }
                    var k2NewName = metadataFields.Where(rtf => rtf.InternalName.Equals("K2_Int_NewName")).ToList();
                    // K2_Int_NewName is applied after LinkFilename, so when both are present its
                    // value is the one left in FileLeafRef.
                    if (k2NewName.Any())
                    {
                        listItem["FileLeafRef"] = k2NewName.First().Value;
                    }
                    // Field definitions come from the given content type when there is one,
                    // otherwise from the list; both content types are passed so UpdateFieldValue
                    // can use either.
                    UpdateFieldValue(listItem, metadataFields, contentType == null ? List.Fields : contentType.Fields, resolvedContentType, contentType
                      );
                }
            }
        }
    }
}
