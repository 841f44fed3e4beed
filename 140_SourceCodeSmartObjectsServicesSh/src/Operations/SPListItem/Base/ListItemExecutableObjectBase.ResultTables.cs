/*
 * Turns SharePoint list items, documents, files and attachments into ADO.NET DataTables whose
 * columns are the executing SmartObject method's return properties. Two fill paths run side by
 * side: client-object-model ListItem values go through AddFieldValue, which branches on each
 * value's CLR type, and REST RuntimeField values go through AddFieldValueREST, which branches on
 * the field's TypeAsString. Each row builder offers a property to a special or service-defined
 * handler first and reads the plain field value only when that handler declines. An item's
 * all-day-event flag is worked out once per row and then changes how EventDate, StartDate and
 * EndDate are converted. Small single-row builders produce ID, file name and link tables for
 * create, upload and attachment results.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using Newtonsoft.Json.Linq;
using System.Xml;
using SourceCode.SharePoint15.Client.Shared.RegionalSettings;
using FileProperty = SourceCode.SmartObjects.Services.ServiceSDK.Objects.FileProperty;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Base
{
    public abstract partial class ListItemExecutableObjectBase
    {
        /// <summary>
        /// A null or empty item list gives a table with no columns at all. Otherwise one row is
        /// built per item, and the same filtered property list is used for the columns and for
        /// filling each row, so the two stay in step.
        /// </summary>
        internal DataTable BuildDynamicResultTable(IList<ListItem> listItemCollection, IOperationContext operationContext)
        {
            if (listItemCollection == null || !listItemCollection.Any())
                return new DataTable();

            // Return properties are narrowed to the plan's view fields before the table is
            // created, so properties outside the view get no column and are never written.
            var returns = RuntimeHelper.FilterReturnPropertiesByViewFields((List<string>)operationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData.ViewFields, operationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties());
            var resultTable = RuntimeHelper.InstantiateResultTable(returns);

            foreach (var item in listItemCollection)
            {
                CreateTableRowForFields(resultTable, item, returns);
            }

            return resultTable;
        }

        /// <summary>
        /// Documents that lack a file, its contents or its list item are skipped. The row builder
        /// needs all three: the file name and bytes for File or Document properties, and the list
        /// item for the other columns.
        /// </summary>
        internal DataTable BuildReturnResultTable(IEnumerable<FileInfoStruct> documentsColl, IList<Property> returns)
        {
            var resultTable = RuntimeHelper.InstantiateResultTable(returns);
            foreach (var document in documentsColl)
            {
                if (document.File != null && document.FileContents != null && document.ListItem != null)
                {
                    CreateTableRowForFields(resultTable, document, returns);
                }
            }
            return resultTable;
        }

        /// <summary>
        /// Builds one row with ID and LinkToItem columns for a created or updated item. A null item
        /// gives a table with no columns and no rows.
        /// </summary>
        internal DataTable BuildIdAndLinkToItemResultTable(ListItem item)
        {
            using (var resultTable = new DataTable("ResultTable") {Locale = CultureInfo.InvariantCulture})
            {
                if (item == null)
                    return resultTable;

                var row = resultTable.NewRow();

                resultTable.Columns.Add("ID");
                resultTable.Columns.Add("LinkToItem");

                // Invariant culture keeps the ID text independent of the server's regional
                // settings.
                row["ID"] = item.Id.ToString(CultureInfo.InvariantCulture);
                row["LinkToItem"] = GetLinkToItemValue(item, false);

                resultTable.Rows.Add(row);

                return resultTable;
            }
        }
        
        /// <summary>
        /// Holds only a LinkToItem column. The link is built for a document set using the class's
        /// ContentType.
        /// </summary>
        internal DataTable BuildIdAndLinkToItemResultTableForDocumentSet(ListItem item)
        {
            using (var resultTable = new DataTable("ResultTable") {Locale = CultureInfo.InvariantCulture})
            {
                if (item == null)
                    return resultTable;

                var row = resultTable.NewRow();

                resultTable.Columns.Add("LinkToItem");

                row["LinkToItem"] = GetLinkToDocumentSetValue(item, ContentType, false);

                resultTable.Rows.Add(row);

                return resultTable;
            }
        }

        /// <summary>
        /// A null file gives an empty table. Otherwise the work goes to the overload that takes the
        /// file's list item ID, its name and its document link.
        /// </summary>
        internal DataTable BuildIdAndFilenameAndLinkResultTable(File file)
        {
            using (var resultTable = new DataTable {Locale = CultureInfo.InvariantCulture})
            {
                if (file == null)
                    return resultTable;

                return BuildIdAndFilenameAndLinkResultTable(file.ListItemAllFields.Id, file.Name, GetLinktoDocumentValue(file.ListItemAllFields));
            }
        }

        /// <summary>
        /// Same pattern as the method above, without the ID: a null file gives an empty table, and
        /// any other file goes to the name-and-link overload.
        /// </summary>
        internal DataTable BuildFilenameAndLinkResultTable(File file)
        {
            using (var resultTable = new DataTable {Locale = CultureInfo.InvariantCulture})
            {
                if (file == null)
                    return resultTable;

                return BuildFilenameAndLinkResultTable(file.Name, GetLinktoDocumentValue(file.ListItemAllFields));
            }
        }

        /// <summary>
        /// Reads the value under fieldName when one is given and under the property name otherwise.
        /// A missing key becomes an ArgumentException whose message names the field that was looked
        /// up. A null value writes nothing, so the column keeps its default DBNull.
        /// </summary>
        internal void AddFieldValue(DataRow newRow, Property prop, ListItem listItem, bool allDayEvent, string fieldName = "")
        {
            object fieldValue;
            try
            {
                fieldValue = string.IsNullOrEmpty(fieldName)
                    ? listItem.FieldValues[prop.Name]
                    : listItem.FieldValues[fieldName];
            }
            catch (KeyNotFoundException ex)
            {
                throw new ArgumentException(
                    string.Format(SourceCode.SmartObjects.Services.SharePoint.Properties.Resources.error_FieldNotFound,
                                  string.IsNullOrEmpty(fieldName) ? prop.Name : fieldName), ex);
            }

            if (fieldValue == null)
                return;

            // Matches the exact runtime type name, so arrays are matched by names with brackets,
            // and a FieldUserValue, which derives from FieldLookupValue, reaches its own user
            // branch and not the lookup branch.
            switch (fieldValue.GetType().Name)
            {
                case "FieldLookupValue[]":
                    AddFieldLookupValueMulti(newRow, prop, fieldValue, false);
                    break;
                case "FieldLookupValue":
                    AddFieldLookupValue(newRow, prop, fieldValue);
                    break;
                case "FieldUrlValue":
                    newRow[prop.Name] = GetUrlFieldValue(fieldValue, false);
                    break;
                case "FieldUserValue[]":
                    AddFieldUserValueMulti(newRow, prop, fieldValue);
                    break;
                case "FieldUserValue":
                    var fieldValueTemp = (FieldUserValue)fieldValue;
                    // A single user value is passed on as its lookup ID text plus its display
                    // value, and the configuration decides how ParseLookupField combines them.
                    RuntimeHelper.ParseLookupField(SharePointService.Configuration.ParseLookupFieldValues, newRow, prop.Name, fieldValueTemp.LookupId.ToString(CultureInfo.InvariantCulture), fieldValueTemp.LookupValue, false);
                    break;
                // For all-day events only EventDate, StartDate and EndDate are adjusted. The
                // converted value is read as clock time in the site's .NET time zone and moved to
                // UTC. In a UTC+2 zone, a converted 00:00 becomes 22:00 of the previous day,
                // stored with Unspecified kind. The inner break leaves the switch, so the line
                // after the block is skipped.
                case "DateTime":
                    {
                        if (allDayEvent)
                        {
                            if (prop.Name.Equals("EventDate", StringComparison.OrdinalIgnoreCase) || prop.Name.Equals("StartDate", StringComparison.OrdinalIgnoreCase) || prop.Name.Equals("EndDate", StringComparison.OrdinalIgnoreCase))
                            {
                                var dt = SourceCode.SharePoint15.Client.Shared.DateTimeFunctions.ConvertFromSharePointDateTime(fieldValue, SharePointRegionalSettings.SharePointTimeZoneInfo.SharePointTimeZoneId);
                                var timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(SharePointRegionalSettings.SharePointTimeZoneInfo.DotNetTimeZoneId);
                                var timeZone = TimeZoneInfo.ConvertTime(new DateTime(dt.Ticks, DateTimeKind.Unspecified), timeZoneInfo, TimeZoneInfo.Utc);
                                newRow[prop.Name] = new DateTime(timeZone.Ticks, DateTimeKind.Unspecified);
                                break;
                            }
                        }
                        // Every other DateTime value, including all-day items' other date fields,
                        // gets only the SharePoint time-zone conversion.
                        newRow[prop.Name] = SourceCode.SharePoint15.Client.Shared.DateTimeFunctions.ConvertFromSharePointDateTime(fieldValue, SharePointRegionalSettings.SharePointTimeZoneInfo.SharePointTimeZoneId);
                    }
                    break;
                default:
                    // Any type not listed above is passed, together with the whole list item, to
                    // AssignFromTypeAsString.
                    AssignFromTypeAsString(newRow, prop, listItem, fieldValue);
                    break;

            }
        }
        /// <summary>
        /// Returns at once when the field or its TypeAsString is null. A null value stops
        /// processing only when there are no associated runtime fields, because computed or lookup
        /// fields can still build output from those. That is why several cases below check for null
        /// separately.
        /// </summary>
        internal void AddFieldValueREST(DataRow newRow, Property prop, RuntimeField runtimeField, bool allDayEvent, bool isLookupThresholdSafe = false)
        {
            //check to see if value is null and we don't have any associated runtime fields... since computedrunttimefields will have associated runtimefields that we should evaluate
            if (runtimeField == null || runtimeField.TypeAsString==null) 
                return;
            if (runtimeField.Value == null)
                if (runtimeField.AssociatedRuntimeFields==null || runtimeField.AssociatedRuntimeFields.Count <= 0)
                    return;
            switch (runtimeField.TypeAsString.ToUpper(CultureInfo.InvariantCulture))
            {
                case "BOOLEAN":
                    if (runtimeField.Value == null)
                        break;
                    // Only "1", or "yes" and "true" in any letter case, count as true. Any other
                    // text, such as "0" or "no", writes false.
                    if (runtimeField.Value.ToString().Equals("1") || runtimeField.Value.ToString().Equals("yes", StringComparison.OrdinalIgnoreCase) || runtimeField.Value.ToString().Equals("true", StringComparison.OrdinalIgnoreCase))
                        newRow[prop.Name] = true;
                    else
                        newRow[prop.Name] = false;
                    break;
                case "NOTE":
                    if (runtimeField.Value == null)
                        break;
                    AddNoteFieldValue(newRow, prop, runtimeField.Value.ToString());
                    break;
                // Lookup and user fields share the same two helpers. The fourth argument is true
                // only for USER and USERMULTI.
                case "LOOKUPMULTI":
                    AddFieldLookupValueMultiREST(newRow, prop, runtimeField, false, isLookupThresholdSafe);
                    break;
                case "LOOKUP":
                    AddFieldLookupValueREST(newRow, prop, runtimeField, false, isLookupThresholdSafe);
                    break;
                case "USER":
                    AddFieldLookupValueREST(newRow, prop, runtimeField, true, isLookupThresholdSafe);
                    break;

                case "URL":
                    newRow[prop.Name] = GetUrlFieldValueREST(runtimeField, false);
                    break;
                case "USERMULTI":
                    AddFieldLookupValueMultiREST(newRow, prop, runtimeField, true, isLookupThresholdSafe);
                    break;
                // The REST all-day branch matches the client-object-model branch above. The
                // ordinary path at the end of this case takes its time zone from Context, not from
                // SharePointRegionalSettings.
                case "DATETIME":
                    if (runtimeField.Value == null)
                        break;
                    {
                        if (allDayEvent)
                        {
                            if (prop.Name.Equals("EventDate", StringComparison.OrdinalIgnoreCase) || prop.Name.Equals("StartDate", StringComparison.OrdinalIgnoreCase) || prop.Name.Equals("EndDate", StringComparison.OrdinalIgnoreCase))
                            {
                                var dt = SourceCode.SharePoint15.Client.Shared.DateTimeFunctions.ConvertFromSharePointDateTime(runtimeField, SharePointRegionalSettings.SharePointTimeZoneInfo.SharePointTimeZoneId);
                                var timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(SharePointRegionalSettings.SharePointTimeZoneInfo.DotNetTimeZoneId);
                                var timeZone = TimeZoneInfo.ConvertTime(new DateTime(dt.Ticks, DateTimeKind.Unspecified), timeZoneInfo, TimeZoneInfo.Utc);
                                newRow[prop.Name] = new DateTime(timeZone.Ticks, DateTimeKind.Unspecified);
                                break;
                            }
                        }
                        newRow[prop.Name] = SourceCode.SharePoint15.Client.Shared.DateTimeFunctions.ConvertFromSharePointDateTime(runtimeField, Context.SharePointTimeZoneInfo.SharePointTimeZoneId);
                    }
                    break;
                case "CURRENCY":
                     newRow[prop.Name] =Convert.ToDouble(runtimeField.Value, CultureInfo.InvariantCulture); //The values that come in will always be in invariant culture
                     break;
                case "NUMBER":
                    var numberValue = Convert.ToDouble(runtimeField.Value, CultureInfo.InvariantCulture); //The values that come in will always be in invariant culture
                    newRow[prop.Name] = numberValue;
                    break;
                case "MULTICHOICE":
                    if (runtimeField.Value == null)
                        break;
                    newRow[prop.Name] = (runtimeField.Value).ToString();
                    break;
                // Computed fields write nothing here.
                case "COMPUTED":
                    break;
                // Any other non-null value is stored as its ToString text.
                default:
                    if (runtimeField.Value!=null)
                      newRow[prop.Name] = (runtimeField.Value).ToString();
                    break;
               
            }
            

        }
        /// <summary>
        /// Adds one row per attachment through the two-argument row overload. The returns list is
        /// used only to create the columns.
        /// </summary>
        internal DataTable BuildAttachmentResultTable(FileInfoStruct[] attachments, IList<Property> returns)
        {
            var resultTable = RuntimeHelper.InstantiateResultTable(returns);

            foreach (var attachment in attachments)
            {
                CreateTableRowForFields(resultTable, attachment);
            }

            return resultTable;
        }

        /// <summary>
        /// Each attachment File becomes a row, and every row is tagged with the same parent list
        /// item ID.
        /// </summary>
        internal DataTable BuildAttachmentsListResultTable(int listItemId, List<File> attachments, IList<Property> returns)
        {
            var resultTable = RuntimeHelper.InstantiateResultTable(returns);

            foreach (var attachment in attachments)
            {
                CreateTableRowForFields(resultTable, attachment, listItemId);
            }

            return resultTable;
        }

        /// <summary>
        /// Appends attachment rows to a table that already exists, so results for several list
        /// items can be gathered into one table. A null table throws ArgumentNullException before
        /// any row is added.
        /// </summary>
        internal DataTable AddAttachmentsListResultTable(DataTable dt, int listItemId, List<File> attachments, IList<Property> returns)
        {
            if (dt == null)
                throw new ArgumentNullException("dt");

            foreach (var attachment in attachments)
            {
                CreateTableRowForFields(dt, attachment, listItemId);
            }

            return dt;
        }

        /// <summary>
        /// Unlike the ID-and-link builders, a null file throws an exception carrying the
        /// document-not-found message instead of returning an empty table. The link is built from
        /// the file's list item.
        /// </summary>
        internal DataTable BuildLinkToItemTable(File file)
        {
            using (var resultTable = new DataTable("ResultSet") {Locale = CultureInfo.InvariantCulture})
            {
                if (file == null)
                    throw new Exception(string.Format(CultureInfo.InvariantCulture,
                                                      SourceCode.SmartObjects.Services.SharePoint.Properties.Resources.
                                                          error_DocumentNotFoundErrorMessage));

                var row = resultTable.NewRow();

                resultTable.Columns.Add("LinkToItem");

                row["LinkToItem"] = GetLinktoDocumentValue(file.ListItemAllFields, false);

                resultTable.Rows.Add(row);

                return resultTable;
            }
        }

        /// <summary>
        /// Builds one row with the attachment's name and a link built from the File itself, since
        /// an attachment has no list item fields of its own.
        /// </summary>
        internal DataTable BuildLinkToAttachmentTable(File file)
        {
            using (var resultTable = new DataTable("ResultSet") {Locale = CultureInfo.InvariantCulture})
            {
                var row = resultTable.NewRow();

                resultTable.Columns.Add("LinkFilename");
                resultTable.Columns.Add("LinkToItem");
                row["LinkFilename"] = file.Name;
                row["LinkToItem"] = GetLinktoDocumentValue(file, false);

                resultTable.Rows.Add(row);

                return resultTable;
            }
        }
        /// <summary>
        /// Same as BuildLinkToItemTable, but takes the list item directly. A null item throws the
        /// document-not-found exception.
        /// </summary>
        internal DataTable BuildLinkToItemTableListItem(ListItem listItem)
        {
            using (var resultTable = new DataTable("ResultSet") {Locale = CultureInfo.InvariantCulture})
            {
                if (listItem == null)
                    throw new Exception(string.Format(CultureInfo.InvariantCulture,
                                                      SourceCode.SmartObjects.Services.SharePoint.Properties.Resources.
                                                          error_DocumentNotFoundErrorMessage));

                var row = resultTable.NewRow();

                resultTable.Columns.Add("LinkToItem");

                row["LinkToItem"] = GetLinktoDocumentValue(listItem, false);

                resultTable.Rows.Add(row);

               
                return resultTable;
            }
        }
        /// <summary>
        /// The first pass looks for fAllDayEvent and uses bool.Parse, so "True" or "false" in any
        /// letter case work and any other text throws FormatException. Each return property is then
        /// offered to AddSpecialRESTFieldValue. If that declines, the first runtime field whose
        /// internal name matches the property, ignoring case, supplies the value.
        /// </summary>
        internal void CreateTableRowForRESTFields(DataTable dt, IOperationContext operationContext, List<RuntimeField> runtimeFields, bool isLookupThresholdSafe = false)
        {
            DataRow row = dt.NewRow();
            string listName = operationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData.ListName;
            var allDayEvent = false;
            foreach (var runtimeField in runtimeFields)
            {
                if (runtimeField.InternalName.Equals("fAllDayEvent", StringComparison.OrdinalIgnoreCase) && runtimeField.Value != null)
                {
                    allDayEvent = bool.Parse(runtimeField.Value.ToString());
                    break;
                }
            }

            foreach (var prop in operationContext.ServiceAssemblyBase.GetExecutingMethodReturnProperties())
            {
                bool isFieldValuePresent = false;

                if (!AddSpecialRESTFieldValue(runtimeFields, row, prop, listName, operationContext))
                {
                    foreach (var runtimeField in runtimeFields)
                    {
                        if (runtimeField.InternalName.Equals(prop.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            AddFieldValueREST(row, prop, runtimeField, allDayEvent, isLookupThresholdSafe);
                            isFieldValuePresent = true;
                            break;
                        }
                    }

                    //This if block is to support lookup columns in grids
                    if(!isFieldValuePresent && prop.MetaData.ServiceProperties["readonly"] != null && bool.Parse(prop.MetaData.ServiceProperties["readonly"].ToString()) && prop.MetaData.DisplayName.Contains(":"))
                    {
                        foreach (var runtimeField in runtimeFields)
                        {
                            // Both sides must be lookups, and the runtime field must carry the
                            // associated fields that hold the projected values.
                            if (runtimeField.AssociatedRuntimeFields !=null && runtimeField.AssociatedRuntimeFields.Count > 0 && runtimeField.TypeAsString.Equals("lookup", StringComparison.OrdinalIgnoreCase) &&
                                                    prop.MetaData.ServiceProperties["typeasstring"].ToString().Equals("lookup", StringComparison.OrdinalIgnoreCase) &&
                                                        runtimeField.TypeAsString.Equals("lookup", StringComparison.OrdinalIgnoreCase))
                            {

                                foreach (RuntimeField associatedField in runtimeField.AssociatedRuntimeFields)
                                {
                                    // Rebuilds the encoded column name. Lookup "Customer" with
                                    // associated "Title" gives "Customer_x003a_Title", which
                                    // XmlConvert.DecodeName turns into "Customer:Title" so it can
                                    // be compared with the property's display name. Any
                                    // "OData__UI" text is removed first.
                                    var internalName = string.Format(CultureInfo.InvariantCulture, "{0}_x003a_{1}", runtimeField.DisplayName, associatedField.DisplayName);

                                    if (internalName.Contains("OData__UI"))
                                        internalName = internalName.Replace("OData__UI", string.Empty);

                                    internalName = XmlConvert.DecodeName(internalName);

                                    // There is no break here, so if several associated fields
                                    // decode to the same display name, the value of the last one
                                    // is kept.
                                    if (internalName!=null && internalName.Equals(prop.MetaData.DisplayName, StringComparison.OrdinalIgnoreCase))
                                    {
                                         row[prop.Name] = associatedField.Value;
                                    }
                                }
                            }
                        } 
                    }
                }
            }

            // A row is added on every call, even when no property received a value.
            dt.Rows.Add(row);
        }

        /// <summary>
        /// A null item adds no row. The item counts as an all-day event only when fAllDayEvent
        /// reads "yes" or "True" in any letter case.
        /// </summary>
        internal void CreateTableRowForFields(DataTable dt, ListItem listItem, IList<Property> returns)
        {
            if (listItem == null)
                return;

            var allDayEvent = false;

            if (listItem.FieldValues.ContainsKey("fAllDayEvent") && listItem["fAllDayEvent"] != null)
            {
                if (listItem["fAllDayEvent"].ToString().Equals("yes", StringComparison.OrdinalIgnoreCase) || listItem["fAllDayEvent"].ToString().Equals("True", StringComparison.OrdinalIgnoreCase))
                {
                    allDayEvent = true;
                }
            }

            DataRow row = dt.NewRow();

            foreach (var prop in returns)
            {
                // The ContainsKey check makes properties with no loaded field stay DBNull, instead
                // of reaching AddFieldValue and throwing its field-not-found ArgumentException.
                if(!AddSpecialFieldValue(listItem, row, prop) && listItem.FieldValues.ContainsKey(prop.Name))
                {
                    AddFieldValue(row, prop, listItem, allDayEvent);
                }
            }
            dt.Rows.Add(row);
        }

        /// <summary>
        /// Virtual so that derived operations can change how document rows are built. Callers pass
        /// only documents whose file, contents and list item are all set.
        /// </summary>
        internal virtual void CreateTableRowForFields(DataTable dt, FileInfoStruct document, IList<Property> returns)
        {
            var row = dt.NewRow();

            foreach (var prop in returns)
            {
                // Properties typed File or Document receive the file wrapped as a FileProperty,
                // with the name and Base64 contents, and the continue skips the list-field path
                // for them.
                if(prop.MetaData.ServiceProperties["typeasstring"] != null)
                {
                    if (prop.MetaData.ServiceProperties["typeasstring"].ToString().Equals("File") || prop.MetaData.ServiceProperties["typeasstring"].ToString().Equals("Document"))
                    {
                        // if the property is a file, encode and add it to the table
                        var fileProp = new FileProperty
                        (
                            prop.Name,
                            new MetaData(),
                            document.File.Name,
                            Convert.ToBase64String(document.FileContents)
                        );
                        row[prop.Name] = fileProp.Value;

                        continue;
                    }
                }
                // Every other property takes its value from the document's list item. All-day
                // handling is off for documents.
                if (!AddSpecialFieldValue(document.ListItem, row, prop) && document.ListItem.FieldValues.ContainsKey(prop.Name))
                {
                    AddFieldValue(row, prop, document.ListItem, false);
                }
            }

            dt.Rows.Add(row);
        }

        /// <summary>
        /// Runs only when the property's servicedefined flag is true, and that flag is cast
        /// directly to bool. It returns true for every service-defined property, even one whose
        /// type matches neither case, so the caller will not fill it from the fields either.
        /// </summary>
        internal bool AddServiceDefinedRESTFieldValue(List<RuntimeField> runtimeFields, DataRow newRow, Property prop, string listName, IOperationContext operationContext)
        {
            var isSpecialFieldAdded = false;
            bool isLibrary = operationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData.IsLibrary;
            if (prop.MetaData.ServiceProperties["servicedefined"] != null && (bool)prop.MetaData.ServiceProperties["servicedefined"])
            {
                switch (prop.MetaData.ServiceProperties["typeasstring"].ToString())
                {
                    case "Folder":
                        {
                            // Keeps only the last segment of FileDirRef. For example,
                            // "/Lists/Tasks/Q1" gives "Q1". When that segment equals the list
                            // name, the item sits at the list root and no folder value is written.
                            var folderPath = RuntimeHelper.GetRuntimeFieldByEntityPropertyName(runtimeFields, "FileDirRef").Value.ToString().Split('/').Last();
                            newRow[prop.Name] = folderPath.Equals(listName) ? null : folderPath;
                        }
                        break;
                    case "Link":
                        // The plan's IsLibrary flag decides between the document link and the item
                        // link.
                        if (isLibrary)
                        {
                            newRow[prop.Name] = GetLinkToRESTDocumentValue(runtimeFields, false);
                        }
                        else
                            newRow[prop.Name] = GetLinkToRESTItemValue(runtimeFields, false);
                        break;
                }
                isSpecialFieldAdded = true;
            }
            return isSpecialFieldAdded;
        }
        /// <summary>
        /// Client-object-model counterpart of the REST method above. It reads the item's parent
        /// list instead of plan data, and it also returns true for any service-defined property.
        /// </summary>
        internal bool AddServiceDefinedFieldValue(ListItem listItem, DataRow newRow, Property prop)
        {
            var isSpecialFieldAdded = false;

            if (prop.MetaData.ServiceProperties["servicedefined"] != null && (bool)prop.MetaData.ServiceProperties["servicedefined"])
            {
                switch (prop.MetaData.ServiceProperties["typeasstring"].ToString())
                {
                    case "Folder":
                        // Removes the root folder's server-relative URL from FileDirRef. With a
                        // root of "/Lists/Tasks" and a FileDirRef of "/Lists/Tasks/Q1", the text
                        // "/Q1" is passed to GetFormattedRelativeUrl.
                        newRow[prop.Name] = UrlFunctions.GetFormattedRelativeUrl(listItem.FieldValues["FileDirRef"].ToString().Replace(listItem.ParentList.RootFolder.ServerRelativeUrl, ""), false);
                        break;
                    case "Link":
                        // Document libraries get a document link, and every other list base type
                        // gets an item link.
                        if (listItem.ParentList.BaseType == BaseType.DocumentLibrary)
                            newRow[prop.Name] = GetLinktoDocumentValue(listItem, false);
                        else
                            newRow[prop.Name] = GetLinkToItemValue(listItem, false);
                        break;
                }
                isSpecialFieldAdded = true;
            }

            return isSpecialFieldAdded;
        }
    }
}
