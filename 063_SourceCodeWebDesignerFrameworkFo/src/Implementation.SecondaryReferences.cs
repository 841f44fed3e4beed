/*
 * Builds an XML form property that lists the SmartObjects read by a form's views, and adds two
 * helpers that read environment settings and one that returns a fixed search configuration.
 * GetSecondaryItemReferences walks the form's panels, areas and items to collect view guids. It
 * loads each view through a FormsClient and appends a SmartObject entry to one SecondaryItemRef
 * element for two kinds of source: SmartObject sources in unbound-method views, and attachment
 * datasources in item views. CreateSecondaryItemReferenceName reads that same growing element to
 * pick a reference name not yet used. The two environment helpers share no state; each opens, uses
 * and disposes its own settings manager.
 */
namespace SourceCode.WebDesigner.Framework.Forms
{
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Globalization;
  using System.Linq;
  using System.Text;
  using System.Text.RegularExpressions;
  using System.Xml.Linq;
  using Categories.Client;
  using EnvironmentSettings.Client;
  using SmartObjects.Client;    
    using SourceCode.Hosting.Client.BaseAPI;
    using SourceCode.HostClientAPI;
  using SourceCode.Forms.Authoring;
  using SourceCode.Forms.Client;
  using SourceCode.Forms.Management;
  using SourceCode.Forms.Utilities;
  using Workflow.Management;
  using Workflow.Design;

  /// <summary>
  /// This will contain the Framework Form Implementation.
  /// </summary>
  public partial class Implementation
  {
    /// <summary>
    /// Returns the SmartObject name, or a field-based name when a control bound to this SmartObject
    /// gives one not yet used. The out display name has "~" and "|" replaced by "_". Example:
    /// SmartObject "Customer" with display name "Cust~A" and a control on field "Account Id" gives
    /// "Customer_AccountIdField" and display name "Cust_A - Account Id".
    /// </summary>
    private string CreateSecondaryItemReferenceName(XElement secondaryItemRefs, SourceCode.Forms.Client.View view, SourceCode.SmartObjects.Client.SmartObject smartObject, out string displayName)
    {
      string smartObjectName = smartObject.Name;
      displayName = smartObject.Metadata.DisplayName.Replace("~", "_").Replace("|", "_");

      // If there is no secondaryRefs element, then this is the first smartobject being processed, so no conflicts exist, so return the smartObjectName
      if (secondaryItemRefs == null)
      {
        return smartObjectName;
      }

      // Matches controls that have a property key equal to "AssociationSO", ignoring case, whose
      // value is this SmartObject's guid string. Controls are tried in view order, and the first
      // one whose field-based name is free wins.
      foreach (SourceCode.Forms.Client.Control control in
                          from control in view.Controls
                          from property in control.Properties
                          where property.Equals("AssociationSO", StringComparison.OrdinalIgnoreCase)
                          where control.Properties[property].Equals(smartObject.Guid.ToString(), StringComparison.OrdinalIgnoreCase)
                          select control)
      {
        // Spaces are stripped from the field name here but kept in the display name. The check
        // below reads the ItemReferenceName children of every SmartObject element added so far,
        // including attachment entries.
        string newName = string.Format(CultureInfo.InvariantCulture, "{0}_{1}Field", smartObjectName, control.Field.Name.Replace(" ", string.Empty));

        // Use the field based name if it is not taken yet
        if (!secondaryItemRefs.Elements().Where(smartObjectElement => smartObjectElement.Name == "SmartObject").SelectMany(smartObjectElement => smartObjectElement.Elements()).Any(smartObjectNameElement => smartObjectNameElement.Name == "ItemReferenceName" && smartObjectNameElement.Value == newName))
        {
          // The display name only gets the field suffix when the field-based name is used; on
          // fallback it stays the bare SmartObject display name.
          displayName = string.Format(CultureInfo.InvariantCulture, "{0} - {1}", displayName, control.Field.Name);
          return newName;
        }
      }

      // If no unused field based name is found, return the smartobject name. 
      return smartObjectName;
    }

