/*
 * Builds one-row result tables from service configuration: one reports whether identity resolving
 * is enabled on the hosted identity service, one asks the host server whether a workflow with a
 * given name exists, and two convert recurrence settings between flat properties and a recurrence
 * XML document. GetRecurrenceXML reads flat properties such as RecurrenceType, DailyType or
 * WeeklyMonday from the first service object and writes a recurrence/rule/repeat tree.
 * GetRecurrenceProperties parses that tree shape back into the same property names, filling
 * defaults for everything the XML does not carry. Each method returns a fresh DataTable with
 * invariant locale and exactly one row. The first two methods depend on the instance's marshalling
 * objects and host connection string.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json.Linq;
using SourceCode.Data.Collections;
using SourceCode.Designer.Client;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Extensions.BaseAPIConnection;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Properties;
using SourceCode.SmartObjects.Services.SharePoint.Integration.Utilities.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
    public partial class Execute
    {
        /// <summary>
        /// Get Identity resolving enabled operation.
        /// </summary>
        public DataTable GetIdentityResolvingEnabled()
        {
            // The result is a single-row, single-column table whose value comes from the hosted
            // identity service. The invariant locale keeps later value formatting independent of
            // the server culture.
            var _resultTable = new DataTable("resultTable") { Locale = CultureInfo.InvariantCulture };
            _resultTable.Columns.Add("ResolvingEnabled", typeof(bool));

            var newRow = _resultTable.NewRow();

            // The service is looked up by interface type through the shared service marshalling
            // object. The `as` cast gives null when the returned object is not an
            // IIdentityService, and the property read on the next line then throws instead of
            // returning a table.
            var identityService = _serviceMarshalling.GetHostedService(typeof(IIdentityService)) as IIdentityService;
            var identityResolvingEnabled = identityService.ResolvingEnabled;

            // The flag is stored as a bool in the typed column, so callers read true or false
            // rather than text.
            newRow["ResolvingEnabled"] = identityResolvingEnabled;
            _resultTable.Rows.Add(newRow);
            return _resultTable;
        }

        /// <summary>
        /// Checks if the specified CALRELIO workflow exists.
        /// </summary>
        /// <param name="service">Service instance containing the configuration properties and parameters.</param>
        /// <returns>DataTable with the WorkflowExists property indicating whether the specified workflow exists.</returns>
        public DataTable CheckIfWorkflowExists(ServiceInstance service)
        {
            //Initialization
            DataTable _resultTable = new DataTable("resultTable");
            // The method opens a management connection to the host server and calls the
            // process-exists-by-name framework method with the WorkflowName property of the first
            // service object. It then reads the "found" field of the JSON reply into a one-row
            // table. Any failure while connecting, executing or parsing propagates to the caller,
            // because there is no catch block.
            DataRow resultRow = null;

            try
            {
                // The locale and column are set inside the try block, so the finally block runs
                // even if this setup fails.
                _resultTable.Locale = CultureInfo.InvariantCulture;
                _resultTable.Columns.Add("WorkflowExists", typeof(bool));
                resultRow = _resultTable.NewRow();

                // A new client is created for every call, so no connection state is shared between
                // calls.
                BeltaTiaManagementClient client = new BeltaTiaManagementClient();

                //Open connection to host server
                client.CreateConnection();
                // The connection must be opened before the impersonation call below, because
                // impersonation acts on the live connection.
                client.Connection.Open(_hostServerConnectionString);

                // If connection is PassThrough (current user logged in to SFC), impersonate the user before executing any Management API call.
                client.Connection.ImpersonateIfPassThrough(_serverMarshalling, _serverMarshalling.GetSessionManagerContext().CurrentSessionCookie);

                // Defaults to false, so a reply without a "found" field reports that the workflow
                // does not exist.
                bool workflowExists = false;

                // The using block disposes the connection once the framework call and JSON parsing
                // finish, including when either one throws.
                using (client.Connection)
                {
                    // The empty string is passed as the fourth argument and the workflow name as
                    // the last one. A WorkflowName property whose value is null makes the ToString
                    // call throw before the request is sent. The reply object is converted to text
                    // so that it can be parsed as JSON on the next line.
                    var result =
                        client.ExecuteFrameworkMethod(Designer.Client.FrameworkMethodInfoConstants.Hosts.SmartForms,
                                                      Designer.Client.FrameworkMethodInfoConstants.Id.Process,
                                                      Designer.Client.FrameworkMethodInfoConstants.ClassId.Processdataservice,
                                                      Designer.Client.FrameworkMethodInfoConstants.Method.ProcessExistsByName, "",
                                                      service.ServiceObjects[0].Properties["WorkflowName"].Value.ToString()).ToString();
                    // JObject.Parse requires the reply to be a JSON object, and any other text
                    // throws a parsing exception. For example, the reply {"found":true} produces
                    // an object whose "found" token is the boolean true.
                    JObject json = JObject.Parse(result);
                    if (json["found"] != null)
                    {
                        // bool.TryParse ignores letter case, so the token text "True" parses to
                        // true. A token that is not a boolean word leaves workflowExists false,
                        // because TryParse sets its out value to false when it fails.
                        bool.TryParse(json["found"].ToString(), out workflowExists);
                    }
                }

                // The row is filled only after the using block has closed the connection, so the
                // returned table holds no reference to it.
                resultRow["WorkflowExists"] = workflowExists;

                _resultTable.Rows.Add(resultRow);

                return _resultTable;
            }
            finally
            {
                // Clearing the locals in finally does not affect the value already chosen for
                // return, because the return expression was evaluated before this block runs.
                _resultTable = null;
                resultRow = null;
            }
        }

        /// <summary>
        /// Gets the Recurrence XML.
        /// </summary>
        internal DataTable GetRecurrenceXML(ServiceInstance Service)
        {
            //Initialization
            DataTable _resultTable;
            // The method reads every recurrence setting from the first service object, replacing a
            // null value with a default. It then builds a
            // <recurrence><rule><firstDayOfWeek/><repeat/>…</rule></recurrence> document. The XML
            // string is returned only when Recurrence is true, and the Recurrence flag is always
            // returned. Property values are read before anything is checked, so a malformed value
            // throws even when recurrence is off.
            DataRow resultRow = null;

            try
            {
                // Two columns are created: the XML text, and the flag that says whether the XML
                // column has a value.
                _resultTable = new DataTable("resultTable");
                _resultTable.Locale = CultureInfo.InvariantCulture;
                _resultTable.Columns.Add("RecurrenceXML", typeof(string));
                _resultTable.Columns.Add("Recurrence", typeof(bool));

                // A null Recurrence value counts as "false". Any other text must be "true" or
                // "false" in any letter case, or bool.Parse throws a FormatException.
                bool recurrence = bool.Parse(Service.ServiceObjects[0].Properties["Recurrence"].Value != null ? Service.ServiceObjects[0].Properties["Recurrence"].Value.ToString() : "false");
                string recurrenceType = Service.ServiceObjects[0].Properties["RecurrenceType"].Value != null ? Service.ServiceObjects[0].Properties["RecurrenceType"].Value.ToString() : string.Empty;

                string dailyType = Service.ServiceObjects[0].Properties["DailyType"].Value != null ? Service.ServiceObjects[0].Properties["DailyType"].Value.ToString() : string.Empty;
                // Null frequency values default to 1, so an unset DailyDayFrequency writes
                // dayFrequency="1". Non-numeric text makes int.Parse throw.
                int dailyDayFrequency = int.Parse(Service.ServiceObjects[0].Properties["DailyDayFrequency"].Value != null ? Service.ServiceObjects[0].Properties["DailyDayFrequency"].Value.ToString() : "1");

                int weeklyWeekFrequency = int.Parse(Service.ServiceObjects[0].Properties["WeeklyWeekFrequency"].Value != null ? Service.ServiceObjects[0].Properties["WeeklyWeekFrequency"].Value.ToString() : "1");
                // Each weekday flag defaults to false when its property is null. Only days that
                // end up true produce an attribute in the weekly element below.
                bool weeklySunday = bool.Parse(Service.ServiceObjects[0].Properties["WeeklySunday"].Value != null ? Service.ServiceObjects[0].Properties["WeeklySunday"].Value.ToString() : "false");
                bool weeklyMonday = bool.Parse(Service.ServiceObjects[0].Properties["WeeklyMonday"].Value != null ? Service.ServiceObjects[0].Properties["WeeklyMonday"].Value.ToString() : "false");
                bool weeklyTuesday = bool.Parse(Service.ServiceObjects[0].Properties["WeeklyTuesday"].Value != null ? Service.ServiceObjects[0].Properties["WeeklyTuesday"].Value.ToString() : "false");
                bool weeklyWednesday = bool.Parse(Service.ServiceObjects[0].Properties["WeeklyWednesday"].Value != null ? Service.ServiceObjects[0].Properties["WeeklyWednesday"].Value.ToString() : "false");
                bool weeklyThursday = bool.Parse(Service.ServiceObjects[0].Properties["WeeklyThursday"].Value != null ? Service.ServiceObjects[0].Properties["WeeklyThursday"].Value.ToString() : "false");
                bool weeklyFriday = bool.Parse(Service.ServiceObjects[0].Properties["WeeklyFriday"].Value != null ? Service.ServiceObjects[0].Properties["WeeklyFriday"].Value.ToString() : "false");
                bool weeklySaturday = bool.Parse(Service.ServiceObjects[0].Properties["WeeklySaturday"].Value != null ? Service.ServiceObjects[0].Properties["WeeklySaturday"].Value.ToString() : "false");

                string monthlyType = Service.ServiceObjects[0].Properties["MonthlyType"].Value != null ? Service.ServiceObjects[0].Properties["MonthlyType"].Value.ToString() : string.Empty;
                // MonthlyDay and both month frequencies also default to 1. For example, a null
                // MonthlyDay with MonthFrequency "3" yields monthFrequency="3" day="1".
                int monthlyDay = int.Parse(Service.ServiceObjects[0].Properties["MonthlyDay"].Value != null ? Service.ServiceObjects[0].Properties["MonthlyDay"].Value.ToString() : "1");
                int monthFrequency = int.Parse(Service.ServiceObjects[0].Properties["MonthFrequency"].Value != null ? Service.ServiceObjects[0].Properties["MonthFrequency"].Value.ToString() : "1");
                string monthlyWeekdayOfMonth = Service.ServiceObjects[0].Properties["MonthlyWeekdayOfMonth"].Value != null ? Service.ServiceObjects[0].Properties["MonthlyWeekdayOfMonth"].Value.ToString() : string.Empty;
                string monthlyMonthOptionRecurrence = Service.ServiceObjects[0].Properties["MonthlyMonthOptionRecurrence"].Value != null ? Service.ServiceObjects[0].Properties["MonthlyMonthOptionRecurrence"].Value.ToString() : string.Empty;
                int monthFrequency2 = int.Parse(Service.ServiceObjects[0].Properties["MonthFrequency2"].Value != null ? Service.ServiceObjects[0].Properties["MonthFrequency2"].Value.ToString() : "1");

                // The yearly settings are read as plain strings and are passed on unchanged, or
                // through the month-attribute helper, when the yearly element is built.
                string yearlyType = Service.ServiceObjects[0].Properties["YearlyType"].Value != null ? Service.ServiceObjects[0].Properties["YearlyType"].Value.ToString() : string.Empty;
                string yearlyMonth = Service.ServiceObjects[0].Properties["YearlyMonth"].Value != null ? Service.ServiceObjects[0].Properties["YearlyMonth"].Value.ToString() : string.Empty;
                int yearFrequency = int.Parse(Service.ServiceObjects[0].Properties["YearFrequency"].Value != null ? Service.ServiceObjects[0].Properties["YearFrequency"].Value.ToString() : "1");
                string yearlyDayDayOfWeek = Service.ServiceObjects[0].Properties["YearlyDayDayOfWeek"].Value != null ? Service.ServiceObjects[0].Properties["YearlyDayDayOfWeek"].Value.ToString() : string.Empty;
                string yearlyOptionRecurrence = Service.ServiceObjects[0].Properties["YearlyOptionRecurrence"].Value != null ? Service.ServiceObjects[0].Properties["YearlyOptionRecurrence"].Value.ToString() : string.Empty;
                string yearlyMonth2 = Service.ServiceObjects[0].Properties["YearlyMonth2"].Value != null ? Service.ServiceObjects[0].Properties["YearlyMonth2"].Value.ToString() : string.Empty;

                string dateRangeType = Service.ServiceObjects[0].Properties["DateRangeType"].Value != null ? Service.ServiceObjects[0].Properties["DateRangeType"].Value.ToString() : string.Empty;
                // A null start date is replaced by DateTime.MinValue formatted in the current
                // culture and parsed back with the same culture, so it round-trips to MinValue.
                DateTime dateRangeStartDate = DateTime.Parse(Service.ServiceObjects[0].Properties["DateRangeStartDate"].Value != null ? Service.ServiceObjects[0].Properties["DateRangeStartDate"].Value.ToString() : DateTime.MinValue.ToString());
                // A null instance count defaults to 10, which is used only when DateRangeType is
                // repeatInstances.
                int dateRangeEndAfterInstances = int.Parse(Service.ServiceObjects[0].Properties["DateRangeEndAfterInstances"].Value != null ? Service.ServiceObjects[0].Properties["DateRangeEndAfterInstances"].Value.ToString() : "10");
                // A null end date becomes DateTime.MinValue, which is used only when DateRangeType
                // is windowEnd.
                DateTime dateRangeEndDate = DateTime.Parse(Service.ServiceObjects[0].Properties["DateRangeEndDate"].Value != null ? Service.ServiceObjects[0].Properties["DateRangeEndDate"].Value.ToString() : DateTime.MinValue.ToString());

                // The root element is always created, but it is serialized into the result only
                // when recurrence is true.
                var newXML = XElement.Parse(@"<recurrence></recurrence>");

                // Nothing below runs when recurrence is false, so the recurrence type and date
                // range are not checked in that case.
                if (recurrence)
                {
                    // The rule element is attached before its children are created. Later Add
                    // calls therefore fill the same tree in order: firstDayOfWeek, then repeat,
                    // then at most one date-range element.
                    var ruleXML = new XElement("rule");
                    newXML.Add(ruleXML);

                    // The first day of the week is always written as "su", whatever the
                    // configuration holds.
                    var firstDayOfWeekXML = new XElement("firstDayOfWeek", "su");
                    ruleXML.Add(firstDayOfWeekXML);

                    var repeatXML = new XElement("repeat");
                    ruleXML.Add(repeatXML);

                    //XML mapping of the configuration properties into recurrence XML.
                    switch (recurrenceType.ToLower())
                    {
                        case "daily":
                            // If DailyType is neither everyxdays nor everyweekday, typeXML stays
                            // null. XContainer.Add ignores null, so repeat is left empty.
                            XElement typeXML = null;
                            switch (dailyType.ToLower())
                            {
                                case "everyxdays":
                                    // For example, DailyDayFrequency 3 gives <daily
                                    // dayFrequency="3"/>.
                                    typeXML = new XElement("daily", new XAttribute("dayFrequency", dailyDayFrequency.ToString()));
                                    break;
                                case "everyweekday":
                                    // The weekday form carries no frequency: it writes <daily
                                    // weekday="TRUE"/>, and DailyDayFrequency is ignored.
                                    typeXML = new XElement("daily", new XAttribute("weekday", "TRUE"));
                                    break;
                            }
                            repeatXML.Add(typeXML);
                            break;
                        case "weekly":
                            XElement weeklyXML = null;
                            // bool.ToString gives "True" or "False", so each check below passes
                            // only for true days. Those days are written in upper case as "TRUE".
                            // For example, Monday and Friday set with WeeklyWeekFrequency 2 give
                            // <weekly mo="TRUE" fr="TRUE" weekFrequency="2"/>.
                            weeklyXML = new XElement("weekly");

                            // If configuration has [false], then no need to add the day value in the weeklyByDay attribute.
                            if (weeklySunday.ToString().Equals("TRUE", StringComparison.OrdinalIgnoreCase))
                                weeklyXML.Add(new XAttribute("su", weeklySunday.ToString().ToUpper()));
                            if (weeklyMonday.ToString().Equals("TRUE", StringComparison.OrdinalIgnoreCase))
                                weeklyXML.Add(new XAttribute("mo", weeklyMonday.ToString().ToUpper()));
                            if (weeklyTuesday.ToString().Equals("TRUE", StringComparison.OrdinalIgnoreCase))
                                weeklyXML.Add(new XAttribute("tu", weeklyTuesday.ToString().ToUpper()));
                            if (weeklyWednesday.ToString().Equals("TRUE", StringComparison.OrdinalIgnoreCase))
                                weeklyXML.Add(new XAttribute("we", weeklyWednesday.ToString().ToUpper()));
                            if (weeklyThursday.ToString().Equals("TRUE", StringComparison.OrdinalIgnoreCase))
                                weeklyXML.Add(new XAttribute("th", weeklyThursday.ToString().ToUpper()));
                            if (weeklyFriday.ToString().Equals("TRUE", StringComparison.OrdinalIgnoreCase))
                                weeklyXML.Add(new XAttribute("fr", weeklyFriday.ToString().ToUpper()));
                            if (weeklySaturday.ToString().Equals("TRUE", StringComparison.OrdinalIgnoreCase))
                                weeklyXML.Add(new XAttribute("sa", weeklySaturday.ToString().ToUpper()));

                            // weekFrequency is always written, even when no weekday attribute was
                            // added.
                            weeklyXML.Add(new XAttribute("weekFrequency", weeklyWeekFrequency.ToString()));
                            repeatXML.Add(weeklyXML);
                            break;
                        case "monthly":
                            // As in the daily case, an unmatched MonthlyType leaves monthlyXML
                            // null and repeat empty.
                            XElement monthlyXML = null;
                            switch (monthlyType.ToLower())
                            {
                                case "monthly":
                                    // This branch uses MonthFrequency and MonthlyDay. For example,
                                    // 2 and 15 give <monthly monthFrequency="2" day="15"/>.
                                    monthlyXML = new XElement("monthly", new XAttribute("monthFrequency", monthFrequency.ToString()), new XAttribute("day", monthlyDay.ToString()));
                                    break;
                                case "monthlybyday":
                                    // This branch uses the second set of monthly properties:
                                    // MonthlyWeekdayOfMonth goes through GetByDayAttribute,
                                    // MonthlyMonthOptionRecurrence becomes weekdayOfMonth as
                                    // given, and MonthFrequency2 becomes monthFrequency.
                                    monthlyXML = new XElement("monthlyByDay", GetByDayAttribute(monthlyWeekdayOfMonth), new XAttribute("weekdayOfMonth", monthlyMonthOptionRecurrence), new XAttribute("monthFrequency", monthFrequency2.ToString()));
                                    break;
                            }
                            repeatXML.Add(monthlyXML);
                            break;
                        case "yearly":
                            // An unmatched YearlyType leaves yearlyXML null and repeat empty.
                            XElement yearlyXML = null;
                            switch (yearlyType.ToLower())
                            {
                                case "yearly":
                                    // The yearFrequency attribute is fixed at "1". The day
                                    // attribute takes the number read from the YearFrequency
                                    // property, and the month attribute comes from
                                    // GetByMonthAttribute applied to YearlyMonth. When
                                    // GetRecurrenceProperties reads this XML back, the day
                                    // attribute is placed in YearlyOptionRecurrence.
                                    yearlyXML = new XElement("yearly", new XAttribute("yearFrequency", "1"), GetByMonthAttribute("month", yearlyMonth), new XAttribute("day", yearFrequency.ToString()));
                                    break;
                                case "yearlybyday":
                                    // yearFrequency is fixed at "1" here as well. The day, the
                                    // weekdayOfMonth text and the month come from the
                                    // YearlyDayDayOfWeek, YearlyOptionRecurrence and YearlyMonth2
                                    // properties.
                                    yearlyXML = new XElement("yearlyByDay", new XAttribute("yearFrequency", "1"), GetByDayAttribute(yearlyDayDayOfWeek), new XAttribute("weekdayOfMonth", yearlyOptionRecurrence), GetByMonthAttribute("month", yearlyMonth2));
                                    break;
                            }
                            repeatXML.Add(yearlyXML);
                            break;
                        default:
                            throw new KeyNotFoundException(Resources.error_InvalidRecurrenceType);
                    }

                    // The date-range element is appended after repeat. An unmatched or empty
                    // DateRangeType adds no range element, and the rule then ends at repeat.
                    switch (dateRangeType.ToLower())
                    {
                        case "repeatforever":
                            // The repeatForever element always holds the text "FALSE".
                            // GetRecurrenceProperties checks only that this element is present,
                            // not its text.
                            var repeatForeverXML = new XElement("repeatForever", "FALSE");
                            ruleXML.Add(repeatForeverXML);
                            break;
                        case "repeatinstances":
                            // For example, DateRangeEndAfterInstances 5 gives
                            // <repeatInstances>5</repeatInstances>.
                            var repeatInstancesXML = new XElement("repeatInstances", dateRangeEndAfterInstances.ToString());
                            ruleXML.Add(repeatInstancesXML);
                            break;
                        case "windowend":
                            // The end date is converted to UTC before formatting, and an
                            // Unspecified date is treated as local time. For example, 10:00 on a
                            // server at UTC+2 is written as 08:00:00 followed by "Z".
                            var windowEndXML = new XElement("windowEnd", dateRangeEndDate.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) + "Z");
                            ruleXML.Add(windowEndXML);
                            break;
                    }
                }

                //Result

                resultRow = _resultTable.NewRow();

                if (recurrence)
                {
                    // RecurrenceXML is set only when recurrence is true. Otherwise the column
                    // stays DBNull, so callers must check the Recurrence column before reading it.
                    resultRow["RecurrenceXML"] = newXML.ToString();
                }
                resultRow["Recurrence"] = recurrence;

                _resultTable.Rows.Add(resultRow);

                return _resultTable;
            }
            finally
            {
                // These assignments in finally run after the return value has been captured, so
                // the caller still receives the table.
                _resultTable = null;
                resultRow = null;
            }
        }

        /// <summary>
        /// Gets the Recurrence Properties.
        /// </summary>
        internal DataTable GetRecurrenceProperties(ServiceInstance Service)
        {
            //Initialization
            DataTable _resultTable;
            // The method reverses GetRecurrenceXML: it parses the RecurrenceXML property into the
            // flat recurrence columns. When recurrence is off, the initial defaults are returned.
            // When recurrence is on but the XML is empty, a daily, every-one-day, repeat-forever
            // pattern is returned. Any failure while reading the XML is turned into one generic
            // exception with the invalid-recurrence-XML message.
            DataRow resultRow = null;

            try
            {
                // The columns use the same names as the properties read by GetRecurrenceXML, so
                // the row can be fed back into that method.
                _resultTable = new DataTable("resultTable");
                _resultTable.Locale = CultureInfo.InvariantCulture;
                _resultTable.Columns.Add("Recurrence", typeof(bool));
                _resultTable.Columns.Add("RecurrenceType", typeof(string));
                _resultTable.Columns.Add("DailyType", typeof(string));
                _resultTable.Columns.Add("DailyDayFrequency", typeof(int));
                _resultTable.Columns.Add("WeeklyWeekFrequency", typeof(int));
                _resultTable.Columns.Add("WeeklySunday", typeof(bool));
                _resultTable.Columns.Add("WeeklyMonday", typeof(bool));
                _resultTable.Columns.Add("WeeklyTuesday", typeof(bool));
                _resultTable.Columns.Add("WeeklyWednesday", typeof(bool));
                _resultTable.Columns.Add("WeeklyThursday", typeof(bool));
                _resultTable.Columns.Add("WeeklyFriday", typeof(bool));
                _resultTable.Columns.Add("WeeklySaturday", typeof(bool));
                _resultTable.Columns.Add("MonthlyType", typeof(string));
                _resultTable.Columns.Add("MonthlyDay", typeof(int));
                _resultTable.Columns.Add("MonthFrequency", typeof(int));
                _resultTable.Columns.Add("MonthlyWeekdayOfMonth", typeof(string));
                _resultTable.Columns.Add("MonthlyMonthOptionRecurrence", typeof(string));
                _resultTable.Columns.Add("MonthFrequency2", typeof(int));
                _resultTable.Columns.Add("YearlyType", typeof(string));
                _resultTable.Columns.Add("YearlyMonth", typeof(string));
                _resultTable.Columns.Add("YearFrequency", typeof(int));
                _resultTable.Columns.Add("YearlyDayDayOfWeek", typeof(string));
                _resultTable.Columns.Add("YearlyOptionRecurrence", typeof(string));
                _resultTable.Columns.Add("YearlyMonth2", typeof(string));
                _resultTable.Columns.Add("DateRangeType", typeof(string));
                _resultTable.Columns.Add("DateRangeStartDate", typeof(DateTime));
                _resultTable.Columns.Add("DateRangeEndAfterInstances", typeof(int));
                _resultTable.Columns.Add("DateRangeEndDate", typeof(string));
                _resultTable.Columns.Add("", typeof(DateTime));

                bool recurrence = false;
                string recurrenceType = string.Empty;
                string dailyType = string.Empty;
                // int.MinValue marks "not set" for several integers. The output step replaces it
                // with "1", or with "10" for the instance count, so the marker never reaches the
                // caller.
                int dailyDayFrequency = int.MinValue;
                int weeklyWeekFrequency = 1;
                bool weeklySunday = false;
                bool weeklyMonday = false;
                bool weeklyTuesday = false;
                bool weeklyWednesday = false;
                bool weeklyThursday = false;
                bool weeklyFriday = false;
                bool weeklySaturday = false;
                string monthlyType = string.Empty;
                int monthlyDay = 1;
                int monthFrequency = 1;
                string monthlyWeekdayOfMonth = string.Empty;
                string monthlyMonthOptionRecurrence = string.Empty;
                int monthFrequency2 = int.MinValue;
                string yearlyType = string.Empty;
                string yearlyMonth = string.Empty;
                int yearFrequency = int.MinValue;
                string yearlyDayDayOfWeek = string.Empty;
                string yearlyOptionRecurrence = string.Empty;
                string yearlyMonth2 = string.Empty;
                string dateRangeType = "";
                DateTime dateRangeStartDate = DateTime.MinValue;
                int dateRangeEndAfterInstances = int.MinValue;
                DateTime dateRangeEndDate = DateTime.MinValue;

                // Unlike the other reads, this one checks that the Recurrence property exists
                // before reading its value. A missing property or a null value both give false.
                recurrence = Service.ServiceObjects[0].Properties["Recurrence"] != null && Service.ServiceObjects[0].Properties["Recurrence"].Value != null ? bool.Parse(Service.ServiceObjects[0].Properties["Recurrence"].Value.ToString()) : false;
                string _recurrenceXml = Service.ServiceObjects[0].Properties["RecurrenceXML"].Value != null ? Service.ServiceObjects[0].Properties["RecurrenceXML"].Value.ToString() : string.Empty;

                // Every exception raised in this block, including XML syntax errors, missing
                // elements, missing attributes and bad numbers, is replaced with the same generic
                // Exception. The original error is not kept.
                try
                {
                    if (recurrence)
                    {
                        // Check if sharepoint Event has recurrence and load into a variable
                        if (!string.IsNullOrEmpty(_recurrenceXml))
                        {
                            var xml = XElement.Parse(_recurrenceXml);

                            // SingleOrDefault throws when there is more than one rule element, and
                            // that error becomes the generic invalid-XML exception.
                            if (xml.Elements("rule").SingleOrDefault() != null)
                            {
                                recurrence = true;
                            }

                            // xml.Element("rule") is null when there is no rule element, so this
                            // line then throws and reports invalid XML. A missing repeat element
                            // leaves repeatXML null, which skips the pattern and range parsing and
                            // leaves the defaults in place.
                            var repeatXML = xml.Element("rule").Elements("repeat").SingleOrDefault();

                            if (repeatXML != null)
                            {
                                // Descendants is walked in document order, so the first descendant
                                // is the first child element of repeat. An empty repeat element
                                // makes First throw, and that is reported as invalid XML.
                                var typeXML = repeatXML.Descendants().First();
                                // The element name is matched in lower case, so <monthlyByDay>
                                // matches "monthlybyday". Each case resets the settings of the
                                // other pattern types to neutral values, so only one pattern's
                                // settings carry meaning in the row.
                                switch (typeXML.Name.ToString().ToLower())
                                {
                                    case "daily":
                                        recurrenceType = "daily";
                                        // Only the presence of the weekday attribute matters here,
                                        // not its value.
                                        if (typeXML.Attribute("weekday") != null)
                                        {
                                            dailyType = "EveryWeekday";
                                        }
                                        else
                                        {
                                            dailyType = "EveryXDays";
                                            // A missing dayFrequency attribute parses as 0. In the
                                            // weekday form dailyDayFrequency is never set, so it
                                            // stays int.MinValue and is reported as "1".
                                            dailyDayFrequency = int.Parse(typeXML.Attribute("dayFrequency") != null ? typeXML.Attribute("dayFrequency").Value.ToString() : "0");
                                        }
                                        weeklyWeekFrequency = 1;
                                        weeklySunday = false;
                                        weeklyMonday = false;
                                        weeklyTuesday = false;
                                        weeklyWednesday = false;
                                        weeklyThursday = false;
                                        weeklyFriday = false;
                                        weeklySaturday = false;
                                        monthFrequency = 1;
                                        monthlyDay = 1;
                                        monthlyWeekdayOfMonth = "";
                                        monthlyMonthOptionRecurrence = "";
                                        monthFrequency2 = 1;
                                        yearlyType = "";
                                        yearlyMonth = "";
                                        yearFrequency = 1;
                                        yearlyDayDayOfWeek = "";
                                        yearlyOptionRecurrence = "";
                                        yearlyMonth2 = "";
                                        break;
                                    case "weekly":
                                        // bool.Parse ignores letter case, so the "TRUE" values
                                        // written by GetRecurrenceXML read back as true. Other
                                        // text throws and is reported as invalid XML.
                                        dailyDayFrequency = 1;
                                        recurrenceType = "weekly";
                                        weeklySunday = typeXML.Attribute("su") != null ? bool.Parse(typeXML.Attribute("su").Value.ToString()) : false;
                                        weeklyMonday = typeXML.Attribute("mo") != null ? bool.Parse(typeXML.Attribute("mo").Value.ToString()) : false;
                                        weeklyTuesday = typeXML.Attribute("tu") != null ? bool.Parse(typeXML.Attribute("tu").Value.ToString()) : false;
                                        weeklyWednesday = typeXML.Attribute("we") != null ? bool.Parse(typeXML.Attribute("we").Value.ToString()) : false;
                                        weeklyThursday = typeXML.Attribute("th") != null ? bool.Parse(typeXML.Attribute("th").Value.ToString()) : false;
                                        weeklyFriday = typeXML.Attribute("fr") != null ? bool.Parse(typeXML.Attribute("fr").Value.ToString()) : false;
                                        weeklySaturday = typeXML.Attribute("sa") != null ? bool.Parse(typeXML.Attribute("sa").Value.ToString()) : false;
                                        // A missing weekFrequency attribute gives 0, which is
                                        // written out as 0, not as the default 1.
                                        weeklyWeekFrequency = int.Parse(typeXML.Attribute("weekFrequency") != null ? typeXML.Attribute("weekFrequency").Value.ToString() : "0");
                                        monthFrequency = 1;
                                        monthlyDay = 1;
                                        monthlyWeekdayOfMonth = "";
                                        monthlyMonthOptionRecurrence = "";
                                        monthFrequency2 = 1;
                                        yearlyType = "";
                                        yearlyMonth = "";
                                        yearFrequency = 1;
                                        yearlyDayDayOfWeek = "";
                                        yearlyOptionRecurrence = "";
                                        yearlyMonth2 = "";
                                        break;
                                    case "monthly":
                                        dailyDayFrequency = 1;
                                        weeklySunday = false;
                                        weeklyMonday = false;
                                        weeklyTuesday = false;
                                        weeklyWednesday = false;
                                        weeklyThursday = false;
                                        weeklyFriday = false;
                                        weeklySaturday = false;
                                        weeklyWeekFrequency = 1;
                                        monthFrequency = 1;
                                        monthlyDay = 1;
                                        recurrenceType = "monthly";
                                        monthlyType = "monthly";
                                        // A missing monthFrequency attribute gives 0. The day
                                        // attribute on the next line has no fallback, so leaving
                                        // it out is reported as invalid XML.
                                        monthFrequency = typeXML.Attribute("monthFrequency") != null ? int.Parse(typeXML.Attribute("monthFrequency").Value.ToString()) : 0;
                                        monthlyDay = int.Parse(typeXML.Attribute("day").Value.ToString());
                                        monthlyWeekdayOfMonth = "";
                                        monthlyMonthOptionRecurrence = "";
                                        monthFrequency2 = 1;
                                        yearlyType = "";
                                        yearlyMonth = "";
                                        yearFrequency = 1;
                                        yearlyDayDayOfWeek = "";
                                        yearlyOptionRecurrence = "";
                                        yearlyMonth2 = "";
                                        break;
                                    case "monthlybyday":
                                        dailyDayFrequency = 1;
                                        weeklySunday = false;
                                        weeklyMonday = false;
                                        weeklyTuesday = false;
                                        weeklyWednesday = false;
                                        weeklyThursday = false;
                                        weeklyFriday = false;
                                        weeklySaturday = false;
                                        weeklyWeekFrequency = 1;
                                        monthFrequency = 1;
                                        monthlyDay = 1;
                                        monthlyType = "monthlyByDay";
                                        recurrenceType = "monthly";
                                        // monthFrequency is left at 1 here. The frequency of this
                                        // pattern is carried in monthFrequency2, matching the
                                        // fields that GetRecurrenceXML uses for monthlyByDay.
                                        monthlyWeekdayOfMonth = GetByDay(typeXML);
                                        // weekdayOfMonth and monthFrequency are both required. A
                                        // missing attribute makes .Value throw, and that is
                                        // reported as invalid XML.
                                        monthlyMonthOptionRecurrence = typeXML.Attribute("weekdayOfMonth").Value.ToString();
                                        monthFrequency2 = int.Parse(typeXML.Attribute("monthFrequency").Value.ToString());
                                        yearlyType = "";
                                        yearlyMonth = "";
                                        yearFrequency = 1;
                                        yearlyDayDayOfWeek = "";
                                        yearlyOptionRecurrence = "";
                                        yearlyMonth2 = "";
                                        break;
                                    case "yearly":
                                        dailyDayFrequency = 1;
                                        weeklySunday = false;
                                        weeklyMonday = false;
                                        weeklyTuesday = false;
                                        weeklyWednesday = false;
                                        weeklyThursday = false;
                                        weeklyFriday = false;
                                        weeklySaturday = false;
                                        weeklyWeekFrequency = 1;
                                        monthFrequency = 1;
                                        monthlyDay = 1;
                                        monthlyWeekdayOfMonth = "";
                                        monthlyMonthOptionRecurrence = "";
                                        monthFrequency2 = 1;
                                        recurrenceType = "yearly";
                                        yearlyType = "yearly";
                                        // The month attribute is converted by GetByValueByMonth
                                        // and the day attribute goes into yearlyOptionRecurrence.
                                        // yearFrequency is not assigned in this case, so it stays
                                        // int.MinValue and is reported as "1".
                                        yearlyMonth = GetByValueByMonth(typeXML.Attribute("month").Value.ToString());
                                        yearlyOptionRecurrence = typeXML.Attribute("day").Value.ToString();
                                        yearlyDayDayOfWeek = "";
                                        yearlyMonth2 = "";
                                        break;
                                    case "yearlybyday":
                                        dailyDayFrequency = 1;
                                        weeklySunday = false;
                                        weeklyMonday = false;
                                        weeklyTuesday = false;
                                        weeklyWednesday = false;
                                        weeklyThursday = false;
                                        weeklyFriday = false;
                                        weeklySaturday = false;
                                        weeklyWeekFrequency = 1;
                                        monthFrequency = 1;
                                        monthlyDay = 1;
                                        monthlyWeekdayOfMonth = "";
                                        monthlyMonthOptionRecurrence = "";
                                        monthFrequency2 = 1;
                                        // yearlyOptionRecurrence is cleared here and then
                                        // overwritten by the weekdayOfMonth attribute a few lines
                                        // below. yearFrequency stays unset and is reported as "1".
                                        yearlyMonth = "";
                                        yearlyOptionRecurrence = "";
                                        yearlyType = "yearlyByDay";
                                        recurrenceType = "yearly";
                                        yearlyDayDayOfWeek = GetByDay(typeXML);
                                        yearlyOptionRecurrence = typeXML.Attribute("weekdayOfMonth").Value.ToString();
                                        yearlyMonth2 = GetByValueByMonth(typeXML.Attribute("month").Value.ToString());
                                        break;
                                    default:
                                        // An unrecognized pattern element falls back to daily
                                        // every one day. It also presets repeatForever, although a
                                        // range element in the rule can still override that below.
                                        recurrenceType = "daily";
                                        dailyType = "EveryXDays";
                                        dailyDayFrequency = 1;
                                        weeklySunday = false;
                                        weeklyMonday = false;
                                        weeklyTuesday = false;
                                        weeklyWednesday = false;
                                        weeklyThursday = false;
                                        weeklyFriday = false;
                                        weeklySaturday = false;
                                        weeklyWeekFrequency = 1;
                                        monthFrequency = 1;
                                        monthlyDay = 1;
                                        monthlyWeekdayOfMonth = "";
                                        monthlyMonthOptionRecurrence = "";
                                        monthFrequency2 = 1;
                                        yearlyType = "";
                                        yearlyMonth = "";
                                        yearFrequency = 1;
                                        yearlyDayDayOfWeek = "";
                                        yearlyOptionRecurrence = "";
                                        yearlyMonth2 = "";
                                        dateRangeType = "repeatForever";
                                        break;
                                }

                                // The three range checks run in order, and a later match
                                // overwrites dateRangeType. For example, a rule that contains both
                                // repeatInstances and windowEnd is reported as windowEnd.
                                if (xml.Element("rule").Element("repeatForever") != null)
                                {
                                    dateRangeType = "repeatForever";
                                }
                                if (xml.Element("rule").Element("repeatInstances") != null)
                                {
                                    dateRangeType = "repeatInstances";
                                    // A non-numeric instance count throws and is reported as
                                    // invalid XML.
                                    dateRangeEndAfterInstances = int.Parse(xml.Element("rule").Element("repeatInstances").Value.ToString());
                                }
                                if (xml.Element("rule").Element("windowEnd") != null)
                                {
                                    dateRangeType = "windowEnd";
                                    // DateTime.Parse converts a value that ends in "Z" to local
                                    // time. The UTC end date written by GetRecurrenceXML therefore
                                    // comes back as local time.
                                    dateRangeEndDate = DateTime.Parse(xml.Element("rule").Element("windowEnd").Value.ToString());
                                }
                            }
                        }
                        else
                        {
                            // Recurrence is on but no XML is present, so a default pattern is
                            // returned: daily, every one day, repeating forever.
                            recurrenceType = "daily";
                            dailyType = "EveryXDays";
                            dailyDayFrequency = 1;
                            weeklySunday = false;
                            weeklyMonday = false;
                            weeklyTuesday = false;
                            weeklyWednesday = false;
                            weeklyThursday = false;
                            weeklyFriday = false;
                            weeklySaturday = false;
                            weeklyWeekFrequency = 1;
                            monthFrequency = 1;
                            monthlyDay = 1;
                            monthlyWeekdayOfMonth = "";
                            monthlyMonthOptionRecurrence = "";
                            monthFrequency2 = 1;
                            yearlyType = "";
                            yearlyMonth = "";
                            yearFrequency = 1;
                            yearlyDayDayOfWeek = "";
                            yearlyOptionRecurrence = "";
                            yearlyMonth2 = "";
                            dateRangeType = "repeatForever";
                        }
                    }
                }
                catch
                {
                    // The resource message replaces the original exception, so the underlying
                    // cause is not passed to the caller.
                    throw new Exception(Resources.error_InvalidRecurrenceXml);
                }

                resultRow = _resultTable.NewRow();
                resultRow["Recurrence"] = recurrence;
                resultRow["RecurrenceType"] = recurrenceType;
                resultRow["DailyType"] = dailyType;
                // The integers are written as strings, and the DataRow converts them to the column
                // type. For example, an unset dailyDayFrequency of int.MinValue is stored as 1.
                resultRow["DailyDayFrequency"] = dailyDayFrequency.Equals(int.MinValue) ? "1" : dailyDayFrequency.ToString();
                resultRow["WeeklyWeekFrequency"] = weeklyWeekFrequency.Equals(int.MinValue) ? "1" : weeklyWeekFrequency.ToString();
                // bool.ToString produces "True" or "False", which the DataRow converts back to
                // bool for these typed columns.
                resultRow["WeeklySunday"] = weeklySunday.ToString();
                resultRow["WeeklyMonday"] = weeklyMonday.ToString();
                resultRow["WeeklyTuesday"] = weeklyTuesday.ToString();
                resultRow["WeeklyWednesday"] = weeklyWednesday.ToString();
                resultRow["WeeklyThursday"] = weeklyThursday.ToString();
                resultRow["WeeklyFriday"] = weeklyFriday.ToString();
                resultRow["WeeklySaturday"] = weeklySaturday.ToString();
                resultRow["MonthlyType"] = monthlyType;
                resultRow["MonthlyDay"] = monthlyDay.Equals(int.MinValue) ? "1" : monthlyDay.ToString();
                // monthFrequency is not checked for the marker because it starts at 1 and is only
                // ever set from the XML.
                resultRow["MonthFrequency"] = monthFrequency.ToString();
                resultRow["MonthlyWeekdayOfMonth"] = monthlyWeekdayOfMonth;
                resultRow["MonthlyMonthOptionRecurrence"] = monthlyMonthOptionRecurrence;
                resultRow["MonthFrequency2"] = monthFrequency2.Equals(int.MinValue) ? "1" : monthFrequency2.ToString();
                resultRow["YearlyType"] = yearlyType;
                resultRow["YearlyMonth"] = yearlyMonth;
                resultRow["YearFrequency"] = yearFrequency.Equals(int.MinValue) ? "1" : yearFrequency.ToString();
                resultRow["YearlyDayDayOfWeek"] = yearlyDayDayOfWeek;
                resultRow["YearlyOptionRecurrence"] = yearlyOptionRecurrence;
                resultRow["YearlyMonth2"] = yearlyMonth2;
                // The start date keeps its initial MinValue in this method, and a MinValue date
                // leaves the column DBNull instead of storing MinValue.
                if (!dateRangeStartDate.Equals(DateTime.MinValue)) resultRow["DateRangeStartDate"] = dateRangeStartDate;
                resultRow["DateRangeType"] = dateRangeType;
                // An instance count that was never read from the XML is reported as 10, the same
                // default that GetRecurrenceXML uses for a null DateRangeEndAfterInstances.
                resultRow["DateRangeEndAfterInstances"] = dateRangeEndAfterInstances.Equals(int.MinValue) ? "10" : dateRangeEndAfterInstances.ToString();
                // The end date is stored only when a windowEnd element was parsed. Otherwise the
                // column stays DBNull.
                if (!dateRangeEndDate.Equals(DateTime.MinValue)) resultRow["DateRangeEndDate"] = dateRangeEndDate;

                _resultTable.Rows.Add(resultRow);

                return _resultTable;
            }
            finally
            {
                // Clearing the locals happens after the return value is captured, so the caller
                // still receives the filled table.
                _resultTable = null;
                resultRow = null;
            }
        }
    }
}
