/*
 * Exposes SharePoint workflow settings as typed items in a model, both reading them from the
 * server and deploying edited ones back. FindTypeReferences and GetComplexType split the requested
 * TypeRef with Helper.ExtractObjects into a dictionary (RootNamespace, TargetName, ListTitle,
 * SiteURL, ServerURL), query SPDataService, and convert the results with ToTypeRef or
 * ToComplexType. Deploy goes the other way: ToObject rebuilds a setting from the complex type and
 * resolves its list setting through ListSettingsRuntimeService.ToObject. Alter then rewrites the
 * folio and workflow name to follow renames made elsewhere in the same model, the setting is
 * saved, and the returned id is written back into the model. All server access goes through the
 * shared SPDataService field, which is filled either by composition import or by the full
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Text.RegularExpressions;
using SourceCode.ComponentModel.Design;
using SourceCode.Runtime.Services.Extensibility;
using System.ComponentModel.Composition;
using SourceCode.Runtime.Services.SharePoint.Interfaces;
using System.Globalization;
using System.Xml.Linq;
using System.Net;
using SourceCode.Runtime.Services.SharePoint.Objects;
using System.Text;

namespace SourceCode.Runtime.Services.SharePoint
{
  /// <summary>
  /// Registers the service for the WorkflowSetting type in urn:SourceCode/SharePoint, as both
  /// definition and type reference, and for items under the urn:SourceCode/SharePoint/Items
  /// namespace.
  /// </summary>
  [RuntimeServiceExport]
  [HandlesTypeAttribute("WorkflowSetting", "urn:SourceCode/SharePoint", HandlesTypeFlags.Definition | HandlesTypeFlags.DefinitionTypeRef)]
  [HandlesTypeAttribute("urn:SourceCode/SharePoint/Items")]
  public class WorkflowSettingsRuntimeService : SharePointRuntimeService
  {
    /// <summary>
    /// Every read and write in this class goes through this field, so it must be set before any
    /// member is called; the import fills it when the parameterless constructor is used.
    /// </summary>
    [Import(typeof(SourceCode.Runtime.Services.SharePoint.Interfaces.ISPDataService))]
    internal ISPDataService SPDataService;

    /// <summary>
    /// Used by composition, which then supplies SPDataService through the Import attribute.
    /// </summary>
    public WorkflowSettingsRuntimeService()
    {
    }

    /// <summary>
    /// The base constructor runs before these checks, so it receives the arguments even when one is
    /// null. Nulls raise ArgumentException with the parameter name as the message, and sessionName
    /// is not checked.
    /// </summary>
    public WorkflowSettingsRuntimeService(ISPDataService spDataService, IQueryContext queryContext, SourceCode.Logging.ILogger logger, string sessionName)
        : base(spDataService, queryContext, logger, sessionName)
    {
      if (spDataService == null)
        throw new ArgumentException("spDataService");
      if (queryContext == null)
        throw new ArgumentException("queryContext");
      if (logger == null)
        throw new ArgumentException("logger");

      // The base class also receives spDataService, but this class's methods read only this field.
      this.SPDataService = spDataService;
    }

    /// <summary>
    /// Returns one reference per workflow setting on a list, but only when the requested reference
    /// points into the Items namespace. Inside the wildcard context, the names below are treated as
    /// wildcard patterns.
    /// </summary>
    public override IEnumerable<TypedItemRefBase> FindTypeReferences(QueryItemOptions options)
    {
      TypeRef wfRef = (TypeRef)options.Item;
      using (Wildcard.OpenContext(WildcardOptions.Everything))
      {
        TypeRef containerWFRef = null;
        var dict = Helper.ExtractObjects(wfRef, out containerWFRef);

        var rootNS = dict["RootNamespace"];
        var nsMatch = true;
        var sameName = true;
        // With no container reference, both checks stay true and only the root namespace decides
        // the match.
        if (containerWFRef != null)
        {
          // The pattern is the container's name and the tested text is the fixed type name, so a
          // container named "*" or "Workflow*" matches here.
          sameName = Wildcard.Create(containerWFRef.Name).IsMatch("WorkflowSetting");
          nsMatch = Wildcard.Create(containerWFRef.Namespace).IsMatch("urn:SourceCode/SharePoint");
        }

        if (Wildcard.Create(rootNS).IsMatch("urn:SourceCode/SharePoint/Items") && sameName && nsMatch)
        {
          var targetListName = dict["TargetName"];
          var listTitle = dict["ListTitle"];
          var siteUrl = dict["SiteURL"];
          var server = dict["ServerURL"];
          // List title, site and server must all be non-empty, while the target name is passed
          // through unchecked.
          if (!string.IsNullOrEmpty(listTitle) && !string.IsNullOrEmpty(siteUrl) && !string.IsNullOrEmpty(server))
          {
            var wfSettings = this.SPDataService.GetWorkflowSettings(targetListName, listTitle, server, siteUrl);
            var list = new List<TypeRef>();
            foreach(var wf in wfSettings)
            {
              // The result of WorkflowExistsOnServer for each setting's name becomes that
              // reference's Required flag.
              var exist = WorkflowExistsOnServer(wf.Name);
              list.Add(this.ToTypeRef(wf, options, exist));
            }

            return list;
          }
        }
      }

      // Any mismatch or missing field gives an empty list rather than null.
      return new List<TypeRef>();
    }

    /// <summary>
    /// Builds a reference with the setting's name, the namespace from GetParentNamespace and the
    /// workflow-setting base type, so it lines up with the complex type ToComplexType builds for
    /// the same setting.
    /// </summary>
    public TypeRef ToTypeRef(ISPWorkflowSetting workflowSetting, QueryItemOptions options, bool required)
    {
      var parentNS = GetParentNamespace(workflowSetting);
      var typeRef = new TypeRef(workflowSetting.Name, parentNS.ToString(), Helper.BaseTypes.WorkflowSettingItemTypeBase);
      typeRef.Required = required;
      return typeRef;
    }

    /// <summary>
    /// Resolves one workflow setting by name. Unlike FindTypeReferences, it compares the root
    /// namespace exactly (ignoring case) and checks the container by inheritance instead of by
    /// wildcard.
    /// </summary>
    public override GetItemResult GetComplexType(GetItemOptions options)
    {
      TypeRef wfRef = (TypeRef)options.Item;
      TypeRef containerWFRef = null;
      var dict = Helper.ExtractObjects(wfRef, out containerWFRef);

      var rootNS = dict["RootNamespace"];

      var matchName = true;
      if (containerWFRef != null)
      {
        matchName = containerWFRef.IsInheritedFrom("WorkflowSetting", "urn:SourceCode/SharePoint");
      }

      if (rootNS.Equals("urn:SourceCode/SharePoint/Items", StringComparison.OrdinalIgnoreCase) && (containerWFRef == null || matchName))
      {
        var partName = dict["TargetName"];
        var listTitle = dict["ListTitle"];
        var siteUrl = dict["SiteURL"];
        var server = dict["ServerURL"];
        // Only the target name is required here; list title, server and site are passed even when
        // empty.
        if (!string.IsNullOrEmpty(partName))
        {
          var workflowSetting = this.SPDataService.GetWorkflowSetting(partName, listTitle, server, siteUrl);
          if (workflowSetting != null)
            return new GetItemResult(ToComplexType(workflowSetting, options));
        }
      }
      // An empty result means the reference did not match or the data service found no setting.
      return new GetItemResult();
    }

    /// <summary>
    /// The Properties option adds the value members, and the AllReferences option adds links to the
    /// list setting, to every event setting of the workflow and to each dependent process. The
    /// display name and read-only flag are set regardless of the options.
    /// </summary>
    public ComplexType ToComplexType(ISPWorkflowSetting workflowSetting, GetItemOptions options)
    {
      var parentNS = GetParentNamespace(workflowSetting);
      var complexType = new ComplexType(workflowSetting.Name, parentNS.ToString(), Helper.BaseTypes.WorkflowSettingItemTypeBase);

      if (options.Contains(GetOptionFlags.Properties))
      {
        var propNS = Helper.GetPropertyNamespace(options);
        AddProperties(complexType, workflowSetting, propNS);
      }

      if (options.Contains(GetOptionFlags.AllReferences))
      {
        var server = workflowSetting.List.Site.Server.URL;
        var site = workflowSetting.List.Site.RelativeURL;
        var list = workflowSetting.List.Title;
        var workflow = workflowSetting.WorkflowName;

        // Nests the server URL, then the site's relative URL, then the list title under the Items
        // root, giving the namespace in which the single ListSetting item of this list lives.
        var lsNamespace = new FormalNamespace(new FormalNamespace(new FormalNamespace("urn:SourceCode/SharePoint/Items", server).ToString(), site).ToString(), list);
        var lsref = new TypeRef("ListSetting", lsNamespace.ToString(), Helper.BaseTypes.ListSettingItemTypeBase);
        complexType.References.Add(lsref);

        // Event settings returned for this workflow, with "*" as the last argument, are referenced
        // under the namespace WorkflowEventSettingsRuntimeService builds from the same four
        // values.
        var wfEventSettings = this.SPDataService.GetWorkflowEventSettings(server, site, list, workflow, "*");
        var eventSetNamespace = WorkflowEventSettingsRuntimeService.GetParentNamespace(server, site, list, workflow);
        foreach (var wfeSet in wfEventSettings)
        {
          var wfeSetref = new TypeRef(wfeSet.Name, eventSetNamespace.ToString(), Helper.BaseTypes.WorkflowEventSettingItemTypeBase);
          complexType.References.Add(wfeSetref);
        }

        // A direct cast, so the injected data service must also implement ISPDBDataService;
        // otherwise this throws InvalidCastException.
        var ssDBService = (ISPDBDataService)this.SPDataService;
        var dependencies = ssDBService.FindWorkflowSettingReferences(workflowSetting.ListSettingId, workflowSetting.Id, lsNamespace);
        foreach (var dep in dependencies)
        {
          // Each dependency becomes a reference named after it in urn:SourceCode/Workflows, typed
          // as a Process from urn:SourceCode/Workflow.
          var processTypeRef = new TypeRef("Process", "urn:SourceCode/Workflow");
          var depRef = new TypeRef(dep.Name, "urn:SourceCode/Workflows", processTypeRef);
          complexType.References.Add(depRef);
        }
      }

      // For a workflow named Approval the display name is "WFSetting for Approval".
      complexType.DisplayName = string.Format(CultureInfo.InvariantCulture, "{0} for {1}", "WFSetting", workflowSetting.WorkflowName);
      complexType.Flags |= ComplexTypeFlags.IsReadOnly;

      return complexType;
    }

    /// <summary>
    /// Id, ListSettingId and ListID are added as read-only keys; the other members are editable.
    /// ToObject reads them back by these same names.
    /// </summary>
    private void AddProperties(ComplexType workflowSettingComplexType, ISPWorkflowSetting workflowSetting, FormalNamespace propertyNamespace)
    {
      //Attributes
      var id = new Property("Id", propertyNamespace.ToString(), new TypeRef(DataType.Number), AssignableModifiers.Key | AssignableModifiers.ReadOnly, new ValueRef(workflowSetting.Id), true);
      workflowSettingComplexType.Members.Add(id);

      var settingId = new Property("ListSettingId", propertyNamespace.ToString(), new TypeRef(DataType.Number), AssignableModifiers.Key | AssignableModifiers.ReadOnly, new ValueRef(workflowSetting.ListSettingId), true);
      workflowSettingComplexType.Members.Add(settingId);

      var wfname = new Property("WorkflowName", propertyNamespace.ToString(), new TypeRef(DataType.Text), (AssignableModifiers.Editable | AssignableModifiers.Active), new ValueRef(workflowSetting.WorkflowName), false);
      workflowSettingComplexType.Members.Add(wfname);

      var status = new Property("Status", propertyNamespace.ToString(), new TypeRef(DataType.Memo), (AssignableModifiers.Editable | AssignableModifiers.Active), new ValueRef(workflowSetting.Status), false);
      workflowSettingComplexType.Members.Add(status);

      var startType = new Property("StartType", propertyNamespace.ToString(), new TypeRef(DataType.Memo), (AssignableModifiers.Editable | AssignableModifiers.Active), new ValueRef(workflowSetting.StartType), false);
      workflowSettingComplexType.Members.Add(startType);

      var url = new Property("SiteURL", propertyNamespace.ToString(), new TypeRef(DataType.Text), (AssignableModifiers.Editable | AssignableModifiers.Active), new ValueRef(workflowSetting.SiteURL), false);
      workflowSettingComplexType.Members.Add(url);

      var listId = new Property("ListID", propertyNamespace.ToString(), new TypeRef(DataType.Number), AssignableModifiers.Key | AssignableModifiers.ReadOnly, new ValueRef(workflowSetting.ListID), true);
      workflowSettingComplexType.Members.Add(listId);

      var smo = new Property("SmartObjectName", propertyNamespace.ToString(), new TypeRef(DataType.Text), (AssignableModifiers.Editable | AssignableModifiers.Active), new ValueRef(workflowSetting.SmartObjectName), false);
      workflowSettingComplexType.Members.Add(smo);

      var docLibrary = new Property("IsDocumentLibrary", propertyNamespace.ToString(), new TypeRef(DataType.Boolean), (AssignableModifiers.Editable | AssignableModifiers.Active), new ValueRef(workflowSetting.IsDocumentLibrary), false);
      workflowSettingComplexType.Members.Add(docLibrary);

      var editForm = new Property("EditFormURL", propertyNamespace.ToString(), new TypeRef(DataType.Text), (AssignableModifiers.Editable | AssignableModifiers.Active), new ValueRef(workflowSetting.EditFormURL), false);
      workflowSettingComplexType.Members.Add(editForm);

      // A missing folio is stored as empty text; ToObject turns empty text back into a null folio,
      // so the absence survives the round trip.
      var valueRef = string.Empty;
      if(workflowSetting.Folio != null)
      {
        valueRef = workflowSetting.Folio.ToString();
      }
      var folio = new Property("Folio", propertyNamespace.ToString(), new TypeRef(DataType.Text), (AssignableModifiers.Editable | AssignableModifiers.Active), new ValueRef(DataType.Text, valueRef), false);
      workflowSettingComplexType.Members.Add(folio);
    }

    /// <summary>
    /// Clears the data service cache before anything is read. Failures are reported through
    /// context.Result rather than thrown, except for SmartObject errors that the helper cannot turn
    /// into a message.
    /// </summary>
    public override void Deploy(IDeploymentContext context)
    {
      this.SPDataService.ClearCache();
      try
      {
        var complexType = (ComplexType)context.Item;
        //Send the current deployed state to be used for the deployment.
        var wfSetting = ToObject(complexType, QueryContext, context.Result);
        if (wfSetting != null)
        {
          // Alter must run before the save so that the renamed folio and workflow name are what
          // gets stored.
          this.Alter(context, wfSetting, complexType);
          // The returned id is parsed as a Guid below; a value in another format throws
          // FormatException, which the general catch turns into a failed result.
          var id = this.SPDataService.AddUpateWorkflowSetting(wfSetting);
          //we need to assign the id for updatewsf calls and for tracking object deps
          var idProp = complexType.Members.FirstOrDefault(x => x.Name.Equals("Id"));
          if (idProp != null)
          {
            using (var changeset = context.Model.CreateChangeset(string.Concat("UpdateWorkflowSetting: ", complexType.Id)))
            {

              (idProp as Property).Value = new ValueRef(new Guid(id));
              changeset.Commit();
            }
          }
          context.Result = new DeploymentResult(DeploymentResultStatus.Success);
        }
        else
        {
          context.Result = new DeploymentResult(DeploymentResultStatus.Fail)
          {
            Message = string.Format(Resources.exception_cannot_get_deployment_item, complexType.Name)
          };
        }
      }
      catch (SourceCode.SmartObjects.Client.SmartObjectException soEx)
      {
        // When the helper yields a message, the error is logged and reported as a failure;
        // otherwise the exception is rethrown with its stack intact.
        var message = Helper.HandleSmartObjectException(soEx);
        if (!string.IsNullOrEmpty(message))
        {
          _logger.LogErrorMessage("SourceCode.Runtime.Services.SharePoint.dll", message);
          context.Result = new DeploymentResult(DeploymentResultStatus.Fail, message, soEx);
        }
        else
          throw;
      }
      catch (Exception ex)
      {
        // Any other exception becomes a failed result carrying its message and is not propagated.
        context.Result = new DeploymentResult(DeploymentResultStatus.Fail, ex.Message, ex);
      }
    }

    //do any other checks on the workflowsettings before pushing
    private void Alter(IDeploymentContext context, ISPWorkflowSetting workflowSetting, ComplexType workflowSettingCT)
    {
      // Order matters: the folio and name are rewritten first, then the site URL and list id are
      // overwritten from the resolved list, replacing the values read from the complex type.
      AlterFolio(context, workflowSetting, workflowSettingCT);
      AlterWorkflowName(context, workflowSetting, workflowSettingCT);
      workflowSetting.SiteURL = workflowSetting.List.Site.URL;
      workflowSetting.ListID = workflowSetting.List.Id;
    }

    /// <summary>
    /// Rewrites a non-null folio so it follows renames made in the same deployment model. It
    /// gathers three names: the list setting's SmartObject name, the previous name of the list if
    /// it was renamed, and the new name of the SmartObject renamed away from that SmartObject name.
    /// </summary>
    private void AlterFolio(IDeploymentContext context, ISPWorkflowSetting workflowSetting, ComplexType workflowSettingCT)
    {
      //check if the folio is there and update
      if (workflowSetting.Folio != null)
      {
        //get the list that this wf is tied to
        var listTitle = workflowSetting.List.ListName;
        var oldLSRefName = string.Empty;
        var smoName = string.Empty;
        var newLSRefName = string.Empty;

        // Takes the first reference whose base type inherits from the list-setting item type;
        // without one, only the final block below can run, and it needs names this branch
        // supplies.
        var lsref = workflowSettingCT.References.OfType<TypeRef>().Where(x => x.BaseType.IsInheritedFrom(Helper.BaseTypes.ListSettingItemTypeBase.Name, Helper.BaseTypes.ListSettingItemTypeBase.Namespace)).FirstOrDefault();
        if (lsref != null)
        {
          //get the list setting complex item for the list
          var listSetting = (ComplexType)context.Model.GetItem(GetItemOptions.Create(lsref)).Result;
          if (listSetting != null)
          {
            smoName = listSetting.GetMember<Property>("SmartObjectName").GetValue();
            var listRef = listSetting.References.OfType<TypeRef>().Where(x => x.BaseType.IsInheritedFrom(Helper.BaseTypes.ListItemTypeBase.Name, Helper.BaseTypes.ListItemTypeBase.Namespace)).FirstOrDefault();
            if (listRef != null)
            {
              // Only the first change to the list's Name property is used; its old value is the
              // list's previous name.
              var nameChange = listRef.GetChanges().OfType<PropertyChangeInstruction>().Where(x => x.Property.Name.Equals("Name")).FirstOrDefault();
              if (nameChange != null)
                oldLSRefName = nameChange.OldValue.ToString();
            }

            //get the new list setting title to push to slookup
            var complexTypes = context.Model.Members.OfType<ComplexType>().Where(x => x.BaseType.IsInheritedFrom("SmartObject", "urn:SourceCode/SmartObjects"));
            // Stops at the first SmartObject whose old name equals the list setting's SmartObject
            // name, ignoring case, and keeps its new name.
            foreach (var complex in complexTypes)
            {
              var nameChange = complex.GetChanges().OfType<PropertyChangeInstruction>().Where(x => x.Property.Name.Equals("Name")).FirstOrDefault();
              if (nameChange != null && smoName.Equals(nameChange.OldValue.ToString(), StringComparison.OrdinalIgnoreCase))
              {
                newLSRefName = nameChange.NewValue.ToString();
                break;
              }
            }

            //Need to check if the LS has changed.  if it has update all the formelement samrtlookups
            if (workflowSetting.Folio.Element("p") != null)
            {
              var folio = workflowSetting.Folio.ToString();
              var serviceObjs = context.Model.Members.OfType<ComplexType>().Where(x => x.BaseType.IsInheritedFrom("ServiceObject", "urn:SourceCode/SmartObjects"));
              foreach (var so in serviceObjs)
              {
                // Parses the folio after four rounds of HTML decoding. This is redone for each
                // service object from workflowSetting.Folio, which is not updated until after the
                // loop, so edits build up only in the folio string.
                var soXml = XElement.Parse(WebUtility.HtmlDecode(WebUtility.HtmlDecode(WebUtility.HtmlDecode(WebUtility.HtmlDecode(workflowSetting.Folio.ToString())))));
                using (var changeVisitor = new ChangesVisitor())
                {
                  changeVisitor.Begin(so);
                  // Prop elements whose text is "Title" are skipped. For every other Prop, the
                  // code looks for a Value property change on this service object whose old value
                  // equals the Prop text.
                  foreach (var prop in soXml.Descendants("Prop").Where(x => x.Value != "Title"))
                  {
                    var valueRefToFind = new ValueRef(prop.Value);
                    var valueChange = changeVisitor.Changes.OfType<PropertyChangeInstruction>().Where(x => x.Property.Name.Equals("Value") && x.OldValue.IsEqual(valueRefToFind)).FirstOrDefault();
                    if (valueChange != null)
                    {
                      // Both forms are HTML-encoded four times to match how they appear in the
                      // folio string. The replacement is textual, so every occurrence is swapped;
                      // for example, a Prop whose value changed from A to B has its encoded A form
                      // replaced by its encoded B form.
                      var oldPropValue = WebUtility.HtmlEncode(WebUtility.HtmlEncode(WebUtility.HtmlEncode(WebUtility.HtmlEncode(prop.ToString()))));
                      prop.Value = ((ValueRef)valueChange.NewValue).Value.ToString();
                      var newPropValue = WebUtility.HtmlEncode(WebUtility.HtmlEncode(WebUtility.HtmlEncode(WebUtility.HtmlEncode(prop.ToString()))));
                      folio = folio.Replace(oldPropValue, newPropValue);
                    }
                  }
                }
              }
              // The rewritten string must still be well-formed XML or this parse throws.
              workflowSetting.Folio = XElement.Parse(folio);
            }
          }
        }

        // Runs only when all four names are known, that is, when both the list and its SmartObject
        // were renamed in this model and the list has a name.
        if (!string.IsNullOrEmpty(newLSRefName) && !string.IsNullOrEmpty(smoName) && !string.IsNullOrEmpty(oldLSRefName) && !string.IsNullOrEmpty(listTitle))
        {
          //Single smart lookup
          if (workflowSetting.Folio.Element("ExpressionField") != null)
          {
            //if this is a single smart lookup
            workflowSetting.Folio.Element("Default").SetValue(listTitle);
            workflowSetting.Folio.Element("ExpressionField").Element("Text").SetValue(listTitle);
            workflowSetting.Folio.Element("ExpressionField").Element("DesigntimeValue").SetValue(listTitle);

            // The template is split on '|'. Segments 1 and 8 have the SmartObject name replaced
            // with the new name, and segment 2 has the old list name replaced with the list title.
            // ElementAtOrDefault skips missing positions, so a three-part template only gets
            // segments 1 and 2 changed.
            var templates = workflowSetting.Folio.Element("ExpressionField").Element("Template").Value.Split('|');
            if (templates.Length > 0)
            {
              if (templates.ElementAtOrDefault(1) != null)
              {
                templates[1] = templates[1].Replace(smoName, newLSRefName);
              }
              if (templates.ElementAtOrDefault(2) != null)
              {
                templates[2] = templates[2].Replace(oldLSRefName, listTitle);
              }
              if (templates.ElementAtOrDefault(8) != null)
              {
                templates[8] = templates[8].Replace(smoName, newLSRefName);
              }
            }

            var sb = new StringBuilder();
            foreach (var template in templates)
            {
              sb.Append(template);
              sb.Append('|');
            }
            // TrimEnd removes every trailing pipe, including those from empty final segments, so
            // "a|b|" comes back as "a|b".
            var templateVal = sb.ToString().TrimEnd('|');

            workflowSetting.Folio.Element("ExpressionField").Element("Template").SetValue(templateVal);
          }
          //Reference Field
          else if (workflowSetting.Folio.Element("ItemReference") != null) //else if it is a ItemReference (only used for document libraries)
          {
            // For an item reference, SystemName takes the new SmartObject name and DisplayName
            // takes the list title.
            workflowSetting.Folio.Element("ItemReference").Attribute("SystemName").SetValue(newLSRefName);
            workflowSetting.Folio.Element("ItemReference").Attribute("DisplayName").SetValue(listTitle);
          }
        }
      }
    }

    /// <summary>
    /// Looks for a Process in the model whose Name changed from this setting's name, ignoring case.
    /// On the first match it renames the complex type, its WorkflowName member and the object's
    /// Name and WorkflowName, commits, and returns. A changeset is opened for every renamed
    /// process, and those that do not match are disposed without a commit. Settings with an empty
    /// WorkflowName member are never renamed.
    /// </summary>
    private void AlterWorkflowName(IDeploymentContext context, ISPWorkflowSetting workflowSetting, ComplexType workflowSettingCT)
    {
      foreach (var wfProcessCT in context.Model.Members.OfType<ComplexType>().Where(x => x.BaseType.IsInheritedFrom("Process", "urn:SourceCode/Workflow")))
      {
        var nameChange = wfProcessCT.GetChanges().OfType<PropertyChangeInstruction>().Where(x => x.Property.Name.Equals("Name")).FirstOrDefault();
        if (nameChange != null)
        {
          using (var changeset = context.Model.CreateChangeset("UpdateWorkflowSetting: " + workflowSetting.Name))
          {
            var wfNameProp = workflowSettingCT.GetMember<Property>("WorkflowName");
            if (!string.IsNullOrEmpty(wfNameProp.GetValue()))
            {
              if (workflowSetting.Name.Equals(nameChange.OldValue.ToString(), StringComparison.OrdinalIgnoreCase))
              {
                wfNameProp.Value = new ValueRef(nameChange.NewValue.ToString());
                workflowSettingCT.Name = nameChange.NewValue.ToString();
                workflowSetting.Name = nameChange.NewValue.ToString();
                workflowSetting.WorkflowName = nameChange.NewValue.ToString();
                changeset.Commit();
                return;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// When no deploymentResult is passed, a null complex type, null members or an unresolved list
    /// setting throw; otherwise the method returns null. A null context always throws. An empty
    /// member collection, or no list-setting reference, yields null.
    /// </summary>
    public static ISPWorkflowSetting ToObject(ComplexType workflowSettingComplexType, IQueryContext context, DeploymentResult deploymentResult = null)
    {
      ISPWorkflowSetting workflowSetting = null;
      if (workflowSettingComplexType == null)
      {
        var ex = new ArgumentNullException(string.Format(Resources.exception_argument_null, "ComplexType", "workflowSettingComplexType"));

        if (deploymentResult == null)
          throw ex;
        else
        {
          deploymentResult = new DeploymentResult(DeploymentResultStatus.Fail) { Message = ex.Message };
          return null;
        }
      }
      if (context == null)
        throw new ArgumentNullException("context");
      if (workflowSettingComplexType.Members == null)
      {
        var ex = new ArgumentNullException(string.Format(Resources.exception_argument_property_null, "ComplexType", "workflowSettingComplexType", "Members"));

        if (deploymentResult == null)
          throw ex;
        else
        {
          deploymentResult = new DeploymentResult(DeploymentResultStatus.Fail) { Message = ex.Message };
          return null;
        }
      }
      if (workflowSettingComplexType.Members.Any())
      {
        var listRef = (TypeRef)workflowSettingComplexType.References.FirstOrDefault(x => ((TypeRef)x).BaseType.IsInheritedFrom(Helper.BaseTypes.ListSettingItemTypeBase.Name, Helper.BaseTypes.ListSettingItemTypeBase.Namespace));

        if (listRef == null)
          return null;

        var getOptions = GetItemOptions.Create(listRef);
        var listSettingComplexType = (ComplexType)context.GetItem(getOptions).Result;
        if (listSettingComplexType == null)
        {
          var ex = new NullReferenceException(string.Format(Resources.exception_cannot_find_reference_member, "List", "WorkflowSetting"));

          if (deploymentResult == null)
            throw ex;
          else
          {
            deploymentResult = new DeploymentResult(DeploymentResultStatus.Fail) { Message = ex.Message };
            return null;
          }
        }

        // The list setting is converted recursively; its list and id fill List and ListSettingId
        // here.
        var list = ListSettingsRuntimeService.ToObject(listSettingComplexType, context, deploymentResult);

        if (list == null)
          return null;
        else
        {
          workflowSetting = new Objects.WorkflowSetting();
            // The namespace of the first member is used for every lookup, so all properties must
            // share it.
            var ns = workflowSettingComplexType.Members[0].Namespace;
            workflowSetting.List = list.List;
            workflowSetting.Name = workflowSettingComplexType.Name;
            // Id and ListID are parsed as Guids, IsDocumentLibrary with bool.Parse, and StartType
            // and Status with int.Parse; malformed text throws FormatException.
            workflowSetting.Id = new Guid(workflowSettingComplexType.GetMember<Property>("Id", ns).GetValue());
            workflowSetting.ListSettingId = list.Id;
            workflowSetting.EditFormURL = workflowSettingComplexType.GetMember<Property>("EditFormURL", ns).GetValue();
            XElement xel = null;
            // Empty folio text yields a null folio; anything else must be valid XML.
            var xmlVal = ((ValueRef)workflowSettingComplexType.GetMember<Property>("Folio", ns).Value).Value.ToString();
            if (!string.IsNullOrEmpty(xmlVal))
              xel = XElement.Parse(xmlVal);
            workflowSetting.Folio = xel;

            workflowSetting.IsDocumentLibrary = bool.Parse(workflowSettingComplexType.GetMember<Property>("IsDocumentLibrary", ns).GetValue());
            workflowSetting.ListID = new Guid(workflowSettingComplexType.GetMember<Property>("ListID", ns).GetValue());
            workflowSetting.SiteURL = workflowSettingComplexType.GetMember<Property>("SiteURL", ns).GetValue();
            workflowSetting.SmartObjectName = workflowSettingComplexType.GetMember<Property>("SmartObjectName", ns).GetValue();
            workflowSetting.StartType = int.Parse(workflowSettingComplexType.GetMember<Property>("StartType", ns).GetValue());
            workflowSetting.Status = int.Parse(workflowSettingComplexType.GetMember<Property>("Status", ns).GetValue());
            workflowSetting.WorkflowName = workflowSettingComplexType.GetMember<Property>("WorkflowName", ns).GetValue();
        }
      }

      return workflowSetting;
    }

    /// <summary>
    /// Builds the parent namespace from the server URL, the site's relative path and the list
    /// title, with a WFSetting atom. ToTypeRef and ToComplexType both use it, so found references
    /// and built types share the same namespace.
    /// </summary>
    private FormalNamespace GetParentNamespace(ISPWorkflowSetting workflowSetting)
    {
      var server = workflowSetting.List.Site.Server.URL;
      var site = workflowSetting.List.Site.RelativePath;
      var list = workflowSetting.List.Title;
      return new FormalNamespace(new FormalNamespace(new FormalNamespace("urn:SourceCode/SharePoint/Items", server).ToString(), site).ToString(), list, new FormalNamespaceAtom("WFSetting"));
    }
  }
}
