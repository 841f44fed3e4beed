/*
 * Writes incoming metadata values onto a SharePoint list item through the client object model, as
 * one part of a partial class. UpdateMetadataFields reads the item, list, input fields and
 * optional content type from the plan data, clears taxonomy fields, sets the content type id and
 * file name, then hands off to UpdateFieldValue. UpdateFieldValue resolves every user-typed input
 * into FieldUserValue lists first, then walks the target fields, matches each to an input by
 * internal name and passes it to AssignFieldValue, which dispatches on the input's type string.
 * Recurrence data goes through AssignRecurrence, which derives EndDate from the recurrence XML and
 * sets time zone values. ApproveContent sets moderation fields and commits them with Update and
 * ExecuteQuery.
 */
namespace SourceCode.SharePoint15.Client.CSOMFunctions.Bases
{
    using Global;
    using Microsoft.SharePoint.Client;
    using Microsoft.SharePoint.Client.Taxonomy;
    using SourceCode.Logging;
    using SourceCode.SharePoint15.Client.Extensions.System;
    using SourceCode.SharePoint15.Client.Properties;
    using SourceCode.SharePoint15.Client.Shared;
    using SourceCode.SmartObjects.Client;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    using SPClientExtensions = Shared.SPClientExtensions;

    public partial class ListItemBaseFunctions : ListBaseFunctions
    {
        #region public methods

        /// <summary>
        /// Only sets values on the in-memory ListItem; nothing here calls Update or ExecuteQuery,
        /// so the caller must commit the item afterwards.
        /// </summary>
        public void UpdateMetadataFields(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            var planData = clientExecutionPlanContext.PlanData;
            ListItem listItem = planData.ListItem;
            List list = planData.List;
            IList<RuntimeField> metadataFields = planData.Fields;

            // A null field list is treated as empty here, so the clearing loop and the content
            // type step still run before the early return below.
            foreach (var item in (metadataFields ?? Enumerable.Empty<RuntimeField>()).Where(item => item.TypeAsString != null && (item.TypeAsString.Equals("TaxonomyFieldType") || item.TypeAsString.Equals("TaxonomyFieldTypeMulti"))))
            {
                listItem[item.InternalName] = null;
            }

            ContentType contentType = null;
            // The explicit cast to ClientExecutionPlanContext throws InvalidCastException if the
            // context is some other implementation of the interface.
            if (((ClientExecutionPlanContext)clientExecutionPlanContext).PropertyExistsInPlanData("ContentType"))
            {
                contentType = planData.ContentType;
                listItem["ContentTypeId"] = contentType.Id;
            }

            // ContentTypeId has already been set at this point, so a plan that only changes the
            // content type still takes effect.
            if (metadataFields == null || !metadataFields.Any())
            {
                return;
            }

            ContentType cType = null;
            // An input field named ContentType is resolved to a content type object on the item's
            // parent list; UpdateFieldValue later writes its Id instead of the raw value.
            var rtfCType = metadataFields.Where(rtf => rtf.InternalName.Equals("ContentType"));
            if (rtfCType.Any())
            {
                cType = GetContentType(listItem.ParentList, rtfCType.First().Value.ToString());
            }

            // FileLeafRef precedence: LinkFilename is written first and K2_Int_NewName overwrites
            // it; with LinkFilename "a.docx" and K2_Int_NewName "b.docx" the item ends up named
            // "b.docx".
            var linkFileNames = metadataFields.Where(rtf => rtf.InternalName.Equals("LinkFilename")).ToList();
            if (linkFileNames.Any())
            {
                listItem["FileLeafRef"] = linkFileNames.First().Value;
            }

            var k2NewName = metadataFields.Where(rtf => rtf.InternalName.Equals("K2_Int_NewName")).ToList();
            if (k2NewName.Any())
            {
                listItem["FileLeafRef"] = k2NewName.First().Value;
            }
            else
            {
                // Without a K2_Int_NewName input, the plan's NewName is used instead and can still
                // overwrite a LinkFilename value.
                if (k2NewName.Count <= 0 && ((ClientExecutionPlanContext)clientExecutionPlanContext).PropertyExistsInPlanData("NewName"))
                {
                    // Any exception while reading NewName is swallowed, leaving FileLeafRef as it
                    // was.
                    try
                    {
                        var fieldValue = planData.NewName;
                        listItem["FileLeafRef"] = fieldValue;
                    }
                    catch
                    {
                    }
                }
            }

            // The candidate fields are the plan content type's fields when one was supplied,
            // otherwise the whole list's fields; cType (from the input values) and contentType
            // (from the plan data) are passed separately.
            UpdateFieldValue(clientExecutionPlanContext, listItem, metadataFields, contentType == null ? list.Fields : contentType.Fields, cType, contentType);
        }

