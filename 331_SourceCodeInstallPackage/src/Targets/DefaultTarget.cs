/*
 * A general install target that holds an id, a destination, an optional condition and an
 * attribute, and passes itself to its owning action to run. The XML constructor reads "path" first
 * and falls back to "destination". Save writes only "destination", so a value loaded from "path"
 * is saved under the other name. Execute checks the condition and brackets the action call with
 * progress start and end. It then raises ExecutionComplete and returns the action's result, or
 * true when the target is skipped. UpdateVariables substitutes variables into Destination and
 * Condition in place.
 */
using System.Xml;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Actions;
using SourceCode.Install.VariableStore;
using System;
using System.Security;

namespace SourceCode.Install.Package.Targets
{
  public class DefaultTarget : ITarget
  {
    /// <summary>
    /// The XML constructor leaves this unset when no attribute is given. Save writes it only when
    /// it differs from None.
    /// </summary>
    public TargetAttribute Attribute;

    public DefaultTarget()
    { }

    public DefaultTarget(string id, string destination = "")
    {
      ID = id;
      Destination = destination;
      Attribute = TargetAttribute.None;
    }

    public DefaultTarget(XmlNode node, IInstallAction action)
    {
      Destination = string.Empty;
      // When both are present, "path" takes precedence over "destination".
      if (node.Attributes["path"] != null)
      {
        Destination = node.Attributes["path"].Value;
      }
      else if (node.Attributes["destination"] != null)
      {
        Destination = node.Attributes["destination"].Value;
      }

      // A missing id attribute makes the indexer return null, so this line throws.
      ID = node.Attributes["id"].Value;
      Action = action;
      if (node.Attributes["attribute"] != null)
      {
        // The parse is case-sensitive, and an unknown name throws.
        Attribute = (TargetAttribute)Enum.Parse(typeof(TargetAttribute), node.Attributes["attribute"].Value);
      }

      if (node.Attributes["condition"] != null)
      {
        Condition = node.Attributes["condition"].Value;
      }
    }

    public event EventHandler ExecutionComplete;

    public bool Installed()
    {
      // Only InstallFile actions are checked, by comparing their stored Crc string with the
      // destination file's CRC. Every other action counts as installed.
      var installFile = Action as InstallFile;
      if (installFile != null)
      {
        return installFile.Crc == IO.IOHelper.GetCrc(Destination).ToString();
      }
      return true;
    }

    public IInstallAction Action { get; set; }
    public string Condition { get; set; }
    public string Destination { get; set; }
    public string ID { get; set; }

    public bool Execute()
    {
      var executeResult = true;
      Log.Write("Process target: {0}", ID);
      ProgressCounter.EntryStarted(ID);
      // An empty condition always runs. A skipped target still returns true.
      if (string.IsNullOrEmpty(Condition) || PackageHelper.ConditionValid(Condition))
      {
        executeResult = Action.Execute(this);
      }
      else
      {
        Log.Write("Condition is not valid, skip execution of target: {0}", Condition);
      }
      // This runs whether the action executed or was skipped, which keeps every EntryStarted
      // paired.
      ProgressCounter.EntryProcessed(ID);
      if (ExecutionComplete != null)
      {
        ExecutionComplete(this, new TargetCompletedEventArgs(this, executeResult));
      }
      return executeResult;
    }

    public virtual XmlNode Save()
    {
      var xmlDocument = new XmlDocument();
      xmlDocument.LoadXml("<" + GetType().Name + "/>");
      xmlDocument.DocumentElement.Attributes.Append(xmlDocument.CreateAttribute("id"));
      xmlDocument.DocumentElement.Attributes["id"].Value = ID;
      if (!string.IsNullOrEmpty(Destination))
      {
        xmlDocument.DocumentElement.Attributes.Append(xmlDocument.CreateAttribute("destination"));
        xmlDocument.DocumentElement.Attributes["destination"].Value = Destination;
      }
      if (Attribute != TargetAttribute.None)
      {
        xmlDocument.DocumentElement.Attributes.Append(xmlDocument.CreateAttribute("attribute"));
        xmlDocument.DocumentElement.Attributes["attribute"].Value = Attribute.ToString();
      }
      if (!string.IsNullOrEmpty(Condition))
      {
        xmlDocument.DocumentElement.Attributes.Append(xmlDocument.CreateAttribute("condition"));
        xmlDocument.DocumentElement.Attributes["condition"].Value = Condition;
      }
      else
        Condition = string.Empty;

      return xmlDocument.DocumentElement;
    }

    public virtual void UpdateVariables(VariableCollection variables)
    {
      // Destination is always substituted. Condition is substituted only when it is set.
      Destination = variables.ReplaceVariables(Destination);
      if (!string.IsNullOrEmpty(Condition))
      {
        Log.Write("Update condition variables");
        Condition = variables.ReplaceVariables(Condition);
      }
    }

    public override string ToString()
    {
      return ID;
    }
  }
}
