/*
 * Holds one time bucket of a reporting series: its calendar fields and a list of TimeItem entries.
 * TimeItemsToJSON writes the entries by hand with a StringBuilder into one flat JSON object
 * string. In combined mode only the first item is written, under plain keys. Otherwise every item
 * is written under keys suffixed with a series token looked up in the wf table, and placeholder
 * entries are added for wf entries that have no item. The result is also stored in json unless it
 * is the empty object. FormatHour renders an hour on a 24- or 12-hour clock.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.UtilityTemplates
{
    public class SeriesObject
    {
        public int dayofyear;
        public string hour;
        public string dayofweek;
        public int year;
        public int week;
        public string month;
        public string json;
        /// <summary>
        /// This is an untyped list. Every read in TimeItemsToJSON casts to TimeItem, so an entry of
        /// any other type throws InvalidCastException there.
        /// </summary>
        public ArrayList TimeItems;
        public int quarter;
        public bool fullclock;
        public string versionNumber;
        
        Random rand;

        public SeriesObject(int dy, string dw, int y, int w, string m, bool FullClock, string versionnumber)
        {
            dayofyear = dy;
            dayofweek = dw;
            year = y;
            week = w;
            month = m;
            // json starts as the empty object and keeps its last value whenever serialization
            // produces nothing.
            json = "{}";
            TimeItems = new ArrayList();
            fullclock = FullClock;
            versionNumber = versionnumber;
            rand = new Random();
        }

        public void addItem(TimeItem item)
        {
            TimeItems.Add(item);
        }

        /// <summary>
        /// Examples: with fullclock false, 15 gives "03:00 PM", 12 gives "12:00 PM" and 0 gives
        /// "00:00 AM", because the suffix tests the original hour. With fullclock true, 15 gives
        /// "15:00".
        /// </summary>
        public string FormatHour(int hour)
        {
            int actualhour = hour;
            if(!fullclock && hour > 12)
            {
                hour = hour - 12;
            }
            return hour.ToString("D2") + ":00" + (!fullclock ? (actualhour < 12 ? " AM" : " PM") : string.Empty);
        }

        /// <summary>
        /// wf maps "FullProcName(ProcessVersion)" to a series token used as a key suffix. date and
        /// endDate are written as short dates in the current culture.
        /// </summary>
        public string TimeItemsToJSON(Hashtable wf, bool combined, Random rand, DateTime date, DateTime endDate)
        {
            var sb = new StringBuilder();
            sb.Append("{");
            if (TimeItems.Count > 0 && combined)
            {
                double duration = ((TimeItem)TimeItems[0]).Duration;
                // A zero or negative duration is written as 0.1.
                if (duration <= 0) { duration = 0.1; }
                string month = string.Empty;
                if (!string.IsNullOrEmpty(((TimeItem)TimeItems[0]).Month.ToString()))
                {
                    // Month is a numeric string. int.Parse throws if it is not a number, and
                    // GetMonthName accepts only 1 to 13; "3" gives the culture's name for March.
                    month = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(int.Parse(((TimeItem)TimeItems[0]).Month));
                }
                sb.AppendFormat("\"ProcName\":\"{0}\",", ((TimeItem)TimeItems[0]).procName);
                sb.AppendFormat("\"FullProcName\":\"{0}\",", ((TimeItem)TimeItems[0]).FullProcName);
                // Numbers use InvariantCulture, so the decimal separator is a dot whatever the
                // current culture is.
                sb.AppendFormat("\"Duration\":{0},", duration.ToString(CultureInfo.InvariantCulture));
                sb.AppendFormat("\"InstanceCount\":{0},", ((TimeItem)TimeItems[0]).InstanceCount.ToString(CultureInfo.InvariantCulture));
                sb.AppendFormat("\"FormattedDuration\":\"{0}\",", ((TimeItem)TimeItems[0]).FormattedDuration);
                sb.AppendFormat("\"ProcessVersion\":\"{0}\",", ((TimeItem)TimeItems[0]).ProcessVersion);
                // This value is written without quotes, so its string form must itself be a valid
                // JSON value.
                sb.AppendFormat("\"ExplodeFeild\":{0},", (((TimeItem)TimeItems[0]).ExplodeFeild));
                sb.AppendFormat("\"Measure\":\"{0}\",", ((TimeItem)TimeItems[0]).Measure);
                sb.AppendFormat("\"uniqueKey\":\"{0}\",", "uk" + rand.Next());
                sb.AppendFormat("\"FormattedInstances\":\"{0}\",", ((TimeItem)TimeItems[0]).FormattedInstances);
                sb.AppendFormat("\"MaxInstanceCount\":{0},", ((TimeItem)TimeItems[0]).MaxInstanceCount.ToString(CultureInfo.InvariantCulture));
                sb.AppendFormat("\"MaxDuration\":{0},", ((TimeItem)TimeItems[0]).MaxDuration.ToString(CultureInfo.InvariantCulture));
                sb.AppendFormat("\"DayWeek\":\"{0}\",", ((TimeItem)TimeItems[0]).DayWeek);
                // The stored hour string is parsed and then formatted through FormatHour using
                // this object's fullclock setting.
                sb.AppendFormat("\"Hour\":\"{0}\",", FormatHour(int.Parse(((TimeItem)TimeItems[0]).Hour)));
                sb.AppendFormat("\"Week\":\"{0}\",", ((TimeItem)TimeItems[0]).Week);
                sb.AppendFormat("\"Month\":\"{0}\",", month);
                sb.AppendFormat("\"Quarter\":\"{0}\",", ((TimeItem)TimeItems[0]).Quarter);
                sb.AppendFormat("\"Year\":\"{0}\",", ((TimeItem)TimeItems[0]).Year);
                sb.AppendFormat("\"Date\":\"{0}\",", date.ToShortDateString());
                sb.AppendFormat("\"Range\":\"{0}\",", date.ToShortDateString() + "|" + endDate.ToShortDateString());
            }
            // Both loops walk the Keys of the same unchanged Hashtable, so the nth name lines up
            // with the nth token. Example: {"A(1)":"0","B(2)":"1"} gives "A(1);B(2)" and "0;1", in
            // the table's enumeration order.
            string wfItems = string.Empty;
            string wfNames = string.Empty;
            foreach (string wfProc in wf.Keys)
            {
                wfNames = wfNames + wfProc + ";";
            }
            foreach (string wfProc in wf.Keys)
            {
                wfItems = wfItems + wf[wfProc] + ";";
            }
            if (wfItems.Length > 0)
            {
                // Removes the trailing semicolon. An empty table leaves both strings empty.
                wfItems = wfItems.Substring(0, wfItems.Length - 1);
            }
            if (wfNames.Length > 0)
            {
                wfNames = wfNames.Substring(0, wfNames.Length - 1);
            }
            if (!combined)
            {
                if (TimeItems.Count > 0)
                {
                    for (int i = 0; i < TimeItems.Count; i++)
                    {
                        // Example: FullProcName "Fld\Proc" with ProcessVersion "3" looks up
                        // "Fld\Proc(3)". If that maps to "1", the keys written are "ProcName1",
                        // "Duration1" and so on. A key missing from wf makes ToString throw
                        // NullReferenceException.
                        var tempstr = wf[((TimeItem)TimeItems[i]).FullProcName + "(" + ((TimeItem)TimeItems[i]).ProcessVersion + ")"].ToString();
                        string month = string.Empty;
                        if (!string.IsNullOrEmpty(((TimeItem)TimeItems[0]).Month.ToString()))
                        {
                            month = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(int.Parse(((TimeItem)TimeItems[0]).Month));
                        }
                        double duration = ((TimeItem)TimeItems[i]).Duration;
                        if (duration <= 0) { duration = 0.1; }
                        sb.AppendFormat("\"ProcName" + tempstr + "\":\"{0}\",", ((TimeItem)TimeItems[i]).procName);
                        sb.AppendFormat("\"FullProcName" + tempstr + "\":\"{0}\",", ((TimeItem)TimeItems[i]).FullProcName);
                        sb.AppendFormat("\"Duration" + tempstr + "\":{0},", duration.ToString(CultureInfo.InvariantCulture));
                        sb.AppendFormat("\"InstanceCount" + tempstr + "\":{0},", ((TimeItem)TimeItems[i]).InstanceCount.ToString(CultureInfo.InvariantCulture));
                        sb.AppendFormat("\"FormattedDuration" + tempstr + "\":\"{0}\",", ((TimeItem)TimeItems[i]).FormattedDuration);
                        sb.AppendFormat("\"ProcessVersion" + tempstr + "\":\"{0}\",", ((TimeItem)TimeItems[i]).ProcessVersion);
                        // This key is suffixed with the loop index rather than the series token.
                        sb.AppendFormat("\"ExplodeFeild" + i + "\":{0},", (((TimeItem)TimeItems[i]).ExplodeFeild));
                        // Unsuffixed keys such as uniqueKey, Item, MaxDuration and Year are
                        // written once per item, so the string repeats them when there is more
                        // than one item.
                        sb.AppendFormat("\"uniqueKey\":\"{0}\",", "uk" + rand.Next());
                        sb.AppendFormat("\"Item\":\"{0}\",", tempstr);
                        sb.AppendFormat("\"Measure" + tempstr + "\":\"{0}\",", ((TimeItem)TimeItems[i]).Measure);
                        sb.AppendFormat("\"FormattedInstances" + tempstr + "\":\"{0}\",", ((TimeItem)TimeItems[i]).FormattedInstances);
                        sb.AppendFormat("\"MaxInstanceCount\":{0},", ((TimeItem)TimeItems[i]).MaxInstanceCount.ToString(CultureInfo.InvariantCulture));
                        sb.AppendFormat("\"MaxDuration\":{0},", ((TimeItem)TimeItems[i]).MaxDuration.ToString(CultureInfo.InvariantCulture));
                        sb.AppendFormat("\"DayWeek\":\"{0}\",", ((TimeItem)TimeItems[i]).DayWeek);
                        sb.AppendFormat("\"Hour\":\"{0}\",", FormatHour(int.Parse(((TimeItem)TimeItems[0]).Hour)));
                        sb.AppendFormat("\"Week\":\"{0}\",", ((TimeItem)TimeItems[i]).Week);
                        sb.AppendFormat("\"Month\":\"{0}\",", month);
                        sb.AppendFormat("\"Quarter\":\"{0}\",", ((TimeItem)TimeItems[i]).Quarter);
                        sb.AppendFormat("\"Year\":\"{0}\",", ((TimeItem)TimeItems[i]).Year);
                        sb.AppendFormat("\"Date" + tempstr + "\":\"{0}\",", date.ToShortDateString());
                        sb.AppendFormat("\"Range" + tempstr + "\":\"{0}\",", date.ToShortDateString() + "|" + endDate.ToShortDateString());
                    }
                    // Each wf entry with no matching item gets placeholder values. ProcName holds
                    // the wf key itself and Duration and InstanceCount hold 0.1, so every token in
                    // wf has keys in the object.
                    foreach (DictionaryEntry wfKey in wf)
                    {
                        var procFound = false;
                        foreach (TimeItem procItem in TimeItems)
                        {
                            if (procItem.FullProcName + "(" + procItem.ProcessVersion + ")" == wfKey.Key.ToString())
                            {
                                procFound = true;
                            }
                        }
                        if (!procFound)
                        {
                            var tempstr = wfKey.Value.ToString();
                            sb.AppendFormat("\"ProcName" + tempstr + "\":\"{0}\",", wfKey.Key);
                            sb.AppendFormat("\"FullProcName" + tempstr + "\":\"{0}\",", string.Empty);
                            sb.AppendFormat("\"Duration" + tempstr + "\":{0},", "0.1");
                            sb.AppendFormat("\"InstanceCount" + tempstr + "\":{0},", "0.1");
                            sb.AppendFormat("\"FormattedDuration" + tempstr + "\":\"{0}\",", "00:00:00:00");
                            sb.AppendFormat("\"uniqueKey\":\"{0}\",", "uk" + rand.Next());
                            sb.AppendFormat("\"FormattedInstances" + tempstr + "\":\"{0}\",", "0");
                            sb.AppendFormat("\"Date" + tempstr + "\":\"{0}\",", date.ToShortDateString());
                            sb.AppendFormat("\"Range" + tempstr + "\":\"{0}\",", date.ToShortDateString() + "|" + endDate.ToShortDateString());
                        }
                    }

                    // The WFNames pair closes the object without a trailing comma, so this branch
                    // needs no trimming. With no items, the branch writes nothing and the result
                    // is "{}".
                    sb.AppendFormat("\"WFItems\":\"{0}\",", wfItems);
                    sb.AppendFormat("\"WFNames\":\"{0}\"", wfNames);
                }
            }
            else
            {
                // Combined mode always reaches this point. If fields were written, it removes the
                // final comma. If nothing was written, sb holds only "{" and stays unchanged.
                if (sb.Length > 2)
                {
                    sb = sb.Remove(sb.Length - 1, 1);
                }
            }
            sb.Append("}");
            // The empty object is returned but does not overwrite an earlier json result.
            if (sb.ToString() != "{}")
            {
                json = sb.ToString();
            }
            return sb.ToString();
        }
    }
}
