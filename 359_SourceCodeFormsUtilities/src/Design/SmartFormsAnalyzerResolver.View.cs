/*
 * Walks a view's authoring object model in a fixed order: parameters, sources and their fields,
 * controls, canvas layouts, validation groups, expressions and states. For each node it builds an
 * analysis item and reference under its parent. Each visitor resets the node, checks required
 * values, creates the item and reference, and marks its parent when the node's validation status
 * is Error. In GetReferences mode, sources, fields, controls and layout items also register
 * reference relationships. Their accessors, Rebind and Unbind delegates edit the authoring object
 * directly, so reference edits go back into the view. Mode, Analyzer and the root reference stored
 * by the view visitor are shared by every overload.
 */
namespace SourceCode.Forms.Utilities.Design
{
    using Property = SourceCode.Forms.Authoring.Property;
    using PropertyCollection = SourceCode.Forms.Authoring.PropertyCollection;

  #region using ...
  using System;
  using SourceCode.Forms.Authoring;
  using SourceCode.Framework;
  using View = SourceCode.Forms.Authoring.View;
  #endregion

  public partial class SmartFormsAnalyzerResolver : IAnalyzer, IDisposable, IResolver
  {
    #region IVisitor Members ...

    #region View ...

    /// <summary>
    /// Entry point of the walk; the view gets no parent item or reference, so its item and
    /// reference become the root that every nested visitor hangs under.
    /// </summary>
    private void Visit(View instance)
    {
      if (instance == null)
      {
        throw new ArgumentNullException("instance");
      }

      // Clears earlier validation state first, so messages from a previous pass don't pile up on a
      // re-run; every visitor below does the same before its own checks.
      Reset(instance);

      // required validation of Name
      if (String.IsNullOrEmpty(instance.Name))
      {
        string message = BuildValidationErrorMessage(NAME, VALIDATION_REQUIRED_TOKEN);
        instance.Validation.AddState(ValidationStatus.Error);
        instance.Validation.AddMessage(message);
      }

      // Must come before the indexer lookup below, which expects a control keyed by the view's own
      // Guid in its Controls collection.
      EnsureControlForInstance(instance);

      // The view's own control mirrors the view's name, both on the control and in its name
      // property, so the two stay in step on every pass.
      Control control = instance.Controls[instance.Guid];
      control.Name = instance.Name;
      control.Properties[CONTROL_NAME_PROPERTY_NAME] = instance.Name;

      Item currentItem;
      Reference currentReference;
      // The ReferenceType.View value is passed twice, and both parent arguments are null because
      // the view is the top of the tree.
      this.EnsureCurrentItemAndReference(
          instance,
          ReferenceType.View,
          ReferenceType.View,
          instance.Guid,
          instance.Name,
          instance.DisplayName,
          null,
          null,
          out currentItem,
          out currentReference);

      // store root reference for convinience
      this._rootReference = currentReference;

      // Unlike the source, field and control visitors, the view does not return on error; its
      // children are still visited so their own problems are reported as well.
      if (instance.Validation.Status == ValidationStatus.Error)
      {
        this.AnnotateParent(currentReference, ReferenceStatus.Error, currentItem);
      }

      // Primes the analyzer's cache for this view's Guid and name before any child visitor runs.
      this.Analyzer.EnsureCache(instance, instance.Guid, instance.Name);

      // Visit view properties in order ...
      foreach (ViewParameter parameter in instance.Parameters)
      {
        this.Visit(parameter, currentItem, currentReference);
      }

      foreach (Source source in instance.Sources)
      {
        this.Visit(source, currentItem, currentReference);
      }

      foreach (Control c in instance.Controls)
      {
        this.Visit(c, currentItem, currentReference);
      }

      if (instance.Canvas != null)
      {
        this.Visit(instance.Canvas, currentItem, currentReference);
      }

      foreach (ValidationGroup group in instance.ValidationGroups)
      {
        this.Visit(group, currentItem, currentReference);
      }

      foreach (ControlExpression expression in instance.Expressions)
      {
        this.Visit(expression, currentItem, currentReference);
      }

      // States are visited as a single collection rather than item by item, and last, after all
      // other children have their items.
      this.Visit(instance.States, currentItem, currentReference);
    }
    #endregion

