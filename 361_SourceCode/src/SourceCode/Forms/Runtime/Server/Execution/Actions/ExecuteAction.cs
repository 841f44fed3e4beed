/*
 * Runs a server-side action in one of two ways: it hands off to another rule, or it calls a
 * SmartObject method through the SO execution engine and writes the returned data back into the
 * view state. Execute picks the path. A non-empty EventGuid goes to ExecutionContext.Execute;
 * otherwise a SmartObject guid, taken from the action or from the view's context, drives
 * ExecuteSmartObject. That path builds a BrokerSmartObject (parameters, result mappings, filters,
 * sorters, associations) plus its metadata, runs the engine, and MatchResults pushes the outcome
 * into ExecutionData's view data, field values, control values and targets. Most helpers read the
 * lazily found Controller, and many steps branch on whether the action has a ControlID.
 */
using Newtonsoft.Json;
using SourceCode.Forms.Client;
using SourceCode.Forms.Runtime;
using SourceCode.Forms.Runtime.Execution;
using SourceCode.Forms.Runtime.Server;
using SourceCode.Forms.Runtime.Server.Model;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Client.Filters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using SourceCode.Forms.Runtime.Server.Execution.Engines;
using System.Xml.XPath;
using SourceCode.Xml;

namespace SourceCode.Forms.Runtime.Server.Execution.Actions
{
  using Results = SourceCode.Forms.Runtime.Server.Execution.Results;

  /// <summary>
  /// Represents an action that is executed server side which results in either another rule being executed, or typically retrieving information.
  /// </summary>
  internal class ExecuteAction : BaseAction
  {
    /// <summary>
    /// Cached view controller. It stays null when no match is found, so the lookup in Controller
    /// runs again on each access until one exists.
    /// </summary>
    private ControllerModel _controller;
    internal ControllerModel Controller
    {
      get
      {
        // Finds the controller for this action's view and instance: ViewID must parse to a
        // non-empty guid, and both Guid and InstanceGuid must match. Otherwise null is returned
        // and callers take their no-view branch.
        if (this._controller == null)
        {
          Guid viewGuid;
          if (Guid.TryParse(this.Action.Properties["ViewID"], out viewGuid) && viewGuid != Guid.Empty)
          {
            this._controller = this.ExecutionContext.Controllers.FirstOrDefault(c => c.Guid == viewGuid && c.InstanceGuid == this.Action.InstanceGuid);
          }
        }

        return this._controller;
      }
    }

    internal override Results.BaseResult Execute()
    {
      // Success is the default, so an action with no EventGuid and no resolvable SmartObject guid
      // does nothing and still succeeds.
      Results.BaseResult result = new Results.Success();

      if (this.Action.EventGuid != Guid.Empty)
      {
        result = this.ExecuteAnotherRule(this.Action.EventGuid);
      }
      else
      {
        Guid soGuid;

        // If the action is targetting something specific, use that SO, otherwise use the entity from the view's context
        if (!(Guid.TryParse(this.Action.Properties["ObjectID"], out soGuid)))
        {
          // A failed TryParse leaves soGuid as Guid.Empty, and with no controller the null
          // ContextID also gives Empty, so the check below skips execution.
          Guid.TryParse(this.Controller?.Properties["ContextID"], out soGuid);
        }

        if (soGuid != Guid.Empty)
        {
          result = this.ExecuteSmartObject(soGuid);
        }
      }

      return result;
    }

    internal Results.BaseResult ExecuteAnotherRule(Guid eventGuid)
    {
      // Without an execution context there is nothing to run the rule, so the call counts as a
      // success.
      Results.BaseResult result = new Results.Success();
      if (this.ExecutionContext != null)
      {
        result = this.ExecutionContext.Execute(eventGuid, this.Action.InstanceGuid, this.ExecutionData);
      }
      return result;
    }

    internal Results.BaseResult ExecuteSmartObject(Guid soGuid)
    {
      Results.BaseResult result = new Results.Success();

      // If no SO engine is resolved, nothing runs and Success is returned.
      var executionEngine = this.ExecutionContext.EngineResolver.Resolve(ExecutionEngineType.SO);
      if (executionEngine != null)
      {
        var methodName = this.Action.Properties["Method"];

        // Both builders run outside the try, so exceptions thrown while building, such as from
        // filter XML or PageSize parsing, reach the caller instead of becoming an Error result.
        var brokerSmartObject = this.BuildBrokerSmartObject(soGuid, methodName);
        var brokerSmartObjectMetaData = this.BuildBrokerSmartObjectMetaData(soGuid, methodName);

        executionEngine.Initialize(brokerSmartObject, brokerSmartObjectMetaData, this.ExecutionContext);

        try
        {
          var brokerObjects = executionEngine.Execute();
          this.MatchResults(brokerObjects);
        }
        catch (SourceCode.Hosting.Exceptions.AuthenticationException)
        {
          // Authentication failures are rethrown unchanged; every other exception from executing
          // the engine or mapping its results becomes an Error result.
          throw;
        }
        catch (Exception ex)
        {
          result = new Results.Error(ex);
        }

      }

      return result;
    }