        /// <summary>
        /// Writes the enum's integer value as the moderation status and sends it to the server
        /// right away with its own ExecuteQuery round trip.
        /// </summary>
        internal void ApproveContent(ListItem listItem, string approverComments, ContentApprovalTypes type)
        {
            listItem["_ModerationStatus"] = (int)type;
            listItem["_ModerationComments"] = approverComments;
            listItem.Update();
            this.Context.ClientContext.ExecuteQuery();
        }

        #endregion public methods

        #region private methods

        /// <summary>
        /// Passes null for the context, so every step that reads the context receives null.
        /// </summary>
        private void UpdateFieldValue(ListItem listItem, IList<RuntimeField> metadataFields, IEnumerable<Field> fields, ContentType cType, ContentType contentType)
        {
            this.UpdateFieldValue(null, listItem, metadataFields, fields, cType, contentType);
        }

        private void UpdateFieldValue(IClientExecutionPlanContext clientExecutionPlanContext, ListItem listItem, IList<RuntimeField> metadataFields, IEnumerable<Field> fields, ContentType cType, ContentType contentType)
        {
            // The all-day flag is read once up front so date and recurrence assignments see it no
            // matter where fAllDayEvent falls in the field loop.
            var allDayEvent = false;
            var rtfAllDayEvent = metadataFields.FirstOrDefault(item => item.InternalName.Equals("fAllDayEvent"));
            if (rtfAllDayEvent != null)
            {
                allDayEvent = rtfAllDayEvent.Value.ToString().CastToBool();
            }

            // Keyed by input internal name; Dictionary.Add throws ArgumentException if two
            // user-typed inputs share an internal name.
            var userFieldDetails = new Dictionary<string, List<FieldUserValue>>();
            foreach (var item in metadataFields.Where(item => item.TypeAsString != null && (item.TypeAsString.Equals("User") || item.TypeAsString.Equals("UserMulti"))))
            {
                // A user value may arrive as a single FieldUserValue, a FieldUserValue array, or
                // text; each shape becomes a list.
                var fieldUserValue = item.Value as FieldUserValue;

                if (fieldUserValue != null)
                {
                    userFieldDetails.Add(item.InternalName, new List<FieldUserValue> { fieldUserValue });
                }
                else if (item.Value != null && item.Value.GetType() == typeof(FieldUserValue[]))
                {
                    userFieldDetails.Add(item.InternalName, new List<FieldUserValue>((FieldUserValue[])item.Value));
                }
                else
                {
                    // Text is split on ';' with empty entries dropped, so "3;;7" gives two entries
                    // and a null value gives an empty list.
                    var userValues = item.Value?.ToString().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries) ?? new string[0];
                    var users = new List<FieldUserValue>(userValues.Length);
                    // You cant change the content type so if the content type is document, the multi select user fields you have are still SPFieldUserValue and not SPFieldUserValueCollection
                    if (contentType != null)
                    {
                        // Ids starting with 0x0101 are document content types; there each entry is
                        // resolved through GetFieldUserValueById with the context, otherwise only
                        // LookupId is filled from GetUserId.
                        if (contentType.Id.StringValue.StartsWith("0x0101"))
                        {
                            foreach (var u in userValues)
                            {
                                var userFieldValue = GetFieldUserValueById(clientExecutionPlanContext, u);
                                users.Add(userFieldValue);
                            }
                        }
                        else
                        {
                            users.AddRange(userValues.Select(fieldValue => new FieldUserValue { LookupId = GetUserId(fieldValue) }));
                        }
                    }
                    else
                    {
                        // With no plan content type the item's own content type is checked; if
                        // reading it throws for any reason, the GetUserId path is used instead.
                        try
                        {
                            if (listItem.ContentType.Id.StringValue.StartsWith("0x0101"))
                            {
                                foreach (var u in userValues)
                                {
                                    var userFieldValue = GetFieldUserValueById(clientExecutionPlanContext, u);
                                    users.Add(userFieldValue);
                                }
                            }
                            else
                            {
                                users.AddRange(userValues.Select(fieldValue => new FieldUserValue { LookupId = GetUserId(fieldValue) }));
                            }
                        }
                        catch
                        {
                            users.AddRange(userValues.Select(fieldValue => new FieldUserValue { LookupId = GetUserId(fieldValue) }));
                        }
                    }
                    userFieldDetails.Add(item.InternalName, users);
                }
            }

