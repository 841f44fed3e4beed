/*
 * Maps process schedules between two forms: the caller-facing definition and recurrence classes,
 * and the event bus Schedule, CustomEvent and PolicyMapping objects that store them. To save a
 * schedule, a Recurrence subclass's CreateSchedule builds a Schedule from a
 * ProcessScheduleDefinition, and CreatePolicyMapping encodes the process start inputs as named
 * string values. To read one back, each pattern class's static Convert rebuilds itself from a
 * stored Schedule. ProcessScheduleDefinition.Create recovers the start inputs by matching the
 * policy field names that CreatePolicyMapping wrote. EventBusCache holds one filtered custom event
 * list per instance so repeated lookups query the client only once.
 */
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using System.Xml.Linq;
using System.Xml.XPath;
using SourceCode.EventBus.Authoring;
using SourceCode.EventBus.Management;
using SourceCode.EventBus.Scheduler.Authoring;
using SourceCode.SmartObjects.Services.K2Management.EventBus;
using CustomEvent = SourceCode.EventBus.Authoring.CustomEvent;
using InputMapping = SourceCode.EventBus.Authoring.InputMapping;
using PolicyField = SourceCode.EventBus.Authoring.PolicyField;
using PolicyMapping = SourceCode.EventBus.Authoring.PolicyMapping;
using SourceField = SourceCode.EventBus.Authoring.SourceField;
using SourceFieldPart = SourceCode.EventBus.Authoring.SourceFieldPart;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml;
using SCConnectionStringBuilder = SourceCode.Hosting.Client.BaseAPI.SCConnectionStringBuilder;
using DataField = SourceCode.SmartObjects.Services.K2Management.Workflow.Management.DataField;
using ProcessSet = SourceCode.SmartObjects.Services.K2Management.Workflow.Management.ProcessSet;
namespace SourceCode.SmartObjects.Services.K2Management.EventBus.Scheduler
{
    /// <summary>
    /// A one-time run is stored as a yearly schedule limited to a single occurrence, and read back
    /// from its range and that yearly pattern.
    /// </summary>
    public class RecurrencePatternOnce : Recurrence
    {
        /// <summary>
        /// The year is not kept in the stored pattern, so the date is taken from the stored
        /// recurrence range and the time from the pattern. Seconds are always zero.
        /// </summary>
        internal static RecurrencePatternOnce Convert(Schedule value)
        {
            // Returns null when the schedule has no yearly pattern. EndDate and Occurrences are
            // left at their defaults because the base range reader is not called.
            if (value == null || value.RecurrencePatternYearly == null)
                return null;

            // Example: a range start of day 5 in month 3 with a pattern time of 14:30 gives day 5
            // of month 3 in the range's year at 14:30:00.
            return new RecurrencePatternOnce()
            {
                HasNoEnd = true,
                StartDate = new DateTime(value.RecurrenceRange.StartDate.Year, value.RecurrenceRange.StartDate.Month, value.RecurrenceRange.StartDate.Day, value.RecurrencePatternYearly.StartTime.Hour, value.RecurrencePatternYearly.StartTime.Minute, 0)
            };
        }

        internal override Schedule CreateSchedule(ProcessScheduleDefinition value)
        {
            HasNoEnd = true; // there is no such thing as end date for now. 
            var schedule = ProcessScheduleDefinition.Convert(value, RecurrenceType.Yearly);
            // With HasNoEnd set, this stores the year-9999 end marker and copies StartDate and the
            // current Occurrences.
            SetRecurrenceRange(schedule);

            // Set one occurrence - MUST BE SET ALWAYS!!
            schedule.RecurrenceRange.Occurrences = 1;

            // There is no better way because the foll:
            // For the month, the numbers 1 through 12 represent January through December.
            // For days, values 0 through 28, 29, 30, or 31 (depending on the month) represent days of the month.
            // To indicate the last day of the month, specify 29, 30, or 31.
            schedule.RecurrencePatternYearly.DayType = 0;
            // Day and month come from StartDate, so a StartDate of day 5 in month 3 stores DayX 5
            // and EveryXMonth 3. The stored range holds the year, which the reverse Convert reads
            // back.
            schedule.RecurrencePatternYearly.DayX = this.StartDate.Day;
            schedule.RecurrencePatternYearly.EveryXMonth = this.StartDate.Month;
            schedule.RecurrencePatternYearly.StartTime = this.StartDate.ConvertToTime();
            schedule.RecurrencePatternYearly.WeekX = 0;
            return schedule;
        }
    }