    internal SmartObjectBrokerMetaData BuildBrokerSmartObjectMetaData(Guid soGuid, String methodName)
    {
      // Capture is the view type reported when there is no controller.
      var soMetaData = new SmartObjectBrokerMetaData
      {
        MethodExecuted = methodName,
        ObjectID = soGuid,
        TypeOfView = "Capture"
      };

      var controlID = this.Action.Properties["ControlID"];
      if (!string.IsNullOrEmpty(controlID))
      {
        soMetaData.IDOfControl = controlID;
      }

      if (Controller != null)
      {
        soMetaData.ID = Controller.Guid.ToString();
        soMetaData.TypeOfView = Controller.ViewType;
        soMetaData.InstanceGuid = Controller.InstanceGuid;

        // List paging
        if (string.IsNullOrEmpty(soMetaData.IDOfControl) && !string.IsNullOrEmpty(Controller.Properties["PageSize"]))
        {
          // Paging applies only to whole-view executions, never to a control-level call. PageSize
          // must be integer text for int.Parse, and the first page is always requested.
          soMetaData.PageSize = int.Parse(Controller.Properties["PageSize"]);
          soMetaData.PageNumber = 1;
        }
      }

      return soMetaData;
    }

    internal BrokerSmartObject BuildBrokerSmartObject(Guid soGuid, String methodName)
    {
      // The result name is computed first because filters and sorters qualify their property
      // references with it.
      string resultName = AdaptResultName(soGuid);

      var brokerSmartObject = new BrokerSmartObject
      {
        Guid = soGuid,
        ResultName = resultName,
        Method = new BrokerMethod
        {
          Name = methodName
        }
      };

      // These steps all add to the same broker object; filtering and sorting write to its Method.
      AddParameters(brokerSmartObject);
      AddResults(brokerSmartObject);
      ApplyFiltering(resultName, brokerSmartObject.Method);
      ApplySorters(resultName, brokerSmartObject.Method);
      AddAssociations(brokerSmartObject);

      return brokerSmartObject;
    }

    private void AddParameters(BrokerSmartObject so)
    {
      foreach (var parameter in this.Action.Parameters)
      {
        // Parameter values are evaluated now from the current server data, so the engine receives
        // values rather than source references.
        so.Parameters.Add(new BrokerParameter(parameter.Target.TargetID, this.ExecutionData.EvaluateSources(parameter.Sources, this.ExecutionContext), false));
      }
    }

    private void AddResults(BrokerSmartObject so)
    {
      foreach (var result in this.Action.Results)
      {
        // Only the first source of each result mapping is copied, so each result needs at least
        // one source.
        so.Results.Add(new BrokerMapping
        {
          TargetID = result.Target.TargetID,
          TargetType = result.Target.TargetType.ToString(),
          TargetInstanceID = result.Target.TargetInstanceGuid,
          SourceID = result.Sources[0].SourceID,
          SourceType = result.Sources[0].SourceType.ToString(),
          SourceInstanceID = result.Sources[0].SourceInstanceGuid,
          Value = result.Sources[0].SourceValue
        });
      }
    }

    internal void ApplyFiltering(string resultName, BrokerMethod method)
    {
      // The action's filter and the view's persisted search filter are merged; when both are
      // empty, method.Filter is left unset.
      var actionFilter = this.Action.Properties["Filter"] ?? String.Empty;
      var viewSearchFilter = this.Controller?.Properties["PersistedFilter"] ?? String.Empty;
      if (!String.IsNullOrEmpty(actionFilter) || !String.IsNullOrEmpty(viewSearchFilter))
      {
        // Both fragments become children of a single Filters root, with xml:space="preserve"
        // attributes stripped; for example, action filter A and an empty view filter give
        // <Filters>A</Filters>.
        var combinedFilter = "<Filters>" + actionFilter.Replace(@"xml:space=""preserve""", "") + viewSearchFilter.Replace(@"xml:space=""preserve""", "") + "</Filters>";

        var xdoc = XmlExtensions.CreateXmlDocument(combinedFilter, true);

        this.AdaptFilterXml(resultName, xdoc);

        // The broker receives the rewritten XML, not the raw input.
        method.Filter = xdoc.OuterXml;
      }
    }

