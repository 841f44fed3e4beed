using System;

namespace SourceCode.SharePoint15.Client.Shared.RecurrenceDates
{
    /// <summary>
    /// WeeklyRecurrenceSettings is used for occurrences of any event that recurs on a specific weekday pattern. 
    /// For example, an event with occurrences every Tuesday. 
    /// </summary>
    public class WeeklyRecurrenceSettings : RecurrenceSettings
    {
        /// <summary>
        /// Gets or sets the chosen day of week values.
        /// </summary>
        /// <value>
        /// The chosen day of week values.
        /// </value>
        public ChosenDayOfWeekValues ChosenDayOfWeekValues { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WeeklyRecurrenceSettings"/> class.
        /// </summary>
        /// <param name="startDate">The start date.</param>
        /// <param name="numberOfOccurences">The number of occurrences.</param>
        /// <param name="recurrenceInterval">The recurrence interval.</param>
        /// <param name="chosenDayOfWeekValues">The chosen day of week values.</param>
        public WeeklyRecurrenceSettings(DateTime startDate, int numberOfOccurences, int recurrenceInterval, ChosenDayOfWeekValues chosenDayOfWeekValues) : base(startDate, numberOfOccurences, recurrenceInterval)
        {
            ChosenDayOfWeekValues = chosenDayOfWeekValues;
        }

        /// <summary>
        /// Gets the recurrence end date.
        /// </summary>
        /// <returns></returns>
        public override DateTime GetRecurrenceEndDate()
        {
            return GetEveryXWeeksValue();
        }

        private DateTime GetEveryXWeeksValue()
        {
            // Starting one day before StartDate lets the first GetNextDay call, which always steps
            // a day forward before testing, match StartDate itself when it falls on a chosen
            // weekday.
            DateTime currentEventDate = StartDate.AddDays(-1);

            // The week boundary follows the current culture's first day of week, so the same
            // settings can give different end dates on different machines.
            string lastDayOfWeek = GetLastDayOfWeek();

            // Each pass moves to the next chosen weekday, so the result is the date of the last
            // occurrence; with zero or negative occurrences StartDate minus one day is returned.
            for (int i = 0; i < NumberOfOccurrences; i++)
            {
                if (i == 0)
                {
                    // Only the first occurrence passes firstInterval, which allows the interval
                    // jump inside the Saturday and Sunday cases on that call alone.
                    currentEventDate = GetNextDay(currentEventDate, true, false, lastDayOfWeek);
                }
                else if (i == NumberOfOccurrences - 1)
                {
                    currentEventDate = GetNextDay(currentEventDate, false, true, lastDayOfWeek);
                }
                else
                {
                    currentEventDate = GetNextDay(currentEventDate, false, false, lastDayOfWeek);
                }

            }

            return currentEventDate;
        }

        /// <summary>
        /// Walks forward day by day until a chosen weekday is found, jumping (RecurrenceInterval -
        /// 1) * 7 days at the culture's last day of week; if no weekday is chosen the loop never
        /// ends.
        /// </summary>
        private DateTime GetNextDay(DateTime input, bool firstInterval, bool lastInterval, string lastDayOfWeek)
        {
            DateTime? output = null;
            int lastDayOfWeekCounatbleNumbers = 0;
            while (output == null)
            {
                // Hack the Saturday hack
                if (input.DayOfWeek.ToString().Equals(lastDayOfWeek) && lastDayOfWeekCounatbleNumbers > 0)
                {
                    // The counter only rises when a match falls on the last day of week, so this
                    // skip applies once the walk passes that day again within the same call.
                    input = input.AddDays((RecurrenceInterval - 1) * 7);
                }

                input = input.AddDays(1);

                switch (input.DayOfWeek)
                {
                    case DayOfWeek.Sunday:
                        if (ChosenDayOfWeekValues.Sunday)
                        {
                            output = input;

                            if (lastDayOfWeek.Equals("Saturday", StringComparison.OrdinalIgnoreCase))
                            {
                                lastDayOfWeekCounatbleNumbers++;
                            }

                            // With an interval of 2 and a Sunday week end, a first Sunday match is
                            // moved 7 days on, to the Sunday of the next counted week.
                            if( (RecurrenceInterval > 1 && !lastInterval && lastDayOfWeek.Equals("Sunday", StringComparison.OrdinalIgnoreCase)) && firstInterval)
                            {
                                output = input.AddDays((RecurrenceInterval - 1) * 7);
                            }
                        }
                        break;

                    case DayOfWeek.Monday:
                        if (ChosenDayOfWeekValues.Monday)
                        {
                            output = input;
                        }
                        break;

                    case DayOfWeek.Tuesday:
                        if (ChosenDayOfWeekValues.Tuesday)
                        {
                            output = input;
                        }
                        break;

                    case DayOfWeek.Wednesday:
                        if (ChosenDayOfWeekValues.Wednesday)
                        {
                            output = input;
                        }
                        break;

                    case DayOfWeek.Thursday:
                        if (ChosenDayOfWeekValues.Thursday)
                        {
                            output = input;
                        }
                        break;

                    case DayOfWeek.Friday:
                        if (ChosenDayOfWeekValues.Friday)
                        {
                            output = input;
                        }
                        break;

                    case DayOfWeek.Saturday:
                        if (ChosenDayOfWeekValues.Saturday)
                        {
                            output = input;

                            if( lastDayOfWeek.Equals("Saturday", StringComparison.OrdinalIgnoreCase))
                            { 
                                lastDayOfWeekCounatbleNumbers++;
                            }
                            if ((RecurrenceInterval > 1 && !lastInterval && lastDayOfWeek.Equals("Saturday", System.StringComparison.OrdinalIgnoreCase)) && firstInterval)
                            {
                                output = input.AddDays((RecurrenceInterval - 1) * 7);
                            }
                        }
                        //Hack the Saturday hack, then skip the weeks of the interval
                        else if (RecurrenceInterval > 1)
                        {
                            input = input.AddDays((RecurrenceInterval - 1) * 7);
                        }
                        break;
                }
            }

            // The loop exits only once output is set, so Value never throws here.
            return output.Value;
        }

        /// <summary>
        /// Returns null for any culture whose week starts on neither Sunday nor Monday, and the
        /// Equals calls in GetNextDay then throw NullReferenceException.
        /// </summary>
        private string GetLastDayOfWeek()
        {
            if (System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek.ToString().Equals("Sunday", StringComparison.OrdinalIgnoreCase))
            {
                return "Saturday";
            }
            else if (System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek.ToString().Equals("Monday", StringComparison.OrdinalIgnoreCase))
            {
                return "Sunday";
            }

            return null;
        }
    }
}