    #region ViewParameter ...

    /// <summary>
    /// Leaf visitor: a parameter only checks its name and adds its item and reference; it has no
    /// children and creates no relationship.
    /// </summary>
    private void Visit(ViewParameter instance, Item parentItem, Reference parentReference)
    {
      if (instance == null)
      {
        throw new ArgumentNullException("instance");
      }

      if (parentItem == null)
      {
        throw new ArgumentNullException("parentItem");
      }

      // The parent reference may be null outside GetReferences mode, because references are only
      // linked up in that mode; every child visitor keeps this rule.
      if ((this.Mode == VisitorMode.GetReferences) && (parentReference == null))
      {
        throw new ArgumentNullException("parentReference");
      }

      Reset(instance);

      // required validation of Name
      if (String.IsNullOrEmpty(instance.Name))
      {
        string message = BuildValidationErrorMessage(NAME, VALIDATION_REQUIRED_TOKEN);
        instance.Validation.AddState(ValidationStatus.Error);
        instance.Validation.AddMessage(message);
      }

      Item currentItem;
      Reference currentReference;
      this.EnsureCurrentItemAndReference(instance, ReferenceType.ViewParameter,
          instance.Guid, instance.Name, instance.DisplayName,
          parentItem, parentReference,
          out currentItem, out currentReference);

      if (instance.Validation.Status == ValidationStatus.Error)
      {
        this.AnnotateParent(currentReference, ReferenceStatus.Error, currentItem);
      }
    }

    #endregion

    #region Source ...