    private void AdaptFilterXml(string resultName, XmlDocument xdoc)
    {
      // we only have to do something if the SourceType is NOT Value
      var nodes = xdoc.SelectNodes(".//Item[@SourceType!='Value']");

      // Items without a SourceType attribute do not match the XPath and are left as they are.
      if (nodes != null)
      {
        foreach (XmlElement xmlElement in nodes)
        {
          var sourceID = xmlElement.GetAttribute("SourceID");
          // SourceType text is parsed case-insensitively; a name that is not a MappingSourceType
          // member makes Enum.Parse throw.
          var sourceType = (SourceCode.Forms.Client.Eventing.MappingSourceType)Enum.Parse(typeof(SourceCode.Forms.Client.Eventing.MappingSourceType), xmlElement.GetAttribute("SourceType"), true);
          var wasAdapted = false;

          // For example, result name Primary_g_g and SourceID Name become SourceID
          // Primary_g_g.Name.
          if (sourceType == Client.Eventing.MappingSourceType.Result)
          {
            // so we have to use the resultname.sourceid-property
            xmlElement.SetAttribute("SourceID", $"{resultName}.{sourceID}");
            wasAdapted = true;
          }
          else if (sourceType == Client.Eventing.MappingSourceType.ViewField)
          {
            // Guid.Parse throws if a ViewField SourceID is not a guid; with no controller or no
            // matching field, the item falls through to value replacement.
            var fieldDefinition = this.Controller?.Fields.FirstOrDefault(f => f.Guid == Guid.Parse(sourceID));
            if (fieldDefinition != null)
            {
              // The view field is rewritten as a property of its own object, named
              // ContextType_ContextGuid_ObjectGuid as in AddSorterFromXml.
              var propertyResultName = $"{fieldDefinition.ContextType}_{fieldDefinition.ContextGuid}_{fieldDefinition.ObjectGuid}";

              xmlElement.SetAttribute("SourceID", $"{propertyResultName}.{fieldDefinition.PropertyName}");
              xmlElement.SetAttribute("SourceType", "ObjectProperty");
              wasAdapted = true;
            }
          }

          // Any other source type, and a view field without a definition, is evaluated now and
          // inlined as a literal.
          if (!wasAdapted)
          {
            // replace by SourceType Value
            ReplaceFilterSourceValue(xdoc, xmlElement, sourceID, sourceType);
          }
        }
      }
    }

    private void ReplaceFilterSourceValue(XmlDocument xdoc, XmlElement node, string sourceID, Client.Eventing.MappingSourceType sourceType)
    {
      var parent = node.ParentNode;

      // A node without a parent cannot be swapped and stays unchanged.
      if (parent != null)
      {
        var source = new SourceModel()
        {
          SourceID = sourceID,
          SourceType = sourceType
        };
        // The instance guid is passed on only when SourceInstanceID parses; otherwise the source
        // is evaluated without one.
        if (Guid.TryParse(node.GetAttribute("SourceInstanceID"), out Guid guid))
        {
          source.SourceInstanceGuid = guid;
        }

        //Create the new node as a value item
        var newNode = xdoc.CreateElement("Item");
        newNode.SetAttribute("SourceType", "Value");
        var sourceValue = this.ExecutionData.EvaluateSource(source, this.ExecutionContext);
        // The replacement keeps only SourceType and the text, so the old node's other attributes
        // are dropped; an empty evaluation yields an empty Item.
        if (!String.IsNullOrEmpty(sourceValue))
        {
          newNode.InnerText = sourceValue;
        }

        //Replace old node with new node
        parent.ReplaceChild(newNode, node);
      }
    }


