/*
 * Measures how long named stretches of code take, using a stopwatch started at construction. Each
 * Log call charges the time since the previous Log (or construction) to the named area, adds it to
 * that area's running total and writes a Performance trace line. WriteSummary stops the stopwatch,
 * writes the total elapsed time and then each area's total, largest first, and clears the totals.
 * Whether timing happens at all is decided once per process from Logging.Instance and cached in
 * static fields shared by every instance.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace SourceCode.Forms.Utilities
{
    /// <summary>
    /// Performance Logger
    /// </summary>
    public class PerformanceLogger
    {
        private Dictionary<string, long> _areaDictionary;
        private long _elapsedTime;
        private Stopwatch _sw;        

        private static bool _tracingEnabled;
        private static bool _tracingChecked;

        /// <summary>
        /// Initializes a new instance of the <see cref="PerformanceLogger" /> class.
        /// </summary>
        public PerformanceLogger()
        {
            // The static flags mean the first instance's check holds for all later instances;
            // configuration changes afterwards are not picked up.
            if (!_tracingChecked)
            {
                _tracingEnabled = checkTracing();
            }
            _tracingChecked = true;

            if (_tracingEnabled)
            {
                _areaDictionary = new Dictionary<string, long>();
                _elapsedTime = 0;
                _sw = new Stopwatch();
                _sw.Start();
            }
        }

        private bool checkTracing()
        {
            // The PerformanceSummary filter alone turns timing on, but WriteToLog still requires
            // Enabled, so lines are written only when tracing is enabled as well.
            return (Logging.Instance.Enabled && Logging.Instance.HasFilter(LoggingCategoryType.Performance)) ||
                   Logging.Instance.HasFilter(LoggingCategoryType.PerformanceSummary);
        }

        /// <summary>
        /// Writes the summary.
        /// </summary>
        public void WriteSummary()
        {
            if (_tracingEnabled)
            {
                _sw.Stop();
                long elapsed1 = _sw.ElapsedMilliseconds;
                // The area column carries "Summary Total Execution" and the next column the total
                // milliseconds, leaving the message empty.
                Logging.Instance.WriteToLog(LoggingCategoryType.PerformanceSummary, "Summary Total Execution",
                    elapsed1.ToString(), string.Empty, LogType.Verbose);

                foreach (KeyValuePair<string, long> pair in _areaDictionary.OrderByDescending(key => key.Value))
                {
                    Logging.Instance.WriteToLog(LoggingCategoryType.PerformanceSummary, pair.Key, pair.Value.ToString(), string.Empty, LogType.Verbose);
                }

                // Totals and the last mark reset so a later summary counts only new areas.
                _areaDictionary.Clear();
                _elapsedTime = 0;
            }
        }

        /// <summary>
        /// Logs the specified area name.
        /// </summary>
        /// <param name="areaName">Name of the area.</param>
        public void Log(string areaName)
        {
            if (_tracingEnabled)
            {
                long elapsed1 = _sw.ElapsedMilliseconds;
                // Time since the previous mark: if the last mark was at 120 ms and the stopwatch
                // now reads 150 ms, 30 ms is charged to this area; a zero difference leaves the
                // totals unchanged.
                long temp = elapsed1 - _elapsedTime;
                if (temp > 0)
                {
                    long value = -1;
                    _areaDictionary.TryGetValue(areaName, out value);
                    if (value == -1)
                    {
                        _areaDictionary.Add(areaName, temp);
                    }
                    else
                    {
                        _areaDictionary[areaName] = value + temp;
                    }
                }
                _elapsedTime = elapsed1;
                // The page column gets the area name, the method column the total elapsed
                // milliseconds and the message column the milliseconds since the previous mark.
                Logging.Instance.WriteToLog(LoggingCategoryType.Performance, areaName, elapsed1.ToString(), temp.ToString(), LogType.Verbose);
            }
        }
    }
}
