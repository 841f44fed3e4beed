/*
 * Carries a workflow actioner's name and type in both directions, storing the type enum as its
 * name string.
 */
using System;
using WP = SourceCode.Workflow.Management;

namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
  public class Actioner
  {
    #region Public Properties
    public string ActionerType { get; set; }
    public string Name { get; set; }
    #endregion Public Properties

    #region Internal Methods
    internal static Actioner Convert(WP.Actioner actioner)
    {
      return new Actioner()
      {
        ActionerType = actioner.ActionerType.ToString(),
        Name = actioner.Name,
      };
    }
    /// <summary>
    /// Enum.Parse ignores case here, so names that differ only in letter case give the same member.
    /// A null string throws ArgumentNullException, and an unknown name throws ArgumentException.
    /// </summary>
    internal static SourceCode.Workflow.Management.Actioner Convert(Actioner actioner)
    {
      return new SourceCode.Workflow.Management.Actioner()
      {
        ActionerType = (WP.ActionerType)System.Enum.Parse(typeof(WP.ActionerType), actioner.ActionerType, true),
        Name = actioner.Name,
      };
    }
    #endregion Internal Methods
  }
}
