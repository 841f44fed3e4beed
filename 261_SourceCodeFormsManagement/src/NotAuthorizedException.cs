/*
 * Reports a denied action with up to four details: the action, the required rights, the user's
 * fully qualified name and the object name. Each constructor fills only some of them, and the rest
 * keep their initial values, empty strings for the action and object name and null for the others.
 * Before the message is formatted, GetActionMessage replaces known control type action names with
 * resource text.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace SourceCode.Forms.Management
{
  [Serializable]
  public class NotAuthorizedException : FormsManagementException
  {
    private string _action = "";
    private string _objectName = "";

    public NotAuthorizedException(string action) :
      base(SR.GetString("ErrorNotAuthorized", action))
    {
      Action = action;
    }

    public NotAuthorizedException(string action, string requiredRights) :
      base(SR.GetString("ErrorNotAuthorizedRequiresRights", GetActionMessage(action), requiredRights))
    {
      Action = action.ToString();
      RequiredRights = requiredRights;
    }

    public NotAuthorizedException(string message, Exception inner) :
      base(message, inner) { }

    /// <summary>
    /// Builds the message from the translated action and the object name, then hands it to the
    /// four-argument constructor, which stores the details.
    /// </summary>
    public NotAuthorizedException(string userFqn, string action, string objectName) :
      this(SR.GetString("ErrorNotAuthorizedObjectName", GetActionMessage(action), objectName), userFqn, action, objectName)
    {

    }

    public NotAuthorizedException(string message, string userFqn, string action, string objectName) :
      base(message)
    {
      UserFQN = userFqn;
      Action = action;
      ObjectName = objectName;
    }

    protected NotAuthorizedException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      Action = (string)info.GetValue("Action", typeof(string));
      UserFQN = (string)info.GetValue("Username", typeof(string));
      ObjectName = (string)info.GetValue("ObjectName", typeof(string));
      RequiredRights = (string)info.GetValue("RequiredRights", typeof(string));
    }

    [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue("Action", Action);
      info.AddValue("Username", UserFQN);
      // Writes the raw field rather than ObjectName, whose getter adds quotes or returns null; the
      // deserialization constructor feeds this value back through the setter, so the text
      // round-trips unchanged.
      info.AddValue("ObjectName", _objectName);
      info.AddValue("RequiredRights", RequiredRights);
      base.GetObjectData(info, context);
    }

    public string Action
    {
      get { return _action; }
      private set
      {
        if (_action == null)
          _action = string.Empty;
        _action = value;
      }
    }

    public string RequiredRights { get; private set; }

    public string UserFQN { get; private set; }

    public string ObjectName
    {
      get
      {
        // Example: "Form1" gives 'Form1' with quotes, while null, empty or "atleastone" in any
        // letter case all give null.
        if (!string.IsNullOrEmpty(_objectName) &&
          !_objectName.Equals("AtLeastOne", StringComparison.InvariantCultureIgnoreCase))
        {
          return "'" + _objectName + "'";
        }
        else return null;
      }
      private set { _objectName = value; }
    }

    private static string GetActionMessage(string action)
    {
      string actionMessage;

      // Matching is exact and case-sensitive, and any other action text is returned unchanged; a
      // null action reaches the default branch, where ToString throws NullReferenceException.
      switch (action)
      {
        case "CreateControlType":
          actionMessage = SR.GetString("RightsCreateControlType");
          break;
        case "SaveControlType":
          actionMessage = SR.GetString("RightsSaveControlType");
          break;
        case "DeleteControlType":
          actionMessage = SR.GetString("RightsDeleteControlType");
          break;
        case "SetDefaultControlType":
          actionMessage = SR.GetString("RightsSetDefaultControlType");
          break;
        case "SetDefaultReadOnlyControlType":
          actionMessage = SR.GetString("RightsSetDefaultReadOnlyControlType");
          break;
        default:
          actionMessage = action.ToString();
          break;
      }

      return actionMessage;
    }
  }
}
