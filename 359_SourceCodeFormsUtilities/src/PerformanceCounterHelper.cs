/*
 * Wraps the five Windows performance counters kept for one operation (total, rate per second,
 * average duration with its base, and failures) in a category on the local machine. It also offers
 * static Success and Failed entry points that do nothing unless the app setting
 * Forms.Performance.Counters.Enabled is true. The static calls find or create one helper per
 * category, operation and instance in a process-wide dictionary guarded by SyncObject, and that
 * helper's constructor creates the category if it is missing. Counter names are built from the
 * operation name, so GetOperationCounterData and the constructor must use the same name functions
 * for the counters to be found.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Threading;

namespace SourceCode.Forms.Utilities
{
  public class PerformanceCounterHelper
  {
    /// <summary>
    /// Null until IsPerformanceLoggingEnabled first reads configuration; afterwards it holds the
    /// parsed setting for the life of the process.
    /// </summary>
    private static bool? _isPerformanceLoggingEnabled;
    /// <summary>
    /// Guards the creation of Cache and every lookup-and-add on it in Get.
    /// </summary>
    private static object SyncObject = new object();
    private PerformanceCounter _totalOperations;
    private PerformanceCounter _operationRatePerSecond;
    private PerformanceCounter _averageDuration;
    private PerformanceCounter _averageDurationBase;
    private PerformanceCounter _failedOperations;

    public PerformanceCounterHelper(string categoryName, string categoryDescription, string operationName)
      : this(categoryName, categoryDescription, operationName, (string) null)
    {
    }

    /// <summary>
    /// Creates the category, with the Unknown type, only when it is missing; when it exists, its
    /// counters must already carry the names built here. All five counters are opened writable on
    /// "." (the local machine). With a null instanceName they address a single-instance category;
    /// otherwise each counter gets the instance name with global lifetime.
    /// </summary>
    public PerformanceCounterHelper(
      string categoryName,
      string categoryDescription,
      string operationName,
      string instanceName)
    {
      this.CategoryName = categoryName;
      this.CategoryDescription = categoryDescription;
      this.OperationName = operationName;
      this.InstanceName = instanceName;
      if (!PerformanceCounterCategory.Exists(categoryName))
      {
        CounterCreationDataCollection operationCounterData = PerformanceCounterHelper.GetOperationCounterData(categoryName, categoryDescription, operationName);
        PerformanceCounterCategory.Create(this.CategoryName, this.CategoryDescription, PerformanceCounterCategoryType.Unknown, operationCounterData);
      }
      this._totalOperations = new PerformanceCounter()
      {
        CategoryName = this.CategoryName,
        CounterName = PerformanceCounterHelper.GetTotalCounterName(operationName),
        MachineName = ".",
        ReadOnly = false
      };
      this._operationRatePerSecond = new PerformanceCounter()
      {
        CategoryName = this.CategoryName,
        CounterName = PerformanceCounterHelper.GetRatePerSecondCounterName(operationName),
        MachineName = ".",
        ReadOnly = false
      };
      this._averageDuration = new PerformanceCounter()
      {
        CategoryName = this.CategoryName,
        CounterName = PerformanceCounterHelper.GetAverageDurationCounterName(operationName),
        MachineName = ".",
        ReadOnly = false
      };
      this._averageDurationBase = new PerformanceCounter()
      {
        CategoryName = this.CategoryName,
        CounterName = PerformanceCounterHelper.GetAverageDurationBaseCounterName(operationName),
        MachineName = ".",
        ReadOnly = false
      };
      this._failedOperations = new PerformanceCounter()
      {
        CategoryName = this.CategoryName,
        CounterName = PerformanceCounterHelper.GetFailedCounterName(operationName),
        MachineName = ".",
        ReadOnly = false
      };
      // Only null skips the instance setup; an empty string is assigned as the instance name.
      if (instanceName == null)
        return;
      this._totalOperations.InstanceName = this.InstanceName;
      this._totalOperations.InstanceLifetime = PerformanceCounterInstanceLifetime.Global;
      this._operationRatePerSecond.InstanceName = this.InstanceName;
      this._operationRatePerSecond.InstanceLifetime = PerformanceCounterInstanceLifetime.Global;
      this._averageDuration.InstanceName = this.InstanceName;
      this._averageDuration.InstanceLifetime = PerformanceCounterInstanceLifetime.Global;
      this._averageDurationBase.InstanceName = this.InstanceName;
      this._averageDurationBase.InstanceLifetime = PerformanceCounterInstanceLifetime.Global;
      this._failedOperations.InstanceName = this.InstanceName;
      this._failedOperations.InstanceLifetime = PerformanceCounterInstanceLifetime.Global;
    }

    /// <summary>
    /// The average-duration base entry must stay right after the average-duration entry, because
    /// Windows pairs an AverageBase counter with the counter just before it. For "Runtime
    /// SmartObject Execution" the names are "Runtime SmartObject Execution: Total", "...: Rate per
    /// second", "...: Average Duration", "...: Average Duration Base" and "...: Failed".
    /// </summary>
    internal static CounterCreationDataCollection GetOperationCounterData(
      string categoryName,
      string categoryDescription,
      string operationName)
    {
      return new CounterCreationDataCollection()
      {
        new CounterCreationData()
        {
          CounterName = PerformanceCounterHelper.GetTotalCounterName(operationName),
          CounterHelp = PerformanceCounterHelper.GetTotalCounterDescription(operationName),
          CounterType = PerformanceCounterType.NumberOfItems32
        },
        new CounterCreationData()
        {
          CounterName = PerformanceCounterHelper.GetRatePerSecondCounterName(operationName),
          CounterHelp = PerformanceCounterHelper.GetRatePerSecondCounterDescription(operationName),
          CounterType = PerformanceCounterType.RateOfCountsPerSecond32
        },
        new CounterCreationData()
        {
          CounterName = PerformanceCounterHelper.GetAverageDurationCounterName(operationName),
          CounterHelp = PerformanceCounterHelper.GetAverageDurationCounterDescription(operationName),
          CounterType = PerformanceCounterType.AverageTimer32
        },
        new CounterCreationData()
        {
          CounterName = PerformanceCounterHelper.GetAverageDurationBaseCounterName(operationName),
          CounterHelp = PerformanceCounterHelper.GetAverageDurationBaseCounterDescription(operationName),
          CounterType = PerformanceCounterType.AverageBase
        },
        new CounterCreationData()
        {
          CounterName = PerformanceCounterHelper.GetFailedCounterName(operationName),
          CounterHelp = PerformanceCounterHelper.GetFailedCounterDescription(operationName),
          CounterType = PerformanceCounterType.NumberOfItems32
        }
      };
    }

    public string CategoryName { get; private set; }

    public string CategoryDescription { get; private set; }

    public string OperationName { get; private set; }

    public string InstanceName { get; private set; }

    private static string GetTotalCounterName(string operation)
    {
      return string.Format("{0}: Total", (object) operation);
    }

    /// <summary>
    /// Help texts lower-case the operation name, e.g. "Total number of runtime client initialize."
    /// </summary>
    private static string GetTotalCounterDescription(string operation)
    {
      return string.Format("Total number of {0}.", (object) operation.ToLowerInvariant());
    }

    private static string GetRatePerSecondCounterName(string operation)
    {
      return string.Format("{0}: Rate per second", (object) operation);
    }

    private static string GetRatePerSecondCounterDescription(string operation)
    {
      return string.Format("Number of {0} per second.", (object) operation.ToLowerInvariant());
    }

    private static string GetAverageDurationCounterName(string operation)
    {
      return string.Format("{0}: Average Duration", (object) operation);
    }

    private static string GetAverageDurationCounterDescription(string operation)
    {
      return string.Format("Average time for a {0}.", (object) operation.ToLowerInvariant());
    }

    private static string GetAverageDurationBaseCounterName(string operation)
    {
      return string.Format("{0}: Average Duration Base", (object) operation);
    }

    private static string GetAverageDurationBaseCounterDescription(string operation)
    {
      return string.Format("Average time for a {0} base.", (object) operation.ToLowerInvariant());
    }

    private static string GetFailedCounterName(string operation)
    {
      return string.Format("{0}: Failed", (object) operation);
    }

    private static string GetFailedCounterDescription(string operation)
    {
      return string.Format("Total number of failed {0}.", (object) operation.ToLowerInvariant());
    }

    /// <summary>
    /// Adds one to the total, rate and base counters and adds the elapsed TimeSpan ticks (100 ns
    /// units) to the average counter. The system computes the average from the change in the summed
    /// value over the change in the base, so the two must always move together.
    /// </summary>
    public void Success(TimeSpan elapsed)
    {
      this._totalOperations.Increment();
      this._operationRatePerSecond.Increment();
      this._averageDuration.IncrementBy(elapsed.Ticks);
      this._averageDurationBase.Increment();
    }

    /// <summary>
    /// Same as Success plus one failure, so Total counts failures too: three successes and one
    /// failure leave Total at 4 and Failed at 1.
    /// </summary>
    public void Failed(TimeSpan elapsed)
    {
      this._totalOperations.Increment();
      this._operationRatePerSecond.Increment();
      this._averageDuration.IncrementBy(elapsed.Ticks);
      this._averageDurationBase.Increment();
      this._failedOperations.Increment();
    }

    /// <summary>
    /// Sets all five raw values to zero at once instead of decrementing them.
    /// </summary>
    internal void Reset()
    {
      this._totalOperations.RawValue = 0L;
      this._operationRatePerSecond.RawValue = 0L;
      this._averageDuration.RawValue = 0L;
      this._averageDurationBase.RawValue = 0L;
      this._failedOperations.RawValue = 0L;
    }

    /// <summary>
    /// Deletes the whole category, removing the counters of every operation and instance in it, not
    /// only this helper's.
    /// </summary>
    internal void Delete()
    {
      if (!PerformanceCounterCategory.Exists(this.CategoryName))
        return;
      PerformanceCounterCategory.Delete(this.CategoryName);
    }

    /// <summary>
    /// Reads the setting only once. A missing key counts as false, and bool.Parse accepts only true
    /// or false in any case, throwing FormatException on other text such as "1". There is no lock,
    /// so threads racing on the first read may each parse the setting, and they store the same
    /// value.
    /// </summary>
    public static bool IsPerformanceLoggingEnabled
    {
      get
      {
        if (!PerformanceCounterHelper._isPerformanceLoggingEnabled.HasValue)
          PerformanceCounterHelper._isPerformanceLoggingEnabled = new bool?(bool.Parse(ConfigurationManager.AppSettings["Forms.Performance.Counters.Enabled"] ?? "false"));
        return PerformanceCounterHelper._isPerformanceLoggingEnabled.Value;
      }
    }

    /// <summary>
    /// Created lazily in Get. Entries are never removed, so each distinct key keeps its helper and
    /// counters for the life of the process.
    /// </summary>
    private static Dictionary<string, PerformanceCounterHelper> Cache { get; set; }

    public static void Success(
      string category,
      string operation,
      string instance,
      TimeSpan elapsed)
    {
      // Returning here avoids building a key or touching Cache, so with logging off these calls
      // never create a counter category.
      if (!PerformanceCounterHelper.IsPerformanceLoggingEnabled)
        return;
      PerformanceCounterHelper.Get(category, operation, instance).Success(elapsed);
    }

    public static void Failed(
      string category,
      string operation,
      string instance,
      TimeSpan elapsed)
    {
      if (!PerformanceCounterHelper.IsPerformanceLoggingEnabled)
        return;
      PerformanceCounterHelper.Get(category, operation, instance).Failed(elapsed);
    }

    private static PerformanceCounterHelper Get(
      string category,
      string operation,
      string instance)
    {
      if (!PerformanceCounterHelper.IsPerformanceLoggingEnabled)
        return (PerformanceCounterHelper) null;
      // A null instance formats as empty, so ("Cat", "Op", null) and ("Cat", "Op", "") share the
      // key "Cat:Op:" and one helper, whichever was created first.
      string key = string.Format("{0}:{1}:{2}", (object) category, (object) operation, (object) instance);
      // Double-checked creation: the unlocked test skips the lock once Cache exists, and the test
      // inside the lock stops two threads from each creating a dictionary.
      if (PerformanceCounterHelper.Cache == null)
      {
        Monitor.Enter(PerformanceCounterHelper.SyncObject);
        try
        {
          if (PerformanceCounterHelper.Cache == null)
            PerformanceCounterHelper.Cache = new Dictionary<string, PerformanceCounterHelper>();
        }
        finally
        {
          Monitor.Exit(PerformanceCounterHelper.SyncObject);
        }
      }
      PerformanceCounterHelper performanceCounterHelper;
      // The lookup and the Add share one lock, so a read never overlaps an Add and keys stay unique.
      Monitor.Enter(PerformanceCounterHelper.SyncObject);
      try
      {
        if (!PerformanceCounterHelper.Cache.TryGetValue(key, out performanceCounterHelper))
        {
          // The constructor runs inside the lock, so category creation and counter setup for a new
          // key block other callers of Get until they finish; the category description passed is
          // empty.
          performanceCounterHelper = new PerformanceCounterHelper(category, string.Empty, operation, instance);
          PerformanceCounterHelper.Cache.Add(key, performanceCounterHelper);
        }
      }
      finally
      {
        Monitor.Exit(PerformanceCounterHelper.SyncObject);
      }
      return performanceCounterHelper;
    }
  }
}
