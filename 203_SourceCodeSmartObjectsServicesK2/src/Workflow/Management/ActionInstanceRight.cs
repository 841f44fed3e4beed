/*
 * Maps action-instance rights between the workflow management API type and this service's own
 * type, in both directions, for single items or whole sequences. The nested actioner goes through
 * Actioner.Convert each way. Going to the local type, the actioner's name and type are also copied
 * into the flat ActionerName and ActionerType strings. Going back to the API type, those two
 * strings are not read, so only Actioner carries them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using WP = SourceCode.Workflow.Management;

namespace SourceCode.SmartObjects.Services.K2Management.Workflow.Management
{
  public class ActionInstanceRight
  {
    #region Public Properties
    public int ActID { get; set; }
    public int ActInstDestID { get; set; }
    public int ActInstID { get; set; }
    public Actioner Actioner { get; set; }
    public string ActionerName { get; set; }
    public string ActionerType { get; set; }
    public int EventID { get; set; }
    public bool Execute { get; set; }
    public string FromUser { get; set; }
    public string Name { get; set; }
    public int ProcInstID { get; set; }
    #endregion Public Properties

    #region Private Methods
    /// <summary>
    /// Reads actionInstanceRight.Actioner three times, so a source with a null Actioner throws
    /// NullReferenceException here.
    /// </summary>
    private static ActionInstanceRight Convert(WP.ActionInstanceRight actionInstanceRight)
    {
      return new ActionInstanceRight()
      {
        ActID = actionInstanceRight.ActID,
        ActInstDestID = actionInstanceRight.ActInstDestID,
        ActInstID = actionInstanceRight.ActInstID,
        Actioner = Actioner.Convert(actionInstanceRight.Actioner),
        ActionerName = actionInstanceRight.Actioner.Name,
        ActionerType = actionInstanceRight.Actioner.ActionerType.ToString(),
        EventID = actionInstanceRight.EventID,
        Execute = actionInstanceRight.Execute,
        FromUser = actionInstanceRight.FromUser,
        Name = actionInstanceRight.Name,
        ProcInstID = actionInstanceRight.ProcInstID,
      };
    }
    #endregion Private Methods

    #region Internal Methods
    /// <summary>
    /// Actioner.Convert parses Actioner.ActionerType back into the enum, so that string must name a
    /// WP.ActionerType member. Changing only ActionerName or ActionerType has no effect on the
    /// result.
    /// </summary>
    internal static SourceCode.Workflow.Management.ActionInstanceRight Convert(ActionInstanceRight actionInstanceRight)
    {
      return new SourceCode.Workflow.Management.ActionInstanceRight()
      {
        ActID = actionInstanceRight.ActID,
        ActInstDestID = actionInstanceRight.ActInstDestID,
        ActInstID = actionInstanceRight.ActInstID,
        Actioner = Actioner.Convert(actionInstanceRight.Actioner),
        EventID = actionInstanceRight.EventID,
        Execute = actionInstanceRight.Execute,
        FromUser = actionInstanceRight.FromUser,
        Name = actionInstanceRight.Name,
        ProcInstID = actionInstanceRight.ProcInstID,
      };
    }

    /// <summary>
    /// A deferred iterator: nothing is converted until the result is enumerated, and each item is
    /// converted again on every enumeration. The two GetEnumarable overloads differ only in element
    /// type, and that type picks the matching Convert.
    /// </summary>
    internal static IEnumerable<ActionInstanceRight> GetEnumarable(IEnumerable<WP.ActionInstanceRight> actionInstanceRights)
    {
      foreach (WP.ActionInstanceRight actionInstanceRight in actionInstanceRights)
      {
        yield return Convert(actionInstanceRight);
      }
    }
    internal static IEnumerable<WP.ActionInstanceRight> GetEnumarable(IEnumerable<ActionInstanceRight> actionInstanceRights)
    {
      foreach (ActionInstanceRight actionInstanceRight in actionInstanceRights)
      {
        yield return Convert(actionInstanceRight);
      }
    }
    #endregion Internal Methods
  }
}