            // The loop runs over target fields, not inputs, so inputs with no matching writable
            // field are never written.
            foreach (var field in fields)
            {
                if (field.ReadOnlyField)
                {
                    continue;
                }

                // Hidden fields are skipped, except RecurrenceData, which has to pass through so
                // AssignRecurrence can run.
                if (field.Hidden && !field.InternalName.Equals("RecurrenceData"))
                {
                    continue;
                }

                if (field.Hidden && field.StaticName.Equals("TaxCatchAll"))
                {
                    continue;
                }

                // Matching is exact and case-sensitive on internal name; if several inputs match,
                // only the first is used.
                var rtf = metadataFields.Where(metadataField => metadataField.InternalName.Equals(field.InternalName)).ToList();
                if (rtf.Count.Equals(0))
                {
                    // StartDate and TaskDueDate fields fall back to EventDate and DueDate inputs;
                    // the matched input is passed on unchanged, with its own internal name.
                    if (field.InternalName.Equals("StartDate", StringComparison.OrdinalIgnoreCase))
                    {
                        var rtfDate = metadataFields.FirstOrDefault(mtf => mtf.InternalName.Equals("EventDate"));
                        if (rtfDate == null)
                        {
                            continue;
                        }

                        rtf.Add(rtfDate);
                    }
                    else if (field.InternalName.Equals("TaskDueDate", StringComparison.OrdinalIgnoreCase))
                    {
                        var rtfDate = metadataFields.FirstOrDefault(mtf => mtf.InternalName.Equals("DueDate"));
                        if (rtfDate == null)
                        {
                            continue;
                        }

                        rtf.Add(rtfDate);
                    }
                    else
                    {
                        continue;
                    }
                }

                var matchingRtf = rtf.First();
                // A ContentType input that resolved to a content type sets ContentTypeId instead
                // of writing the text value.
                if (cType != null && matchingRtf.InternalName.Equals("ContentType"))
                {
                    listItem["ContentTypeId"] = cType.Id;
                }
                else
                {
                    AssignFieldValue(clientExecutionPlanContext, listItem, matchingRtf, allDayEvent, userFieldDetails);
                }
            }
        }

