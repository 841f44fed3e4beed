using System.Xml;
using Microsoft.Win32;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Actions;
using SourceCode.Install.VariableStore;
using System;

namespace SourceCode.Install.Package.Targets
{
  /// <summary>
  /// Target for registry edits; the base "destination" and "attribute" values are read but not
  /// written back by Save.
  /// </summary>
  public class RegistryTarget : DefaultTarget
  {
    public RegistryTarget(XmlNode node, IInstallAction action)
      : base(node, action)
    {
      // "registryPath" and "registryAction" are required; a missing one throws a
      // NullReferenceException, and an unknown action name throws from Enum.Parse, which is
      // case-sensitive here.
      RegistryPath = node.Attributes["registryPath"].Value;
      RegistryAction = (RegistryAction)Enum.Parse(typeof(RegistryAction), node.Attributes["registryAction"].Value);
      if (node.Attributes["value"] != null)
      {
        Value = node.Attributes["value"].Value;
      }
      else
      {
        // Defaults to empty so Save omits "value" and variable replacement never sees null.
        Value = string.Empty;
      }
      Log.Write("registryPath: {0}", RegistryPath);
      Log.Write("registryAction: {0}", RegistryAction);
    }

    /// <summary>
    ///   Portion of the registry that this item is referencing.
    /// </summary>
    public string RegistryPath { get; set; }

    /// <summary>
    ///   If Action = Update, this is the value that replaces the current value
    ///   If Action = Delete, it does nothing
    /// </summary>
    public string Value { get; set; }

    /// <summary>
    ///   Registry action type to perform (Update or Delete)
    ///   Update = updating a registry key
    ///   Delete = deleting a registry key
    /// </summary>
    public RegistryAction RegistryAction { get; set; }

    public override XmlNode Save()
    {
      var doc = new XmlDocument();
      doc.LoadXml("<RegistryTarget/>");
      doc.DocumentElement.Attributes.Append(doc.CreateAttribute("id"));
      doc.DocumentElement.Attributes["id"].Value = ID;
      doc.DocumentElement.Attributes.Append(doc.CreateAttribute("registryPath"));
      doc.DocumentElement.Attributes["registryPath"].Value = RegistryPath;
      doc.DocumentElement.Attributes.Append(doc.CreateAttribute("registryAction"));
      doc.DocumentElement.Attributes["registryAction"].Value = RegistryAction.ToString();
      if (!string.IsNullOrEmpty(Value))
      {
        doc.DocumentElement.Attributes.Append(doc.CreateAttribute("value"));
        doc.DocumentElement.Attributes["value"].Value = Value;
      }
      if (!string.IsNullOrEmpty(Condition))
      {
        doc.DocumentElement.Attributes.Append(doc.CreateAttribute("condition"));
        doc.DocumentElement.Attributes["condition"].Value = Condition;
      }
      else
        Condition = string.Empty;

      return doc.DocumentElement;
    }

    public override void UpdateVariables(VariableCollection variables)
    {
      // Base call substitutes Destination and Condition before the registry-specific fields.
      base.UpdateVariables(variables);
      RegistryPath = variables.ReplaceVariables(RegistryPath);
      Value = variables.ReplaceVariables(Value);
    }
  }
}