    internal void ApplySorters(string resultName, BrokerMethod method)
    {
      // Order matters: persisted view sorters go first, and only for whole-view calls; the
      // action's explicit Order follows. Because AddSorterFromXml skips duplicates, a property
      // already sorted by the view keeps the view's direction.
      var orderXml = this.Action.Properties["Order"];
      var controlID = this.Action.Properties["ControlID"];
      var viewSearchOrder = this.Controller?.Properties["PersistedSorter"] ?? String.Empty;

      // Add any persisted sorters that have been saved to the view, this takes precedence over any addtional sorters
      if (!string.IsNullOrEmpty(viewSearchOrder) && string.IsNullOrEmpty(controlID))
      {
        this.AddSorterFromXml(resultName, method, viewSearchOrder);
      }

      if (!string.IsNullOrEmpty(orderXml))
      {
        // If there is an explicit sorter from the event, always use that
        this.AddSorterFromXml(resultName, method, orderXml);
        // An explicit Order replaces the control's default sort, which this return skips.
        return;
      }

      // The default control sort needs the controller because the association is looked up on it.
      if (!string.IsNullOrEmpty(controlID) && this.Controller != null)
      {
        this.ApplyDefaultSortingForControl(resultName, method, controlID);
      }
    }

    private void AddSorterFromXml(string resultName, BrokerMethod method, string orderXml)
    {
      var doc = XmlExtensions.CreateXPathDocument(orderXml, true);
      // Each Sorters/Sorter element becomes one BrokerSorter; sorters that are not ViewFields are
      // qualified with the action's result name.
      var iterator = doc.CreateNavigator().Select("Sorters/Sorter");
      while (iterator.MoveNext())
      {
        var propertyResultName = resultName;
        var propertyID = iterator.Current.GetAttribute("SourceID", string.Empty);

        // translate View fields to object + property
        if (iterator.Current.GetAttribute("SourceType", string.Empty) == "ViewField" && this.Controller != null)
        {
          // A ViewField whose SourceID is not a guid, or has no definition, keeps its original
          // SourceID and the action's result name.
          if (Guid.TryParse(propertyID, out var sourceGuid))
          {
            var fieldDefinition = this.Controller.Fields.FirstOrDefault(f => f.Guid == sourceGuid);
            if (fieldDefinition != null)
            {
              propertyResultName = $"{fieldDefinition.ContextType}_{fieldDefinition.ContextGuid}_{fieldDefinition.ObjectGuid}";
              propertyID = fieldDefinition.PropertyName;
            }
          }
        }

        var dupe = false;
        var sorter = new BrokerSorter
        {
          OrderBy = propertyID,
          Direction = iterator.Current.GetAttribute("Direction", string.Empty),
          OrderByResultName = propertyResultName
        };

        // A sorter is skipped when an existing one already sorts the same property of the same
        // result name. Direction is not compared, so the first direction added wins.
        if (method.Sorters.Count() == 0)
        {
          method.Sorters.Add(sorter);
        }
        else
        {
          foreach (var item in method.Sorters.ToList())
          {
            if (sorter.OrderBy == item.OrderBy && sorter.OrderByResultName == item.OrderByResultName)
            {
              dupe = true;
              break;
            }
          }

          if (dupe == false)
          {
            method.Sorters.Add(sorter);
          }
        }
      }
    }

    private void ApplyDefaultSortingForControl(string resultName, BrokerMethod method, string controlID)
    {
      // No association for the control means no default sort is added.
      var association = this.GetAssociationForSourceControl(controlID);
      if (association != null)
      {
        var propertyResultName = resultName;

        // With a display SmartObject, the sort targets that object's result name instead of the
        // action's.
        if (!string.IsNullOrEmpty(association.DisplaySO))
        {
          propertyResultName = $"{association.ContextType}_{association.ContextID}_{association.DisplaySO}";
        }

        // For example, DisplayTemplate <Template><Item SourceType="ObjectProperty"
        // SourceID="Name"/></Template> sorts ascending by Name.
        var sorter = new BrokerSorter
        {
          OrderBy = this.ResolveDisplayOrderPropertyFromTemplate(association.DisplayTemplate),
          Direction = "ascending",
          OrderByResultName = propertyResultName
        };
        method.Sorters.Add(sorter);
      }
    }

