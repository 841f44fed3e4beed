/*
 * A DefaultTarget that names a registry key, a user and a RegistryRights value, all required when
 * loading from XML. Rights are parsed without regard to case. Save writes Rights.ToString(), which
 * gives comma-separated names for combined flags, and Enum.Parse reads that form back.
 * UpdateVariables substitutes variables into the key and the user but leaves Rights unchanged.
 */
using System;
using System.Security.AccessControl;
using System.Xml;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Actions;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Package.Targets
{
  internal class RegistryPermissionsTarget : DefaultTarget
  {
    public RegistryPermissionsTarget(XmlNode node, IInstallAction action)
      : base(node, action)
    {
      Key = node.Attributes["key"].Value;
      User = node.Attributes["user"].Value;
      // With ignoreCase set, "readkey" is accepted. A value such as "ReadKey, WriteKey" combines
      // both flags. An unknown name throws.
      Rights = (RegistryRights)Enum.Parse(typeof(RegistryRights), node.Attributes["rights"].Value, true);

      Log.Write("Key: {0}", Key);
      Log.Write("User: {0}", User);
      Log.Write("Rights: {0}", Rights);
    }

    public string Key { get; set; }
    public RegistryRights Rights { get; set; }
    public string User { get; set; }

    public override XmlNode Save()
    {
      var xmlDocument = new XmlDocument();
      // Only these attributes and the condition are written. The base destination and attribute
      // are dropped.
      xmlDocument.LoadXml("<RegistryPermissionsTarget/>");
      xmlDocument.DocumentElement.Attributes.Append(xmlDocument.CreateAttribute("id"));
      xmlDocument.DocumentElement.Attributes["id"].Value = ID;
      xmlDocument.DocumentElement.Attributes.Append(xmlDocument.CreateAttribute("key"));
      xmlDocument.DocumentElement.Attributes["key"].Value = Key;
      xmlDocument.DocumentElement.Attributes.Append(xmlDocument.CreateAttribute("user"));
      xmlDocument.DocumentElement.Attributes["user"].Value = User;
      xmlDocument.DocumentElement.Attributes.Append(xmlDocument.CreateAttribute("rights"));
      xmlDocument.DocumentElement.Attributes["rights"].Value = Rights.ToString();
      if (!string.IsNullOrEmpty(Condition))
      {
        xmlDocument.DocumentElement.Attributes.Append(xmlDocument.CreateAttribute("condition"));
        xmlDocument.DocumentElement.Attributes["condition"].Value = Condition;
      }
      else
        Condition = string.Empty;

      return xmlDocument.DocumentElement;
    }

    public override void UpdateVariables(VariableCollection variables)
    {
      // The base call substitutes Destination and Condition before Key and User.
      base.UpdateVariables(variables);

      Log.Write("Update variables for PermissionsTarget: {0}", ID);
      // Rights is an already-parsed enum, so variable substitution leaves it unchanged.
      Key = variables.ReplaceVariables(Key);
      Log.Write("Registry key (replaced): {0}", Key);
      User = variables.ReplaceVariables(User);
      Log.Write("User (replaced): {0}", User);
    }
  }
}