    /// <summary>
    /// Results reach the caller only through inputdataElement, which gets one Property element on
    /// every call, even when no SmartObject qualifies.
    /// </summary>
    private void GetSecondaryItemReferences(string fromName, FormsManager formsManager, SourceCode.Forms.Authoring.Form form, XElement inputdataElement, SourceCode.SmartObjects.Client.SmartObjectClientServer smartObjectManagementServer, XElement propertyElement)
    {
      // These element variables are reassigned for each qualifying source before they are read, so
      // no values carry over between loop iterations.
      XElement smartObjectElement;
      XElement itemReferenceNameElement;
      XElement displayNameElement;
      XElement smartObjectNameElement;
      XElement smartObjectDisplayName;
      XElement smartObjectIDElement;
      XElement smartObjectSourceIDElement;
      XElement methodElement;

      XElement viewNameElement;
      XElement viewDisplayNameElement;
      XElement viewIDElement;
      XElement viewTypeElement;
      XElement instanceIDElement;

      // Create the SecondaryItemRef element to hold this SO, method, and view XML to then be stored as a form property.
      XElement secondaryItemRefsElement = new XElement("SecondaryItemRef");
      
      // Create a list object to hold all of the view guids
      List<KeyValuePair<Guid, SourceCode.Forms.Management.ViewType>> viewGuids = new List<KeyValuePair<Guid, SourceCode.Forms.Management.ViewType>>();
      // Pairs each view guid with the guid of the area item that shows it. A view placed twice
      // yields two pairs, and the view is also processed twice in the loop below.
      List<KeyValuePair<Guid, Guid>> viewGuidPanelItemGuids = new List<KeyValuePair<Guid, Guid>>();

      //Go through the form and get all of the view guids
      foreach (Panel panel in form.Panels)
      {
        foreach (Area area in panel.Areas)
        {
          foreach (AreaItem view in area.Items)
          {
            // Area items with an empty view guid hold no view and are skipped.
            if (view.ViewGuid != Guid.Empty)
            {
              // The management ViewInfo gives the view type that picks the branch below; the full
              // view definition with sources and controls is loaded later through the FormsClient.
              ViewInfo viewInfo = formsManager.GetView(view.ViewGuid);
              viewGuids.Add(new KeyValuePair<Guid, SourceCode.Forms.Management.ViewType>(viewInfo.Guid, viewInfo.Type));
              viewGuidPanelItemGuids.Add(new KeyValuePair<Guid, Guid>(viewInfo.Guid, view.Guid));
            }
          }
        }
      }
      // The connection must be set before any GetView call; the client is disposed when the loop
      // over views ends.
      using (FormsClient formsClient = new FormsClient())
      {
        formsClient.Connection = this.HostServerConnection;

        //Go through the views of the form.
        foreach (KeyValuePair<Guid, SourceCode.Forms.Management.ViewType> viewItem in viewGuids)
        {
          // The client view's own Type (List, Item, ItemPart) drives method selection, separately
          // from the management type in viewItem.Value.
          SourceCode.Forms.Client.View view = formsClient.GetView(viewItem.Key);

          foreach (Source source in view.Sources)
          {
            //Look for unboundedMethods
            //If a view source context type is 1 then it is not a bound service so it is an SO
            if (viewItem.Value == SourceCode.Forms.Management.ViewType.UnboundedMethod && source.ContextType == ViewSourceContextType.SmartObject)
            {
              // SmartObjectSourceID takes the source's own guid, while source.SourceID is parsed
              // as the SmartObject guid for the lookup; ContextID becomes the InstanceID.
              string smartObjectSourceID = "";
              string instanceIDValue = "";

              // source.SourceID is the guid of the SO.
              smartObjectSourceID = source.Guid.ToString();

              // Search for the smartObject using the SO Guid
              SourceCode.SmartObjects.Client.SmartObject smartObject = smartObjectManagementServer.GetSmartObject(new Guid(source.SourceID));
              instanceIDValue = source.ContextID.ToString();

              // Get the service object name of the SO
              string serviceName = string.IsNullOrEmpty(smartObject.ServiceObjectName) ? string.Empty : smartObject.ServiceObjectName;
              // SmartObjects whose service object is "Management_List", compared ignoring case,
              // get no entry.
              if (smartObject != null && !serviceName.Equals("Management_List", StringComparison.OrdinalIgnoreCase))
              {
                XElement secondaryRefElement = new XElement("SmartObject");

                string smartObjectDisplayNameValue = string.Empty;
                // Because secondaryItemRefsElement already holds entries added earlier in this
                // call, a second use of the same SmartObject and field falls back to the plain
                // name. Example: "Customer_AccountField" on the first view, then "Customer" on the
                // second.
                itemReferenceNameElement = new XElement("ItemReferenceName", this.CreateSecondaryItemReferenceName(secondaryItemRefsElement, view, smartObject, out smartObjectDisplayNameValue));
                displayNameElement = new XElement("ItemReferenceDisplayName", smartObjectDisplayNameValue);

                smartObjectNameElement = new XElement("SmartObjectName", smartObject.Name);
                smartObjectDisplayName = new XElement("SmartObjectDisplayName", smartObject.Metadata.DisplayName.Replace("~", "_").Replace("|", "_"));

                smartObjectIDElement = new XElement("SmartObjectID", smartObject.Guid);
                smartObjectSourceIDElement = new XElement("SmartObjectSourceID", smartObjectSourceID);

                // Get Method, Method displayname and type for this SO from the view source. Two Options First Default Methods and then SmartObject Methods.
                methodElement = new XElement("Method");
                // Method search order: a default List method for List views, then a default Read
                // method for Item or ItemPart views. Next come the same two searches over
                // AllMethods. The first match stops the search.
                SourceCode.SmartObjects.Client.DefaultMethodCollection defaultMethods = smartObject.Default.DefaultMethods;
                bool methodSet = false;
                if (defaultMethods.Count > 0)
                {
                  foreach (SourceCode.SmartObjects.Client.DefaultMethod method in defaultMethods)
                  {
                    if (method.Type == DefaultsMethodType.List && view.Type == SourceCode.Forms.Client.ViewType.List)
                    {
                      methodElement.Add(new XElement("Name", method.Method.Name));
                      methodElement.Add(new XElement("DisplayName", method.Method.Metadata.DisplayName.Replace("~", "_").Replace("|", "_")));
                      methodElement.Add(new XElement("Type", method.Type));
                      methodSet = true;
                      break;
                    }
                  }
                  if (!methodSet)
                  {
                    foreach (SourceCode.SmartObjects.Client.DefaultMethod method in defaultMethods)
                    {
                      if (method.Type == DefaultsMethodType.Read)
                      {
                        if (view.Type == SourceCode.Forms.Client.ViewType.Item || view.Type == SourceCode.Forms.Client.ViewType.ItemPart)
                        {
                          methodElement.Add(new XElement("Name", method.Method.Name));
                          methodElement.Add(new XElement("DisplayName", method.Method.Metadata.DisplayName.Replace("~", "_").Replace("|", "_")));
                          methodElement.Add(new XElement("Type", method.Type));
                          methodSet = true;
                          break;
                        }
                      }
                    }
                  }
                }
                // Reached when there are no default methods or none matched the view type.
                if (!methodSet)
                {
                  List<SourceCode.SmartObjects.Client.SmartMethodBase> methods = smartObject.AllMethods;
                  if (methods.Count > 0)
                  {
                    foreach (SmartMethodBase method in methods)
                    {
                      if (method.Type == SourceCode.SmartObjects.Client.MethodType.list && view.Type == SourceCode.Forms.Client.ViewType.List)
                      {
                        methodElement.Add(new XElement("Name", method.Name));
                        methodElement.Add(new XElement("DisplayName", method.Metadata.DisplayName.Replace("~", "_").Replace("|", "_")));
                        methodElement.Add(new XElement("Type", method.Type));
                        methodSet = true;
                        break;
                      }
                    }
                    if (!methodSet)
                    {
                      foreach (SmartMethodBase method in methods)
                      {
                        if (method.Type == SourceCode.SmartObjects.Client.MethodType.read)
                        {
                          if (view.Type == SourceCode.Forms.Client.ViewType.Item || view.Type == SourceCode.Forms.Client.ViewType.ItemPart)
                          {
                            methodElement.Add(new XElement("Name", method.Name));
                            methodElement.Add(new XElement("DisplayName", method.Metadata.DisplayName.Replace("~", "_").Replace("|", "_")));
                            methodElement.Add(new XElement("Type", method.Type));
                            methodSet = true;
                            break;
                          }
                        }
                      }
                    }
                  }
                }
                // Display names of the view are stored with "~" and "|" replaced by "_", the same
                // as SmartObject and method names.
                viewNameElement = new XElement("ViewName", view.Name);
                viewDisplayNameElement = new XElement("ViewDisplayName", view.DisplayName.Replace("~", "_").Replace("|", "_"));
                viewIDElement = new XElement("ViewID", view.Guid);
                viewTypeElement = new XElement("ViewType", view.Type.ToString());
                // The InstanceID for this branch is the source's ContextID as a string.
                instanceIDElement = new XElement("InstanceID");
                instanceIDElement.SetValue(instanceIDValue);
                
                // Build the SmartObject
                secondaryRefElement.Add(itemReferenceNameElement);
                secondaryRefElement.Add(displayNameElement);
                secondaryRefElement.Add(smartObjectNameElement);
                secondaryRefElement.Add(smartObjectDisplayName);
                secondaryRefElement.Add(smartObjectIDElement);
                secondaryRefElement.Add(smartObjectSourceIDElement);
                secondaryRefElement.Add(viewNameElement);
                secondaryRefElement.Add(viewDisplayNameElement);
                secondaryRefElement.Add(viewTypeElement);
                secondaryRefElement.Add(viewIDElement);
                secondaryRefElement.Add(instanceIDElement);

                // If a method was found, add it to the SecondaryRef Element
                if (methodSet)
                {
                  // When no method matched, the built SmartObject element is dropped, so views of
                  // other types, such as Edit or Capture, give no entry here.
                  secondaryRefElement.Add(methodElement);
                  secondaryItemRefsElement.Add(secondaryRefElement);
                }
              }
            }

            // This test is a separate if, not an else, so each source is checked against both
            // branches. It only accepts Item views whose name ends with the attachments view
            // postfix, ignoring case, and whose source is a datasource.
            if (viewItem.Value == SourceCode.Forms.Management.ViewType.Item && view.Name.EndsWith(Resources.AttachmentsViewPostFix, StringComparison.InvariantCultureIgnoreCase) && source.ContextType == ViewSourceContextType.Datasource)
            {
              string smartObjectSourceID = "";
              string instanceIDValue = "";
              string panelItemGuid = "";

              // source.SourceID is the guid of the SO.
              smartObjectSourceID = source.Guid.ToString();

              // Search for the smartObject using the SO Guid
              SourceCode.SmartObjects.Client.SmartObject smartObject = smartObjectManagementServer.GetSmartObject(new Guid(source.SourceID));
              // The SmartObject name must also end with the attachments postfix before an entry is
              // made.
              if (smartObject.Name.EndsWith(Resources.AttachmentsPostFix, StringComparison.InvariantCultureIgnoreCase))
              {
                // Uses the area item guid of the first placement of this view as the InstanceID. A
                // pair always exists because both lists are filled together for each view.
                panelItemGuid = viewGuidPanelItemGuids.Where(x => x.Key == viewItem.Key).FirstOrDefault().Value.ToString();

                if (smartObject != null)
                {
                  XElement secondaryRefElement = new XElement("SmartObject");
                  // Attachment entries use the plain SmartObject name as the reference name, with
                  // no uniqueness check.
                  itemReferenceNameElement = new XElement("ItemReferenceName", smartObject.Name);
                  displayNameElement = new XElement("ItemReferenceDisplayName", smartObject.Metadata.DisplayName.Replace("~", "_").Replace("|", "_"));

                  smartObjectNameElement = new XElement("SmartObjectName", smartObject.Name);
                  smartObjectDisplayName = new XElement("SmartObjectDisplayName", smartObject.Metadata.DisplayName.Replace("~", "_").Replace("|", "_"));

                  smartObjectIDElement = new XElement("SmartObjectID", smartObject.Guid);
                  smartObjectSourceIDElement = new XElement("SmartObjectSourceID", smartObjectSourceID);

                  // Use the GetAttachments list method for this SO.
                  methodElement = new XElement("Method");
                  // The method is fixed to a list method named GetAttachments, whatever methods
                  // the SmartObject defines.
                  methodElement.Add(new XElement("Name", "GetAttachments"));
                  methodElement.Add(new XElement("DisplayName", Resources.GetAttachments));
                  methodElement.Add(new XElement("Type", "list"));

                  viewNameElement = new XElement("ViewName", view.Name);
                  viewDisplayNameElement = new XElement("ViewDisplayName", view.DisplayName.Replace("~", "_").Replace("|", "_"));
                  viewIDElement = new XElement("ViewID", view.Guid);
                  viewTypeElement = new XElement("ViewType", view.Type.ToString());
                  instanceIDElement = new XElement("InstanceID");
                  instanceIDElement.SetValue(panelItemGuid);

                  // Build the SmartObject
                  secondaryRefElement.Add(smartObjectNameElement);
                  secondaryRefElement.Add(itemReferenceNameElement);
                  secondaryRefElement.Add(displayNameElement);
                  secondaryRefElement.Add(smartObjectDisplayName);
                  secondaryRefElement.Add(smartObjectIDElement);
                  secondaryRefElement.Add(smartObjectSourceIDElement);
                  secondaryRefElement.Add(viewNameElement);
                  secondaryRefElement.Add(viewDisplayNameElement);
                  secondaryRefElement.Add(viewTypeElement);
                  secondaryRefElement.Add(viewIDElement);
                  secondaryRefElement.Add(instanceIDElement);
                  secondaryRefElement.Add(methodElement);
                  secondaryItemRefsElement.Add(secondaryRefElement);                 

                }
              }


            }
          }
        }
      }
      // Assigning a new element to the parameter does not change the caller's reference; the
      // caller sees the result through inputdataElement. The shape is Property, then Name
      // "SecondarySmartObjects", then Value holding SecondaryItemRef with one SmartObject child
      // per entry.
      propertyElement = new XElement("Property");
      XElement propertyNameElement = new XElement("Name", "SecondarySmartObjects");
      XElement propertyValueElement = new XElement("Value", secondaryItemRefsElement);
      propertyElement.Add(propertyNameElement);
      propertyElement.Add(propertyValueElement);

      //add the property element to the inputdataElement
      inputdataElement.Add(propertyElement);

      viewGuids = null;
      viewGuidPanelItemGuids = null;
    }

