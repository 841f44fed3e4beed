/*
 * A DefaultTarget that adds a connection string and a file destination, and both are required
 * attributes when loading from XML. Logging only shows whether the connection string is set, never
 * its value. Save writes its own element with id, connectionString, fileDestination and condition,
 * but not the base destination or attribute. UpdateVariables also substitutes variables into both
 * added fields.
 */
using System;
using System.Xml;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Actions;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Package.Targets
{
  public class KspxTarget : DefaultTarget
  {
    public KspxTarget(XmlNode node, IInstallAction action)
      : base(node, action)
    {
      // A missing attribute throws here, after the base constructor has already parsed the shared
      // fields.
      ConnectionString = node.Attributes["connectionString"].Value;
      FileDestination = node.Attributes["fileDestination"].Value;
      // Logging only set or not set keeps the connection string value out of the log.
      Log.Write("ConnectionString: {0}", string.IsNullOrEmpty(ConnectionString) ? "(not set)" : "(set)");
      Log.Write("FileDestination: {0}", FileDestination);
    }

    /// <summary>
    /// This overload chains to the parameterless base constructor, so Destination, Condition and
    /// Action stay null until assigned.
    /// </summary>
    public KspxTarget(String id, String connectionString, String fileDestination)
    {
      ID = id;
      ConnectionString = connectionString;
      FileDestination = fileDestination;
      Log.Write("ID: {0}", ID);
      Log.Write("ConnectionString: {0}", string.IsNullOrEmpty(ConnectionString) ? "(not set)" : "(set)");
      Log.Write("FileDestination: {0}", FileDestination);
    }

    /// <summary>
    ///   Connection string to perform install against
    /// </summary>
    public string ConnectionString { get; set; }

    /// <summary>
    ///   Destination for dynamically written KSPX file
    /// </summary>
    public string FileDestination { get; set; }

    public override XmlNode Save()
    {
      var doc = new XmlDocument();
      // The fixed element name replaces the base's type-named element. Destination and Attribute
      // are not written, so they are lost on a save and reload.
      doc.LoadXml("<KspxTarget/>");
      doc.DocumentElement.Attributes.Append(doc.CreateAttribute("id"));
      doc.DocumentElement.Attributes["id"].Value = ID;
      doc.DocumentElement.Attributes.Append(doc.CreateAttribute("connectionString"));
      doc.DocumentElement.Attributes["connectionString"].Value = ConnectionString;
      doc.DocumentElement.Attributes.Append(doc.CreateAttribute("fileDestination"));
      doc.DocumentElement.Attributes["fileDestination"].Value = FileDestination;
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
      // The base call substitutes Destination and Condition first.
      base.UpdateVariables(variables);

      ConnectionString = variables.ReplaceVariables(ConnectionString);
      FileDestination = variables.ReplaceVariables(FileDestination);
    }
  }
}