    /// <summary>
    /// A source needs both Name and SourceID. When either is missing it is marked, its parent is
    /// annotated, and its fields are not visited at all.
    /// </summary>
    private void Visit(Source instance, Item parentItem, Reference parentReference)
    {
      if (instance == null)
      {
        throw new ArgumentNullException("instance");
      }

      if (parentItem == null)
      {
        throw new ArgumentNullException("parentItem");
      }

      if ((this.Mode == VisitorMode.GetReferences) && (parentReference == null))
      {
        throw new ArgumentNullException("parentReference");
      }

      Reset(instance);

      // required validation of Name
      if (String.IsNullOrEmpty(instance.Name))
      {
        string message = BuildValidationErrorMessage(NAME, VALIDATION_REQUIRED_TOKEN);
        instance.Validation.AddState(ValidationStatus.Error);
        instance.Validation.AddMessage(message);
      }

      // required validation of SourceID
      if (String.IsNullOrEmpty(instance.SourceID))
      {
        string message = BuildValidationErrorMessage("SourceID", VALIDATION_REQUIRED_TOKEN);
        instance.Validation.AddState(ValidationStatus.Error);
        instance.Validation.AddMessage(message);
      }

      Item currentItem;
      // objectReference stays null unless a SmartObject source with a parseable SourceID is seen
      // in GetReferences mode; the field visitor skips its property reference when it is null.
      Reference currentReference, objectReference = null;
      // A source passes its ContextType where other nodes pass a type or sub-type, and passes null
      // for the display name.
      this.EnsureCurrentItemAndReference(instance, ReferenceType.Source,
          instance.ContextType, instance.Guid, instance.Name, null,
          parentItem, parentReference,
          out currentItem, out currentReference);

      if (instance.Validation.Status == ValidationStatus.Error)
      {
        this.AnnotateParent(currentReference, ReferenceStatus.Error, currentItem);
        return;
      }

      // The Guid parse failures below are added after the error check above, so they show on the
      // source's validation but do not stop its fields from being visited.
      if (this.Mode == VisitorMode.GetReferences)
      {
        ReferenceItem relationship = null;

        // only view sources support rebinding objects
        if (instance.SourceType == ViewSourceType.SmartObject)
        {
          // context relationship
          if (instance.ContextID != instance.SourceID)
          {
            // The context relationship is only made when the context differs from the source
            // itself; a primary source whose ContextID equals SourceID gets only the object
            // relationship.
            Guid contextGuid;
            if (!GuidHelper.TryParse(instance.ContextID, out contextGuid))
            {
              instance.Validation.AddState(ValidationStatus.Error);
              instance.Validation.Messages.Add(new ValidationError("ContextIDNotValidGuid,Source"));
            }
            else
            {
              // The context target is a control found by Guid alone, so the placeholder text
              // "___(N\\A)___" fills both its name and display name.
              relationship = this.EnsureReference(SFReferenceAs.SourceContext, parentReference, currentItem,
                Guid.Empty, Guid.Empty, ReferenceType.Control, contextGuid, "___(N\\A)___", "___(N\\A)___");
            }
          }

          Guid sourceGuid;
          if (!GuidHelper.TryParse(instance.SourceID, out sourceGuid))
          {
            instance.Validation.AddState(ValidationStatus.Error);
            instance.Validation.Messages.Add(new ValidationError("SourceIDNotValidGuid,Source"));
          }
          else
          {
            // This overload also returns the object reference through its out parameter; the
            // fields of this source hang their property references under it.
            relationship = this.EnsureReference(out objectReference, SFReferenceAs.SourceObject, currentItem,
                 ReferenceType.Object, sourceGuid, instance.SourceName, instance.SourceDisplayName);
          }
        }

        // relationship holds whichever reference was created last, so when both are made the
        // accessors and delegates attach to the object relationship.
        if (relationship != null)
        {
          // The owning view is captured now, because Rebind may run after the source has left the
          // view, when instance.View is null.
          View view = instance.View;
          // Reading gives Guid.Empty when SourceID doesn't parse. Writing also moves ContextID for
          // a primary source, which keeps the ContextID == SourceID rule of primary sources after
          // a rebind.
          relationship.GuidReference = new Accessor<Guid>(
                () =>
                {
                  Guid guid;
                  return GuidHelper.TryParse(instance.SourceID, out guid) ? guid : Guid.Empty;
                },
                value =>
                {
                  instance.SourceID = value.ToString();
                  if (instance.IsPrimary)
                  {
                    instance.ContextID = instance.SourceID;
                  }
                });

          relationship.NameReference = new Accessor<string>(
                () => instance.SourceName,
                value => instance.SourceName = value);

          relationship.DisplayNameReference = new Accessor<string>(
                () => instance.SourceDisplayName,
                value => instance.SourceDisplayName = value);

          // Rebinding points the source at the new object: it re-adds a detached source to its
          // captured view, then copies the Guid and names, with the source's Name set to the
          // target's display name.
          relationship.Rebind = to =>
          {
            // fix object relationship
            if (instance.View == null)
            {
              view.Sources.Add(instance);
            }

            instance.SourceID = to.Guid.ToString();
            instance.Name = to.DisplayName;
            instance.SourceName = to.Name;
            instance.SourceDisplayName = to.DisplayName;
          };

          // Unbinding detaches the source from its view and clears its identity, leaving a source
          // that fails the required-value checks on the next pass.
          relationship.Unbind = () =>
          {
            // remove from view if there
            instance.View.Sources.Remove(instance);
            instance.SourceID = null;
            instance.Name = null;
            instance.SourceName = null;
            instance.SourceDisplayName = null;
          };
        }
      }

      // Fields are visited with the source's item and reference as parent; objectReference is
      // passed separately so their object-property references attach to the bound object instead
      // of the source.
      foreach (Field field in instance.Fields)
      {
        this.Visit(field, currentItem, currentReference, objectReference);
      }
    }
    #endregion

    #region Field ...