    /// <summary>
    /// Wrapper around <see cref="SourceCode.EventBus.Management.CustomEvents"/> to enable cached lookups
    /// </summary>
    internal class EventBusCache
    {
        /// <summary>
        /// Null until the first GetCustomEvents call, then kept for the lifetime of this instance.
        /// </summary>
        private SourceCode.EventBus.Management.CustomEvents _cachedCustomEvents;
        private readonly SourceCode.EventBus.Management.Client _clientServer;
        internal EventBusCache(SourceCode.EventBus.Management.Client clientServer)
        {
            _clientServer = clientServer;
        }

        /// <summary>
        /// The first call queries the client, and later calls return the same collection without
        /// re-querying. Events added on the server afterwards are not seen through this instance.
        /// </summary>
        internal SourceCode.EventBus.Management.CustomEvents GetCustomEvents()
        {
            if (_cachedCustomEvents == null)
            {
                CustomEventCriteria criteria = new CustomEventCriteria();
                // The query is restricted to events whose source item name equals this fixed
                // value.
                criteria.AddFilterField(CustomEventCriteria.FilterField.SourceItemName, "927D90EA-EEB8-40D5-9BE1-AE4D9E2D7DA4");
                _cachedCustomEvents = _clientServer.GetCustomEvents(criteria);
            }
            return _cachedCustomEvents;
        }
    }




    /// <summary>
    /// Holds one scheduled process start: the schedule data from ProcessScheduleInfo plus the
    /// inputs passed to the process starter. CreatePolicyMapping encodes these inputs, and Create
    /// reads them back.
    /// </summary>
    public class ProcessScheduleDefinition : ProcessScheduleInfo
    {
        #region Public Properties
        /// <summary>
        /// Filled only by Create when a fieldsXML mapping is present. It is the caller's array,
        /// whose matching entries have their Value overwritten.
        /// </summary>
        public DataField[] DataFields { get; set; }
        /// <summary>
        /// Stored only when FolioUseDate is false; otherwise the "[USEDATE]" marker is stored in
        /// its place.
        /// </summary>
        public string Folio { get; set; }
        public bool FolioUseDate { get; set; }

        /// <summary>
        /// Get or set the start synchronously property.
        /// </summary>
        /// <value><c>True</c> to start synchronously, otherwise <c>False</c></value>
        public bool StartSynchronously { get; set; }

        public string ImpersonateUser { get; set; }
        #endregion


        /// <summary>
        /// Copies the shared schedule fields and turns a null Description into an empty string.
        /// ProcessFullName and the start inputs are not copied here; Create fills them from the
        /// policy mapping.
        /// </summary>
        internal static ProcessScheduleDefinition Convert(ProcessScheduleInfo value)
        {
            ProcessScheduleDefinition schedule = new ProcessScheduleDefinition()
            {
                ID = value.ID,
                Name = value.Name,
                Description = value.Description ?? string.Empty,
                RecurrencePattern = value.RecurrencePattern,
                LastRunDate = value.LastRunDate,
                SuccessfulCount = value.SuccessfulCount,
                FailedCount = value.FailedCount,
                Enabled = value.Enabled,


            };
            return schedule;
        }
        #region Internal Methods
        /// <summary>
        /// Builds a new event bus Schedule of the given recurrence type. Enabled is inverted into
        /// Disabled. The CreateSchedule overrides then fill the pattern and range that match the
        /// type passed here.
        /// </summary>
        internal static Schedule Convert(ProcessScheduleInfo value, RecurrenceType recurrenceType)
        {
            Schedule result = new Schedule((int)recurrenceType)
            {
                Name = value.Name,
                Description = value.Description ?? string.Empty,
                Disabled = !value.Enabled,
                TypeID = 2,  // for scheduling a process this is the type.
            };
            return result;
        }

