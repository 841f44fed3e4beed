/*
 * Loads an availability zone named in the posted form and writes its weekly working hours straight
 * into the response as an HTML grid of 48 half-hour rows by weekday, followed by hidden inputs
 * holding the zone's description, offset, non-work dates, special dates and default flag.
 * PopZoneArrays turns each weekday's hours into slot ranges in the seven day dictionaries, and
 * IsWorkingTimeslot reads them back while BuildScheduleControl emits each cell. LoadZone runs
 * those two steps in that order. The class also binds two user/group data grids, giving every
 * row's elements numbered ids from the shared _gridCounter, and merges selected users into a
 * DataTable. Older string builders for a day/time grid pick a cell class from _loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Globalization;
using System.Data;
using SourceCode.Workflow.Management;
using SourceCode.WorkSpace.Web.BOL;

public partial class Management_Plugins_K2Server_Pages_PageAJAX : Page
{
    /// <summary>
    /// Set to true only by LoadZone; buildTable uses it to choose between the fixed "notsel" class
    /// and the result of buildClassName.
    /// </summary>
    private bool _loading = false;
    /// <summary>
    /// Running row number shared by both ItemDataBound handlers and bumped once per data row, so
    /// ids such as row_0, userName_0 and chkSelected_0 stay distinct within one grid. If both grids
    /// bind on the same page instance, the second grid's numbers continue where the first stopped.
    /// </summary>
    protected int _gridCounter = 0;

    /// <summary>
    /// Each day maps a starting half-hour slot (0 to 47) to its last slot, inclusive. PopZoneArrays
    /// fills them and IsWorkingTimeslot reads them, so they stay null until PopZoneArrays has run.
    /// </summary>
    private Dictionary<int, int> _monday = null;
    private Dictionary<int, int> _tuesday = null;
    private Dictionary<int, int> _wednesday = null;
    private Dictionary<int, int> _thursday = null;
    private Dictionary<int, int> _friday = null;
    private Dictionary<int, int> _saturday = null;
    private Dictionary<int, int> _sunday = null;
    /// <summary>
    /// These strings are filled by PopZoneArrays and written HTML-encoded into hidden inputs by
    /// BuildScheduleControl. The two date lists are built as "entry;entry;" strings, each entry
    /// ending with ';'.
    /// </summary>
    private string _zoneDesc = "";
    private string _zoneOffset = "";
    private string _zoneExDates = "";
    private string _zoneSpecDates = "";
    private bool _isDefaultZone = false;

    /// <summary>
    /// Every access returns WorkflowManagement.Instance; nothing is cached on the page.
    /// </summary>
    private WorkflowManagement API
    {
        get { return WorkflowManagement.Instance; }
    }

    /// <summary>
    /// Header cells get localized titles. Each data row's three bound texts are moved into a named
    /// div, a checkbox and a second named div, so the ids carry the row number from _gridCounter.
    /// </summary>
    private void usersDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int cellCount = e.Item.Cells.Count;

        DataGridItem dgItem = e.Item;
        // The header row is the only row that sets text here; the middle column is narrowed to one
        // pixel so the checkbox column takes little space.
        if (e.Item.ItemType == ListItemType.Header)
        {
            //first cell
            dgItem.Cells[0].Text = Resources.Management.hdrUserGroup;
            dgItem.Cells[0].Font.Bold = false;
            dgItem.Cells[0].HorizontalAlign = HorizontalAlign.Left;
            //second cell
            dgItem.Cells[1].Text = "";
            dgItem.Cells[1].Font.Bold = false;
            dgItem.Cells[1].HorizontalAlign = HorizontalAlign.Center;
            dgItem.Cells[1].Width = Unit.Pixel(1);
            //third cell
            dgItem.Cells[2].Text = Resources.Management.hdrType;
            dgItem.Cells[2].Font.Bold = false;
            dgItem.Cells[2].HorizontalAlign = HorizontalAlign.Left;
        }

        if (e.Item.ItemType == ListItemType.Item ||
            e.Item.ItemType == ListItemType.AlternatingItem ||
            e.Item.ItemType == ListItemType.SelectedItem)
        {
            // Reads _gridCounter before the increment at the end of this block, so the row id,
            // both div ids and the checkbox id of one row all share the same number.
            dgItem.ID = "row_" + _gridCounter;

            #region USER NAME CELL
            // The div's text is copied from the cell's bound text, so the displayed name sits
            // inside an element the page can find by id, for example "userName_3".
            HtmlGenericControl divTag = new HtmlGenericControl();
            divTag.TagName = "div";
            divTag.Attributes.Add("id", "userName_" + _gridCounter);
            
            dgItem.Cells[0].Controls.Add(divTag);
            dgItem.Cells[0].HorizontalAlign = HorizontalAlign.Left;
            
            divTag.InnerText = dgItem.Cells[0].Text;
            #endregion

            #region CHECKBOX CELL
            HtmlInputCheckBox cellCheckbox = new HtmlInputCheckBox();
            cellCheckbox.Attributes.Add("id", "chkSelected_" + _gridCounter);
            cellCheckbox.Style.Add(HtmlTextWriterStyle.Width, "1px");
            
            dgItem.Cells[1].Controls.Add(cellCheckbox);
            dgItem.Cells[1].HorizontalAlign = HorizontalAlign.Center;
            dgItem.Cells[1].Width = Unit.Pixel(0);

            // The second column must be bound to "True" or "False" (case ignored); any other text
            // makes bool.Parse throw a FormatException and stops the binding.
            cellCheckbox.Checked = bool.Parse(dgItem.Cells[1].Text);
            #endregion

            #region GROUP TYPE CELL
            HtmlGenericControl divTag2 = new HtmlGenericControl();
            divTag2.TagName = "div";
            divTag2.Attributes.Add("id", "Type_" + _gridCounter);

            dgItem.Cells[2].Controls.Add(divTag2);
            dgItem.Cells[2].HorizontalAlign = HorizontalAlign.Left;

            divTag2.InnerText = dgItem.Cells[2].Text;
            #endregion

            // Only item, alternating and selected rows reach here, so header and footer rows never
            // consume a number.
            _gridCounter++;
        }
    }

    /// <summary>
    /// Works like usersDataGrid_ItemDataBound but for a two-column grid: there is no type column,
    /// and each row's checkbox is rendered but hidden.
    /// </summary>
    private void secusersDataGrid_ItemDataBound(object sender, DataGridItemEventArgs e)
    {
        int cellCount = e.Item.Cells.Count;

        DataGridItem dgItem = e.Item;
        if (e.Item.ItemType == ListItemType.Header)
        {
            //first cell
            dgItem.Cells[0].Text = Resources.Management.hdrUserGroup;
            dgItem.Cells[0].Font.Bold = false;
            dgItem.Cells[0].HorizontalAlign = HorizontalAlign.Left;
            //second cell
            dgItem.Cells[1].Text = "";
            dgItem.Cells[1].Font.Bold = false;
            dgItem.Cells[1].HorizontalAlign = HorizontalAlign.Center;
            dgItem.Cells[1].Width = Unit.Pixel(0);
        }

        if (e.Item.ItemType == ListItemType.Item ||
            e.Item.ItemType == ListItemType.AlternatingItem ||
            e.Item.ItemType == ListItemType.SelectedItem)
        {
            dgItem.ID = "row_" + _gridCounter;

            #region USER NAME CELL
            HtmlGenericControl divTag = new HtmlGenericControl();
            divTag.TagName = "div";
            divTag.Attributes.Add("id", "userName_" + _gridCounter);

            dgItem.Cells[0].Controls.Add(divTag);
            dgItem.Cells[0].HorizontalAlign = HorizontalAlign.Left;

            divTag.InnerText = dgItem.Cells[0].Text;
            #endregion

            #region CHECKBOX CELL
            HtmlInputCheckBox cellCheckbox = new HtmlInputCheckBox();
            cellCheckbox.Attributes.Add("id", "chkSelected_" + _gridCounter);
            // The checkbox stays in the markup with display:none, so its id and checked state are
            // still there while the user sees only the name.
            cellCheckbox.Style.Add(HtmlTextWriterStyle.Display, "none");

            dgItem.Cells[1].Controls.Add(cellCheckbox);
            dgItem.Cells[1].HorizontalAlign = HorizontalAlign.Center;
            dgItem.Cells[1].Width = Unit.Percentage(0);

            cellCheckbox.Checked = bool.Parse(dgItem.Cells[1].Text);
            #endregion

            _gridCounter++;
        }
    }

    private string AddSOUMUsers()
    {
        return "";
    }

    /// <summary>
    /// Each entry is "name;type", or "name☺type" when the first split gives one part; the name goes
    /// into column 0 and the type into the last column. A name already present in the UsersGroups
    /// column is skipped. Rows are added to the table passed in.
    /// </summary>
    private void AddSelectedUsersToTable(ref DataTable dtActionUserList, string[] selectedUsers)
    {
        // The loop stops before the last element, so an array of length one or zero adds nothing.
        for (int i = 0; i < selectedUsers.Length - 1; i++)
        {
            bool userAlreadyExists = false;
            // An entry with no ';' and no '☺' falls through to the second split unchanged, so both
            // name and type become the whole entry.
            string[] userGroup = selectedUsers[i].Split(";".ToCharArray());
            string userType = string.Empty;
            if (userGroup.Length < 2)
            {
                //This is here to fix the BUG 12424:if user-name consists of the ";" UserManagement will throw an error, (the ";" replaced with "☺").
                userGroup = selectedUsers[i].Split("☺".ToCharArray());
                userType = userGroup[userGroup.Length - 1];
            }
            else
            {
                // Only an entry with a ';' reaches here, so the array has at least two elements.
                userType = userGroup[1];
            }

            // Single quotes in the name are doubled so the DataTable filter expression stays a
            // valid string literal; for example "O'Neil" becomes 'O''Neil'. The table must have a
            // UsersGroups column.
            DataRow[] searchFor = dtActionUserList.Select("UsersGroups='" + userGroup[0].ToString().Replace("'", "''") + "'");
            if (searchFor.Length != 0) userAlreadyExists = true;

            if (!userAlreadyExists)
            {
                // Only the first and last columns are set; any columns in between keep their
                // defaults.
                DataRow drNew = dtActionUserList.NewRow();
                //userGroup 0 is the actual username
                drNew[0] = userGroup[0];
                //userGroup 1 is the user type
                drNew[dtActionUserList.Columns.Count - 1] = userType;

                dtActionUserList.Rows.Add(drNew);
            }
            userAlreadyExists = false;
        }
    }

    /// <summary>
    /// Builds an empty table with seven columns: a Boolean "Selected" column followed by six
    /// columns of the default string type.
    /// </summary>
    private DataTable GenerateErrDataTable()
    {
        DataTable dt = new DataTable();
        dt.Columns.Add("Selected", Type.GetType("System.Boolean"));
        dt.Columns.Add("ID");
        dt.Columns.Add("Process");
        dt.Columns.Add("Type");
        dt.Columns.Add("Source");
        dt.Columns.Add("Description");
        dt.Columns.Add("Date");
        return dt;
    }

    void GetClientEvents()
    {
    }

    #region Zone Management

    /// <summary>
    /// Order matters: _loading is set first, and PopZoneArrays must fill the day dictionaries
    /// before BuildScheduleControl reads them through IsWorkingTimeslot.
    /// </summary>
    private void LoadZone()
    {
        _loading = true;
        PopZoneArrays();
        BuildScheduleControl();
    }

    /// <summary>
    /// Loads the zone named by the form field ZoneName, copies its description, signed offset and
    /// default flag into fields, turns dated entries into the two date strings, and turns weekly
    /// hours into slot ranges per weekday. The date strings are appended to and not reset here, so
    /// they begin from their empty initial values.
    /// </summary>
    private void PopZoneArrays()
    {
        // double.Parse below uses the current culture, so fractions are built with that culture's
        // decimal separator; a hard-coded '.' would not parse as a fraction in cultures that use
        // ','.
        string loc = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

        _monday = new Dictionary<int, int>();
        _tuesday = new Dictionary<int, int>();
        _wednesday = new Dictionary<int, int>();
        _thursday = new Dictionary<int, int>();
        _friday = new Dictionary<int, int>();
        _saturday = new Dictionary<int, int>();
        _sunday = new Dictionary<int, int>();
        // The form value is passed straight to ZoneLoad; the fields below all come from the
        // returned zone.
        AvailabilityZone objZone = API.ZoneLoad(Request.Form["ZoneName"]);
        _zoneDesc = objZone.ZoneDescription;
        _zoneOffset = objZone.ZoneGMTOffset.ToString();
        // Positive offsets get an explicit sign: 2 becomes "+2", while -5 and 0 are kept as they
        // are.
        if (_zoneOffset.IndexOf("-") == -1 && _zoneOffset != "0")
            _zoneOffset = "+" + _zoneOffset;

        _isDefaultZone = objZone.DefaultZone;

        List<AvailabilityDate> dates = objZone.AvailabilityDateList;
        for (int i = 0; i < dates.Count; i++)
        {
            AvailabilityDate ad = dates[i];

            // Non-work dates are stored as "date - description;". Work dates also record their
            // start and end times.
            if (ad.IsNonWorkDate == true)
                _zoneExDates += ad.WorkDate.Date.ToShortDateString() + " - " + ad.Description + ";";
            else
            {
                // Start hours plus duration hours, as a double, is the end hour. A whole number
                // such as 9 is read by TimeSpan.Parse as 9 days, giving "9.00:00:00", and
                // replacing '.' yields "9:00:00:00".
                double startTime = double.Parse(ad.TimeOfDay.TotalHours.ToString()) + double.Parse(ad.Duration.TotalHours.ToString());
                string endTime = TimeSpan.Parse(startTime.ToString()).ToString().Replace(".", ":");

                //This is here to add a 0 in front to say 07 rather than 7 FOR FRONT END DISPLAY ONLY
                endTime = AddLeadingZero(endTime);

                // TimeOfDay loses its last three characters, so "08:30:00" becomes "08:30". The
                // end time loses its last six, so "09:00:00:00" becomes "09:00". The description
                // part is added only when it is not empty.
                if (ad.Description == "")
                    _zoneSpecDates += ad.WorkDate.Date.ToShortDateString() + " - " + ad.TimeOfDay.ToString().Substring(0, ad.TimeOfDay.ToString().Length - 3) + " - " + endTime.Substring(0, endTime.Length - 6) + ";";
                else
                    _zoneSpecDates += ad.WorkDate.Date.ToShortDateString() + " - " + ad.TimeOfDay.ToString().Substring(0, ad.TimeOfDay.ToString().Length - 3) + " - " + endTime.Substring(0, endTime.Length - 6) + " - " + ad.Description + ";";

            }
        }

        // Each weekday branch below uses the same arithmetic and differs only in the dictionary it
        // writes to.
        List<AvailabilityHours> hours = objZone.AvailabilityHoursList;
        for (int i = 0; i < hours.Count; i++)
        {
            AvailabilityHours ah = hours[i];

            if (ah.WorkDay == DayOfWeek.Monday)
            {
                TimeSpan startTime = ah.TimeOfDay;
                TimeSpan endDuration = ah.Duration;
                // A full day of 86400 seconds has an Hours component of 0, so it is cut to
                // 23:59:59 so that the slot count comes out near the end of the day instead of at
                // zero.
                endDuration = (endDuration != TimeSpan.FromSeconds(86400)) ? endDuration : TimeSpan.FromSeconds(86399);

                // Minutes are reduced to one digit by integer division by 6 and used as a tenth of
                // an hour. For 08:30, 30 / 6 = 5, so the text "0.5" gives 8.5, and start = 17,
                // which is the 08:30 slot.
                double startSlot = startTime.Hours + double.Parse("0" + loc + (startTime.Minutes / 6));
                double endSlot = endDuration.Hours + double.Parse("0" + loc + (endDuration.Minutes / 6));

                int start = Convert.ToInt32(startSlot * 2);
                // The end slot is inclusive: start plus twice the duration, minus one. For a
                // 9-hour duration starting at 08:30, end = 18 - 1 + 17 = 34, the 17:00 slot. For a
                // full day starting at 00:00, the clamped 23.9 gives 47.8 - 1 = 46.8, which rounds
                // to 47.
                int end = Convert.ToInt32((endSlot * 2) - 1 + start);

                // Dictionary.Add throws an ArgumentException if two entries on the same day start
                // in the same slot.
                _monday.Add(start, end);
            }
            else if (ah.WorkDay == DayOfWeek.Tuesday)
            {
                TimeSpan startTime = ah.TimeOfDay;
                TimeSpan endDuration = ah.Duration;
                endDuration = (endDuration != TimeSpan.FromSeconds(86400)) ? endDuration : TimeSpan.FromSeconds(86399);

                double startSlot = startTime.Hours + double.Parse("0" + loc + (startTime.Minutes / 6));
                double endSlot = endDuration.Hours + double.Parse("0" + loc + (endDuration.Minutes / 6));

                int start = Convert.ToInt32(startSlot * 2);
                int end = Convert.ToInt32((endSlot * 2) - 1 + start);

                _tuesday.Add(start, end);
            }
            else if (ah.WorkDay == DayOfWeek.Wednesday)
            {
                TimeSpan startTime = ah.TimeOfDay;
                TimeSpan endDuration = ah.Duration;
                endDuration = (endDuration != TimeSpan.FromSeconds(86400)) ? endDuration : TimeSpan.FromSeconds(86399);

                double startSlot = startTime.Hours + double.Parse("0" + loc + (startTime.Minutes / 6));
                double endSlot = endDuration.Hours + double.Parse("0" + loc + (endDuration.Minutes / 6));

                int start = Convert.ToInt32(startSlot * 2);
                int end = Convert.ToInt32((endSlot * 2) - 1 + start);

                _wednesday.Add(start, end);
            }
            else if (ah.WorkDay == DayOfWeek.Thursday)
            {
                TimeSpan startTime = ah.TimeOfDay;
                TimeSpan endDuration = ah.Duration;
                endDuration = (endDuration != TimeSpan.FromSeconds(86400)) ? endDuration : TimeSpan.FromSeconds(86399);

                double startSlot = startTime.Hours + double.Parse("0" + loc + (startTime.Minutes / 6));
                double endSlot = endDuration.Hours + double.Parse("0" + loc + (endDuration.Minutes / 6));

                int start = Convert.ToInt32(startSlot * 2);
                int end = Convert.ToInt32((endSlot * 2) - 1 + start);

                _thursday.Add(start, end);
            }
            else if (ah.WorkDay == DayOfWeek.Friday)
            {
                TimeSpan startTime = ah.TimeOfDay;
                TimeSpan endDuration = ah.Duration;
                endDuration = (endDuration != TimeSpan.FromSeconds(86400)) ? endDuration : TimeSpan.FromSeconds(86399);

                double startSlot = startTime.Hours + double.Parse("0" + loc + (startTime.Minutes / 6));
                double endSlot = endDuration.Hours + double.Parse("0" + loc + (endDuration.Minutes / 6));

                int start = Convert.ToInt32(startSlot * 2);
                int end = Convert.ToInt32((endSlot * 2) - 1 + start);

                _friday.Add(start, end);
            }
            else if (ah.WorkDay == DayOfWeek.Saturday)
            {
                TimeSpan startTime = ah.TimeOfDay;
                TimeSpan endDuration = ah.Duration;
                endDuration = (endDuration != TimeSpan.FromSeconds(86400)) ? endDuration : TimeSpan.FromSeconds(86399);

                double startSlot = startTime.Hours + double.Parse("0" + loc + (startTime.Minutes / 6));
                double endSlot = endDuration.Hours + double.Parse("0" + loc + (endDuration.Minutes / 6));

                int start = Convert.ToInt32(startSlot * 2);
                int end = Convert.ToInt32((endSlot * 2) - 1 + start);

                _saturday.Add(start, end);
            }
            else if (ah.WorkDay == DayOfWeek.Sunday)
            {
                TimeSpan startTime = ah.TimeOfDay;
                TimeSpan endDuration = ah.Duration;
                endDuration = (endDuration != TimeSpan.FromSeconds(86400)) ? endDuration : TimeSpan.FromSeconds(86399);

                double startSlot = startTime.Hours + double.Parse("0" + loc + (startTime.Minutes / 6));
                double endSlot = endDuration.Hours + double.Parse("0" + loc + (endDuration.Minutes / 6));

                int start = Convert.ToInt32(startSlot * 2);
                int end = Convert.ToInt32((endSlot * 2) - 1 + start);

                _sunday.Add(start, end);
            }
        }
    }

    /// <summary>
    /// Only a 10-character string is padded. "9:00:00:00" becomes "09:00:00:00", so the later
    /// Substring that drops the last six characters yields "09:00" instead of "9:0". Any other
    /// length is returned unchanged.
    /// </summary>
    internal string AddLeadingZero(string endTime)
    {
        if (endTime.Length == 10)
        {
            return "0" + endTime;
        }
        else
            return endTime;
    }

    /// <summary>
    /// Emits 48 rows of half-hour slots with one cell per day label. Each cell's class comes from
    /// IsWorkingTimeslot, and its day, time, slot and table attributes plus the mouse handlers
    /// follow the same scheme as buildTable. The zone fields are appended as hidden inputs and the
    /// markup is written directly to the response.
    /// </summary>
    private void BuildScheduleControl()
    {
        StringBuilder sb = new StringBuilder();
      
        // The label list is indexed together with IsWorkingTimeslot, where 0 is Sunday and 6 is
        // Saturday, so it must be Sunday-first. A label at index 7 or beyond leaves that method
        // with no dictionary, and its foreach throws a NullReferenceException.
        string[] cellValues = Resources.Management.lblDaysOfWeek.Split(',');

        sb.Append("<table cellspacing=\"0\" cellpadding=\"0\" style=\"width: 98%\">");

        for (int h = 0; h < 48; h++)
        {
            // h / 2 is integer division before the conversion to float, so h = 15 gives 7 and the
            // label "07:30".
            float timeValue = h / 2;
            string firstTime = timeValue.ToString("00", CultureInfo.InvariantCulture) + ":";
            // The hour is always written with two digits, so h = 0 or 1 gives "00:00" or
            // "00:30".
            firstTime += (h % 2 == 0) ? "00" : "30";

            sb.Append("<tr>");
            sb.Append((h % 2 == 0) ?
                "<td class=\"time\" style=\"width: 8%;\">" + firstTime + "</td>" :
                "<td class=\"time\" style=\"width: 8%;\">&nbsp;</td>"
                );

            for (int i = 0; i < cellValues.Length; i++)
            {
                sb.Append("<td");
                // The class marks whether this day and slot fall inside any stored working range.
                sb.Append(" class=\"" + (IsWorkingTimeslot(i, h) ? "workingHours" : "nonWorkingHours") + "\"");
                sb.Append(" day=\"" + cellValues[i].ToLower() + "\"");
                sb.Append(" time=\"" + firstTime + "\"");
                sb.Append(" title=\"" + cellValues[i] + " - " + firstTime + "\"");
                sb.Append(" cellvalue=\"" + h + "\"");
                sb.Append(" tablevalue=\"" + (i + 1) + "\"");
                // The one-based day number is followed directly by the slot: day 2 and slot 15
                // give id "215". This stays unambiguous while there are no more than nine days.
                sb.Append(" id=\"" + (i + 1) + h + "\"");
                sb.Append(" onmousedown=\"down(" + h + ", " + (i + 1) + ");\"");
                sb.Append(" onmouseup=\"up(" + h + ", " + (i + 1) + ");\"");
                sb.Append(" style=\"width: 13%;\"");
                sb.Append("></td>");
            }
            sb.Append("</tr>");
        }
        sb.Append("</table>");

        // Free-text zone values are HTML-encoded before they go into the value attributes. The
        // default flag is written as lowercase "true" or "false".
        sb.Append("<input type=\"hidden\" id=\"zoneDesc\" value=\"" + HttpUtility.HtmlEncode(_zoneDesc) + "\" />");
        sb.Append("<input type=\"hidden\" id=\"zoneOffset\" value=\"" + HttpUtility.HtmlEncode(_zoneOffset) + "\" />");
        sb.Append("<input type=\"hidden\" id=\"zoneExDates\" value=\"" + HttpUtility.HtmlEncode(_zoneExDates) + "\" />");
        sb.Append("<input type=\"hidden\" id=\"zoneSpecDates\" value=\"" + HttpUtility.HtmlEncode(_zoneSpecDates) + "\" />");
        sb.Append("<input type=\"hidden\" id=\"zoneIsDefault\" value=\"" + _isDefaultZone.ToString().ToLower() + "\" />");

        // The markup goes straight into the response stream instead of through a server control.
        Response.Write(sb.ToString());
    }

    /// <summary>
    /// Returns whether slot ts lies inside any stored [start, end] range for the given day,
    /// counting both ends. An empty day gives false. For a Monday holding {17: 34}, slot 20 and
    /// slot 34 give true, and slot 35 gives false.
    /// </summary>
    private bool IsWorkingTimeslot(int day, int ts)
    {
        Dictionary<int, int> data = null;
        bool result = false;

        // Day numbers follow DayOfWeek order, with 0 for Sunday; values outside 0 to 6 leave data
        // null.
        switch (day)
        {
            case 0: data = _sunday; break;
            case 1: data = _monday; break;
            case 2: data = _tuesday; break;
            case 3: data = _wednesday; break;
            case 4: data = _thursday; break;
            case 5: data = _friday; break;
            case 6: data = _saturday; break;
        }
        foreach (KeyValuePair<int, int> pair in data)
        {
            int k = pair.Key;
            int v = pair.Value;

            // A slot that equals any stored start or end, or lies strictly inside the current
            // pair, ends the search with true.
            if ((data.ContainsKey(ts) || (ts > k && ts < v)) || data.ContainsValue(ts))
            {
                result = true;
                break;
            }
            if ((ts >= k) && (!(ts > v)))
            {
                result = true;
            }              
            else
            {
                result = false;
            }           
        }
        return result;
    }
    #endregion

    /// <summary>
    /// i = 0 adds an empty corner cell, and 1 to 7 add the Sunday-to-Saturday labels. For every i
    /// above 0, an opening table tag is added first; the tag is not closed here.
    /// </summary>
    private string buildDays(int i, string inner)
    {
        if (i > 0)
        {
            inner += "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" " +
                "style=\"background-color:Gray; float:left; padding: 0 0 0 0\">";
        }
        if (i == 0)
        {
            inner += "<td>&nbsp;</td>";
        }
        else if (i == 1)
        {
            inner = inner + "<td style=\"background-color:White;\" align=\"center\">" + Resources.Management.lblSunday + "</td>";
        }
        else if (i == 2)
        {
            inner = inner + "<td style=\"background-color:White;\" align=\"center\">" + Resources.Management.lblMonday + "</td>";
        }
        else if (i == 3)
        {
            inner = inner + "<td style=\"background-color:White;\" align=\"center\">" + Resources.Management.lblTuesday + "</td>";
        }
        else if (i == 4)
        {
            inner = inner + "<td style=\"background-color:White;\" align=\"center\">" + Resources.Management.lblWednesday + "</td>";
        }
        else if (i == 5)
        {
            inner = inner + "<td style=\"background-color:White;\" align=\"center\">" + Resources.Management.lblThursday + "</td>";
        }
        else if (i == 6)
        {
            inner = inner + "<td style=\"background-color:White;\" align=\"center\">" + Resources.Management.lblFriday + "</td>";
        }
        else if (i == 7)
        {
            inner = inner + "<td style=\"background-color:White;\" align=\"center\">" + Resources.Management.lblSaturday + "</td>";
        }
        return inner;
    }

    /// <summary>
    /// j counts half-hour rows from 0 to 47. Even rows are labelled with the hour, as in j = 14
    /// giving "07:00", and odd rows get a blank cell. Any other j returns inner unchanged.
    /// </summary>
    private string buildTime(int j, string inner)
    {
        if (j == 0)
        {
            inner += "<tr><td valign=\"middle\" class='time'>00:00</td></tr>";
        }
        else if (j == 1)
        {
            inner += "<tr><td valign=\"middle\" class='time'>&nbsp;</td></tr>";
        }
        else if (j == 2)
        {
            inner += "<tr><td valign=\"middle\" class='time'>01:00</td></tr>";
        }
        else if (j == 3)
        {
            inner += "<tr><td valign=\"middle\" class='time'>&nbsp;</td></tr>";
        }
        else if (j == 4)
        {
            inner += "<tr><td valign=\"middle\" class='time'>02:00</td></tr>";
        }
        else if (j == 5)
        {
            inner += "<tr><td class='time'>&nbsp;</td></tr>";
        }
        else if (j == 6)
        {
            inner += "<tr><td  valign=\"middle\" class='time'>03:00</td></tr>";
        }
        else if (j == 7)
        {
            inner += "<tr><td class='time'>&nbsp;</td></tr>";
        }
        else if (j == 8)
        {
            inner += "<tr><td  valign=\"middle\" class='time'>04:00</td></tr>";
        }
        else if (j == 9)
        {
            inner += "<tr><td class='time'>&nbsp;</td></tr>";
        }
        else if (j == 10)
        {
            inner += "<tr><td  valign=\"middle\" class='time'>05:00</td></tr>";
        }
        else if (j == 11)
        {
            inner += "<tr><td class='time'>&nbsp;</td></tr>";
        }
        else if (j == 12)
        {
            inner += "<tr><td  valign=\"middle\" class='time'>06:00</td></tr>";
        }
        else if (j == 13)
        {
            inner += "<tr><td class='time'>&nbsp;</td></tr>";
        }
        else if (j == 14)
        {
            inner += "<tr><td  valign=\"middle\" class='time'>07:00</td></tr>";
        }
        else if (j == 15)
        {
            inner += "<tr><td class='time'>&nbsp;</td></tr>";
        }
        else if (j == 16)
        {
            inner += "<tr><td  valign=\"middle\" class='time'>08:00</td></tr>";
        }
        else if (j == 17)
        {
            inner += "<tr><td class='time'>&nbsp;</td></tr>";
        }
        else if (j == 18)
        {
            inner += "<tr><td  valign=\"middle\" class='time'>09:00</td></tr>";
        }
        else if (j == 19)
        {
            inner += "<tr><td class='time'>&nbsp;</td></tr>";
        }
        else if (j == 20)
        {
            inner += "<tr><td  valign=\"middle\" class='time'>10:00</td></tr>";
        }
        else if (j == 21)
        {
            inner += "<tr><td class='time'>&nbsp;</td></tr>";
        }
        else if (j == 22)
        {
            inner += "<tr><td  valign=\"middle\" class='time'>11:00</td></tr>";
        }
        else if (j == 23)
        {
            inner += "<tr><td class='time'>&nbsp;</td></tr>";
        }
        else if (j == 24)
        {
            inner += "<tr><td  valign=\"middle\" class='time'>12:00</td></tr>";
        }
        else if (j == 25)
        {
            inner += "<tr><td class='time'>&nbsp;</td></tr>";
        }
        else if (j == 26)
        {
            inner += "<tr><td  valign=\"middle\" class='time'>13:00</td></tr>";
        }
        else if (j == 27)
        {
            inner += "<tr><td class='time'>&nbsp;</td></tr>";
        }
        else if (j == 28)
        {
            inner += "<tr><td  valign=\"middle\" class='time'>14:00</td></tr>";
        }
        else if (j == 29)
        {
            inner += "<tr><td class='time'>&nbsp;</td></tr>";
        }
        else if (j == 30)
        {
            inner += "<tr><td  valign=\"middle\" class='time'>15:00</td></tr>";
        }
        else if (j == 31)
        {
            inner += "<tr><td class='time'>&nbsp;</td></tr>";
        }
        else if (j == 32)
        {
            inner += "<tr><td  valign=\"middle\" class='time'>16:00</td></tr>";
        }
        else if (j == 33)
        {
            inner += "<tr><td class='time'>&nbsp;</td></tr>";
        }
        else if (j == 34)
        {
            inner += "<tr><td  valign=\"middle\" class='time'>17:00</td></tr>";
        }
        else if (j == 35)
        {
            inner += "<tr><td class='time'>&nbsp;</td></tr>";
        }
        else if (j == 36)
        {
            inner += "<tr><td  valign=\"middle\" class='time'>18:00</td></tr>";
        }
        else if (j == 37)
        {
            inner += "<tr><td class='time'>&nbsp;</td></tr>";
        }
        else if (j == 38)
        {
            inner += "<tr><td  valign=\"middle\" class='time'>19:00</td></tr>";
        }
        else if (j == 39)
        {
            inner += "<tr><td class='time'>&nbsp;</td></tr>";
        }
        else if (j == 40)
        {
            inner += "<tr><td  valign=\"middle\" class='time'>20:00</td></tr>";
        }
        else if (j == 41)
        {
            inner += "<tr><td class='time'>&nbsp;</td></tr>";
        }
        else if (j == 42)
        {
            inner += "<tr><td  valign=\"middle\" class='time'>21:00</td></tr>";
        }
        else if (j == 43)
        {
            inner += "<tr><td class='time'>&nbsp;</td></tr>";
        }
        else if (j == 44)
        {
            inner += "<tr><td  valign=\"middle\" class='time'>22:00</td></tr>";
        }
        else if (j == 45)
        {
            inner += "<tr><td class='time'>&nbsp;</td></tr>";
        }
        else if (j == 46)
        {
            inner += "<tr><td  valign=\"middle\" class='time'>23:00</td></tr>";
        }
        else if (j == 47)
        {
            inner += "<tr><td class='time'>&nbsp;</td></tr>";
        }

        return inner;
    }

    /// <summary>
    /// Appends one row holding a single slot cell for day i (1 is Sunday, 7 is Saturday) and slot
    /// j. The cell carries the day name, time, slot, title, id and mouse handlers.
    /// </summary>
    private string buildTable(int i, int j, string inner)
    {
        string klass = "";
        string dayofweek = "";
        string timeofday = "";
        string title = "";

        if (i == 1)
        {
            title = Resources.Management.lblSunday;
            dayofweek = "sunday";
        }
        if (i == 2)
        {
            title = Resources.Management.lblMonday;
            dayofweek = "monday";
        }
        if (i == 3)
        {
            title = Resources.Management.lblTuesday;
            dayofweek = "tuesday";
        }
        if (i == 4)
        {
            title = Resources.Management.lblWednesday;
            dayofweek = "wednesday";
        }
        if (i == 5)
        {
            title = Resources.Management.lblThursday;
            dayofweek = "thursday";
        }
        if (i == 6)
        {
            title = Resources.Management.lblFriday;
            dayofweek = "friday";
        }
        if (i == 7)
        {
            title = Resources.Management.lblSaturday;
            dayofweek = "saturday";
        }

        if (j == 0)
        {
            timeofday = "00:00";
            title = title + " - " + timeofday;
        }
        else if (j == 1)
        {
            timeofday = "00:30";
            title = title + " - " + timeofday;
        }
        else
        {
            // DIV is an int, so its text never contains '.', and only the whole-hour branch runs.
            // Both j = 16 and j = 17 give "08:00", and single-digit hours get a leading zero.
            int DIV = j / 2;
            if (DIV.ToString().IndexOf(".") > -1)
            {
                if (DIV.ToString().Length > 3)
                {
                    timeofday = DIV.ToString().Substring(0, 2) + ":30";
                    title = title + " - " + timeofday;
                }
                else
                {
                    timeofday = "0" + DIV.ToString().Substring(0, 1) + ":30";
                    title = title + " - " + timeofday;
                }
            }
            else
            {
                if (DIV.ToString().Length > 1)
                {
                    timeofday = DIV + ":00";
                    title = title + " - " + timeofday;
                }
                else
                {
                    timeofday = "0" + DIV + ":00";
                    title = title + " - " + timeofday;
                }
            }
        }

        // Before LoadZone has run, every cell gets the fixed "notsel" class.
        if (!_loading)
            klass = "notsel";
        else
            klass = buildClassName(i, j);

        // The id is the day number followed by the slot, for example 215 for Monday slot 15,
        // matching the ids from BuildScheduleControl. The handlers receive slot first, then day.
        inner = inner +
            "<tr>" +
            "<td day=\"" + dayofweek + "\" time=\"" + timeofday + "\" cellvalue=\"" + j + "\" title=\"" + title + "\" id=" + i + j + " class='" + klass + "' onmouseup='up(" + j + "," + i + ")' onmousedown='down(" + j + "," + i + ")' " +
                "onmouseover='fix(" + j + "," + i + ")'> </td>" +
                "</tr>";
        return inner;
    }
    

    /// <summary>
    /// Builds the same "day - time" title text as buildTable without producing any markup.
    /// </summary>
    private string buildTitle(int i, int j)
    {
        string title = "";
        if (i == 1)
        {
            title = Resources.Management.lblSunday;
        }
        if (i == 2)
        {
            title = Resources.Management.lblMonday;
        }
        if (i == 3)
        {
            title = Resources.Management.lblTuesday;
        }
        if (i == 4)
        {
            title = Resources.Management.lblWednesday;
        }
        if (i == 5)
        {
            title = Resources.Management.lblThursday;
        }
        if (i == 6)
        {
            title = Resources.Management.lblFriday;
        }
        if (i == 7)
        {
            title = Resources.Management.lblSaturday;
        }

        if (j == 0)
        {
            title += " - 00:00";
        }
        else if (j == 1)
        {
            title += " - 00:30";
        }
        else
        {
            // j / 2 is integer division before the conversion to double, so the value is whole and
            // its text has no decimal separator. As in buildTable, j = 16 and j = 17 both end in "
            // - 08:00".
            double DIV = j / 2;
            if (DIV.ToString().IndexOf(".") > -1)
            {
                if (DIV.ToString().Length > 3)
                {
                    title = title + " - " + DIV.ToString().Substring(0, 2) + ":30";
                }
                else
                {
                    title = title + " - 0" + DIV.ToString().Substring(0, 1) + ":30";
                }
            }
            else
            {
                if (DIV.ToString().Length > 1)
                {
                    title = title + " - " + DIV + ":00";
                }
                else
                {
                    title = title + " - 0" + DIV + ":00";
                }
            }
        }
        return title;
    }
}