    /// <summary>
    /// Validates and registers one source field; in GetReferences mode it may also tie the field to
    /// a property of the object its source is bound to.
    /// </summary>
    private void Visit(Field instance, Item parentItem, Reference parentReference, Reference objectReference)
    {
      if (instance == null)
      {
        throw new ArgumentNullException("instance");
      }

      if (parentItem == null)
      {
        throw new ArgumentNullException("parentItem");
      }

      if ((this.Mode == VisitorMode.GetReferences) && (parentReference == null))
      {
        throw new ArgumentNullException("parentReference");
      }

      Reset(instance);

      // required validation of Name
      if (String.IsNullOrEmpty(instance.Name))
      {
        string message = BuildValidationErrorMessage(NAME, VALIDATION_REQUIRED_TOKEN);
        instance.Validation.AddState(ValidationStatus.Error);
        instance.Validation.AddMessage(message);
      }

      Item currentItem;
      Reference currentReference;
      this.EnsureCurrentItemAndReference(instance, ReferenceType.SourceField,
          instance.DataType, instance.Guid, instance.Name, instance.FieldDisplayName,
          parentItem, parentReference,
          out currentItem, out currentReference);

      if (instance.Validation.Status == ValidationStatus.Error)
      {
        this.AnnotateParent(currentReference, ReferenceStatus.Error, currentItem);
        return;
      }

      // During error analysis only fields of the primary source get property references; fields of
      // other sources still get their item but no relationship.
      bool isErrorAnalysis = Analyzer.IsErrorAnalysis && !instance.Source.IsPrimary;
      if (this.Mode == VisitorMode.GetReferences
        && !isErrorAnalysis
        && objectReference != null)
      {
        ReferenceItem relationship = null;

        // only view sources support rebinding objects - not user field
        // or service broker
        if (instance.Source.SourceType == ViewSourceType.SmartObject)
        {
          // field object property
          relationship = this.EnsureReference(
                            SFReferenceAs.FieldProperty,
                            objectReference,
                            currentItem,
                            Guid.Empty,
                            Guid.Empty,
                            ReferenceType.ObjectProperty,
                            Guid.Empty,
                            instance.FieldName,
                            instance.FieldDisplayName,
                            instance.DataType);

          if (relationship != null)
          {
            relationship.NameReference = new Accessor<string>(
                () => instance.FieldName,
                value => instance.FieldName = value);

            relationship.DisplayNameReference = new Accessor<string>(
                () => instance.FieldDisplayName,
                value => instance.FieldDisplayName = value);

            // The setter parses the incoming value's text case-insensitively into a DataType; text
            // that names no member makes Enum.Parse throw.
            relationship.SubTypeReference = new Accessor<object>(
                () => instance.DataType,
                value => instance.DataType = (SourceCode.Forms.Authoring.DataType)Enum.Parse(typeof(SourceCode.Forms.Authoring.DataType), value.ToString(), true));

            // The owning source is captured for the same reason as the view in the source visitor:
            // to re-attach a field that was removed by Unbind.
            Source source = instance.Source;
            // Rebinding moves the field onto the new property. The placeholder name "___(N\\A)___"
            // marks a target with no name, and then the current field name and display name are
            // kept.
            relationship.Rebind = to =>
            {
              if (instance.Source == null)
              {
                source.Fields.Add(instance);
              }

              if (!String.Equals(to.Name, "___(N\\A)___"))
              {
                instance.FieldName = to.Name;
              }
              // This guard also tests to.Name, not to.DisplayName, so the display name is copied
              // whenever the target name is real.
              if (!String.Equals(to.Name, "___(N\\A)___"))
              {
                instance.FieldDisplayName = to.DisplayName;
              }
              // Adds the field again if it is missing, so a field restored or re-targeted by
              // Rebind is always in its source's Fields collection.
              if (!instance.Source.Fields.Contains(instance))
              {
                instance.Source.Fields.Add(instance);
              }

              // For a Binding-context source the field name is qualified with the source's name,
              // for example source "Customer" and property "Email" give "Customer.Email"; this
              // branch does not test for the placeholder.
              if (instance.Source.ContextType == ViewSourceContextType.Binding)
              {
                instance.Name = instance.Source.Name + "." + to.Name;
              }
              else if (!String.Equals(to.Name, "___(N\\A)___"))
              {
                instance.Name = to.Name;
              }

              // NotApplicableSubtype means the target has no data type, so the field's current
              // DataType is kept.
              if (to.SubType != Analyzer.NotApplicableSubtype)
              {
                instance.DataType = (SourceCode.Forms.Authoring.DataType)Enum.Parse(typeof(SourceCode.Forms.Authoring.DataType), to.SubType.ToString(), true);
              }
            };

            // Unbinding removes the field from its source when present and clears its property
            // name and display name, but keeps its Name and DataType.
            relationship.Unbind = () =>
            {
              if (instance.Source.Fields.Contains(instance))
              {
                instance.Source.Fields.Remove(instance);
              }
              instance.FieldName = null;
              instance.FieldDisplayName = null;
            };
          }
        }
      }
    }
    #endregion

