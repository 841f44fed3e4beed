/*
 * Fills in the part list of one rule action node with display-friendly parts, using one builder
 * method per kind of action. Every method here gets the part list from
 * BuildCommonActionParts(actionNode, context, false), appends part nodes made by BuildPartNode
 * from values already resolved on the shared Context, and ends with ValidatePartValues on that
 * same list. Some parts get extra data through BuildObjectPartDataNode, BuildPartDataNode or
 * BuildPartSubFormDataNode. Parts go into the list in the order they are appended, so the order of
 * calls sets the order of parts in the XML. Two shapes recur: a plain view part whose data holds
 * one chosen instance GUID, and a subform view or form part whose name comes from the
 * SubFormPartDisplayName resource.
 */
namespace SourceCode.Forms.Utilities
{
  using System;
  using System.Globalization;
  using System.Xml;
  using System.Resources;
  using SourceCode.Forms.Authoring;
  using SourceCode.Forms.Management;
  using SourceCode.SmartObjects.Authoring;

  /// <summary>
  /// This class reads a SmartForms Rule Definition XML string and populates it with helpful display friendly names for Form/Views, Methods, etc.
  /// </summary>
  public partial class RuleHelper : IDisposable
  {
    /// <summary>
    /// Builds the parts for a view list-control pre-load action whose view is shown as a subform
    /// view: a view control, an object method with its object data, then the subform view. Nothing
    /// here looks anything up. Context must already hold controlGuid, controlName,
    /// methodDisplayName, the object's GUID and names, viewGuid, viewMviName, viewName and
    /// EventFriendlyName, because each is copied into a part as it stands.
    /// </summary>
    private void BuildSubViewListControlPreLoadData(XmlNode actionNode, Context context)
    {
      // Every builder in this part passes false here. The returned node is the list that each
      // later part is appended to, so it must be obtained before any part is built.
      XmlNode partListNode = this.BuildCommonActionParts(actionNode, context, false);

      // View Control part
      partListNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.controlGuid), context.controlName, "ViewControl"));

      // Object Method
      XmlNode methodPartNode = this.BuildPartNode(actionNode.OwnerDocument, context.Action.Method, context.methodDisplayName, "ObjectMethod");
      // The method part's value is the method name string from the action, not a GUID. The
      // object's GUID, system name and display name go to BuildObjectPartDataNode together with
      // methodPartNode, which is the node that data is built for.
      this.BuildObjectPartDataNode(actionNode.OwnerDocument, context.ObjectGuid, context.ObjectSystemName, context.ObjectName, methodPartNode);
      // The method part is appended after its object data is built, so it takes its place in the
      // list after the view control part. The view part follows it.
      partListNode.AppendChild(methodPartNode);

      // Subform view
      XmlNode viewPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), string.Format(CultureInfo.CurrentCulture, Resources.RuleHelper.SubFormPartDisplayName, context.viewMviName, context.EventFriendlyName), "View");
      // The display name comes from the SubFormPartDisplayName resource, with viewMviName as
      // format argument 0 and EventFriendlyName as argument 1, formatted in the current culture. A
      // plain view part elsewhere shows viewMviName alone, so this name is what marks the view as
      // a subform view in the output.
      partListNode.AppendChild(viewPartNode);
      // Subform data takes the raw Action.SubFormGuid and Action.InstanceGuid plus viewGuid, and
      // does not choose between instance GUIDs the way plain view parts do. The technical viewName
      // goes into the data, while the formatted name stays on the part.
      this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.viewName, "View", this.GetGuidString(context.viewGuid), viewPartNode);

      // Validation runs once, after the last append, so it sees the complete list for this action.
      // It is the final step of every builder here.
      this.ValidatePartValues(partListNode, context);
    }

    /// <summary>
    /// This builder handles a list-control pre-load for a view placed on a subform form. The view
    /// itself is a plain view part, and a separate Form part after it carries the subform display
    /// name and the subform data.
    /// </summary>
    private void BuildSubFormViewListControlPreLoadData(XmlNode actionNode, Context context)
    {
      XmlNode partListNode = this.BuildCommonActionParts(actionNode, context, false);

      // View Control part
      partListNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.controlGuid), context.controlName, "ViewControl"));

      // Object Method
      XmlNode methodPartNode = this.BuildPartNode(actionNode.OwnerDocument, context.Action.Method, context.methodDisplayName, "ObjectMethod");
      // The object data is built the same way as in the subform-view variant above. Only the view
      // and form parts differ between the two builders.
      this.BuildObjectPartDataNode(actionNode.OwnerDocument, context.ObjectGuid, context.ObjectSystemName, context.ObjectName, methodPartNode);
      partListNode.AppendChild(methodPartNode);

      // View
      XmlNode viewPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");
      partListNode.AppendChild(viewPartNode);
      // Instance GUID rule: when Action.SubFormGuid equals Guid.Empty, the view instance is
      // Action.InstanceGuid; otherwise it is Action.SubFormInstanceGuid. For example, an empty
      // subform GUID with instance A gives A. A set subform GUID with subform instance B gives B,
      // even when InstanceGuid also has a value.
      Guid viewInstanceGuid = context.Action.SubFormGuid == Guid.Empty ? context.Action.InstanceGuid : context.Action.SubFormInstanceGuid;
      // The null argument leaves that field out for view data. The subform GUID string is passed
      // even when it is Guid.Empty, so how an empty value is written depends on GetGuidString.
      this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(viewInstanceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", viewPartNode);

      // Subform form
      XmlNode formPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), string.Format(CultureInfo.CurrentCulture, Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");
      // The Form part names the hosting subform form, using the same resource format with formName
      // and EventFriendlyName. This is why EventFriendlyName must be set even though the view
      // above does not use it.
      partListNode.AppendChild(formPartNode);
      // The form data uses Action.InstanceGuid directly, while the view data above switches to
      // SubFormInstanceGuid whenever a subform GUID is set. The two parts can therefore carry
      // different instance GUIDs for the same action.
      this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), formPartNode);

      this.ValidatePartValues(partListNode, context);
    }

    /// <summary>
    /// Builds the parts for a view-control method run against chosen item states, in this order:
    /// view control, item states, object method with object data, then a plain view with the chosen
    /// instance GUID.
    /// </summary>
    private void BuildViewControlMethodExecuteItemsState(XmlNode actionNode, Context context)
    {
      // The common parts come first. The four action-specific parts below are appended after them
      // in a fixed order.
      XmlNode partListNode = this.BuildCommonActionParts(actionNode, context, false);

      // View Control part
      partListNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.controlGuid), context.controlName, "ViewControl"));

      // View Control Method part
      partListNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, context.Action.ItemState.ToString(), context.Action.ItemState.ToString(), "ItemStates"));

      // Object Method
      XmlNode methodPartNode = this.BuildPartNode(actionNode.OwnerDocument, context.Action.Method, context.methodDisplayName, "ObjectMethod");
      // The ItemStates part above uses Action.ItemState.ToString() for both its value and its
      // display name. What appears is the raw ToString text, not a localized or resolved name.
      this.BuildObjectPartDataNode(actionNode.OwnerDocument, context.ObjectGuid, context.ObjectSystemName, context.ObjectName, methodPartNode);
      partListNode.AppendChild(methodPartNode);

      // View
      XmlNode viewPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");
      partListNode.AppendChild(viewPartNode);
      // The same instance rule as the other plain view parts applies: InstanceGuid when no subform
      // GUID is set, SubFormInstanceGuid otherwise.
      Guid viewInstanceGuid = context.Action.SubFormGuid == Guid.Empty ? context.Action.InstanceGuid : context.Action.SubFormInstanceGuid;
      this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(viewInstanceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", viewPartNode);

      this.ValidatePartValues(partListNode, context);
    }

    /// <summary>
    /// Same parts as BuildViewControlMethodExecuteItemsState, except that the view is a subform
    /// view. It gets the resource-formatted name and subform data instead of a plain name and a
    /// chosen instance GUID.
    /// </summary>
    private void BuildSubViewControlMethodExecuteItemsState(XmlNode actionNode, Context context)
    {
      XmlNode partListNode = this.BuildCommonActionParts(actionNode, context, false);

      // View Control part
      partListNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.controlGuid), context.controlName, "ViewControl"));

      // View Control Method part
      partListNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, context.Action.ItemState.ToString(), context.Action.ItemState.ToString(), "ItemStates"));

      // Object Method
      XmlNode methodPartNode = this.BuildPartNode(actionNode.OwnerDocument, context.Action.Method, context.methodDisplayName, "ObjectMethod");
      this.BuildObjectPartDataNode(actionNode.OwnerDocument, context.ObjectGuid, context.ObjectSystemName, context.ObjectName, methodPartNode);
      partListNode.AppendChild(methodPartNode);

      // Subform view
      XmlNode viewPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), string.Format(CultureInfo.CurrentCulture, Resources.RuleHelper.SubFormPartDisplayName, context.viewMviName, context.EventFriendlyName), "View");
      // This part is appended before its subform data is built. Its position in the list is
      // therefore fixed by this call, after the method part.
      partListNode.AppendChild(viewPartNode);
      // The same three GUIDs feed the subform data in every subform view builder in this part:
      // Action.SubFormGuid, Action.InstanceGuid and context.viewGuid.
      this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.viewName, "View", this.GetGuidString(context.viewGuid), viewPartNode);

      this.ValidatePartValues(partListNode, context);
    }

    /// <summary>
    /// Item-state method execution for a view placed on a subform form. It adds a plain view part,
    /// then a Form part for the subform, which gives five action-specific parts in all.
    /// </summary>
    private void BuildSubFormViewControlMethodExecuteItemsState(XmlNode actionNode, Context context)
    {
      XmlNode partListNode = this.BuildCommonActionParts(actionNode, context, false);

      // View Control part
      partListNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.controlGuid), context.controlName, "ViewControl"));

      // View Control Method part
      partListNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, context.Action.ItemState.ToString(), context.Action.ItemState.ToString(), "ItemStates"));

      // Object Method
      XmlNode methodPartNode = this.BuildPartNode(actionNode.OwnerDocument, context.Action.Method, context.methodDisplayName, "ObjectMethod");
      this.BuildObjectPartDataNode(actionNode.OwnerDocument, context.ObjectGuid, context.ObjectSystemName, context.ObjectName, methodPartNode);
      partListNode.AppendChild(methodPartNode);

      // View
      XmlNode viewPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");
      partListNode.AppendChild(viewPartNode);
      // The view instance follows the subform GUID check, while the Form part below uses
      // Action.InstanceGuid directly.
      Guid viewInstanceGuid = context.Action.SubFormGuid == Guid.Empty ? context.Action.InstanceGuid : context.Action.SubFormInstanceGuid;
      this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(viewInstanceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", viewPartNode);

      // Subform form
      XmlNode formPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), string.Format(CultureInfo.CurrentCulture, Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");
      partListNode.AppendChild(formPartNode);
      this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), formPartNode);

      this.ValidatePartValues(partListNode, context);
    }

    /// <summary>
    /// Object method execution with no view or control. It adds an Object part keyed by the object
    /// GUID and named by ObjectName, then the method part with that same object's data.
    /// </summary>
    private void BuildObjectMethodExecute(XmlNode actionNode, Context context)
    {
      XmlNode partListNode = this.BuildCommonActionParts(actionNode, context, false);

      // Object
      partListNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.ObjectGuid), context.ObjectName, "Object"));

      // Object Method
      XmlNode methodPartNode = this.BuildPartNode(actionNode.OwnerDocument, context.Action.Method, context.methodDisplayName, "ObjectMethod");
      // The raw ObjectGuid goes to the data helper, while the Object part above uses
      // GetGuidString(ObjectGuid). The two helpers take the GUID in different forms.
      this.BuildObjectPartDataNode(actionNode.OwnerDocument, context.ObjectGuid, context.ObjectSystemName, context.ObjectName, methodPartNode);
      partListNode.AppendChild(methodPartNode);

      this.ValidatePartValues(partListNode, context);
    }

    /// <summary>
    /// Subform open action. It always adds a subform view part; a ViewMethod part is added after it
    /// only for the SubViewOpenMethodExecute action name.
    /// </summary>
    private void BuildSubformAction(XmlNode actionNode, Context context)
    {
      XmlNode partListNode = this.BuildCommonActionParts(actionNode, context, false);

      // SubForm View
      XmlNode viewPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), string.Format(CultureInfo.CurrentCulture, Resources.RuleHelper.SubFormPartDisplayName, context.viewMviName, context.EventFriendlyName), "View");
      partListNode.AppendChild(viewPartNode);
      this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.viewName, "View", this.GetGuidString(context.viewGuid), viewPartNode);

      // This is an ordinal, case-sensitive string comparison. With this exact name the builder
      // adds two parts. Any other name, including null, adds only the view part.
      if (context.RuleActionName == "SubViewOpenMethodExecute")
      {
        // View Method
        XmlNode methodPartNode = this.BuildPartNode(actionNode.OwnerDocument, context.Action.Method, context.methodDisplayName, "ViewMethod");
        // The ViewMethod part gets no data node, unlike the ObjectMethod parts. Only the method
        // name and its display name are recorded.
        partListNode.AppendChild(methodPartNode);
      }

      this.ValidatePartValues(partListNode, context);
    }

    /// <summary>
    /// Subform close action. If the action name does not match, only the common parts are
    /// validated, and nothing action-specific is added.
    /// </summary>
    private void BuildSubformCloseAction(XmlNode actionNode, Context context)
    {
      XmlNode partListNode = this.BuildCommonActionParts(actionNode, context, false);

      // Only SubViewCloseMethodExecute adds parts here. The view is a plain view part using
      // viewMviName, not the subform-formatted name that the open action uses.
      if (context.RuleActionName == "SubViewCloseMethodExecute")
      {
        // View
        XmlNode viewPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");
        Guid viewInstanceGuid = context.Action.SubFormGuid == Guid.Empty ? context.Action.InstanceGuid : context.Action.SubFormInstanceGuid;
        // The data is built before the part is appended, the reverse of most builders. The part's
        // position in the list is still set by the append below, ahead of the method part.
        this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(viewInstanceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", viewPartNode);
        partListNode.AppendChild(viewPartNode);

        // View Method
        XmlNode methodPartNode = this.BuildPartNode(actionNode.OwnerDocument, context.Action.Method, context.methodDisplayName, "ViewMethod");
        partListNode.AppendChild(methodPartNode);
      }

      this.ValidatePartValues(partListNode, context);
    }

    /// <summary>
    /// Navigation action. For FormNavigationViewMethodExecute it adds a ViewMethod, the opened
    /// Form, and a view, in that order. Any other action name adds only the opened Form part.
    /// </summary>
    private void BuildNavigateAction(XmlNode actionNode, Context context)
    {
      XmlNode partListNode = this.BuildCommonActionParts(actionNode, context, false);

      if (context.RuleActionName == "FormNavigationViewMethodExecute")
      {
        // Method
        XmlNode methodPartNode = this.BuildPartNode(actionNode.OwnerDocument, context.Action.Method, context.methodDisplayName, "ViewMethod");
        // In this branch the method comes before its form and view. Builders that take a target
        // view put the view first.
        partListNode.AppendChild(methodPartNode);

        // Opened Form
        partListNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), context.formName, "Form"));

        // View
        XmlNode viewPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");
        partListNode.AppendChild(viewPartNode);
        // The view instance is picked by the usual subform GUID check, so a navigation from a view
        // on a subform records SubFormInstanceGuid.
        Guid viewInstanceGuid = context.Action.SubFormGuid == Guid.Empty ? context.Action.InstanceGuid : context.Action.SubFormInstanceGuid;
        this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(viewInstanceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", viewPartNode);
      }
      else
      {
        // Opened Form
        partListNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), context.formName, "Form"));
      }

      // Both branches reach validation. The opened Form part is the only action-specific part the
      // two branches share.
      this.ValidatePartValues(partListNode, context);
    }

    /// <summary>
    /// Transfer to an opened form. It adds a single Form part with the resource-formatted name and
    /// subform data built from the action's subform and instance GUIDs plus formGuid.
    /// </summary>
    private void BuildOpenedFormTransfer(XmlNode actionNode, Context context)
    {
      XmlNode partListNode = this.BuildCommonActionParts(actionNode, context, false);

      // Opened Form
      XmlNode formPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), string.Format(CultureInfo.CurrentCulture, Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");
      partListNode.AppendChild(formPartNode);
      this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), formPartNode);

      this.ValidatePartValues(partListNode, context);
    }

    /// <summary>
    /// Show or hide a control: the view control part, then a plain view part carrying the chosen
    /// instance GUID.
    /// </summary>
    private void BuildShowHideControl(XmlNode actionNode, Context context)
    {
      XmlNode partListNode = this.BuildCommonActionParts(actionNode, context, false);

      // View Control
      partListNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.controlGuid), context.controlName, "ViewControl"));

      // View
      XmlNode viewPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");
      partListNode.AppendChild(viewPartNode);
      // With Action.SubFormGuid empty, the data holds InstanceGuid; otherwise it holds
      // SubFormInstanceGuid.
      Guid viewInstanceGuid = context.Action.SubFormGuid == Guid.Empty ? context.Action.InstanceGuid : context.Action.SubFormInstanceGuid;
      this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(viewInstanceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", viewPartNode);

      this.ValidatePartValues(partListNode, context);
    }

    /// <summary>
    /// The Subform-named variant adds the control and then a subform view part with no separate
    /// Form part. The SubForm-named variant below adds a Form part and a plain view instead.
    /// </summary>
    private void BuildSubformShowHideControl(XmlNode actionNode, Context context)
    {
      XmlNode partListNode = this.BuildCommonActionParts(actionNode, context, false);

      // View Control
      partListNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.controlGuid), context.controlName, "ViewControl"));

      // Subform View
      XmlNode viewPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), string.Format(CultureInfo.CurrentCulture, Resources.RuleHelper.SubFormPartDisplayName, context.viewMviName, context.EventFriendlyName), "View");
      partListNode.AppendChild(viewPartNode);
      this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.viewName, "View", this.GetGuidString(context.viewGuid), viewPartNode);

      this.ValidatePartValues(partListNode, context);
    }

    /// <summary>
    /// This variant is for a control in a view hosted on a subform form. It adds three parts after
    /// the common ones: control, subform Form, then plain view.
    /// </summary>
    private void BuildSubFormShowHideControl(XmlNode actionNode, Context context)
    {
      XmlNode partListNode = this.BuildCommonActionParts(actionNode, context, false);

      // View Control
      partListNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.controlGuid), context.controlName, "ViewControl"));

      // Subform Form
      XmlNode formPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), string.Format(CultureInfo.CurrentCulture, Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");
      partListNode.AppendChild(formPartNode);
      // Form data comes first, so the Form part sits between the control and the view in the list.
      this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), formPartNode);

      // View
      XmlNode viewPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");
      partListNode.AppendChild(viewPartNode);
      Guid viewInstanceGuid = context.Action.SubFormGuid == Guid.Empty ? context.Action.InstanceGuid : context.Action.SubFormInstanceGuid;
      this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(viewInstanceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", viewPartNode);

      this.ValidatePartValues(partListNode, context);
    }

    /// <summary>
    /// Enable or disable a control. It adds the same parts in the same order as
    /// BuildShowHideControl, so a change to one of these part layouts usually needs the same change
    /// in its twin.
    /// </summary>
    private void BuildEnableDisableControl(XmlNode actionNode, Context context)
    {
      XmlNode partListNode = this.BuildCommonActionParts(actionNode, context, false);

      // View Control
      partListNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.controlGuid), context.controlName, "ViewControl"));

      // View
      XmlNode viewPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");
      partListNode.AppendChild(viewPartNode);
      Guid viewInstanceGuid = context.Action.SubFormGuid == Guid.Empty ? context.Action.InstanceGuid : context.Action.SubFormInstanceGuid;
      this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(viewInstanceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", viewPartNode);

      this.ValidatePartValues(partListNode, context);
    }

    /// <summary>
    /// Subform view layout for enabling or disabling a control. It matches
    /// BuildSubformShowHideControl part for part.
    /// </summary>
    private void BuildSubformEnableDisableControl(XmlNode actionNode, Context context)
    {
      XmlNode partListNode = this.BuildCommonActionParts(actionNode, context, false);

      // View Control
      partListNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.controlGuid), context.controlName, "ViewControl"));

      // Subform View
      XmlNode viewPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), string.Format(CultureInfo.CurrentCulture, Resources.RuleHelper.SubFormPartDisplayName, context.viewMviName, context.EventFriendlyName), "View");
      partListNode.AppendChild(viewPartNode);
      this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.viewName, "View", this.GetGuidString(context.viewGuid), viewPartNode);

      this.ValidatePartValues(partListNode, context);
    }

    /// <summary>
    /// Subform form layout for enabling or disabling a control: control, Form, then view. It
    /// matches BuildSubFormShowHideControl.
    /// </summary>
    private void BuildSubFormEnableDisableControl(XmlNode actionNode, Context context)
    {
      XmlNode partListNode = this.BuildCommonActionParts(actionNode, context, false);

      // View Control
      partListNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.controlGuid), context.controlName, "ViewControl"));

      // Subform Form
      XmlNode formPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), string.Format(CultureInfo.CurrentCulture, Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");
      partListNode.AppendChild(formPartNode);
      this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), formPartNode);

      // View
      XmlNode viewPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");
      partListNode.AppendChild(viewPartNode);
      Guid viewInstanceGuid = context.Action.SubFormGuid == Guid.Empty ? context.Action.InstanceGuid : context.Action.SubFormInstanceGuid;
      this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(viewInstanceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", viewPartNode);

      this.ValidatePartValues(partListNode, context);
    }

    /// <summary>
    /// Shows or hides a whole view. This is the only builder here that decides the display format
    /// at run time instead of fixing it per method.
    /// </summary>
    private void BuildViewShowHide(XmlNode actionNode, Context context)
    {
      XmlNode partListNode = this.BuildCommonActionParts(actionNode, context, false);

      string viewMviNameText = context.viewMviName;
      // The name check reads context.SubformGuid, while the instance choice below reads
      // context.Action.SubFormGuid. These are separate values, so the name and the instance GUID
      // can follow different cases if they disagree.
      if (context.SubformGuid != Guid.Empty)
      {
        // With a non-empty SubformGuid, the name becomes the resource text with viewMviName as
        // argument 0 and EventFriendlyName as argument 1. With Guid.Empty it stays as viewMviName.
        viewMviNameText = string.Format(CultureInfo.CurrentCulture, Resources.RuleHelper.SubFormPartDisplayName, viewMviNameText, context.EventFriendlyName);
      }

      // View
      XmlNode viewPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), viewMviNameText, "View");
      partListNode.AppendChild(viewPartNode);
      Guid viewInstanceGuid = context.Action.SubFormGuid == Guid.Empty ? context.Action.InstanceGuid : context.Action.SubFormInstanceGuid;
      this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(viewInstanceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", viewPartNode);

      this.ValidatePartValues(partListNode, context);
    }

    /// <summary>
    /// Filter show/hide for a view on a subform form. It adds the Form part with subform data
    /// first, then a plain view part.
    /// </summary>
    private void BuildSubFormViewFilterShowHide(XmlNode actionNode, Context context)
    {
      XmlNode partListNode = this.BuildCommonActionParts(actionNode, context, false);

      // Subform Form
      XmlNode formPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), string.Format(CultureInfo.CurrentCulture, Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");
      partListNode.AppendChild(formPartNode);
      this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), formPartNode);

      // View
      XmlNode viewPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");
      partListNode.AppendChild(viewPartNode);
      Guid viewInstanceGuid = context.Action.SubFormGuid == Guid.Empty ? context.Action.InstanceGuid : context.Action.SubFormInstanceGuid;
      this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(viewInstanceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", viewPartNode);

      this.ValidatePartValues(partListNode, context);
    }

    /// <summary>
    /// Enable or disable a whole view. It adds one plain view part with the chosen instance GUID.
    /// </summary>
    private void BuildViewEnableDisable(XmlNode actionNode, Context context)
    {
      XmlNode partListNode = this.BuildCommonActionParts(actionNode, context, false);

      // View
      XmlNode viewPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");
      partListNode.AppendChild(viewPartNode);
      Guid viewInstanceGuid = context.Action.SubFormGuid == Guid.Empty ? context.Action.InstanceGuid : context.Action.SubFormInstanceGuid;
      this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(viewInstanceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", viewPartNode);

      this.ValidatePartValues(partListNode, context);
    }

    /// <summary>
    /// Subform view layout for enabling or disabling a view. The name is resource-formatted and the
    /// data is subform data built from viewGuid.
    /// </summary>
    private void BuildSubformViewEnableDisable(XmlNode actionNode, Context context)
    {
      XmlNode partListNode = this.BuildCommonActionParts(actionNode, context, false);

      // Subform view
      XmlNode viewPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), string.Format(CultureInfo.CurrentCulture, Resources.RuleHelper.SubFormPartDisplayName, context.viewMviName, context.EventFriendlyName), "View");
      partListNode.AppendChild(viewPartNode);
      this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.viewName, "View", this.GetGuidString(context.viewGuid), viewPartNode);

      this.ValidatePartValues(partListNode, context);
    }

    /// <summary>
    /// Subform form layout for enabling or disabling a view: a Form part, then a plain view part.
    /// </summary>
    private void BuildSubFormViewEnableDisable(XmlNode actionNode, Context context)
    {
      XmlNode partListNode = this.BuildCommonActionParts(actionNode, context, false);

      // Subform Form
      XmlNode formPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), string.Format(CultureInfo.CurrentCulture, Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");
      partListNode.AppendChild(formPartNode);
      this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), formPartNode);

      // View
      XmlNode viewPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");
      partListNode.AppendChild(viewPartNode);
      Guid viewInstanceGuid = context.Action.SubFormGuid == Guid.Empty ? context.Action.InstanceGuid : context.Action.SubFormInstanceGuid;
      this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(viewInstanceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", viewPartNode);

      this.ValidatePartValues(partListNode, context);
    }

    /// <summary>
    /// Expand or collapse a view. It adds the same single plain view part as
    /// BuildViewEnableDisable.
    /// </summary>
    private void BuildViewExpandCollapse(XmlNode actionNode, Context context)
    {
      XmlNode partListNode = this.BuildCommonActionParts(actionNode, context, false);

      // View
      XmlNode viewPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");
      partListNode.AppendChild(viewPartNode);
      Guid viewInstanceGuid = context.Action.SubFormGuid == Guid.Empty ? context.Action.InstanceGuid : context.Action.SubFormInstanceGuid;
      this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(viewInstanceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", viewPartNode);

      this.ValidatePartValues(partListNode, context);
    }

    /// <summary>
    /// Subform view layout for expand or collapse. It matches BuildSubformViewEnableDisable.
    /// </summary>
    private void BuildSubformViewExpandCollapse(XmlNode actionNode, Context context)
    {
      XmlNode partListNode = this.BuildCommonActionParts(actionNode, context, false);

      // Subform view
      XmlNode viewPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), string.Format(CultureInfo.CurrentCulture, Resources.RuleHelper.SubFormPartDisplayName, context.viewMviName, context.EventFriendlyName), "View");
      partListNode.AppendChild(viewPartNode);
      this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.viewName, "View", this.GetGuidString(context.viewGuid), viewPartNode);

      this.ValidatePartValues(partListNode, context);
    }

    /// <summary>
    /// Subform form layout for expand or collapse. It adds the Form part first, then the plain
    /// view.
    /// </summary>
    private void BuildSubFormViewExpandCollapse(XmlNode actionNode, Context context)
    {
      XmlNode partListNode = this.BuildCommonActionParts(actionNode, context, false);

      // Subform Form
      XmlNode formPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), string.Format(CultureInfo.CurrentCulture, Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");
      partListNode.AppendChild(formPartNode);
      this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), formPartNode);

      // View
      XmlNode viewPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");
      partListNode.AppendChild(viewPartNode);
      Guid viewInstanceGuid = context.Action.SubFormGuid == Guid.Empty ? context.Action.InstanceGuid : context.Action.SubFormInstanceGuid;
      this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(viewInstanceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", viewPartNode);

      this.ValidatePartValues(partListNode, context);
    }

    /// <summary>
    /// Shows or hides a view on a subform form, always with the subform form layout. By contrast,
    /// BuildViewShowHide formats the name only when a subform GUID is set.
    /// </summary>
    private void BuildSubFormViewShowHide(XmlNode actionNode, Context context)
    {
      XmlNode partListNode = this.BuildCommonActionParts(actionNode, context, false);

      // Subform Form
      XmlNode formPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), string.Format(CultureInfo.CurrentCulture, Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");
      partListNode.AppendChild(formPartNode);
      this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), formPartNode);

      // View
      XmlNode viewPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");
      partListNode.AppendChild(viewPartNode);
      Guid viewInstanceGuid = context.Action.SubFormGuid == Guid.Empty ? context.Action.InstanceGuid : context.Action.SubFormInstanceGuid;
      this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(viewInstanceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", viewPartNode);

      this.ValidatePartValues(partListNode, context);
    }

    /// <summary>
    /// Control transfer. A view part is added only when context.viewGuid is set; otherwise the list
    /// holds only the common parts when it is validated.
    /// </summary>
    private void BuildControlTransfer(XmlNode actionNode, Context context)
    {
      XmlNode partListNode = this.BuildCommonActionParts(actionNode, context, false);

      // Guid.Equals compares values, so any GUID other than Guid.Empty, whatever its form, adds
      // the view part.
      if (!context.viewGuid.Equals(Guid.Empty))
      {
        // View
        XmlNode viewPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");
        partListNode.AppendChild(viewPartNode);
        Guid viewInstanceGuid = context.Action.SubFormGuid == Guid.Empty ? context.Action.InstanceGuid : context.Action.SubFormInstanceGuid;
        this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(viewInstanceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", viewPartNode);
      }

      this.ValidatePartValues(partListNode, context);
    }

    /// <summary>
    /// Form-level control action. It adds one FormControl part keyed by controlGuid, with no view,
    /// form or data node.
    /// </summary>
    private void BuildFormControlActionParts(XmlNode actionNode, Context context)
    {
      XmlNode partListNode = this.BuildCommonActionParts(actionNode, context, false);

      // Form Control
      partListNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.controlGuid), context.controlName, "FormControl"));

      this.ValidatePartValues(partListNode, context);
    }

    /// <summary>
    /// Form control inside a subform. The FormControl part comes first, then the hosting subform
    /// Form part with its subform data.
    /// </summary>
    private void BuildSubFormControlActionParts(XmlNode actionNode, Context context)
    {
      XmlNode partListNode = this.BuildCommonActionParts(actionNode, context, false);

      // Form Control
      partListNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.controlGuid), context.controlName, "FormControl"));

      // Subform Form
      XmlNode formPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), string.Format(CultureInfo.CurrentCulture, Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");
      partListNode.AppendChild(formPartNode);
      this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), formPartNode);

      this.ValidatePartValues(partListNode, context);
    }

    /// <summary>
    /// Panel show or hide. It adds one Panel part built from panelGuid and panelName; no view, form
    /// or data node is added.
    /// </summary>
    private void BuildPanelShowHide(XmlNode actionNode, Context context)
    {
      XmlNode partListNode = this.BuildCommonActionParts(actionNode, context, false);

      // Panel
      partListNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.panelGuid), context.panelName, "Panel"));

      this.ValidatePartValues(partListNode, context);
    }

    /// <summary>
    /// Set view control properties. The view part always gets the subform resource format and has
    /// no data node, and the control part comes after it, which reverses the control-then-view
    /// order used by the other control builders.
    /// </summary>
    private void BuildSetViewControlProperties(XmlNode actionNode, Context context)
    {
      XmlNode partListNode = this.BuildCommonActionParts(actionNode, context, false);

      // View
      XmlNode viewPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), string.Format(CultureInfo.CurrentCulture, Resources.RuleHelper.SubFormPartDisplayName, context.viewMviName, context.EventFriendlyName), "View");
      partListNode.AppendChild(viewPartNode);

      // View Control
      XmlNode controlPartNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.controlGuid), context.controlName, "ViewControl");
      // The control part is appended last, so it follows the view in the list that
      // ValidatePartValues checks.
      partListNode.AppendChild(controlPartNode);

      this.ValidatePartValues(partListNode, context);
    }
  }
}
