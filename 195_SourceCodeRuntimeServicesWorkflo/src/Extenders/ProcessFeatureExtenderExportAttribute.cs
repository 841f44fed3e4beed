using System;
using System.ComponentModel.Composition;

namespace SourceCode.Runtime.Services.Workflow.Extenders
{
  /// <summary>
  /// Exports a process feature to the process extender, which imports them all.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
  public sealed class ProcessFeatureExtenderExportAttribute : ExportAttribute
  {
    public ProcessFeatureExtenderExportAttribute()
      : base(typeof(ProcessFeatureExtenderBase))
    {
    }
  }
}
