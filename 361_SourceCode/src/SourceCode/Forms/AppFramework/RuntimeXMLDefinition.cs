/*
 * Produces the runtime definitions a form or view page needs: controller and event markup, plus
 * script blocks holding the user's saved view filters and SmartObject parameters. It also fills
 * ServerData with parameters and details of the current user. An instance holds a FormsClient and
 * a FormsManager on the same connection and lazily creates its definition and security providers.
 * The DefinitionLookup made in the constructor feeds the controller and event builders.
 * BuildEvents must run before RenderWorkflowStrip is read, since it copies that value from the
 * event builder.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Web;
using System.Web.UI;

using SourceCode.Forms.Client;
using SourceCode.Forms.Management;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Rules;
using SourceCode.Xml;

using SourceCode.SmartObjects.Client;
using SourceCode.Forms.AppFramework.Runtime.Definition;
using SourceCode.Forms.Runtime.Server;
using Setting = SourceCode.Forms.Client.Setting;
using SettingType = SourceCode.Forms.Client.SettingType;

namespace SourceCode.Forms.AppFramework
{
  public class RuntimeXMLDefinition : IDisposable
  {
    private readonly static string _emptyGuidString;
    private IRuntimeSecurityProvider _securityProvider;
    private FormsManager _formsManager;
    private FormsClient _formsClient;
    private IDefinitionProvider _definitionProvider;
    private DefinitionLookup _definitionLookup;
    private static Guid _environmentGuid;

    // initialize the fields on first use.
    static RuntimeXMLDefinition()
    {
      var emptyGuid = Guid.Empty;
      _emptyGuidString = emptyGuid.ToString();
    }

    /// <summary>
    /// Stays "none" until BuildEvents copies the event builder's value.
    /// </summary>
    internal string RenderWorkflowStrip { get; private set; } = "none";

    /// <summary>
    /// Created on first read from the current client and manager unless one has been assigned;
    /// assigning null makes the next read create a fresh one.
    /// </summary>
    internal IDefinitionProvider DefinitionProvider
    {
      get
      {
        if (_definitionProvider == null)
        {
          _definitionProvider = new DefinitionProvider(_formsClient, _formsManager);
        }
        return _definitionProvider;
      }
      set
      {
        _definitionProvider = value;
      }
    }

    internal IRuntimeSecurityProvider SecurityProvider
    {
      get
      {
        // If the property is not set, we create a new instance of the FormRuntime
        if (_securityProvider == null)
        {
          _securityProvider = new FormRuntime();
        }
        return _securityProvider;
      }
      set
      {
        _securityProvider = value;
      }
    }

    /// <summary>
    /// Static, so it is shared by every instance: it is fetched from the server info whenever it is
    /// read while it is Guid.Empty, so setting it to Guid.Empty forces another fetch.
    /// </summary>
    internal static Guid EnvironmentGuid
    {
      get
      {
        if (_environmentGuid == Guid.Empty)
          _environmentGuid = ConnectionClass.GetFormsClient().Connection.ServerInfo.EnvironmentGuid;
        return _environmentGuid;
      }
      set { _environmentGuid = value; }
    }

    internal RuntimeXMLDefinition(FormsClient formsClient, IClientObject clientObject)
    {
      if (formsClient != null)
      {
        _formsClient = formsClient;
        // The manager reuses the client's connection.
        _formsManager = new FormsManager { Connection = _formsClient.Connection };
      }
      if (clientObject != null)
      {
        // Reading DefinitionProvider here creates the provider and hands it to the
        // DefinitionLookup, so a provider assigned after construction is not seen by the lookup;
        // without a client object no lookup is made.
        _definitionLookup = new DefinitionLookup(DefinitionProvider, clientObject);
      }
    }

    /// <summary>
    /// Parameters are written first, then the current user's system variables.
    /// </summary>
    internal static void EnsureServerDataValues(ServerData serverData, Form form, View view, HttpRequest request)
    {
      Parameters.BuildServerDataParameters(serverData, form, view, request);
      BuildServerDataSystemVariables(serverData);
    }

    private static void BuildServerDataSystemVariables(ServerData serverData)
    {
      // only run this if we are not using the appPool security creds
      if (!ConnectionClass.ConnectAsAppPool)
      {
        var user = ConnectionClass.GetFormsClient().User;
        if (user != null)
        {
          // Keys are matched ignoring case; this set replaces any existing SystemVariables, and
          // nothing changes when there is no user.
          var systemVariables = new RuntimeServerDataItems(System.StringComparer.InvariantCultureIgnoreCase)
          {
            { "currentUserFQN", user.FQN },
            { "currentUserName", user.Name },
            { "currentUserDisplayName", user.DisplayName },
            { "currentUserEmail", user.Email },
            { "currentUserDescription", user.Description },
            { "currentUserManagerId", user.Manager }
          };
          serverData.SystemVariables = systemVariables;
        }
      }
    }

    /// <summary>
    /// The output comes from CacheOutput built for the given type, context and server data.
    /// </summary>
    internal static string PerformOutputSubstitutions(string type, HttpContext context, ServerData serverData)
    {
      var cacheOutput = new CacheOutput(type, context, serverData);
      return cacheOutput.Write();
    }

    internal string BuildControllers(IClientObject clientObject)
    {
      // Controllers and events share the lookup made in the constructor and the security provider,
      // which defaults to a new FormRuntime.
      var controllers = new Controllers(_definitionLookup, this.SecurityProvider, _formsClient);
      return controllers.BuildControllers(clientObject);
    }

    internal string BuildEvents(IClientObject clientObject)
    {
      var events = new Events(_definitionLookup, this.SecurityProvider);
      var eventDefinition = events.BuildEvents(clientObject);
      RenderWorkflowStrip = events.RenderWorkflowStrip;
      return eventDefinition;
    }

    /// <summary>
    /// A null or unrelated client object gives an empty Views element; a form adds one View element
    /// per view instance, and a view adds a single one. The XML is escaped into a JavaScript string
    /// variable inside a CDATA-guarded comment block stamped with the UTC time.
    /// </summary>
    internal string BuildPersistedFilters(IClientObject clientObject)
    {
      var ViewFilters = "<Views></Views>";

      if (clientObject != null)
      {
        var viewFilterXml = XmlExtensions.CreateXmlDocument(ViewFilters);
        var form = clientObject as Form;
        if (form != null)
        {
          foreach (ViewInstance viewInstance in form.ViewInstances)
          {
            BuildViewFilterXml(viewInstance.View, viewFilterXml);
          }
        }
        else
        {
          var view = clientObject as View;
          if (view != null)
          {
            BuildViewFilterXml(view, viewFilterXml);
          }
        }
        ViewFilters = viewFilterXml.OuterXml;
      }

      return $"//<![CDATA[\r\n// Generated on {DateTime.UtcNow.ToString("o")}\r\nvar __persistedFiltersDefinition = '{BasePage.EscapeStringForJsVariable(ViewFilters)}';\r\n//]]>\r\n";
    }

    /// <summary>
    /// Has the same shape as BuildPersistedFilters, but gathers saved object elements under a
    /// collection root into __persistedParametersDefinition.
    /// </summary>
    internal string BuildPersistedParameters(IClientObject clientObject)
    {
      var SOParameters = "<collection></collection>";

      if (clientObject != null)
      {
        var paramXML = XmlExtensions.CreateXmlDocument(SOParameters);
        var form = clientObject as Form;
        if (form != null)
        {
          foreach (ViewInstance viewInstance in form.ViewInstances)
          {
            LoadViewParameterData(viewInstance.View, paramXML);
          }
        }
        else
        {
          var view = clientObject as View;
          if (view != null)
          {
            LoadViewParameterData(view, paramXML);
          }
        }
        SOParameters = paramXML.OuterXml;
      }

      return $"//<![CDATA[\r\n// Generated on {DateTime.UtcNow.ToString("o")}\r\nvar __persistedParametersDefinition = '{BasePage.EscapeStringForJsVariable(SOParameters)}';\r\n//]]>";
    }

    /// <summary>
    /// Appends a View element carrying the view's GUID to the document root, adding a copy of the
    /// ViewFilterCriteria from the user's RuntimeFilter setting when there is one; a view without a
    /// saved filter still gets an empty element. Errors are logged at both levels and rethrown.
    /// </summary>
    internal XmlDocument BuildViewFilterXml(View thisView, XmlDocument viewFilterXml)
    {
      try
      {
        var viewNode = viewFilterXml.CreateElement("View");
        viewNode.SetAttribute("ID", thisView.Guid.ToString());

        try
        {
          var viewSettings = _formsClient.GetUserSettings(SettingType.View, thisView.Guid);
          if (viewSettings != null)
          {
            Setting filterSetting = null;
            // The settings collection is locked only while the setting is read from it.
            lock (viewSettings)
            {
              filterSetting = viewSettings["RuntimeFilter"];
            }
            if (filterSetting != null)
            {
              var filterSettingValue = filterSetting.Value;
              if (filterSettingValue != null && filterSettingValue.Length > 0)
              {
                var filterDoc = XmlExtensions.CreateXmlDocument(filterSettingValue);
                var filterCriteria = filterDoc.SelectSingleNode("ViewFilterCriteria");
                if (filterCriteria != null)
                {
                  viewNode.AppendChild(viewFilterXml.ImportNode(filterCriteria, deep: true));
                }
              }
            }
          }
        }
        catch (Exception ex)
        {
          Logging.Instance.WriteToLog(LoggingCategoryType.RuntimeMessages, $"Could not set persisted filters: {ex.Message}", LogType.Information);
          throw;
        }

        viewFilterXml.FirstChild.AppendChild(viewNode);
      }
      catch (Exception ex)
      {
        Logging.Instance.WriteToLog(LoggingCategoryType.RuntimeMessages, $"Could not build view filter xml: {ex.Message}", LogType.Information);
        throw;
      }

      return viewFilterXml;
    }

    /// <summary>
    /// Copies every collection/object element of the user's SOParameters setting for the view into
    /// the root of parameterDoc; a view without the setting adds nothing, and errors are logged and
    /// rethrown.
    /// </summary>
    internal XmlDocument LoadViewParameterData(View thisView, XmlDocument parameterDoc)
    {
      try
      {
        var viewSettings = _formsClient.GetUserSettings(SettingType.View, thisView.Guid);
        if (viewSettings != null)
        {
          Setting paramSetting = null;
          lock (viewSettings)
          {
            paramSetting = viewSettings["SOParameters"];
          }
          if (paramSetting != null)
          {
            var paramSettingValue = paramSetting.Value;
            if (paramSettingValue != null && paramSettingValue.Length > 0)
            {
              var paramSettingDoc = XmlExtensions.CreateXmlDocument(paramSettingValue);
              XmlNode collection = parameterDoc.FirstChild;
              XmlNodeList objects = paramSettingDoc.SelectNodes("collection/object");
              foreach (XmlNode objectNode in objects)
              {
                collection.AppendChild(parameterDoc.ImportNode(objectNode, deep: true));
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        Logging.Instance.WriteToLog(LoggingCategoryType.RuntimeMessages, $"Could not set persisted parameters: {ex.Message}", LogType.Information);
        throw;
      }

      return parameterDoc;
    }

    /// <summary>
    /// Drops references only; DefinitionProvider is recreated if it is read again.
    /// </summary>
    public void Dispose()
    {
      DefinitionProvider = null;
      _formsClient = null;
      _formsManager = null;
    }
  }
}