    /// <summary>
    /// Gets the default environment, if any.
    /// </summary>
    /// <returns>String Environment Name</returns>
    private string GetDefaultEnvironment(string connectionString)
    {
      // Declared outside the try so the finally block can dispose it after any failure once it is
      // created.
      EnvironmentSettingsManager server = null;
      string DefaultEnvironment = string.Empty;

      try
      {
        // Connect, initialize and refresh run in this order before the templates are read.
        server = new EnvironmentSettingsManager(true, false);
        server.ConnectToServer(connectionString);
        server.InitializeSettingsManager(true);
        server.Refresh();

        // Get the default environment name
        if (server.EnvironmentTemplates.DefaultTemplate != null)
          DefaultEnvironment = server.EnvironmentTemplates.DefaultTemplate.Environments.DefaultEnvironment.EnvironmentName;
      }
      catch (Exception ex)
      {
        // Any failure is rethrown as a plain Exception that carries only the original message,
        // behind a bracketed tag.
        throw new Exception("[GetSiteURLEnvironmentFieldValue]:" + ex.Message.ToString());
      }
      finally
      {
        // Runs on success and after the rethrow, so the manager is disposed on every path once it
        // is created.
        if (server != null)
          server.Dispose();
        server = null;
      }

      return DefaultEnvironment;
    }

