/*
 * Handles AJAX requests for a page that manages workflow availability zones, zone users and task
 * rights, and writes HTML fragments straight into the response. SaveZoneData parses posted form
 * fields (per-day hours, exception dates and special dates) into an AvailabilityZone. It then
 * creates or updates the zone through API, can make it the default, and can move the users of an
 * old zone name to it. Zone-user lists are built as one-column DataTables, turned into markup by
 * GenerateDataSet with zoneUsersDataGrid_ItemDataBound, and written out; an event action's task
 * rights go the same way with taskrightsDataGrid_ItemDataBound. Both ItemDataBound handlers number
 * rows from the shared _gridCounter field, which only the task-rights path resets to 0 before
 * binding.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using SourceCode.Workflow.Management;

public partial class Management_Plugins_K2Server_Pages_PageAJAX : System.Web.UI.Page
{
    /// <summary>
    /// Returns "sel" when slot j falls inside any range of the chosen day's collection, with key as
    /// the range start and value as its end, both inclusive; otherwise it returns "notsel". Day
    /// numbers run from 1 = Sunday to 7 = Saturday, and each branch repeats the same test on its
    /// own collection. Example: with _monday holding {8: 12}, buildClassName(2, 10) and
    /// buildClassName(2, 12) give "sel", while buildClassName(2, 13) gives "notsel".
    /// </summary>
    private string buildClassName(int day, int j)
    {
        // Stays empty if the loop never runs, which is why each branch checks Count after its
        // loop.
        string bgColor = string.Empty;
        if (day == 1)
        {
            
            // Each pair is one range: the key is its first slot and the value its last.
            foreach (KeyValuePair<int, int> row in _sunday)
            {
                int key = row.Key;
                int val = row.Value;
                
                // A slot that is itself a range start or end, or lies strictly inside any range,
                // settles the answer right away.
                if (_sunday.ContainsKey(j) || _sunday.ContainsValue(j) || j > key && j < val)
                {
                    bgColor = "sel";
                    break;
                }
                // Reached only when j is not an endpoint of any range and not strictly inside this
                // one, so here it yields "notsel"; a later range that holds j still reaches the
                // break above and ends with "sel".
                if (j >= key && j <= val)
                {
                    bgColor = "sel";
                }
                else
                {
                    bgColor = "notsel";
                }
            }

            // An empty collection skips the loop, which would otherwise leave an empty string as
            // the result.
            if (_sunday.Count == 0)
                bgColor = "notsel";
        }
        else if (day == 2)
        {
            
            // Same test as the Sunday branch, run against _monday.
            foreach (KeyValuePair<int, int> row in _monday)
            {
                int key = row.Key;
                int val = row.Value;
                
                if (_monday.ContainsKey(j) || _monday.ContainsValue(j) || j > key && j < val)
                {
                    bgColor = "sel";
                    break;
                }
                if (j >= key && j <= val)
                {
                    bgColor = "sel";
                }
                else
                {
                    bgColor = "notsel";
                }
            }

            if (_monday.Count == 0)
                bgColor = "notsel";
        }
        else if (day == 3)
        {
            
            // Same test, run against _tuesday.
            foreach (KeyValuePair<int, int> row in _tuesday)
            {
                int key = row.Key;
                int val = row.Value;
                
                if (_tuesday.ContainsKey(j) || _tuesday.ContainsValue(j) || j > key && j < val)
                {
                    bgColor = "sel";
                    break;
                }
                if (j >= key && j <= val)
                {
                    bgColor = "sel";
                }
                else
                {
                    bgColor = "notsel";
                }
            }

            if (_tuesday.Count == 0)
                bgColor = "notsel";
        }
        else if (day == 4)
        {
            
            // Same test, run against _wednesday.
            foreach (KeyValuePair<int, int> row in _wednesday)
            {
                int key = row.Key;
                int val = row.Value;
                
                if (_wednesday.ContainsKey(j) || _wednesday.ContainsValue(j) || j > key && j < val)
                {
                    bgColor = "sel";
                    break;
                }

                if (j >= key && j <= val)
                {
                    bgColor = "sel";
                }
                else
                {
                    bgColor = "notsel";
                }
                
            }

            if (_wednesday.Count == 0)
                bgColor = "notsel";
        }
        else if (day == 5)
        {
            
            // Same test, run against _thursday.
            foreach (KeyValuePair<int, int> row in _thursday)
            {
                int key = row.Key;
                int val = row.Value;
                
                if (_thursday.ContainsKey(j) || _thursday.ContainsValue(j) || j > key && j < val)
                {
                    bgColor = "sel";
                    break;
                }
                if (j >= key && j <= val)
                {
                    bgColor = "sel";
                }
                else
                {
                    bgColor = "notsel";
                }
            }

            if (_thursday.Count == 0)
                bgColor = "notsel";
        }
        else if (day == 6)
        {
            
            // Same test, run against _friday.
            foreach (KeyValuePair<int, int> row in _friday)
            {
                int key = row.Key;
                int val = row.Value;
                
                if (_friday.ContainsKey(j) || _friday.ContainsValue(j) || j > key && j < val)
                {
                    bgColor = "sel";
                    break;
                }

                if (j >= key && j <= val)
                {
                    bgColor = "sel";
                }
                else
                {
                    bgColor = "notsel";
                }
            }

            if (_friday.Count == 0)
                bgColor = "notsel";
        }
        else if (day == 7)
        {
            
            // Same test, run against _saturday.
            foreach (KeyValuePair<int, int> row in _saturday)
            {
                int key = row.Key;
                int val = row.Value;
                
                if (_saturday.ContainsKey(j) || _saturday.ContainsValue(j) || j > key && j < val)
                {
                    bgColor = "sel";
                    break;
                }
                if (j >= key && j <= val)
                {
                    bgColor = "sel";
                }
                else
                {
                    bgColor = "notsel";
                }
            }

            if (_saturday.Count == 0)
                bgColor = "notsel";
        }
        else
        {
            // Any day number outside 1 to 7 has no collection and is never selected.
            bgColor = "notsel";
        }

        return bgColor;
    }

    /// <summary>
    /// Builds an AvailabilityZone from posted form values and saves it. Every list field is split
    /// on ';' and is expected to end with a trailing ';', so each loop stops at Length - 1 and
    /// skips the empty last piece. A missing GMTOffset, DefaultZone or list field makes Parse or
    /// Split throw before any API call, and the exception is rethrown to the caller.
    /// </summary>
    private void SaveZoneData()
    {
        try
        {
            SourceCode.Workflow.Management.AvailabilityZone av = new SourceCode.Workflow.Management.AvailabilityZone();
            string zoneName = Request.Form["ZoneName"];
            string originalZoneName = Request.Form["OriginalZoneName"];
            // Parsed with the current culture; a value outside the short range throws
            // OverflowException.
            short GMTOffset = short.Parse(Request.Form["GMTOffset"]);
            bool defaultzone = bool.Parse(Request.Form["DefaultZone"]);
            string descr = Request.Form["ZoneDesc"];
            string[] monday = Request.Form["Monday"].Split(";".ToCharArray());
            string[] tuesday = Request.Form["Tuesday"].Split(";".ToCharArray());
            string[] wednesday = Request.Form["Wednesday"].Split(";".ToCharArray());
            string[] thursday = Request.Form["Thursday"].Split(";".ToCharArray());
            string[] friday = Request.Form["Friday"].Split(";".ToCharArray());
            string[] saturday = Request.Form["Saturday"].Split(";".ToCharArray());
            string[] sunday = Request.Form["Sunday"].Split(";".ToCharArray());
            // Each exception date is "date - description". Each special date is "date - start -
            // end", optionally followed by " - description".
            string[] exceptionDates = Request.Form["ExceptionDates"].Split(";".ToCharArray());
            string[] specialDates = Request.Form["SpecialDates"].Split(";".ToCharArray());

            // An empty field splits into one empty piece, so Length > 1 means there is at least
            // one entry.
            if (exceptionDates.Length > 1)
            {
                for (int i = 0; i < exceptionDates.Length - 1; i++)
                {
                    // Splitting on " - " with its spaces keeps a dash-separated date in one piece.
                    // Only the second piece becomes the description, and an entry with no " - "
                    // has no index 1 and throws.
                    string date = exceptionDates[i].Split(new string[] { " - " }, StringSplitOptions.RemoveEmptyEntries)[0].ToString();
                    string desc = exceptionDates[i].Split(new string[] { " - " }, StringSplitOptions.RemoveEmptyEntries)[1].ToString();

                    SourceCode.Workflow.Management.AvailabilityDate d = new SourceCode.Workflow.Management.AvailabilityDate();
                    // DateTime.Parse uses the server's current culture, so the client must send
                    // dates in that culture's format.
                    d.WorkDate = DateTime.Parse(date);
                    d.IsNonWorkDate = true;
                    d.Description = desc;
                    av.AvailabilityDateList.Add(d);
                }

            }

            // Special dates mark working time on one particular day. The third piece is an end
            // time, not a length: the duration is computed as end minus start.
            if (specialDates.Length > 0)
            {
                for (int Key = 0; Key < specialDates.Length - 1; Key++)
                {
                    string[] Values = specialDates[Key].Split(new string[] { " - " }, StringSplitOptions.RemoveEmptyEntries);
                    string date = Values[0];
                    string time = Values[1];
                    string durat = Values[2];
                    string specDesc = string.Empty;
                    
                    // The description is optional, so an entry with only three pieces keeps an
                    // empty description.
                    if (Values.Length > 3)
                    {
                        specDesc = Values[3];
                    }
                    
                    SourceCode.Workflow.Management.AvailabilityDate d = new SourceCode.Workflow.Management.AvailabilityDate();
                    DateTime specialDate = DateTime.Parse(date);

                    // A start of "24:00" or "24.00" is treated as midnight for the work date,
                    // TimeOfDay and the duration arithmetic below.
                    if (string.Equals(time, "24:00", StringComparison.InvariantCultureIgnoreCase) ||
                        string.Equals(time, "24.00", StringComparison.InvariantCultureIgnoreCase))
                        time = "00:00";

                    TimeSpan specialTime = TimeSpan.Parse(time);
                    
                    // Seconds are dropped; only the start's hours and minutes are placed on the
                    // parsed date.
                    d.WorkDate = new DateTime(specialDate.Year, specialDate.Month, specialDate.Day, specialTime.Hours, specialTime.Minutes, 0);
                    d.IsNonWorkDate = false;
                    
                    d.TimeOfDay = specialTime;
                    durat = durat.Trim().TrimStart(' ').TrimEnd(' ').ToString();
                    
                    // An end of "24:00" or "24.00" means the end of the day. It is mapped to
                    // "00:00" so the branch below can compute the duration as 24 minus the start.
                    if (string.Equals(durat, "24:00", StringComparison.InvariantCultureIgnoreCase) ||
                        string.Equals(durat, "24.00", StringComparison.InvariantCultureIgnoreCase))
                        durat = "00:00";

                    double realDuration = 0;

                    // Example: start "09:00" with end "17:30" gives 17.5 - 9 = 8.5 hours. Start
                    // "13:00" with end "24:00" gives 24 - 13 = 11 hours. An end earlier than the
                    // start gives a negative duration.
                    if (durat == "00:00")
                    {
                        realDuration = 24 - TimeSpan.Parse(time.Trim()).TotalHours;
                    }
                    else
                    {
                        realDuration = TimeSpan.Parse(durat.Trim()).TotalHours - TimeSpan.Parse(time.Trim()).TotalHours;
                    }

                    d.Duration = TimeSpan.FromHours(realDuration);
                    d.Description = specDesc;
                    av.AvailabilityDateList.Add(d);
                    
                }

            }

            // Day values arrive with "." as the decimal point. Swapping in the server culture's
            // separator lets double.Parse, which uses the current culture, read "0.5" as one half
            // where the culture writes "0,5".
            string decimalSep = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            // Each day list is a flat run of four numbers per span: start hours, start fraction,
            // end hours, end fraction, where each fraction is already in hours and is added to its
            // whole part. Example: "8;0.5;17;0;" splits into five pieces. With i = 0 the start is
            // 8.5 h and the duration 17 - 8.5 = 8.5 h; i then becomes 3, the loop's i++ makes it
            // 4, and 4 < 4 ends the loop. A count that is not a multiple of four makes Parse or
            // the indexing throw.
            if (monday.Length > 1)
            {
                for (int i = 0; i < monday.Length - 1; i++)
                {
                    SourceCode.Workflow.Management.AvailabilityHours h = new SourceCode.Workflow.Management.AvailabilityHours();
                    h.WorkDay = DayOfWeek.Monday;

                    double MondayFromI = double.Parse(monday[i].Replace(".", decimalSep));
                    double MondayFromMins = double.Parse(monday[i + 1].Replace(".", decimalSep));
                    double MondayTillHours = double.Parse(monday[i + 2].Replace(".", decimalSep));
                    double MondayTillMins = double.Parse(monday[i + 3].Replace(".", decimalSep));
                    double MondayTimeOfDay = TimeSpan.FromHours(MondayFromI + MondayFromMins).TotalSeconds;
                    double MondayDuration = MondayTillHours + MondayTillMins - (MondayFromI + MondayFromMins);
                    double MondayDurationSec = TimeSpan.FromHours(MondayDuration).TotalSeconds;

                    h.TimeOfDay = TimeSpan.FromSeconds(MondayTimeOfDay);
                    h.Duration = TimeSpan.FromSeconds(MondayDurationSec);
                    av.AvailabilityHoursList.Add(h);
                    // Together with the loop's i++, this moves i to the first number of the next
                    // group of four.
                    i = i + 3;
                }
            }

            // Same four-number layout and arithmetic as Monday.
            if (tuesday.Length > 1)
            {
                for (int i = 0; i < tuesday.Length - 1; i++)
                {
                    SourceCode.Workflow.Management.AvailabilityHours h = new SourceCode.Workflow.Management.AvailabilityHours();
                    h.WorkDay = DayOfWeek.Tuesday;

                    double tueFromI = double.Parse(tuesday[i].Replace(".", decimalSep));
                    double tueFromMins = double.Parse(tuesday[i + 1].Replace(".", decimalSep));
                    double tueTillHours = double.Parse(tuesday[i + 2].Replace(".", decimalSep));
                    double tueTillMins = double.Parse(tuesday[i + 3].Replace(".", decimalSep));
                    double tueTimeOfDay = TimeSpan.FromHours(tueFromI + tueFromMins).TotalSeconds;
                    double tueDuration = tueTillHours + tueTillMins - (tueFromI + tueFromMins);
                    double tueDurationSec = TimeSpan.FromHours(tueDuration).TotalSeconds;

                    h.TimeOfDay = TimeSpan.FromSeconds(tueTimeOfDay);
                    h.Duration = TimeSpan.FromSeconds(tueDurationSec);
                    av.AvailabilityHoursList.Add(h);

                    i = i + 3;
                }
            }

            // Same four-number layout and arithmetic as Monday.
            if (wednesday.Length > 1)
            {
                for (int i = 0; i < wednesday.Length - 1; i++)
                {
                    SourceCode.Workflow.Management.AvailabilityHours h = new SourceCode.Workflow.Management.AvailabilityHours();
                    h.WorkDay = DayOfWeek.Wednesday;

                    double wedFromI = double.Parse(wednesday[i].Replace(".", decimalSep));
                    double wedFromMins = double.Parse(wednesday[i + 1].Replace(".", decimalSep));
                    double wedTillHours = double.Parse(wednesday[i + 2].Replace(".", decimalSep));
                    double wedTillMins = double.Parse(wednesday[i + 3].Replace(".", decimalSep));
                    double wedTimeOfDay = TimeSpan.FromHours(wedFromI + wedFromMins).TotalSeconds;
                    double wedDuration = wedTillHours + wedTillMins - (wedFromI + wedFromMins);
                    double wedDurationSec = TimeSpan.FromHours(wedDuration).TotalSeconds;

                    h.TimeOfDay = TimeSpan.FromSeconds(wedTimeOfDay);
                    h.Duration = TimeSpan.FromSeconds(wedDurationSec);
                    av.AvailabilityHoursList.Add(h);

                    i = i + 3;
                }
            }

            // Same four-number layout and arithmetic as Monday.
            if (thursday.Length > 1)
            {
                for (int i = 0; i < thursday.Length - 1; i++)
                {
                    SourceCode.Workflow.Management.AvailabilityHours h = new SourceCode.Workflow.Management.AvailabilityHours();
                    h.WorkDay = DayOfWeek.Thursday;

                    double thuFromI = double.Parse(thursday[i].Replace(".", decimalSep));
                    double thuFromMins = double.Parse(thursday[i + 1].Replace(".", decimalSep));
                    double thuTillHours = double.Parse(thursday[i + 2].Replace(".", decimalSep));
                    double thuTillMins = double.Parse(thursday[i + 3].Replace(".", decimalSep));
                    double thuTimeOfDay = TimeSpan.FromHours(thuFromI + thuFromMins).TotalSeconds;
                    double thuDuration = thuTillHours + thuTillMins - (thuFromI + thuFromMins);
                    double thuDurationSec = TimeSpan.FromHours(thuDuration).TotalSeconds;

                    h.TimeOfDay = TimeSpan.FromSeconds(thuTimeOfDay);
                    h.Duration = TimeSpan.FromSeconds(thuDurationSec);
                    av.AvailabilityHoursList.Add(h);

                    i = i + 3;
                }
            }

            // Same four-number layout and arithmetic as Monday.
            if (friday.Length > 1)
            {
                for (int i = 0; i < friday.Length - 1; i++)
                {
                    SourceCode.Workflow.Management.AvailabilityHours h = new SourceCode.Workflow.Management.AvailabilityHours();
                    h.WorkDay = DayOfWeek.Friday;

                    double friFromI = double.Parse(friday[i].Replace(".", decimalSep));
                    double friFromMins = double.Parse(friday[i + 1].Replace(".", decimalSep));
                    double friTillHours = double.Parse(friday[i + 2].Replace(".", decimalSep));
                    double friTillMins = double.Parse(friday[i + 3].Replace(".", decimalSep));
                    double friTimeOfDay = TimeSpan.FromHours(friFromI + friFromMins).TotalSeconds;
                    double friDuration = friTillHours + friTillMins - (friFromI + friFromMins);
                    double friDurationSec = TimeSpan.FromHours(friDuration).TotalSeconds;

                    h.TimeOfDay = TimeSpan.FromSeconds(friTimeOfDay);
                    h.Duration = TimeSpan.FromSeconds(friDurationSec);
                    av.AvailabilityHoursList.Add(h);

                    i = i + 3;
                }
            }

            // Same four-number layout and arithmetic as Monday.
            if (saturday.Length > 1)
            {
                for (int i = 0; i < saturday.Length - 1; i++)
                {
                    SourceCode.Workflow.Management.AvailabilityHours h = new SourceCode.Workflow.Management.AvailabilityHours();
                    h.WorkDay = DayOfWeek.Saturday;

                    double satFromI = double.Parse(saturday[i].Replace(".", decimalSep));
                    double satFromMins = double.Parse(saturday[i + 1].Replace(".", decimalSep));
                    double satTillHours = double.Parse(saturday[i + 2].Replace(".", decimalSep));
                    double satTillMins = double.Parse(saturday[i + 3].Replace(".", decimalSep));
                    double satTimeOfDay = TimeSpan.FromHours(satFromI + satFromMins).TotalSeconds;
                    double satDuration = satTillHours + satTillMins - (satFromI + satFromMins);
                    double satDurationSec = TimeSpan.FromHours(satDuration).TotalSeconds;

                    h.TimeOfDay = TimeSpan.FromSeconds(satTimeOfDay);
                    h.Duration = TimeSpan.FromSeconds(satDurationSec);
                    av.AvailabilityHoursList.Add(h);

                    i = i + 3;
                }
            }

            // Same four-number layout and arithmetic as Monday.
            if (sunday.Length > 1)
            {
                for (int i = 0; i < sunday.Length - 1; i++)
                {
                    SourceCode.Workflow.Management.AvailabilityHours h = new SourceCode.Workflow.Management.AvailabilityHours();
                    h.WorkDay = DayOfWeek.Sunday;

                    double sunFromI = double.Parse(sunday[i].Replace(".", decimalSep));
                    double sunFromMins = double.Parse(sunday[i + 1].Replace(".", decimalSep));
                    double sunTillHours = double.Parse(sunday[i + 2].Replace(".", decimalSep));
                    double sunTillMins = double.Parse(sunday[i + 3].Replace(".", decimalSep));
                    double sunTimeOfDay = TimeSpan.FromHours(sunFromI + sunFromMins).TotalSeconds;
                    double sunDuration = sunTillHours + sunTillMins - (sunFromI + sunFromMins);
                    double sunDurationSec = TimeSpan.FromHours(sunDuration).TotalSeconds;

                    h.TimeOfDay = TimeSpan.FromSeconds(sunTimeOfDay);
                    h.Duration = TimeSpan.FromSeconds(sunDurationSec);
                    av.AvailabilityHoursList.Add(h);

                    i = i + 3;
                }
            }

            // av carries the new name, while the existence check and ZoneSave below use the posted
            // original name, so an edited zone is looked up by the name it had before the edit.
            av.ZoneName = zoneName;
            av.ZoneGMTOffset = GMTOffset;
            av.ZoneDescription = descr;
            av.DefaultZone = bool.Parse(Request.Form["DefaultZone"]);

            if (API.ZoneExists(originalZoneName))
            {
                API.ZoneSave(originalZoneName, av);
            }
            else
            {
                API.ZoneCreateNew(av);
            }

            // Runs after the save or create, so a zone with av.ZoneName already exists when it is
            // made the default.
            if (defaultzone)
            {
                API.ZoneSetDefault(av.ZoneName);
            }

            // OldZoneName is optional. When it is present and non-empty, every user that API lists
            // for that zone is set to the new zone name.
            string oldZoneName = string.Empty;

            if (Request.Form["OldZoneName"] != null)
            {
                oldZoneName = Request.Form["OldZoneName"];
            }

            if (oldZoneName != string.Empty)
            {
                List<string> users = API.ZoneListUsers(oldZoneName);
                for (int i = 0; i < users.Count; i++)
                {
                    API.UserSetZone(users[i], zoneName);
                }
            }
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Returns the users that API lists for the posted ZoneName. Callers read Count directly, so a
    /// null result would throw in the caller.
    /// </summary>
    private List<string> GetZoneUsers()
    {
        try
        {
            List<string> users = null;
            users = API.ZoneListUsers(Request.Form["ZoneName"]);
            return users;
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Same steps as ListZoneUsers: collect the posted zone's users, bind them to the zone-user
    /// grid, and write the markup as the reply.
    /// </summary>
    private void LoadZoneUsers()
    {
        try
        {
            DataTable dt = GenZoneUserDataTable();
            DefZone = GetDefaultZone();
            List<string> users = GetZoneUsers();

            for (int i = 0; i < users.Count; i++)
            {
                AddZoneUsersData(ref dt, users[i], Request.Form["ZoneName"]);
            }

            // GenerateDataSet binds the table with the given ItemDataBound handler and returns
            // markup, which is written unencoded into the response.
            string table = GenerateDataSet(dt, new System.Web.UI.WebControls.DataGridItemEventHandler(zoneUsersDataGrid_ItemDataBound), "tbZone", Unit.Percentage(100));
            Response.Write(table);
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// The single UsersGroups column is what the zone-user grids render and what
    /// AddZoneUsersToMainGrid filters on by name.
    /// </summary>
    private DataTable GenZoneUserDataTable()
    {
        try
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("UsersGroups");
            return dt;
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// With write set, renders a zone dropdown into the response and returns null; without it,
    /// returns the zone list, so callers must not use the result in the write case.
    /// </summary>
    private List<string> GetAllAvailableZones(bool write)
    {
        try
        {
            List<string> zones = new List<string>();
            zones = API.ZoneListAll();
            
            if (write)
            {
                string defaultZone = API.ZoneGetDefault();

                HtmlSelect select = new HtmlSelect();
                // Added as a plain string, so this option's text and value are both the NoZone
                // resource text, which SaveZoneUsers compares posted zones against.
                select.Items.Add(Resources.Management.NoZone);
                
                for (int i = 0; i < zones.Count; i++)
                {
                    ListItem li = new ListItem();
                    li.Text = zones[i];
                    li.Value = zones[i];

                    select.Items.Add(li);
                }

                // The id and the onchange hook tie the control to client script that reloads the
                // user list whenever the selection changes.
                select.Attributes.Add("id", "ddZones");
                select.Attributes.Add("onchange", "javascript:ListZoneUsers();");
                select.Style.Add(HtmlTextWriterStyle.Width, "98%");

                // The control is rendered to a string rather than added to the page, because the
                // AJAX reply is written by hand.
                StringWriter stringWrite = new StringWriter();
                HtmlTextWriter htmlWrite = new HtmlTextWriter(stringWrite);
                select.RenderControl(htmlWrite);
                string zoneList = stringWrite.ToString();
                Response.Write(zoneList);
                return null;
            }

            return zones;
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    private string GetDefaultZone()
    {
        try
        {
            return API.ZoneGetDefault();
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Besides returning the user's zone, each call refreshes DefZone and _availZones, so every
    /// lookup makes two more API calls.
    /// </summary>
    private string GetUserZone(string userName)
    {
        DefZone = GetDefaultZone();
        _availZones = GetAllAvailableZones(false);
        string userzone = API.UserGetZone(userName);
        return userzone;
    }

    /// <summary>
    /// Lists the users of the posted ZoneName as an HTML grid; SaveZoneUsers calls it to return the
    /// refreshed list.
    /// </summary>
    private void ListZoneUsers()
    {
        try
        {
            DataTable dt = GenZoneUserDataTable();
            DefZone = GetDefaultZone();
            List<string> users = GetZoneUsers();

            for (int i = 0; i < users.Count; i++)
            {
                AddZoneUsersData(ref dt, users[i], Request.Form["ZoneName"]);
            }

            string table = GenerateDataSet(dt, new System.Web.UI.WebControls.DataGridItemEventHandler(zoneUsersDataGrid_ItemDataBound), "tbZone", Unit.Percentage(100));
            Response.Write(table);
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// The header cell gets the user-name label. Each data row gets id row_N and a clickable div
    /// userName_N, where N is _gridCounter at bind time; the click passes N + 1 and the encoded
    /// name to higlightZoneUser.
    /// </summary>
    private void zoneUsersDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int count = e.Item.Cells.Count;
        DataGridItem row = e.Item;

        if (e.Item.ItemType == ListItemType.Header)
        {
            row.Cells[0].Text = Resources.Management.hdrUserName;
            row.Cells[0].Font.Bold = false;
            row.Cells[0].HorizontalAlign = HorizontalAlign.Left;
        }

        if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.SelectedItem)
        {
            row.ID = "row_" + _gridCounter;
            int cnt = _gridCounter + 1;

            HtmlGenericControl div1 = new HtmlGenericControl();
            div1.TagName = "div";
            div1.Attributes.Add("id", "userName_" + _gridCounter);
            // JavaScriptStringEncode escapes quotes and backslashes, so a name with an apostrophe
            // cannot end the quoted argument early.
            div1.Attributes.Add("onclick", "javascript:higlightZoneUser(" + cnt + ", '" + System.Web.HttpUtility.JavaScriptStringEncode(row.Cells[0].Text) + "');");
            row.Cells[0].Controls.Add(div1);
            row.Cells[0].HorizontalAlign = HorizontalAlign.Left;
            row.Cells[0].Width = Unit.Percentage(70);
            // Once a cell has child controls it renders them instead of its Text, so the name is
            // copied into the div to stay visible.
            div1.InnerText = row.Cells[0].Text;

            // Counts data rows so ids stay unique within one grid. The zone-user methods here do
            // not reset it, unlike GetListOfTaskRightsPerEvent.
            _gridCounter++;
        }
    }

    /// <summary>
    /// Only the user name reaches the row. The GetUserZone call still refreshes DefZone and
    /// _availZones once for each user added.
    /// </summary>
    private void AddZoneUsersData(ref DataTable dtZone, string username, string zone)
    {
        string groupname = GetUserZone(username);
        DataRow row = dtZone.NewRow();
        row[0] = username;
        dtZone.Rows.Add(row);
    }

    /// <summary>
    /// UserList holds "name☺zone" entries, each followed by ';'. Pass one clears every current user
    /// of each zone named in the list, and pass two assigns each listed name to its zone. Clearing
    /// first means a user left out of a zone, or set to the NoZone label, ends with no zone, and no
    /// later delete undoes an assignment. Example: "alice☺Z1;" clears all of Z1's users, then sets
    /// alice back to Z1.
    /// </summary>
    private void SaveZoneUsers()
    {
        string[] users = Request.Form["UserList"].Split(";".ToCharArray());

        //first check if any user zone has been cleared, need to first remove all the rights before adding new ones for null items to take effect
        for (int i = 0; i < users.Length - 1; i++)
        {
            // An entry without '☺' has no index 1 and throws.
            string[] values = users[i].Split("☺".ToCharArray());
            string name = values[0].ToString();
            string zone = values[1].ToString();
            List<string> users2 = API.ZoneListUsers(values[1]);

            for (int j = 0; j < users2.Count; j++)
            {
                API.UserDeleteZone(users2[j]);
            }
        }

        for (int i = 0; i < users.Length - 1; i++)
        {
            string[] values = users[i].Split("☺".ToCharArray());
            string name = values[0].ToString();
            string zone = values[1].ToString();

            // Entries with the NoZone label or an empty name are cleared in pass one but never
            // reassigned.
            if (zone != Resources.Management.NoZone && name != string.Empty)
            {
                API.UserSetZone(name, zone);
            }
        }

        ListZoneUsers();
    }

    /// <summary>
    /// Searches users by the posted GroupName, UserName and Email and shows them in the zone-user
    /// grid. The Zone column exists only because AddSOUMDataToDataTable writes a zone into column
    /// 1; it is removed before rendering, so only names appear.
    /// </summary>
    private void FindZoneUsers()
    {
        DefZone = GetDefaultZone();
        _availZones = GetAllAvailableZones(false);
        DataTable dt = GenZoneUserDataTable();
        dt.Columns.Add("Zone");
        AddSOUMDataToDataTable(ref dt, "", Request.Form["GroupName"], Request.Form["UserName"], "", Request.Form["Email"], "", true);
        dt.Columns.RemoveAt(1);
        string table = GenerateDataSet(dt, new System.Web.UI.WebControls.DataGridItemEventHandler(zoneUsersDataGrid_ItemDataBound), "tbZone", Unit.Percentage(100));
        Response.Write(table);
    }

    /// <summary>
    /// Merges the zone's current users with the names already shown on the client, adding each
    /// posted name only if it is not already in the table.
    /// </summary>
    private void AddZoneUsersToMainGrid()
    {
        DataTable dt = GenZoneUserDataTable();
        DefZone = GetDefaultZone();
        List<string> users = GetZoneUsers();

        for (int i = 0; i < users.Count; i++)
        {
            AddZoneUsersData(ref dt, users[i], Request.Form["ZoneName"]);
        }

        // Here '☺' separates entries and ';' separates the fields within one, the reverse of the
        // UserList format SaveZoneUsers reads. The first field is the name.
        string[] existing = Request.Form["UserList"].Split("☺".ToCharArray());
        
        for (int i = 0; i < existing.Length - 1; i++)
        {
            string[] values = existing[i].Split(";".ToCharArray());
            // Select takes a filter expression, so single quotes are doubled: a name x'y becomes
            // 'x''y' instead of ending the literal early.
            if (dt.Select("UsersGroups = '" + values[0].Replace("'", "''") + "'").Length == 0)
                AddZoneUsersData(ref dt, values[0], Request.Form["ZoneName"]);
        }

        string table = GenerateDataSet(dt, new System.Web.UI.WebControls.DataGridItemEventHandler(zoneUsersDataGrid_ItemDataBound), "tbZone", Unit.Percentage(100));
        Response.Write(table);
    }

    private void DeleteZone()
    {
        try
        {
            API.ZoneDelete(Request.Form["ZoneName"]);
        }
        catch (Exception ex)
        {
            throw ex;
        }
    }

    /// <summary>
    /// Casts the current user's identity to WindowsIdentity, which throws InvalidCastException
    /// under non-Windows authentication. The caller owns the returned context and must call Undo or
    /// dispose it to return to the process identity.
    /// </summary>
    private System.Security.Principal.WindowsImpersonationContext Impersonate()
    {
        System.Security.Principal.IIdentity id = System.Web.HttpContext.Current.User.Identity;
        System.Security.Principal.WindowsIdentity wi = (System.Security.Principal.WindowsIdentity)id;

        return wi.Impersonate();
    }

    /// <summary>
    /// Fills dtSoum, which needs a name column at 0 and a zone column at 1, and returns the same
    /// table. Users are searched when a name or an email is given, and the anonymous user is added
    /// when the name matches its label. Groups are listed only when name is null and a group is
    /// given.
    /// </summary>
    private DataTable AddSOUMDataToDataTable(ref DataTable dtSoum, string userName, string group, string name, string desc, string email, string manager, bool includeFieldType)
    {
        if (!string.IsNullOrEmpty(name) || !string.IsNullOrEmpty(email))
        {
            var users = FindSOUMUsers(group, name, desc, email, manager);

            foreach (SourceCode.Hosting.Server.Interfaces.IUser u in users)
            {
                DataRow row = dtSoum.NewRow();
                string userFullName = u.UserID;

                string zoneName = API.UserGetZone(userFullName);

                row[0] = userFullName;
                // A null or empty zone is stored as "", so the grid never shows a null cell.
                row[1] = zoneName != string.Empty && zoneName != null ? zoneName : "";
                
                dtSoum.Rows.Add(row);
            }
        }

        if (name != null)
        {
            // A case-insensitive substring test, run after removing '*' from the search text. If
            // name is "" or "*", the stripped text is empty, Contains("") is true, and the
            // anonymous row is added.
            if (Resources.Management.userAnonymous.ToLower().Contains(name.Replace("*", "").ToLower()))
            {
                //FindSOUMUsers only returns users idrectly from SOUM.  All users from external sources are handled like this.
                string zoneName = API.UserGetZone(Resources.Management.userAnonymous);

                DataRow row1 = dtSoum.NewRow();
                row1[0] = Resources.Management.userAnonymous;
                row1[1] = zoneName != string.Empty && zoneName != null ? zoneName : "";
                
                dtSoum.Rows.Add(row1);
            }
        }
        else if (string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(group))
        {
            // Groups are listed with an empty zone column.
            var groups = FindSOUMGroups(group, name, desc);

            foreach (SourceCode.Hosting.Server.Interfaces.IGroup g in groups)
            {
                DataRow row = dtSoum.NewRow();
                string groupName = g.GroupID;

                row[0] = groupName;
                row[1] = "";
                dtSoum.Rows.Add(row);
            }
        }
        return dtSoum;
    }

    /// <summary>
    /// Writes the name, false and the type into the first three columns of dt, in that order.
    /// </summary>
    private void AddExistingTaskRightsToDataTable(ref DataTable dt, string userName, string type)
    {
        DataRow row = dt.NewRow();
        row[0] = userName;
        row[1] = false;
        row[2] = type;
        dt.Rows.Add(row);
    }

    /// <summary>
    /// Reads EventID and ActionName from the form; int.Parse throws on a missing or non-numeric
    /// EventID. Every actioner that is not a user is labelled as a role. _gridCounter is reset so
    /// rows number from row_0 and the client script can address checkboxes by index.
    /// </summary>
    private void GetListOfTaskRightsPerEvent(string activityName)
    {
        DataTable dt = GenerateTaskRightsDataTable();
        ActionRights ars = new ActionRights();
        ars = API.GetActionRights(int.Parse(Request.Form["EventID"]), Request.Form["ActionName"]);

        foreach (ActionRight ur in ars)
        {
            string type = string.Empty;
            if (ur.Actioner.ActionerType == ActionerType.User)
            {
                type = Resources.Management.typeUser;
            }
            else
            {
                type = Resources.Management.typeRole;
            }
            AddTaskRightsToDataTable(ref dt, ur.Actioner.Name, ur.Execute, ur.Denied, type);
        }

        _gridCounter = 0;
        string table = GenerateDataSet(dt, new System.Web.UI.WebControls.DataGridItemEventHandler(taskrightsDataGrid_ItemDataBound), "tbTaskRights", Unit.Percentage(100));
        Response.Write(table);
    }

    /// <summary>
    /// The column order is fixed, because AddTaskRightsToDataTable and
    /// taskrightsDataGrid_ItemDataBound address columns by positions 0 to 4. The Boolean columns
    /// bind as "True"/"False" text, which the grid handler parses back.
    /// </summary>
    private DataTable GenerateTaskRightsDataTable()
    {
        DataTable dt = new DataTable();
        dt.Columns.Add("Roles");
        dt.Columns.Add("Update", System.Type.GetType("System.Boolean"));
        dt.Columns.Add("Execute", System.Type.GetType("System.Boolean"));
        dt.Columns.Add("Denied", System.Type.GetType("System.Boolean"));
        dt.Columns.Add("Type");
        return dt;
    }

    /// <summary>
    /// User names get the SecurityLabel prefix unless they already contain it; role names are left
    /// as they are. Update is always stored as false.
    /// </summary>
    private void AddTaskRightsToDataTable(ref DataTable dt, string roleName, bool execute, bool denied, string type)
    {
        DataRow row = dt.NewRow();
        if (roleName.Contains(SecurityLabel))
        {
            row[0] = roleName;
        }
        else if(type == Resources.Management.typeRole)
        {
            row[0] = roleName;
        }
        else
        {
            row[0] = SecurityLabel + roleName;
        }
        
        row[1] = false;
        row[2] = execute;
        row[3] = denied;
        row[4] = type;
        dt.Rows.Add(row);


    }

    /// <summary>
    /// Header cells get resource labels, and the Update header is left blank. Each data row gets a
    /// name div and three checkboxes whose ids end in _gridCounter, so client script can match
    /// row_N, chkExecute_N, chkDenied_N and type_N.
    /// </summary>
    private void taskrightsDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int count = e.Item.Cells.Count;
        DataGridItem row = e.Item;

        if (e.Item.ItemType == ListItemType.Header)
        {
            row.Cells[0].Text = Resources.Management.hdrUserGroup;
            row.Cells[0].Font.Bold = false;
            row.Cells[0].HorizontalAlign = HorizontalAlign.Left;

            row.Cells[1].Text = "";

            row.Cells[2].Text = Resources.Management.hdrExecute;
            row.Cells[2].Font.Bold = false;
            row.Cells[2].HorizontalAlign = HorizontalAlign.Center;

            row.Cells[3].Text = Resources.Management.hdrDenied;
            row.Cells[3].Font.Bold = false;
            row.Cells[3].HorizontalAlign = HorizontalAlign.Center;

            row.Cells[4].Text = Resources.Management.hdrType;
            row.Cells[4].Font.Bold = false;
            row.Cells[4].HorizontalAlign = HorizontalAlign.Left;
        }

        if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.SelectedItem)
        {
            row.ID = "row_" + _gridCounter;

            HtmlGenericControl div1 = new HtmlGenericControl();
            div1.TagName = "div";
            div1.Attributes.Add("id", "userName_" + _gridCounter);
            row.Cells[0].Controls.Add(div1);
            row.Cells[0].HorizontalAlign = HorizontalAlign.Left;
            div1.InnerText = row.Cells[0].Text;

            //Setting View column
            HtmlInputCheckBox checkView = new HtmlInputCheckBox();
            checkView.Attributes.Add("id", "chkView_" + _gridCounter);
            // The Update checkbox is rendered hidden but still carries its bound value.
            checkView.Style.Add(HtmlTextWriterStyle.Display, "none");
            row.Cells[1].Controls.Add(checkView);
            row.Cells[1].HorizontalAlign = HorizontalAlign.Center;
            // Text still holds the bound "True"/"False" after the control is added; Boolean.Parse
            // throws on any other text.
            checkView.Checked = Boolean.Parse(row.Cells[1].Text);

            //Setting Execute column
            HtmlInputCheckBox checkExecute = new HtmlInputCheckBox();
            checkExecute.Attributes.Add("id", "chkExecute_" + _gridCounter);
            // Passing the row index lets ExecuteClicked find that row's matching chkDenied_N.
            checkExecute.Attributes.Add("onclick", "javascript:ExecuteClicked('" + _gridCounter + "')");
            row.Cells[2].Controls.Add(checkExecute);
            row.Cells[2].HorizontalAlign = HorizontalAlign.Center;
            checkExecute.Checked = Boolean.Parse(row.Cells[2].Text);

            //Setting denied column
            HtmlInputCheckBox checkDenied = new HtmlInputCheckBox();
            checkDenied.Attributes.Add("id", "chkDenied_" + _gridCounter);
            // Passing the row index lets DeniedClicked find that row's matching chkExecute_N.
            checkDenied.Attributes.Add("onclick", "javascript:DeniedClicked('" + _gridCounter + "')");
            row.Cells[3].Controls.Add(checkDenied);
            row.Cells[3].HorizontalAlign = HorizontalAlign.Center;
            checkDenied.Checked = Boolean.Parse(row.Cells[3].Text);

            HtmlGenericControl div2 = new HtmlGenericControl();
            div2.TagName = "div";
            div2.Attributes.Add("id", "type_" + _gridCounter);
            row.Cells[4].Controls.Add(div2);
            row.Cells[4].HorizontalAlign = HorizontalAlign.Left;
            // Copied into the div because a cell with child controls no longer renders its Text.
            div2.InnerText = row.Cells[4].Text;

            // Incremented only for data rows, so the header does not use up an index.
            _gridCounter++;
        }
    }
}
