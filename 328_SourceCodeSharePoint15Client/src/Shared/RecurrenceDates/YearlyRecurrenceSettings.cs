using System;
using System.ComponentModel;

namespace SourceCode.SharePoint15.Client.Shared.RecurrenceDates
{
    /// <summary>
    /// YearlyRecurrenceSettings is used for occurrences of any event that recurs on a specific annual pattern. For example, an event with occurrences every April 2nd or occurrences every first Tuesday of November.
    /// </summary>
    public class YearlyRecurrenceSettings : RecurrenceSettings
    {
        /// <summary>
        /// Gets or sets the yearly type.
        /// </summary>
        /// <value>
        /// The yearly type.
        /// </value>
        public YearlyRecurrenceOptionType YearlyRecurrenceOptionType { get; set; }

        /// <summary>
        /// Gets or sets the yearly specific date part one.
        /// </summary>
        /// <value>
        /// The yearly specific date part one.
        /// </value>
        public SpecificDateNumericPosition YearlySpecificDatePartOne { get; set; }

        /// <summary>
        /// Gets or sets the yearly specific date part two.
        /// </summary>
        /// <value>
        /// The yearly specific date part two.
        /// </value>
        public SpecificDateDayOfWeek YearlySpecificDateDayOfWeek { get; set; }

        /// <summary>
        /// Gets or sets the yearly specific date part three.
        /// </summary>
        /// <value>
        /// The yearly specific date part three.
        /// </value>
        public SpecificDateMonthOfYear YearlySpecificDateMonthOfYear { get; set; }

        /// <summary>
        /// Gets or sets the specific day of month.
        /// </summary>
        /// <value>
        /// The specific day of month.
        /// </value>
        public int SpecificDayOfMonth { get; set; }

