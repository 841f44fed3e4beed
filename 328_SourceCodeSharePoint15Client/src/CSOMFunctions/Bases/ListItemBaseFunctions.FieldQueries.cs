/*
 * Loads SharePoint list items through the client object model, adjusts an item's dates for one
 * calendar occurrence, and writes metadata values onto an item. Both GetListItems overloads load
 * the list's fields, build a CAML query from the runtime search fields through CamlQueryFunctions,
 * fetch the matching items with content type and parent list details, and pass every returned item
 * to FormatDateTimeFieldValues. GetListItemsByFields stores its result on the plan data as well as
 * returning it.
 */
using SourceCode.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SharePoint15.Client.Shared;
using SourceCode.SharePoint15.Client.Shared.RecurrenceDates;
using File = Microsoft.SharePoint.Client.File;
using Field = Microsoft.SharePoint.Client.Field;
using ListItem = Microsoft.SharePoint.Client.ListItem;
using System.Globalization;
using Microsoft.SharePoint.Client;

namespace SourceCode.SharePoint15.Client.CSOMFunctions.Bases
{
	/// <summary>
	///     Contains all of the frequently used Document functions.
	/// </summary>
	public partial class ListItemBaseFunctions : ListBaseFunctions
	{
		#region Methods
		/// <summary>
		/// Rewrites EventDate and EndDate in place to describe one occurrence of a recurring event;
		/// an id string that fails to parse, or parses to something other than RecurrenceIdNormal,
		/// leaves the item unchanged.
		/// </summary>
		private void HandleRecurringCalendarEvents(string recurrenceIdString, ListItem listItem)
		{
			if (RecurrenceId.TryParse(recurrenceIdString, out var recurrenceId) &&
				recurrenceId is RecurrenceIdNormal normalRecurrence)
			{
				// DateTime.Parse uses the current culture and throws on text it cannot read.
				var recurrenceDate = DateTime.Parse(normalRecurrence.RecurrenceDate);
				// The event counts as all-day only when fAllDayEvent is present, non-null and its
				// text parses as a bool; bool.Parse throws on any other text.
				var isAllDayEvent = listItem.FieldValues.ContainsKey("fAllDayEvent") &&
									listItem.FieldValues["fAllDayEvent"] != null && bool.Parse(listItem.FieldValues["fAllDayEvent"].ToString());

				// Duration is added as seconds, so with no Duration field EndDate equals the
				// occurrence start. Example: occurrence 10:00 with Duration 3600 gives EndDate
				// 11:00.
				double duration = 0;
				if (listItem.FieldValues.ContainsKey("Duration"))
				{
					duration = double.Parse(listItem.FieldValues["Duration"].ToString(), NumberStyles.Any);
				}

				// ElementAt starts a fresh enumeration on each pass, so assigning to an existing
				// key inside the loop does not disturb iteration.
				for (int i = 0; i < listItem.FieldValues.Count; i++)
				{
					var fieldKey = listItem.FieldValues.ElementAt(i).Key;
					var fieldVal = listItem.FieldValues.ElementAt(i).Value;
					if (fieldKey.Equals("EventDate") || fieldKey.Equals("EndDate"))
					{
						// Only values that already hold a DateTime are replaced with the
						// occurrence dates.
						if (fieldVal is DateTime && fieldKey.Equals("EventDate"))
						{
							fieldVal = recurrenceDate;
						}
						else if (fieldVal is DateTime && fieldKey.Equals("EndDate"))
						{
							fieldVal = recurrenceDate.AddSeconds(duration);
						}
						if (isAllDayEvent)
						{
							// All-day dates are converted to UTC after the occurrence date is
							// substituted.
							fieldVal = ((DateTime)fieldVal).ToUniversalTime();
						}
						listItem.FieldValues[fieldKey] = (DateTime)fieldVal;
					}
				}
			}
		}

		public IList<ListItem> GetListItemsByFields(IClientExecutionPlanContext clientExecutionPlanContext)
		{
			// The result is stored on the dynamic PlanData under ListItems as well as being
			// returned.
			dynamic planData = clientExecutionPlanContext.PlanData;
			var listItems = GetListItems(clientExecutionPlanContext);
			planData.ListItems = listItems;
			return listItems;
		}

		public ListItem GetListItem(IList<RuntimeField> searchFields, string folderPath)
		{
			return GetListItem(searchFields, folderPath, true);
		}

		/// <summary>
		/// Fetch a list of items that match the passed in fields
		/// </summary>
		/// <param name="folder">The folder to search</param>
		/// <param name="fields">Fields to match</param>
		internal IList<ListItem> GetListItems(IList<RuntimeField> fields, string folder, bool includeFile,
			uint rowLimit, bool recursiveAll, uint? pagingIdStartingPosition,
			Dictionary<string, string> orderByFields = null)
		{
			// The field collection must be loaded before the CAML query is built and before
			// List.Fields is enumerated below, which costs its own round trip.
			Context.ClientContext.Load(List, l => l.Fields);
			Context.ClientContext.ExecuteQuery();

			// Every search field is compared with the "Eq" operator; Filter, the paging start and
			// the ordering are passed through to the query builder.
			var query = CamlQueryFunctions.CreateCamlQuery(rowLimit, fields, "Eq", List, folder, recursiveAll, Filter,
				pagingIdStartingPosition, orderByFields);

			// Beyond the default properties, the content type and its id plus the parent list's id
			// and root folder name and URL are requested.
			var fieldsToIncludeIQueryableBase = List.GetItems(query).IncludeWithDefaultProperties(
				li => li.ContentType,
				li => li.ParentList.RootFolder.Name,
				li => li.ContentType.Id,
				li => li.ParentList.RootFolder.ServerRelativeUrl,
				li => li.ParentList.Id);

			// The File is requested only when asked for.
			if (includeFile)
			{
				fieldsToIncludeIQueryableBase = fieldsToIncludeIQueryableBase.Include(li => li.File);
			}

			//Collection(Microsoft.SharePoint.Client.Field)) . Each (Microsoft.SharePoint.Client.Field) is turned into a method that uses the title of the field.
			foreach (var field in List.Fields)
			{
				fieldsToIncludeIQueryableBase.Concat(
					fieldsToIncludeIQueryableBase.Include(li => li[field.Title]));
			}

			// LoadQuery's result is filled only once ExecuteQuery completes, so ToList must follow
			// it.
			var returnedItems = Context.ClientContext.LoadQuery(fieldsToIncludeIQueryableBase);
			Context.ClientContext.ExecuteQuery();
			var listItems = returnedItems.ToList();

			foreach (var listItem in listItems)
			{
				FormatDateTimeFieldValues(listItem);
			}

			return listItems;
		}

