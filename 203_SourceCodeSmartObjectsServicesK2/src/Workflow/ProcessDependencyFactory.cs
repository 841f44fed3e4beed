using System;
using System.Collections.Generic;
using System.Text;
using SourceCode.SmartObjects.Management;
using SourceCode.Workflow.Management;
using MP = SourceCode.SmartObjects.Management;
using WP = SourceCode.Workflow.Management;
using Mgmt = SourceCode.SmartObjects.Services.K2Management.Workflow.Management;
using System.Globalization;
using System.Linq;
using SourceCode.EventBus.Authoring;
using SourceCode.EventBus.Management;
using SourceCode.SmartObjects.Services.K2Management.Properties;
using SourceCode.SmartObjects.Management.BaseClasses;

namespace SourceCode.SmartObjects.Services.K2Management.Workflow
{
  /// <summary>The dependency resolver handler used to help resolve metadata dependencies when deleting or deploying a Process or ProcessSet object.</summary>
  internal class ProcessDependencyFactory
  {
    #region Public Properties

    /// <summary>SmartObjects or SharePoint associated with the process.</summary>
    public Dictionary<SmartObjectInfo, string> ReportingSmartObjects { get; set; }
    /// <summary>Queriy options for deletions.</summary>
    public string Option { get; set; }
    /// <summary>Instances IPC orphan cleanup.</summary>
    public ProcessSets ProcessIPCOrphans { get; set; }
    /// <summary>Process set instances to be checked.</summary>
    public Processes RunningProcessInstances { get; set; }
    /// <summary>
    /// Paired with the option enum, not read in this class.
    /// </summary>
    public int DefaultVersion { get; set; }
    /// <summary>Processes related to a process version.</summary>
    public ProcessSet ProcessSet { get; set; }
    /// <summary>Processes related to a process version.</summary>
    public ProcessSets ProcessSets { get; set; }
    /// <summary>Processes related to a process version.</summary>
    public Processes ProcessVersions { get; set; }
    /// <summary>A utility property used to manage process integration with SmartObjects.</summary>
    public SmartObjectManagementServer SmartObjectManagementServer { get; set; }
    /// <summary>Delete process version specifier.</summary>
    public int Version { get; set; }
    public CustomEvents Events { get; set; }
    /// <summary>A utility property used to manage process integration with SmartObjects.</summary>
    public WorkflowManagementServer WorkflowManagementServer { get; set; }
    public bool DeleteReportingSmartObjects { get; set; }

    #endregion

    #region Private Methods

    /// <summary>
    /// Lists one mandatory dependency per custom event. A null Events list gives an empty list
    /// rather than an exception.
    /// </summary>
    private IEnumerable<Mgmt.ProcessDependencyInfo> GetEventDependencies()
    {
      List<Mgmt.ProcessDependencyInfo> deps = new List<Mgmt.ProcessDependencyInfo>();

      if (Events != null)
      {
        foreach (CustomEvent customEvent in Events)
        {
          // The stored event name holds "|.|.|" as its path separator. It is turned back into a
          // backslash so the message shows a readable path.
          deps.Add(Mgmt.ProcessDependencyInfo.Convert(true, string.Format(CultureInfo.CurrentCulture, Resources.MsgProcessDeleteEventBus, customEvent.Name,
            customEvent.EventData, customEvent.EventName.Replace("|.|.|", "\\"))));
        }
      }

      return deps;
    }