    #region Control ...

    /// <summary>
    /// Internal, unlike the other visitors here; it validates a control, fills its standard
    /// properties, links its control type and passes type-specific work to a control analyzer.
    /// </summary>
    internal void Visit(Control instance, Item parentItem, Reference parentReference)
    {
      if (instance == null)
      {
        throw new ArgumentNullException("instance");
      }

      if (parentItem == null)
      {
        throw new ArgumentNullException("parentItem");
      }

      if ((this.Mode == VisitorMode.GetReferences) && (parentReference == null))
      {
        throw new ArgumentNullException("parentReference");
      }

      Reset(instance);

      // required validation of Name
      if (String.IsNullOrEmpty(instance.Name))
      {
        string message = BuildValidationErrorMessage(NAME, VALIDATION_REQUIRED_TOKEN);
        instance.Validation.AddState(ValidationStatus.Error);
        instance.Validation.AddMessage(message);
      }

      // required validation of Type
      if (String.IsNullOrEmpty(instance.Type))
      {
        string message = BuildValidationErrorMessage("Type", VALIDATION_REQUIRED_TOKEN);
        instance.Validation.AddState(ValidationStatus.Error);
        instance.Validation.AddMessage(message);
      }

      // Called before the error check, so a control is treated as used even when it fails
      // validation.
      this.EnsureControlIsUsed(instance);

      // Only a null DisplayName is filled from the name property's display value; an empty string
      // is left as it is.
      if (instance.DisplayName == null)
      {
        instance.DisplayName = instance.Properties.GetDisplayValue(CONTROL_NAME_PROPERTY_NAME);
      }

      Item currentItem;
      Reference currentReference;
      this.EnsureCurrentItemAndReference(instance, ReferenceType.Control,
          instance.Type, instance.Guid, instance.Name, instance.DisplayName,
          parentItem, parentReference,
          out currentItem, out currentReference);

      // A control in error keeps its item but returns early, so none of the property syncing, type
      // reference or type-specific analysis below runs for it.
      if (instance.Validation.Status == ValidationStatus.Error)
      {
        this.AnnotateParent(currentReference, ReferenceStatus.Error, currentItem);
        return;
      }

      // control specialized properties
      instance.Properties[CONTROL_NAME_PROPERTY_NAME] = instance.Name;
      instance.Properties.SetDisplayValue(CONTROL_NAME_PROPERTY_NAME, instance.DisplayName);
      // The expression property is set from ExpressionGuid as text, or cleared to null when no
      // expression is attached.
      instance.Properties[CONTROL_EXPRESSION_PROPERTY_NAME] = instance.ExpressionGuid.HasValue ? instance.ExpressionGuid.Value.ToString() : null;
      // The field property is only refreshed when it already holds a value: then it becomes
      // FieldGuid as text, or null without a FieldGuid; a null property stays null even when
      // FieldGuid is set.
      instance.Properties[FIELD_PROPERTY_NAME] = instance.Properties[FIELD_PROPERTY_NAME] != null ? instance.FieldGuid.HasValue ? instance.FieldGuid.Value.ToString() : null : null;

      // always create control type reference
      if ((this.Mode == VisitorMode.GetReferences) && !String.IsNullOrEmpty(instance.Type))
      {
        // Control types have no Guid, so the reference uses the analyzer's not-applicable Guid and
        // matches on the type name in instance.Type.
        ReferenceItem relationship = this.EnsureReference(SFReferenceAs.ControlControlType, currentItem,
            Guid.Empty, Guid.Empty, ReferenceType.ControlType, Analyzer.NotApplicableGuid, instance.Type);

        relationship.NameReference = new Accessor<string>(
              () => instance.Type,
              value => instance.Type = value);

        // Rebinding swaps the control's type name for the target's name, and Unbind clears it to
        // null.
        relationship.Rebind = to => instance.Type = to.Name;

        relationship.Unbind = () => instance.Type = null;
      }

      // delegate child analysis
      if (instance.Type != null)
      {
        // Only the first built control-type item is used; its children are added to this control's
        // item, putting the type's properties next to the control's own.
        ItemCollection controlTypeItems = this.BuildControlTypeItems(instance.Type);

        // merge control type properties and properties on the control itself
        if (controlTypeItems.Count > 0)
        {
          currentItem.Children.AddRange(controlTypeItems[0].Children);
        }

        // Types without a registered control analyzer get no further analysis; with one, it
        // receives this control's reference and item as parent.
        ControlAnalyzer controlAnalyzer = this.GetControlAnalyzer(instance.Type);
        if (controlAnalyzer != null)
        {
          controlAnalyzer.Analyze(instance, currentReference, currentItem);
        }
      }
    }
    #endregion