        /// <summary>
        /// Reverses CreatePolicyMapping. It returns null for a null info, and the bare conversion
        /// when either the custom event or the process set is null. Only the first action policy
        /// mapping is read. Each input's value is taken from its first source field's first part.
        /// Names without a case here, such as hostName and connStr, are skipped.
        /// </summary>
        internal static ProcessScheduleDefinition Create(ProcessScheduleInfo processScheduleInfo, CustomEvent customEvent, ProcessSet processSet, DataField[] dataFields, string impersonateUser = null)
        {
            if (processScheduleInfo == null)
            {
                return null;
            }

            ProcessScheduleDefinition schedule = Convert(processScheduleInfo);
            if (customEvent == null || processSet == null)
            {
                return schedule;
            }

            foreach (InputMapping iMap in customEvent.ActionPolicyMappings[0].InputMappings)
            {
                switch ((string)iMap.PolicyField.Name)
                {
                    case "processFullname":

                        schedule.ProcessFullName = iMap.SourceFields[0].SourceFieldParts[0].DataProviderData;

                        break;

                    case "folio":

                        // The "[USEDATE]" marker written by CreatePolicyMapping sets FolioUseDate
                        // and leaves Folio null.
                        schedule.FolioUseDate = "[USEDATE]" == iMap.SourceFields[0].SourceFieldParts[0].DataProviderData;

                        if (!schedule.FolioUseDate)
                        {
                            schedule.Folio = iMap.SourceFields[0].SourceFieldParts[0].DataProviderData;
                        }



                        break;

                    case "synchronous":

                        bool synchronous;
                        // CreatePolicyMapping writes this value with bool.ToString, as "True" or
                        // "False", and both parse back. Any value that fails to parse leaves
                        // StartSynchronously false.
                        if (bool.TryParse(iMap.SourceFields[0].SourceFieldParts[0].DataProviderData, out synchronous))
                        {
                            schedule.StartSynchronously = synchronous;
                        }

                        break;

                    case "fieldsXML":

                        // An empty value, which CreatePolicyMapping writes when there are no
                        // fields, skips parsing. DataFields is still assigned below.
                        if (iMap.SourceFields[0].SourceFieldParts[0].DataProviderData.Length > 0)
                        {
                            // The path is evaluated from the document node, so it selects each
                            // field element directly under a root element named fields.
                            using (IEnumerator<XElement> fieldsElements = XDocument.Parse(iMap.SourceFields[0].SourceFieldParts[0].DataProviderData).XPathSelectElements("fields/field").GetEnumerator())
                            {
                                while (fieldsElements.MoveNext())
                                {
                                    XElement fieldElement = fieldsElements.Current;
                                    // Entries are matched by the name attribute, and the first
                                    // match wins. Stored fields with no matching entry are
                                    // ignored, and entries with no stored field keep their current
                                    // Value. The element's Value returns the CDATA text written by
                                    // CreatePolicyMapping.
                                    DataField dataField = dataFields.Where(i => i.Name == fieldElement.Attribute("name").Value).FirstOrDefault();
                                    if (dataField != null)
                                    {
                                        dataField.Value = fieldElement.Value;
                                    }
                                }
                            }
                        }

                        schedule.DataFields = dataFields;

                        break;

                    case "impersonateUser":

                        // The stored mapping value is not read. The impersonateUser argument is
                        // applied when it is non-empty and the event has an impersonateUser
                        // mapping.
                        if (!string.IsNullOrEmpty(impersonateUser))
                        {
                            schedule.ImpersonateUser = impersonateUser;
                        }

                        break;
                }
            }

            return schedule;
        }


