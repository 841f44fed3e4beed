/*
 * Answers an AJAX chart request with a JSON array of per-period workflow duration and
 * instance-count data, filtered by the posted form. ProcessData queries a SmartObject reporting
 * view and groups its rows either by period alone (combined) or by process, version and period. It
 * reduces each group to an average duration and a total count, and pre-creates an empty
 * SeriesObject in SeriesDates for every period of the range. ProcessRequest then attaches a
 * TimeItem per reduced row to its period's series and walks the range in date order, appending
 * each series' JSON. ProcessData must run first, since it also fills WFs, NoRecords and minDate.
 */
using SourceCode.Forms.Controls.Web.ControlPack.Reporting.Date_Range;
using SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.SmartObjects.Client;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.Text;
using System.Web;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.Handlers.Charts
{
    /// <summary>
    /// HTTP handler for the chart's AJAX calls. All of its working state lives in instance fields
    /// that are filled during one ProcessRequest call, so those fields only mean something within a
    /// single request.
    /// </summary>
    [ClientAjaxHandler("WorkflowTimeHandle.sdk")]
    class WorkflowTimeHandler : IHttpHandler
    {
        /// <summary>
        /// Maps a period key to its SeriesObject. The key formats must agree across
        /// CreateJSONObjects and both loops of ProcessRequest. Day is DayOfYear followed by Year,
        /// so day 45 of 2023 gives "452023". Hour is Hour_DayOfYear_Year, as in "9_45_2023". Week
        /// is Week followed by Year, month is Month followed by Year, quarter is the quarter number
        /// followed by Year, and year is Year alone.
        /// </summary>
        Hashtable SeriesDates;
        /// <summary>
        /// Filled only by the per-process branch of ProcessData. Each key is the full process name
        /// with its version in parentheses, and each value is a random int from Random.Next.
        /// getWFItems and getWFNames flatten it into the ';' lists written into placeholder
        /// objects.
        /// </summary>
        Hashtable WFs;
        /// <summary>
        /// Day count of the range. The week count sent to the client is derived from it as numDays
        /// / 7, with a floor of 1.
        /// </summary>
        private int numDays;
        /// <summary>
        /// Read from the current culture on each request. It drives week numbering in both walks,
        /// in CreateJSONObjects and in GetNextWeek, so all of them split weeks on the same day.
        /// </summary>
        private DayOfWeek FirstDayofWeek;
        /// <summary>
        /// ProcessData sets this to true when the query returned no rows, and ProcessRequest then
        /// answers with a single NoRecords object instead of series data. If ProcessData fails
        /// inside its try block, the flag keeps the value it already had.
        /// </summary>
        public bool NoRecords;

        /// <summary>
        /// Returning false means the handler instance is not reused across requests. That matters
        /// because SeriesDates, WFs and the other fields hold per-request data.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }

        /// <summary>
        /// Reads the posted form, builds the series through ProcessData and the row loop, then
        /// walks the date range in order and writes one JSON array. The order of steps matters:
        /// ProcessData must fill SeriesDates, WFs, NoRecords and minDate before any JSON is built.
        /// </summary>
        public void ProcessRequest(HttpContext context)
        {
            // One Random instance serves both the uniqueKey values in day placeholders and every
            // TimeItemsToJSON call.
            Random r = new Random();
            // All filter values come from the posted form fields, not from the query string.
            NameValueCollection request = context.Request.Form;
            string FullProcName = request["Process"];
            string RangeToken = request["RangeToken"];
            bool runningnow = false;
            string startedonly = request["startedonly"];
            // DateRange is built from RangeToken. Its StartDate, EndDate and DateRangeToken drive
            // both the query range and the period walk below.
            DateRange dateRangeObject = new DateRange(RangeToken);

            string CurrentSelection = request["CurrentSelection"];
            bool ShowCompleted;
            // TryParse leaves ShowCompleted false when the field is missing or not a boolean. By
            // contrast, combined, fullspread and fullclock below use bool.Parse and throw a
            // FormatException on such input.
            bool.TryParse(request["ShowComplete"], out ShowCompleted);
            string selectEffect = request["SelectEffect"];
            string Users = request["Users"];
            string Status = request["Status"];
            string groupBy = request["DateGroup"];
            bool combined = bool.Parse(request["combined"]);
            bool fullspread = bool.Parse(request["fullspread"]);
            bool fullclock = bool.Parse(request["fullclock"]);
            SeriesDates = new Hashtable();
            string charttype = request["charttype"];
            // A version number of "-1" leaves out the version filter in ProcessData's query. The
            // value is also handed to every SeriesObject that gets created.
            string versionnumber = request["versionnumber"];
            WFs = new Hashtable();

            numDays = 0;

            // The culture's first day of the week is read before ProcessData runs, because
            // CreateJSONObjects and GetNextWeek use this field while the series are being created.
            FirstDayofWeek = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;

            // Normalises the participation filter into the Participation query value. "all"
            // becomes an empty string. "started" or "true", in any case, becomes "Started" with
            // runningnow set to true. Any other value becomes "Participated" with runningnow
            // false. The empty value is what later lets buildStringUsersSingle send "scnull" for
            // an unrestricted user list.
            if (startedonly == "all")
                startedonly = string.Empty;
            else
            {
                startedonly = startedonly.ToLowerInvariant();
                if (startedonly == "started" || startedonly == "true")
                {
                    startedonly = "Started";
                    runningnow = true;
                }
                else
                {
                    startedonly = "Participated";
                    runningnow = false;
                }
            }

            DataTable ret = null;

            // override properties for pie chart
            if (charttype == "pie")
            {
                // A pie chart always gets one combined series per period and never gets
                // placeholder slots for empty periods, whatever the form asked for.
                combined = true;
                fullspread = false;
            }

            // Maps this_month, this_week, this_quarter and this_year to Month, Week, quarter and
            // Year, and passes other values through unchanged. The mixed case is lowered later by
            // the switches in ProcessData and in both loops.
            groupBy = GroupByTransformer(groupBy);

            // This is only a starting value. When the range token is "all", ProcessData lowers it
            // through the ref parameter to the earliest period found in the data, and the JSON
            // walk below then starts there.
            var minDate = DateTime.Now;

            // Note how the arguments map: runningnow goes to the bool parameter named startedonly,
            // and the startedonly string goes to participateAll. Besides returning the reduced
            // table, this call fills SeriesDates with empty series for the whole range and sets
            // NoRecords.
            ret = ProcessData(
                FullProcName,
                dateRangeObject.StartDate,
                dateRangeObject.EndDate,
                ShowCompleted,
                Users,
                Status,
                groupBy,
                runningnow,
                combined,
                startedonly,
                fullclock,
                dateRangeObject,
                ref minDate, versionnumber);

            // An empty result short-circuits the request: the client gets exactly
            // [{"NoRecords":"True"}] and no series are built.
            if (NoRecords)
            {
                context.Response.Write("[{\"NoRecords\":\"True\"}]");
                return;
            }

            // weeks in range
            int numWeeks = numDays / 7;
            // Integer division truncates, so fewer than seven days gives 0, which is then raised
            // to 1, while 20 days gives 2.
            if (numWeeks == 0)
                numWeeks = 1;

            // Works on a copy of the reduced table. When ProcessData returned null, the table
            // stays empty and both loops below do nothing.
            DataTable edited = new DataTable();
            if (ret != null)
                edited = ret.Copy();

            StringBuilder localJSON = new StringBuilder();
            StringBuilder usersJSON = new StringBuilder();
            StringBuilder buff = new StringBuilder();
            localJSON.Append("[");
            // Always false here; every TimeItem receives it as the lowercase string "false".
            bool localizedTime = false;
            double maxDuration = 0;
            int maxInstanced = 0;

            // work out max duration of instances and max count
            foreach (DataRow dr in edited.Rows)
            {
                // Columns 3 and 2 are InstanceCount and Duration, by position in CreateDurationDT,
                // so reordering those columns changes these maxima. Both values are read as text
                // and parsed, because the table's columns hold strings.
                if (double.Parse(dr[3].ToString()) > maxInstanced)
                    maxInstanced = int.Parse(dr[3].ToString());
                if (double.Parse(dr[2].ToString()) > maxDuration)
                    maxDuration = double.Parse(dr[2].ToString());
            }

            // Each reduced row becomes one TimeItem attached to the series of its period, keyed
            // the same way CreateJSONObjects keyed the empty series.
            foreach (DataRow dr in edited.Rows)
            {
                buff = new StringBuilder();
                // maxInstanced is an int, so rMarginI uses integer division: a maximum of 120
                // gives 2, and a maximum of 49 gives 0. rMinimi is the row's instance count,
                // raised to that floor when it is smaller. With a maximum of 120, a row with 1
                // instance gets 2.
                var rMarginD = maxDuration / 50;
                double rMarginI = maxInstanced / 50;
                var rMinimi = rMarginI;
                if (double.Parse(dr["InstanceCount"].ToString()) > rMarginI)
                    rMinimi = double.Parse(dr["InstanceCount"].ToString());
                if (double.Parse(dr["Duration"].ToString()) > rMarginD)
                {
                    var rMinimd = double.Parse(dr["Duration"].ToString());
                }

                // Duration is in whole seconds, and int.Parse throws on a fractional value;
                // nothing in this method catches that. For example, 93784 seconds formats as
                // "01:02:03:04", meaning days, hours, minutes and seconds.
                var t = TimeSpan.FromSeconds(int.Parse(dr["Duration"].ToString()));
                var formDuration = string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}",
                            t.Days,
                            t.Hours,
                            t.Minutes,
                            t.Seconds);
                string formattedInstance = dr["InstanceCount"].ToString();
                // Builds the period label for each grouping. Day rows show the weekday name with
                // the year, week rows show "Week n(year)", quarters show "Qn (year)", hours go
                // through FormatHour, and months use the culture's month name. Any other value
                // indexes the row by the groupBy text itself.
                string tempGroupBy = string.Empty;
                if (groupBy.ToLower() == "today")
                    tempGroupBy = dr["Day"]
                        + "(" + dr["Year"] + ")";
                else if (groupBy.ToLower() == "week")
                    tempGroupBy = "Week " + dr["Week"] + "(" + dr["Year"] + ")";
                else if (groupBy.ToLower() == "quarter")
                    tempGroupBy = "Q" + dr["Quarter"] + " (" + dr["Year"] + ")";
                else if (groupBy.ToLower() == "hour")
                    tempGroupBy = FormatHour(int.Parse(dr["Hour"].ToString()), fullclock);
                else if (groupBy.ToLower() == "month")
                    tempGroupBy = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(int.Parse(dr["Month"].ToString()));
                else
                    tempGroupBy = dr[groupBy].ToString();

                // Lowers the grouping name to the forms that the branches below test, with "today"
                // becoming "day". After the first row the value is already lowered and passes
                // through unchanged.
                switch (groupBy)
                {
                    case "Week":
                        groupBy = "week";
                        break;
                    case "Month":
                        groupBy = "month";
                        break;
                    case "Year":
                        groupBy = "year";
                        break;
                    case "today":
                        groupBy = "day";
                        break;
                    case "hour":
                        groupBy = "hour";
                        break;
                    case "quarter":
                        groupBy = "quarter";
                        break;
                }

                // Any exception while keying or parsing this row, for example a non-numeric Week,
                // drops the row silently and the loop moves on to the next one.
                try
                {
                    // Each branch finds or creates the series for the row's period and appends one
                    // TimeItem. A series already created by CreateJSONObjects is reused, and a key
                    // that is missing gets a new SeriesObject. Multiplying Duration by 1000 turns
                    // seconds into milliseconds.
                    if (groupBy == "day")
                    {
                        // The day key is DayOfYear followed by Year, the same text
                        // CreateJSONObjects and the day walk below build from a date.
                        if (!SeriesDates.ContainsKey(dr["DayYear"].ToString() + dr["Year"].ToString()))
                            SeriesDates.Add(dr["DayYear"].ToString() + dr["Year"].ToString(), new SeriesObject(0, "day", 0, 0, "month", fullclock, versionnumber));
                        ((SeriesObject)SeriesDates[dr["DayYear"].ToString() + dr["Year"].ToString()]).addItem(
                            new TimeItem(dr["ProcessSetName"].ToString(),
                                dr["ProcessSetFullName"].ToString(),
                                double.Parse(dr["Duration"].ToString()) * 1000,
                                rMinimi,
                                localizedTime.ToString().ToLower(),
                                formDuration,
                                tempGroupBy,
                                formattedInstance,
                                maxInstanced,
                                maxDuration,
                                dr["Day"].ToString(),
                                dr["Hour"].ToString(),
                                int.Parse(dr["Week"].ToString()),
                                dr["Month"].ToString(),
                                int.Parse(dr["Quarter"].ToString()),
                                int.Parse(dr["Year"].ToString()),
                                dr["ProcessVersion"].ToString()
                        ));
                    }
                    else if (groupBy == "hour")
                    {
                        // The hour key separates its parts with underscores, so hour 9 of day 45
                        // in 2023 becomes "9_45_2023", which matches the key CreateJSONObjects
                        // adds for that hour.
                        if (!SeriesDates.ContainsKey(dr["Hour"].ToString() + "_" + dr["DayYear"].ToString() + "_" + dr["Year"].ToString()))
                            SeriesDates.Add(dr["Hour"].ToString() + "_" + dr["DayYear"].ToString() + "_" + dr["Year"].ToString(), new SeriesObject(0, "day", 0, 0, "month", fullclock, versionnumber));
                        ((SeriesObject)SeriesDates[dr["Hour"].ToString() + "_" + dr["DayYear"].ToString() + "_" + dr["Year"].ToString()]).addItem(
                            new TimeItem(dr["ProcessSetName"].ToString(),
                                dr["ProcessSetFullName"].ToString(),
                                double.Parse(dr["Duration"].ToString()) * 1000,
                                rMinimi,
                                localizedTime.ToString().ToLower(),
                                formDuration,
                                tempGroupBy,
                                formattedInstance,
                                maxInstanced,
                                maxDuration,
                                dr["Day"].ToString(),
                                dr["Hour"].ToString(),
                                int.Parse(dr["Week"].ToString()),
                                dr["Month"].ToString(),
                                int.Parse(dr["Quarter"].ToString()),
                                int.Parse(dr["Year"].ToString()),
                                dr["ProcessVersion"].ToString()
                        ));
                    }
                    else if (groupBy == "week")
                    {
                        // Week keys use the Week column from the query. That column has to equal
                        // the calendar week number CreateJSONObjects computed for the key to reach
                        // an existing series.
                        if (!SeriesDates.ContainsKey(dr["Week"].ToString() + dr["Year"].ToString()))
                            SeriesDates.Add(dr["Week"].ToString() + dr["Year"].ToString(), new SeriesObject(0, "day", 0, 0, "month", fullclock, versionnumber));
                        ((SeriesObject)SeriesDates[dr["Week"].ToString() + dr["Year"].ToString()]).addItem(
                            new TimeItem(dr["ProcessSetName"].ToString(),
                                dr["ProcessSetFullName"].ToString(),
                                double.Parse(dr["Duration"].ToString()) * 1000,
                                rMinimi,
                                localizedTime.ToString().ToLower(),
                                formDuration,
                                tempGroupBy,
                                formattedInstance,
                                maxInstanced,
                                maxDuration,
                                dr["Day"].ToString(),
                                dr["Hour"].ToString(),
                                int.Parse(dr["Week"].ToString()),
                                dr["Month"].ToString(),
                                int.Parse(dr["Quarter"].ToString()),
                                int.Parse(dr["Year"].ToString()),
                                dr["ProcessVersion"].ToString()
                        ));
                    }
                    else if (groupBy == "month")
                    {
                        // Month keys join Month and Year without a separator, so March 2023
                        // becomes "32023".
                        if (!SeriesDates.ContainsKey(dr["Month"].ToString() + dr["Year"].ToString()))
                            SeriesDates.Add(dr["Month"].ToString() + dr["Year"].ToString(), new SeriesObject(0, "day", 0, 0, "month", fullclock, versionnumber));
                        ((SeriesObject)SeriesDates[dr["Month"].ToString() + dr["Year"].ToString()]).addItem(
                            new TimeItem(dr["ProcessSetName"].ToString(),
                                dr["ProcessSetFullName"].ToString(),
                                double.Parse(dr["Duration"].ToString()) * 1000,
                                rMinimi,
                                localizedTime.ToString().ToLower(),
                                formDuration,
                                tempGroupBy,
                                formattedInstance,
                                maxInstanced,
                                maxDuration,
                                dr["Day"].ToString(),
                                dr["Hour"].ToString(),
                                int.Parse(dr["Week"].ToString()),
                                dr["Month"].ToString(),
                                int.Parse(dr["Quarter"].ToString()),
                                int.Parse(dr["Year"].ToString()),
                                dr["ProcessVersion"].ToString()
                        ));
                    }
                    else if (groupBy == "quarter")
                    {
                        if (!SeriesDates.ContainsKey(dr["Quarter"].ToString() + dr["Year"].ToString()))
                            SeriesDates.Add(dr["Quarter"].ToString() + dr["Year"].ToString(), new SeriesObject(0, "day", 0, 0, "month", fullclock, versionnumber));
                        ((SeriesObject)SeriesDates[dr["Quarter"].ToString() + dr["Year"].ToString()]).addItem(
                            new TimeItem(dr["ProcessSetName"].ToString(),
                                dr["ProcessSetFullName"].ToString(),
                                double.Parse(dr["Duration"].ToString()) * 1000,
                                rMinimi,
                                localizedTime.ToString().ToLower(),
                                formDuration,
                                tempGroupBy,
                                formattedInstance,
                                maxInstanced,
                                maxDuration,
                                dr["Day"].ToString(),
                                dr["Hour"].ToString(),
                                int.Parse(dr["Week"].ToString()),
                                dr["Month"].ToString(),
                                int.Parse(dr["Quarter"].ToString()),
                                int.Parse(dr["Year"].ToString()),
                                dr["ProcessVersion"].ToString()
                        ));
                    }
                    else if (groupBy == "year")
                    {
                        // Year grouping keys on the year text alone.
                        if (!SeriesDates.ContainsKey(dr["Year"].ToString()))
                            SeriesDates.Add(dr["Year"].ToString(), new SeriesObject(0, "day", 0, 0, "month", fullclock, versionnumber));
                        ((SeriesObject)SeriesDates[dr["Year"].ToString()]).addItem(
                            new TimeItem(dr["ProcessSetName"].ToString(),
                                dr["ProcessSetFullName"].ToString(),
                                double.Parse(dr["Duration"].ToString()) * 1000,
                                rMinimi,
                                localizedTime.ToString().ToLower(),
                                formDuration,
                                tempGroupBy,
                                formattedInstance,
                                maxInstanced,
                                maxDuration,
                                dr["Day"].ToString(),
                                dr["Hour"].ToString(),
                                int.Parse(dr["Week"].ToString()),
                                dr["Month"].ToString(),
                                int.Parse(dr["Quarter"].ToString()),
                                int.Parse(dr["Year"].ToString()),
                                dr["ProcessVersion"].ToString()
                        ));
                    }
                }
                catch { }
            }

            // The second pass walks from the range start to its end one period at a time. Because
            // the walk drives the order, the output is in date order even though SeriesDates is a
            // Hashtable with no useful enumeration order. For an "all" range the end is now.
            DateTime startDate = dateRangeObject.StartDate;
            DateTime finishDate = dateRangeObject.EndDate;

            if (dateRangeObject.DateRangeToken.ToLower() == "all")
                finishDate = DateTime.Now;

            usersJSON.Append("[");
            // With an "all" range the walk starts at the earliest period ProcessData found, not at
            // the token's own start date.
            if (RangeToken.ToLower() == "all")
                startDate = minDate;

            // The loop walks the periods up to finishDate.
            while (startDate <= finishDate)
            {
                // Maps mixed-case grouping names to the forms the branches below test. A value
                // that matches no branch ends the walk through the final else.
                switch (groupBy)
                {
                    case "Week":
                        groupBy = "week";
                        break;
                    case "Month":
                        groupBy = "month";
                        break;
                    case "year":
                        groupBy = "year";
                        break;
                    case "today":
                        groupBy = "day";
                        break;
                    case "hour":
                        groupBy = "hour";
                        break;
                    case "quarter":
                        groupBy = "quarter";
                        break;
                }

                try
                {
                    // Day slots run from startDate to the following day. A slot is written only
                    // when SeriesDates holds its key.
                    if (groupBy == "day")
                    {
                        DateTime tempend;
                        tempend = startDate.AddDays(1);
                        if (SeriesDates.ContainsKey(startDate.DayOfYear.ToString() + startDate.Year.ToString()))
                        {
                            if (((SeriesObject)SeriesDates[startDate.DayOfYear.ToString() + startDate.Year.ToString()]).TimeItems.Count == 0)
                            {
                                // A period with no data is emitted only when fullspread is set. It
                                // gets 0.1 placeholders so the chart draws a near-zero point.
                                // Otherwise the slot is skipped.
                                if (fullspread)
                                {
                                    ((SeriesObject)SeriesDates[startDate.DayOfYear.ToString() + startDate.Year.ToString()]).json = "{" +
                                        string.Format("\"Days\":{0}, \"Weeks\":{1}, \"Duration\":0.1,\"InstanceCount\":0.1,\"FormattedInstances\":0,\"FormattedDuration\":\"00:00:00:00\", \"DayWeek\":\"{2}\",\"MaxInstanceCount\":{4},\"MaxDuration\":{5},\"uniqueKey\":\"{7}\",\"WFItems\":\"{3}\", \"Hour\":\"{6}\",\"WFNames\":\"{8}\",\"Date\":\"{9}\",\"Range\":\"{9}\"", numDays, numWeeks, startDate.DayOfWeek, getWFItems(), maxInstanced, maxDuration, startDate.Hour, "uk" + r.Next(), getWFNames(), startDate.ToShortDateString(), startDate.ToShortDateString() + "|" + tempend.ToShortDateString()) + "}";
                                    // TimeItemsToJSON is called on the same series with the slot's
                                    // start and end, and the series' json field is appended
                                    // afterwards. The trailing comma is trimmed once the walk
                                    // ends.
                                    var s = ((SeriesObject)SeriesDates[startDate.DayOfYear.ToString() + startDate.Year.ToString()]);
                                    s.TimeItemsToJSON(WFs, combined, r, startDate, tempend);
                                    usersJSON.Append(s.json);
                                    usersJSON.Append(",");
                                }
                            }
                            else
                            {
                                // A day that has data goes straight to TimeItemsToJSON; fullspread
                                // only affects empty days.
                                var s = ((SeriesObject)SeriesDates[startDate.DayOfYear.ToString() + startDate.Year.ToString()]);
                                s.TimeItemsToJSON(WFs, combined, r, startDate, tempend);
                                usersJSON.Append(s.json);
                                usersJSON.Append(",");
                            }
                        }
                        startDate = startDate.AddDays(1);
                    }
                    else if (groupBy == "hour")
                    {
                        DateTime tempend;
                        // Hour slots advance one hour at a time. The hour placeholder has no
                        // uniqueKey and shows the hour through FormatHour, so hour 13 reads "01:00
                        // PM" unless fullclock is set.
                        tempend = startDate.AddHours(1);
                        if (SeriesDates.ContainsKey(startDate.Hour.ToString() + "_" + startDate.DayOfYear.ToString() + "_" + startDate.Year.ToString()))
                        {
                            if (((SeriesObject)SeriesDates[startDate.Hour.ToString() + "_" + startDate.DayOfYear.ToString() + "_" + startDate.Year.ToString()]).TimeItems.Count == 0)
                            {
                                if (fullspread)
                                {
                                    ((SeriesObject)SeriesDates[startDate.Hour.ToString() + "_" + startDate.DayOfYear.ToString() + "_" + startDate.Year.ToString()]).json = "{" +
                                        string.Format("\"Days\":{0}, \"Weeks\":{1}, \"Duration\":0.1,\"InstanceCount\":0.1,\"FormattedInstances\":0,\"FormattedDuration\":\"00:00:00:00\", \"DayWeek\":\"{2}\",\"MaxInstanceCount\":{4},\"MaxDuration\":{5},\"WFItems\":\"{3}\", \"Hour\":\"{6}\",\"WFNames\":\"{7}\",\"Date\":\"{8}\",\"Range\":\"{9}\"", numDays, numWeeks, startDate.DayOfWeek, getWFItems(), maxInstanced, maxDuration, FormatHour(startDate.Hour, fullclock), getWFNames(), startDate.ToShortDateString(), startDate.ToShortDateString() + "|" + tempend.ToShortDateString()) + "}";
                                    SeriesObject json;
                                    json = ((SeriesObject)SeriesDates[startDate.Hour.ToString() + "_" + startDate.DayOfYear.ToString() + "_" + startDate.Year.ToString()]);
                                    json.TimeItemsToJSON(WFs, combined, r, startDate, tempend);
                                    usersJSON.Append(json.json);
                                    usersJSON.Append(",");
                                }
                            }
                            else
                            {
                                SeriesObject json;
                                json = ((SeriesObject)SeriesDates[startDate.Hour.ToString() + "_" + startDate.DayOfYear.ToString() + "_" + startDate.Year.ToString()]);
                                json.TimeItemsToJSON(WFs, combined, r, startDate, tempend);
                                usersJSON.Append(json.json);
                                usersJSON.Append(",");
                            }
                        }
                        startDate = startDate.AddHours(1);
                    }
                    else if (groupBy == "week")
                    {
                        int week;
                        GregorianCalendar gcal;
                        // Week numbers come from a localized Gregorian calendar with the FirstDay
                        // rule. Week 1 is therefore the week containing 1 January, and weeks split
                        // on the culture's first day.
                        gcal = new GregorianCalendar(GregorianCalendarTypes.Localized);
                        week = gcal.GetWeekOfYear(startDate, CalendarWeekRule.FirstDay, FirstDayofWeek);
                        // The start of the next week serves as the end of the placeholder's Range
                        // text and, in one case below, as the end handed to TimeItemsToJSON.
                        DateTime enddate = GetNextWeek(startDate, week);
                        if (SeriesDates.ContainsKey(week.ToString() + startDate.Year.ToString()))
                        {
                            DayOfWeek firstdayofthis = FirstDayofWeek;
                            DateTime startofthis = DateTime.Now;
                            DateTime endofthis = DateTime.Now;

                            int diffsetup;
                            // Works out the first and last date of this week for TimeItemsToJSON.
                            // With Sunday as the first day and startDate a Wednesday, diffsetup is
                            // -3, which gives the Sunday before and the Saturday after. When the
                            // difference is exactly 1, the span instead runs from six days before
                            // startDate to the next week start from GetNextWeek.
                            if ((int)firstdayofthis - (int)startDate.DayOfWeek != 1)
                            {
                                diffsetup = (int)firstdayofthis - (int)startDate.DayOfWeek;
                                DateTime beginning = startDate.AddDays(diffsetup);
                                DateTime end = beginning.AddDays(6);
                                startofthis = beginning;
                                endofthis = end;
                            }
                            else
                            {
                                startofthis = startDate.AddDays(-6);
                                endofthis = enddate;
                            }
                            if (((SeriesObject)SeriesDates[week.ToString() + startDate.Year.ToString()]).TimeItems.Count == 0)
                            {
                                if (fullspread)
                                {
                                    ((SeriesObject)SeriesDates[week.ToString() + startDate.Year.ToString()]).json = "{" +
                                        string.Format("\"Days\":{0}, \"Weeks\":{1}, \"Duration\":0.1,\"InstanceCount\":0.1,\"FormattedInstances\":0,\"FormattedDuration\":\"00:00:00:00\", \"DayWeek\":\"{2}\",\"MaxInstanceCount\":{4},\"MaxDuration\":{5},\"WFItems\":\"{3}\", \"Week\":\"{6}\", \"WFNames\":\"{7}\",\"Date\":\"{8}\",\"Range\":\"{9}\"", numDays, numWeeks, startDate.DayOfWeek, getWFItems(), maxInstanced, maxDuration, week, getWFNames(), startDate.ToShortDateString(), startDate.ToShortDateString() + "|" + enddate.ToShortDateString()) + "}";
                                    // The placeholder's Range text runs from startDate to the next
                                    // week start, while TimeItemsToJSON gets the computed
                                    // startofthis and endofthis.
                                    var w = ((SeriesObject)SeriesDates[week.ToString() + startDate.Year.ToString()]);
                                    w.TimeItemsToJSON(WFs, combined, r, startofthis, endofthis);
                                    usersJSON.Append(w.json);
                                    usersJSON.Append(",");
                                }
                            }
                            else
                            {
                                var w = ((SeriesObject)SeriesDates[week.ToString() + startDate.Year.ToString()]);
                                w.TimeItemsToJSON(WFs, combined, r, startofthis, endofthis);
                                usersJSON.Append(w.json);
                                usersJSON.Append(",");
                            }
                        }
                        // setup handler for next run - find start of next week
                        startDate = GetNextWeek(startDate, week);
                    }
                    else if (groupBy == "month")
                    {
                        DateTime tempend;
                        // tempend is the last day of startDate's month, such as 28 February in a
                        // non-leap year. Month names in the placeholders come from the current
                        // culture.
                        tempend = new DateTime(startDate.Year, startDate.Month, DateTime.DaysInMonth(startDate.Year, startDate.Month));
                        if (SeriesDates.ContainsKey(startDate.Month.ToString() + startDate.Year.ToString()))
                        {
                            if (((SeriesObject)SeriesDates[startDate.Month.ToString() + startDate.Year.ToString()]).TimeItems.Count == 0)
                            {
                                if (fullspread)
                                {
                                    ((SeriesObject)SeriesDates[startDate.Month.ToString() + startDate.Year.ToString()]).json = "{" +
                                        string.Format("\"Days\":{0}, \"Weeks\":{1},\"Duration\":0.1,\"InstanceCount\":0.1,\"FormattedInstances\":0,\"FormattedDuration\":\"00:00:00:00\", \"DayWeek\":\"{2}\",\"MaxInstanceCount\":{4},\"MaxDuration\":{5},\"WFItems\":\"{3}\", \"Month\":\"{6}\", \"WFNames\":\"{7}\",\"Date\":\"{8}\",\"Range\":\"{9}\"", numDays, numWeeks, startDate.DayOfWeek, getWFItems(), maxInstanced, maxDuration, System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(startDate.Month), getWFNames(), startDate.ToShortDateString(), startDate.ToShortDateString() + "|" + tempend.ToShortDateString()) + "}";
                                    var x = ((SeriesObject)SeriesDates[startDate.Month.ToString() + startDate.Year.ToString()]);
                                    x.TimeItemsToJSON(WFs, combined, r, startDate, tempend);
                                    usersJSON.Append(x.json);
                                    usersJSON.Append(",");
                                }
                            }
                            else
                            {
                                var x = ((SeriesObject)SeriesDates[startDate.Month.ToString() + startDate.Year.ToString()]);
                                x.TimeItemsToJSON(WFs, combined, r, startDate, tempend);
                                usersJSON.Append(x.json);
                                usersJSON.Append(",");
                            }
                        }
                        // Moving to the first of the month before adding one keeps the walk on
                        // month boundaries. A start of 31 January steps to 1 February and then 1
                        // March, without skipping a month.
                        var tempstart = new DateTime(startDate.Year, startDate.Month, 1);
                        startDate = tempstart.AddMonths(1);

                    }
                    else if (groupBy == "quarter")
                    {
                        // The key is the value DateRange.GetQuarter returns for Month + 1, joined
                        // to the year. CreateJSONObjects uses the same expression, so both sides
                        // build identical keys. tempend is three months after the start of that
                        // quarter.
                        int quarter = DateRange.GetQuarter(startDate.Month + 1);
                        DateTime tempend = DateRange.GetStartOfQuarter(startDate.Year, quarter).AddMonths(3);
                        if (SeriesDates.ContainsKey(quarter + startDate.Year.ToString()))
                        {
                            if (((SeriesObject)SeriesDates[quarter + startDate.Year.ToString()]).TimeItems.Count == 0)
                            {
                                if (fullspread)
                                {
                                    ((SeriesObject)SeriesDates[DateRange.GetQuarter(startDate.Month + 1) + startDate.Year.ToString()]).json = "{" +
                                        string.Format("\"Days\":{0}, \"Weeks\":{1}, \"DayWeek\":\"{2}\", \"Duration\":0.1,\"InstanceCount\":0.1,\"FormattedInstances\":0,\"FormattedDuration\":\"00:00:00:00\", \"MaxInstanceCount\":{4},\"MaxDuration\":{5},\"WFItems\":\"{3}\", \"Quarter\":\"{6}\", \"Year\":\"{7}\",\"WFNames\":\"{8}\",\"Date\":\"{9}\",\"Range\":\"{9}\"", numDays, numWeeks, startDate.DayOfWeek, getWFItems(), maxInstanced, maxDuration, quarter, startDate.Year, getWFNames(), startDate.ToShortDateString(), startDate.ToShortDateString() + "|" + tempend.ToShortDateString()) + "}";
                                    var x = ((SeriesObject)SeriesDates[DateRange.GetQuarter(startDate.Month + 1) + startDate.Year.ToString()]);
                                    x.TimeItemsToJSON(WFs, combined, r, startDate, tempend);
                                    usersJSON.Append(x.json);
                                    usersJSON.Append(",");
                                }
                            }
                            else
                            {
                                var x = ((SeriesObject)SeriesDates[DateRange.GetQuarter(startDate.Month + 1) + startDate.Year.ToString()]);
                                x.TimeItemsToJSON(WFs, combined, r, startDate, tempend);
                                usersJSON.Append(x.json);
                                usersJSON.Append(",");
                            }
                        }
                        // Steps to the next quarter and rolls into the next year after Q4.
                        quarter++;
                        if (quarter > 4)
                        {
                            quarter = 1;
                            startDate = startDate.AddYears(1);
                        }
                        startDate = DateRange.GetStartOfQuarter(startDate.Year, quarter);
                    }
                    else if (groupBy == "year")
                    {
                        DateTime tempend;
                        // Year slots span one year from startDate. After the walk, the block
                        // further down handles a final year that the loop's date test stopped
                        // short of.
                        tempend = startDate.AddYears(1);
                        if (SeriesDates.ContainsKey(startDate.Year.ToString()))
                        {
                            if (((SeriesObject)SeriesDates[startDate.Year.ToString()]).TimeItems.Count == 0)
                            {
                                if (fullspread)
                                {
                                    ((SeriesObject)SeriesDates[startDate.Year.ToString()]).json = "{" +
                                        string.Format("\"Days\":{0}, \"Weeks\":{1}, \"DayWeek\":\"{2}\",\"MaxInstanceCount\":{4},\"MaxDuration\":{5},\"WFItems\":\"{3}\", \"Duration\":0.1,\"InstanceCount\":0.1,\"FormattedInstances\":0,\"FormattedDuration\":\"00:00:00:00\", \"Year\":\"{6}\",\"WFNames\":\"{7}\",\"Date\":\"{8}\",\"Range\":\"{9}\"", numDays, numWeeks, startDate.DayOfWeek, getWFItems(), maxInstanced, maxDuration, startDate.Year, getWFNames(), startDate.ToShortDateString(), startDate.ToShortDateString() + "|" + tempend.ToShortDateString()) + "}";
                                    var y = ((SeriesObject)SeriesDates[startDate.Year.ToString()]);
                                    y.TimeItemsToJSON(WFs, combined, r, startDate, tempend);
                                    usersJSON.Append(y.json);
                                    usersJSON.Append(",");

                                }
                            }
                            else
                            {
                                var y = ((SeriesObject)SeriesDates[startDate.Year.ToString()]);
                                y.TimeItemsToJSON(WFs, combined, r, startDate, tempend);
                                usersJSON.Append(y.json);
                                usersJSON.Append(",");
                            }
                        }
                        startDate = startDate.AddYears(1);
                    }
                    else
                        break;
                }
                catch
                {
                    break;
                }
            }

            // Mirrors the extra year that CreateJSONObjects adds. When the walk stopped because
            // startDate passed finishDate within the same year, that year is still written. From 1
            // June 2021 to 1 March 2023, the loop emits 2021 and 2022 and stops at 1 June 2023,
            // and this block emits 2023.
            if (startDate.Year <= finishDate.Year && groupBy == "year")
            {
                DateTime tempend;
                tempend = startDate.AddYears(1);
                if (((SeriesObject)SeriesDates[startDate.Year.ToString()]).TimeItems.Count == 0)
                {
                    if (fullspread)
                    {
                        ((SeriesObject)SeriesDates[startDate.Year.ToString()]).json = "{" +
                            string.Format("\"Days\":{0}, \"Weeks\":{1}, \"DayWeek\":\"{2}\",\"MaxInstanceCount\":{4},\"MaxDuration\":{5},\"WFItems\":\"{3}\", \"Duration\":0.1,\"InstanceCount\":0.1,\"FormattedInstances\":0,\"FormattedDuration\":\"00:00:00:00\", \"Year\":\"{6}\", \"WFNames\":\"{7}\",\"Date\":\"{8}\",\"Range\":\"{9}\"", numDays, numWeeks, startDate.DayOfWeek, getWFItems(), maxInstanced, maxDuration, startDate.Year, getWFNames(), startDate.ToShortDateString(), startDate.ToShortDateString() + "|" + tempend.ToShortDateString()) + "}";
                        var y = ((SeriesObject)SeriesDates[startDate.Year.ToString()]);
                        y.TimeItemsToJSON(WFs, combined, r, startDate, tempend);
                        usersJSON.Append(y.json);
                        usersJSON.Append(",");
                    }
                }
                else
                {
                    var y = ((SeriesObject)SeriesDates[startDate.Year.ToString()]);
                    y.TimeItemsToJSON(WFs, combined, r, startDate, tempend);
                    usersJSON.Append(y.json);
                    usersJSON.Append(",");
                }
                startDate = startDate.AddYears(1);
            }
            // Drops the comma after the last object. A bare "[" is left alone, so a range with
            // nothing written gives "[]".
            if (usersJSON.Length > 2)
                usersJSON.Remove(usersJSON.Length - 1, 1);
            usersJSON.Append("]");
            // Doubles every backslash in the finished text, so a backslash inside any name reaches
            // the client as a JSON escape pair.
            usersJSON.Replace("\\", "\\\\");
            context.Response.Write(usersJSON.ToString());
        }

        /// <summary>
        /// Joins the WFs values with ';'. This method and getWFNames both enumerate WFs.Keys of the
        /// same unchanged table, so the n-th item lines up with the n-th name. An empty WFs, as in
        /// combined mode, gives an empty string.
        /// </summary>
        private string getWFItems()
        {
            string list = string.Empty;
            foreach (string key in WFs.Keys)
            {
                list += (WFs[key]) + ";";
            }

            if (list.Length > 0)
                list = list.Substring(0, list.Length - 1);

            return list;
        }

        /// <summary>
        /// Same walk as getWFItems but returns the keys, giving text such as "A(2);B(1)".
        /// </summary>
        private string getWFNames()
        {
            string list = string.Empty;
            foreach (string key in WFs.Keys)
            {
                list += key + ";";
            }

            if (list.Length > 0)
                list = list.Substring(0, list.Length - 1);

            return list;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside the quoted SQL literal it is placed
        /// in, so it's becomes it''s. A null value passes through as null.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Builds an OR chain of originator comparisons from a ';' list, expanding "[Group]"
        /// entries through GetGroupUsers. "(All)" or null returns an empty string. For "u1;u2" the
        /// result is "originator = 'u1' OR originator = 'u2'", with " AND" appended when allUsers
        /// is false.
        /// </summary>
        private string buildStringUsers(string users, bool allUsers)
        {
            if (users == "(All)" || users == null)
                return string.Empty;
            var u = users.Split(';');
            var output = new StringBuilder();
            foreach (var s in u)
            {
                if (s != string.Empty)
                {
                    if (s.Contains("[Group]"))
                    {
                        var item = s.Replace("[Group]", string.Empty);
                        output.Append(GetGroupUsers(item));
                    }
                    else
                        output.Append("originator = '" + EscapeSqlValue(s) + "' OR ");
                }
            }
            // Removes the last " OR ". Group expansions also end in " OR ", so the trim works
            // whichever kind of entry came last.
            output.Remove(output.Length - 4, 4);

            if (!allUsers)
                output.Append(" AND");
            return output.ToString();
        }

        /// <summary>
        /// Looks up the members of a group and returns them as an OR chain. The text before the
        /// first ':' is the label and the rest is the group name, so "L:Team:East" gives label "L"
        /// and group "Team:East". Without a ':', both are the whole string. Column 4 of each result
        /// row supplies the member name, and the connection is closed before returning.
        /// </summary>
        private string GetGroupUsers(string group)
        {
            SmartObjectClientServer scs = new SmartObjectClientServer();
            scs = ConnectionClass.GetSmartObjectClient();
            var split = group.Split(':');
            string group_sql =
                string.Format("SELECT * FROM UMUser.Get_Group_Users Having Label_Name = '{0}' AND Group_name = '{1}'",
                    EscapeSqlValue(split[0]), EscapeSqlValue(split.Length > 1 ? group.Substring(split[0].Length + 1) : group));
            DataTable dt = scs.ExecuteSQLQueryDataTable(group_sql);
            var output = new StringBuilder();
            foreach (DataRow dr in dt.Rows)
            {
                output.Append("originator = '" + EscapeSqlValue(dr[4].ToString()) + "' OR ");
            }
            scs.Connection.Close();
            return output.ToString();
        }

        /// <summary>
        /// Returns a Folder and ProcessName condition built from the first two entries of
        /// stringQuery, or an empty string for "(All)".
        /// </summary>
        private string GetProcQuery(string[] stringQuery, string fullprocname)
        {
            if (fullprocname == "(All)")
                return string.Empty;

            return string.Format(" Folder = '{0}' AND ProcessName = '{1}'", EscapeSqlValue(stringQuery[0]), EscapeSqlValue(stringQuery[1]));
        }

        /// <summary>
        /// Turns "a;b" into "'a','b'", and the final Substring removes the trailing comma. An empty
        /// input still yields one entry, "''".
        /// </summary>
        private string formatStatus(string status)
        {
            string temp = string.Empty;
            var statuses = status.Split(';');
            foreach (string s in statuses)
            {
                temp += "'" + EscapeSqlValue(s) + "',";
            }
            temp = temp.Substring(0, temp.Length - 1);
            return temp;
        }

        /// <summary>
        /// Builds the ';'-separated user list for the UserCsv parameter, with groups expanded into
        /// member names. "(All)" or null gives "scnull" when participation is "all" (sent empty),
        /// otherwise an empty string.
        /// </summary>
        private string buildStringUsersSingle(string users, string participateAll)
        {
            if (participateAll == string.Empty)
            {
                if (users == "(All)" || users == null)
                    return "scnull";
            }
            else
            {
                if (users == "(All)" || users == null)
                    return string.Empty;
            }

            // Each non-empty entry is either a plain user name copied with a ';', or a "[Group]"
            // entry replaced by its members, each ending in ';'. For "u1;[Group]L:G" with members
            // m1 and m2, the result is "u1;m1;m2".
            var u = users.Split(';');
            var output = new StringBuilder();

            if (u.Length > 0)
            {
                foreach (var s in u)
                {
                    if (s != string.Empty)
                    {
                        if (s.Contains("[Group]"))
                        {
                            var item = s.Replace("[Group]", string.Empty);
                            output.Append(GetGroupUsersSingle(item));
                        }
                        else
                            output.Append(s + ";");
                    }
                }
            }
            // Drops the trailing ';'. A list made only of empty entries, such as ";", leaves
            // output empty and gives an empty string.
            return output.Length > 0 ? output.ToString().Substring(0, output.Length - 1) : string.Empty;
        }

        /// <summary>
        /// Same lookup as GetGroupUsers, but returns each member from column 4 followed by ';', in
        /// the form the UserCsv list needs.
        /// </summary>
        private string GetGroupUsersSingle(string group)
        {
            SmartObjectClientServer scs = new SmartObjectClientServer();
            scs = ConnectionClass.GetSmartObjectClient();
            var split = group.Split(':');
            string group_sql =
                string.Format("SELECT * FROM UMUser.Get_Group_Users Having Label_Name = '{0}' AND Group_name = '{1}'",
                    EscapeSqlValue(split[0]), EscapeSqlValue(split.Length > 1 ? group.Substring(split[0].Length + 1) : group));
            DataTable dt = scs.ExecuteSQLQueryDataTable(group_sql);
            var output = new StringBuilder();
            foreach (DataRow dr in dt.Rows)
            {
                output.Append(dr[4] + ";");
            }
            scs.Connection.Close();
            return output.ToString();
        }

        /// <summary>
        /// Builds an OR chain that compares the folder and process name of the pi alias, joined by
        /// a backslash, against each ';' entry. The Substring call drops the final "OR" and leaves
        /// a trailing space, so "A;B" yields two comparisons joined by OR.
        /// </summary>
        private string formatProcess(string processstring)
        {
            var processes = processstring.Split(';');
            string output = string.Empty;
            foreach (string s in processes)
            {
                output += " pi.folder+'\\'+pi.ProcessName = '" + EscapeSqlValue(s) + "' OR";
            }
            output = output.Substring(0, output.Length - 2);
            return output;
        }

        /// <summary>
        /// Pre-creates an empty SeriesObject in SeriesDates for every period from StartDate to
        /// FinishDate, using the same key formats as ProcessRequest, so the later walk can emit
        /// placeholders for periods without data. Hashtable.Add throws if a key is already present.
        /// ProcessData's catch would then turn the whole result into an empty table.
        /// </summary>
        private void CreateJSONObjects(DateTime StartDate,
            DateTime FinishDate,
            string group, bool fullclock,
            string versionnumber)
        {
            int seriesCount = 0;
            while (StartDate <= FinishDate)
            {
                if (group == "day")
                {
                    var i = new SeriesObject(
                        StartDate.DayOfYear,
                        StartDate.DayOfWeek.ToString(),
                        StartDate.Year,
                        0,
                        "",
                        fullclock,
                        versionnumber);
                    // Day series carry the day of year, weekday name and year, and advance one day
                    // at a time.
                    SeriesDates.Add(StartDate.DayOfYear.ToString() + StartDate.Year.ToString(),
                        i);
                    StartDate = StartDate.AddDays(1);
                    seriesCount++;
                }
                else if (group == "hour")
                {
                    var i = new SeriesObject(
                        StartDate.DayOfYear,
                        StartDate.DayOfWeek.ToString(),
                        StartDate.Year,
                        0,
                        "",
                        fullclock,
                        versionnumber);
                    SeriesDates.Add(StartDate.Hour.ToString() + "_" + StartDate.DayOfYear.ToString() + "_" + StartDate.Year.ToString(),
                        i);
                    StartDate = StartDate.AddHours(1);
                }
                else if (group == "week")
                {
                    // The week number uses the same calendar, rule and first day as the walk in
                    // ProcessRequest, and the series also records it in its week field.
                    // GetNextWeek then jumps to the start of the following week.
                    int week = new GregorianCalendar(GregorianCalendarTypes.Localized)
                                        .GetWeekOfYear(
                                        StartDate,
                                        CalendarWeekRule.FirstDay,
                                        FirstDayofWeek);

                    var s = new SeriesObject(
                        StartDate.DayOfYear,
                        StartDate.DayOfWeek.ToString(),
                        StartDate.Year,
                        week,
                        "",
                        fullclock,
                        versionnumber);
                    s.week = week;
                    SeriesDates.Add(week.ToString() + StartDate.Year.ToString(),
                        s);

                    StartDate = GetNextWeek(StartDate, (week));
                }
                else if (group == "month")
                {
                    int month = new GregorianCalendar(GregorianCalendarTypes.Localized).GetMonth(StartDate);
                    var i = new SeriesObject(
                        StartDate.DayOfYear,
                        StartDate.DayOfWeek.ToString(),
                        StartDate.Year,
                        0,
                        StartDate.Month.ToString(),
                        fullclock,
                        versionnumber);
                    SeriesDates.Add(StartDate.Month.ToString() + StartDate.Year.ToString(),
                        i);
                    // Adds one month counting from the current day. A start on 31 January lands on
                    // 28 or 29 February, and later months keep that day. The key uses only month
                    // and year, so this does not change which months are added.
                    StartDate = StartDate.AddMonths(1);
                }
                else if (group == "quarter")
                {
                    // The quarter key is built as in ProcessRequest's walk. After the series is
                    // added, the date jumps to the start of the next quarter, and after quarter 4
                    // it rolls to quarter 1 of the next year.
                    int quarter = DateRange.GetQuarter(StartDate.Month + 1);
                    var i = new SeriesObject(
                        StartDate.DayOfYear,
                        StartDate.DayOfWeek.ToString(),
                        StartDate.Year,
                        0,
                        StartDate.Month.ToString(),
                        fullclock,
                        versionnumber);
                    SeriesDates.Add(quarter + StartDate.Year.ToString(),
                        i);
                    quarter++;
                    if (quarter > 4)
                    {
                        quarter = 1;
                        StartDate = StartDate.AddYears(1);
                    }

                    StartDate = DateRange.GetStartOfQuarter(StartDate.Year, quarter);
                }
                else if (group == "year")
                {
                    var i = new SeriesObject(
                        StartDate.DayOfYear,
                        StartDate.DayOfWeek.ToString(),
                        StartDate.Year,
                        0,
                        StartDate.Month.ToString(),
                        fullclock,
                        versionnumber);
                    SeriesDates.Add(StartDate.Year.ToString(),
                        i);
                    StartDate = StartDate.AddYears(1);
                }
                else
                    break;
            }
            // After the loop, adds the year in which StartDate passed FinishDate. From 1 June 2021
            // to 1 March 2023, the loop adds 2021 and 2022 and this block adds 2023, matching the
            // extra year ProcessRequest writes.
            if (StartDate.Year <= FinishDate.Year && group == "year")
            {
                var i = new SeriesObject(
                    StartDate.DayOfYear,
                    StartDate.DayOfWeek.ToString(),
                    StartDate.Year,
                    0,
                    StartDate.Month.ToString(),
                    fullclock,
                    versionnumber);
                SeriesDates.Add(StartDate.Year.ToString(), i);
                StartDate = StartDate.AddYears(1);
            }

            // Adds the month in which the loop stopped when its month number is not past
            // FinishDate's. From 15 January to 10 March of one year, the loop adds January and
            // February and stops at 15 March, and this block adds March. The test compares month
            // numbers only, not years.
            if (StartDate.Month <= FinishDate.Month && group == "month")
            {
                GregorianCalendar gcal;
                gcal = new GregorianCalendar(GregorianCalendarTypes.Localized);
                int week = gcal.GetMonth(StartDate);
                var i = new SeriesObject(
                    StartDate.DayOfYear,
                    StartDate.DayOfWeek.ToString(),
                    StartDate.Year,
                    0,
                    StartDate.Month.ToString(),
                    fullclock,
                    versionnumber);
                SeriesDates.Add(StartDate.Month.ToString() + StartDate.Year.ToString(),
                    i);
                StartDate = StartDate.AddMonths(1);
            }
        }

        /// <summary>
        /// Returns the first day of the week after curDate's week. diff counts the days since the
        /// week's first day, with 6 added when it is negative. With Sunday first and curDate a
        /// Wednesday in week 10, justprior is the Sunday before, and stepping forward day by day
        /// finds the next Sunday as the first date outside week 10. When curDate is itself the
        /// first day, diff is 0 and the result is curDate plus seven days.
        /// </summary>
        private DateTime GetNextWeek(DateTime curDate, int week)
        {
            GregorianCalendar gcal;
            gcal = new GregorianCalendar(GregorianCalendarTypes.Localized);

            var dayofweek = gcal.GetDayOfWeek(curDate);
            int diff = 1;
            int tempnumber = 0;

            // Sets tempnumber to the numeric DayOfWeek value of FirstDayofWeek, from 0 for Sunday
            // to 6 for Saturday.
            switch (FirstDayofWeek)
            {
                case DayOfWeek.Friday:
                    tempnumber = (int)Enum.Parse(typeof(DayOfWeek), "Friday");
                    break;

                case DayOfWeek.Saturday:
                    tempnumber = (int)Enum.Parse(typeof(DayOfWeek), "Saturday");
                    break;

                case DayOfWeek.Sunday:
                    tempnumber = (int)Enum.Parse(typeof(DayOfWeek), "Sunday");
                    break;

                case DayOfWeek.Monday:
                    tempnumber = (int)Enum.Parse(typeof(DayOfWeek), "Monday");
                    break;

                case DayOfWeek.Tuesday:
                    tempnumber = (int)Enum.Parse(typeof(DayOfWeek), "Tuesday");
                    break;

                case DayOfWeek.Wednesday:
                    tempnumber = (int)Enum.Parse(typeof(DayOfWeek), "Wednesday");
                    break;

                case DayOfWeek.Thursday:
                    tempnumber = (int)Enum.Parse(typeof(DayOfWeek), "Thursday");
                    break;
            }

            switch (dayofweek.ToString())
            {
                case "Sunday":
                    diff = 0 - (tempnumber);
                    break;

                case "Monday":
                    diff = 1 - (tempnumber);

                    break;

                case "Tuesday":
                    diff = 2 - (tempnumber);

                    break;

                case "Wednesday":
                    diff = 3 - (tempnumber);

                    break;

                case "Thursday":
                    diff = 4 - (tempnumber);

                    break;

                case "Friday":
                    diff = 5 - (tempnumber);

                    break;

                case "Saturday":
                    diff = 6 - (tempnumber);

                    break;
            }

            // A negative difference happens when curDate comes earlier in the enum than the first
            // day, and it is shifted by 6. With Monday first and curDate a Sunday, diff goes from
            // -1 to 5, so justprior is five days back.
            if (diff < 0)
                diff = 6 + (diff);
            int weeksbeforestart = diff;

            DateTime justprior = curDate.AddDays(weeksbeforestart * -1);
            // In week 1 with a positive diff, the search starts at curDate itself. Under the
            // FirstDay rule week 1 begins on 1 January, which need not be the first day of a week.
            if (week == 1)
            {
                if (diff > 0)
                    justprior = curDate;
            }
            DateTime end = gcal.AddWeeks(justprior, 1);

            // The day-by-day search runs only when curDate is past the week's first day, or when
            // the start lies in week 53. It returns the first date, up to one week later, whose
            // week number differs from week. Otherwise, or if no date differs, the result is
            // curDate plus one week.
            if (gcal.GetWeekOfYear(justprior, CalendarWeekRule.FirstDay, FirstDayofWeek) == 53 || weeksbeforestart > 0)
            {
                while (justprior <= end)
                {
                    if (gcal.GetWeekOfYear(justprior, CalendarWeekRule.FirstDay, FirstDayofWeek) != week)
                        return justprior;
                    justprior = justprior.AddDays(1);
                }
            }
            return gcal.AddWeeks(curDate, 1);
        }

        /// <summary>
        /// Formats an hour from 0 to 23 as a label. With fullclock, 13 gives "13:00". Without it,
        /// 13 gives "01:00 PM", 0 gives "12:00 AM" and 12 stays "12:00 PM". tempHour keeps the
        /// unshifted hour so AM or PM is chosen after hour has been changed.
        /// </summary>
        public string FormatHour(int hour, bool fullclock)
        {
            int tempHour = hour;
            if (!fullclock)
            {
                if (hour > 12) hour -= 12;
            }

            if (!fullclock)
            {
                if (hour == 0) hour = 12;
            }
            return hour.ToString("D2") + ":00" + (fullclock ? string.Empty : tempHour < 12 ? " AM" : " PM");
        }

        /// <summary>
        /// Creates the empty working table. Columns added by name hold strings, which is why values
        /// are parsed back from ToString. Code elsewhere reads by position, so the order matters: 0
        /// full name, 1 name, 2 Duration, 3 InstanceCount, 4 Year, 5 Quarter, 6 Month, 7 Week, 8
        /// Day, 9 DayYear, 10 Hour and 12 ProcessVersion.
        /// </summary>
        private DataTable CreateDurationDT()
        {
            DataTable Temptable = new DataTable
            {
                Columns =
                {
                    "ProcessSetFullName",
                    "ProcessSetName",
                    "Duration",
                    "InstanceCount",
                    "Year",
                    "Quarter",
                    "Month",
                    "Week",
                    "Day",
                    "DayYear",
                    "Hour",
                    "Measure",
                    "ProcessVersion"
                }
            };
            return Temptable;
        }

        /// <summary>
        /// Builds the combined-mode grouping key from the period columns only, so rows of different
        /// processes in the same period share a key. A day row dated 14 February 2023 gives
        /// "Tuesday452023", and an hour row at 9 on that day gives "9452023". These keys only group
        /// query rows and differ from the SeriesDates formats. An unknown grouping returns an empty
        /// string, which puts every row under one key.
        /// </summary>
        private string GetKey(string groupby, ref SourceCode.SmartObjects.Client.SmartObjectReader retVal)
        {
            string keyString = string.Empty;
            if (groupby == "year")
            {
                keyString = retVal["Year"].ToString();
            }
            if (groupby == "quarter")
            {
                keyString = retVal["Quarter"].ToString() + retVal["Year"].ToString();
            }
            if (groupby == "month")
            {
                keyString = retVal["Month"].ToString() + retVal["Year"].ToString();
            }
            if (groupby == "week")
            {
                keyString = retVal["Week"].ToString() + retVal["Year"].ToString();
            }
            if (groupby == "day")
            {
                DateTime temp = DateTime.Parse(retVal["Day"].ToString());
                keyString = temp.DayOfWeek.ToString() + temp.DayOfYear + retVal["Year"].ToString();
            }
            if (groupby == "hour")
            {
                DateTime temp = DateTime.Parse(retVal["Day"].ToString());
                keyString = retVal["Hour"].ToString() + temp.DayOfYear + retVal["Year"].ToString();
            }
            return keyString;
        }

        /// <summary>
        /// Per-process form of GetKey. The full process name and version come first, then "_" and
        /// the same period part, so each process and version gets its own row per period. Version 2
        /// of "P" in quarter 1 of 2023 gives "P2_12023".
        /// </summary>
        private string GetKeyProc(string groupby, ref SourceCode.SmartObjects.Client.SmartObjectReader retVal)
        {
            string keyString = string.Empty;
            if (groupby == "year")
            {
                keyString = retVal["ProcessSetFullName"].ToString() + retVal["ProcessVersion"].ToString() + "_" + retVal["Year"].ToString();
            }
            if (groupby == "quarter")
            {
                keyString = retVal["ProcessSetFullName"].ToString() + retVal["ProcessVersion"].ToString() + "_" + retVal["Quarter"].ToString() + retVal["Year"].ToString();
            }
            if (groupby == "month")
            {
                keyString = retVal["ProcessSetFullName"].ToString() + retVal["ProcessVersion"].ToString() + "_" + retVal["Month"].ToString() + retVal["Year"].ToString();
            }
            if (groupby == "week")
            {
                keyString = retVal["ProcessSetFullName"].ToString() + retVal["ProcessVersion"].ToString() + "_" + retVal["Week"].ToString() + retVal["Year"].ToString();
            }
            if (groupby == "day")
            {
                DateTime temp = DateTime.Parse(retVal["Day"].ToString());
                keyString = retVal["ProcessSetFullName"].ToString() + retVal["ProcessVersion"].ToString() + "_" + temp.DayOfWeek.ToString() + temp.DayOfYear + retVal["Year"].ToString();
            }
            if (groupby == "hour")
            {
                DateTime temp = DateTime.Parse(retVal["Day"].ToString());
                keyString = retVal["ProcessSetFullName"].ToString() + retVal["ProcessVersion"].ToString() + "_" + retVal["Hour"].ToString() + temp.DayOfYear + retVal["Year"].ToString();
            }
            return keyString;
        }

        private string GroupByTransformer(string groupBy)
        {
            switch (groupBy)
            {
                case "this_month": return "Month";
                case "this_week": return "Week";
                case "this_quarter": return "quarter";
                case "this_year": return "Year";
                default: return groupBy;
            }
        }

        /// <summary>
        /// Runs the reporting query and returns one reduced row per key, holding an average
        /// duration and a total instance count either per period (combined) or per process, version
        /// and period. Along the way it fills SeriesDates through CreateJSONObjects, fills WFs in
        /// per-process mode, sets NoRecords, and for "all" ranges lowers minDate to the earliest
        /// period seen. Any exception inside the try returns an empty table instead.
        /// </summary>
        private DataTable ProcessData(
            string FullProcName,
            DateTime StartDate,
            DateTime FinishDate,
            bool ShowComplete,
            string users,
            string Status,
            string groupby,
            bool startedonly,
            bool combined,
            string participateAll,
            bool fullclock,
            DateRange dateRange,
            ref DateTime minDate,
            string versionnumber)
        {
            // Lowers the grouping to the forms that GetKey, GetKeyProc, CreateJSONObjects and the
            // PeriodGrouping filter expect, with "today" becoming "day".
            switch (groupby)
            {
                case "Week":
                    groupby = "week";
                    break;
                case "Month":
                    groupby = "month";
                    break;
                case "Year":
                    groupby = "year";
                    break;
                case "today":
                    groupby = "day";
                    break;
                case "hour":
                    groupby = "hour";
                    break;
                case "quarter":
                    groupby = "quarter";
                    break;
            }

            // An "all" range ends now, both for the query's RangeEndDate and for the last series
            // created.
            if (dateRange.DateRangeToken.ToLower() == "all")
                FinishDate = DateTime.Now;

            SourceCode.SmartObjects.Client.SmartObjectReader retVal = null;
            SourceCode.SmartObjects.Client.SmartObjectClientServer scs =
                new SourceCode.SmartObjects.Client.SmartObjectClientServer();
            try
            {
                scs = ConnectionClass.GetSmartObjectClient();

                SourceCode.SmartObjects.Client.ExecuteSQLQueryReaderOptions options = new SourceCode.SmartObjects.Client.ExecuteSQLQueryReaderOptions();
                options.OmitRecordsAffected = true;

                // A single trailing ';' is stripped from the process name, so "P;" is matched as
                // "P". "(All)" skips the name filter entirely.
                if (FullProcName != "(All)")
                {
                    if (FullProcName.Length > 0)
                    {
                        if (FullProcName.Substring(FullProcName.Length - 1, 1) == ";")
                        {
                            FullProcName = FullProcName.Substring(0, FullProcName.Length - 1);
                        }
                    }
                }

                // Filter values go into a HAVING clause of the SmartObject query, each one quoted
                // and passed through EscapeSqlValue, and dates use the "yyyy-MM-ddTHH:mm:ss"
                // format. Version "-1" leaves out the version filter, and Status "(All)" sends
                // 'scnull'. UserCsv comes from buildStringUsersSingle, which sends "scnull" when
                // all users are wanted and participation is unrestricted. PeriodGrouping carries
                // the lowered grouping name.
                string sql = string.Format(@"SELECT ProcessSetFullName, ProcessSetName, Duration, InstanceCount, Year, Day, Week, Month, Quarter, Hour, ProcessVersion FROM WorkflowReportingService_WorkflowInstanceReport.ProcessInstanceSummaryByPeriod  HAVING Procs= " +
                    1
                    + (FullProcName != "(All)" ? " AND ProcessSetFullName = '" + EscapeSqlValue(FullProcName) + "'" : string.Empty)
                    + " AND RangeStartDate = '" + StartDate.ToString("yyyy-MM-ddTHH:mm:ss") + "'"
                    + " AND RangeEndDate = '" + (dateRange.DateRangeToken.ToLower() == "all" ? DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") : FinishDate.ToString("yyyy-MM-ddTHH:mm:ss")) + "'"
                    + " AND Participation = '" + EscapeSqlValue(participateAll) + "'"
                    + " AND UserCsv = '" + EscapeSqlValue(buildStringUsersSingle(users, participateAll)) + "'"
                    + (versionnumber != "-1" ? " AND ProcessVersion = '" + EscapeSqlValue(versionnumber) + "'" : string.Empty)
                    + (Status != "(All)" ? " AND Status =  '" + EscapeSqlValue(Status) + "'" : " AND Status =  'scnull'")
                    + " AND PeriodGrouping = '" + EscapeSqlValue(groupby) + "'"
                    );

                sql = sql + " ORDER BY ProcessSetID";

                retVal = scs.ExecuteSQLQueryReader(sql, options, null);

                // Combined mode merges every process into one row per period and leaves WFs empty.
                if (combined)
                {
                    string key = string.Empty;
                    Hashtable set = new Hashtable();
                    int numrecords = 0;
                    while (retVal.Read())
                    {
                        // tempday stays at now unless the grouping is day or hour. Only then is
                        // Day parsed as a date, and its weekday name and day of year go into the
                        // row. For other groupings, Day and DayYear describe the current date.
                        var tempday = DateTime.Now;
                        if (groupby == "day" || groupby == "hour")
                            tempday = DateTime.Parse(retVal["Day"].ToString());
                        key = GetKey(groupby, ref retVal);

                        if (dateRange.DateRangeToken.ToLower() == "all")
                        {
                            // For "all" ranges this tracks the earliest period. The first row, or
                            // any row from an earlier year, sets minDate to 1 January of that
                            // year, or to the row's date for day and hour grouping. For day and
                            // hour grouping, later rows can still lower it to an earlier date in
                            // the same year.
                            if (numrecords == 0 || minDate.Year > int.Parse(retVal["Year"].ToString()))
                            {
                                minDate = new DateTime(int.Parse(retVal["Year"].ToString()), 1, 1);

                                if (groupby == "day" || groupby == "hour")
                                    minDate = DateTime.Parse(retVal["Day"].ToString());
                            }
                            else if (groupby == "day" || groupby == "hour")
                            {
                                if (tempday < minDate) minDate = tempday;
                            }
                        }

                        // Rows are collected into one small table per key before they are reduced.
                        // The else branch writes by position, so it relies on the column order of
                        // CreateDurationDT.
                        if (!set.ContainsKey(key))
                        {
                            DataTable d = CreateDurationDT();

                            DataRow r = d.NewRow();
                            r["ProcessSetFullName"] = retVal["ProcessSetFullName"];
                            r["ProcessSetName"] = retVal["ProcessSetName"];
                            r["ProcessVersion"] = retVal["ProcessVersion"];
                            r["Duration"] = retVal["Duration"];
                            r["InstanceCount"] = retVal["InstanceCount"];
                            r["Year"] = retVal["Year"];
                            r["Quarter"] = retVal["Quarter"];
                            r["Month"] = retVal["Month"];
                            r["Week"] = retVal["Week"];
                            r["Day"] = tempday.DayOfWeek.ToString();
                            r["DayYear"] = tempday.DayOfYear;
                            r["Hour"] = retVal["Hour"];

                            d.Rows.Add(r);
                            set.Add(key, d);
                        }
                        else
                        {

                            DataTable d = ((DataTable)set[key]);

                            DataRow r = d.NewRow();
                            r[0] = retVal["ProcessSetFullName"];
                            r[1] = retVal["ProcessSetName"];
                            r[2] = retVal["Duration"];
                            r[3] = retVal["InstanceCount"];
                            r[4] = retVal["Year"];
                            r[5] = retVal["Quarter"];
                            r[6] = retVal["Month"];
                            r[7] = retVal["Week"];
                            r[8] = tempday.DayOfWeek.ToString();
                            r[9] = tempday.DayOfYear;
                            r[10] = retVal["Hour"];
                            r["ProcessVersion"] = retVal["ProcessVersion"];

                            d.Rows.Add(r);
                        }
                        numrecords++;
                    }
                    // The connection is closed once the reader is drained, before the series are
                    // created.
                    scs.Connection.Close();

                    // The series range starts at minDate for "all" ranges and at the requested
                    // start otherwise, which matches where ProcessRequest's walk starts.
                    if (dateRange.DateRangeToken.ToLower() == "all")
                        CreateJSONObjects(minDate, FinishDate, groupby, fullclock, versionnumber);
                    else
                        CreateJSONObjects(StartDate, FinishDate, groupby, fullclock, versionnumber);

                    if (numrecords == 0000)
                        NoRecords = true;
                    else
                        NoRecords = false;

                    DataTable tempTable = CreateDurationDT();

                    //now process the set and reduce to the average duration
                    string last = string.Empty;
                    // Reduces each key's rows to one. Names and versions are joined with ';',
                    // skipping any already contained in the text so far. Duration becomes the
                    // integer average of the summed Duration over the summed instances, and the
                    // period fields take the last row's values. Rows with Duration 300 and 500 and
                    // counts 2 and 3 give 800 / 5 = 160 and a count of 5.
                    foreach (object key2 in set.Keys)
                    {
                        key = (string)key2;
                        if (key != last)
                        {
                            DataTable d = (DataTable)set[key];
                            last = key;
                            DataRow r = tempTable.NewRow();

                            int totalDuration = 0;

                            int totalInstances = 0;

                            int Year = 0;
                            int DayOfYear = 0;
                            string day = "";
                            int week = 0;
                            int hr = 0;
                            string month = string.Empty;
                            int Quarter = 1;

                            foreach (DataRow row in d.Rows)
                            {
                                r[0] = r[0] + (!r[0].ToString().Contains(row[0].ToString()) ? row[0] + ";" : string.Empty);
                                r[1] = r[1] + (!r[1].ToString().Contains(row[1].ToString()) ? row[1] + ";" : string.Empty);
                                r["ProcessVersion"] = r["ProcessVersion"] + (!r["ProcessVersion"].ToString().Contains(row["ProcessVersion"].ToString()) ? row["ProcessVersion"] + ";" : string.Empty);
                                totalDuration += int.Parse(row[2].ToString());
                                totalInstances += int.Parse(row[3].ToString());
                                int.TryParse(row["Year"].ToString(), out Year);
                                int.TryParse(row["DayYear"].ToString(), out DayOfYear);
                                day = row["Day"].ToString();
                                int.TryParse(row["Week"].ToString(), out week);
                                int.TryParse(row["Hour"].ToString(), out hr);
                                month = row["Month"].ToString();
                                int.TryParse(row["Quarter"].ToString(), out Quarter);
                            }
                            // Drops the trailing ';' from each joined list. Every group holds at
                            // least one row, so each list is non-empty here.
                            r[0] = r[0].ToString().Substring(0, r[0].ToString().Length - 1);
                            r[1] = r[1].ToString().Substring(0, r[1].ToString().Length - 1);
                            r["ProcessVersion"] = r["ProcessVersion"].ToString().Substring(0, r["ProcessVersion"].ToString().Length - 1);
                            // This is integer division. A group whose instance total is zero
                            // throws here, and the outer catch then returns an empty table.
                            r[2] = totalDuration / totalInstances;
                            r[3] = totalInstances;
                            r["Day"] = day;
                            r["Year"] = Year;
                            r["DayYear"] = DayOfYear;
                            r["Week"] = week;
                            r["Hour"] = hr;
                            r["Month"] = month;
                            r["Quarter"] = Quarter;

                            tempTable.Rows.Add(r);
                        }
                    }
                    return tempTable;
                }
                else
                {
                    // Per-process mode registers each distinct process and version in WFs with a
                    // random value, then groups the rows by GetKeyProc.
                    Random r = new Random();
                    string key = string.Empty;
                    int numrecords = 0;
                    Hashtable set = new Hashtable();
                    while (retVal.Read())
                    {
                        if (!WFs.ContainsKey((retVal["ProcessSetFullName"].ToString() + "(" + retVal["ProcessVersion"].ToString() + ")")))
                            WFs.Add(retVal["ProcessSetFullName"] + "(" + retVal["ProcessVersion"].ToString() + ")", r.Next());

                        var tempday = DateTime.Now;
                        if (groupby == "day" || groupby == "hour")
                            tempday = DateTime.Parse(retVal["Day"].ToString());

                        if (dateRange.DateRangeToken.ToLower() == "all")
                        {
                            if (numrecords == 0 || minDate.Year > int.Parse(retVal["Year"].ToString()))
                            {
                                minDate = new DateTime(int.Parse(retVal["Year"].ToString()), 1, 1);

                                if (groupby == "day" || groupby == "hour")
                                    minDate = DateTime.Parse(retVal["Day"].ToString());
                            }
                            else if (groupby == "day" || groupby == "hour")
                            {
                                if (tempday < minDate) minDate = tempday;
                            }
                        }

                        key = GetKeyProc(groupby, ref retVal);
                        if (!set.ContainsKey(key))
                        {
                            DataTable d = CreateDurationDT();

                            DataRow temprow = d.NewRow();
                            temprow["ProcessSetFullName"] = retVal["ProcessSetFullName"];
                            temprow["ProcessSetName"] = retVal["ProcessSetName"];
                            temprow["ProcessVersion"] = retVal["ProcessVersion"];
                            temprow["Duration"] = retVal["Duration"];
                            temprow["InstanceCount"] = retVal["InstanceCount"];
                            temprow["Year"] = retVal["Year"];
                            temprow["Quarter"] = retVal["Quarter"];
                            temprow["Month"] = retVal["Month"];
                            temprow["Week"] = retVal["Week"];
                            temprow["Day"] = tempday.DayOfWeek.ToString();
                            temprow["DayYear"] = tempday.DayOfYear;
                            temprow["Hour"] = retVal["Hour"];

                            d.Rows.Add(temprow);
                            set.Add(key, d);
                        }
                        else
                        {
                            DataTable d = ((DataTable)set[key]);

                            DataRow row = d.NewRow();
                            row["ProcessSetFullName"] = retVal["ProcessSetFullName"];
                            row["ProcessSetName"] = retVal["ProcessSetName"];
                            row["ProcessVersion"] = retVal["ProcessVersion"];
                            row["Duration"] = retVal["Duration"];
                            row["InstanceCount"] = retVal["InstanceCount"];
                            row["Year"] = retVal["Year"];
                            row["Quarter"] = retVal["Quarter"];
                            row["Month"] = retVal["Month"];
                            row["Week"] = retVal["Week"];
                            row["Day"] = tempday.DayOfWeek.ToString();
                            row["DayYear"] = tempday.DayOfYear;
                            row["Hour"] = retVal["Hour"];

                            d.Rows.Add(row);
                        }
                        numrecords++;
                    }

                    // NoRecords records whether any row was read at all, before any reduction.
                    if (numrecords == 0)
                        NoRecords = true;
                    else
                        NoRecords = false;

                    if (dateRange.DateRangeToken.ToLower() == "all")
                        CreateJSONObjects(minDate, FinishDate, groupby, fullclock, versionnumber);
                    else
                        CreateJSONObjects(StartDate, FinishDate, groupby, fullclock, versionnumber);

                    DataTable tempTable = CreateDurationDT();
                    string last = string.Empty;
                    foreach (object key2 in set.Keys)
                    {
                        key = (string)key2;

                        if (key != last)
                        {
                            DataTable d = (DataTable)set[key];
                            last = key;
                            DataRow row = tempTable.NewRow();

                            int Year = 0;
                            int DayOfYear = 0;
                            string day = "";
                            int week = 0;
                            string month = string.Empty;
                            int Quarter = 1;
                            int hr = 0;

                            int totalDuration = 0;

                            int totalInstances = 0;

                            // All rows under one key belong to the same process and version, so
                            // copying the names on each pass leaves the last row's values.
                            // Duration and count are reduced the same way as in combined mode.
                            foreach (DataRow dr in d.Rows)
                            {
                                row[0] = dr[0];
                                row[1] = dr[1];
                                row["ProcessVersion"] = dr["ProcessVersion"];
                                totalDuration += int.Parse(dr[2].ToString());
                                totalInstances += int.Parse(dr[3].ToString());
                                int.TryParse(dr["Year"].ToString(), out Year);
                                int.TryParse(dr["DayYear"].ToString(), out DayOfYear);
                                day = dr["Day"].ToString();
                                int.TryParse(dr["Week"].ToString(), out week);
                                int.TryParse(dr["Hour"].ToString(), out hr);
                                month = dr["Month"].ToString();
                                int.TryParse(dr["Quarter"].ToString(), out Quarter);
                            }
                            // Same integer average as in combined mode: a total of 900 seconds
                            // over 4 instances stores 225.
                            row[2] = totalDuration / totalInstances;

                            row[3] = totalInstances;
                            row["Day"] = day;
                            row["Year"] = Year;
                            row["DayYear"] = DayOfYear;
                            row["Week"] = week;
                            row["Hour"] = hr;
                            row["Month"] = month;
                            row["Quarter"] = Quarter;

                            tempTable.Rows.Add(row);
                        }
                    }
                    return tempTable;
                }
            }
            catch
            {
            }

            // Reached only when an exception was thrown in the try. The caller gets an empty table
            // with the usual columns, and NoRecords keeps whatever value it had.
            return CreateDurationDT();
        }
    }
}
