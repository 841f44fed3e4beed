/*
 * Extracts version metadata (number, label, description, date and export user) from workflow
 * process objects, either one at a time or as a lazily converted sequence.
 */
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using WP = SourceCode.Workflow.Management;

namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
  public class ProcessVersion
  {
    public int Version { get; set; }
    public string VersionLabel { get; set; }
    public string VersionDescription { get; set; }
    public DateTime VersionDate { get; set; }
    public string ExportUser { get; set; }

    /// <summary>
    /// Renames two fields on the way: VersionNumber becomes Version and VersionDesc becomes
    /// VersionDescription. Other process data is not copied.
    /// </summary>
    internal static ProcessVersion Convert(WP.Process value)
    {
      return new ProcessVersion()
      {
        Version = value.VersionNumber,
        VersionLabel = value.VersionLabel,
        VersionDescription = value.VersionDesc,
        VersionDate = value.VersionDate,
        ExportUser = value.ExportUser
      };
    }

    internal static IEnumerable<ProcessVersion> GetEnumerable(IEnumerable<WP.Process> values)
    {
      foreach (var value in values.EmptyIfNull())
        yield return Convert(value);
    }
  }
}