        internal CustomEvent CreateCustomEvent()
        {
            // The definition's ID, as a string, becomes the event's source item, linking the
            // custom event back to this schedule.
            return new CustomEvent(0, Name, Description ?? string.Empty, ID.ToString(), "OnScheduleExecute", 4);
        }

        /// <summary>
        /// Produces seven string inputs in the order hostName, connStr, processFullname, folio,
        /// synchronous, fieldsXML, impersonateUser. This matches the seven parameters of the
        /// StartProcess signature named below. Every value goes through the value-type data
        /// provider and is stored as a literal string.
        /// </summary>
        internal PolicyMapping CreatePolicyMapping(DataField[] dataFields)
        {
            // The default workflow connection string is parsed only to take its Host; a null Host
            // is stored as an empty string.
            SCConnectionStringBuilder builder = new SCConnectionStringBuilder(K2ManagementServerBase.DefaultWorkflowServerConnectionString);

            PolicyMapping policyMapping = new PolicyMapping(0, "ProcessStarter", "SourceCode.EventBus.Scheduler.ProcessStarter.ProcessStarter", "Void StartProcess(System.String, System.String, System.String, System.String, Boolean, System.String, System.String)");

            SourceField sourceField = new SourceField(new SourceFieldPart("System.String", false, true, "SourceCode.EventBus.Mapping.ValueTypeDataProvider", builder.Host ?? string.Empty));
            policyMapping.InputMappings.Add(new InputMapping(new PolicyField("hostName", "System.String", false, true, true), sourceField));

            sourceField = new SourceField(new SourceFieldPart("System.String", false, true, "SourceCode.EventBus.Mapping.ValueTypeDataProvider", K2ManagementServerBase.DefaultWorkflowServerConnectionString));
            policyMapping.InputMappings.Add(new InputMapping(new PolicyField("connStr", "System.String", false, true, true), sourceField));

            sourceField = new SourceField(new SourceFieldPart("System.String", false, true, "SourceCode.EventBus.Mapping.ValueTypeDataProvider", ProcessFullName ?? string.Empty));
            policyMapping.InputMappings.Add(new InputMapping(new PolicyField("processFullname", "System.String", false, true, true), sourceField));

            // The marker and the literal folio share one input, so Create tells them apart by
            // comparing with "[USEDATE]".
            if (FolioUseDate)
            {
                sourceField = new SourceField(new SourceFieldPart("System.String", false, true, "SourceCode.EventBus.Mapping.ValueTypeDataProvider", "[USEDATE]"));
            }
            else
            {
                sourceField = new SourceField(new SourceFieldPart("System.String", false, true, "SourceCode.EventBus.Mapping.ValueTypeDataProvider", Folio ?? string.Empty));
            }
            policyMapping.InputMappings.Add(new InputMapping(new PolicyField("folio", "System.String", false, true, true), sourceField));

            sourceField = new SourceField(new SourceFieldPart("System.String", false, true, "SourceCode.EventBus.Mapping.ValueTypeDataProvider", StartSynchronously.ToString()));
            policyMapping.InputMappings.Add(new InputMapping(new PolicyField("synchronous", "System.String", false, true, true), sourceField));

            StringBuilder stringBuilder = new StringBuilder();
            // A null or empty array leaves the builder empty, so fieldsXML is stored as an empty
            // string.
            if (dataFields != null && dataFields.Length > 0)
            {
                // No XML declaration is written, so the stored value starts with the fields
                // element. Newlines are entitized.
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.OmitXmlDeclaration = true;
                settings.NewLineHandling = NewLineHandling.Entitize;
                using (XmlWriter xmlWriter = XmlWriter.Create(stringBuilder, settings))
                {
                    xmlWriter.WriteStartElement("fields");
                    // Fields of type "Data" are written first, then those of type "XML"; fields of
                    // any other type are not stored. Values go into CDATA so XML content is kept
                    // as text.
                    foreach (DataField item in dataFields.Where(i => i.Type == "Data"))
                    {
                        xmlWriter.WriteStartElement("field");
                        xmlWriter.WriteAttributeString("type", "data");
                        xmlWriter.WriteAttributeString("name", item.Name);
                        xmlWriter.WriteCData(item.Value);
                        xmlWriter.WriteEndElement();
                    }
                    foreach (DataField item in dataFields.Where(i => i.Type == "XML"))
                    {
                        xmlWriter.WriteStartElement("field");
                        xmlWriter.WriteAttributeString("type", "xml");
                        xmlWriter.WriteAttributeString("name", item.Name);
                        xmlWriter.WriteCData(item.Value);
                        xmlWriter.WriteEndElement();
                    }
                    xmlWriter.WriteEndElement();
                }
            }
            sourceField = new SourceField(new SourceFieldPart("System.String", false, true, "SourceCode.EventBus.Mapping.ValueTypeDataProvider", stringBuilder.ToString()));
            policyMapping.InputMappings.Add(new InputMapping(new PolicyField("fieldsXML", "System.String", false, true, true), sourceField));

            sourceField = new SourceField(new SourceFieldPart("System.String", false, true, "SourceCode.EventBus.Mapping.ValueTypeDataProvider", ImpersonateUser ?? string.Empty));
            policyMapping.InputMappings.Add(new InputMapping(new PolicyField("impersonateUser", "System.String", false, true, false), sourceField));

            return policyMapping;
        }
        #endregion
    }

