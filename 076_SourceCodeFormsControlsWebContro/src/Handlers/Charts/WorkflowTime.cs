/*
 * Defines time-grouping units and a chart row bucketed by time period, which flattens itself into
 * a string-keyed dictionary for serialization. Per-series values get the item suffix on their
 * keys, so several rows can be written into one shared dictionary without clashing. Period fields,
 * uniqueKey and the maxima use fixed keys instead, so when one dictionary is reused the last
 * call's values win. Hours are rendered through WorkflowHandlerCommon.FormatHour and months
 * through the current culture.
 */
using System;
using System.Collections.Generic;

namespace SourceCode.Forms.Controls.Web.ControlPack.Reporting.Handlers.Charts
{
    /// <summary>
    /// The members run from the coarsest period to the finest.
    /// </summary>
    public enum GroupByEnum { Year, Quarter, Month, Week, Day, Hour }

    public class WorkflowTimeHandlerResult
    {
        public string ProcessSetFullName { get; set; }

        public string ProcessSetName { get; set; }

        public double Duration { get; set; }
        
        public int InstanceCount { get; set; }

        public int FormattedInstanceCount { get; set; }

        public int Year { get; set; }
        
        public int Quarter { get; set; }
        
        public int Month { get; set; }
        
        public int Week { get; set; }
        
        public string Day { get; set; }
        
        public int DayYear { get; set; }
        
        public int Hour { get; set; }
        
        public string Measure { get; set; }
        
        public string ProcessVersion { get; set; }
        
        public bool ExplodeField { get; set; }

        public string FormattedDuration { get; set; }

        public int MaxInstanceCount { get; set; }

        public long MaxDuration { get; set; }

        /// <summary>
        /// Null item and i become empty strings, and a null dictionary is replaced by a new one;
        /// otherwise the caller's dictionary is changed in place and returned. With item "2",
        /// values land under keys such as "Duration2" and "ProcName2", while i suffixes only the
        /// ExplodeFeild key. A positive Duration is cast to long, which truncates, so 12.7 becomes
        /// 12.
        /// </summary>
        public Dictionary<string, object> GetDictionaryForSerialization(string item, string i, DateTime date, DateTime endDate, bool fullClock, int randomNumber, Dictionary<string, object> resultDictionary)
        {
            if (item == null)
                item = string.Empty;

            if (i == null)
                i = string.Empty;

            if (resultDictionary == null)
                resultDictionary = new Dictionary<string, object>();

            // Assigning through the indexer overwrites an existing key rather than throwing, which
            // is what lets the same dictionary be passed in again.
            resultDictionary["ProcName" + item] = ProcessSetName;
            resultDictionary["FullProcName" + item] = ProcessSetFullName;

            // If we just go with raw duration time, series could have nothing big and no visual indication of activites at all.
            if (Duration <= 0)
                resultDictionary["Duration" + item] = 0.1;
            else
                resultDictionary["Duration" + item] = (long)Duration;
            
            resultDictionary["InstanceCount" + item] = InstanceCount;
            resultDictionary["FormattedDuration" + item] = FormattedDuration;
            resultDictionary["ProcessVersion" + item] = ProcessVersion;
            resultDictionary["ExplodeFeild" + i] = ExplodeField;
            // This key has no suffix, so each call replaces the previous value.
            resultDictionary["uniqueKey"] = "uk" + randomNumber;

            // The Item key is written only for a non-empty suffix, so a single unsuffixed series
            // carries no Item entry.
            if (!String.IsNullOrEmpty(item))
                resultDictionary["Item"] = item;

            resultDictionary["Measure" + item] = Measure;
            resultDictionary["FormattedInstances" + item] = FormattedInstanceCount.ToString(); // Must be string to respect formatting requirements
            // These keys are shared across series, so only the last row's values survive.
            resultDictionary["MaxInstanceCount"] = MaxInstanceCount;
            resultDictionary["MaxDuration"] = MaxDuration;
            resultDictionary["DayWeek"] = Day;

            // For example, hour 15 with fullClock false gives "03:00 PM", and with fullClock true
            // it gives "15:00".
            resultDictionary["Hour"] = WorkflowHandlerCommon.FormatHour(Hour, fullClock);
            
            resultDictionary["Week"] = Week.ToString();
            
            // A Month of 0 or less means no month, and it maps to an empty string rather than a
            // name.
            if (Month > 0)
                resultDictionary["Month"] = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(Month);
            else
                resultDictionary["Month"] = string.Empty;

            resultDictionary["Quarter"] = Quarter.ToString();
            resultDictionary["Year"] = Year.ToString();
            // Both dates use the current culture's short date format; Range joins start and end
            // with "|" so the pair stays in one value.
            resultDictionary["Date" + item] = date.ToShortDateString();
            resultDictionary["Range" + item] = (date.ToShortDateString() + "|" + endDate.ToShortDateString());
            
            return resultDictionary;
        }
    }
}
