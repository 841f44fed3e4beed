/*
 * Reads a process set's instance count limits and their time windows from the workflow API,
 * turning each TimeSpan window into whole minutes.
 */
using System;
using WP = SourceCode.Workflow.Management;

namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
  public class ProcessSetConfiguration
  {
    public int ProcInstCountLimit { get; set; }
    public int ProcInstCountDurationMinutes { get; set; }
    public int ActInstCountLimit { get; set; }
    public int ActInstCountDurationMinutes { get; set; }

    internal static ProcessSetConfiguration Convert(WP.IProcessSetConfig value)
    {
      ProcessSetConfiguration retValue = new ProcessSetConfiguration()
      {
        ProcInstCountLimit = value.ProcInstCountLimit,
        ProcInstCountDurationMinutes = ConvertDoubleMinutesToIntMinutes(value.ProcInstCountDuration.TotalMinutes),
        ActInstCountLimit = value.ActInstCountLimit,
        ActInstCountDurationMinutes = ConvertDoubleMinutesToIntMinutes(value.ActInstCountDuration.TotalMinutes),
      };
      return retValue;
    }

    /// <summary>
    /// Converts from double to int, clamping the result to the range 0 to int.MaxValue.
    /// </summary>
    /// <param name="minutes">The number of minutes.</param>
    /// <returns></returns>
    internal static int ConvertDoubleMinutesToIntMinutes(double minutes)
    {
      // Anything at or below double.Epsilon, which includes zero and every negative value, yields
      // 0; for example, -5 gives 0.
      if (minutes <= double.Epsilon)
      {
        return 0;
      }

      if (minutes <= int.MaxValue)
      {
        // The cast drops the fraction, so 90.75 minutes becomes 90. Values above int.MaxValue,
        // such as 3e9, fall through to the clamp below.
        return (int)minutes;
      }

      return int.MaxValue;
    }
  }
}
