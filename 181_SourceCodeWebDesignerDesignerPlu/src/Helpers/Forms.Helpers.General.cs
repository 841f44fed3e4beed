using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Xml.Linq;
using System.Xml.XPath;
using Sourcecode.WebDesigner.Designer;
using SourceCode.WebDesigner.DesignerPlugin.Forms.SettingsPlugins;
using SourceCode.WebDesigner.DesignerPlugin.General.Expressions;
using MainApplication = Sourcecode.WebDesigner.Designer.MainApplication;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers
{
  public class General
  {
    internal const string MULTIPLE_ACTIONS = "Multiples";
    internal const string NO_USER_EVENTS = "NoUserEvents";
    internal const string GUID_NOT_VALID = "GuidNotValid";
    internal const string NO_NESTED_CONDITION = "NoNestedCondition";

    /// <summary>
    /// If this activity is a live activity this will return true
    /// if it is not a live activity it will return false
    /// </summary>
    /// <param name="elSettings">Contains the following XElement:
    /// <Settings><Data>Live</Data></Settings></param>
    public static bool IsActivityLive(XElement elSettings )
    {
      var elData = elSettings.Element("Data");
      // Compared ignoring case, so "live" and "LIVE" also count; a missing Data element gives
      // false.
      if (elData != null && elData.Value.Equals("Live", StringComparison.InvariantCultureIgnoreCase))
        return true;
      else
        return false;
    }

    ///<summary>
    /// Removes the invalid characters from the category name.
    /// </summary>
    public static string GetCleanName(string Invalid, string CategoryName)
    {
      string result = CategoryName;
      char[] chars = Invalid.ToCharArray();
      // Each invalid character becomes a space instead of being removed, so the length stays the
      // same, for example "a/b" with "/" gives "a b".
      if (chars.Length > 0)
      {
        for (int i = 0; i < chars.Length; i++)
        {
          result = result.Replace(chars[i], ' ');
        }
      }
      return result;
    }

    internal static T GetPage<T>(System.Collections.IEnumerable pages) where T : Sourcecode.WebDesigner.Designer.MVC.IExtendedPlugin
    {
      foreach (object page in pages)
      {
        // A container is matched by its top plugin, and pages that are themselves T are returned
        // directly; default(T) is returned when nothing matches.
        if (page is Sourcecode.WebDesigner.Designer.PluginContainer && ((PluginContainer)page).TopPlugin is T)
          return (T)(object)((PluginContainer)page).TopPlugin;
        if (page is T)
          return (T)page;
      }
      return default(T);
    }

    internal static bool IsFullWizardMode(Sourcecode.WebDesigner.Designer.WizardContainer container)
    {
      // Full wizard mode is recognized only when the first page is the save process control.
      return ((container.Pages.Count > 0) && (container.Pages[0] is Sourcecode.WebDesigner.Designer.SaveProcessControl));
    }

    /// <summary>
    /// Gets the username from WebDesigner
    /// </summary>
    /// <returns>String value containing the User FQN</returns>
    public static string GetUserFQN()
    {
      return MainApplication.MainApplicationControl.UserName;
    }

    /// <summary>
    /// Returns the active process's FQN
    /// </summary>
    /// <returns>String value containing the current assigned process FQN</returns>
    public static string GetProcessFQN()
    {
      string tmp = MainApplication.MainApplicationControl.Process.Project;
      // Only the project part is cleaned; the process name is appended unchanged after a
      // backslash.
      tmp = GetCleanName(SourceCode.WebDesigner.Designer.ObjectModel.MVCBaseObject.GetInvalidChars(SourceCode.WebDesigner.Designer.ObjectModel.ValidationTypes.Path, tmp), tmp);
      return tmp + @"\" + MainApplication.MainApplicationControl.Process.Name;
    }

    /// <summary>
    /// Gets the Fully Qualified Name of a given activity
    /// </summary>
    /// <param name="activity">The name of the activity to get the Fully Qualified Name for</param>
    /// <returns>String value containing the FQN for the given activity</returns>
    public static string GetFQN(string activity)
    {
      return String.Format(@"{0}\{1}", GetProcessFQN(), activity);
    }

    /// <summary>
    /// Update the expression's design time value
    /// </summary>
    public static void SetExpressionFieldTooltip(XElement elExpression, WatermarkExpressionBuilder builder, string value)
    {
      XCData tooltip = new XCData(value);
      XElement exField = elExpression.XPathSelectElement("ExpressionField/DesigntimeValue");
      if (exField != null)
        exField.Remove();

      XElement exTooltip = elExpression.XPathSelectElement("ExpressionField/Tooltip");
      if (exTooltip != null)
        exTooltip.Remove();

      // An empty Tooltip is written with the DesigntimeValue so old copies of both are replaced
      // rather than duplicated; throws if no ExpressionField exists.
      elExpression.XPathSelectElement("ExpressionField").Add(new XElement("Tooltip", string.Empty));
      elExpression.XPathSelectElement("ExpressionField").Add(new XElement("DesigntimeValue", tooltip));
      // The builder is set from the changed element, so it must run after both additions.
      builder.SetValue(elExpression);
    }

    public static List<Change> GetAllChanges(object[] pages)
    {
      List<Change> changes = new List<Change>();

      foreach (object page in pages)
      {
        if (page is IChanges)
        {
          List<Change> pageChanges = (page as IChanges).Changes;
          if (pageChanges != null)
          {
            foreach (Change change in pageChanges)
            {
              changes.Add(change);
            }
          }
        }
      }

      return changes;
    }

    public static bool WizardHasChanged(System.Collections.IEnumerable pages)
    {
      foreach (object page in pages)
      {
        IChanges pluginWithChanges = null;

        // For a container, only its top plugin is checked for changes.
        if (page is Sourcecode.WebDesigner.Designer.PluginContainer)
          pluginWithChanges = ((PluginContainer)page).TopPlugin as IChanges;
        else
          pluginWithChanges = (page as IChanges);

        if (pluginWithChanges != null)
        {
          List<Change> changes = pluginWithChanges.Changes;

          if (changes != null && changes.Count > 0)
          {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Serializes the form details when used as a field
    /// </summary>
    /// <param name="FormName">The Name of the form</param>
    /// <param name="FormId">The ID of the form</param>
    public static XElement FormField(string FormName, string FormId)
    {
      XElement expression = new XElement("Expression");
      expression.Add(new XElement("Default", ""));
      expression.Add(new XAttribute("Simple", "True"));
      expression.Add(new XAttribute("Name", ""));
      expression.Add(new XAttribute("ReturnType", ""));
      expression.Add(new XAttribute("RichText", "False"));
      expression.Add(new XAttribute("MailTemplate", "False"));
      XElement exfield = new XElement("ExpressionField");
      exfield.Add(new XAttribute("Type", "template"));
      exfield.Add(new XElement("Text", FormName));
      exfield.Add(new XElement("TemplateName", FormName));
      // GetFormId reads the id as '|' index 2, so the name must not contain '|'.
      exfield.Add(new XElement("Template", @"System.String~Forms~" + FormName + @"~" + FormName + @"~Form|" + FormName + @"|" + FormId));
      exfield.Add(new XElement("ImageName", @"Forms/Page16.png"));
      exfield.Add(new XElement("DesigntimeValue", FormName));
      expression.Add(exfield);
      return expression;
    }

    /// <summary>
    /// Serializes the Serial Number details when used as a field
    /// </summary>
    /// <param name="SerialNumberName">The Name of the Serial Number</param>
    public static XElement SerialNumberField(string SerialNumberName)
    {
      XElement expression = new XElement("Expression");
      // CDATA with xml:space="preserve" keeps empty and whitespace-only values intact when
      // serialized.
      XElement defaultElement = new XElement("Default", new XCData(""));
      defaultElement.Add(new XAttribute(XNamespace.Xml + "space", "preserve"));
      expression.Add(defaultElement);
      expression.Add(new XAttribute("Simple", "True"));
      expression.Add(new XAttribute("Name", ""));
      expression.Add(new XAttribute("ReturnType", ""));
      expression.Add(new XAttribute("RichText", "False"));
      expression.Add(new XAttribute("MailTemplate", "False"));
      XElement exfield = new XElement("ExpressionField");
      exfield.Add(new XAttribute("Type", "template"));
      XElement textElement = new XElement("Text", new XCData(SerialNumberName));
      textElement.Add(new XAttribute(XNamespace.Xml + "space", "preserve"));
      exfield.Add(textElement);
      exfield.Add(new XElement("TemplateName", new XCData(SerialNumberName)));
      // Ends with '~' and carries no '|' list, so the '|'-indexed readers do not apply to serial
      // number fields.
      exfield.Add(new XElement("Template", new XCData(@"System.String~SerialNumberFieldPart~" + SerialNumberName + "~" + SerialNumberName + "~")));
      exfield.Add(new XElement("ImageName", @"Forms/Page16.png"));
      exfield.Add(new XElement("DesigntimeValue", new XCData("")));
      exfield.Add(new XElement("Tooltip", new XCData("")));
      expression.Add(exfield);
      return expression;
    }

    /// <summary>
    /// Serializes the details of a smart object reference when used as a field
    /// </summary>
    /// <param name="FormName">The name of the form being referenced</param>
    /// <param name="FormId">The guid of the form being referenced</param>
    /// <param name="SmartObjectName">The name of the host smart object</param>
    /// <param name="SmartObjectDisplayName">The display of the host smart object</param>
    /// <param name="SmartObjectID">The guid of the host smart object</param>
    /// <param name="SmartObjectSourceID">The guid of the host service instance</param>
    /// <param name="ViewName">The name of the view being referenced</param>
    /// <param name="ViewID">The guid of the view being referenced</param>
    /// <param name="InstanceID">The guid of the view instance being referenced</param>
    /// <param name="MethodName">The name of the service method being referenced</param>
    /// <param name="MethodDisplayName">The display of the service method being referenced</param>
    /// <param name="MethodType">The type of service method being referenced</param>
    public static XElement ReferenceField(string FormName, string FormId, string SmartObjectName, string SmartObjectDisplayName, string SmartObjectID, string SmartObjectSourceID, string ViewName, string ViewID, string InstanceID, string MethodName, string MethodDisplayName, string MethodType, string DesignTimeValue, string ViewType)
    {
      XElement expression = new XElement("Expression");
      expression.Add(new XElement("Default", ""));
      expression.Add(new XAttribute("Simple", "True"));
      expression.Add(new XAttribute("Name", ""));
      expression.Add(new XAttribute("ReturnType", ""));
      expression.Add(new XAttribute("RichText", "False"));
      expression.Add(new XAttribute("MailTemplate", "False"));
      XElement exfield = new XElement("ExpressionField");
      exfield.Add(new XAttribute("Type", "template"));
      exfield.Add(new XElement("Text", SmartObjectDisplayName));

      string fieldName = SmartObjectName;
      // Uses the name of the first primary reference field whose settings point at the same smart
      // object, so the template names the existing field rather than the smart object; without a
      // match the smart object name stays.
      foreach (SourceCode.WebDesigner.Designer.ObjectModel.ReferenceField existingField in MainApplication.MainApplicationControl.Process.ReferenceFields)
      {
        if (existingField.Primary)
        {
          var element = XElement.Parse(existingField.GetXml()).XPathSelectElement("settings/method/objectName");
          if (element != null && string.Equals(element.Value, SmartObjectName))
          {
            fieldName = existingField.Name;
            break;
          }
        }
      }

      exfield.Add(new XElement("TemplateName", fieldName));
      // Readers index this '|' list by position: 1 smart object name, 2 smart object id, 5 method
      // name, 7 method type, 8 view name, 9 view id, 10 instance id. Inserting or reordering
      // fields breaks GetSMOName, GetSMOID, GetViewName, GetViewID, GetViewInstance, GetMethodName
      // and GetMethodType. Values holding '|' or '~' also shift every later index.
      exfield.Add(new XElement("Template", @"System.String~Forms~" + fieldName + @"~" + fieldName + @"~ReferenceField|" + SmartObjectName + "|" + SmartObjectID + "|" + SmartObjectSourceID + "|" + SmartObjectDisplayName + "|" + MethodName + "|" + MethodDisplayName + "|" + MethodType + "|" + ViewName + "|" + ViewID + "|" + InstanceID + "|" + FormName + "|" + FormId + "|" + ViewType));
      exfield.Add(new XElement("ImageName", "Forms/SmartObject16.png"));
      exfield.Add(new XElement("DesigntimeValue", DesignTimeValue));
      expression.Add(exfield);
      return expression;
    }

    /// <summary>
    /// Serializes the details of a smart object item expression field when used as a field
    /// </summary>
    /// <param name="FieldName">The Name of the data item being referenced</param>
    /// <param name="DataType">The .net data type of the data item being referenced</param>
    /// <param name="SmartObjectName">The name of the host smart object</param>
    /// <param name="SmartObjectDisplayName">The display name of the host smart object</param>
    /// <param name="SmartObjectID">The guid of the host smart object</param>
    /// <param name="MethodName">The name of the service method being referenced</param>
    /// <param name="MethodDisplayName">The display of the service method being referenced</param>
    /// <param name="MethodType">The service method type being referenced</param>
    public static XElement DataBoundReferenceField(string FieldName, string DataType, string SmartObjectName, string SmartObjectDisplayName, string SmartObjectID, string MethodName, string MethodDisplayName, string MethodType)
    {
      XElement expression = new XElement("Expression");
      expression.Add(new XElement("Default", ""));
      expression.Add(new XAttribute("Simple", "True"));
      expression.Add(new XAttribute("Name", ""));
      expression.Add(new XAttribute("ReturnType", ""));
      expression.Add(new XAttribute("RichText", "False"));
      expression.Add(new XAttribute("MailTemplate", "False"));
      XElement exfield = new XElement("ExpressionField");
      exfield.Add(new XAttribute("Type", "template"));
      exfield.Add(new XElement("Text", FieldName));
      exfield.Add(new XElement("TemplateName", FieldName));
      // The leading type and second-last '|' value repeat DataType; FriendlyDataType gives
      // "String" for types it does not map.
      exfield.Add(new XElement("Template", DataType + "~SmartObjectItemDynamic~" + FieldName + "~" + FieldName + "~" + SmartObjectID + "|" + SmartObjectName + "|" + SmartObjectDisplayName + "|" + MethodName + "|" + MethodDisplayName + "|" + DataType + "|" + FriendlyDataType(DataType) + "|" + MethodType + "|" + SmartObjectName));
      exfield.Add(new XElement("ImageName", GetTypedImage(DataType)));
      exfield.Add(new XElement("DesigntimeValue", MethodName));
      expression.Add(exfield);

      return expression;
    }

    /// <summary>
    /// Extracts the Form's ID from its serialized expression/field representation
    /// </summary>
    /// <param name="expression">A form field serialized in XML format</param>
    /// <returns>String value containig the form's ID</returns>
    public static string GetFormId(XElement expression)
    {
      XElement templateElem = expression.XPathSelectElement("ExpressionField/Template");
      if (templateElem == null)
        return string.Empty;
      // The template splits on '|' as "System.String~Forms~name~name~Form|formName|formId", so
      // index 2 is the form id; fewer than three parts throws IndexOutOfRangeException.
      return templateElem.Value.Split('|')[2].ToString();
    }

    /// <summary>
    /// Extracts the Form's Name from its serialized expression/field representation
    /// </summary>
    /// <param name="expression">A form field serialized in XML format</param>
    /// <returns>String value containig the form's Name</returns>
    public static string GetFormName(XElement expression)
    {
      return expression.GetElementValue("ExpressionField/Text");
    }

    /// <summary>
    /// Returns the View's name given the serialized Expression field
    /// </summary>
    /// <param name="expression">The form's serialized expression/field</param>
    /// <returns>String value with the view Name</returns>
    public static string GetViewName(XElement expression)
    {
      // Index 8 is the view name in the ReferenceField layout; a missing Template element throws
      // NullReferenceException, unlike GetFormId.
      return expression.XPathSelectElement("ExpressionField/Template").Value.Split('|')[8].ToString();
    }

    /// <summary>
    /// Returns the SMO's name given the serialized Expression field
    /// </summary>
    /// <param name="expression">The form's serialized expression/field</param>
    /// <returns>String value with the smart object name</returns>
    public static string GetSMOName(XElement expression)
    {
      return expression.XPathSelectElement("ExpressionField/Template").Value.Split('|')[1].ToString();
    }

    /// <summary>
    /// Returns the View's ID given the serialized Expression field
    /// </summary>
    /// <param name="expression">The form's serialized expression/field</param>
    /// <returns>String value with the view Id</returns>
    public static string GetViewID(XElement expression)
    {
      return expression.XPathSelectElement("ExpressionField/Template").Value.Split('|')[9].ToString();
    }

    /// <summary>
    /// Returns the Smart Object's Id given the serialized Expression field
    /// </summary>
    /// <param name="expression">The form's serialized expression/field</param>
    /// <returns>String value with the smart object id</returns>
    public static string GetSMOID(XElement expression)
    {
      return expression.XPathSelectElement("ExpressionField/Template").Value.Split('|')[2].ToString();
    }

    /// <summary>
    /// Returns the View isntance used given the serialized Expression field
    /// </summary>
    /// <param name="expression">The form's serialized expression/field</param>
    /// <returns>String value with the view instance used</returns>
    public static string GetViewInstance(XElement expression)
    {
      return expression.XPathSelectElement("ExpressionField/Template").Value.Split('|')[10].ToString();
    }

    /// <summary>
    /// Returns the method name used by the View's data for a given Expression field
    /// </summary>
    /// <param name="expression">The form's serialized expression/field</param>
    /// <returns>String value with the method name</returns>
    public static string GetMethodName(XElement expression)
    {
      return expression.XPathSelectElement("ExpressionField/Template").Value.Split('|')[5].ToString();
    }

    /// <summary>
    /// Returns the method type for a given form Expression field
    /// </summary>
    /// <param name="expression">The form's serialized expression/field</param>
    /// <returns>String value with the method type</returns>
    public static string GetMethodType(XElement expression)
    {
      return expression.XPathSelectElement("ExpressionField/Template").Value.Split('|')[7].ToString();
    }

    /// <summary>
    /// Given a binding mode it will return a BasicHttpBinding which can be used to create a WCF Proxy
    /// to a given web service. Uses the standard settings for a designer forms service.
    /// </summary>
    /// <param name="securityMode">The Transport security mode to use on the webservice call</param>
    /// <returns>Basic Http Binding compatible with a designer forms service proxy</returns>
    public static BasicHttpBinding GetWebServiceBinding(BasicHttpSecurityMode securityMode)
    {
      var binding = new BasicHttpBinding(securityMode);
      try
      {
        binding.MaxBufferSize = Int32.MaxValue;
        binding.MaxReceivedMessageSize = 2147483647;
        // Long timeouts and maximum message sizes let large form payloads and slow validation
        // calls finish.
        binding.CloseTimeout = TimeSpan.Parse("00:59:00");
        binding.OpenTimeout = TimeSpan.Parse("00:53:00");
        binding.ReceiveTimeout = TimeSpan.Parse("00:30:00");
        binding.SendTimeout = TimeSpan.Parse("00:21:00");
        binding.Security.Mode = securityMode;
        return binding;
      }
      finally
      {
        // Clearing the local in finally does not affect the returned binding, which was already
        // read.
        if (binding != null)
        {
          binding = null;
        }
      }
    }

    /// <summary>
    /// Updates the list of evented forms in all ecm's forms configuration
    /// </summary>
    /// <param name="AddedFormGuid">The Id of the form to Add</param>
    public static void UpdateEventedList(string AddedFormGuid)
    {
      List<string> FormIdList = new List<string>();
      for (int i = 0; i < MainApplication.MainApplicationControl.Process.Activities.Count; i++)
      {
        if (!string.IsNullOrEmpty(MainApplication.MainApplicationControl.Process.Activities[i].FormPluginData))
        {
          // FormPluginData holds several sibling elements, so it is wrapped in a root to be parsed
          // as one document.
          XElement formPanel = XElement.Parse("<Root>" + MainApplication.MainApplicationControl.Process.Activities[i].FormPluginData + "</Root>").XPathSelectElement("FormSettings/Form");
          if (formPanel != null)
          {
            // The Form element's text is itself serialized expression XML and must be parsed again
            // before reading the id.
            FormIdList.Add(General.GetFormId(XElement.Parse(formPanel.Value)));
          }
        }
      }

      //Also check the process settings panel
      if (!string.IsNullOrEmpty(MainApplication.MainApplicationControl.Process.SettingsData))
      {
        XElement processSettings = XElement.Parse("<Root>" + MainApplication.MainApplicationControl.Process.SettingsData + "</Root>");
        XElement formPanel = processSettings.XPathSelectElement("FormSettings/Form");
        // Process settings may hold the form either under FormSettings or at the top level;
        // FormSettings wins when it is present and not empty.
        if (formPanel == null || formPanel.IsEmpty)
        {
          formPanel = processSettings.XPathSelectElement("Form");
        }

        if (formPanel != null && !formPanel.IsEmpty)
        {
          FormIdList.Add(General.GetFormId(XElement.Parse(formPanel.Value)));
        }
      }

      // Duplicate ids among activities are kept; only the added id is checked before being
      // appended.
      if (!FormIdList.Contains(AddedFormGuid))
      {
        FormIdList.Add(AddedFormGuid);
      }

      bool first = true;
      string stringList = string.Empty;

      // Each id after the first is prepended, so the list reads newest first after the first
      // entry, for example ids A, B, C give "C|B|A"; an empty list gives an empty string.
      foreach (var formId in FormIdList)
      {
        if (first)
        {
          stringList = formId;
          first = false;
        }
        else
          stringList = formId + @"|" + stringList;
      }

      //reload forms
      if (!MainApplication.MainApplicationControl.Process.ContextBrowserParameters.ContainsKey("FormsForms"))
        MainApplication.MainApplicationControl.Process.ContextBrowserParameters.Add("FormsForms", stringList);
      else
        MainApplication.MainApplicationControl.Process.ContextBrowserParameters["FormsForms"] = stringList;

      if (!MainApplication.MainApplicationControl.Process.RibbonBarParameters.ContainsKey("FormsForms"))
        MainApplication.MainApplicationControl.Process.RibbonBarParameters.Add("FormsForms", stringList);
      else
        MainApplication.MainApplicationControl.Process.RibbonBarParameters["FormsForms"] = stringList;
    }

    /// <summary>
    /// Generates the XElement which will be sent to SO when the job is deployed in order to perform validations.
    /// </summary>
    /// <param name="smoConnection">The smart object connection to be used for the deployment</param>
    /// <returns>The XElement containing the xml to be sent to SO</returns>
    public static XElement GetValidationXml(string smoConnection)
    {
      string selectedStateId = string.Empty;
      string selectedState = string.Empty;
      string selectedRuleId = string.Empty;
      string formId = string.Empty;
      string formName = string.Empty;
      string selectedRule = string.Empty;

      XElement processValidation = new XElement("Process");

      XElement elementProcessValidation = new XElement("ProcessSettings");
      processValidation.Add(elementProcessValidation);

      if (!string.IsNullOrEmpty(MainApplication.MainApplicationControl.Process.SettingsData))
      {
        XElement processSettings = XElement.Parse("<Root>" + MainApplication.MainApplicationControl.Process.SettingsData + "</Root>");
        // Process settings are only collected when FormSettings exists; the Folio element is then
        // copied as is.
        if (processSettings.XPathSelectElement("FormSettings") != null)
        {
          XElement folioFields = processSettings.XPathSelectElement("Folio");
          if (folioFields != null)
          {
            elementProcessValidation.Add(folioFields);
          }

          // A top-level Form takes priority; otherwise FormSettings/Form must exist or Value
          // throws NullReferenceException.
          if (processSettings.XPathSelectElement("Form") != null)
          {
            formId = General.GetFormId(XElement.Parse(processSettings.XPathSelectElement("Form").Value));
            formName = General.GetFormName(XElement.Parse(processSettings.XPathSelectElement("Form").Value));
          }
          else
          {
            formId = General.GetFormId(XElement.Parse(processSettings.XPathSelectElement("FormSettings/Form").Value));
            formName = General.GetFormName(XElement.Parse(processSettings.XPathSelectElement("FormSettings/Form").Value));
          }

          if (processSettings.XPathSelectElement("FormSettings/State") != null)
          {
            // A state marked createNew keeps an empty id so the checker only receives its name; a
            // missing createNew attribute throws.
            if (!string.Equals(processSettings.XPathSelectElement("FormSettings/State").Attribute("createNew").Value, "true", StringComparison.OrdinalIgnoreCase))
            {
              selectedStateId = processSettings.XPathSelectElement("FormSettings/State").Attribute("id").Value;
            }
            selectedState = processSettings.XPathSelectElement("FormSettings/State/Name").Value;
          }

          if (processSettings.XPathSelectElement("RuleSettings/SelectedRule") != null)
          {
            selectedRuleId = processSettings.XPathSelectElement("RuleSettings/SelectedRule/Rule").Attribute("definitionGuid").Value;
            selectedRule = processSettings.XPathSelectElement("RuleSettings/SelectedRule/Rule").Element("Name").Value;
          }

          XElement FormElement = new XElement("Form");
          // The activity attribute holds the process settings label so checker replies for process
          // settings name it like an activity.
          FormElement.Add(new XAttribute("formId", formId), new XAttribute("activity", Resources.ProcessSettings), new XAttribute("categoryId", MainApplication.MainApplicationControl.Process.CategoryId));
          FormElement.Add(new XElement("FormName", formName));
          XElement stateElement = new XElement("State", selectedState);
          stateElement.Add(new XAttribute("id", selectedStateId));
          FormElement.Add(stateElement);
          
          XElement ruleElement = new XElement("FormRule", selectedRule);
          ruleElement.Add(new XAttribute("id", selectedRuleId));
          FormElement.Add(ruleElement);
          
          elementProcessValidation.Add(FormElement);

          if (processSettings.XPathSelectElement("DataBindingsSettings/DataFields") != null)
          {
            XElement dataFields = new XElement("DataFields");
            foreach (XElement dataField in processSettings.XPathSelectElement("DataBindingsSettings/DataFields").Elements())
            {
              dataFields.Add(dataField);
            }
            elementProcessValidation.Add(dataFields);
          }
        }
      }

      XElement elementUserTasks = new XElement("UserTasks");
      processValidation.Add(elementUserTasks);
      if (MainApplication.MainApplicationControl.Plugins.ContainsKey("FORMPLUGIN"))
      {
        foreach (SourceCode.WebDesigner.Designer.ObjectModel.Activity activity in MainApplication.MainApplicationControl.Process.Activities)
        {
          bool AllowFormPluginDataGeneration = false;
          // A custom client event counts as a forms event only when its EventWizard class,
          // upper-cased, equals the forms client event type.
          if (activity.CustomClient) //if this is a custom client event we need to check if its a forms event
          {
            var ev = System.Xml.Linq.XElement.Parse(activity.Plugin.ToString());
            if (ev != null && ev.Element("EventWizard") != null && ev.Element("EventWizard").Element("Class") != null &&
               ev.Element("EventWizard").Element("Class").Value.ToUpper().Equals(Resources.FormsPluginTypeForClientEvent))
            {
              AllowFormPluginDataGeneration = true;
            }
          }

          // && binds before ||, so a recognized custom forms event is included even with wizard
          // XML or empty FormPluginData; otherwise it needs no wizard XML, non-empty form data and
          // not a custom client.
          if (string.IsNullOrEmpty(activity.SilverlightWizardXml) && activity.FormPluginData != string.Empty && !activity.CustomClient || AllowFormPluginDataGeneration)
          {
            // Values are reset per activity so one activity's state or rule never leaks into the
            // next.
            selectedStateId = string.Empty;
            selectedState = string.Empty;
            selectedRuleId = string.Empty;
            formId = string.Empty;
            formName = string.Empty;
            selectedRule = string.Empty;

            XElement formData = XElement.Parse("<FormData>" + activity.FormPluginData + "</FormData>");
            if (formData.Element("FormSettings") != null)
            {
              formId = General.GetFormId(XElement.Parse(formData.XPathSelectElement("FormSettings/Form").Value));
              formName = General.GetFormName(XElement.Parse(formData.XPathSelectElement("FormSettings/Form").Value));

              if (formData.XPathSelectElement("FormSettings/State") != null)
              {
                if (!string.Equals(formData.XPathSelectElement("FormSettings/State").Attribute("createNew").Value, "true", StringComparison.OrdinalIgnoreCase))
                {
                  selectedStateId = formData.XPathSelectElement("FormSettings/State").Attribute("id").Value;
                }

                selectedState = formData.XPathSelectElement("FormSettings/State/Name").Value;
              }

              if (formData.XPathSelectElement("RuleSettings/SelectedRule") != null)
              {
                selectedRuleId = formData.XPathSelectElement("RuleSettings/SelectedRule/Rule").Attribute("definitionGuid").Value;
                selectedRule = formData.XPathSelectElement("RuleSettings/SelectedRule/Rule").Element("Name").Value;
              }

              XElement FormElement = new XElement("Form");
              FormElement.Add(new XAttribute("formId", formId), new XAttribute("activity", activity.DisplayName));
              FormElement.Add(new XElement("FormName", formName));
              XElement stateElement = new XElement("State", selectedState);
              stateElement.Add(new XAttribute("id", selectedStateId));
              FormElement.Add(stateElement);

              XElement ruleElement = new XElement("FormRule", selectedRule);
              ruleElement.Add(new XAttribute("id", selectedRuleId));
              FormElement.Add(ruleElement);

              // Add CallARule into Validation XML
              XElement xActionType = formData.XPathSelectElement("ActionSettings/ActionType");
              XElement xActionCommand = formData.XPathSelectElement("ActionSettings/ActionCommand");
              // A CallARule element is added only for a WorkflowView action with the CallARule
              // command; its Value/Rule must then hold an id and Name.
              if ( xActionType != null && xActionCommand != null && string.Equals(xActionType.Value, "WorkflowView", StringComparison.OrdinalIgnoreCase) && string.Equals(xActionCommand.Value, "CallARule", StringComparison.OrdinalIgnoreCase))
              {
                  string id = formData.XPathSelectElement("ActionSettings/Value/Rule").Attribute("id").Value;
                  string value = formData.XPathSelectElement("ActionSettings/Value/Rule/Name").Value;
                  XElement callArule = new XElement("CallARule", value);
                  callArule.Add(new XAttribute("id", id));

                  FormElement.Add(callArule);
              }

              //add form parameters
              XElement formParameters = formData.XPathSelectElement("ParametersSettings/Parameters");
              XElement listOfParameters = new XElement("FormParameters");
              if (formParameters != null)
              {
                foreach (XElement parameter in formParameters.Elements())
                {
                  // Only parameter names are sent; the FormParameters element is added even when
                  // empty.
                  listOfParameters.Add(new XElement("Parameter", parameter.Element("Name").Value));
                }
              }
              FormElement.Add(listOfParameters);

              XElement formDataBindings = formData.Element("DataBindingsSettings");
              if (formDataBindings != null)
              {
                FormElement.Add(formDataBindings);
              }

              // Activities whose action is ConfigureLater are left out of the check; activities
              // without an action type are included.
              if (xActionType == null || !string.Equals(xActionType.Value, "ConfigureLater", StringComparison.OrdinalIgnoreCase))
              {
                elementUserTasks.Add(FormElement);
              }
            }
          }
        }
      }
      return processValidation;
    }

    /// <summary>
    /// Gets a list of errors from the validation response from service object
    /// </summary>
    /// <param name="elValidationResults">XElement containing the results of the validation send to SO</param>
    /// <returns>List containing the validation errors</returns>
    public static List<string> GetValidationErrors(XElement elValidationResults)
    {
      List<string> validationErrors = new List<string>();
      foreach (XElement errors in elValidationResults.Elements())
      {
        // Every reply element must carry an activity attribute or Value throws
        // NullReferenceException.
        string Activity = errors.Attribute("activity").Value;
        if (errors.Attribute("category") != null)
        {
          validationErrors.Add(string.Format(Resources.DeployValidatorInvalidCategory, MainApplication.MainApplicationControl.Process.CategoryName, Activity));
        }

        if (errors.Attribute("form") != null)
        {
          validationErrors.Add(string.Format(Resources.DeployValidatorInvalidForm, errors.Attribute("form").Value, Activity));
        }

        if (errors.Attribute("invalidFolio") != null)
        {
          // Folio errors always name process settings, whatever activity the reply carries.
          validationErrors.Add(string.Format(Resources.DeployValidatorInvalidFolioFields, Resources.ProcessSettings));
        }

        if (errors.Attribute("invalidDataFields") != null)
        {
          string[] invalidDataFields = errors.Attribute("invalidDataFields").Value.Split(',');
          for (int i = 0; i < invalidDataFields.Count(); i++)
          {
            // Each entry is "a-b"; for data fields part 0 goes first, for bindings below the order
            // is swapped. An entry without '-' throws IndexOutOfRangeException, and a '-' inside a
            // name shifts the split.
            validationErrors.Add(string.Format(Resources.DeployValidatorInvalidDataFieldControlMapping, invalidDataFields[i].Split('-')[0].Trim(), invalidDataFields[i].Split('-')[1].Trim(), Activity));
          }
        }

        if (errors.Attribute("invalidBindings") != null)
        {
          string[] invalidSmoBindings = errors.Attribute("invalidBindings").Value.Split(',');
          for (int i = 0; i < invalidSmoBindings.Count(); i++)
          {
            validationErrors.Add(string.Format(Resources.DeployValidatorInvalidDataFieldControlMapping, invalidSmoBindings[i].Split('-')[1].Trim(), invalidSmoBindings[i].Split('-')[0].Trim(), Activity));
          }
        }

        if (errors.Attribute("formRule") != null)
        {
          validationErrors.Add(string.Format(Resources.DeployValidatorInvalidRule, errors.Attribute("formRule").Value, Activity));
        }

        // Deploy validation for CallARule
        if (errors.Attribute("callARule") != null)
        {
          validationErrors.Add(string.Format(Resources.DeployValidatorInvalidRuleCallARule, errors.Attribute("callARule").Value, Activity, Resources.ActionSettings, Resources.CallARule));
        }

        if (errors.Attribute("controlRule") != null)
        {
          validationErrors.Add(string.Format(Resources.DeployValidatorInvalidRuleCallARule, errors.Attribute("controlRule").Value, Activity, Resources.ActionSettings, Resources.ExistingListControl));
        }

        if (errors.Attribute("params") != null)
        {
          string[] Parameters = errors.Attribute("params").Value.Split(',');
          for (int i = 0; i < Parameters.Count(); i++)
          {
            validationErrors.Add(string.Format(Resources.DeployValidatorInvalidParameters, Parameters[i].Trim(), Activity));
          }
        }
      }
      return validationErrors;
    }

    /// <summary>
    /// Converts a service object/SmartObject/Underline data type into a .Net data type
    /// </summary>
    /// <param name="SOType">The service object/SmartObject/Underline data type</param>
    /// <returns>String value containg the .Net data type mapped from the original type</returns>
    public static string GetDotNetType(string SOType)
    {
      string dotNetType = "System.String";
      // Type names are matched in lower case; unknown types map to System.String.
      switch (SOType.ToLower())
      {
        case "boolean": dotNetType = "System.Boolean";
          break;
        case "date": dotNetType = "System.DateTime";
          break;
        case "decimal": dotNetType = "System.Decimal";
          break;
        case "double": dotNetType = "System.Double";
          break;
        case "integer": dotNetType = "System.Int32";
          break;
        case "long": dotNetType = "System.Int64";
          break;
        case "string": dotNetType = "System.String";
          break;
      }
      return dotNetType;
    }

    /// <summary>
    /// Returns the full path of an image representation of a given data type
    /// </summary>
    /// <param name="fieldDataType">the data type of the image to build</param>
    /// <returns>The full path to the type requested</returns>
    public static string GetTypedImage(string fieldDataType)
    {
      string image = "Forms/";

      switch (fieldDataType.ToLower())
      {
        case "number": image += "Number16.png";
          break;
        case "datetime": image += "DateTime16.png";
          break;
        case "file": image += "File16.png";
          break;
        case "guid": image += "Guid16.png";
          break;
        case "hyperlink": image += "Hyperlink16.png";
          break;
        case "image": image += "InsertImage16.png";
          break;
        case "memo": image += "Memo16.png";
          break;
        case "multivalue": image += "MultiValue16.png";
          break;
        case "yesno": image += "Boolean16.png";
          break;
        case "text": image += "Text16.png";
          break;
        // System.Int64 shares the AutoNumber icon, matching FriendlyDataType calling it
        // "Autonumber"; unknown types get the Text icon.
        case "autonumber":
          image += "AutoNumber16.png";
          break;
        case "auto-guid":
          image += "AutoGuid16.png";
          break;
        case "system.int64":
          image += "AutoNumber16.png";
          break;
        default: image += "Text16.png";
          break;
      }

      return image;
    }

    /// <summary>
    /// Returns a friendly type from .Net Type
    /// </summary>
    /// <param name="OriginalType">The .Net data type to convert</param>
    /// <returns>The String value containing the friendlier version of the data type</returns>
    public static string FriendlyDataType(string OriginalType)
    {
      string result = "String";
      switch (OriginalType.ToLower())
      {
        case "system.int64":
          result = "Autonumber";
          break;
        case "system.int32":
          result = "Integer";
          break;
        case "system.datetime":
          result = "Date";
          break;
        case "system.decimal":
          result = "Decimal";
          break;
        case "system.boolean":
          result = "Boolean";
          break;
      }
      return result;
    }

    /// <summary>
    /// Checks if the Smart Object Reference Field (Report or Process Reference) is still valid
    /// </summary>
    /// <param name="Expression">The Smart Object Reference Field to validate</param>
    /// <returns>true or false</returns>
    public static bool IsSmartObjectReferenceExpressionFieldValid(XElement Expression)
    {
      #region Check if the Process has the corresponding Reference Field
      string type = "SmartObjectItem";
      string methodName = "";
      string methodType = "";
      string viewName = "";
      string referenceFieldName = string.Empty;

      bool found = false;
      foreach (XElement element in Expression.Elements())
      {
        if (element.Name.ToString().ToLowerInvariant() == "expressionfield")
        {
          var template = element.Element("Template").Value;
          // Reference templates carry four '~' separators before the '|' list, so part 4 starts
          // with "ReferenceField" and '|' index 1 is the smart object name, 5 the method name and
          // 7 the method type, matching the order built by ReferenceField.
          var method = template.Split('~')[4].Split('|');
          viewName = method[1];
          methodName = method[5];
          methodType = method[7];
          // Part 2 of the '~' split is the field name written by ReferenceField; it is replaced
          // below when a primary reference field maps to the same smart object.
          referenceFieldName = template.Split('~')[2];
          found = true;
          break;
        }
      }

      if (found)
      {
        foreach (SourceCode.WebDesigner.Designer.ObjectModel.ReferenceField refField in MainApplication.MainApplicationControl.Process.ReferenceFields)
        {
          if (refField.Primary)
          {
            var element = XElement.Parse(refField.GetXml()).XPathSelectElement("settings/method/objectName");
            if (element != null && string.Equals(element.Value, viewName))
            {
              referenceFieldName = refField.Name;
              break;
            }
          }
        }

        // A match needs name, type "SmartObjectItem", method name and method type to agree, all
        // compared ignoring case in the current culture; an element without methodName or
        // methodType throws NullReferenceException.
        for (int i = 0; i < MainApplication.MainApplicationControl.Process.ReferenceFields.Count; i++)
        {
          SourceCode.WebDesigner.Designer.ObjectModel.ReferenceField currentRef = MainApplication.MainApplicationControl.Process.ReferenceFields[i];
          foreach (XElement element in currentRef.EnumSettings)
          {
            if (string.Compare(currentRef.Name, referenceFieldName, StringComparison.CurrentCultureIgnoreCase) == 0)
            {
              if (string.Compare(currentRef.Type, type, StringComparison.CurrentCultureIgnoreCase) == 0)
              {
                if (string.Compare(element.Element("methodName").Value, methodName, StringComparison.CurrentCultureIgnoreCase) == 0)
                {
                  if (string.Compare(element.Element("methodType").Value, methodType, StringComparison.CurrentCultureIgnoreCase) == 0)
                  {
                    return true;
                  }
                }
              }
            }
          }
        }
      }
      return false;
      #endregion
    }

  }
}
