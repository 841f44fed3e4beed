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
                currentEventDate = GetNextDay(currentEventDate, lastDayOfWeek);
            }

            return currentEventDate;
        }

        /// <summary>
        /// Walks forward day by day until a chosen weekday is found, jumping (RecurrenceInterval -
        /// 1) * 7 days at the culture's last day of week; if no weekday is chosen the loop never
        /// ends.
        /// </summary>
        private DateTime GetNextDay(DateTime input, string lastDayOfWeek)
        {
            DateTime? output = null;
            while (output == null)
            {
                // Leaving a counted week (StartDate's week or a later one) skips the weeks of the
                // interval; the day before StartDate belongs to no counted week.
                if (input.DayOfWeek.ToString().Equals(lastDayOfWeek) && input >= StartDate.Date)
                {
                    input = input.AddDays((RecurrenceInterval - 1) * 7);
                }

                input = input.AddDays(1);

                switch (input.DayOfWeek)
                {
                    case DayOfWeek.Sunday:
                        if (ChosenDayOfWeekValues.Sunday)
                        {
                            output = input;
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
                        }
                        break;
                }
            }

            // The loop exits only once output is set, so Value never throws here.
            return output.Value;
        }

        /// <summary>
        /// Returns the day before the culture's first day of week for any culture whose week
        /// starts on neither Sunday nor Monday.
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

            DayOfWeek firstDayOfWeek = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            return ((DayOfWeek)(((int)firstDayOfWeek + 6) % 7)).ToString();
        }
    }
}
