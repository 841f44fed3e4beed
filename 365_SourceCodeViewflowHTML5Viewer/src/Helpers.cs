/*
 * Converts dates to whole seconds since 1970-01-01 UTC and checks whether a name parses as a GUID,
 * with or without surrounding braces.
 */
using System;
using System.Globalization;

namespace SourceCode.Viewflow.HTML5Viewer
{
  public static class Helpers
  {
    public static long UnixTimestampUTC(DateTime dateTime)
    {
      // Get Posix Seconds timestamp (UTC)
      DateTime t1 = dateTime.ToUniversalTime();
      DateTime t2 = new DateTime(1970, 1, 1);
      // Subtract ignores the Kind of either value, so the UTC time is measured straight against
      // the epoch; the cast truncates, so 1.9 seconds after the epoch gives 1.
      long timestamp = (long)t1.Subtract(t2).TotalSeconds;
      return timestamp;
    }

    public static long UnixTimestampUTC(string dateTime)
    {
      if (string.IsNullOrEmpty(dateTime))
      {
        return 0;
      }
      return UnixTimestampUTC(Convert.ToDateTime(dateTime, CultureInfo.InvariantCulture));
    }

    public static bool IsNameGuid(string name)
    {
      try
      {
        // A null name throws here and is caught, so the method returns false.
        string guidString = name.TrimEnd('}');
        guidString = guidString.TrimStart('{');
        new Guid(guidString);
        return true;
      }
      catch
      {
        return false;
      }
    }
  }
}