    private void MatchResults(BrokerObjectCollection brokerObjects)
    {
      // Whole-view data is stored first; this call only does anything when the action has no
      // ControlID.
      this.ApplyViewData(brokerObjects, false);

      // A List view whose action has no ControlID entry (null) skips the loop, so its targets and
      // control data are not updated from the result mappings.
      var isListWithoutControlID = this.Controller != null
        && this.Controller.ViewType == "List"
        && this.Action.Properties["ControlID"] == null;

      if (brokerObjects.Results?.Count > 0 && !isListWithoutControlID)
      {
        // Only update variables after first execution (as subsequent executions may return a result that cannot map into a variable due to path)
        foreach (BrokerMapping brokerMapping in brokerObjects.Results)
        {
          if (brokerMapping.SourceType == "Result")
          {
            // Every Result-sourced mapping runs the control path again, storing control view data
            // once per such mapping; the call does nothing unless a ControlID is set.
            this.ApplyViewData(brokerObjects, true);
          }
          else
          {
            // Other mappings write their value into the named target, with null written as an
            // empty string; TargetType text must name a MappingTargetType member.
            this.ExecutionData.UpdateTarget(new Model.TargetModel
            {
              TargetID = brokerMapping.TargetID,
              TargetType = (Client.Eventing.MappingTargetType)Enum.Parse(typeof(Client.Eventing.MappingTargetType), brokerMapping.TargetType, true),
              TargetInstanceGuid = brokerMapping.TargetInstanceID
            }, brokerMapping.Value ?? String.Empty);
          }
        }
      }
    }

    private void ApplyViewData(BrokerObjectCollection brokerObjects, bool isControl)
    {
      var controlID = this.Action.Properties["ControlID"];
      // The flag picks which call does the work: the control call runs only when ControlID is
      // non-empty, the view call only when it is empty, and both need ViewID to parse as a guid.
      if (!String.IsNullOrEmpty(controlID) == isControl && !String.IsNullOrEmpty(this.Action.Properties["ViewID"])
        && Guid.TryParse(this.Action.Properties["ViewID"], out Guid viewGuid))
      {
        var viewData = new RuntimeServerViewData
        {
          ViewGuid = viewGuid,
          InstanceGuid = this.Action.InstanceGuid
        };

        if (isControl)
        {
          viewData.ControlId = controlID;
        }
        else if (this.Controller != null && this.Controller.ViewType != "Capture")
        {
          // Views other than Capture record the action that produced their data; Capture views and
          // control data do not.
          viewData.PreviousActionGuid = this.Action.Guid;
        }

        viewData.BrokerObjects = brokerObjects;

        // The data is stored even when no objects came back; only the updates below need at least
        // one object.
        this.ExecutionData.ViewData.Include(viewData);

        if (!isControl && brokerObjects.Count > 0)
        {
          // Returning here keeps the view call out of the control branch.
          this.UpdateViewFieldsAndControls(viewGuid);
          return;
        }

        if (isControl && brokerObjects.Count > 0)
        {
          this.UpdateControlSelection(controlID, viewData);
        }
      }
    }

    private void UpdateControlSelection(string controlId, RuntimeServerViewData viewData)
    {
      // After executing a control, make sure we have selected a value to preview.
      var control = this.Controller?.Controls
                                .FirstOrDefault(c => c.ControlId == controlId
                                                     && c.Properties.Get("AllowEmptySelection") != null
                                                     && c.Properties.GetValues("AllowEmptySelection") != null
                                                     && c.Properties.GetValues("AllowEmptySelection")[0] == "false");
      // Only a control whose first AllowEmptySelection value is the text false gets a value picked
      // automatically.
      if (control != null && !String.IsNullOrEmpty(control.ControlId))
      {
        // An existing non-empty control value is never overwritten.
        if (!(this.ExecutionData.ControlValues.ContainsKey(control.ControlId)
            && !String.IsNullOrEmpty(this.ExecutionData.ControlValues[control.ControlId])))
        {
          if (control.Properties.Get("ValueProperty") != null 
              && control.Properties.GetValues("ValueProperty") != null)
          {
            var valueProperty = control.Properties.GetValues("ValueProperty")[0];
            // The value comes from the first returned object's field named by ValueProperty, which
            // the caller guarantees exists; if no field has that name, the control value is
            // unchanged.
            if (valueProperty != null && !String.IsNullOrEmpty(valueProperty))
            {
              // Pick the value from the preview data, and update control value
              var objectValue = ((BrokerObject)viewData.BrokerObjects[0]).Fields
                .FirstOrDefault(f => f.Name == valueProperty);

              if (objectValue != null)
              {
                this.ExecutionData.ControlValues[control.ControlId] = objectValue.Value;
              }
            }
          }
        }
      }
    }