    public abstract class Recurrence
    {
        #region Public Properties
        /// <summary>
        /// Gets or sets the end date.
        /// </summary>
        /// <value>The datetime that indicates the end date of recurrence.</value>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Recurrence"/> has no end.
        /// </summary>
        /// <value><c>true</c> if it has no end; otherwise, <c>false</c>.</value>
        public bool HasNoEnd { get; set; }

        /// <summary>
        /// Gets or sets the occurrences.
        /// </summary>
        /// <value>The occurrences.</value>
        public int Occurrences { get; set; }

        /// <summary>
        /// Gets or sets the start date.
        /// </summary>
        /// <value>The datetime that indicates the start date of recurrence.</value>
        public DateTime StartDate { get; set; }
        #endregion Public Properties

        #region Protected Methods
        /// <summary>
        /// Reads the range of a stored schedule. Only the end date's year is compared with the
        /// marker, so any end date in year 9999 counts as no end. HasNoEnd is only ever set to true
        /// here, never cleared.
        /// </summary>
        protected virtual void GetRecurrenceRange(Schedule value)
        {
            if (value.RecurrenceRange.EndDate.Year == _nulldate.Year)
            {
                HasNoEnd = true;
            }
            else
            {
                EndDate = value.RecurrenceRange.EndDate;
            }

            StartDate = value.RecurrenceRange.StartDate;
            Occurrences = value.RecurrenceRange.Occurrences;
        }

        /// <summary>
        /// The marker end date is stored both for no-end schedules and for schedules limited by a
        /// count. Example: Occurrences 3 with HasNoEnd false stores the marker and 3. Reading it
        /// back through GetRecurrenceRange then yields HasNoEnd true and Occurrences 3.
        /// </summary>
        protected virtual void SetRecurrenceRange(Schedule schedule)
        {
            if (this.HasNoEnd || this.Occurrences > 0)
            {
                schedule.RecurrenceRange.EndDate = _nulldate;
            }
            else
            {
                schedule.RecurrenceRange.EndDate = this.EndDate;
            }

            schedule.RecurrenceRange.Occurrences = this.Occurrences;
            schedule.RecurrenceRange.StartDate = this.StartDate;
        }
        #endregion Protected Methods
        #region Private Fields
        /// <summary>
        /// The stored end date that stands for no end; it is written by SetRecurrenceRange and
        /// recognised by year in GetRecurrenceRange.
        /// </summary>
        private static DateTime _nulldate = new DateTime(9999, 12, 31, 23, 59, 59);
        #endregion Private Fields