		/// <summary>
		/// Fetch a list of items that match the passed in fields
		/// </summary>
		/// <param name="folder">The folder to search</param>
		/// <param name="fields">Fields to match</param>
		internal IList<ListItem> GetListItems(IList<RuntimeField> fields, string folder, bool includeFile,
			uint rowLimit, FileSystemObjectType fsoType, bool recursiveAll, uint? pagingIdStartingPosition,
			Dictionary<string, string> orderByFields = null)
		{
			// Same steps as the other overload, except that results are limited to one
			// FileSystemObjectType and the parent list's BaseType is also loaded.
			Context.ClientContext.Load(List, l => l.Fields);
			Context.ClientContext.ExecuteQuery();

			var query = CamlQueryFunctions.CreateCamlQuery(rowLimit, fields, "Eq", List, folder, recursiveAll, Filter,
				pagingIdStartingPosition, orderByFields);

			// The Where clause keeps only items whose FileSystemObjectType equals fsoType, for
			// example only files or only folders.
			var fieldsToIncludeIQueryableBase = List.GetItems(query).IncludeWithDefaultProperties(
					li => li.ParentList.BaseType,
					li => li.ContentType,
					li => li.ParentList.RootFolder.Name,
					li => li.ContentType.Id,
					li => li.ParentList.RootFolder.ServerRelativeUrl,
					li => li.ParentList.Id)
				.Where(li => li.FileSystemObjectType == fsoType);

			if (includeFile)
			{
				fieldsToIncludeIQueryableBase = fieldsToIncludeIQueryableBase.Include(li => li.File);
			}

			//Collection(Microsoft.SharePoint.Client.Field)) . Each (Microsoft.SharePoint.Client.Field) is turned into a method that uses the title of the field. 
			foreach (var field in List.Fields)
			{
				fieldsToIncludeIQueryableBase.Concat(
					fieldsToIncludeIQueryableBase.Include(li => li[field.Title]));
			}

			var returnedItems = Context.ClientContext.LoadQuery(fieldsToIncludeIQueryableBase);
			Context.ClientContext.ExecuteQuery();

			// The loaded result is reused when it already is an IList, otherwise it is copied into
			// a new list.
			var listItems = returnedItems as IList<ListItem> ?? returnedItems.ToList();

			if (listItems.Any())
			{
				foreach (var listItem in listItems)
				{
					FormatDateTimeFieldValues(listItem);
				}
			}

			return listItems;
		}

		/// <summary>
		/// Update document metadata fields.
		/// </summary>
		/// <param name="listItem">ListItem to apply updates to</param>
		/// <param name="contentType">ContentType to update</param>
		/// <param name="metadataFields">Fields to update</param>
		internal void UpdateMetadataFields(ListItem listItem, ContentType contentType, IList<RuntimeField> metadataFields)
		{
			// Single and multi-value taxonomy fields named in the input are set to null first;
			// entries with a null TypeAsString are skipped.
			foreach (var item in (metadataFields ?? Enumerable.Empty<RuntimeField>()).Where(item => item.TypeAsString != null && (item.TypeAsString.Equals("TaxonomyFieldType") || item.TypeAsString.Equals("TaxonomyFieldTypeMulti"))))
			{
				listItem[item.InternalName] = null;
			}

			if (contentType != null)
			{
				listItem["ContentTypeId"] = contentType.Id;
			}

			if (metadataFields != null && metadataFields.Any())
			{
				ContentType ct = null;
				// A ContentType entry's value is resolved against the item's parent list and
				// passed to UpdateFieldValue separately from the contentType argument.
				var ctfield = metadataFields.Where(rtf => rtf.InternalName.Equals("ContentType"));
				if (ctfield.Any())
				{
					ct = GetContentType(listItem.ParentList, ctfield.First().Value.ToString());
				}

				var FileLeafRef = metadataFields.Where(rtf => rtf.InternalName.Equals("LinkFilename")).ToList();
				if (FileLeafRef.Any())
				{
					listItem["FileLeafRef"] = FileLeafRef.First().Value;
				}

				// This runs after the LinkFilename step, so when both entries are present the
				// K2_Int_NewName value is the one kept in FileLeafRef.
				var fileRenameActivityConfigOptions = metadataFields.Where(rtf => rtf.InternalName.Equals("K2_Int_NewName")).ToList();
				if (fileRenameActivityConfigOptions.Any())
				{
					listItem["FileLeafRef"] = fileRenameActivityConfigOptions.First().Value;
				}

				// Field definitions come from the given content type when there is one, otherwise
				// from the whole list.
				UpdateFieldValue(listItem, metadataFields, contentType == null ? this.List.Fields : contentType.Fields, ct, contentType);
			}
		}
		#endregion
	}
}
