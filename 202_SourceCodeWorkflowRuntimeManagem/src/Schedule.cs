/*
 * Wraps lists of availability dates and weekly availability hours as array values for the SQL
 * Server table types named in SubType. Each class declares its column layout in
 * GetRepresentativeTable. GetEnumerator then streams one object[] per item, with each position
 * matching a column in that layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SourceCode.Data;
using SourceCode.Workflow.Management;

namespace SourceCode.Workflow.Runtime.Management
{
  internal sealed class AvailabilityDatesArrayValue : DbArrayValue
  {
    private readonly IEnumerable<AvailabilityDate> _availabilityDates;

    protected override string SubType
    {
      get { return "[Server].[AvailabilityDatesBatch]"; }
    }

    public AvailabilityDatesArrayValue(IEnumerable<AvailabilityDate> availabilityDates)
    {
      _availabilityDates = availabilityDates;
    }

    protected override System.Data.DataTable GetRepresentativeTable()
    {
      return new System.Data.DataTable
      {
        Columns =
        {
          {"DateID", typeof (string)},
          {"Month", typeof (int)},
          {"Day", typeof (int)},
          {"Description", typeof (string)},
          {"TimeOfDay", typeof (DateTime)},
          {"Duration", typeof (int)},
          {"IsNonWorkDate", typeof (bool)}
        }
      };
    }

    public override IEnumerator<object[]> GetEnumerator()
    {
      // One array is reused for every row: each MoveNext overwrites it and yields the same
      // instance, so a consumer must read a row before advancing.
      object[] values = new object[7];
      return _availabilityDates.Select(d =>
      {
        // A fresh Guid is made per row, so enumerating the same list twice gives different IDs.
        values[0] = Guid.NewGuid().ToString();
        values[1] = d.WorkDate.Month;
        values[2] = d.WorkDate.Day;
        values[3] = string.IsNullOrEmpty(d.Description) ? string.Empty : d.Description;
        // The date comes from WorkDate and the time from the whole hours, minutes and seconds of
        // TimeOfDay, so milliseconds are dropped.
        values[4] = new DateTime(d.WorkDate.Year, d.WorkDate.Month, d.WorkDate.Day, d.TimeOfDay.Hours, d.TimeOfDay.Minutes, d.TimeOfDay.Seconds);
        // The cast truncates to whole seconds, e.g. 90.9 seconds becomes 90.
        values[5] = (int)d.Duration.TotalSeconds;
        values[6] = d.IsNonWorkDate;
        return values;

      }).GetEnumerator();
    }
  }

  internal class AvailabilityHoursArrayValue : DbArrayValue
  {
    private readonly IEnumerable<AvailabilityHours> _availabilityHours;

    protected override string SubType
    {
      get { return "[Server].[AvailabilityHoursBatch]"; }
    }

    public AvailabilityHoursArrayValue(IEnumerable<AvailabilityHours> availabilityHours)
    {
      _availabilityHours = availabilityHours;
    }

    protected override System.Data.DataTable GetRepresentativeTable()
    {
      return new System.Data.DataTable
      {
        Columns =
        {
          { "WorkingHourID", typeof (string)},
          { "DayOfWeek", typeof (int)},
          { "TimeOfDay", typeof (DateTime)},
          { "Duration", typeof (int)}
        }
      };
    }

    public override IEnumerator<object[]> GetEnumerator()
    {
      var values = new object[4];

      return _availabilityHours.Select(h =>
      {
        values[0] = Guid.NewGuid().ToString();
        values[1] = (int)h.WorkDay;
        // The column is DateTime, so the time of day is attached to the current date.
        values[2] = DateTime.Today.Add(h.TimeOfDay);
        values[3] = (int)h.Duration.TotalSeconds;

        return values;

      }).GetEnumerator();

    }
  }
}