    private void UpdateViewFieldsAndControls(Guid viewGuid)
    {
      // Reads back the last ViewData entry for this view and instance.
      var viewData = this.ExecutionData.ViewData
        .LastOrDefault(vd => vd.ViewGuid == viewGuid && vd.InstanceGuid == this.Action.InstanceGuid);

      if (viewData != null && this.Controller != null)
      {
        // Field values are kept per instance, keyed by the instance guid text; only fields already
        // in that collection are refreshed.
        var viewFields = this.ExecutionData.FieldValues.EnsureCollectionItems(this.Action.InstanceGuid.ToString());
        foreach (var viewField in this.Controller.Fields.Where(f => viewFields.ContainsKey(f.Guid.ToString())))
        {
          var updatedViewFieldValue = viewData.ReturnViewFieldData(viewField);
          // A null from the returned data keeps the field's previous value.
          if (updatedViewFieldValue != null)
          {
            viewFields[viewField.Guid.ToString()] = updatedViewFieldValue;
          }
        }

        // Controls bound to a view field that already hold a value take that field's new value.
        foreach (var control in this.Controller.Controls.Where(c => c.FieldGuid != Guid.Empty && this.ExecutionData.ControlValues.ContainsKey(c.ControlId)))
        {
          var controlViewField = this.Controller.Fields.FirstOrDefault(f => f.Guid == control.FieldGuid);
          if (controlViewField != null)
          {
            if (viewData.ReturnViewFieldData(controlViewField) != null)
            {
              this.ExecutionData.ControlValues[control.ControlId] = viewData.ReturnViewFieldData(controlViewField);
            }
          }
        }
      }
    }

    internal string AdaptResultName(Guid soGuid)
    {
      // The default name repeats the SmartObject guid, so guid g gives Primary_g_g.
      var resultName = $"Primary_{soGuid}_{soGuid}";

      var controlID = this.Action.Properties["ControlID"];
      if (!String.IsNullOrEmpty(controlID) && this.Controller != null)
      {
          // Set the results to the association context and SO
          var association = this.GetAssociationForSourceControl(controlID);
          if (association != null)
          {
            // A control with an association uses its context instead, so ContextType T and
            // ContextID c give T_c_g.
            resultName = $"{association.ContextType}_{association.ContextID}_{soGuid}";
          }
      }

      return resultName;
    }

    private Model.AssociationModel GetAssociationForSourceControl(string controlID)
    {
      // Reads Controller without a null check, so callers must ensure one exists; the ControlID
      // match ignores case and returns the first association.
      return this.Controller.Associations
        .FirstOrDefault(a => String.Equals(a.SourceControlID, controlID, StringComparison.InvariantCultureIgnoreCase));
    }

    private string ResolveDisplayOrderPropertyFromTemplate(string displayTemplate)
    {
      var result = displayTemplate;

      // A template not starting with <Template> is used as the property name itself.
      if (displayTemplate.StartsWith("<Template>")) // It must contain XML
      {
        var doc = XmlExtensions.CreateXPathDocument(displayTemplate, true);

        if (doc != null)
        {
          // Resolv the object property from the association template to sort by.
          var iterator = doc.CreateNavigator().Select("Template/Item[@SourceType='ObjectProperty']");

          // Only the first ObjectProperty item is used; if none exists or its SourceID is empty,
          // the whole template string is returned.
          if (iterator.Count > 0)
          {
            while (iterator.MoveNext())
            {
              var propertyID = iterator.Current.GetAttribute("SourceID", string.Empty);

              // We only need the first one
              if (String.IsNullOrEmpty(propertyID))
              {
                break;
              }

              result = propertyID;
              break;
            }
          }
        }
      }

      return result;
    }

    private void AddAssociations(BrokerSmartObject so)
    {
      var controlID = this.Action.Properties["ControlID"];
      // Without a controller, no associations are sent.
      if (this.Controller != null)
      {
        if (!string.IsNullOrEmpty(controlID))
        {
          // For a control call, only the first association for that control that has a display
          // SmartObject is sent.
          var association = this.Controller.Associations
            .FirstOrDefault(a => string.Equals(a.SourceControlID, controlID, StringComparison.InvariantCultureIgnoreCase)
                                 && !String.IsNullOrEmpty(a.DisplaySO));
          if (association != null)
          {
            so.Associations.Add(association.ToBrokerAssociation());
          }
        }
        else
        {
          // If we are executing the view, this requires the primary SO to have complete associations
          if (this.Controller.ViewType != "Capture"
            || this.Controller.Associations
              .Count(a => !String.IsNullOrEmpty(a.ParentControlID) || a.IsComposite) > 0)
          {
            // Views other than Capture, and Capture views with any child or composite association,
            // send all of the view's associations; a Capture view with only simple associations
            // sends none.
            foreach (var association in this.Controller.Associations)
            {
              so.Associations.Add(association.ToBrokerAssociation());
            }
          }
        }
      }
    }
  }
}
