/*
 * Repairs form and view definitions in place by clearing or remapping instance and subform guids
 * on events, conditions, actions and mappings, rewriting property and mapping text, filling empty
 * display names, removing unused view sources and giving duplicate control expressions fresh
 * guids. Most methods are static and walk the same nesting of states, events, handlers, actions
 * and mappings, changing objects as they go and returning nothing. PopulateDataTypeControlTypes
 * fills the shared `_controlTypeDataTypeInitialValue` dictionary from the control types a
 * FormsManager returns over `_connection`. The string overload of GetControlInitialDataType only
 * reads that dictionary, so it must be filled first. ConvertFixedListItemsToJsonFormat and
 * GetParametersFromContext only build and return new values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Management;
using Action = SourceCode.Forms.Authoring.Eventing.Action;
using BaseObject = SourceCode.Forms.Authoring.BaseObject;
using Property = SourceCode.Forms.Authoring.Property;

#pragma warning disable 1591

namespace SourceCode.Forms.Design.Upgrading
{
  partial class UpgradeUtility : IDisposable
  {
    /// <summary>
    /// Works in two passes. The first pass clears InstanceGuid on every non-reference form or view
    /// action that has one, and remembers one instance per SubFormGuid. The second pass then asks
    /// DefinitionUpdater.Apply to clear the matching instance on events, conditions, actions,
    /// parameters and results wherever the SubFormGuid/InstanceGuid pair equals a remembered one.
    /// </summary>
    static void ApplyTFS269276(Form form)
    {
      // Maps SubFormGuid to the InstanceGuid that was cleared from it. When several qualifying
      // actions share a SubFormGuid, the first instance found is the one remembered.
      var infectionVectors = new Dictionary<Guid, Guid>();

      foreach (State state in form.States)
      {
        foreach (Event @event in state.Events)
        {
          foreach (Handler handler in @event.Handlers)
          {
            foreach (Action action in handler.Actions)
            {
              if (action.ActionType == ActionType.FormAction || action.ActionType == ActionType.ViewAction)
              {
                if (!action.IsReference)
                {
                  var guid = Guid.Empty;
                  if (!guid.Equals(action.InstanceGuid))
                  {
                    if (!infectionVectors.ContainsKey(action.SubFormGuid))
                      infectionVectors.Add(action.SubFormGuid, action.InstanceGuid);
                    // Clearing happens while collecting, and the pass below then clears every
                    // other reference that still pairs the same SubFormGuid with the remembered
                    // InstanceGuid.
                    action.InstanceGuid = Guid.Empty;
                  }
                }
              }
            }
          }
        }
      }

      // When no action carried an instance guid, the dictionary stays empty and the second pass is
      // skipped entirely.
      if (infectionVectors.Count > 0)
      {
        // Parameters and results are both mappings, so one callback serves both. It checks the
        // source and target sides independently, so a mapping can lose either instance, both or
        // neither.
        var forParameter = new Action<Mapping, Dictionary<Guid, Guid>>((mapping, context) =>
        {
          var edited = mapping;
          var guid = Guid.Empty;
          // A mapping whose SourceSubFormGuid is empty is never touched, even if an empty key was
          // remembered from an action with no subform.
          if (!guid.Equals(edited.SourceSubFormGuid) && context.ContainsKey(edited.SourceSubFormGuid) && edited.SourceInstanceGuid == context[edited.SourceSubFormGuid])
          {
            edited.SourceInstanceGuid = Guid.Empty;
          }

          guid = Guid.Empty;
          if (!guid.Equals(edited.TargetSubFormGuid) && context.ContainsKey(edited.TargetSubFormGuid) && edited.TargetInstanceGuid == context[edited.TargetSubFormGuid])
          {
            edited.TargetInstanceGuid = Guid.Empty;
          }
        });

        var definition = new UpdateDefinition<Dictionary<Guid, Guid>>
        {
          Context = infectionVectors,
          ForEvent = new Action<Event, Dictionary<Guid, Guid>>((@event, infectionVectors_) =>
            {
              var edited = @event;
              var guid = Guid.Empty;
              if (!guid.Equals(edited.SubFormGuid) && infectionVectors_.ContainsKey(edited.SubFormGuid) && edited.InstanceGuid == infectionVectors_[edited.SubFormGuid])
              {
                edited.InstanceGuid = Guid.Empty;
              }
            }),
          ForCondition = new Action<Condition, Dictionary<Guid, Guid>>((condition, context) =>
          {
            var edited = condition;
            var guid = Guid.Empty;
            if (!guid.Equals(edited.SubFormGuid) && context.ContainsKey(edited.SubFormGuid) && edited.InstanceGuid == context[edited.SubFormGuid])
            {
              edited.InstanceGuid = Guid.Empty;
            }
          }),
          ForAction = new Action<Action, Dictionary<Guid, Guid>>((action, context) =>
          {
            var edited = action;
            var guid = Guid.Empty;
            if (!guid.Equals(edited.SubFormGuid) && context.ContainsKey(edited.SubFormGuid) && edited.InstanceGuid == context[edited.SubFormGuid])
            {
              edited.InstanceGuid = Guid.Empty;
            }
          }),
          ForParameter = forParameter,
          ForResult = forParameter
        };

        DefinitionUpdater.Apply(form, definition);
      }
    }

    /// <summary>
    /// Looks up by control type name in the dictionary filled by PopulateDataTypeControlTypes. It
    /// throws if that method has not run or if the name is unknown.
    /// </summary>
    static string GetControlInitialDataType(string controlType)
    {
      return _controlTypeDataTypeInitialValue[controlType];
    }

    /// <summary>
    /// Returns null when the control type has no Properties XML, and "Text" when there is XML but
    /// no DataType property. Otherwise it returns the text of the first InitialValue element after
    /// the Prop whose ID attribute is "DataType". For example, `&lt;Prop
    /// ID="DataType"&gt;&lt;InitialValue&gt;Number&lt;/InitialValue&gt;&lt;/Prop&gt;` yields
    /// "Number".
    /// </summary>
    static string GetControlInitialDataType(ControlTypeInfo controlType)
    {
      string dataType = null;
      if (!string.IsNullOrEmpty(controlType.Properties))
      {
        dataType = "Text";

        using var stringReader = new StringReader(controlType.Properties);
        using XmlReader reader = new XmlTextReader(stringReader) { XmlResolver = null };

        // If the XML has no Prop element at all, the loop body still runs once at end of input. It
        // finds no attributes and exits, leaving "Text".
        reader.ReadToFollowing("Prop");

        var foundDataType = false;
        do
        {
          if (reader.HasAttributes)
          {
            reader.MoveToFirstAttribute();
            do
            {
              if (reader.Name == "ID" &&
                  reader.Value == "DataType")
              {
                // The reader must return from the attribute to its element before ReadToFollowing
                // can search forward for InitialValue.
                reader.MoveToElement();
                reader.ReadToFollowing("InitialValue");
                dataType = reader.ReadElementString();
                foundDataType = true;
              }
            } while (!foundDataType && reader.MoveToNextAttribute());

            if (!foundDataType)
            {
              // The reader moves back to the element so that the next ReadToFollowing("Prop")
              // continues from the element rather than from inside its attribute list.
              reader.MoveToElement();
            }
          }
        } while (!foundDataType && reader.ReadToFollowing("Prop"));
      }

      return dataType;
    }

    /// <summary>
    /// Rebuilds the dictionary from scratch on each call. Add throws if two control types share a
    /// name.
    /// </summary>
    void PopulateDataTypeControlTypes()
    {
      _controlTypeDataTypeInitialValue = new Dictionary<string, string>();
      var formsManager = new FormsManager { Connection = _connection };
      foreach (ControlTypeInfo controlType in formsManager.GetControlTypes().ControlTypes)
      {
        _controlTypeDataTypeInitialValue.Add(controlType.Name, GetControlInitialDataType(controlType));
      }
    }

    /// <summary>
    /// Touches only Page events. It turns the literal escaped text `&amp;lt;br/&amp;gt;` into a
    /// newline in value-sourced mappings that target event parameters or control properties. It
    /// also strips CDATA wrappers from every action property except Filter, whose name is compared
    /// without regard to case.
    /// </summary>
    internal static void Apply_TFS477163ReplaceEncodedBRWithNewlines_TFS477328RemoveCDATAFromProperties(StateCollection states)
    {
      foreach (State state in states)
      {
        foreach (Event @event in state.Events)
        {
          if (@event.EventType == EventType.Page)
          {
            foreach (Handler handler in @event.Handlers)
            {
              foreach (Action action in handler.Actions)
              {
                foreach (Mapping mapping in action.Parameters)
                {
                  if (mapping.TargetType == MappingTargetType.EventParam || mapping.TargetType == MappingTargetType.ControlProperty)
                  {
                    if (mapping.SourceType == MappingSourceType.Value)
                    {
                      mapping.SourceValue = mapping.SourceValue.Replace("&lt;br/&gt;", "\n");
                    }
                  }
                }

                foreach (Property property in action.Properties)
                {
                  if (!string.IsNullOrEmpty(property.Value) &&
                      !string.Equals(property.Name, "Filter", StringComparison.OrdinalIgnoreCase) &&
                      property.Value.Contains("![CDATA["))
                  {
                    string tempValue = property.Value.Replace("<![CDATA[", string.Empty).Replace("]]>", string.Empty);
                    tempValue = tempValue.Replace("&lt;![CDATA[", string.Empty).Replace("]]&gt;", string.Empty);
                    // After both marker forms are removed, the bare text is run through
                    // XmlHelper.XmlEncode, and the encoded result replaces the original value.
                    tempValue = XmlHelper.XmlEncode(tempValue);
                    property.Value = tempValue;
                  }
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Turns `&lt;Items&gt;&lt;Item&gt;..&lt;/Item&gt;&lt;/Items&gt;` XML into a JSON array where
    /// each item's text serves as both display and value, with isDefault false. For example,
    /// `&lt;Items&gt;&lt;Item&gt;A&lt;/Item&gt;&lt;Item&gt;B&lt;/Item&gt;&lt;/Items&gt;` becomes
    /// `[{"display":"A","value":"A","isDefault":false},{"display":"B","value":"B","isDefault":false}]`.
    /// Null, empty and `&lt;Items/&gt;` input come back unchanged.
    /// </summary>
    static string ConvertFixedListItemsToJsonFormat(string fixedListItemValue)
    {
      if (!string.IsNullOrEmpty(fixedListItemValue))
      {
        var items = new List<string>();
        using (var stringReader = new StringReader(fixedListItemValue))
        using (var reader = XmlHelper.CreateXmlReader(stringReader))
        {
          reader.MoveToContent();
          var isEmpty = reader.IsEmptyElement;
          // Throws if the root element is not Items. IsEmptyElement is read before this call
          // because ReadStartElement moves past the start tag.
          reader.ReadStartElement("Items");

          if (isEmpty)
          {
            // A self-closing `<Items/>` has no end element to stop the loop below, so it returns
            // the original text instead.
            return fixedListItemValue;
          }

          while (reader.NodeType != XmlNodeType.EndElement)
          {
            if (reader.Name.Equals("Item"))
            {
              // ReadElementContentAsString consumes the whole Item element. Other elements are
              // skipped, so the loop ends on the closing Items tag.
              items.Add(reader.ReadElementContentAsString());
            }
            else
            {
              reader.Skip();
            }
          }
        }

        var jsonItems = new StringBuilder();
        jsonItems.Append("[");
        foreach (string item in items)
        {
          // Backslashes are doubled before quotes are escaped; if the order were reversed, the
          // backslash added before each quote would itself be doubled. The trailing comma is
          // trimmed below, and a list with no Item elements gives "[]".
          jsonItems.Append(string.Format("{{\"display\":\"{0}\",\"value\":\"{0}\",\"isDefault\":false}},", item.Replace(@"\", @"\\").Replace("\"", @"\""")));
        }

        fixedListItemValue = jsonItems.ToString().TrimEnd(',') + "]";
      }

      return fixedListItemValue;
    }

    /// <summary>
    /// Builds a map from each area item's own guid to the view guid it hosts. In form-level event
    /// parameter mappings, any source or target instance equal to a hosted view guid is replaced
    /// with that area item's guid. For each pair, the target is checked only when the source did
    /// not match.
    /// </summary>
    internal static void Replace_Mapping_SourceInstanceID_With_Correct_InstanceID(Form form)
    {
      IDictionary<Guid, Guid> viewMap = new Dictionary<Guid, Guid>();
      foreach (Panel panel in form.Panels)
      {
        foreach (Area area in panel.Areas)
        {
          foreach (AreaItem item in area.Items)
          {
            var viewGuid = item.ViewGuid;

            // If this item has a view ...
            if (!viewGuid.Equals(Guid.Empty))
            {
              // Map it's old item guid with the view guid
              viewMap[item.Guid] = item.ViewGuid;
            }
          }
        }
      }

      if (viewMap.Count > 0)
      {
        foreach (Event @event in form.Events)
        {
          foreach (Handler handler in @event.Handlers)
          {
            foreach (Action action in handler.Actions)
            {
              foreach (Mapping mapping in action.Parameters)
              {
                foreach (KeyValuePair<Guid, Guid> pair in viewMap)
                {
                  var sourceInstanceGuid = mapping.SourceInstanceGuid;
                  if (sourceInstanceGuid.Equals(pair.Value))
                  {
                    mapping.SourceInstanceGuid = pair.Key;
                  }
                  else
                  {
                    var targetInstanceGuid = mapping.TargetInstanceGuid;
                    if (targetInstanceGuid.Equals(pair.Value))
                    {
                      mapping.TargetInstanceGuid = pair.Key;
                    }
                  }
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Clears any instance guid that merely repeats its own subform guid. This covers the action
    /// itself and both sides of every parameter and result mapping. For example, an action with
    /// SubFormGuid G and InstanceGuid G ends with InstanceGuid empty, while InstanceGuid H is kept.
    /// </summary>
    internal static void Clear_Invalid_InstanceGuid(IStateContainer item)
    {
      foreach (State state in item.States)
      {
        foreach (Event @event in state.Events)
        {
          foreach (Handler handler in @event.Handlers)
          {
            foreach (Action action in handler.Actions)
            {
              var guidEmpty = Guid.Empty;
              if (!guidEmpty.Equals(action.InstanceGuid))
              {
                if (action.InstanceGuid.Equals(action.SubFormGuid))
                {
                  action.InstanceGuid = Guid.Empty;
                }
              }

              foreach (Mapping mapping in action.Parameters)
              {
                guidEmpty = Guid.Empty;
                if (!guidEmpty.Equals(mapping.SourceInstanceGuid))
                {
                  if (mapping.SourceInstanceGuid.Equals(mapping.SourceSubFormGuid))
                  {
                    mapping.SourceInstanceGuid = Guid.Empty;
                  }
                }

                guidEmpty = Guid.Empty;
                if (!guidEmpty.Equals(mapping.TargetInstanceGuid))
                {
                  if (mapping.TargetInstanceGuid.Equals(mapping.TargetSubFormGuid))
                  {
                    mapping.TargetInstanceGuid = Guid.Empty;
                  }
                }
              }

              foreach (Mapping result in action.Results)
              {
                guidEmpty = Guid.Empty;
                if (!guidEmpty.Equals(result.SourceInstanceGuid))
                {
                  if (result.SourceInstanceGuid.Equals(result.SourceSubFormGuid))
                  {
                    result.SourceInstanceGuid = Guid.Empty;
                  }
                }

                guidEmpty = Guid.Empty;
                if (!guidEmpty.Equals(result.TargetInstanceGuid))
                {
                  if (result.TargetInstanceGuid.Equals(result.TargetSubFormGuid))
                  {
                    result.TargetInstanceGuid = Guid.Empty;
                  }
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// For each expression in turn, gives a fresh guid to every other expression sharing its guid,
    /// and leaves expression i unchanged. With three expressions sharing G, index 0 keeps G and the
    /// other two each get a distinct new guid, so later passes find no clash.
    /// </summary>
    static void FixDuplicateControlExpressionGuids(ControlExpressionCollection expressions)
    {
      for (int i = 0; i < expressions.Count; i++)
      {
        var expressionI = expressions[i];
        foreach (ControlExpression expressionJ in expressions)
        {
          // ReferenceEquals keeps an expression from matching itself, because comparing guids
          // alone would always match itself.
          if (!ReferenceEquals(expressionJ, expressionI) && expressionJ.Guid == expressionI.Guid)
          {
            expressionJ.SetGuid(Guid.NewGuid());
          }
        }
      }
    }

    /// <summary>
    /// Keys are Guid.ToString() in the default lowercase hyphenated form, and values are parameter
    /// names. When a guid repeats, the first parameter's name is kept.
    /// </summary>
    static Dictionary<string, string> GetParametersFromContext(Form form)
    {
      Dictionary<string, string> parameters = new Dictionary<string, string>();
      foreach (FormParameter p in form.Parameters)
      {
        string pId = p.Guid.ToString();
        if (!parameters.ContainsKey(pId))
        {
          parameters.Add(pId, p.Name);
        }
      }

      return parameters;
    }

    static Dictionary<string, string> GetParametersFromContext(View view)
    {
      Dictionary<string, string> parameters = new Dictionary<string, string>();
      foreach (ViewParameter p in view.Parameters)
      {
        string pId = p.Guid.ToString();
        if (!parameters.ContainsKey(pId))
        {
          parameters.Add(pId, p.Name);
        }
      }
      return parameters;
    }

    internal static void Apply_Remap106ParametersInFiltersByNameInsteadOfGuid(Form form)
    {
      Apply_Remap106ParametersInFiltersByNameInsteadOfGuid(form.States, GetParametersFromContext(form));
    }

    internal static void Apply_Remap106ParametersInFiltersByNameInsteadOfGuid(View view)
    {
      Apply_Remap106ParametersInFiltersByNameInsteadOfGuid(view.States, GetParametersFromContext(view));
    }

    internal static void Apply_Remap106ParametersInFiltersByNameInsteadOfGuid(StateCollection states, Dictionary<string, string> parameters)
    {
      foreach (State state in states)
      {
        foreach (Event @event in state.Events)
        {
          if (@event.EventType == EventType.Page)
          {
            foreach (Handler handler in @event.Handlers)
            {
              foreach (Action action in handler.Actions)
              {
                foreach (Property property in action.Properties)
                {
                  if (property.Name == "Filter")
                  {
                    foreach (var key in parameters.Keys)
                    {
                      string sourceId = @"SourceID=""" + key + @"""";
                      if (property.Value.IndexOf(sourceId) > -1)
                      {
                        property.Value = property.Value.Replace(sourceId, @"SourceID=""" + parameters[key] + @"""");
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Fills an empty or null DisplayName from Name. A display name that is already set is never
    /// overwritten.
    /// </summary>
    internal static void Apply_CopyNameToDisplayName(ControlCollection controls)
    {
      foreach (Control control in controls)
      {
        if (string.IsNullOrEmpty(control.DisplayName))
        {
          control.DisplayName = control.Name;
        }
      }
    }

    internal static void Apply_CopyNameToDisplayName(EventCollection events)
    {
      foreach (Event ev in events)
      {
        if (string.IsNullOrEmpty(ev.DisplayName))
        {
          ev.DisplayName = ev.Name;
        }
      }
    }

    internal static void Apply_CopyNameToDisplayName(AreaItemCollection items)
    {
      foreach (AreaItem control in items)
      {
        if (string.IsNullOrEmpty(control.DisplayName))
        {
          control.DisplayName = control.Name;
        }
      }
    }

    /// <summary>
    /// Covers the form's controls, events, parameters, panels and states. Area items are processed
    /// only inside panels handled by this branch.
    /// </summary>
    internal static void Apply_CopyNameToDisplayName(Form form)
    {
      Apply_CopyNameToDisplayName(form.Controls);
      Apply_CopyNameToDisplayName(form.Events);

      foreach (FormParameter prm in form.Parameters)
      {
        if (string.IsNullOrEmpty(prm.DisplayName))
        {
          prm.DisplayName = prm.Name;
        }
      }

      foreach (Panel panel in form.Panels)
      {
        if (string.IsNullOrEmpty(panel.DisplayName))
        {
          panel.DisplayName = panel.Name;
          foreach (Area a in panel.Areas)
          {
            Apply_CopyNameToDisplayName(a.Items);
          }
        }
      }

      foreach (State state in form.States)
      {
        if (string.IsNullOrEmpty(state.DisplayName))
        {
          state.DisplayName = state.Name;
        }
      }
    }

    /// <summary>
    /// Covers the view's controls, events and parameters only.
    /// </summary>
    internal static void Apply_CopyNameToDisplayName(View view)
    {
      Apply_CopyNameToDisplayName(view.Controls);
      Apply_CopyNameToDisplayName(view.Events);

      foreach (ViewParameter prm in view.Parameters)
      {
        if (string.IsNullOrEmpty(prm.DisplayName))
        {
          prm.DisplayName = prm.Name;
        }
      }
    }

    /// <summary>
    /// First gathers, per SubFormGuid, the ViewID property value of view actions; if several
    /// actions share a SubFormGuid, the last one wins. It also gathers events sourced from a
    /// parameter. Two passes are needed so that an action listed after an event can still supply
    /// that event's ViewID.
    /// </summary>
    static void FixIncorrectViewIDsSpecifiedInParameterEvents(EventCollection events, Guid viewGuid)
    {
      if (events != null)
      {
        List<Event> pageParameterEvents = new List<Event>();
        Dictionary<Guid, string> viewIDs = new Dictionary<Guid, string>();
        foreach (Event ev in events)
        {
          if (ev.Handlers != null)
          {
            foreach (Handler h in ev.Handlers)
            {
              if (h.Actions != null)
              {
                foreach (Action a in h.Actions)
                {
                  if (a != null && a.ActionType == ActionType.ViewAction && a.Properties != null)
                  {
                    Property p = a.Properties.Get("ViewID");
                    if (p != null)
                    {
                      viewIDs[a.SubFormGuid] = p.Value;
                    }
                  }
                }
              }
            }
          }

          if (ev.SourceType == EventSourceType.Parameter)
          {
            pageParameterEvents.Add(ev);
          }
        }

        foreach (Event ev in pageParameterEvents)
        {
          if (ev.Properties != null)
          {
            Property p = ev.Properties.Get("ViewID");
            if (p != null)
            {
              // A view action with an empty SubFormGuid is recorded under the empty key. A
              // parameter event with no subform then takes that action's ViewID here instead of
              // the viewGuid fallback.
              if (viewIDs.ContainsKey(ev.SubFormGuid))
              {
                p.Value = viewIDs[ev.SubFormGuid];
              }
              else
              {
                // The view's own guid is used only for events bound to neither a subform nor an
                // instance, and only when the caller passed a non-empty viewGuid.
                if (ev.SubFormGuid == Guid.Empty && ev.InstanceGuid == Guid.Empty)
                {
                  if (viewGuid != Guid.Empty)
                  {
                    p.Value = viewGuid.ToString();
                  }
                }
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// For form or view actions that open a subform (non-empty SubFormGuid plus a FormID or ViewID
    /// property), fills an empty TargetSubFormGuid on every parameter and result mapping with the
    /// action's SubFormGuid. Targets that are already set are left as they are.
    /// </summary>
    static void AddMissingTargetSubFormGuidToMappingsInOpenSubAction(StateCollection states)
    {
      foreach (State state in states)
      {
        foreach (Event ev in state.Events)
        {
          foreach (Handler h in ev.Handlers)
          {
            foreach (Action a in h.Actions)
            {
              if (a.ActionType == ActionType.FormAction || a.ActionType == ActionType.ViewAction)
              {
                if (a.SubFormGuid != Guid.Empty)
                {
                  if (a.Properties.Get("FormID") != null || a.Properties.Get("ViewID") != null)
                  {
                    Guid subFormGuid = a.SubFormGuid;
                    foreach (Mapping m in a.Parameters)
                    {
                      if (m.TargetSubFormGuid == Guid.Empty)
                      {
                        m.TargetSubFormGuid = subFormGuid;
                      }
                    }
                    foreach (Mapping m in a.Results)
                    {
                      if (m.TargetSubFormGuid == Guid.Empty)
                      {
                        m.TargetSubFormGuid = subFormGuid;
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }
    }

    static void RemoveOrphanSources(View view)
    {
      // Iterates backwards so that removing a source does not shift the sources still to be
      // visited.
      for (var i = view.Sources.Count - 1; i >= 0; i--)
      {
        var source = view.Sources[i];
        // A source whose ContextID equals its SourceID (ignoring case) is kept. So is one whose
        // ContextID does not parse as a guid. Only a guid context that names no control in the
        // view causes removal.
        if (!string.Equals(source.ContextID, source.SourceID, StringComparison.OrdinalIgnoreCase))
        {
          Guid contextId;
          if (GuidHelper.TryParse(source.ContextID, out contextId))
          {
            if (!view.Controls.Contains(contextId))
            {
              view.Sources.Remove(source);
            }
          }
        }
      }
    }
  }
}
