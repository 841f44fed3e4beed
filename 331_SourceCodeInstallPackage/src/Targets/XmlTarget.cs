using System;
using System.Xml;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Actions;
using SourceCode.Install.VariableStore;

namespace SourceCode.Install.Package.Targets
{
  /// <summary>
  /// Defines a target for the <see cref="XmlUpdate"/> action
  /// </summary>
  public class XmlTarget : ITarget
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="XmlTarget"/> class.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <param name="xpath">The xpath.</param>
    /// <param name="action">The action.</param>
    public XmlTarget(string value, string xpath, XmlAction action)
    {
      // The constructor argument "value" is kept in Destination, which Save writes as "value". ID
      // and Action stay null with this constructor.
      Destination = value;
      Xpath = xpath;
      XmlAction = action;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="XmlTarget"/> class.
    /// </summary>
    /// <param name="targetNode">The target node.</param>
    /// <param name="xmlUpdate">The action.</param>
    public XmlTarget(XmlNode targetNode, XmlUpdate xmlUpdate)
    {
      Action = xmlUpdate;
      ID = targetNode.Attributes["id"].Value;
      // For XML updates Destination holds the value to write, not a path. "id", "value", "xpath"
      // and "action" are all required.
      Destination = targetNode.Attributes["value"].Value;
      Xpath = targetNode.Attributes["xpath"].Value;
      // Action names are matched case-sensitively against Create, Delete and Update.
      XmlAction = (XmlAction)Enum.Parse(typeof(XmlAction), targetNode.Attributes["action"].Value);
      if (targetNode.Attributes["condition"] != null)
      { Condition = targetNode.Attributes["condition"].Value; }
    }

    /// <summary>
    /// Gets or sets the type of the XML action.
    /// </summary>
    /// <value>
    /// The type of the XML action.
    /// </value>
    public XmlAction XmlAction { get; set; }

    /// <summary>
    /// Gets or sets the xpath.
    /// </summary>
    /// <value>The xpath.</value>
    public string Xpath { get; set; }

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

    public event EventHandler ExecutionComplete;

    /// <summary>
    /// XML edits are not checked for earlier installation, so this always reports installed.
    /// </summary>
    public bool Installed()
    {
      return true;
    }

    public bool Execute()
    {
      var executeResult = true;
      ProgressCounter.EntryStarted(ID);
      // Same gating as the other targets: empty condition runs, a false one skips yet returns
      // true.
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
      {
        ExecutionComplete(this, new TargetCompletedEventArgs(this, executeResult));
      }

      return executeResult;
    }

    public XmlNode Save()
    {
      var xmlDocument = new XmlDocument();
      xmlDocument.LoadXml("<XmlTarget/>");
      xmlDocument.DocumentElement.Attributes.Append(xmlDocument.CreateAttribute("id"));
      xmlDocument.DocumentElement.Attributes["id"].Value = ID;
      xmlDocument.DocumentElement.Attributes.Append(xmlDocument.CreateAttribute("xpath"));
      xmlDocument.DocumentElement.Attributes["xpath"].Value = Xpath;
      // Written unconditionally; a null Destination produces an empty "value" attribute.
      xmlDocument.DocumentElement.Attributes.Append(xmlDocument.CreateAttribute("value"));
      xmlDocument.DocumentElement.Attributes["value"].Value = Destination;
      xmlDocument.DocumentElement.Attributes.Append(xmlDocument.CreateAttribute("action"));
      xmlDocument.DocumentElement.Attributes["action"].Value = XmlAction.ToString();
      if (!string.IsNullOrEmpty(Condition))
      {
        xmlDocument.DocumentElement.Attributes.Append(xmlDocument.CreateAttribute("condition"));
        xmlDocument.DocumentElement.Attributes["condition"].Value = Condition;
      }
      else
        Condition = string.Empty;

      return xmlDocument.DocumentElement;
    }

    public void UpdateVariables(VariableCollection variables)
    {
      Destination = variables.ReplaceVariables(Destination);
      Xpath = variables.ReplaceVariables(Xpath);
      // Condition is replaced even when empty, so ReplaceVariables must handle null.
      Condition = variables.ReplaceVariables(Condition);
    }
  }
}