    /// <summary>Gets the IPC dependencies.</summary>
    /// <returns></returns>
    private List<Mgmt.ProcessDependencyInfo> GetIPCDependencies()
    {
      List<Mgmt.ProcessDependencyInfo> retVal = new List<Mgmt.ProcessDependencyInfo>();
      //Check for running instances of a particular deployment
      Enum.Parse(typeof(WP.ProcessDeleteOption), Option);
      // Every IPC orphan set and every process with running instances is mandatory, so either one
      // blocks the delete.
      foreach (ProcessSet ps in ProcessIPCOrphans)
      {
        retVal.Add(Mgmt.ProcessDependencyInfo.Convert(Mandatory: true, msg: string.Format(CultureInfo.CurrentCulture, Resources.MsgProcessDeleteIPCOrphan, ps.FullName)));
      }
      foreach (Process p in RunningProcessInstances)
      {
        // The message names the owning ProcessSet rather than the process, so ProcessSet must be
        // set whenever RunningProcessInstances is not empty.
        retVal.Add(Mgmt.ProcessDependencyInfo.Convert(Mandatory: true, msg: string.Format(CultureInfo.CurrentCulture, Resources.MsgProcessDeleteProcessInstances, ProcessSet.FullName, p.VersionNumber, p.Instances.Count)));
      }

      return retVal;
    }

    /// <summary>Gets the SharePoint dependencies.</summary>
    /// <returns></returns>
    private List<Mgmt.ProcessDependencyInfo> GetSharePointDependencies()
    {
      List<Mgmt.ProcessDependencyInfo> retVal = new List<Mgmt.ProcessDependencyInfo>();
      // Enum.Parse throws on an unknown name. A name that parses but is none of the three cases
      // leaves criteria false for every version, so nothing is reported.
      WP.ProcessDeleteOption deleteOption = (WP.ProcessDeleteOption)Enum.Parse(typeof(WP.ProcessDeleteOption), Option);

      foreach (Process p in ProcessVersions)
      {
        // One SharePoint message is enough for the whole delete. Once one is found, the remaining
        // versions are skipped so their XML fields are never loaded.
        if (retVal.Count > 0)
        {
          break;
        }
        bool criteria = false;

        switch (deleteOption)
        {
          case WP.ProcessDeleteOption.Specific:
            // Example: with Version = 3 under Specific, only the process whose VersionNumber is 3
            // is inspected.
            criteria = p.VersionNumber == Version;
            break;
          case WP.ProcessDeleteOption.NonDefault:
            criteria = !p.DefaultVersion;
            break;
          case WP.ProcessDeleteOption.All:
            criteria = true;
            break;
        }

        // Only versions that this delete would remove are inspected. Loading XML fields calls the
        // server, so it is done only for matching versions.
        if (criteria)
        {
          //Check for related SharePoint dependencies
          p.LoadXmlFields(WorkflowManagementServer);

          foreach (ProcessXMLField xmlField in p.XMLFields)
          {
            // Any one of these field names marks the version as SharePoint-integrated. Names are
            // compared ignoring case.
            if (xmlField.Name.Equals("WFIProcessField", StringComparison.OrdinalIgnoreCase)
              || xmlField.Name.Equals("SharePoint_Item", StringComparison.OrdinalIgnoreCase)
              || xmlField.Name.Equals("SPIntegrationData", StringComparison.OrdinalIgnoreCase)
              || xmlField.Name.Equals("SPEventsField", StringComparison.OrdinalIgnoreCase))
            {
              retVal.Add(Mgmt.ProcessDependencyInfo.Convert(Mandatory: true, msg: Resources.MsgProcessDeleteSharePoint));
              break;
            }
          }
        }
      }

      return retVal;
    }

