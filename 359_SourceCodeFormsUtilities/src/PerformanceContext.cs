/*
 * Times one operation from construction until Complete or Dispose and reports the elapsed time to
 * the shared counters in PerformanceCounterHelper, as a success or, when Failed was set, as a
 * failure. The report is keyed by the Category, Operation and Instance strings, and the enum
 * overloads turn enums into display strings first. The static constructor runs once per process
 * before first use and creates three counter categories on the machine when performance logging is
 * enabled in configuration. A using block is enough to get a report, since Dispose completes the
 * measurement if Complete was never called.
 */
using System;
using System.Diagnostics;

namespace SourceCode.Forms.Utilities
{
  public class PerformanceContext : IDisposable
  {
    public PerformanceContext(PerformanceCategory category, PerformanceOperation operation)
      : this(PerformanceContext.GetDisplayName(category), PerformanceContext.GetDisplayName(operation))
    {
    }

    public PerformanceContext(
      PerformanceCategory category,
      PerformanceOperation operation,
      string instance)
      : this(PerformanceContext.GetDisplayName(category), PerformanceContext.GetDisplayName(operation), instance)
    {
    }

    public PerformanceContext(string category, string operation)
      : this(category, operation, (string) null)
    {
    }

    /// <summary>
    /// The stopwatch starts before the fields are set, so elapsed time covers everything from
    /// construction on. Category, Operation and Instance stay settable and are read only when
    /// Complete reports, so changing one later moves the report to the new key.
    /// </summary>
    public PerformanceContext(string category, string operation, string instance)
    {
      this.Stopwatch = new System.Diagnostics.Stopwatch();
      this.Stopwatch.Start();
      this.Category = category;
      this.Operation = operation;
      this.Instance = instance;
    }

    /// <summary>
    /// Does nothing unless logging is enabled, and creates each missing category as MultiInstance;
    /// a category that already exists is left as it is, whatever counters it holds. The counter set
    /// passed to Create depends only on the operation display name given, since
    /// GetOperationCounterData builds names from that alone, so each of these categories gets the
    /// five counters of one operation.
    /// </summary>
    static PerformanceContext()
    {
      if (!PerformanceCounterHelper.IsPerformanceLoggingEnabled)
        return;
      string displayName1 = PerformanceContext.GetDisplayName(PerformanceCategory.FormsDesignerWeb);
      string description1 = PerformanceContext.GetDescription(PerformanceCategory.FormsDesignerWeb);
      if (!System.Diagnostics.PerformanceCounterCategory.Exists(displayName1))
      {
        CounterCreationDataCollection operationCounterData1 = PerformanceCounterHelper.GetOperationCounterData(PerformanceContext.GetDisplayName(PerformanceCategory.FormsRuntimeWeb), PerformanceContext.GetDescription(PerformanceCategory.FormsRuntimeWeb), PerformanceContext.GetDisplayName(PerformanceOperation.DesignerAppStudioAJAXCall));
        System.Diagnostics.PerformanceCounterCategory.Create(displayName1, description1, PerformanceCounterCategoryType.MultiInstance, operationCounterData1);
      }
      string displayName2 = PerformanceContext.GetDisplayName(PerformanceCategory.FormsRuntimeWeb);
      string description2 = PerformanceContext.GetDescription(PerformanceCategory.FormsRuntimeWeb);
      if (!System.Diagnostics.PerformanceCounterCategory.Exists(displayName2))
      {
        CounterCreationDataCollection operationCounterData2 = PerformanceCounterHelper.GetOperationCounterData(PerformanceContext.GetDisplayName(PerformanceCategory.FormsRuntimeWeb), PerformanceContext.GetDescription(PerformanceCategory.FormsRuntimeWeb), PerformanceContext.GetDisplayName(PerformanceOperation.RuntimeSmartObjectExecution));
        System.Diagnostics.PerformanceCounterCategory.Create(displayName2, description2, PerformanceCounterCategoryType.MultiInstance, operationCounterData2);
      }
      string displayName3 = PerformanceContext.GetDisplayName(PerformanceCategory.FormsRuntimeWebClient);
      string description3 = PerformanceContext.GetDescription(PerformanceCategory.FormsRuntimeWebClient);
      // Returns early once the last category exists, so any step added after this block would be
      // skipped in that case.
      if (System.Diagnostics.PerformanceCounterCategory.Exists(displayName3))
        return;
      CounterCreationDataCollection operationCounterData3 = PerformanceCounterHelper.GetOperationCounterData(PerformanceContext.GetDisplayName(PerformanceCategory.FormsRuntimeWebClient), PerformanceContext.GetDescription(PerformanceCategory.FormsRuntimeWebClient), PerformanceContext.GetDisplayName(PerformanceOperation.RuntimeWebClientInitialize));
      System.Diagnostics.PerformanceCounterCategory.Create(displayName3, description3, PerformanceCounterCategoryType.MultiInstance, operationCounterData3);
    }

    /// <summary>
    /// Finalization reports too: a context that was never disposed or completed records its time,
    /// measured up to collection, from the finalizer thread.
    /// </summary>
    ~PerformanceContext() => this.Dispose(false);

    public string Category { get; set; }

    public string Operation { get; set; }

    public string Instance { get; set; }

    public System.Diagnostics.Stopwatch Stopwatch { get; private set; }