    /// <summary>
    /// Gets the value of the Site URL field from various Environments
    /// </summary>
    /// <param name="SmartObjectServer">The connection string of the server.</param>
    /// <param name="FieldName">The name of the environment field.</param>
    /// <param name="Environment">The name of the environment.</param>
    /// <returns>The node value</returns>
    private string GetSiteURLEnvironmentFieldValue(string SmartObjectServer, string FieldName, string Environment)
    {
      string FieldValue = "";
      EnvironmentSettingsManager server = null;

      try
      {
        server = new EnvironmentSettingsManager(true, false);
        server.ConnectToServer(SmartObjectServer);
        server.InitializeSettingsManager(true);
        server.Refresh();

        // Get the Site URL field
        if (server.EnvironmentTemplates.DefaultTemplate != null)
        {
          // Both Contains checks guard the indexer and GetItemByName calls that follow.
          if (server.EnvironmentTemplates.DefaultTemplate.Environments.Contains(Environment))
          {
            if (server.EnvironmentTemplates.DefaultTemplate.Environments[Environment].EnvironmentFields.Contains(FieldName))
            {
              // Returning from inside the try still runs the finally block, so the manager is
              // disposed here too.
              return server.EnvironmentTemplates.DefaultTemplate.Environments[Environment].EnvironmentFields.GetItemByName(FieldName).Value;
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Errors are rethrown with only the original message, behind a bracketed tag.
        throw new Exception("[GetSiteURLEnvironmentFieldValue]:" + ex.Message.ToString());
      }
      finally
      {
        if (server != null)
          server.Dispose();
        server = null;
      }

      return FieldValue;
    }

        /// <summary>
        /// Returns a fixed SearchData XML string whose UserSearch property lists three destination
        /// types: User, Group and Role. Each has its label text taken from Resources. Every
        /// fragment is written with AppendLine, so the result has line breaks between fragments.
        /// </summary>
        public string CollectSearchData(string ConfigData)
        {
            StringBuilder sb = new StringBuilder();

            // Configure and build destination user or group search context
            sb.AppendLine("<SearchData>");
            sb.AppendLine("<Property><Name>UserSearch</Name><Value><DestTypes>");
            sb.AppendLine("<DestType Label=\"K2\" Type=\"User\" ExtraData=\"\">" + Resources.DestSearchPeople + "</DestType>");
            sb.AppendLine("<DestType Label=\"K2\" Type=\"Group\" ExtraData=\"\">" + Resources.DestSearchGroups + "</DestType>");
            sb.AppendLine("<DestType Label=\"K2\" Type=\"Role\" ExtraData=\"\">" + Resources.DestSearchRoles + "</DestType>");
            sb.AppendLine("</DestTypes></Value></Property></SearchData>");

            return sb.ToString();
        }
  }
}