    #region Canvas ...
    /// <summary>
    /// A canvas has no item of its own; its layout is added directly under the view's item and
    /// reference.
    /// </summary>
    private void Visit(Canvas instance, Item parentItem, Reference parentReference)
    {
      if (instance == null)
      {
        throw new ArgumentNullException("instance");
      }

      this.Visit(instance.Layout, parentItem, parentReference);
    }
    #endregion

    #region ILayout ...

    /// <summary>
    /// Dispatches on LayoutType and casts with "as", so a layout whose type flag doesn't match its
    /// class arrives as null and throws ArgumentNullException in the target visitor.
    /// </summary>
    private void Visit(ILayout instance, Item parentItem, Reference parentReference)
    {
      if (instance == null)
      {
        throw new ArgumentNullException("instance");
      }

      switch (instance.LayoutType)
      {
        case LayoutType.Flow:
          this.Visit(instance as FlowLayout, parentItem, parentReference);
          break;

        case LayoutType.Grid:
          this.Visit(instance as GridLayout, parentItem, parentReference);
          break;

        case LayoutType.Section:
          this.Visit(instance as SectionLayout, parentItem, parentReference);
          break;

        default:
          // Any layout type other than Flow, Grid or Section stops the whole walk with
          // ArgumentOutOfRangeException.
          throw new ArgumentOutOfRangeException();
      }
    }
    #endregion

    #region FlowLayout ...

    /// <summary>
    /// A flow layout has no name, so its item is created with null name and display name and only
    /// serves as parent for its items.
    /// </summary>
    private void Visit(FlowLayout instance, Item parentItem, Reference parentReference)
    {
      if (instance == null)
      {
        throw new ArgumentNullException("instance");
      }

      if (parentItem == null)
      {
        throw new ArgumentNullException("parentItem");
      }

      if ((this.Mode == VisitorMode.GetReferences) && (parentReference == null))
      {
        throw new ArgumentNullException("parentReference");
      }

      Reset(instance);

      Item currentItem;
      Reference currentReference;
      this.EnsureCurrentItemAndReference(instance, ReferenceType.Layout,
          instance.Guid, null, null,
          parentItem, parentReference,
          out currentItem, out currentReference);

      foreach (FlowItem item in instance.Items)
      {
        this.Visit(item, currentItem, currentReference);
      }
    }
    #endregion

    #region FlowItem ...