    public bool Failed { get; set; }

    public bool IsComplete { get; private set; }

    /// <summary>
    /// The first call stops the stopwatch and reports once, and later calls return at once. Calling
    /// it after Dispose throws ObjectDisposedException, so Failed must be set before disposal to be
    /// counted.
    /// </summary>
    public void Complete()
    {
      if (this.IsDisposed)
        throw new ObjectDisposedException(this.GetType().FullName);
      if (this.IsComplete)
        return;
      if (this.Stopwatch != null)
      {
        this.Stopwatch.Stop();
        // Failed is read here, at completion, not when the failure happened; a failed report also
        // adds to the total count (see PerformanceCounterHelper.Failed).
        if (this.Failed)
          PerformanceCounterHelper.Failed(this.Category, this.Operation, this.Instance, this.Stopwatch.Elapsed);
        else
          PerformanceCounterHelper.Success(this.Category, this.Operation, this.Instance, this.Stopwatch.Elapsed);
      }
      this.IsComplete = true;
    }

    public bool IsDisposed { get; set; }

    public void Dispose()
    {
      // Suppressing finalization first keeps the finalizer from running Dispose(false) again
      // later.
      GC.SuppressFinalize((object) this);
      this.Dispose(true);
    }

    /// <summary>
    /// IsComplete is checked before IsDisposed is set, so disposing twice neither reports twice nor
    /// throws.
    /// </summary>
    protected void Dispose(bool disposing)
    {
      if (!this.IsComplete)
        this.Complete();
      this.IsDisposed = true;
    }

    /// <summary>
    /// These strings double as counter category names on the machine, so changing one makes the
    /// static constructor create a new category and leaves the old one in place. Values without a
    /// case fall back to the enum member name.
    /// </summary>
    private static string GetDisplayName(PerformanceCategory category)
    {
      switch (category)
      {
        case PerformanceCategory.FormsRuntimeWeb:
          return "CALRELIO SmartForms - Runtime Web";
        case PerformanceCategory.FormsRuntimeWebClient:
          return "CALRELIO SmartForms - Runtime Web Client";
        case PerformanceCategory.FormsDesignerWeb:
          return "CALRELIO SmartForms - Designer Web";
        case PerformanceCategory.FormsDesignerWebClient:
          return "CALRELIO SmartForms - Designer Web Client";
        case PerformanceCategory.FormsClient:
          return "CALRELIO SmartForms - Client API";
        case PerformanceCategory.FormsManager:
          return "CALRELIO SmartForms - Management API";
        case PerformanceCategory.FormsClientServer:
          return "CALRELIO SmartForms - Client Server";
        case PerformanceCategory.FormsManagementServer:
          return "CALRELIO SmartForms - Management Server";
        default:
          return category.ToString();
      }
    }

    /// <summary>
    /// Some categories share text: FormsClient and FormsClientServer both return the Client API
    /// description.
    /// </summary>
    private static string GetDescription(PerformanceCategory category)
    {
      switch (category)
      {
        case PerformanceCategory.FormsRuntimeWeb:
          return "Performance counters related to the CALRELIO SmartForms Runtime web site";
        case PerformanceCategory.FormsRuntimeWebClient:
          return "Performance counters related to the CALRELIO SmartForms Runtime web site - client side";
        case PerformanceCategory.FormsDesignerWeb:
          return "Performance counters related to the CALRELIO SmartForms Designer web site";
        case PerformanceCategory.FormsDesignerWebClient:
          return "Performance counters related to the CALRELIO SmartForms Designer web site - client side";
        case PerformanceCategory.FormsClient:
          return "Performance counters related to the CALRELIO SmartForms Client API";
        case PerformanceCategory.FormsManager:
          return "Performance counters related to the CALRELIO SmartForms Management Server";
        case PerformanceCategory.FormsClientServer:
          return "Performance counters related to the CALRELIO SmartForms Client API";
        case PerformanceCategory.FormsManagementServer:
          return "Performance counters related to the CALRELIO SmartForms Management Server";
        default:
          return category.ToString();
      }
    }

    /// <summary>
    /// These names feed the counter names built by PerformanceCounterHelper, e.g. "Runtime
    /// SmartObject Execution: Total".
    /// </summary>
    private static string GetDisplayName(PerformanceOperation operation)
    {
      switch (operation)
      {
        case PerformanceOperation.RuntimeWebClientInitialize:
          return "Runtime Client Initialize";
        case PerformanceOperation.RuntimeSmartObjectExecution:
          return "Runtime SmartObject Execution";
        case PerformanceOperation.DesignerAppStudioAJAXCall:
          return "AppStudio AJAX Handler";
        default:
          return operation.ToString();
      }
    }

    /// <summary>
    /// Returns the same strings as GetDisplayName(PerformanceOperation) in every case.
    /// </summary>
    private static string GetDescription(PerformanceOperation operation)
    {
      switch (operation)
      {
        case PerformanceOperation.RuntimeWebClientInitialize:
          return "Runtime Client Initialize";
        case PerformanceOperation.RuntimeSmartObjectExecution:
          return "Runtime SmartObject Execution";
        case PerformanceOperation.DesignerAppStudioAJAXCall:
          return "AppStudio AJAX Handler";
        default:
          return operation.ToString();
      }
    }
  }
}