        /// <summary>
        /// Dispatches on the input's TypeAsString rather than on the SharePoint field's own type.
        /// </summary>
        private void AssignFieldValue(IClientExecutionPlanContext clientExecutionPlanContext, ListItem listItem, RuntimeField inputField, bool allDayEvent, Dictionary<string, List<FieldUserValue>> userFieldDetails)
        {
            switch (inputField.TypeAsString)
            {
                case "Boolean":
                    AssignBooleanValue(listItem, inputField);
                    break;
                case "DateTime":
                    AssignDateTimeValue(listItem, inputField, allDayEvent);
                    break;
                case "BusinessData":
                    AssignBusinessDataValue(listItem, inputField);
                    break;
                case "Lookup":
                    AssignLookupFieldType(listItem, inputField);
                    break;
                case "LookupMulti":
                    AssignLookupFieldTypeMulti(listItem, inputField);
                    break;
                case "TaxonomyFieldType":
                    AssignTaxonomyFieldType(clientExecutionPlanContext, listItem, inputField);
                    break;
                case "TaxonomyFieldTypeMulti":
                    AssignTaxonomyFieldTypeMulti(clientExecutionPlanContext, listItem, inputField);
                    break;
                case "User":
                case "UserMulti":
                    // The key is always present, because every input typed User or UserMulti was
                    // added to the dictionary earlier; the value is written as an array even for a
                    // single-user field.
                    listItem[inputField.InternalName] = userFieldDetails[inputField.InternalName].ToArray();
                    break;
                case "MultiChoice":
                    if (inputField.Value != null)
                    {
                        string[] mcValues = null;
                        // When the value is already a string array it is edited in place below, so
                        // the caller's array also changes.
                        if (inputField.Value is string[])
                        {
                            mcValues = (string[])inputField.Value;
                        }
                        else
                        {
                            // Split keeps empty entries, so "a;" yields "a" and an empty string.
                            mcValues = inputField.Value.ToString().Split(new[] { ';' });
                        }
                        for (int i = 0; i < mcValues.Length; i++)
                        {
                            string v = mcValues[i];
                            //Check to see if value containers ';'
                            if (v.Contains("Ow=="))
                            {
                                // The token "Ow==" inside a value becomes a literal ';', so
                                // "a;bOw==c" yields the two choices "a" and "b;c".
                                mcValues[i] = v.Replace("Ow==", ";");
                            }
                        }
                        listItem[inputField.InternalName] = mcValues;
                    }
                    break;
                case "AllDayEvent":
                    AssignAllDayEvent(listItem, inputField);
                    break;
                case "Recurrence":
                    // AssignRecurrence reads fRecurrence back from the item, so it only sees true
                    // if this branch ran earlier in the field loop or the item already held it.
                    if (!string.IsNullOrEmpty(inputField.Value?.ToString()))
                    {
                        bool value = inputField.Value.ToString().CastToBool();
                        listItem["fRecurrence"] = value;
                    }
                    else
                    {
                        listItem["fRecurrence"] = false;
                    }
                    break;
                default:
                    // RecurrenceData goes to AssignRecurrence whatever its type string is, as long
                    // as no case above matched; anything else is written as is.
                    if (inputField.InternalName.Equals("RecurrenceData"))
                    {
                        AssignRecurrence(listItem, inputField, allDayEvent, clientExecutionPlanContext);
                    }
                    else
                    {
                        listItem[inputField.InternalName] = inputField.Value;
                    }
                    break;
            }
        }

        /// <summary>
        /// After setting the flag, each date field already present in FieldValues is written back
        /// with its current value, so the dates go out again together with the new all-day setting.
        /// </summary>
        private static void AssignAllDayEvent(ListItem listItem, RuntimeField inputField)
        {
            var allDayEventValue = inputField.Value.ToString().CastToBool();
            listItem[inputField.InternalName] = allDayEventValue;
            if (listItem.FieldValues.ContainsKey("EventDate"))
            {
                listItem["EventDate"] = listItem["EventDate"];
            }

            if (listItem.FieldValues.ContainsKey("StartDate"))
            {
                listItem["StartDate"] = listItem["StartDate"];
            }

            if (listItem.FieldValues.ContainsKey("EndDate"))
            {
                listItem["EndDate"] = listItem["EndDate"];
            }
        }

