/*
 * Turns input values into the forms SharePoint list items expect and writes them onto a client
 * object model ListItem through its indexer. Typed helpers handle dates (site time zone conversion
 * and all-day trimming), booleans, business-data identity/value pairs, and single or multiple
 * lookup ids. Two static helpers work on recurrence rule XML: one rewrites the windowEnd element
 * with a UTC timestamp, and the other reads the repeat pattern and the repeatInstances count and
 * passes them to daily, weekly, monthly or yearly settings objects to find the last occurrence's
 * date. The helpers keep no state of their own and never call the server; they only change the
 * item passed in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client.Extensions.System;
using SourceCode.SharePoint15.Client.Shared;
using SourceCode.SharePoint15.Client.Shared.RecurrenceDates;
using SourceCode.SharePoint15.Client.Shared.RegionalSettings;
using DateTimeFunctions = SourceCode.SharePoint15.Client.Shared.DateTimeFunctions;

namespace SourceCode.SharePoint15.Client.CSOMFunctions.Bases
{
    /// <summary>
    /// Represents the various list item functions
    /// </summary>
    public partial class ListItemBaseFunctions : ListBaseFunctions
    {
        #region Private Methods - Static

        /// <summary>
        /// Sets the first windowEnd element found at any depth to endDate converted to UTC. The
        /// time is written in invariant culture to whole seconds, with fractions dropped and a
        /// literal Z appended. When the XML has no windowEnd, the rule comes back re-serialized but
        /// otherwise unchanged.
        /// </summary>
        private static string ReplaceRecurrenceDataEndDate(DateTime endDate, string recurrenceData)
        {
            // Parse needs a single root element and throws XmlException on malformed input, before
            // any change is made.
            var rule = XElement.Parse(recurrenceData);
            // The name carries no namespace, so a windowEnd in a namespace is not found and the
            // XML is returned as it was.
            var ends = rule.Descendants("windowEnd").FirstOrDefault();
            if (ends != null)
                ends.Value = endDate.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture) + "Z";
            return rule.ToString();
        }

        /// <summary>
        /// Works out the date of the final occurrence from a rule section holding a repeat element,
        /// whose first child names the pattern, and a repeatInstances count. The pattern's
        /// attributes pick the matching recurrence settings constructor, whose GetRecurrenceEndDate
        /// gives the result. Missing or non-numeric required attributes throw with the attribute
        /// named in the message.
        /// </summary>
        private static DateTime CalculateEndDateByOccurences(DateTime startDate, XElement ruleSection)
        {
            // Stays null until one pattern branch sets it; any path that leaves it null ends at
            // the ArgumentNullException at the bottom.
            DateTime? newEndDate = null;

            if (ruleSection != null)
            {
                // The repeat element must be a direct child of the rule section; a deeper one is
                // not found.
                var repeat = ruleSection.Element("repeat");
                if (repeat == null)
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_InvalidRecurrenceException, "Rule child element."));

                // repeat must contain at least one element, because First throws
                // InvalidOperationException on an empty sequence. Its local name selects the
                // branch below and its attributes carry the frequency and day choices.
                var pattern = repeat.Elements().First();
                if (pattern == null)
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_InvalidRecurrenceException, "Day-pattern child element."));

                // The occurrence count is a sibling of repeat under the rule section, not an
                // attribute of the pattern element.
                var instRNode = ruleSection.Element("repeatInstances");
                if (instRNode == null)
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_InvalidRecurrenceException, "Repeat instance child element."));

                int instR;
                // The count is parsed with the current culture's integer rules; text such as "ten"
                // throws here before any pattern is examined.
                if (!int.TryParse(instRNode.Value, out instR))
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_InvalidRecurrenceException, "Repeat instance."));

                // The pattern checks are separate ifs, but each compares the whole local name
                // ignoring case, so at most one matches; "monthly" does not match "monthlyByDay".
                if (pattern.Name.LocalName.Equals("daily", StringComparison.OrdinalIgnoreCase))
                {
                    // If both weekday and dayFrequency are present, both blocks run and the
                    // dayFrequency result, computed second, is the one kept.
                    if (pattern.Attribute("weekday") != null)
                    {
                        // Daily - weekday
                        var dailyType = new DailyRecurrenceSettings(startDate, instR);
                        // The weekday form passes only the start date and count, with no
                        // frequency.
                        newEndDate = dailyType.GetRecurrenceEndDate();
                    }

                    if (pattern.Attribute("dayFrequency") != null)
                    {
                        // Daily - day frequency
                        int dayFreqVal;
                        // For example, dayFrequency="3" with five instances describes every third
                        // day, five times over, from startDate.
                        if (int.TryParse(pattern.Attribute("dayFrequency").Value, out dayFreqVal))
                        {
                            var dailyType = new DailyRecurrenceSettings(startDate, instR, dayFreqVal);
                            newEndDate = dailyType.GetRecurrenceEndDate();
                        }
                        else
                        {
                            throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_InvalidRecurrenceException, "dayFrequency"));
                        }
                    }
                }

                if (pattern.Name.LocalName.Equals("weekly", StringComparison.OrdinalIgnoreCase))
                {
                    // Without a weekFrequency attribute this branch sets nothing, so the method
                    // ends in the ArgumentNullException.
                    if (pattern.Attribute("weekFrequency") != null)
                    {
                        int weekFreqVal;
                        if (int.TryParse(pattern.Attribute("weekFrequency").Value, out weekFreqVal))
                        {
                            // A day flag is set only when its attribute exists and its value
                            // equals TRUE in any letter case; a missing attribute or any other
                            // value leaves that day unchosen.
                            var daysChosen = new ChosenDayOfWeekValues();

                            if (pattern.Attribute("mo") != null && pattern.Attribute("mo").Value.Equals("TRUE", StringComparison.OrdinalIgnoreCase))
                                daysChosen.Monday = true;

                            if (pattern.Attribute("tu") != null && pattern.Attribute("tu").Value.Equals("TRUE", StringComparison.OrdinalIgnoreCase))
                                daysChosen.Tuesday = true;

                            if (pattern.Attribute("we") != null && pattern.Attribute("we").Value.Equals("TRUE", StringComparison.OrdinalIgnoreCase))
                                daysChosen.Wednesday = true;

                            if (pattern.Attribute("th") != null && pattern.Attribute("th").Value.Equals("TRUE", StringComparison.OrdinalIgnoreCase))
                                daysChosen.Thursday = true;

                            if (pattern.Attribute("fr") != null && pattern.Attribute("fr").Value.Equals("TRUE", StringComparison.OrdinalIgnoreCase))
                                daysChosen.Friday = true;

                            if (pattern.Attribute("sa") != null && pattern.Attribute("sa").Value.Equals("TRUE", StringComparison.OrdinalIgnoreCase))
                                daysChosen.Saturday = true;

                            if (pattern.Attribute("su") != null && pattern.Attribute("su").Value.Equals("TRUE", StringComparison.OrdinalIgnoreCase))
                                daysChosen.Sunday = true;

                            // The settings object gets the start, the count, the week interval and
                            // the chosen days, and works out the final date from them.
                            var weeklyType = new WeeklyRecurrenceSettings(startDate, instR, weekFreqVal, daysChosen);
                            newEndDate = weeklyType.GetRecurrenceEndDate();
                        }
                        else
                        {
                            throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_InvalidRecurrenceException, "weekFrequency"));
                        }
                    }
                }

                // The monthly form requires both monthFrequency and day as integers; either one
                // missing or non-numeric throws with that attribute's name.
                if (pattern.Name.LocalName.Equals("monthly", StringComparison.OrdinalIgnoreCase))
                {
                    int monthFreqVal;
                    var count = instR;

                    if (pattern.Attribute("monthFrequency") != null)
                    {
                        if (!int.TryParse(pattern.Attribute("monthFrequency").Value, out monthFreqVal))
                            throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_InvalidRecurrenceException, "monthFrequency"));
                    }
                    else
                    {
                        throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_InvalidRecurrenceException, "monthFrequency"));
                    }

                    int dayVal;
                    if (pattern.Attribute("day") != null)
                    {
                        if (!int.TryParse(pattern.Attribute("day").Value, out dayVal))
                            throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_InvalidRecurrenceException, "day"));
                    }
                    else
                    {
                        throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_InvalidRecurrenceException, "day"));
                    }

                    // Monthly - Specific date
                    var monthlyType = new MonthlyRecurrenceSettings(startDate, count, monthFreqVal, dayVal);
                    // For example, monthFrequency="2" and day="15" describe the 15th of every
                    // second month, repeated instR times from startDate.
                    newEndDate = monthlyType.GetRecurrenceEndDate();
                }

                // The day-of-week monthly form; monthFrequency is required, while the position and
                // day-of-week attributes are optional and default to NotSet.
                if (pattern.Name.LocalName.Equals("monthlyByDay", StringComparison.OrdinalIgnoreCase))
                {
                    int monthFreqVal;
                    var count = instR;

                    if (pattern.Attribute("monthFrequency") != null)
                    {
                        if (!int.TryParse(pattern.Attribute("monthFrequency").Value, out monthFreqVal))
                            throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_InvalidRecurrenceException, "monthFrequency"));
                    }
                    else
                    {
                        throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_InvalidRecurrenceException, "monthFrequency"));
                    }

                    // weekdayOfMonth stays NotSet when missing or empty. A non-empty value is
                    // parsed case-insensitively against the enum, and text that Enum.TryParse
                    // rejects throws.
                    var smdNp = SpecificDateNumericPosition.NotSet;
                    if (pattern.Attribute("weekdayOfMonth") != null
                        && !string.IsNullOrEmpty(pattern.Attribute("weekdayOfMonth").Value)
                        && !Enum.TryParse(pattern.Attribute("weekdayOfMonth").Value, true, out smdNp))
                    {
                        throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_InvalidRecurrenceException, "weekdayOfMonth"));
                    }

                    // The day-of-week checks run in order and each match overwrites the last, so
                    // the last present attribute wins in the order day, weekday, weekend_day, mo,
                    // tu, we, th, fr, sa, su. With both weekday and fr present, the result is
                    // Friday. Only presence and a non-empty value count; the value is not compared
                    // with TRUE as in the weekly branch.
                    var smdDow = SpecificDateDayOfWeek.NotSet;
                    if (pattern.Attribute("day") != null
                        && !string.IsNullOrEmpty(pattern.Attribute("day").Value))
                    {
                        smdDow = SpecificDateDayOfWeek.Day;
                    }

                    if (pattern.Attribute("weekday") != null
                        && !string.IsNullOrEmpty(pattern.Attribute("weekday").Value))
                    {
                        smdDow = SpecificDateDayOfWeek.WeekDay;
                    }

                    if (pattern.Attribute("weekend_day") != null
                        && !string.IsNullOrEmpty(pattern.Attribute("weekend_day").Value))
                    {
                        smdDow = SpecificDateDayOfWeek.WeekendDay;
                    }

                    if (pattern.Attribute("mo") != null
                        && !string.IsNullOrEmpty(pattern.Attribute("mo").Value))
                    {
                        smdDow = SpecificDateDayOfWeek.Monday;
                    }

                    if (pattern.Attribute("tu") != null
                        && !string.IsNullOrEmpty(pattern.Attribute("tu").Value))
                    {
                        smdDow = SpecificDateDayOfWeek.Tuesday;
                    }

                    if (pattern.Attribute("we") != null
                        && !string.IsNullOrEmpty(pattern.Attribute("we").Value))
                    {
                        smdDow = SpecificDateDayOfWeek.Wednesday;
                    }

                    if (pattern.Attribute("th") != null
                        && !string.IsNullOrEmpty(pattern.Attribute("th").Value))
                    {
                        smdDow = SpecificDateDayOfWeek.Thursday;
                    }

                    if (pattern.Attribute("fr") != null
                        && !string.IsNullOrEmpty(pattern.Attribute("fr").Value))
                    {
                        smdDow = SpecificDateDayOfWeek.Friday;
                    }

                    if (pattern.Attribute("sa") != null
                        && !string.IsNullOrEmpty(pattern.Attribute("sa").Value))
                    {
                        smdDow = SpecificDateDayOfWeek.Saturday;
                    }

                    if (pattern.Attribute("su") != null
                        && !string.IsNullOrEmpty(pattern.Attribute("su").Value))
                    {
                        smdDow = SpecificDateDayOfWeek.Sunday;
                    }

                    // Monthly - day of week
                    var monthlyType = new MonthlyRecurrenceSettings(startDate, count, monthFreqVal, smdNp, smdDow);
                    // The position and day-of-week choices go to the overload that takes them
                    // instead of a day number.
                    newEndDate = monthlyType.GetRecurrenceEndDate();
                }

                // yearFreqVal is shared by both yearly branches and is assigned inside whichever
                // one runs; yearCount is the same occurrence count as instR.
                int yearFreqVal;
                var yearCount = instR;
                // The yearly specific-date form requires yearFrequency, day and month, each as an
                // integer, and throws naming the first one that is missing or non-numeric.
                if (pattern.Name.LocalName.Equals("yearly", StringComparison.OrdinalIgnoreCase))
                {
                    // Yearly - Specific date
                    if (pattern.Attribute("yearFrequency") != null)
                    {
                        if (!int.TryParse(pattern.Attribute("yearFrequency").Value, out yearFreqVal))
                            throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_InvalidRecurrenceException, "yearFrequency"));
                    }
                    else
                    {
                        throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_InvalidRecurrenceException, "yearFrequency"));
                    }

                    int day;
                    if (pattern.Attribute("day") != null)
                    {
                        if (!int.TryParse(pattern.Attribute("day").Value, out day))
                            throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_InvalidRecurrenceException, "day"));
                    }
                    else
                    {
                        throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_InvalidRecurrenceException, "day"));
                    }

                    int month;
                    if (pattern.Attribute("month") != null)
                    {
                        if (!int.TryParse(pattern.Attribute("month").Value, out month))
                            throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_InvalidRecurrenceException, "month"));
                    }
                    else
                    {
                        throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_InvalidRecurrenceException, "month"));
                    }

                    var rt = new YearlyRecurrenceSettings(startDate, yearCount, yearFreqVal, day, month);
                    // The result comes from the overload that takes a day number and a month
                    // number.
                    newEndDate = rt.GetRecurrenceEndDate();
                }

                // Mirrors monthlyByDay for the position and day-of-week, then adds a required
                // month and uses yearFrequency in place of monthFrequency.
                if (pattern.Name.LocalName.Equals("yearlyByDay", StringComparison.OrdinalIgnoreCase))
                {
                    // Yearly - day of week
                    if (pattern.Attribute("yearFrequency") != null)
                    {
                        if (!int.TryParse(pattern.Attribute("yearFrequency").Value, out yearFreqVal))
                            throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_InvalidRecurrenceException, "yearFrequency"));
                    }
                    else
                    {
                        throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_InvalidRecurrenceException, "yearFrequency"));
                    }

                    var smdNp = SpecificDateNumericPosition.NotSet;
                    if (pattern.Attribute("weekdayOfMonth") != null
                        && !string.IsNullOrEmpty(pattern.Attribute("weekdayOfMonth").Value)
                        && !Enum.TryParse(pattern.Attribute("weekdayOfMonth").Value, true, out smdNp))
                    {
                        throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_InvalidRecurrenceException, "weekdayOfMonth"));
                    }

                    // Same last-match-wins order as in monthlyByDay: day, weekday, weekend_day,
                    // then mo through su.
                    var smdDow = SpecificDateDayOfWeek.NotSet;
                    if (pattern.Attribute("day") != null
                        && !string.IsNullOrEmpty(pattern.Attribute("day").Value))
                    {
                        smdDow = SpecificDateDayOfWeek.Day;
                    }

                    if (pattern.Attribute("weekday") != null
                        && !string.IsNullOrEmpty(pattern.Attribute("weekday").Value))
                    {
                        smdDow = SpecificDateDayOfWeek.WeekDay;
                    }

                    if (pattern.Attribute("weekend_day") != null
                        && !string.IsNullOrEmpty(pattern.Attribute("weekend_day").Value))
                    {
                        smdDow = SpecificDateDayOfWeek.WeekendDay;
                    }

                    if (pattern.Attribute("mo") != null
                        && !string.IsNullOrEmpty(pattern.Attribute("mo").Value))
                    {
                        smdDow = SpecificDateDayOfWeek.Monday;
                    }

                    if (pattern.Attribute("tu") != null
                        && !string.IsNullOrEmpty(pattern.Attribute("tu").Value))
                    {
                        smdDow = SpecificDateDayOfWeek.Tuesday;
                    }

                    if (pattern.Attribute("we") != null
                        && !string.IsNullOrEmpty(pattern.Attribute("we").Value))
                    {
                        smdDow = SpecificDateDayOfWeek.Wednesday;
                    }

                    if (pattern.Attribute("th") != null
                        && !string.IsNullOrEmpty(pattern.Attribute("th").Value))
                    {
                        smdDow = SpecificDateDayOfWeek.Thursday;
                    }

                    if (pattern.Attribute("fr") != null
                        && !string.IsNullOrEmpty(pattern.Attribute("fr").Value))
                    {
                        smdDow = SpecificDateDayOfWeek.Friday;
                    }

                    if (pattern.Attribute("sa") != null
                        && !string.IsNullOrEmpty(pattern.Attribute("sa").Value))
                    {
                        smdDow = SpecificDateDayOfWeek.Saturday;
                    }

                    if (pattern.Attribute("su") != null
                        && !string.IsNullOrEmpty(pattern.Attribute("su").Value))
                    {
                        smdDow = SpecificDateDayOfWeek.Sunday;
                    }

                    SpecificDateMonthOfYear month;
                    if (pattern.Attribute("month") != null)
                    {
                        int monthVal;
                        // The integer is cast straight to SpecificDateMonthOfYear. A C# enum cast
                        // does not check range, so any integer gets past this point.
                        if (int.TryParse(pattern.Attribute("month").Value, out monthVal))
                            month = (SpecificDateMonthOfYear)monthVal;
                        else
                            throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_InvalidRecurrenceException, "month"));
                    }
                    else
                    {
                        throw new Exception(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_InvalidRecurrenceException, "month"));
                    }

                    var yd = new YearlyRecurrenceSettings(startDate, yearCount, yearFreqVal, smdNp, smdDow, month);
                    // The overload taking position, day-of-week and month decides the final
                    // occurrence.
                    newEndDate = yd.GetRecurrenceEndDate();
                }

                // A set value is returned even if later branches were skipped; only one branch can
                // match, so there is no conflict between branches.
                if (newEndDate != null)
                    return newEndDate.Value;
            }
            // Reached both when ruleSection is null and when no branch produced a date, for
            // example an unknown pattern name or a weekly pattern without weekFrequency.
            throw new ArgumentNullException("ruleSection");
        }

        #endregion

        #region Private Methods - Instance

        /// <summary>
        /// Writes a date field from the input value, converted with the site's regional time zone
        /// id. Empty input or a converted value of DateTime.MinValue clears the field. When
        /// allDayEvent is true, the three event date fields keep only the calendar day.
        /// </summary>
        private void AssignDateTimeValue(ListItem listItem, RuntimeField inputField, bool allDayEvent)
        {
            // For EndDate, the item's start field must already be in FieldValues; EventDate is
            // preferred over StartDate. With neither present, this throws before the end value is
            // examined, even when the end is being cleared.
            if (inputField.InternalName.Equals("EndDate", StringComparison.OrdinalIgnoreCase))
            {
                if (listItem.FieldValues.ContainsKey("EventDate"))
                {
                    // Writing the start value back through the indexer queues it as a field change
                    // in the same update as the end date. The DateTime cast leaves the value
                    // unchanged but throws InvalidCastException if the stored value is not a
                    // DateTime.
                    if (listItem["EventDate"] != null && allDayEvent)
                        listItem["EventDate"] = ((DateTime)listItem["EventDate"]);
                    else
                        listItem["EventDate"] = listItem["EventDate"];
                }
                else if (listItem.FieldValues.ContainsKey("StartDate"))
                {
                    // Same write-back as for EventDate, used when the item carries StartDate
                    // instead.
                    if (listItem["StartDate"] != null && allDayEvent)
                        listItem["StartDate"] = ((DateTime)listItem["StartDate"]);
                    else
                        listItem["StartDate"] = listItem["StartDate"];
                }
                else
                {
                    // The message names EventDate even though StartDate was also accepted.
                    throw new PropertyOrFieldNotInitializedException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_FieldNotFound, "EventDate"));
                }
            }

            // The null-conditional call makes a null Value count as empty, so both null and ""
            // clear the field and stop here.
            if (string.IsNullOrEmpty(inputField.Value?.ToString()))
            {
                listItem[inputField.InternalName] = null;
                return;
            }

            // The conversion result is compared with DateTime.MinValue next; that value clears the
            // field instead of being stored.
            var tData = DateTimeFunctions.ConvertToSharePointDateTime(inputField.Value, SharePointRegionalSettings.SharePointTimeZoneInfo.SharePointTimeZoneId);
            if (tData != DateTime.MinValue)
            {
                // All-day handling applies only to StartDate, EventDate and EndDate; other date
                // fields on an all-day item are stored as converted.
                if (allDayEvent)
                {
                    if (inputField.InternalName.Equals("StartDate", StringComparison.OrdinalIgnoreCase)
                        || inputField.InternalName.Equals("EventDate", StringComparison.OrdinalIgnoreCase)
                        || inputField.InternalName.Equals("EndDate", StringComparison.OrdinalIgnoreCase))
                    {
                        // Date drops the time of day, so a value converted to 18:45 becomes
                        // midnight of the same day before ConverToSharePointDateTimeFromUtc
                        // applies the site time zone.
                        listItem[inputField.InternalName] = DateTimeFunctions.ConverToSharePointDateTimeFromUtc(tData.Date, SharePointRegionalSettings.SharePointTimeZoneInfo.SharePointTimeZoneId);
                        return;
                    }
                }

                // Non-event date fields, and all dates when allDayEvent is false, keep the
                // converted time as is.
                listItem[inputField.InternalName] = tData;
            }
            else
            {
                listItem[inputField.InternalName] = null;
            }
        }

        /// <summary>
        /// A non-null value is turned to text and passed to CastToBool. A null value is written as
        /// null, which clears the field rather than leaving it unchanged.
        /// </summary>
        private void AssignBooleanValue(ListItem listItem, RuntimeField inputField)
        {
            if (inputField.Value != null)
            {
                var boolValue = StringExtensions.CastToBool(inputField.Value.ToString());
                listItem[inputField.InternalName] = boolValue;
            }
            else
            {
                listItem[inputField.InternalName] = inputField.Value;
            }
        }

        /// <summary>
        /// Expects "identity;#value". Splitting once on ";#" turns "42;#Name" into ["42",
        /// "Name"], so index 0 is the identity and index 1 is the display value.
        /// </summary>
        private static void AssignBusinessDataValue(ListItem listItem, RuntimeField inputField)
        {
            var inputSource = inputField.Value.ToString();
            // A value without ";#" is rejected before the split, so the index 1 read below cannot
            // fail for input of that form.
            if (!inputSource.Contains(";#"))
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Properties.Resources.error_InvalidCommaHashDataValue, XmlConvert.EncodeName("<BdcIdentity>"), XmlConvert.EncodeName("<Value>")));

            // A count of 2 splits only at the first separator and keeps later ones in the value:
            // "42;#Name;#X" gives "42" and "Name;#X".
            var inputList = inputSource.Split(new[] { ";#" }, 2, StringSplitOptions.None);
            // The identity goes into the field whose name is held in inputField.Data, and the
            // display value into the field named by InternalName.
            listItem[inputField.Data] = inputList.GetValue(0).ToString();
            listItem[inputField.InternalName] = inputList.GetValue(1).ToString();
        }

        /// <summary>
        /// Writes a single lookup id only when the value's text parses as an int: "7" stores 7.
        /// Null, "abc" or "7;#Name" leave the field untouched rather than clearing it.
        /// </summary>
        private static void AssignLookupFieldType(ListItem listItem, RuntimeField inputField)
        {
            int lookupVal;
            if (inputField.Value != null && int.TryParse(inputField.Value.ToString(), out lookupVal))
                listItem[inputField.InternalName] = lookupVal;
        }

        private static void AssignLookupFieldTypeMulti(ListItem listItem, RuntimeField inputField)
        {
            // Values that are not strings, including null, leave the field unchanged.
            if (!(inputField.Value is string))
                return;

            // Splits on ';' and drops empty entries, so "3;;5;" yields 3 and 5. An empty string
            // yields an empty array, which is still assigned and so clears the lookups.
            var lookupValues = inputField.Value.ToString().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            var lookupList = new List<FieldLookupValue>(lookupValues.Length);
            // int.Parse throws FormatException on any entry that is not a whole number. An input
            // such as "3;#Name" fails on "#Name", and the field is not assigned.
            lookupList.AddRange(lookupValues.Select(lookupValue => new FieldLookupValue { LookupId = int.Parse(lookupValue, CultureInfo.InvariantCulture) }));

            // The array of FieldLookupValue replaces the field's lookups as a whole; no existing
            // ids are merged in.
            listItem[inputField.InternalName] = lookupList.ToArray();
        }

        #endregion
    }
}