        #region Internal Methods - Abstract
        /// <summary>
        /// Each override must call SetRecurrenceRange before adjusting the range. It returns a
        /// Schedule built through ProcessScheduleDefinition.Convert with the matching recurrence
        /// type.
        /// </summary>
        internal abstract Schedule CreateSchedule(ProcessScheduleDefinition value);
        #endregion
    }

    public class RecurrencePatternDaily : Recurrence
    {
        #region Public Properties
        /// <summary>
        /// Gets or sets a value indicating whether [every week day].
        /// </summary>
        /// <value><c>true</c> if [every week day]; otherwise, <c>false</c>.</value>
        public bool EveryWeekDay { get; set; }

        /// <summary>
        /// Gets or sets the every X days.
        /// </summary>
        /// <value>The every X days.</value>
        public int EveryXDays { get; set; }
        #endregion

        #region Internal Methods & Operators
        /// <summary>
        /// Returns null when the schedule has no daily pattern; otherwise it copies the two daily
        /// settings and then the range.
        /// </summary>
        internal static RecurrencePatternDaily Convert(Schedule value)
        {
            if (value == null || value.RecurrencePatternDaily == null)
                return null;

            RecurrencePatternDaily result = new RecurrencePatternDaily()
            {
                EveryWeekDay = value.RecurrencePatternDaily.EveryWeekDay,
                EveryXDays = value.RecurrencePatternDaily.EveryXDays,
            };
            result.GetRecurrenceRange(value);
            return result;
        }

        /// <summary>
        /// StartDate supplies both the range start and the daily run time.
        /// </summary>
        internal override Schedule CreateSchedule(ProcessScheduleDefinition value)
        {
            var schedule = ProcessScheduleDefinition.Convert(value, RecurrenceType.Daily);
            SetRecurrenceRange(schedule);
            schedule.RecurrencePatternDaily.EveryWeekDay = this.EveryWeekDay;
            schedule.RecurrencePatternDaily.EveryXDays = this.EveryXDays;
            schedule.RecurrencePatternDaily.StartTime = this.StartDate.ConvertToTime();
            return schedule;
        }
        #endregion
    }

    public class RecurrencePatternYearly : Recurrence
    {
        #region Public Properties
        /// <summary>
        /// <see cref="SourceCode.EventBus.Scheduler.Authoring.DayType"/>
        /// </summary>
        /// <value>The type of the day.</value>
        public string DayType { get; set; }

        /// <summary>
        /// Gets or sets the every X day.
        /// </summary>
        /// <value>The every X day.</value>
        public int DayX { get; set; }

        /// <summary>
        /// Gets or sets the every X month.
        /// </summary>
        /// <value>The every X month.</value>
        public string EveryXMonth { get; set; }

        /// <summary>
        /// <see cref="SourceCode.EventBus.Scheduler.Authoring.WeekX"/>
        /// </summary>
        /// <value>The week X.</value>
        public string WeekX { get; set; }
        #endregion

        #region Internal Methods & Operators
        /// <summary>
        /// The stored integers become names for the caller. WeekX and DayType take their enum
        /// member names, or the number as text when no member matches. The month number becomes the
        /// invariant English month name, so 3 becomes "March".
        /// </summary>
        internal static RecurrencePatternYearly Convert(Schedule value)
        {
            if (value == null || value.RecurrencePatternYearly == null)
                return null;

            RecurrencePatternYearly result = new RecurrencePatternYearly()
            {
                WeekX = ((WeekX)value.RecurrencePatternYearly.WeekX).ToString(),
                DayType = ((DayType)value.RecurrencePatternYearly.DayType).ToString(),
                DayX = value.RecurrencePatternYearly.DayX,
                EveryXMonth = System.Globalization.CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(value.RecurrencePatternYearly.EveryXMonth),
            };
            result.GetRecurrenceRange(value);
            return result;
        }