        /// <summary>
        /// Derives EndDate from the recurrence XML, sets time zone fields and marks the item as a
        /// series master; if anything in that path throws, it instead tries to handle the value as
        /// a recurrence exception.
        /// </summary>
        private static void AssignRecurrence(ListItem listItem, RuntimeField inputField, bool allDayEvent, IClientExecutionPlanContext clientExecutionPlanContext)
        {
            bool isRecurrence;
            // If parsing fails, isRecurrence stays false and the recurrence data is not written.
            bool.TryParse(listItem["fRecurrence"].ToString(), out isRecurrence);
            var hasValue = !string.IsNullOrEmpty(inputField.Value?.ToString());
            if (isRecurrence && hasValue)
            {
                try
                {
                    // Malformed XML, or a missing or unparsable EndDate below, throws inside this
                    // try and is handled by the catch block.
                    var inputValue = XElement.Parse(inputField.Value.ToString());

                    // since the end date might be different, validate also the endDate
                    if (listItem["EndDate"] == null)
                    {
                        throw new ArgumentNullException(Resources.error_InvalidRecurrenceEndDate);
                    }

                    DateTime endDate;

                    if (!DateTime.TryParse(listItem["EndDate"].ToString(), out endDate))
                    {
                        throw new ArgumentNullException(Resources.error_InvalidRecurrenceEndDate);
                    }

                    DateTime recurrenceEndDate;
                    // A windowEnd element supplies the year, month and day, while the existing
                    // EndDate supplies hour, minute and second, with kind Unspecified.
                    var windowEndDateElement = inputValue.Descendants("windowEnd").FirstOrDefault();
                    var endTimeProcessed = false;

                    if (windowEndDateElement != null)
                    {
                        // The flag is set even when windowEnd is empty, so an empty element skips
                        // both the occurrence count and the fallback and leaves EndDate unchanged.
                        endTimeProcessed = true;
                        if (!string.IsNullOrEmpty(windowEndDateElement.Value))
                        {
                            DateTime windowEndDate;
                            if (DateTime.TryParse(windowEndDateElement.Value, out windowEndDate))
                            {
                                recurrenceEndDate = new DateTime(windowEndDate.Year, windowEndDate.Month, windowEndDate.Day, endDate.Hour, endDate.Minute, endDate.Second, DateTimeKind.Unspecified);
                                listItem["EndDate"] = recurrenceEndDate;
                                // The recurrence XML is rewritten with the new end date and stored
                                // back on the input, which is what gets written near the end of
                                // this method.
                                var recurrenceDataValue = ReplaceRecurrenceDataEndDate(recurrenceEndDate, inputField.Value.ToString());
                                inputField.Value = recurrenceDataValue;
                            }
                            else
                            {
                                throw new InvalidDataException(string.Format(Resources.error_InvalidRecurrenceException, "Window End"));
                            }
                        }
                    }

                    // A repeatInstances element means the series ends after a count; the end date
                    // is computed from the event start and the rule element, and a missing rule
                    // falls through to the fallback.
                    if (!endTimeProcessed && inputValue.Descendants("repeatInstances").FirstOrDefault() != null)
                    {
                        windowEndDateElement = inputValue.Descendants("rule").FirstOrDefault();
                        if (windowEndDateElement != null)
                        {
                            DateTime startDate = SourceCode.SharePoint15.Client.Shared.DateTimeFunctions.GetCalenaderEventStartDate(listItem);
                            DateTime endDateByOccurences = CalculateEndDateByOccurences(startDate, windowEndDateElement);
                            recurrenceEndDate = new DateTime(endDateByOccurences.Year, endDateByOccurences.Month, endDateByOccurences.Day, endDate.Hour, endDate.Minute, endDate.Second, DateTimeKind.Unspecified);

                            listItem["EndDate"] = recurrenceEndDate;
                            endTimeProcessed = true;
                        }
                    }

                    // as a latest resort, if the end date has not been computed, make it forever
                    if (!endTimeProcessed)
                    {
                        // The fallback puts EndDate 229 months (19 years and 1 month) after
                        // EventDate, keeping EndDate's time; if StartDate is also present it is
                        // applied second and wins.
                        DateTime forcedEndDate;
                        if (listItem.FieldValues.ContainsKey("EventDate"))
                        {
                            if (DateTime.TryParse(listItem["EventDate"].ToString(), out forcedEndDate))
                            {
                                forcedEndDate = forcedEndDate.AddMonths(229);
                                forcedEndDate = new DateTime(forcedEndDate.Year, forcedEndDate.Month, forcedEndDate.Day, endDate.Hour, endDate.Minute, endDate.Second, DateTimeKind.Unspecified);
                                listItem["EndDate"] = forcedEndDate;
                            }
                        }

                        if (listItem.FieldValues.ContainsKey("StartDate"))
                        {
                            if (DateTime.TryParse(listItem["StartDate"].ToString(), out forcedEndDate))
                            {
                                forcedEndDate = forcedEndDate.AddMonths(229);
                                forcedEndDate = new DateTime(forcedEndDate.Year, forcedEndDate.Month, forcedEndDate.Day, endDate.Hour, endDate.Minute, endDate.Second, DateTimeKind.Unspecified);
                                listItem["EndDate"] = forcedEndDate;
                            }
                        }
                    }
                    // All-day events get time zone 0 and a rule with zero biases; other events use
                    // the web's regional time zone id and an XML rule generated for the event
                    // start.
                    if (allDayEvent)
                    {
                        listItem["TimeZone"] = 0;
                        listItem["XMLTZone"] = "<timeZoneRule><standardBias>0</standardBias><additionalDaylightBias>0</additionalDaylightBias></timeZoneRule>";
                    }
                    else
                    {
                        var cTimeZone = clientExecutionPlanContext.Context.ClientContext.Web.RegionalSettings.TimeZone.Id;
                        var eventDate = SourceCode.SharePoint15.Client.Shared.DateTimeFunctions.GetCalenaderEventStartDate(listItem);
                        listItem["TimeZone"] = cTimeZone;
                        listItem["XMLTZone"] = new XmlTZoneGenerator(cTimeZone).GetXmlTZone(eventDate);
                    }

                    listItem[inputField.InternalName] = inputField.Value;
                    listItem["EventType"] = 1; // set the event type of the master series
                    // A fresh GUID is assigned on every call, so each master series gets a new
                    // UID.
                    listItem["UID"] = Guid.NewGuid();
                }
                catch
                {
                    // chances are that we're inserting a recurrence exception
                    if (inputField.Value.ToString().Contains("~"))
                    {
                        // The value is split on '~': the first part becomes the field value and
                        // the second part is checked for dot-separated recurrence exception data.
                        string[] message = inputField.Value.ToString().Split("~".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        listItem[inputField.InternalName] = message[0];
                        if (message[1].Contains("."))
                        {
                            // this is a recurrence exception because it is in the format of recurrenceid.utc_date_time
                            var recurrenceExceptionValue = message[1].Split(".".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                            // Part 0 is the master series item id and part 2 is the instance time,
                            // lowercased with "t" turned into a space and "z" removed.
                            listItem["RecurrenceID"] = recurrenceExceptionValue[2].ToLower(System.Globalization.CultureInfo.InvariantCulture).Replace("t", " ").Replace("z", string.Empty);
                            listItem["MasterSeriesItemID"] = recurrenceExceptionValue[0];
                            listItem["EventType"] = 4; // this is to specify that it is a recurrence exception

                            // set the recurrence id for this event which will be used to update UID
                            ListItem parentEvent = clientExecutionPlanContext.PlanData.ForeignListItem;
                            // The exception shares the parent series' UID, taken from the plan's
                            // ForeignListItem, and its recurrence data is replaced with a fixed
                            // text.
                            listItem["UID"] = parentEvent.FieldValues["UID"];
                            listItem[inputField.InternalName] = "Recurrence Exception Set By CALRELIO Service";
                        }
                    }
                }
            }
            else if (isRecurrence)
            {
                // Reached when the recurrence flag is set but no recurrence data was supplied; the
                // flag is cleared so the item is not saved as recurring without a pattern.
                listItem["fRecurrence"] = false;
            }
        }
        #endregion private methods

    }
}