        /// <summary>
        /// Gets or sets the specific month of year.
        /// </summary>
        /// <value>
        /// The specific month of year.
        /// </value>
        public int SpecificMonthOfYear { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="YearlyRecurrenceSettings"/> class for YearlyRecurrenceType.CustomDateFormat
        /// </summary>
        /// <param name="startDate">The start date.</param>
        /// <param name="numberOfOccurences">The number of occurences.</param>
        /// <param name="recurrenceInterval">The recurrence interval.</param>
        /// <param name="specificDateNumericPosition">The yearly date part one.</param>
        /// <param name="specificDateDayOfWeek">The yearly date part two.</param>
        /// <param name="specificDateMonthOfYear">The yearly date part three.</param>
        public YearlyRecurrenceSettings(DateTime startDate, int numberOfOccurences, int recurrenceInterval, SpecificDateNumericPosition specificDateNumericPosition, SpecificDateDayOfWeek specificDateDayOfWeek, SpecificDateMonthOfYear specificDateMonthOfYear) : base(startDate, numberOfOccurences, recurrenceInterval)
        {
            YearlySpecificDatePartOne = specificDateNumericPosition;
            YearlySpecificDateDayOfWeek = specificDateDayOfWeek;
            YearlySpecificDateMonthOfYear = specificDateMonthOfYear;
            YearlyRecurrenceOptionType = YearlyRecurrenceOptionType.CustomDateFormat;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="YearlyRecurrenceSettings"/> class for YearlyRecurrenceType.SpecificDayOfYear.
        /// </summary>
        /// <param name="startDate">The start date.</param>
        /// <param name="numberOfOccurences">The number of occurences.</param>
        /// <param name="recurrenceInterval">The recurrence interval.</param>
        /// <param name="specificDayOfMonth">The specific day of month.</param>
        /// <param name="specificMonthOfYear">The specific month of year.</param>
        public YearlyRecurrenceSettings(DateTime startDate, int numberOfOccurences, int recurrenceInterval, int specificDayOfMonth, int specificMonthOfYear) : base(startDate, numberOfOccurences, recurrenceInterval)
        {
            SpecificDayOfMonth = specificDayOfMonth;
            SpecificMonthOfYear = specificMonthOfYear;
            YearlyRecurrenceOptionType = YearlyRecurrenceOptionType.SpecificDayOfYear;
        }

        /// <summary>
        /// Gets the recurrence end date.
        /// </summary>
        /// <returns></returns>
        public override DateTime GetRecurrenceEndDate()
        {
            switch (YearlyRecurrenceOptionType)
            {
                case YearlyRecurrenceOptionType.SpecificDayOfYear:
                    return GetSpecificDayOfYearDate();

                case YearlyRecurrenceOptionType.CustomDateFormat:
                    return GetCustomDayOfYearDate();

                default:
                    throw new InvalidEnumArgumentException(); 
            }

            
        }

        private DateTime GetSpecificDayOfYearDate()
        {
            // Evaluate start value
            DateTime output = StartDate;
            int dayOfMonth = SpecificDayOfMonth;
            // Throws ArgumentOutOfRangeException if SpecificMonthOfYear is outside 1 to 12.
            int daysInSpecificMonth = DateTime.DaysInMonth(output.Year, SpecificMonthOfYear);

            //If dayOfMonth > daysInSpecificMonth, then dayOfMonth is set to be daysInSpecificMonth, for instance: dayOfMonth = 30, sepcificMonthOfYear = 02, then daysInSpecificMonth = 28, dayOfMonth will be set to 28
            if (daysInSpecificMonth < SpecificDayOfMonth)
            {
                dayOfMonth = daysInSpecificMonth;
            }

            DateTime workingDate = new DateTime(output.Year, SpecificMonthOfYear, dayOfMonth);
            // The first occurrence is found below, so one fewer interval jump remains.
            int occurrences = NumberOfOccurrences - 1;
     
            // Only dates are compared, so a start time later in the day still counts the same day
            // as the first occurrence.
            if (workingDate < output.Date)
            {
                //if the SpecificDate is earlier than start value the event will recur initiate next year
                output = workingDate.AddYears(1);
            }
            else
            {
                // set the startdate to the specific day of year we've found
                output = workingDate;
            }

            // calculate all interval jumps years
            for (int i = 0; i < occurrences; i++)
            {
                // AddYears moves 29 February to 28 February in a non-leap year; GetCorrectedDate
                // then brings the day back up where the month allows it.
                output = output.AddYears(RecurrenceInterval);
                output = GetCorrectedDate(output);
            }

            return output;
        }

        /// <summary>
        /// Raises the day back towards SpecificDayOfMonth, capped at the month length, e.g. day 31
        /// in February 2023 becomes 28 and in February 2024 becomes 29.
        /// </summary>
        private DateTime GetCorrectedDate(DateTime input)
        {

            DateTime output = input;

            // Hack the DateTime Overflow
            if (output.Day < SpecificDayOfMonth && DateTime.DaysInMonth(output.Year, output.Month) > output.Day)
            {
                // if we're trying to set the specific day of month to above possible days of that months, set to max
                if (SpecificDayOfMonth > DateTime.DaysInMonth(output.Year, output.Month))
                {
                    output = new DateTime(output.Year, output.Month, DateTime.DaysInMonth(output.Year, output.Month));
                }
                // set the day of month
                else
                {
                    output = new DateTime(output.Year, output.Month, SpecificDayOfMonth);
                }
            }

            return output;
        }
        /// <summary>
        /// Gets the custom day of year date.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">
        /// YearlySpecificDatePartOne
        /// or
        /// YearlySpecificDateDayOfWeek
        /// or
        /// YearlySpecificDateMonthOfYear
        /// </exception>
        private DateTime GetCustomDayOfYearDate()
        {
            if (YearlySpecificDatePartOne == SpecificDateNumericPosition.NotSet)
            {
                throw new ArgumentNullException((YearlySpecificDatePartOne.ToString()));
            }
            if (YearlySpecificDateDayOfWeek == SpecificDateDayOfWeek.NotSet)
            {
                throw new ArgumentNullException((YearlySpecificDateDayOfWeek.ToString()));
            }
            if (YearlySpecificDateMonthOfYear == SpecificDateMonthOfYear.NotSet)
            {
                throw new ArgumentNullException((YearlySpecificDateMonthOfYear.ToString()));
            }

            // yearly recurrence consists of the following parts: 
            // part one:    the position in the sentence (first, second, third, fourth, last)  
            // part two:    which day
            // part three:  which month
            // sample recurrence pattern: "Every first Tuesday of November."

            // Evaluate start value
            DateTime output = StartDate;
            int year = output.Year;

            for (int i = 0; i < NumberOfOccurrences; i++)
            {
                // Each pass recomputes from the year alone.
                output = GetCustomDate(year);

                // if nr 1 iteration is before the start date, we must run the custom "calculation" a second time
                if (output < StartDate.Date)
                {
                    year++;
                    output = GetCustomDate(year);
                }

                year += RecurrenceInterval;
            }

            return output;
        }

        private DateTime GetCustomDate(int year)
        {
            DateTime workingDate = new DateTime(year, (int)YearlySpecificDateMonthOfYear, 1);
            int day = 1;
            // Depends on the enum order, First having value 0, so First gives 1 and Fourth gives
            // 4.
            int datePartsTotal = (int)YearlySpecificDatePartOne + 1; // sets specified occurence in the input sentence, for instance 4th Wednesday, "4" is the part one and "Wednesday" is the part two
            int daysOfMonth = DateTime.DaysInMonth(year, workingDate.Month);

            switch (YearlySpecificDateDayOfWeek)
            {
                case SpecificDateDayOfWeek.Day:
                    // when last day, then this somewhat builds itself
                    if (YearlySpecificDatePartOne == SpecificDateNumericPosition.Last)
                    {
                        workingDate = new DateTime(year, workingDate.Month, DateTime.DaysInMonth(year, workingDate.Month));
                    }
                    // set the day or that months iteration
                    else
                    {
                        // The position is used as the day of month, e.g. Third with Day gives the
                        // 3rd.
                        workingDate = new DateTime(year, workingDate.Month, datePartsTotal);
                    }
                    break;
                case SpecificDateDayOfWeek.WeekDay:

                    // Calculate the weekdays
                    int countWeekDays = 0;
                    DateTime workingDateWeekdays = workingDate;

                    // The loop visits at most daysOfMonth days starting on the 1st, so it never
                    // leaves the month.
                    do
                    {
                        // count iteration if not weekend day
                        if (workingDate.DayOfWeek != DayOfWeek.Saturday && workingDate.DayOfWeek != DayOfWeek.Sunday)
                        {
                            // find last occurence of weekday
                            if (YearlySpecificDatePartOne == SpecificDateNumericPosition.Last)
                            {
                                workingDateWeekdays = workingDate;
                            }

                            // find first occurence of weekday
                            else
                            {
                                countWeekDays++;
                                if(countWeekDays == datePartsTotal)
                                {
                                    // Stops with workingDate on the nth weekday; if it is never
                                    // reached the loop ends on the first day of the next month.
                                    break;
                                }
                            }
                        }
                        // next
                        workingDate = workingDate.AddDays(1);
                        day++;
                    } while (day <= daysOfMonth);

                    // when last weekday, then this somewhat builds itself
                    if (YearlySpecificDatePartOne == SpecificDateNumericPosition.Last)
                    {
                        workingDate = workingDateWeekdays;
                    }
                    break;
                case SpecificDateDayOfWeek.WeekendDay:

                    // Calculate the weekend days
                    int countWeekendDays = 0;
                    DateTime workingDateWeekendDays = workingDate;
                    do
                    {
                        // count iteration if weekend day
                        if (workingDate.DayOfWeek == DayOfWeek.Saturday || workingDate.DayOfWeek == DayOfWeek.Sunday)
                        {
                            // find last occurence of weekend day
                            if (YearlySpecificDatePartOne == SpecificDateNumericPosition.Last)
                            {
                                workingDateWeekendDays = workingDate;
                            }

                            // find first occurence of weekend day
                            else
                            {
                                countWeekendDays++;
                                if (countWeekendDays == datePartsTotal)
                                {
                                    break;
                                }
                            }
                        }
                        // next
                        workingDate = workingDate.AddDays(1);
                        day++;
                    } while (day <= daysOfMonth);

                    // when last weekendday, then this somewhat builds itself
                    if (YearlySpecificDatePartOne == SpecificDateNumericPosition.Last)
                    {
                        workingDate = workingDateWeekendDays;
                    }

                    break;

                case SpecificDateDayOfWeek.Monday:
                    workingDate = GetCustomWeekday(workingDate, DayOfWeek.Monday, daysOfMonth, datePartsTotal);
                    break;

                case SpecificDateDayOfWeek.Tuesday:
                    workingDate = GetCustomWeekday(workingDate, DayOfWeek.Tuesday, daysOfMonth, datePartsTotal);
                    break;

                case SpecificDateDayOfWeek.Wednesday:
                    workingDate = GetCustomWeekday(workingDate, DayOfWeek.Wednesday, daysOfMonth, datePartsTotal);
                    break;

                case SpecificDateDayOfWeek.Thursday:
                    workingDate = GetCustomWeekday(workingDate, DayOfWeek.Thursday, daysOfMonth, datePartsTotal);
                    break;

                case SpecificDateDayOfWeek.Friday:
                    workingDate = GetCustomWeekday(workingDate, DayOfWeek.Friday, daysOfMonth, datePartsTotal);
                    break;

                case SpecificDateDayOfWeek.Saturday:
                    workingDate = GetCustomWeekday(workingDate, DayOfWeek.Saturday, daysOfMonth, datePartsTotal);
                    break;

                case SpecificDateDayOfWeek.Sunday:
                    workingDate = GetCustomWeekday(workingDate, DayOfWeek.Sunday, daysOfMonth, datePartsTotal);
                    break;

            }

            return workingDate;
        }

        /// <summary>
        /// Finds the nth given weekday of the month, or the last one when the position is Last,
        /// e.g. the 1st Tuesday of November 2022 is 1 November.
        /// </summary>
        private DateTime GetCustomWeekday(DateTime startDate, DayOfWeek weekDay, int daysOfMonth, int firstDatePart)
        {
            int day = 1;
            int count = 0;
            DateTime output = startDate;
            DateTime workingDate = startDate;

            do
            {
                // count weekday
                if (workingDate.DayOfWeek == weekDay)
                {
                    // set the last day in the loop occurence
                    if (YearlySpecificDatePartOne == SpecificDateNumericPosition.Last)
                    {
                        output = workingDate;
                    }
                    // set the first weekday that occurs
                    else
                    {
                        count++;
                        // A fifth occurrence does not exist in every month, and then the result is
                        // the first day of the next month.
                        if (count == firstDatePart)
                        {
                            break;
                        }
                    }
                }
                // next
                workingDate = workingDate.AddDays(1);
                day++;
            } while (day <= daysOfMonth);

            // when featching the last weekday, we've already found it, as it runs through the whole month anyways
            if (YearlySpecificDatePartOne == SpecificDateNumericPosition.Last)
            {
                workingDate = output;
            }

            return workingDate;
        }
    }
}