    /// <summary>Gets SmartObject dependencies.</summary>
    /// <returns></returns>
    private List<Mgmt.ProcessDependencyInfo> GetSmartObjectDependencies()
    {
      List<Mgmt.ProcessDependencyInfo> retVal = new List<Mgmt.ProcessDependencyInfo>();
      // The result is discarded. The call only checks Option against the SmartObjects enum, which
      // may differ from the workflow one.
      Enum.Parse(typeof(SmartObjects.Management.ProcessDeleteOption), Option);
      // ReportingSmartObjects must not be null, because no guard is made here. Each entry's value
      // is the owner name shown in the message.
      foreach (SmartObjectInfo smartObjectInfo in ReportingSmartObjects.Keys)
      {
        // The literal word "deleted" or "orphaned" is inserted into the message text, so it is not
        // localised.
        retVal.Add(Mgmt.ProcessDependencyInfo.Convert(Mandatory: false,
          msg: string.Format(CultureInfo.CurrentCulture, Resources.MsgProcessDeleteReportingSmartObject, ReportingSmartObjects[smartObjectInfo], smartObjectInfo.Name, DeleteReportingSmartObjects ? "deleted" : "orphaned")));
        //associations require these SmartObjects so they should not be orphaned
        if (DeleteReportingSmartObjects)
        {
          // The association lookups run only when the reporting SmartObjects will be deleted. Each
          // child or parent gives one non-mandatory message.
          foreach (var childSmartObject in SmartObjectManagementServer.GetAssociationDependancies(smartObjectInfo.Guid,
            AssociationDependencyType.Child).SmartObjects)
          {
            retVal.Add(Mgmt.ProcessDependencyInfo.Convert(Mandatory: false,
              msg: string.Format(CultureInfo.CurrentCulture, Resources.MsgProcessDeleteAssociation, childSmartObject.Name, "child",
              childSmartObject.Association.Name)));
          }

          foreach (var parentSmartObject in SmartObjectManagementServer.GetAssociationDependancies(smartObjectInfo.Guid,
            AssociationDependencyType.Parent).SmartObjects)
          {
            retVal.Add(Mgmt.ProcessDependencyInfo.Convert(Mandatory: false,
              msg: string.Format(CultureInfo.CurrentCulture, Resources.MsgProcessDeleteAssociation, parentSmartObject.Name, "parent",
              parentSmartObject.Association.Name)));
          }
        }
      }

      return retVal;
    }
    #endregion Private Methods

    #region Internal Methods

    /// <summary>The entry point to get dependencies for a process or a process set.</summary>
    /// <returns></returns>
    internal List<Mgmt.ProcessDependencyInfo> GetDependencies()
    {
      // The order of the AddRange calls sets the order of the messages: SharePoint, IPC,
      // SmartObject, then events.
      List<Mgmt.ProcessDependencyInfo> retVal = new List<Mgmt.ProcessDependencyInfo>();
      retVal.AddRange(GetSharePointDependencies());
      retVal.AddRange(GetIPCDependencies());
      retVal.AddRange(GetSmartObjectDependencies());
      retVal.AddRange(GetEventDependencies());
      return retVal;
    }

    #endregion
    #region Internal

    /// <summary>
    /// Converts from an int value to a ProcessDeleteOption
    /// </summary>
    /// <param name="version">The process version to convert</param>
    /// <returns>The converted value. Defaults to Specific</returns>
    internal static SmartObjects.Management.ProcessDeleteOption ParseToSmartObjectsManagementProcessDeleteOption(int version)
    {
      // Mapping: 0 gives All, -1 gives NonDefault, and any other value, including other negatives,
      // gives Specific.
      SmartObjects.Management.ProcessDeleteOption retval = SmartObjects.Management.ProcessDeleteOption.Specific;

      if (version == 0)
      {
        retval = SmartObjects.Management.ProcessDeleteOption.All;
      }

      if (version == -1)
      {
        retval = SmartObjects.Management.ProcessDeleteOption.NonDefault;
      }

      return retval;
    }

    /// <summary>
    /// Converts from an int value to a ProcessDeleteOption
    /// </summary>
    /// <param name="version">The process version to convert</param>
    /// <returns>The converted value. Defaults to Specific</returns>
    internal static SourceCode.Workflow.Management.ProcessDeleteOption ParseToWorkflowManagementProcessDeleteOption(int version)
    {
      // Same mapping as above, but for the workflow enum: 0 gives All, -1 gives NonDefault,
      // anything else gives Specific.
      SourceCode.Workflow.Management.ProcessDeleteOption retval = SourceCode.Workflow.Management.ProcessDeleteOption.Specific;

      if (version == 0)
      {
        retval = SourceCode.Workflow.Management.ProcessDeleteOption.All;
      }

      if (version == -1)
      {
        retval = SourceCode.Workflow.Management.ProcessDeleteOption.NonDefault;
      }

      return retval;
    }

    #endregion Internal
  }
}
