/*
 * Turns analyzer references of many kinds (views, view instances, subforms, controls and their
 * events, methods, properties and results, expressions, form and view events, functions, source
 * fields, system variables, themes, validation patterns) into Item objects. It looks up
 * definitions through the class's view, form and sub-item getters and through the
 * ControlTypeExplorer control type catalogue. The function, theme and validation pattern
 * catalogues are fetched from the forms manager on first use and then kept in fields. The control
 * type item trees are built once per name and kept in a dictionary. Method references on view data
 * sources are rewritten as Object/ObjectMethod reference pairs and handed to a SmartObject
 * resolver. The class also builds CSV error records and finds the Form, View or instance reference
 * that owns an expression.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Newtonsoft.Json.Linq;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Vx;
using SourceCode.Forms.Management;
using SourceCode.Forms.Management.BlockTypes;
using SourceCode.Forms.Management.Filters;
using SourceCode.Forms.Management.ViewFilters;
using SourceCode.Framework;
using SourceCode.Framework.Serialization;
using SourceCode.Framework.Serialization.Rules;
using SourceCode.SmartObjects.Authoring;
using Action = SourceCode.Forms.Authoring.Eventing.Action;

namespace SourceCode.Forms.Utilities.Design
{
  #region SmartFormsAnalyzerResolver

  /// <summary>
  /// Resolves references based on SmartForms FormsAuthoring and Management
  /// </summary>
  public partial class SmartFormsAnalyzerResolver : IAnalyzer, IDisposable, IResolver
  {
    #region Private Methods

    /// <summary>
    /// Fetches the view definition by GUID and name and visits it when found; nothing is returned,
    /// so any result comes only from whatever Visit records.
    /// </summary>
    private void ResolveView(Reference reference)
    {
      var view = GetViewDefinition(reference.Guid, reference.Name);

      if (view != null)
        Visit(view);
    }

    private void ResolveViewInstance(Reference reference)
    {
      AreaItem areaItem;

      // GetViewInstance returns the view and, through the out parameter, the area item that hosts
      // it on the form; the area item may be null even when the view is found.
      var view = GetViewInstance(reference, out areaItem);

      if (view != null)
      {
        Visit(view);

        // Update first item guid from reference, name and display name from area item
        var item = Items[0];

        // Only when the hosting area item is known does the first entry of Items take the
        // reference's instance GUID, the area item's name and its title property as display name;
        // otherwise it keeps what Visit gave it.
        if (areaItem != null)
        {
          item.Guid = reference.Guid;
          item.Name = areaItem.Name;
          item.DisplayName = areaItem.Properties[TITLE_PROPERTY_NAME];
        }
      }
    }

    /// <summary>
    /// The sub item is tried as a Form first and then as a View; any other type, or null, is not
    /// visited.
    /// </summary>
    private void ResolveSubForm(Reference reference)
    {
      var subItem = GetSubItem(reference);

      if (subItem != null)
      {
        // Try Form
        var form = subItem as Form;

        if (form != null)
        {
          Visit(form);
        }
        else
        {
          // Try View
          var view = subItem as View;

          if (view != null)
            Visit(view);
        }
      }

      // This runs whether or not a sub item was found, so any entry already present in Items takes
      // the reference GUID.
      if (Items.Count > 0)
        Items[0].Guid = reference.Guid;
    }

    /// <summary>
    /// The container is taken from the reference's Root rather than its Parent, and only View or
    /// Form roots are looked up; any other root type, a missing root or an unmatched GUID yields
    /// null.
    /// </summary>
    private Item ResolveControl(Reference reference)
    {
      var parentReference = reference.Root;
      IControlContainer controlContainer = null;

      if (parentReference != null)
      {
        if (parentReference.ReferenceType == ReferenceType.View)
          controlContainer = GetViewDefinition(parentReference.Guid, parentReference.Name);
        else if (parentReference.ReferenceType == ReferenceType.Form)
          controlContainer = GetFormDefinition(parentReference.Guid, parentReference.Name);
      }

      if (controlContainer != null)
      {
        foreach (Control c in controlContainer.Controls)
        {
          // Controls are scanned in order and matched on GUID only; the first match wins.
          if (c.Guid.Equals(reference.Guid))
          {
            // When the control has no Name, the authored name property is used instead. Likewise
            // the display name falls back to that property's display value.
            var name = c.Name ?? c.Properties[CONTROL_NAME_PROPERTY_NAME]; // Authored control name
            var displayName = c.DisplayName ?? c.Properties.GetDisplayValue(CONTROL_NAME_PROPERTY_NAME); // Authored control display name
            return new Item { Guid = c.Guid, Name = name, DisplayName = displayName, SubType = c.Type };
          }
        }
      }

      return null;
    }

    /// <summary>
    /// The control type name comes from the parent Control reference's SubType. A SubType that is
    /// not a string becomes null here, and the method then returns null.
    /// </summary>
    private Item ResolveControlEvent(Reference reference)
    {
      string controlTypeName = null;

      if (reference.Parent != null && reference.Parent.ReferenceType == ReferenceType.Control)
        controlTypeName = reference.Parent.SubType as string;

      if (!string.IsNullOrEmpty(controlTypeName))
        return ResolveControlEvent(controlTypeName, reference.Guid, reference.Name);

      return null;
    }

    /// <summary>
    /// An event resolves when the control type is in the catalogue and either no event name is
    /// given or one of its events matches the name case-insensitively. The returned item carries
    /// the caller's GUID and name, not catalogue data. asType defaults to ControlEvent. For
    /// example, with name "Click" and a type listing "click", an item named "Click" is returned.
    /// </summary>
    private Item ResolveControlEvent(string controlTypeName, Guid eventGuid, string eventName, ReferenceType asType = null)
    {
      if (!string.IsNullOrEmpty(controlTypeName))
      {
        var controlTypeInfo = ControlTypeExplorer.ControlTypes[controlTypeName];

        if (controlTypeInfo != null)
        {
          foreach (var ev in controlTypeInfo.Events)
          {
            if (string.IsNullOrEmpty(eventName) || ev.Equals(eventName, StringComparison.OrdinalIgnoreCase))
              return new Item(asType ?? ReferenceType.ControlEvent, eventGuid, eventName);
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Two routes are tried in order: a method of the control's type in the control type catalogue,
    /// and, failing that, a method on a data source of the view that holds the control.
    /// </summary>
    private Item ResolveControlMethod(Reference reference)
    {
      var controlReference = reference.Parent;

      if (controlReference != null && controlReference.ReferenceType == ReferenceType.Control)
      {
        var controlTypeName = controlReference.SubType as string;

        if (!string.IsNullOrEmpty(controlTypeName))
        {
          var controlTypeInfo = ControlTypeExplorer.ControlTypes[controlTypeName];
          // The method name match is case-insensitive and the first match is taken; an unknown
          // control type makes ctm null through the null-conditional.
          var ctm = controlTypeInfo?.Methods.FirstOrDefault(x => string.Equals(x.Name, reference.Name, StringComparison.OrdinalIgnoreCase));
          if (ctm != null)
          {
            return new Item(ReferenceType.ControlMethod, ctm.Guid, ctm.Name, ctm.DisplayName);
          }
        }

        // The source fallback only applies when the control sits directly under a View or
        // ViewInstance reference.
        if (controlReference.Parent != null &&
          (controlReference.Parent.ReferenceType == ReferenceType.View || controlReference.Parent.ReferenceType == ReferenceType.ViewInstance))
        {
          View view = null;

          if (controlReference.Parent.ReferenceType == ReferenceType.View)
          {
            view = GetViewDefinition(controlReference.Parent.Guid, controlReference.Parent.Name);
          }
          else if (controlReference.Parent.ReferenceType == ReferenceType.ViewInstance)
          {
            AreaItem areaItem;
            view = GetViewInstance(controlReference.Parent, out areaItem);
          }

          var guid = Guid.Empty;
          // The control is looked up in the view by the control reference's GUID; a missing view
          // leaves control null, guid stays empty, and null is returned.
          var control = view?.Controls[controlReference.Guid];

          // When it's a composite control, make sure to set the correct source object
          if (control != null)
          {
            // For a composite control, the first reference usage whose target is an Action, or
            // lies inside one, decides the source. An action whose ItemState is None selects the
            // display SmartObject property. Any other state stops the search and leaves guid
            // empty.
            if (control.Properties.GetBoolean("ISCOMPOSITE", false))
            {
              foreach (var refItem in reference.Items)
              {
                var obj = refItem?.Item?.Target as BaseObject;

                if (obj != null)
                {
                  var action = obj as Action ?? obj.FindContainerOfType<Action>();

                  if (action != null)
                  {
                    if (action.ItemState != ActionItemState.None)
                      break;

                    guid = control.Properties.GetGuid("DISPLAYSO", Guid.Empty);
                    break;
                  }
                }
              }
            }

            // Reached for non-composite controls, for composite ones whose action was not in the
            // None state, and when the display property is empty; the association SmartObject
            // property is then used.
            if (guid == Guid.Empty)
              guid = control.Properties.GetGuid("ASSOCIATIONSO", Guid.Empty);
          }

          // Resolves against a non-primary view source whose context ID equals the control GUID
          // and whose source ID equals the chosen SmartObject GUID.
          if (guid != Guid.Empty)
            return ResolveSourceMethod(view, controlReference.Parent, reference, false, controlReference.Guid, guid);
        }
      }

      return null;
    }

    /// <summary>
    /// Looks the control type up by name only; an empty name or an unknown type gives null.
    /// </summary>
    private Item ResolveControlType(Reference reference)
    {
      ControlTypeInfo controlTypeInfo = null;

      if (!string.IsNullOrEmpty(reference.Name))
        controlTypeInfo = ControlTypeExplorer.ControlTypes[reference.Name];

      if (controlTypeInfo != null)
      {
        return new Item { ReferenceType = ReferenceType.ControlType, Guid = controlTypeInfo.Guid, Name = controlTypeInfo.Name };
      }

      return null;
    }

    /// <summary>
    /// Needs a property name and a parent SubType; the parent SubType's string form is used as the
    /// control type name.
    /// </summary>
    private Item ResolveControlProperty(Reference reference)
    {
      if (!string.IsNullOrEmpty(reference.Name) && reference.Parent != null && reference.Parent.SubType != null)
        return ResolveControlTypeProperty(reference.Parent.SubType.ToString(), reference.Name);

      return null;
    }

    /// <summary>
    /// A Control parent with a SubType supplies the type name from that SubType. Otherwise the
    /// parent's own Name is used, which covers parents such as control type references and also
    /// Control parents with no SubType.
    /// </summary>
    private Item ResolveControlTypeProperty(Reference reference)
    {
      if (!string.IsNullOrEmpty(reference.Name) && reference.Parent != null)
      {
        var controlReference = reference.Parent;

        if (controlReference.ReferenceType == ReferenceType.Control && controlReference.SubType != null)
          return ResolveControlTypeProperty(controlReference.SubType.ToString(), reference.Name);
        else if (!string.IsNullOrEmpty(controlReference.Name))
          return ResolveControlTypeProperty(controlReference.Name, reference.Name);
      }

      return null;
    }

    /// <summary>
    /// The property list is searched only when the type's Properties string is non-empty. The
    /// returned item has an empty GUID, the property ID as name, and the catalogue property
    /// attached as its data.
    /// </summary>
    private Item ResolveControlTypeProperty(string controlTypeName, string propertyName)
    {
      if (!string.IsNullOrEmpty(controlTypeName) && !string.IsNullOrEmpty(propertyName))
      {
        var controlTypeInfo = ControlTypeExplorer.ControlTypes[controlTypeName];

        if (controlTypeInfo != null && !string.IsNullOrEmpty(controlTypeInfo.Properties))
        {
          foreach (var ctp in controlTypeInfo.ControlTypeProperties)
          {
            // IDs are compared case-insensitively and the first match is returned.
            if (ctp.ID.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
              return new Item(ReferenceType.ControlTypeProperty, Guid.Empty, ctp.ID, ctp.DisplayName, ctp);
          }
        }
      }

      return null;
    }

    /// <summary>
    /// The parent must be a ControlMethod reference whose own parent, the control, carries a
    /// SubType. That SubType names the control type and the parent's Name names the method.
    /// </summary>
    private Item ResolveControlTypeMethodParameter(Reference reference)
    {
      if (!string.IsNullOrEmpty(reference.Name) && reference.Parent != null)
      {
        var controlTypeMethodReference = reference.Parent;

        if (controlTypeMethodReference.ReferenceType == ReferenceType.ControlMethod && controlTypeMethodReference.Parent != null &&
          controlTypeMethodReference.Parent.SubType != null)
          return ResolveControlTypeMethodParameter(controlTypeMethodReference.Parent.SubType.ToString(),
            controlTypeMethodReference.Name, reference.Name);
      }

      return null;
    }

    /// <summary>
    /// Every method with a matching name is searched for the parameter, not just the first, so a
    /// parameter on a later method of the same name is still found. A null parameterName never
    /// matches.
    /// </summary>
    private Item ResolveControlTypeMethodParameter(string controlTypeName, string methodName, string parameterName)
    {
      if (!string.IsNullOrEmpty(controlTypeName) && !string.IsNullOrEmpty(methodName))
      {
        var controlTypeInfo = ControlTypeExplorer.ControlTypes[controlTypeName];

        if (controlTypeInfo != null)
        {
          foreach (var m in controlTypeInfo.Methods)
          {
            if (m.Name.Equals(methodName, StringComparison.OrdinalIgnoreCase))
            {
              foreach (var p in m.Parameters)
              {
                if (p.Name.Equals(parameterName, StringComparison.OrdinalIgnoreCase))
                  return new Item(ReferenceType.ControlTypeMethodParameter, Guid.Empty, p.Name, p.DisplayName, p);
              }
            }
          }
        }
      }

      return null;
    }

    /// <summary>
    /// For a ControlMethod parent the grandparent is a control, so the type name is its SubType.
    /// For a ControlTypeMethod parent the grandparent is a control type, so its Name is used. Both
    /// paths still need the grandparent's SubType to be non-null.
    /// </summary>
    private Item ResolveControlTypeMethodResult(Reference reference)
    {
      if (reference.Parent != null)
      {
        var controlTypeMethodReference = reference.Parent;

        if (controlTypeMethodReference.ReferenceType == ReferenceType.ControlMethod ||
          controlTypeMethodReference.ReferenceType == ReferenceType.ControlTypeMethod)
        {
          if (controlTypeMethodReference.Parent != null && controlTypeMethodReference.Parent.SubType != null)
          {
            var controlTypeName = controlTypeMethodReference.ReferenceType == ReferenceType.ControlMethod ?
              controlTypeMethodReference.Parent.SubType.ToString() :
              controlTypeMethodReference.Parent.Name;

            var methodName = controlTypeMethodReference.Name;

            return ResolveControlTypeMethodResult(controlTypeName, methodName);
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Only methods with a known return type have a result item. The item is named with the fixed
    /// result constant, not the method name, keeps the method's GUID and display name, and carries
    /// the return type as its data.
    /// </summary>
    private Item ResolveControlTypeMethodResult(string controlTypeName, string methodName)
    {
      if (!string.IsNullOrEmpty(controlTypeName) && !string.IsNullOrEmpty(methodName))
      {
        var controlTypeInfo = ControlTypeExplorer.ControlTypes[controlTypeName];

        if (controlTypeInfo != null)
        {
          foreach (var m in controlTypeInfo.Methods)
          {
            if (m.Name.Equals(methodName, StringComparison.OrdinalIgnoreCase) && m.ReturnType != FormsDataType.Unknown)
              return new Item(ReferenceType.ControlTypeMethodResult, m.Guid, CONTROL_METHOD_RESULT, m.DisplayName, m.ReturnType);
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Resolution is skipped when the parent reference is already marked Missing. A Form parent is
    /// looked up as a form, and every other parent type is looked up as a view.
    /// </summary>
    private Item ResolveControlExpression(Reference reference)
    {
      if (reference.Parent != null && reference.Parent.ReferenceStatus != ReferenceStatus.Missing)
      {
        IExpressionContainer expressionContainer;

        var parentReference = reference.Parent;

        if (parentReference.ReferenceType == ReferenceType.Form)
          expressionContainer = GetFormDefinition(parentReference.Guid, parentReference.Name);
        else
          expressionContainer = GetViewDefinition(parentReference.Guid, parentReference.Name);

        if (expressionContainer != null)
        {
          // Expressions are found by the reference GUID in the container's expression collection.
          var expression = expressionContainer.Expressions[reference.Guid];

          if (expression != null)
            return new Item(ReferenceType.ControlExpression, expression.Guid, expression.Name, expression.DisplayName, expression);
        }
      }

      return null;
    }

    /// <summary>
    /// Standard form events are looked up first in the control type catalogue under the form type
    /// name and typed as FormEvent. Only when that fails is the form definition's own event
    /// collection searched by GUID.
    /// </summary>
    private Item ResolveFormEvent(Reference reference)
    {
      var item = ResolveControlEvent(FORM, reference.Guid, reference.Name, ReferenceType.FormEvent);

      if (item == null)
      {
        var formReference = reference.Parent;

        if (formReference != null && formReference.ReferenceType == ReferenceType.Form)
        {
          var form = GetFormDefinition(formReference.Guid, formReference.Name);

          if (form != null)
          {
            if (form.Events.Contains(reference.Guid))
            {
              var e = form.Events[reference.Guid];
              // This fallback item sets only GUID and name from the form's event, with no
              // reference type or display name.
              item = new Item { Guid = e.Guid, Name = e.Name };
            }
          }
        }
      }

      return item;
    }

    private Item ResolveFunction(Reference reference)
    {
      // The function list is fetched from the forms manager once and kept in _functions for later
      // calls.
      if (_functions == null)
        _functions = Analyzer.FormsManager.GetFunctions();

      Function function = null;

      if (!string.IsNullOrEmpty(reference.Name))
        function = _functions.Functions[reference.Name];

      if (function != null)
        return new Item { ReferenceType = ReferenceType.Function, Guid = function.Guid, Name = function.Name };

      return null;
    }

    /// <summary>
    /// Walks up the reference's ancestors. At each View or ViewInstance ancestor it loads the view
    /// and scans every field of every source for the reference GUID. The first matching field gives
    /// the item, and its data type becomes SubType.
    /// </summary>
    private Item ResolveSourceField(Reference reference)
    {
      var parentReference = reference.Parent;
      View view = null;

      while (parentReference != null)
      {
        if (parentReference.ReferenceType == ReferenceType.View)
        {
          view = GetViewDefinition(parentReference.Guid, parentReference.Name);
        }
        else if (parentReference.ReferenceType == ReferenceType.ViewInstance)
        {
          AreaItem areaItem;
          view = GetViewInstance(parentReference, out areaItem);
        }

        if (view != null && view.Sources != null)
        {
          foreach (Source s in view.Sources)
          {
            foreach (Field f in s.Fields)
            {
              var fieldGuid = f.Guid;

              if (fieldGuid.Equals(reference.Guid))
              {
                return new Item { Guid = f.Guid, Name = f.Name, DisplayName = f.FieldDisplayName, SubType = f.DataType };
              }
            }
          }
        }

        parentReference = parentReference.Parent;
      }

      return null;
    }

    /// <summary>
    /// System variables are matched by name only, so the item has an empty GUID. The variable's
    /// data type is passed to the item along with its name and display name.
    /// </summary>
    private Item ResolveSystemVariable(Reference reference)
    {
      Item item = null;

      if (!string.IsNullOrEmpty(reference.Name))
      {
        var systemVariable = SystemVariables[reference.Name];

        if (systemVariable != null)
          item = new Item(ReferenceType.SystemVariable, Guid.Empty, systemVariable.Name, systemVariable.DisplayName, null, systemVariable.DataType);
      }

      return item;
    }

    private Item ResolveTheme(Reference reference)
    {
      // The theme list is fetched from the forms manager once and cached in _themes.
      if (_themes == null)
        _themes = Analyzer.FormsManager.GetThemes();

      Theme theme;

      // A non-empty GUID is the only key used, with no fallback to name; the name is used only
      // when the GUID is empty.
      if (!reference.Guid.Equals(Guid.Empty))
        theme = _themes.Themes[reference.Guid];
      else
        theme = _themes.Themes[reference.Name];

      if (theme != null)
        return new Item { ReferenceType = ReferenceType.Theme, Guid = theme.Guid, Name = theme.Name };

      return null;
    }

    private Item ResolveValidationPattern(Reference reference)
    {
      // The pattern list is fetched once and cached. Unlike themes, a GUID lookup that fails still
      // falls back to the name when one is given.
      if (_validationPatterns == null)
        _validationPatterns = Analyzer.FormsManager.GetValidationPatterns();

      ValidationPattern pattern = null;

      if (reference.Guid != Guid.Empty)
        pattern = _validationPatterns.ValidationPatterns[reference.Guid];

      if (pattern == null && !string.IsNullOrEmpty(reference.Name))
        pattern = _validationPatterns.ValidationPatterns[reference.Name];

      if (pattern != null)
        return new Item { ReferenceType = ReferenceType.ValidationPattern, Guid = pattern.Guid, Name = pattern.Name };

      return null;
    }

    /// <summary>
    /// Three sources are tried in order: standard view events from the catalogue under the view
    /// type name; the view definition's own events by GUID; and, for a view bound to a SmartObject,
    /// an object method with the event's name. The last two need a View parent.
    /// </summary>
    private Item ResolveViewEvent(Reference reference)
    {
      var item = ResolveControlEvent(VIEW, reference.Guid, reference.Name, ReferenceType.ViewEvent);

      if (item == null)
      {
        var parentReference = reference.Parent;

        if (parentReference != null && parentReference.ReferenceType == ReferenceType.View)
        {
          var view = GetViewDefinition(parentReference.Guid, parentReference.Name);

          if (view != null)
          {
            if (view.Events.Contains(reference.Guid))
            {
              var e = view.Events[reference.Guid];
              item = new Item { Guid = e.Guid, Name = e.Name };
            }
            else
            {
              var source = view.Source;
              Guid id;

              // The view's source must be a SmartObject whose source ID parses as a GUID. That
              // GUID becomes the Object reference for a temporary pair whose child names the
              // method after the event.
              if (source != null && source.SourceType == ViewSourceType.SmartObject
                && GuidHelper.TryParse(source.SourceID, out id))
              {
                var parent = new Reference { ReferenceType = ReferenceType.Object, Guid = id };
                var child = new Reference { ReferenceType = ReferenceType.ObjectMethod, Name = reference.Name };
                parent.Children.Add(child);

                // The temporary child is resolved through the analyzer, so whichever resolver is
                // registered for ObjectMethod handles it.
                item = Analyzer.Resolve(child);
              }
            }
          }
        }
      }

      return item;
    }

    /// <summary>
    /// Applies only under a View or ViewInstance parent. Built-in view methods known to FormsHelper
    /// are built locally. Any other name is resolved as a method of the view's primary data source.
    /// </summary>
    private Item ResolveViewMethod(Reference reference)
    {
      Item item = null;
      var parentReference = reference.Parent;

      if (parentReference != null && (parentReference.ReferenceType == ReferenceType.View || parentReference.ReferenceType == ReferenceType.ViewInstance))
      {
        Utilities.Item viewSystemItem = FormsHelper.GetViewSystemItem(reference.Name);

        if (viewSystemItem != null)
        {
          // Built-in methods get the analyzer's not-applicable GUID since they have no authored
          // definition.
          item = new Item {Guid = SourceCode.Forms.Utilities.Design.Analyzer.NotApplicableGuid, Name = reference.Name, DisplayName = viewSystemItem.DisplayName};
          foreach (var utilitiesItem1 in viewSystemItem.Items)
          {
            var utilitiesItem = utilitiesItem1;
            ReferenceType referenceType;
            // Optional method properties become ObjectMethodInput children and every other system
            // item becomes an ObjectMethodParameter child.
            if (utilitiesItem.ItemType == ItemType.MethodOptionalProperty)
              referenceType = ReferenceType.ObjectMethodInput;
            else
              referenceType = ReferenceType.ObjectMethodParameter;
            item.Children.Add(new Item
            {
              ReferenceType = referenceType,
              Name = utilitiesItem.Name,
              DisplayName = utilitiesItem.DisplayName,
            });
          }
        }
        else
          item = ResolveSourceMethod(parentReference, reference);
      }

      return item;
    }

    /// <summary>
    /// Picks the view from a View or ViewInstance reference. Any other type leaves the view null,
    /// and the overload below then returns null.
    /// </summary>
    private Item ResolveSourceMethod(Reference viewReference, Reference methodReference)
    {
      if (viewReference == null)
        throw new ArgumentNullException("viewReference");

      if (methodReference == null)
        throw new ArgumentNullException("methodReference");

      View view = null;

      if (viewReference.ReferenceType == ReferenceType.View)
        view = GetViewDefinition(viewReference.Guid, viewReference.Name);
      else if (viewReference.ReferenceType == ReferenceType.ViewInstance)
      {
        AreaItem areaItem;
        view = GetViewInstance(viewReference, out areaItem);
      }

      // default to primary source
      return ResolveSourceMethod(view, viewReference, methodReference, true, Guid.Empty, Guid.Empty);
    }

    /// <summary>
    /// Finds the first source whose primary flag equals isPrimarySource and whose context and
    /// source IDs match the filters; an empty filter GUID matches any source. For example, empty
    /// GUIDs with isPrimarySource true select the primary source. The search ends at the first
    /// match even when the resolver then returns null.
    /// </summary>
    private Item ResolveSourceMethod(View view, Reference viewReference, Reference methodReference, bool isPrimarySource, Guid sourceContextGuid, Guid sourceGuid)
    {
      if (viewReference == null)
        throw new ArgumentNullException("viewReference");

      if (methodReference == null)
        throw new ArgumentNullException("methodReference");

      if (view != null)
      {
        foreach (Source source in view.Sources)
        {
          Guid contextId;
          Guid sourceId;

          var isContextMatch = sourceContextGuid == Guid.Empty || (sourceContextGuid != Guid.Empty && GuidHelper.TryParse(source.ContextID, out contextId) && sourceContextGuid == contextId);
          var isSourceMatch = sourceGuid == Guid.Empty || (sourceGuid != Guid.Empty && GuidHelper.TryParse(source.SourceID, out sourceId) && sourceGuid == sourceId);
          Guid objectId;

          if (source.IsPrimary == isPrimarySource && isContextMatch && isSourceMatch && GuidHelper.TryParse(source.SourceID, out objectId))
          {
            IResolver resolver;

            // The analyzer's registered Object resolver is reused when present; otherwise a fresh
            // SmartObjectResolver is created and initialized with this analyzer.
            if (!Analyzer.ResolverInstances.TryGetValue(ReferenceType.Object, out resolver))
            {
              resolver = new SmartObjectResolver();
              resolver.Initialize(Analyzer);
            }

            // The caller's method reference is copied under a new Object reference that carries
            // the source's object GUID and names. The caller's reference is not placed in that
            // tree.
            var objectReference = new Reference
            {
              ReferenceType = ReferenceType.Object,
              Guid = objectId,
              Name = source.SourceName,
              DisplayName = source.SourceDisplayName
            };

            var objectMethodReference = new Reference
            {
              ReferenceType = ReferenceType.ObjectMethod,
              Guid = methodReference.Guid,
              Name = methodReference.Name,
              DisplayName = methodReference.DisplayName
            };

            objectReference.Children.Add(objectMethodReference);

            // Resolve method reference on object
            var item = resolver.Resolve(objectMethodReference);

            // The result is retyped to the caller's reference type, so a view or control method
            // keeps its own type rather than ObjectMethod.
            if (item != null)
              item.ReferenceType = methodReference.ReferenceType;

            return item;
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Only built-in form methods known to FormsHelper resolve; every other name, or a parent that
    /// is not a Form, gives null. Every system item becomes an ObjectMethodParameter child.
    /// </summary>
    private Item ResolveFormMethod(Reference reference)
    {
      Item item = null;
      var parentReference = reference.Parent;

      if (parentReference != null && parentReference.ReferenceType == ReferenceType.Form)
      {
        Utilities.Item formSystemItem = FormsHelper.GetFormSystemItem(reference.Name);

        if (formSystemItem != null)
        {
          item = new Item {Guid = SourceCode.Forms.Utilities.Design.Analyzer.NotApplicableGuid, Name = reference.Name, DisplayName = formSystemItem.DisplayName};
          foreach (var utilitiesItem in formSystemItem.Items)
          {
            item.Children.Add(new Item
            {
              ReferenceType = ReferenceType.ObjectMethodParameter,
              Name = utilitiesItem.Name,
              DisplayName = utilitiesItem.DisplayName,
            });
          }
        }
      }

      return item;
    }

    #endregion

    #region Internal Methods

    /// <summary>
    /// Resets an item
    /// </summary>
    /// <param name="instance">Base object instance</param>
    internal void Reset(BaseObject instance)
    {
      // A null instance throws; otherwise the validation status returns to None and the messages
      // are cleared, leaving the instance unvalidated.
      if (instance == null)
        throw new ArgumentNullException("instance");

      instance.Validation.Status = ValidationStatus.None;
      instance.Validation.Messages.Clear();
    }

    /// <summary>
    /// Builds an error message from the specified reference as, type, status, GUID, name, and display name fragments in CSV format.
    /// </summary>
    /// <param name="referenceAs">One of the <see cref="ReferenceAs"/> constants.</param>
    /// <param name="reference">Reference to build error message from.</param>
    /// <returns>CSV formatted error message.</returns>
    internal static string BuildReferenceErrorMessage(ReferenceAsBase referenceAs, Reference reference)
    {
      return BuildReferenceErrorMessage(
        referenceAs,
        reference.ReferenceType,
        reference.ReferenceStatus,
        reference.Guid,
        reference.Name,
        reference.DisplayName);
    }

    /// <summary>
    /// Builds a reference error message as CSV.
    /// </summary>
    /// <param name="referenceAs">Reference type.</param>
    /// <param name="referenceType">Reference type.</param>
    /// <param name="referenceStatus">Reference status.</param>
    /// <param name="referenceGuid">Reference GUID.</param>
    /// <param name="referenceName">Reference name.</param>
    /// <param name="referenceDisplayName">Reference display name.</param>
    /// <returns>Reference CSV error message.</returns>
    internal static string BuildReferenceErrorMessage(ReferenceAsBase referenceAs, ReferenceTypeBase referenceType, ReferenceStatus referenceStatus, Guid referenceGuid, string referenceName, string referenceDisplayName)
    {
      // An empty GUID becomes an empty field. A name or display name equal to the literal compared
      // here also becomes empty, so those fields are blank in the record. The six fields are
      // ordered: referenced-as, type, status, GUID, name, display name.
      var referenceGuidValue = referenceGuid == Guid.Empty ? String.Empty : referenceGuid.ToString();
      var referenceNameValue = referenceName == "___(N\\A)___" ? String.Empty : referenceName;
      var referenceDisplayNameValue = referenceDisplayName == "___(N\\A)___" ? String.Empty : referenceDisplayName;
      return CsvHelper.BuildRecord(new[] { (string)referenceAs, referenceType.ToString(), referenceStatus.ToString(), referenceGuidValue, referenceNameValue, referenceDisplayNameValue });
    }

    /// <summary>
    /// Builds a validation error message in CSV format.
    /// </summary>
    /// <param name="propertyName">Name of the property that failed validation.</param>
    /// <param name="errorState">Value indicating whether the failure is an error or warning.</param>
    /// <returns>Validation error message in CSV format.</returns>
    internal static string BuildValidationErrorMessage(string propertyName, string errorState)
    {
      // The record leads with the validation error token, followed by the property name and the
      // error state.
      return CsvHelper.BuildRecord(new[] { VALIDATION_ERROR_NAME_TOKEN, propertyName, errorState });
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Results are memoized per name in _controlTypeItems. An unknown type name is cached too, as
    /// an empty collection. A known type gives one ControlType item whose children are its
    /// properties, then its methods, then its events.
    /// </summary>
    private ItemCollection BuildControlTypeItems(string name)
    {
      ItemCollection ci;

      if (_controlTypeItems.TryGetValue(name, out ci))
        return ci;

      ci = new ItemCollection();
      var controlTypeInfo = ControlTypeExplorer.ControlTypes[name];

      if (controlTypeInfo != null)
      {
        var controlItem = new Item { ReferenceType = ReferenceType.ControlType, Guid = controlTypeInfo.Guid, Name = controlTypeInfo.Name };

        // build control type properties
        ci.Add(controlItem);

        foreach (var ctp in controlTypeInfo.ControlTypeProperties)
        {
          // Property items carry the not-applicable GUID, since catalogue properties are keyed by
          // ID rather than GUID.
          var controlTypePropertyItem = new Item(ReferenceType.ControlTypeProperty, Analyzer.NotApplicableGuid, ctp.ID, ctp.DisplayName);

          controlItem.Children.Add(controlTypePropertyItem);
        }

        // build control type methods
        foreach (var ctm in controlTypeInfo.Methods)
        {
          var controlTypeMethodItem = new Item(ReferenceType.ControlTypeMethod, ctm.Guid, ctm.Name, ctm.DisplayName);

          foreach (var ctmp in ctm.Parameters)
          {
            var parameterItem = new Item(ReferenceType.ControlTypeMethodParameter, ctmp.Guid, ctmp.Name, ctmp.DisplayName);

            controlTypeMethodItem.Children.Add(parameterItem);
          }

          // A result child is added only for methods with a known return type; it shares the
          // method's GUID and uses the fixed result name.
          if (ctm.ReturnType != FormsDataType.Unknown)
          {
            var resultItem = new Item(ReferenceType.ControlTypeMethodResult, ctm.Guid, CONTROL_METHOD_RESULT, ctm.DisplayName, null, ctm.ReturnType);

            controlTypeMethodItem.Children.Add(resultItem);
          }

          controlItem.Children.Add(controlTypeMethodItem);
        }

        // build control type events
        foreach (var eventName in controlTypeInfo.Events)
        {
          // Events have no GUID in the catalogue, so their items carry an empty GUID and the event
          // name.
          var controlTypeEventItem = new Item(ReferenceType.ControlTypeEvent, Guid.Empty, eventName);

          controlItem.Children.Add(controlTypeEventItem);
        }
      }

      _controlTypeItems[name] = ci;
      return ci;
    }

    /// <summary>
    /// Finds the Object reference for a view's primary SmartObject. First the view's
    /// PrimarySmartObject source child is located. Then the cached references are searched for an
    /// Object reference that already has a usage pointing at that source. Failing both, the
    /// reference is built from the view definition's data source.
    /// </summary>
    private Reference GetObjectReference(Reference viewReference)
    {
      if (viewReference == null)
        throw new ArgumentNullException("viewReference");

      Reference objectReference = null;

      // try to find source reference
      Reference sourceReference = null;

      foreach (var child in viewReference.Children)
      {
        // Only Source children whose SubType is a ViewSourceContextType equal to
        // PrimarySmartObject qualify; the first one is taken.
        if (child.ReferenceType == ReferenceType.Source && child.SubType is ViewSourceContextType && (ViewSourceContextType)child.SubType == ViewSourceContextType.PrimarySmartObject)
        {
          sourceReference = child;
          break;
        }
      }

      if (sourceReference != null)
      {
        // enumerate cached references to find object reference connected to source reference
        foreach (Reference globalReference in _references)
        {
          if (globalReference.ReferenceType == ReferenceType.Object)
          {
            foreach (var item in globalReference.Items)
            {
              // If an associated references is already cached, grab it and break out of this loop
              if (item.Item != null && item.Item.Reference == sourceReference)
              {
                objectReference = globalReference;
                break;
              }
            }
          }

          // If an associated references is already cached, break this loop too
          if (objectReference != null)
            break;
        }
      }

      // no associated reference found, create a new one based on view data source
      if (objectReference == null)
      {
        var viewDefinition = GetViewDefinition(viewReference.Guid, viewReference.Name);

        if (viewDefinition != null)
        {
          var source = viewDefinition.Source;
          Guid objectId;

          if (source != null && source.SourceType == ViewSourceType.SmartObject && GuidHelper.TryParse(source.SourceID, out objectId))
          {
            // The shared reference context is asked first so that an Object reference already
            // known there is reused rather than duplicated.
            objectReference = Analyzer.ReferenceContext.Get(ReferenceType.Object, objectId);

            if (objectReference == null)
            {
              objectReference = new Reference
              {
                ReferenceType = ReferenceType.Object,
                Guid = objectId,
                Name = source.SourceName,
                DisplayName = source.SourceDisplayName
              };

              // Add SmartObject reference to global reference list
              _references.Add(objectReference);

              // A new reference is stored both in the local list and in the shared context, so
              // later calls find it through either search.
              Analyzer.ReferenceContext.Set(objectReference);
            }
          }
        }
      }

      return objectReference;
    }

    /// <summary>
    /// Climbs past any chain of Expression parents and returns the first ancestor that is not an
    /// expression. For example, an item under Expression, Expression, then Rule returns the Rule
    /// item.
    /// </summary>
    private Item GetExpressionParent(Item item)
    {
      var itemReference = item;

      while (itemReference.Parent.ReferenceType == ReferenceType.Expression)
        itemReference = itemReference.Parent;

      return itemReference.Parent;
    }

    private Reference GetExpressionParentReference(Item item)
    {
      return GetExpressionParent(item).Reference;
    }

    /// <summary>
    /// Only Control, ControlExpression, FormParameter, Source and ViewParameter references get a
    /// parent; other types return null. With neither an instance nor a subform GUID, the
    /// expression's own container supplies the type and GUID to look up in the reference context.
    /// Otherwise a view instance or subform reference is ensured for the expression source.
    /// </summary>
    private Reference GetExpressionParentReference(ReferenceType referenceType, Guid subFormGuid, Guid instanceGuid, Item item)
    {
      Reference parentReference = null;
      var parent = GetExpressionContainer(item);

      if (parent != null)
      {
        if (referenceType == ReferenceType.Control || referenceType == ReferenceType.ControlExpression || referenceType == ReferenceType.FormParameter || referenceType == ReferenceType.Source || referenceType == ReferenceType.ViewParameter)
        {
          if (instanceGuid == Guid.Empty && subFormGuid == Guid.Empty)
          {
            ReferenceType type;
            Guid parentGuid;
            var form = parent as Form;

            if (form != null)
            {
              type = ReferenceType.Form;
              parentGuid = form.Guid;
            }
            else
            {
              // Any container that is not a Form is taken to be a View here.
              var view = (View)parent;
              type = ReferenceType.View;
              parentGuid = view.Guid;
            }

            parentReference = Analyzer.ReferenceContext.Get(type, parentGuid);
          }
          else
          {
            // Try to resolve parent view instance
            parentReference = EnsureViewInstanceOrSubformReference(SFReferenceAs.PropertyExpressionSource, item, subFormGuid, instanceGuid);
          }
        }
      }

      return parentReference;
    }

    #endregion
  }

  #endregion
}
