/*
 * Maps Microsoft Graph entities into SmartObject result rows, and builds EWS search filters and
 * property lists from a method's inputs and returns. Each SmartObject property name gets the
 * owning object's map prefix to find a PropertyMapInfo in a shared static table. When a row is
 * bound, each Graph value is read by reflection under a translated Graph property name and
 * converted through the map entry. Enum-typed definitions also get a display text.
 * BindObjectsToReturns calls BindObjectToReturns per entity, which calls GetPropertyValue and
 * GetMappedProperty for each return property.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using SourceCode.SmartObjects.Services.Common;
using SourceCode.SmartObjects.Services.Common.Extensions;
using ServiceSDK = SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using System.Reflection;
using Microsoft.Graph;

namespace SourceCode.SmartObjects.Services.Exchange
{
    internal class MGMapper
    {
        /// <summary>
        /// Static, so every MGMapper instance reads the same map table.
        /// </summary>
        private static readonly PropertyMapTable _propertyMapTable = new PropertyMapTable();
        private readonly IEnumDescriptionHelper _enumDescriptionHelper;

        /// <summary>
        /// Maps SmartObject property names to Graph property names for GetPropertyValue; names not
        /// listed are used as they are. Several names share one Graph property. "GetDurationSelf"
        /// is a marker that makes GetPropertyValue compute End minus Start instead of reading a
        /// property.
        /// </summary>
        private static readonly Dictionary<string, string> MSGraphProperties = new Dictionary<string, string> {
            { "To", "ToRecipients" },
            { "Cc", "CcRecipients" },
            { "Bcc", "BccRecipients" },
            { "CreatedOn", "CreatedDateTime" },
            { "ReceivedOn", "ReceivedDateTime" },
            { "SentOn", "SentDateTime" },
            { "ContainsAttachments", "HasAttachments" },
            { "Sensitivity", "SingleValueExtendedProperties" },
            { "Size", "SingleValueExtendedProperties" },
            { "FromAddress", "From" },
            { "TotalItems", "TotalItemCount" },
            { "TotalUnread", "UnreadItemCount" },
            { "TotalChildFolders", "ChildFolderCount" },
            { "ParentId", "ParentFolderId" },
            { "Name", "DisplayName" },
            { "StartDate", "Start" },
            { "EndDate", "End" },
            { "TimeZone", "OriginalStartTimeZone" },
            { "RemindMinutesBeforeStart", "ReminderMinutesBeforeStart" },
            { "IsAllDayEvent", "IsAllDay" },
            { "RequiredAttendees", "Attendees" },
            { "OptionalAttendees", "Attendees" },
            { "LegacyFreeBusyStatus", "ShowAs" },
            { "Preview", "BodyPreview" },
            { "AdjacentMeetingCount", "" },
            { "AllowNewTimeProposal", "AllowNewTimeProposals" },
            { "SequenceNumber", "" },
            { "AppointmentType", "Type" },
            { "Total Conflicts", "" },
            { "ConversationId", "" },
            { "DisplayTo", "Attendees" },
            { "DisplayCc", "Attendees" },
            { "Duration", "GetDurationSelf" },
            { "IsFromMe", "IsOrganizer" },
            { "IsRecurring", "Type" },
            { "IsResponseRequested", "ResponseRequested"},
            { "MeetingRequestSent", "" },
            { "MeetingResponseType", "ResponseStatus" },
            { "Resources", "" },
            { "Category", "Categories" },
            { "SubjectDup", "Title" },
            { "PreviewDup", "Body" },
            { "StartDateDup", "AdditionalData" },
            { "DueDate", "DueDateTime" },
            { "CompletedDate","CompletedDateTime" },
            { "IsReminderSet","IsReminderOn" },
            { "ReminderDate", "ReminderDateTime" },
            { "HasAttachmentsDup", "AdditionalData"},
            { "SensitivityDup", "Importance"},
            { "TaskStatus", "Status"},
            { "PercentageComplete", "" },
            { "IsComplete", "Status" },
            { "TotalWorkMinutes", "" },
            { "ActualWorkMinutes", "" },
            { "Mileage", ""},
            { "Billing", ""}
        };

        /// <summary>
        /// Used only when checkDups is set. The SmartObject name is first swapped for its Dup key,
        /// which MSGraphProperties then maps: "Subject" becomes "SubjectDup" and is read from
        /// Title.
        /// </summary>
        private static readonly Dictionary<string, string> Duplicates = new Dictionary<string, string> {
            { "Preview", "PreviewDup"},
            { "StartDate", "StartDateDup"},
            { "Sensitivity", "SensitivityDup"},
            { "HasAttachments", "HasAttachmentsDup"},
            { "Subject", "SubjectDup"}
        };

        internal MGMapper(IEnumDescriptionHelper enumDescriptionHelper)
        {
            _enumDescriptionHelper = enumDescriptionHelper;
        }

        internal PropertyMapTable PropertyMap => _propertyMapTable;

        /// <summary>
        /// Mapper Prefix is used to uniquely identify properties of differents service object. 
        /// For example Task and Appointment Subject properties input/return are prefixed with those ServiceObject names "Task" and "Appointment".
        /// This is required as only one Activesync connection can be used to get properties of both service object in one service instance.
        /// </summary>
        /// <param name="servicObject">ServiceObject Reference</param>
        /// <returns>Unique Prefix</returns>
        internal string GetMapperPrefix(ServiceSDK.Objects.ServiceObject servicObject)
        {
            Requires.NotNull(servicObject, "servicObject");
            // Uses the MapPrefix metadata when present, otherwise the object's name. The result is
            // prepended to property names for map lookups: "Task" + "Subject" gives the key
            // "TaskSubject".
            return servicObject.MetaData.HasValue(Constants.Attributes.MapPrefix) ? servicObject.MetaData.GetValue<string>(Constants.Attributes.MapPrefix) : servicObject.Name;
        }

        /// <summary>
        /// Maps ServiceObject method input properties to SearchFilters. ActiveSyc doesn't support property specific query. 
        /// In case no matching input property map is found, that property is skipped.
        /// </summary>
        /// <param name="method">Method where input parameters reside</param>
        /// <returns>List of valid searchfilters out of input parameters</returns>
        internal List<SearchFilter> GetInputFilters(ServiceSDK.Objects.Method method)
        {
            Requires.NotNull(method, "method");

            // With no inputs an empty list is returned, but when inputs exist and all are skipped
            // the result is null.
            if (!method.InputProperties.Any())
            {
                return Enumerable.Empty<SearchFilter>().ToList();
            }

            List<SearchFilter> inputsFilterList = null;
            string prefix = GetMapperPrefix(method.Parent.Parent);
            foreach (string inputPropName in method.InputProperties)
            {
                // Container filters are not supported
                // Range filters not supported
                PropertyMapInfo propInfo;
                object value = null;
                // The method's grandparent is the owning service object, the same object the
                // prefix came from.
                var smo = method?.Parent?.Parent;
                try
                {
                    // If fetching or formatting the input throws ArgumentOutOfRangeException, that
                    // input is skipped rather than failing the whole call.
                    smo?.Properties?[inputPropName]?.FormatValue();
                }
                catch (ArgumentOutOfRangeException)
                {
                    continue;
                }

                // An input is kept only when it has a value and a map entry under the prefixed
                // key.
                if (smo == null || !ServiceSDK.Objects.PropertyValueExtensions.TryGetPropertyValue(smo, inputPropName, out value) || !PropertyMap.TryGetValue(prefix + inputPropName, out propInfo))
                {
                    continue;
                }

                var filter = propInfo.GetFilter(value);

                // A map entry whose filter factory returns null contributes nothing for this
                // input.
                if (filter == null)
                {
                    continue;
                }

                if (inputsFilterList == null)
                {
                    inputsFilterList = new List<SearchFilter>();
                }

                inputsFilterList.Add(filter);
            }

            return inputsFilterList;
        }

        internal List<PropertyDefinitionBase> GetReturnPropertyDefinitions(ServiceSDK.Objects.Method method)
        {
            // This prefix forms the lookup keys. The result is null, not an empty list, when no
            // return property has a map entry.
            var methodName = GetMapperPrefix(method.Parent.Parent);
            List<PropertyDefinitionBase> returnProperties = null;

            foreach (var returnProp in method.ReturnProperties)
            {
                PropertyMapInfo mapInfo;
                if (!PropertyMap.TryGetValue(methodName + returnProp, out mapInfo))
                {
                    continue;
                }

                if (returnProperties == null)
                {
                    returnProperties = new List<PropertyDefinitionBase>();
                }

                returnProperties.Add(mapInfo.PropertyDefinition);
            }

            return returnProperties;
        }

        internal void BindObjectsToReturns(DataTable resultTable, ServiceSDK.Objects.Method method, IEnumerable<Entity> sourceObjects, bool checkDups = false)
        {
            Requires.NotNull(method, "method");
            // Materialises the sequence once, unless it is already a list, so Any and the loop do
            // not enumerate it twice.
            var objects = sourceObjects as IList<Entity> ?? sourceObjects.ToList();
            if (!method.ReturnProperties.Any() || !objects.Any() || resultTable == null)
            {
                return;
            }

            // Each entity becomes one row appended to resultTable, in input order.
            foreach (var outlookObject in objects)
            {
                BindObjectToReturns(resultTable, method, outlookObject, checkDups);
            }
        }

        internal void BindObjectToReturns(DataTable resultTable, ServiceSDK.Objects.Method method, Entity entity, bool checkDups = false)
        {
            Requires.NotNull(method, "method");
            string prefix;

            if (!method.ReturnProperties.Any() || entity == null || resultTable == null)
            {
                return;
            }

            // The row is added after the loop even if no column was filled, so every entity yields
            // a row.
            DataRow row = resultTable.NewRow();
            prefix = GetMapperPrefix(method.Parent.Parent);
            
            foreach (var propName in method.ReturnProperties)
            {
                if (PropertyMap.TryGetValue(prefix + propName, out PropertyMapInfo mapInfo))
                {
                    // if the property is a duplicate replace with its unique name
                    string pname = propName;
                    // A failed TryGetValue sets pname to null, so the name is restored here. With
                    // checkDups false, the original name is used unchanged.
                    if (checkDups && !Duplicates.TryGetValue(propName, out pname))
                    {
                        pname = propName;
                    }

                    // A null value or a missing property leaves the column unset. The column
                    // written is the SmartObject name, even when a duplicate name was read.
                    if (GetPropertyValue(entity, pname) is object value)
                    {
                        row.SetValue(propName, mapInfo.GetValue(value));

                        // Enum-typed definitions also fill a companion column named propName plus
                        // the display-name suffix.
                        if (mapInfo.PropertyDefinition.Type.IsEnum)
                        {
                            var displayKey = propName + Constants.ServiceProps.PropDisplayName;

                            try
                            {
                                // The raw Graph value is tried as an Enum first. If it is not one,
                                // the converted map value is cast instead, which throws in turn
                                // when it is not an Enum.
                                row.SetValue(displayKey, _enumDescriptionHelper.GetDescription((Enum)value));
                            }
                            catch (InvalidCastException)
                            {
                                row.SetValue(displayKey, _enumDescriptionHelper.GetDescription((Enum)mapInfo.GetValue(value)));
                            }

                            
                        }
                    }
                }
            }
            resultTable.Rows.Add(row);
        }

        /// <summary>
        /// Translates the name, then reads that public instance property by reflection. A name with
        /// no such property yields null.
        /// </summary>
        private object GetPropertyValue(object obj, string propertyName)
        {
            var mappedProperty = GetMappedProperty(propertyName);
            // Duration is End minus Start, each converted to this machine's local time. If either
            // is missing or not a DateTimeTimeZone, null is returned.
            if (mappedProperty == "GetDurationSelf")
            {
                var start = obj.GetType().GetProperty("Start", BindingFlags.Public | BindingFlags.Instance)?.GetValue(obj);
                var end = obj.GetType().GetProperty("End", BindingFlags.Public | BindingFlags.Instance)?.GetValue(obj);
                if (start is DateTimeTimeZone startTime && end is DateTimeTimeZone endTime)
                {
                    var timeSpan = (GetLocalDTFromDTTZ(endTime) - GetLocalDTFromDTTZ(startTime));
                    return timeSpan;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return obj.GetType().GetProperty(mappedProperty, BindingFlags.Public | BindingFlags.Instance)?.GetValue(obj);
            }
        }
        /// <summary>
        /// Returns the Graph name for a listed SmartObject name, else the name itself: "Name" gives
        /// "DisplayName", and "Subject" gives "Subject".
        /// </summary>
        public static string GetMappedProperty(string propertyName)
        {
            if (MSGraphProperties.TryGetValue(propertyName, out string value))
            {
                return value;
            }
            return propertyName;
        }

        /// <summary>
        /// Treats the clock time in the string as wall time in the zone named by TimeZone and
        /// converts it to this machine's local time. Any offset in the string is ignored. For
        /// example, 10:00 in a zone at UTC+2 is 08:00 UTC, shown as 09:00 on a UTC+1 machine. An
        /// unknown zone id throws TimeZoneNotFoundException.
        /// </summary>
        private static DateTime GetLocalDTFromDTTZ(DateTimeTimeZone dateTZ)
        {
            var timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(dateTZ.TimeZone);
            var dateTimeOffset = DateTimeOffset.Parse(dateTZ.DateTime);
            // The offset is taken for that particular date and time, so daylight saving in the
            // source zone is respected.
            var timeOffset = timeZoneInfo.GetUtcOffset(dateTimeOffset.DateTime);
            var timeOffsetDateTimeOffset = new DateTimeOffset(dateTimeOffset.DateTime, timeOffset);
            return timeOffsetDateTimeOffset.LocalDateTime;
        }
    }
}