    /// <summary>
    /// Visits one flow item: it links to its control in GetReferences mode and then recurses into
    /// any nested layout.
    /// </summary>
    private void Visit(FlowItem instance, Item parentItem, Reference parentReference)
    {
      if (instance == null)
      {
        throw new ArgumentNullException("instance");
      }

      if (parentItem == null)
      {
        throw new ArgumentNullException("parentItem");
      }

      if ((this.Mode == VisitorMode.GetReferences) && (parentReference == null))
      {
        throw new ArgumentNullException("parentReference");
      }

      Reset(instance);

      Item currentItem;
      Reference currentReference;
      this.EnsureCurrentItemAndReference(instance, ReferenceType.LayoutItem,
          instance.Guid, null, null,
          parentItem, parentReference,
          out currentItem, out currentReference);

      if (this.Mode == VisitorMode.GetReferences)
      {
        // Guid.Empty means the item holds no control, so no relationship is made.
        if (!instance.ControlGuid.Equals(Guid.Empty))
        {
          // The control is looked up in the root item's target, the view's control container, so
          // an item that names a control not on the view gets no reference.
          IControlContainer container = (currentItem.Root != null) ? currentItem.Root.Target as IControlContainer : null;

          if ((container != null) && (container.Controls.Contains(instance.ControlGuid)))
          {
            ReferenceItem relationship = this.EnsureReference(SFReferenceAs.FlowItemControl, currentItem,
                 Guid.Empty, Guid.Empty, ReferenceType.Control, instance.ControlGuid, null);

            // Only the Guid is exposed for rewriting, so when a control's Guid changes the item's
            // ControlGuid follows it.
            relationship.GuidReference = new Accessor<Guid>(
                 () => instance.ControlGuid,
                 value => instance.ControlGuid = value);
          }
        }
      }

      if (instance.Layout != null)
      {
        // Nested layouts go through the dispatching visitor with this item as parent, so layouts
        // can nest to any depth.
        this.Visit(instance.Layout, currentItem, currentReference);
      }
    }
    #endregion

    #region GridLayout ...

    /// <summary>
    /// The grid's display name is its LayoutType text, "Grid", which marks grid items apart from
    /// the unnamed flow layouts.
    /// </summary>
    private void Visit(GridLayout instance, Item parentItem, Reference parentReference)
    {
      if (instance == null)
      {
        throw new ArgumentNullException("instance");
      }

      if (parentItem == null)
      {
        throw new ArgumentNullException("parentItem");
      }

      if ((this.Mode == VisitorMode.GetReferences) && (parentReference == null))
      {
        throw new ArgumentNullException("parentReference");
      }

      Reset(instance);

      Item currentItem;
      Reference currentReference;
      this.EnsureCurrentItemAndReference(instance, ReferenceType.Layout,
          instance.Guid, null, instance.LayoutType.ToString(),
          parentItem, parentReference,
          out currentItem, out currentReference);

      // All columns are visited before any row; a column holds no cells and only links to its
      // control.
      foreach (GridColumn column in instance.Columns)
      {
        this.Visit(column, currentItem, currentReference);
      }

      foreach (GridRow row in instance.Rows)
      {
        this.Visit(row, currentItem, currentReference);
      }
    }
    #endregion

    #region GridColumn ...

    /// <summary>
    /// Links a grid column to its control the same way flow items do, but a column has no nested
    /// layout to visit.
    /// </summary>
    private void Visit(GridColumn instance, Item parentItem, Reference parentReference)
    {
      if (instance == null)
      {
        throw new ArgumentNullException("instance");
      }

      if (parentItem == null)
      {
        throw new ArgumentNullException("parentItem");
      }

      if ((this.Mode == VisitorMode.GetReferences) && (parentReference == null))
      {
        throw new ArgumentNullException("parentReference");
      }

      Reset(instance);

      Item currentItem;
      Reference currentReference;
      this.EnsureCurrentItemAndReference(instance, ReferenceType.LayoutItem,
          instance.Guid, null, null,
          parentItem, parentReference,
          out currentItem, out currentReference);

      if (this.Mode == VisitorMode.GetReferences)
      {
        if (instance.ControlGuid != Guid.Empty)
        {
          IControlContainer container = (currentItem.Root != null) ? currentItem.Root.Target as IControlContainer : null;

          if ((container != null) && (container.Controls.Contains(instance.ControlGuid)))
          {
            ReferenceItem relationship = this.EnsureReference(SFReferenceAs.GridColumnControl, currentItem,
                 Guid.Empty, Guid.Empty, ReferenceType.Control, instance.ControlGuid, null);

            relationship.GuidReference = new Accessor<Guid>(
                 () => instance.ControlGuid,
                 value => instance.ControlGuid = value);
          }
        }
      }
    }
    #endregion

