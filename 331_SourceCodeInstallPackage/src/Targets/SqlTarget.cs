using System;
using System.Xml;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Actions;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Package.Targets
{
  /// <summary>
  /// Defines a target for the <see cref="ExecuteSqlScript"/> action
  /// </summary>
  public class SqlTarget : ITarget
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="SqlTarget"/> class.
    /// </summary>
    /// <param name="id">The database id.</param>
    /// <param name="connectionString">The connection string.</param>
    /// <param name="fileLocation">The file location.</param>
    public SqlTarget(string id, string connectionString, string fileLocation)
    {
      // The file location is stored in Destination so the shared ITarget members carry it.
      ID = id;
      Destination = fileLocation;
      ConnectionString = connectionString;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SqlTarget"/> class.
    /// </summary>
    /// <param name="targetNode">The target node.</param>
    /// <param name="executeSql">The action.</param>
    public SqlTarget(XmlNode targetNode, ExecuteSqlScript executeSql)
    {
      // Attribute names here are lower-case ("filelocation", "connectionstring"), unlike the
      // camel-case names other targets use.
      ID = targetNode.Attributes["id"].Value;
      if (targetNode.Attributes["filelocation"] != null)
      { Destination = targetNode.Attributes["filelocation"].Value; }
      // "connectionstring" is required; "filelocation" is optional and, when absent, leaves
      // Destination null.
      ConnectionString = targetNode.Attributes["connectionstring"].Value;
      if (targetNode.Attributes["condition"] != null)
      { Condition = targetNode.Attributes["condition"].Value; }
      Action = executeSql;
    }

    /// <summary>
    /// Gets or sets the connection string.
    /// </summary>
    /// <value>The connection string.</value>
    public string ConnectionString { get; set; }

    /// <summary>
    /// Gets or sets the action.
    /// </summary>
    /// <value>The action.</value>
    public IInstallAction Action { get; set; }

    /// <summary>
    /// Gets or sets the condition.
    /// </summary>
    /// <value>The condition.</value>
    public string Condition { get; set; }

    /// <summary>
    /// Gets or sets the destination.
    /// </summary>
    /// <value>The destination.</value>
    public string Destination { get; set; }

    /// <summary>
    /// Gets or sets the ID.
    /// </summary>
    /// <value>The ID.</value>
    public string ID { get; set; }

    /// <summary>
    /// Defines the execution complete action
    /// </summary>
    public event EventHandler ExecutionComplete;

    /// <summary>
    /// Installed checks the installation.
    /// A Sql Script cannot be checked for previous installation, so will always return true
    /// </summary>
    /// <returns>True</returns>
    public bool Installed()
    {
      return true;
    }

    /// <summary>
    /// Executes this instance.
    /// </summary>
    /// <returns>True if the execution is successful</returns>
    public bool Execute()
    {
      Log.Write("Running SQL script");
      var executeResult = true;
      ProgressCounter.EntryStarted(ID);
      // Same gating as DefaultTarget: empty condition runs, false condition skips but still
      // reports success.
      if (string.IsNullOrEmpty(Condition) || PackageHelper.ConditionValid(Condition))
      {
        executeResult = Action.Execute(this);
      }
      else
      {
        Log.Write("Condition is not valid, skip execution of target: {0}", Condition);
      }
      ProgressCounter.EntryProcessed(ID);

      if (ExecutionComplete != null)
      { ExecutionComplete(this, new TargetCompletedEventArgs(this, executeResult)); }

      return executeResult;
    }

    /// <summary>
    /// Saves this instance.
    /// </summary>
    /// <returns>Xml node with all properties saved</returns>
    public XmlNode Save()
    {
      var xmlDocument = new XmlDocument();
      xmlDocument.LoadXml("<SqlTarget/>");
      xmlDocument.DocumentElement.Attributes.Append(xmlDocument.CreateAttribute("id"));
      xmlDocument.DocumentElement.Attributes["id"].Value = ID;
      // Omitted when empty, so a null Destination stays absent on reload.
      if (!string.IsNullOrEmpty(Destination))
      {
        xmlDocument.DocumentElement.Attributes.Append(xmlDocument.CreateAttribute("filelocation"));
        xmlDocument.DocumentElement.Attributes["filelocation"].Value = Destination;
      }

      xmlDocument.DocumentElement.Attributes.Append(xmlDocument.CreateAttribute("connectionstring"));
      xmlDocument.DocumentElement.Attributes["connectionstring"].Value = ConnectionString;
      if (!string.IsNullOrEmpty(Condition))
      {
        xmlDocument.DocumentElement.Attributes.Append(xmlDocument.CreateAttribute("condition"));
        xmlDocument.DocumentElement.Attributes["condition"].Value = Condition;
      }
      else
        Condition = string.Empty;

      return xmlDocument.DocumentElement;
    }

    /// <summary>
    /// Updates the variables in the attributes of this target.
    /// </summary>
    /// <param name="variables">The variables.</param>
    public void UpdateVariables(VariableCollection variables)
    {
      Destination = variables.ReplaceVariables(Destination);
      ConnectionString = variables.ReplaceVariables(ConnectionString);
      // Condition is replaced even when null or empty, unlike DefaultTarget, so ReplaceVariables
      // must accept those values.
      Condition = variables.ReplaceVariables(Condition);
    }
  }
}
