/*
 * Turns a reference DateTime into report date ranges, each returned as a two-item ArrayList
 * holding the start and then the end. Month and week ranges begin at midnight on their first day
 * and end at 23:59:59 on their last day. The day-count ranges and Yesterday and Tomorrow run from
 * one midnight to another. Week ranges run Monday to Sunday, using DayOfWeekNumber to count Monday
 * as 1. No state is kept, so the methods can be called in any order.
 */
using System;
using System.Collections;
using System.Data.SqlClient;

namespace ReportFunctions
{
	public class DateFunctions
	{
		public DateFunctions()
		{
		}

		/// <summary>
		/// Steps back one month, then builds the 1st of that month and one second before the 1st of
		/// the next, so any day in March gives 1 February 00:00:00 to 28 or 29 February 23:59:59.
		/// AddMonths clamps 31 March to the end of February, which is harmless because only Year
		/// and Month are read.
		/// </summary>
		public ArrayList LastMonth(DateTime currentDateTime)
		{
			ArrayList dateList = new ArrayList(2);

			DateTime lastMonth = currentDateTime.AddMonths(-1);
			dateList.Add(new DateTime(lastMonth.Year,lastMonth.Month,1).Date);
			dateList.Add(new DateTime(lastMonth.Year,lastMonth.Month,1).AddMonths(1).Date.AddSeconds(-1));

			return dateList;
		}
		public ArrayList CurrentMonth(DateTime currentDateTime)
		{
			ArrayList dateList = new ArrayList(2);

			DateTime now = currentDateTime;
			dateList.Add(new DateTime (now.Year,now.Month,1).Date);
			// 86399 seconds is one second short of a day, so the end falls at 23:59:59 on the last
			// day that DaysInMonth reports.
			dateList.Add(new DateTime(now.Year,now.Month,DateTime.DaysInMonth(now.Year,now.Month)).Date.AddSeconds(86399));

			return dateList;
		}
		public ArrayList NextMonth(DateTime currentDateTime)
		{
			ArrayList dateList = new ArrayList(2);
			DateTime nextMonth = currentDateTime.AddMonths(1);
			dateList.Add(new DateTime(nextMonth.Year,nextMonth.Month,1).Date);
			dateList.Add(new DateTime(nextMonth.Year,nextMonth.Month,DateTime.DaysInMonth(nextMonth.Year,nextMonth.Month)).Date.AddSeconds(86399));

			return dateList;
		}
		/// <summary>
		/// Spans two whole months: for 10 January it runs from 1 December of the prior year at
		/// midnight to 31 January 23:59:59, because AddMonths carries the year back.
		/// </summary>
		public ArrayList CurrentAndPreviousMonths(DateTime currentDateTime)
		{
			ArrayList dateList = new ArrayList(2);

			DateTime lastMonth = currentDateTime.AddMonths(-1);
			DateTime now = currentDateTime;
			dateList.Add(new DateTime(lastMonth.Year,lastMonth.Month,1).Date);
			dateList.Add(new DateTime(now.Year,now.Month,DateTime.DaysInMonth(now.Year,now.Month)).Date.AddSeconds(86399));

			return dateList;
		}
		public ArrayList CurrentAndNextMonths(DateTime currentDateTime)
		{
			ArrayList dateList = new ArrayList(2);
			DateTime now = currentDateTime;
			DateTime nextMonth = currentDateTime.AddMonths(1);
			dateList.Add(new DateTime(now.Year,now.Month,1).Date);
			dateList.Add(new DateTime(nextMonth.Year,nextMonth.Month,DateTime.DaysInMonth(nextMonth.Year,nextMonth.Month)).Date.AddSeconds(86399));

			return dateList;
		}
		public ArrayList LastWeek(DateTime currentDateTime)
		{
			ArrayList dateList = new ArrayList(2);
			string dayName = currentDateTime.DayOfWeek.ToString();


			DateTime currentDate = currentDateTime.AddDays(-7);
			// Going back seven days keeps the weekday, and then subtracting DayOfWeekNumber minus
			// one lands on that week's Monday. For Wednesday the 13th, this gives the 6th minus 2
			// days, which is Monday the 4th. The end is Monday the 11th minus one second.
			DateTime startDate = currentDate.AddDays((DayOfWeekNumber(currentDate.DayOfWeek)-1)*-1);

			DateTime endDate = startDate.AddDays(7);
			dateList.Add(new DateTime(startDate.Year,startDate.Month,startDate.Day).Date);
			dateList.Add(new DateTime(endDate.Year,endDate.Month,endDate.Day).Date.AddSeconds(-1));

			return dateList;
		}
		/// <summary>
		/// Wed 2024-03-13 gives Mon 03-11 to Sun 03-17. The end here is Sunday at 23:59:59, as in
		/// LastWeek and NextWeek.
		/// </summary>
		public ArrayList ThisWeek(DateTime currentDateTime)
		{
			ArrayList dateList = new ArrayList(2);
			// For a Sunday the number is 7, so the start moves back six days to Monday and the end
			// offset 7 - 7 is zero, keeping Sunday as the last day.
			DateTime startDate = currentDateTime.AddDays((DayOfWeekNumber(currentDateTime.DayOfWeek)-1)*-1);
			DateTime endDate = currentDateTime.AddDays((7- DayOfWeekNumber(currentDateTime.DayOfWeek)));
			dateList.Add(new DateTime(startDate.Year,startDate.Month,startDate.Day).Date);
			dateList.Add(new DateTime(endDate.Year,endDate.Month,endDate.Day).Date.AddSeconds(86399));
			return dateList;
		}
		public ArrayList NextWeek(DateTime currentDateTime)
		{
			ArrayList dateList = new ArrayList(2);
			DateTime currentDate = currentDateTime.AddDays(7);
			// Jumping a week ahead before snapping back to Monday picks the following week, so
			// Wednesday the 13th gives Monday the 18th through Sunday the 24th 23:59:59.
			DateTime startDate = currentDate.AddDays((DayOfWeekNumber(currentDate.DayOfWeek)-1)*-1);
			DateTime endDate = startDate.AddDays(7);
			dateList.Add(new DateTime(startDate.Year,startDate.Month,startDate.Day).Date);
			dateList.Add(new DateTime(endDate.Year,endDate.Month,endDate.Day).Date.AddSeconds(-1));
			return dateList;
		}
		public ArrayList Yesterday(DateTime currentDateTime)
		{
			ArrayList dateList = new ArrayList(2);

			// The end is midnight at the start of the reference day, not 23:59:59, so the pair
			// holds yesterday's two midnight boundaries.
			dateList.Add(currentDateTime.AddDays(-1).Date);
			dateList.Add(currentDateTime.Date);
			return dateList;
		}
		public ArrayList Tomorrow(DateTime currentDateTime)
		{
			ArrayList dateList = new ArrayList(2);

			dateList.Add(currentDateTime.AddDays(1).Date);
			dateList.Add(currentDateTime.AddDays(2).Date);
			return dateList;
		}
	    /// <summary>
	    /// Time of day is dropped at both ends, so 15:00 on the 13th yields the 6th 00:00 to the
	    /// 13th 00:00. The other LastNDays and NextNDays methods follow this pattern with their own
	    /// counts and direction.
	    /// </summary>
	    public ArrayList Last7Days(DateTime currentDateTime)
		{
			ArrayList dateList = new ArrayList(2);

			dateList.Add(currentDateTime.AddDays(-7).Date);
			dateList.Add(currentDateTime.AddDays(0).Date);
			return dateList;
		}
		public ArrayList Last30Days(DateTime currentDateTime)
		{
			ArrayList dateList = new ArrayList(2);

			dateList.Add(currentDateTime.AddDays(-30).Date);
			dateList.Add(currentDateTime.AddDays(0).Date);
			return dateList;
		}
		public ArrayList Last60Days(DateTime currentDateTime)
		{
			ArrayList dateList = new ArrayList(2);

			dateList.Add(currentDateTime.AddDays(-60).Date);
			dateList.Add(currentDateTime.AddDays(0).Date);
			return dateList;
		}
		public ArrayList Last90Days(DateTime currentDateTime)
		{
			ArrayList dateList = new ArrayList(2);

			dateList.Add(currentDateTime.AddDays(-90).Date);
			dateList.Add(currentDateTime.AddDays(0).Date);
			return dateList;
		}
		public ArrayList Last120Days(DateTime currentDateTime)
		{
			ArrayList dateList = new ArrayList(2);

			dateList.Add( currentDateTime.AddDays(-120).Date);
			dateList.Add(currentDateTime.AddDays(0).Date);
			return dateList;
		}
		public ArrayList Next7Days(DateTime currentDateTime)
		{
			ArrayList dateList = new ArrayList(2);

			dateList.Add(currentDateTime.AddDays(0).Date);
			dateList.Add(currentDateTime.AddDays(7).Date);
			return dateList;
		}
		public ArrayList Next30Days(DateTime currentDateTime)
		{
			ArrayList dateList = new ArrayList(2);

			dateList.Add(currentDateTime.AddDays(0).Date);
			dateList.Add(currentDateTime.AddDays(30).Date);
			return dateList;
		}
		public ArrayList Next60Days(DateTime currentDateTime)
		{
			ArrayList dateList = new ArrayList(2);

			dateList.Add(currentDateTime.AddDays(0).Date);
			dateList.Add(currentDateTime.AddDays(60).Date);
			return dateList;
		}
		public ArrayList Next90Days(DateTime currentDateTime)
		{
			ArrayList dateList = new ArrayList(2);

			dateList.Add(currentDateTime.AddDays(0).Date);
			dateList.Add(currentDateTime.AddDays(90).Date);
			return dateList;
		}
		public ArrayList Next120Days(DateTime currentDateTime)
		{
			ArrayList dateList = new ArrayList(2);
			dateList.Add(currentDateTime.AddDays(0).Date);
			dateList.Add(currentDateTime.AddDays(120).Date);
			return dateList;
		}

		/// <summary>
		/// Maps the DayOfWeek enum, where Sunday is 0, onto Monday = 1 through Sunday = 7, so the
		/// week methods can treat Sunday as the end of the week. A value outside the seven named
		/// members returns 0.
		/// </summary>
		private static int DayOfWeekNumber(DayOfWeek dayOfWeek)
		{
			int intDayOfWeek = 0;

			switch (dayOfWeek)
			{
				case System.DayOfWeek.Monday :
					intDayOfWeek = 1;
			        break;
				case System.DayOfWeek.Tuesday :
					intDayOfWeek = 2;
			        break;
				case System.DayOfWeek.Wednesday :
					intDayOfWeek = 3;
			        break;
				case System.DayOfWeek.Thursday :
					intDayOfWeek = 4;
			        break;
				case System.DayOfWeek.Friday :
					intDayOfWeek = 5;
			        break;
				case System.DayOfWeek.Saturday :
					intDayOfWeek = 6;
			        break;
				case System.DayOfWeek.Sunday :
					intDayOfWeek = 7;
			        break;
			};

			return intDayOfWeek;

		}		
	}
	
}