    #region GridRow ...

    /// <summary>
    /// A row links to its control like a column, then visits its cells with the row as parent.
    /// </summary>
    private void Visit(GridRow instance, Item parentItem, Reference parentReference)
    {
      if (instance == null)
      {
        throw new ArgumentNullException("instance");
      }

      if (parentItem == null)
      {
        throw new ArgumentNullException("parentItem");
      }

      if ((this.Mode == VisitorMode.GetReferences) && (parentReference == null))
      {
        throw new ArgumentNullException("parentReference");
      }

      Reset(instance);

      Item currentItem;
      Reference currentReference;
      this.EnsureCurrentItemAndReference(instance, ReferenceType.LayoutItem,
          instance.Guid, null, null,
          parentItem, parentReference,
          out currentItem, out currentReference);

      if (this.Mode == VisitorMode.GetReferences)
      {
        if (instance.ControlGuid != Guid.Empty)
        {
          IControlContainer container = (currentItem.Root != null) ? currentItem.Root.Target as IControlContainer : null;

          if ((container != null) && (container.Controls.Contains(instance.ControlGuid)))
          {
            // Unlike the flow and column visitors, this overload also gets the root of the parent
            // reference; parentReference can't be null here, since GetReferences mode checked it
            // above.
            ReferenceItem relationship = this.EnsureReference(SFReferenceAs.GridRowControl, parentReference.Root, currentItem,
                 Guid.Empty, Guid.Empty, ReferenceType.Control, instance.ControlGuid, null, null);

            relationship.GuidReference = new Accessor<Guid>(
                 () => instance.ControlGuid,
                 value => instance.ControlGuid = value);
          }
        }
      }

      foreach (GridCell cell in instance.Cells)
      {
        this.Visit(cell, currentItem, currentReference);
      }
    }
    #endregion

    #region GridCell ...

    /// <summary>
    /// A cell links to its control and then recurses into its own layout, which is how grids nest
    /// inside grids or flows.
    /// </summary>
    private void Visit(GridCell instance, Item parentItem, Reference parentReference)
    {
      if (instance == null)
      {
        throw new ArgumentNullException("instance");
      }

      if (parentItem == null)
      {
        throw new ArgumentNullException("parentItem");
      }

      if ((this.Mode == VisitorMode.GetReferences) && (parentReference == null))
      {
        throw new ArgumentNullException("parentReference");
      }

      Reset(instance);

      Item currentItem;
      Reference currentReference;
      this.EnsureCurrentItemAndReference(instance, ReferenceType.LayoutItem,
          instance.Guid, null, null,
          parentItem, parentReference,
          out currentItem, out currentReference);

      // There is no Guid.Empty test here; an empty ControlGuid only gets no reference because the
      // container won't contain it.
      if (this.Mode == VisitorMode.GetReferences)
      {
        IControlContainer container = (currentItem.Root != null) ? currentItem.Root.Target as IControlContainer : null;

        if ((container != null) && (container.Controls.Contains(instance.ControlGuid)))
        {
          // Uses the same root-reference overload as rows, passing the parent reference's root
          // along with this cell's item.
          ReferenceItem relationship = this.EnsureReference(SFReferenceAs.GridCellControl, parentReference.Root, currentItem,
               Guid.Empty, Guid.Empty, ReferenceType.Control, instance.ControlGuid, null, null);

          relationship.GuidReference = new Accessor<Guid>(
               () => instance.ControlGuid,
               value => instance.ControlGuid = value);
        }
      }

      // A cell's nested layout hangs under the cell's item, so its controls stay under this cell
      // in the tree.
      if (instance.Layout != null)
      {
        this.Visit(instance.Layout, currentItem, currentReference);
      }
    }
    #endregion

    #endregion
  }
}