        /// <summary>
        /// This reverses Convert. Enum names are parsed ignoring case, and the month name is parsed
        /// with the invariant "MMMM" format, so "March" becomes 3. A name that does not parse
        /// throws.
        /// </summary>
        internal override Schedule CreateSchedule(ProcessScheduleDefinition value)
        {
            Schedule schedule = ProcessScheduleDefinition.Convert(value, RecurrenceType.Yearly);
            SetRecurrenceRange(schedule);

            schedule.RecurrencePatternYearly.WeekX = (int)(WeekX)Enum.Parse(typeof(WeekX), this.WeekX, true);
            schedule.RecurrencePatternYearly.DayType = (int)(DayType)Enum.Parse(typeof(DayType), this.DayType, true);
            schedule.RecurrencePatternYearly.EveryXMonth = DateTime.ParseExact(EveryXMonth, "MMMM", System.Globalization.CultureInfo.InvariantCulture).Month;
            schedule.RecurrencePatternYearly.DayX = this.DayX;
            schedule.RecurrencePatternYearly.StartTime = this.StartDate.ConvertToTime();
            return schedule;
        }
        #endregion
    }

    public class RecurrencePatternWeekly : Recurrence
    {
        public int EveryXWeeks { get; set; }
        public bool Friday { get; set; }
        public bool Monday { get; set; }
        public bool Saturday { get; set; }
        public bool Sunday { get; set; }
        public bool Thursday { get; set; }
        public bool Tuesday { get; set; }
        public bool Wednesday { get; set; }

        #region Internal Methods & Operators
        /// <summary>
        /// Returns null when the schedule has no weekly pattern. Otherwise it copies the interval
        /// and each day flag, then the range.
        /// </summary>
        internal static RecurrencePatternWeekly Convert(Schedule value)
        {
            if (value == null || value.RecurrencePatternWeekly == null)
                return null;

            RecurrencePatternWeekly result = new RecurrencePatternWeekly()
            {
                EveryXWeeks = value.RecurrencePatternWeekly.EveryXWeeks,
                Friday = value.RecurrencePatternWeekly.Friday,
                Monday = value.RecurrencePatternWeekly.Monday,
                Saturday = value.RecurrencePatternWeekly.Saturday,
                Sunday = value.RecurrencePatternWeekly.Sunday,
                Thursday = value.RecurrencePatternWeekly.Thursday,
                Tuesday = value.RecurrencePatternWeekly.Tuesday,
                Wednesday = value.RecurrencePatternWeekly.Wednesday
                ,
            };
            result.GetRecurrenceRange(value);
            return result;
        }

        /// <summary>
        /// Each day flag is copied one to one. StartDate supplies both the range start and the
        /// weekly run time.
        /// </summary>
        internal override Schedule CreateSchedule(ProcessScheduleDefinition value)
        {
            var schedule = ProcessScheduleDefinition.Convert(value, RecurrenceType.Weekly);
            SetRecurrenceRange(schedule);
            schedule.RecurrencePatternWeekly.EveryXWeeks = this.EveryXWeeks;
            schedule.RecurrencePatternWeekly.Friday = this.Friday;
            schedule.RecurrencePatternWeekly.Monday = this.Monday;
            schedule.RecurrencePatternWeekly.Saturday = this.Saturday;
            schedule.RecurrencePatternWeekly.StartTime = this.StartDate.ConvertToTime();
            schedule.RecurrencePatternWeekly.Sunday = this.Sunday;
            schedule.RecurrencePatternWeekly.Thursday = this.Thursday;
            schedule.RecurrencePatternWeekly.Tuesday = this.Tuesday;
            schedule.RecurrencePatternWeekly.Wednesday = this.Wednesday;
            return schedule;
        }
        #endregion
    }
}
