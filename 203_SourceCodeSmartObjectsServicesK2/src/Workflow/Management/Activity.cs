/*
 * Copies workflow activity identity fields (ID, name, display name and owning process ID) into the
 * local type, one activity at a time or as a lazily converted sequence.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using WP = SourceCode.Workflow.Management;

namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
  public class Activity
  {
    public int ID { get; set; }
    public string Name { get; set; }
    public string DisplayName { get; set; }
    public int ProcID { get; set; }

    internal static Activity Convert(WP.Activity value)
    {
      return new Activity
      {
        ID = value.ID,
        Name = value.Name,
        DisplayName = value.DisplayName,
        ProcID = value.ProcID
      };
    }

    /// <summary>
    /// The input passes through EmptyIfNull before the loop, and each activity is converted only
    /// when the caller enumerates that far.
    /// </summary>
    internal static IEnumerable<Activity> GetEnumerable(IEnumerable<WP.Activity> values)
    {
      foreach (WP.Activity value in values.EmptyIfNull())
        yield return Convert(value);
    }
  }
}
