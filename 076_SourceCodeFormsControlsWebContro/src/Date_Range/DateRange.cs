using System;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using SourceCode.Forms.Controls.Web.ControlPack.Common.Properties;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.Date_Range
{
    /// <summary>
    /// 	creates dates for ranges and also has a toke to be stored in the database that is used to generate the same range
    /// </summary>
    public class DateRange
    {
        /// <summary>
        /// 	allows you to create a new datetime using a datetokenrange
        /// </summary>
        /// <param name="Token"> </param>
        public DateRange(string Token)
        {
            // Assigning the property runs ParseToken at once, so every token first gets the
            // named-period range and label (unknown text falls to the last 90 days). The branches
            // below run afterwards, so their start, end and label overwrite that first result.
            DateRangeToken = Token;

            //Added this for Service based Reports. Tokens with "StartDate" and "EndDate".
            if (DateRangeToken.ToLower().Contains("startdate"))
            {
                JavaScriptSerializer serial = new JavaScriptSerializer();
                // The whole token is lowercased so its keys match the "startdate" and "enddate"
                // lookups in SetSpecific. A token without both keys makes that lookup throw.
                Dictionary<string, DateTime> dateObject = serial.Deserialize<Dictionary<string, DateTime>>(Token.ToLower());
                SetSpecific(dateObject);
            }
            else
            {
                if (DateRangeToken.Contains("|"))
                {
                    // This form is "start|end". Only the first two parts are read, and a token
                    // with nothing after the bar has no second part to read.
                    string[] Dates = DateRangeToken.Split('|');
                    Dictionary<string, DateTime> dateDic = new Dictionary<string, DateTime>();
                    DateTime firstDate = DateTime.Now;
                    DateTime secondDate = DateTime.Now;
                    // TryParse follows the current culture. The exact format below is tried only
                    // when that fails.
                    bool firstDateSuccess = DateTime.TryParse(Dates[0].ToString(), out firstDate);
                    bool secondDateSuccess = DateTime.TryParse(Dates[1].ToString(), out secondDate);
                    if (!firstDateSuccess)
                    {
                        try
                        {
                            firstDate = DateTime.ParseExact(Dates[0], "yyyy-MM-ddTHH:mm:ss", null);
                        }
                        catch (Exception)
                        {
                            // An unparseable side becomes the current moment, not an error, so a
                            // bad half still gives a usable range.
                            firstDate = DateTime.Now;
                        }
                    }
                    if (!secondDateSuccess)
                    {
                        try
                        {
                            secondDate = DateTime.ParseExact(Dates[1], "yyyy-MM-ddTHH:mm:ss", null);
                        }
                        catch (Exception)
                        {
                            secondDate = DateTime.Now;
                        }
                    }

                    // The keys are lowercase to match what SetSpecific reads.
                    dateDic.Add("startdate", firstDate);
                    dateDic.Add("enddate", secondDate);
                    SetSpecific(dateDic);
                }
                else
                {
                    if (DateRangeToken.Contains(":"))
                    {
                        // This form is "N:unit", for example "3:weeks" gives the last three weeks.
                        // The unit text is passed on unchanged and also becomes part of the label.
                        string[] cust = DateRangeToken.Split(':');
                        int last = 0;
                        // A count that is not a number stays 0.
                        int.TryParse(cust[0], out last);
                        SetCustom(last, cust[1]);
                    }
                    else
                    {
                        ParseToken();
                    }
                }
            }
        }

        /// <summary>
        /// 	default constructor 
        /// </summary>
        public DateRange()
        {
            // An empty token takes the default branch of ParseToken, so a new instance starts as
            // the last 90 days.
            DateRangeToken = string.Empty;
        }

        /// <summary>
        /// 	private datetokenrange
        /// </summary>
        private string _DateRangeToken { get; set; }

        /// <summary>
        /// 	private start datetoken
        /// </summary>
        private DateTime _StartDate { get; set; }

        /// <summary>
        /// 	private end date
        /// </summary>
        private DateTime _EndDate { get; set; }

        /// <summary>
        /// 	sets or get teh date token of the form all, last_x_y where x is a number and y is s sequence such as days, weeks, months,years
        /// </summary>
        public string DateRangeToken
        {
            get { return _DateRangeToken; }
            set
            {
                _DateRangeToken = value;
                // Every assignment recomputes the dates and the label. Setting StartDate
                // afterwards has to happen after this.
                ParseToken();
            }
        }

        /// <summary>
        /// 	sets or gets the start datet using the range from a daterange token
        /// </summary>
        public DateTime StartDate
        {
            get { return _StartDate; }
            set { _StartDate = value; }
        }
        
        /// <summary>
        /// 	sets or gets the end date using the range from a daterange token
        /// </summary>
        public DateTime EndDate
        {
            get
            {
                // Year 1 is the value of an end date that was never assigned. Reading it then
                // gives today at midnight.
                if(_EndDate.Year == 1)
                    return DateTime.Today;
                
                return _EndDate;
            }
        }

        /// <summary>
        /// 	breaks the date token (range) up and asigns the start and end dates though here tokens
        /// </summary>
        private void ParseToken()
        {
            // Matching ignores case. Any text not listed, including the empty string, gets the
            // last 90 days.
            switch (DateRangeToken.ToLower())
            {
                case "all":
                    pretty = "All";
                    All();
                    break;
                case "this_week":
                    pretty = ReportingCommon.ThisWeek;
                    ThisWeek();
                    break;
                case "this_month":
                    pretty = ReportingCommon.ThisMonth;
                    ThisMonth();
                    break;
                case "this_year":
                    pretty = ReportingCommon.ThisYear;
                    ThisYear();
                    break;
                case "last_week":
                    pretty = ReportingCommon.LastWeek;
                    LastWeek();
                    break;
                case "last_month":
                    pretty = ReportingCommon.LastMonth;
                    LastMonth();
                    break;
                case "last_year":
                    pretty = ReportingCommon.LastYear;
                    LastYear();
                    break;
                case "last_7_days":
                    pretty = ReportingCommon.Last7;
                    Last7Days();
                    break;
                case "last_30_days":
                    pretty = ReportingCommon.Last30;
                    Last30Days();
                    break;
                case "last_60_days":
                    pretty = ReportingCommon.Last60;
                    Last60Days();
                    break;
                case "last_90_days":
                    pretty = ReportingCommon.Last90;
                    Last90Days();
                    break;
                case "last_120_days":
                    pretty = ReportingCommon.Last120;
                    Last120Days();
                    break;
                case "today":
                    pretty = ReportingCommon.Today;
                    Today();
                    break;
                case "yesterday":
                    pretty = ReportingCommon.Yesterday;
                    Yesterday();
                    break;
                case "previous_and_current_week":
                    pretty = ReportingCommon.PrevAndCurrWeek;
                    PreviousAndCurrentWeek();
                    break;
                case "previous_and_current_month":
                    pretty = ReportingCommon.PrevAndCurrMonth;
                    PreviousAndCurrentMonth();
                    break;
                case "previous_and_current_year":
                    pretty = ReportingCommon.PrevAndCurrYear;
                    PreviousAndCurrentYear();
                    break;
                case "today_and_yesterday":
                    pretty = ReportingCommon.TodayAndYes;
                    TodayAndYesterday();
                    break;
                default:
                    pretty = ReportingCommon.Last90;
                    Last90Days();
                    break;
            }
        }

        /// <summary>
        /// 	all possible dtes allowed
        /// </summary>
        private void All()
        {
            // The start is fixed and the end runs to 23:59:59 today, so the whole of today is
            // included.
            _StartDate = new DateTime(2000, 1, 1);
            _EndDate = DateTime.Today;
            _EndDate = _EndDate.AddHours(23);
            _EndDate = _EndDate.AddMinutes(59);
            _EndDate = _EndDate.AddSeconds(59);

        }

        /// <summary>
        /// 	this week so if teday is wensday it would check from sunady to wednesday
        /// </summary>
        private void ThisWeek()
        {
            DayOfWeek FirstDayOfWeek = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            DayOfWeek SelectedDay = DateTime.Now.DayOfWeek;
            // Subtracting DayOfWeek values, wrapped into 0 to 6, gives the number of days since the
            // culture's first day. On a Wednesday (3) with a Sunday start (0), this steps back 3 days.
            _StartDate = DateTime.Today.AddDays(-((7 + (SelectedDay - FirstDayOfWeek)) % 7));
            _EndDate = DateTime.Today;
            _EndDate = _EndDate.AddHours(23);
            _EndDate = _EndDate.AddMinutes(59);
            _EndDate = _EndDate.AddSeconds(59);
        }

        /// <summary>
        /// 	this month
        /// </summary>
        private void ThisMonth()
        {
            _StartDate = DateTime.Today;
            _StartDate = new DateTime(_StartDate.Year, _StartDate.Month, 1);
            _EndDate = DateTime.Today;
            _EndDate = _EndDate.AddHours(23);
            _EndDate = _EndDate.AddMinutes(59);
            _EndDate = _EndDate.AddSeconds(59);

        }

        /// <summary>
        /// 	this year
        /// </summary>
        private void ThisYear()
        {
            _StartDate = DateTime.Today;
            _StartDate = new DateTime(_StartDate.Year, 1, 1);
            _EndDate = DateTime.Today;
            _EndDate = _EndDate.AddHours(23);
            _EndDate = _EndDate.AddMinutes(59);
            _EndDate = _EndDate.AddSeconds(59);

        }

        /// <summary>
        /// 	last 7 days
        /// </summary>
        private void Last7Days()
        {
            _StartDate = DateTime.Today;
            // Going back 6 days and including today gives 7 calendar days. The 30, 60, 90 and 120
            // day ranges below follow the same minus-one rule.
            _StartDate = _StartDate.AddDays(-6); ;
            _EndDate = DateTime.Today;
            _EndDate = _EndDate.AddHours(23);
            _EndDate = _EndDate.AddMinutes(59);
            _EndDate = _EndDate.AddSeconds(59);

        }

        /// <summary>
        /// 	last 30 days
        /// </summary>
        private void Last30Days()
        {
            _StartDate = DateTime.Today;
            _StartDate = _StartDate.AddDays(-29);
            _EndDate = DateTime.Today;
            _EndDate = _EndDate.AddHours(23);
            _EndDate = _EndDate.AddMinutes(59);
            _EndDate = _EndDate.AddSeconds(59);
        }

        /// <summary>
        /// 	last 60 days
        /// </summary>
        private void Last60Days()
        {
            _StartDate = DateTime.Today;
            _StartDate = _StartDate.AddDays(-59);
            _EndDate = DateTime.Today;
            _EndDate = _EndDate.AddHours(23);
            _EndDate = _EndDate.AddMinutes(59);
            _EndDate = _EndDate.AddSeconds(59);

        }

        /// <summary>
        /// 	last 90 days
        /// </summary>
        private void Last90Days()
        {
            _StartDate = DateTime.Today;
            _StartDate = _StartDate.AddDays(-89);
            _EndDate = DateTime.Today;
            _EndDate = _EndDate.AddHours(23);
            _EndDate = _EndDate.AddMinutes(59);
            _EndDate = _EndDate.AddSeconds(59);

        }

        /// <summary>
        /// 	last 120 days
        /// </summary>
        private void Last120Days()
        {
            _StartDate = DateTime.Today;
            _StartDate = _StartDate.AddDays(-119);
            _EndDate = DateTime.Today;
            _EndDate = _EndDate.AddHours(23);
            _EndDate = _EndDate.AddMinutes(59);
            _EndDate = _EndDate.AddSeconds(59);

        }

        /// <summary>
        /// 	last week 7-13 days before today
        /// 	for days of week use teh date formatting above
        /// </summary>
        private void LastWeek()
        {
            DayOfWeek FirstDayOfWeek = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            DayOfWeek SelectedDay = DateTime.Now.DayOfWeek;


            // This goes 7 days back from the start of the current week, giving the start of the
            // previous week.
            _StartDate = DateTime.Today.AddDays(-7 - ((7 + (SelectedDay-FirstDayOfWeek)) % 7));
            // The end is the first midnight of the current week, so it is seven whole days after
            // the start.
            _EndDate = _StartDate.AddDays(7);
        }

        /// <summary>
        /// 	last month, the month before todays date month
        /// </summary>
        private void LastMonth()
        {
            // Taking the day-of-month away from today lands on the last day of the previous month.
            // On the 15th it steps back 15 days.
            _EndDate = DateTime.Today.AddDays(-1 * DateTime.Today.Day);
            // Going back that month's day count minus one reaches its 1st. For a month ending on
            // the 31st, that is 30 days.
            _StartDate = _EndDate.AddDays(-1 * _EndDate.Day + 1);
        }

        /// <summary>
        /// 	last year from the 1st of January
        /// </summary>
        private void LastYear()
        {
            _StartDate = DateTime.Today;
            _StartDate = new DateTime(_StartDate.Year, 1, 1);
            // The day before 1 January this year is 31 December of the previous year.
            _EndDate = _StartDate.AddDays(-1);
            _StartDate = _StartDate.AddYears(-1);
            _StartDate = new DateTime(_StartDate.Year, 1, 1);
        }

        /// <summary>
        /// Sets the date for a specific date range.
        /// </summary>
        /// <param name="dateObject">
        /// </param>
        private void SetSpecific(Dictionary<string, DateTime> dateObject)
        {
            _StartDate = dateObject["startdate"];
            _EndDate = dateObject["enddate"];
            // Only 23 hours and 59 minutes are added, so a midnight end date becomes 23:59:00 of
            // that day.
            _EndDate = _EndDate.AddHours(23);
            _EndDate = _EndDate.AddMinutes(59);
            pretty = ReportingCommon.SpecificRange;
        }

        /// <summary>
        /// 	Sets the date using things such as last 3 quaters and last 3 weeks or last 4 days or last 4 months
        /// </summary>
        /// <param name="lastnum"> number to go back from todays date </param>
        /// <param name="group"> hours, days,weeks,months,quarters,years </param>
        private void SetCustom(int lastnum, string group)
        {
            _StartDate = DateTime.Today;


            // The unit is shown as typed and is not localized, unlike the named periods.
            pretty = ReportingCommon.Last + " " + lastnum + " " + group;

            System.Globalization.GregorianCalendar gc;

            switch (group.ToLower())
            {

                case "hours":
                    _EndDate = DateTime.Now;
                    _StartDate = DateTime.Now;
                    // Each count goes back that many full hours, so 5 gives 5 hours before now.
                    _StartDate = _StartDate.AddHours(-lastnum);


                    break;
                case "days":
                    _EndDate = DateTime.Today;
                    _EndDate = _EndDate.AddHours(23);
                    _EndDate = _EndDate.AddMinutes(59);
                    _EndDate = _EndDate.AddSeconds(59);
                    // Today counts as one of the days, so 5 days starts 4 days back.
                    _StartDate = _StartDate.AddDays(-(lastnum - 1));
                    break;
                case "weeks":
                    gc = new System.Globalization.GregorianCalendar(System.Globalization.GregorianCalendarTypes.Localized);
                    System.Globalization.CultureInfo info = System.Globalization.CultureInfo.CurrentCulture;
                    DayOfWeek FirstDayOfWeek = info.DateTimeFormat.FirstDayOfWeek;
                    DayOfWeek SelectedDay = DateTime.Now.DayOfWeek;
                    DayOfWeek LastDayOfWeek = info.DateTimeFormat.FirstDayOfWeek;

                    _EndDate = DateTime.Today;
                    _EndDate = _EndDate.AddHours(23);
                    _EndDate = _EndDate.AddMinutes(59);
                    _EndDate = _EndDate.AddSeconds(59);
                    // This goes to the first day of the current week, then N-1 whole weeks
                    // earlier. With N=3 on a Wednesday and a Sunday start, that is 14+3 = 17 days
                    // back.
                    _StartDate = DateTime.Now.AddDays(-(7 * (lastnum-1)) - ((7 + (SelectedDay - FirstDayOfWeek)) % 7)).Date;
                    break;
                case "months":
                    _EndDate = DateTime.Today;
                    _EndDate = _EndDate.AddHours(23);
                    _EndDate = _EndDate.AddMinutes(59);
                    _EndDate = _EndDate.AddSeconds(59);
                    // One month starts on the 1st of this month. Larger counts go back N-1 months
                    // from the 1st of this month.
                    _StartDate = _StartDate.AddDays(-(_StartDate.Day - 1)).AddMonths(-(lastnum - 1));
                    break;
                case "quarters":
                    _EndDate = DateTime.Today;
                    _EndDate = _EndDate.AddHours(23);
                    _EndDate = _EndDate.AddMinutes(59);
                    _EndDate = _EndDate.AddSeconds(59);
                    _StartDate = DateTime.Today;
                    int Quarter = GetQuarter(_StartDate.Month);

                    // Each pass sets the start of Quarter and then moves one quarter back. In May
                    // with N=2, the first pass gives 1 April and the second gives 1 January. A
                    // count of 0 or less leaves the start at today.
                    for (; lastnum > 0; lastnum--)
                    {
                        _StartDate = GetStartOfQuarter(_StartDate.Year, Quarter);
                        // When Quarter has reached 0, GetStartOfQuarter gives October of the same
                        // year. This moves it back one year and carries on from Q4, then from Q3
                        // on the next pass.
                        if (Quarter < 1)
                        {
                            _StartDate = _StartDate.AddYears(-1);
                            Quarter = 4;
                            _StartDate = GetStartOfQuarter(_StartDate.Year, Quarter);
                        }

                        Quarter--;
                    }


                    break;
                case "years":
                    _EndDate = DateTime.Today;
                    _EndDate = _EndDate.AddHours(23);
                    _EndDate = _EndDate.AddMinutes(59);
                    _EndDate = _EndDate.AddSeconds(59);
                    _StartDate = DateTime.Today;
                    // One year starts on 1 January of this year, and N years start N-1 years
                    // earlier.
                    _StartDate = new DateTime(_StartDate.Year - (lastnum - 1), 1, 1);
                    break;
            }

        }

        /// <summary>
        /// 	for today only
        /// </summary>
        private void Today()
        {
            _StartDate = DateTime.Today;
            // The end is the next midnight, one moment after today ends.
            _EndDate = DateTime.Today.AddDays(1);

        }

        /// <summary>
        /// 	for teh way up to 23:59:59:9999 of yesterday
        /// </summary>
        private void Yesterday()
        {
            _StartDate = DateTime.Today.AddDays(-1);
            // One millisecond before midnight is the last moment of yesterday.
            _EndDate = DateTime.Today.AddMilliseconds(-1);
        }

        /// <summary>
        /// 	teh before and this weeks
        /// </summary>
        private void PreviousAndCurrentWeek()
        {
            DayOfWeek FirstDayOfWeek = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            DayOfWeek SelectedDay = DateTime.Now.DayOfWeek;

            // The end runs to the end of today.
            _StartDate = DateTime.Today.AddDays(-7 - ((7 + (SelectedDay - FirstDayOfWeek)) % 7));
            _EndDate = DateTime.Today;
            _EndDate = _EndDate.AddHours(23);
            _EndDate = _EndDate.AddMinutes(59);
            _EndDate = _EndDate.AddSeconds(59);
        }

        /// <summary>
        /// 	teh before and current months
        /// </summary>
        private void PreviousAndCurrentMonth()
        {
            _StartDate = DateTime.Today;
            _EndDate = DateTime.Today;
            _EndDate = _EndDate.AddHours(23);
            _EndDate = _EndDate.AddMinutes(59);
            _EndDate = _EndDate.AddSeconds(59);
            _StartDate = new DateTime(_StartDate.Year, _StartDate.Month, 1);
            // Going to the 1st before stepping back a month keeps the start on the 1st, even when
            // the previous month is shorter.
            _StartDate = _StartDate.AddMonths(-1);
        }

        /// <summary>
        /// 	teh before and this years
        /// </summary>
        private void PreviousAndCurrentYear()
        {
            _StartDate = DateTime.Today;
            _EndDate = DateTime.Today;
            _EndDate = _EndDate.AddHours(23);
            _EndDate = _EndDate.AddMinutes(59);
            _EndDate = _EndDate.AddSeconds(59);
            _StartDate = new DateTime(_StartDate.Year, 1, 1);
            _StartDate = _StartDate.AddYears(-1);

        }

        /// <summary>
        /// 	both teh today and yesterday
        /// </summary>
        private void TodayAndYesterday()
        {
            _StartDate = DateTime.Today;
            
            // The start is yesterday at midnight, and the end is the end of today.
            _StartDate = _StartDate.AddDays(-1);
            _EndDate = DateTime.Today;
            _EndDate = _EndDate.AddHours(23);
            _EndDate = _EndDate.AddMinutes(59);
            _EndDate = _EndDate.AddSeconds(59);

        }

        /// <summary>
        /// 	gets the working week number
        /// </summary>
        /// <returns>
        /// current day of week
        /// </returns>
        private int GetWorkWeekDayNumber()
        {
            // Monday is 0 and Sunday is 6, whatever the culture's first day is.
            switch (System.Globalization.CultureInfo.CurrentCulture.Calendar.GetDayOfWeek(DateTime.Today))
            {
                case DayOfWeek.Monday:
                    return 0;
                case DayOfWeek.Tuesday:
                    return 1;
                case DayOfWeek.Wednesday:
                    return 2;
                case DayOfWeek.Thursday:
                    return 3;
                case DayOfWeek.Friday:
                    return 4;
                case DayOfWeek.Saturday:
                    return 5;
                case DayOfWeek.Sunday:
                    return 6;
            }
            return 0;
        }

        /// <summary>
        /// 	returns the quater based on a given month
        /// </summary>
        /// <param name="Month"> </param>
        /// <returns>
        /// </returns>
        public static int GetQuarter(int Month)
        {
            // Any value up to 3, including 0 or a negative number, counts as Q1. Anything above 9
            // counts as Q4.
            if (Month <= 3) return 1;
            else if (Month >= 4 && Month <= 6) return 2;
            else if (Month >= 7 && Month <= 9) return 3;
            else return 4;
        }

        /// <summary>
        /// 	gets the start of teh quarter based on a year and a giveb=n quarter, 1-4
        /// </summary>
        /// <param name="year"> </param>
        /// <param name="quater"> </param>
        /// <returns>
        /// </returns>
        public static DateTime GetStartOfQuarter(int year, int quater)
        {
            // Any quarter other than 1, 2 or 3 returns 1 October, and the loop in SetCustom relies
            // on that for 0.
            if (quater == 1) return new DateTime(year, 1, 1, 0, 0, 0, 0);
            else if (quater == 2) return new DateTime(year, 4, 1, 0, 0, 0, 0);
            else if (quater == 3) return new DateTime(year, 7, 1, 0, 0, 0, 0);
            else return new DateTime(year, 10, 1, 0, 0, 0, 0);
        }

        /// <summary>
        /// This is the display label. ParseToken sets it first, and SetSpecific or SetCustom
        /// overwrite it when those branches run.
        /// </summary>
        public string pretty;
    }
}
