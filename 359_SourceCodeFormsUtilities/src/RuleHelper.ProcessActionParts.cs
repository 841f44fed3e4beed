/*
 * Turns authoring-time process, validation, list-capture and form-close actions into XML rule
 * parts under an action node, with one builder per action shape. Most builders follow the same
 * path: BuildCommonActionParts returns a source node, and View, Form, Process or Activity parts
 * are appended to it. Those parts use values already resolved into the shared Context, such as
 * guids, names and the friendly event name. ValidatePartValues checks the finished parts last.
 * Subform and subview variants label their target part with the SubFormPartDisplayName resource
 * and attach a subform data node instead of a plain data node. BuildFormValidateCondition instead
 * moves the action into a Condition under its owning handler, resolves the validation group, and
 * removes the original action node.
 */
using System;
using System.Data;
using System.Linq;
using System.Xml;
using System.Web;

using SourceCode.Forms.Client;
using SourceCode.Forms.Management;
using SourceCode.Forms.Management.Logging;
using SourceCode.Forms.Authoring;
using Definitions = SourceCode.Forms.Authoring.Definitions;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Security.Web;
using Controls = SourceCode.Forms.Management.Controls;
using SourceCode.Framework;
using Log = SourceCode.Forms.Management.Logging;
using SourceCode.HostClientAPI;
using SourceCode.SmartObjects.Management;
using SQL = SourceCode.SmartObjects.Management.SQL;
using SourceCode.Forms.Utilities.Resources;
using View = SourceCode.Forms.Authoring.View;
using ValidationGroup = SourceCode.Forms.Authoring.ValidationGroup;
using ValidationGroupControl = SourceCode.Forms.Authoring.ValidationGroupControl;

namespace SourceCode.Forms.Utilities
{
  public partial class RuleHelper : IDisposable
  {
    /// <summary>
    /// Builds parts for a process action raised on a view: a View target part carrying a data node
    /// for the right instance, then an Activity target part. It reads context.viewGuid,
    /// viewMviName, viewName, activityFullName and activityDisplayName, so these must be filled in
    /// on the context before the call.
    /// </summary>
    private void BuildActionViewProcessAction(XmlNode actionNode, Context context)
    {

      // Every call in this file passes false as the third argument. The returned node is the
      // parent that all target parts below are appended to.
      XmlNode sourceNode = BuildCommonActionParts(actionNode, context, false);

      //Build interaction node as target part
      XmlNode interactionNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");

      // Picks which instance the view data node refers to. With no subform (SubFormGuid is
      // Guid.Empty) the action's own InstanceGuid is used; otherwise the instance inside the
      // subform is used. E.g. SubFormGuid empty and InstanceGuid A gives A; SubFormGuid S and
      // SubFormInstanceGuid B gives B.
      Guid instanceGuid = context.Action.SubFormGuid == Guid.Empty ? context.Action.InstanceGuid : context.Action.SubFormInstanceGuid;

      // The subform guid is passed as it is, so for a plain view it is whatever GetGuidString
      // yields for Guid.Empty.
      this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(instanceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", interactionNode);

      // The View part comes before the Activity part among the source node's children.
      sourceNode.AppendChild(interactionNode);

      //Build activity node as target part
      string activityDisplayName;
      if (String.IsNullOrEmpty(context.Action.Properties.GetDisplayValue("ActivityFullName")))
      {
        activityDisplayName = context.Action.Properties["ActivityFullName"].Substring(context.Action.Properties["ActivityFullName"].LastIndexOf('\\') + 1);
      }

      // The Activity part takes its value and display from context.activityFullName and
      // context.activityDisplayName, so those fields must already be set when this runs.
      sourceNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, context.activityFullName, context.activityDisplayName, "Activity"));

      // Runs last so it sees every part appended to the source node above.
      ValidatePartValues(sourceNode, context);
    }

    /// <summary>
    /// Subview variant of the view process action. The View part's display is built from the
    /// SubFormPartDisplayName resource with the view's display name and the context's friendly
    /// event name. A subform data node replaces the plain data node.
    /// </summary>
    private void BuildActionSubViewProcessAction(XmlNode actionNode, Context context)
    {
      XmlNode sourceNode = this.BuildCommonActionParts(actionNode, context, false);

      //Build interaction node as target part
      XmlNode interactionNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), String.Format(Resources.RuleHelper.SubFormPartDisplayName, context.viewMviName, context.EventFriendlyName), "View");

      // Unlike the plain view builder, the action's own InstanceGuid is passed unconditionally,
      // together with the subform guid and the view guid as the last identifier.
      this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.viewName, "View", this.GetGuidString(context.viewGuid), interactionNode);
      sourceNode.AppendChild(interactionNode);

      //Build activity node as target part
      string activityDisplayName;
      if (String.IsNullOrEmpty(context.Action.Properties.GetDisplayValue("ActivityFullName")))
      {
        activityDisplayName = context.Action.Properties["ActivityFullName"].Substring(context.Action.Properties["ActivityFullName"].LastIndexOf('\\') + 1);
      }

      // Same Activity target part as in the plain view variant, appended after the View part.
      sourceNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, context.activityFullName, context.activityDisplayName, "Activity"));

      // Validation runs after both target parts are in place.
      ValidatePartValues(sourceNode, context);
    }

    /// <summary>
    /// Form-level counterpart of the subview builder. The target is the form itself, identified by
    /// context.formGuid and labelled with formName plus the friendly event name, followed by the
    /// Activity part.
    /// </summary>
    private void BuildActionSubFormProcessAction(XmlNode actionNode, Context context)
    {
      XmlNode sourceNode = this.BuildCommonActionParts(actionNode, context, false);

      //Build interaction node as target part
      XmlNode interactionNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), String.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");

      // The type "Form" and the form guid go in where the subview builder passes "View" and the
      // view guid.
      this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), interactionNode);

      sourceNode.AppendChild(interactionNode);

      //Build activity node as target part
      string activityDisplayName;
      if (String.IsNullOrEmpty(context.Action.Properties.GetDisplayValue("ActivityFullName")))
      {
        activityDisplayName = context.Action.Properties["ActivityFullName"].Substring(context.Action.Properties["ActivityFullName"].LastIndexOf('\\') + 1);
      }

      sourceNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, context.activityFullName, context.activityDisplayName, "Activity"));

      ValidatePartValues(sourceNode, context);
    }

    /// <summary>
    /// Combines the subform and view shapes. Three parts go under the source node in this order: a
    /// Form part with a subform data node, a View part with a plain data node, then the Activity
    /// part.
    /// </summary>
    private void BuildActionSubFormViewProcessAction(XmlNode actionNode, Context context)
    {
      XmlNode sourceNode = this.BuildCommonActionParts(actionNode, context, false);

      //Build interaction node as target part..The Form
      XmlNode interactionNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), String.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");

      this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), interactionNode);

      sourceNode.AppendChild(interactionNode);

      //Build interaction node as target part..The View
      XmlNode viewNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");

      // Same rule as in BuildActionViewProcessAction: a Guid.Empty subform means the action's
      // InstanceGuid, and anything else means SubFormInstanceGuid.
      Guid instanceGuid = context.Action.SubFormGuid == Guid.Empty ? context.Action.InstanceGuid : context.Action.SubFormInstanceGuid;

      // The view gets its own plain data node even though the form part above already carries a
      // subform data node, so both targets are described separately.
      this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(instanceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", viewNode);

      sourceNode.AppendChild(viewNode);

      //Build activity node as target part
      string activityDisplayName;
      if (String.IsNullOrEmpty(context.Action.Properties.GetDisplayValue("ActivityFullName")))
      {
        activityDisplayName = context.Action.Properties["ActivityFullName"].Substring(context.Action.Properties["ActivityFullName"].LastIndexOf('\\') + 1);
      }

      // The Activity part is the last of the three target parts.
      sourceNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, context.activityFullName, context.activityDisplayName, "Activity"));

      ValidatePartValues(sourceNode, context);
    }

    /// <summary>
    /// Builds parts for starting a process with no view or form target. Only a Process target part
    /// follows the common parts.
    /// </summary>
    private void BuildProcessStartAction(XmlNode actionNode, Context context)
    {
      XmlNode sourceNode = this.BuildCommonActionParts(actionNode, context, false);

      // Prefers the display value stored with the ProcessName property; the fallback below runs
      // when that is null or empty.
      string processDisplayName = context.Action.Properties.GetDisplayValue("ProcessName");
      if (string.IsNullOrEmpty(processDisplayName))
      {
        // Derives a short name by keeping the text after the last backslash of the full process
        // name, e.g. "Folder\Sub\Approval" gives "Approval". With no backslash, LastIndexOf
        // returns -1, the start index becomes 0 and the whole name is kept. A trailing backslash
        // gives an empty string.
        processDisplayName = context.Action.Properties["ProcessName"].Substring(context.Action.Properties["ProcessName"].LastIndexOf('\\') + 1);
      }

      // The part value is always the full ProcessName property; only the display uses the
      // shortened text.
      sourceNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, context.Action.Properties["ProcessName"], processDisplayName, "Process"));

      // Validation runs after the last part so the Process part is included.
      ValidatePartValues(sourceNode, context);
    }

    /// <summary>
    /// View-raised process start: a View target part with a plain data node, then the Process part
    /// built as in BuildProcessStartAction.
    /// </summary>
    private void BuildViewProcessStartAction(XmlNode actionNode, Context context)
    {
      XmlNode sourceNode = this.BuildCommonActionParts(actionNode, context, false);

      //Build target interaction part
      XmlNode interactionNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");

      // Guid.Empty subform selects InstanceGuid; any other subform guid selects
      // SubFormInstanceGuid.
      Guid instanceGuid = context.Action.SubFormGuid == Guid.Empty ? context.Action.InstanceGuid : context.Action.SubFormInstanceGuid;

      this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(instanceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", interactionNode);

      sourceNode.AppendChild(interactionNode);

      //Build target process part
      string processDisplayName = context.Action.Properties.GetDisplayValue("ProcessName");
      if (string.IsNullOrEmpty(processDisplayName))
      {
        // Same last-backslash fallback as in BuildProcessStartAction, e.g. "A\B" gives "B".
        processDisplayName = context.Action.Properties["ProcessName"].Substring(context.Action.Properties["ProcessName"].LastIndexOf('\\') + 1);
      }

      // The Process part is appended after the View part, so the View part is the first target.
      sourceNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, context.Action.Properties["ProcessName"], processDisplayName, "Process"));

      ValidatePartValues(sourceNode, context);
    }

    /// <summary>
    /// Subview process start. The View part is labelled through the SubFormPartDisplayName resource
    /// and gets a subform data node, then the Process part follows.
    /// </summary>
    private void BuildSubViewProcessStartAction(XmlNode actionNode, Context context)
    {
      XmlNode sourceNode = this.BuildCommonActionParts(actionNode, context, false);

      //Build interaction node as target part
      XmlNode interactionNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), String.Format(Resources.RuleHelper.SubFormPartDisplayName, context.viewMviName, context.EventFriendlyName), "View");

      // Uses the action's InstanceGuid directly rather than the SubFormGuid-based choice the plain
      // view builders make.
      this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.viewName, "View", this.GetGuidString(context.viewGuid), interactionNode);
      sourceNode.AppendChild(interactionNode);

      //Build target process part
      string processDisplayName = context.Action.Properties.GetDisplayValue("ProcessName");
      if (string.IsNullOrEmpty(processDisplayName))
      {
        processDisplayName = context.Action.Properties["ProcessName"].Substring(context.Action.Properties["ProcessName"].LastIndexOf('\\') + 1);
      }

      sourceNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, context.Action.Properties["ProcessName"], processDisplayName, "Process"));

      ValidatePartValues(sourceNode, context);
    }

    /// <summary>
    /// Subform process start targeting the form itself. It mirrors BuildSubViewProcessStartAction,
    /// with the form guid and name in place of the view's.
    /// </summary>
    private void BuildSubFormProcessStartAction(XmlNode actionNode, Context context)
    {
      XmlNode sourceNode = this.BuildCommonActionParts(actionNode, context, false);

      //Build interaction node as target part
      XmlNode interactionNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), String.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");

      // The type "Form" and context.formGuid identify the owning item here.
      this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), interactionNode);

      sourceNode.AppendChild(interactionNode);

      //Build target process part
      string processDisplayName = context.Action.Properties.GetDisplayValue("ProcessName");
      if (string.IsNullOrEmpty(processDisplayName))
      {
        processDisplayName = context.Action.Properties["ProcessName"].Substring(context.Action.Properties["ProcessName"].LastIndexOf('\\') + 1);
      }

      sourceNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, context.Action.Properties["ProcessName"], processDisplayName, "Process"));

      ValidatePartValues(sourceNode, context);
    }

    /// <summary>
    /// Subform-with-view process start. It builds a Form part with subform data, a View part with
    /// plain data, then a Process part, the same layout as BuildActionSubFormViewProcessAction but
    /// ending in a Process part.
    /// </summary>
    private void BuildSubFormViewProcessStartAction(XmlNode actionNode, Context context)
    {
      XmlNode sourceNode = this.BuildCommonActionParts(actionNode, context, false);

      //Build interaction node as target part ..The form
      XmlNode interactionNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), String.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");

      this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), interactionNode);

      sourceNode.AppendChild(interactionNode);

      //Build interaction node as target path ..The view
      XmlNode viewNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");

      // Guid.Empty subform selects InstanceGuid; otherwise SubFormInstanceGuid.
      Guid instanceGuid = context.Action.SubFormGuid == Guid.Empty ? context.Action.InstanceGuid : context.Action.SubFormInstanceGuid;

      this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(instanceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", viewNode);

      sourceNode.AppendChild(viewNode);


      //Build target process part
      string processDisplayName = context.Action.Properties.GetDisplayValue("ProcessName");
      if (string.IsNullOrEmpty(processDisplayName))
      {
        processDisplayName = context.Action.Properties["ProcessName"].Substring(context.Action.Properties["ProcessName"].LastIndexOf('\\') + 1);
      }

      // The full ProcessName stays the value; the display is the stored or derived short name.
      sourceNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, context.Action.Properties["ProcessName"], processDisplayName, "Process"));

      ValidatePartValues(sourceNode, context);
    }

    /// <summary>
    /// Process load without a view or form. Only the Activity target part is added after the common
    /// parts.
    /// </summary>
    private void BuildProcessLoadAction(XmlNode actionNode, Context context)
    {
      XmlNode sourceNode = this.BuildCommonActionParts(actionNode, context, false);

      //Build activity node as target part
      string activityDisplayName;
      if (String.IsNullOrEmpty(context.Action.Properties.GetDisplayValue("ActivityFullName")))
      {
        activityDisplayName = context.Action.Properties["ActivityFullName"].Substring(context.Action.Properties["ActivityFullName"].LastIndexOf('\\') + 1);
      }

      // Reads context.activityFullName and context.activityDisplayName, which must be set on the
      // context beforehand.
      sourceNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, context.activityFullName, context.activityDisplayName, "Activity"));

      ValidatePartValues(sourceNode, context);
    }

    /// <summary>
    /// View-raised process load, with the same part layout as BuildActionViewProcessAction: a View
    /// part with a data node, then the Activity part.
    /// </summary>
    private void BuildViewProcessLoadAction(XmlNode actionNode, Context context)
    {
      XmlNode sourceNode = this.BuildCommonActionParts(actionNode, context, false);

      //Build interaction node as target part
      XmlNode interactionNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");

      // Guid.Empty subform selects InstanceGuid; otherwise SubFormInstanceGuid.
      Guid instanceGuid = context.Action.SubFormGuid == Guid.Empty ? context.Action.InstanceGuid : context.Action.SubFormInstanceGuid;

      this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(instanceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", interactionNode);

      sourceNode.AppendChild(interactionNode);

      //Build activity node as target part
      string activityDisplayName;
      if (String.IsNullOrEmpty(context.Action.Properties.GetDisplayValue("ActivityFullName")))
      {
        activityDisplayName = context.Action.Properties["ActivityFullName"].Substring(context.Action.Properties["ActivityFullName"].LastIndexOf('\\') + 1);
      }

      sourceNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, context.activityFullName, context.activityDisplayName, "Activity"));

      ValidatePartValues(sourceNode, context);
    }

    /// <summary>
    /// Subview process load, laid out like BuildActionSubViewProcessAction.
    /// </summary>
    private void BuildSubViewProcessLoadAction(XmlNode actionNode, Context context)
    {
      XmlNode sourceNode = this.BuildCommonActionParts(actionNode, context, false);

      //Build interaction node as target part
      XmlNode interactionNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), String.Format(Resources.RuleHelper.SubFormPartDisplayName, context.viewMviName, context.EventFriendlyName), "View");

      // Passes the action's own InstanceGuid with the subform guid and the view guid.
      this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.viewName, "View", this.GetGuidString(context.viewGuid), interactionNode);

      sourceNode.AppendChild(interactionNode);

      //Build activity node as target part
      string activityDisplayName;
      if (String.IsNullOrEmpty(context.Action.Properties.GetDisplayValue("ActivityFullName")))
      {
        activityDisplayName = context.Action.Properties["ActivityFullName"].Substring(context.Action.Properties["ActivityFullName"].LastIndexOf('\\') + 1);
      }

      sourceNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, context.activityFullName, context.activityDisplayName, "Activity"));

      ValidatePartValues(sourceNode, context);
    }

    /// <summary>
    /// Subform process load targeting the form, laid out like BuildActionSubFormProcessAction.
    /// </summary>
    private void BuildSubFormProcessLoadAction(XmlNode actionNode, Context context)
    {
      XmlNode sourceNode = this.BuildCommonActionParts(actionNode, context, false);

      //Process subform as target part
      XmlNode interactionNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), String.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");

      // Form guid and form name stand in for the view's values used by the subview variant.
      this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), interactionNode);

      sourceNode.AppendChild(interactionNode);

      //Build activity node as target part
      string activityDisplayName;
      if (String.IsNullOrEmpty(context.Action.Properties.GetDisplayValue("ActivityFullName")))
      {
        activityDisplayName = context.Action.Properties["ActivityFullName"].Substring(context.Action.Properties["ActivityFullName"].LastIndexOf('\\') + 1);
      }

      sourceNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, context.activityFullName, context.activityDisplayName, "Activity"));

      ValidatePartValues(sourceNode, context);
    }

    /// <summary>
    /// Subform-with-view process load: Form part, View part, then Activity part, matching
    /// BuildActionSubFormViewProcessAction.
    /// </summary>
    private void BuildSubFormViewProcessLoadAction(XmlNode actionNode, Context context)
    {
      XmlNode sourceNode = this.BuildCommonActionParts(actionNode, context, false);

      //Build interaction node as target part path..The Form
      XmlNode interactionNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), String.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");

      this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), interactionNode);

      sourceNode.AppendChild(interactionNode);

      //Build interaction node as target part..The View
      XmlNode viewNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");

      // Same instance choice as the other view parts: Guid.Empty subform means InstanceGuid,
      // otherwise SubFormInstanceGuid.
      Guid instanceGuid = context.Action.SubFormGuid == Guid.Empty ? context.Action.InstanceGuid : context.Action.SubFormInstanceGuid;

      this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(instanceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", viewNode);

      sourceNode.AppendChild(viewNode);

      //Build activity node as target part
      string activityDisplayName;
      if (String.IsNullOrEmpty(context.Action.Properties.GetDisplayValue("ActivityFullName")))
      {
        activityDisplayName = context.Action.Properties["ActivityFullName"].Substring(context.Action.Properties["ActivityFullName"].LastIndexOf('\\') + 1);
      }

      // Activity part last, after both interaction parts.
      sourceNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, context.activityFullName, context.activityDisplayName, "Activity"));

      ValidatePartValues(sourceNode, context);
    }

    /// <summary>
    /// Builds a handler-group action. The action node gets a Name attribute and a Handlers child,
    /// and every handler owned by the action is transformed into that child. Unlike the part
    /// builders, it adds no parts and does not call ValidatePartValues.
    /// </summary>
    private void BuildHandlerAction(XmlNode actionNode, Context context)
    {
      // CreateAttribute yields an empty attribute that the next line fills through the indexer. If
      // a Name attribute already exists, XmlAttributeCollection.Append replaces it, so the node
      // keeps a single Name.
      actionNode.Attributes.Append(actionNode.OwnerDocument.CreateAttribute("Name"));
      actionNode.Attributes["Name"].Value = context.RuleActionName;

      //We need to create the handler XmlNode to append to the action node.
      XmlNode handlers = actionNode.OwnerDocument.CreateElement("Handlers");
      // The Handlers element is attached first and then passed as the parent for every transformed
      // handler.
      actionNode.AppendChild(handlers);

      //Transform the Authoring Handler object to an XmlDocument
      foreach (Handler handler in ((HandlerParent)context.Action).Handlers)
      {
        // Each handler is passed with the context's inner context, rule definition, rule instance
        // and the Handlers element. The cast in the loop header throws InvalidCastException if the
        // action is not a HandlerParent.
        this.TransformAuthoringHandlerToRuleHandler(context.context, context.ruleDefinition, context.ruleInstance, handler, handlers);
      }

      return;
    }

    /// <summary>
    /// Turns a form validation action into a Condition element under the handler that owns it. It
    /// writes the validation group settings and resolves the group from a view, a subform (external
    /// view or form) or the form. Each group control is listed as a Source. The condition is marked
    /// Invalid when the action or group is missing. Comments are copied over, and the original
    /// action node is finally removed from the document.
    /// </summary>
    private void BuildFormValidateCondition(XmlNode actionNode, Context context)
    {
      // The owning rule is looked up by the guid of the event that raised this action. The path
      // Rules/Rule/Handler/Conditions for that rule and handler must already exist; otherwise
      // SelectSingleNode returns null and the AppendChild below throws NullReferenceException. The
      // rule ID goes through XmlHelper.XPathParameterEncode, while the handler guid is placed in
      // quotes directly.
      string eventGuid = this.GetEvent(context.Action).Guid.ToString();
      // The Condition element stands in for this action in the rule XML; the action node itself is
      // removed at the end.
      XmlNode handlerNode = actionNode.OwnerDocument.CreateElement("Condition");

      //We need to tag the action under the handler that owns it
      actionNode.OwnerDocument.SelectSingleNode(String.Format("Rules/Rule[@ID={0}]//Handler[@ID='{1}']/Conditions",
                                                              XmlHelper.XPathParameterEncode(eventGuid),
                                                              context.Action.Handler.Guid.ToString())).AppendChild(handlerNode);

      // The Condition is named after the rule action name held on the context.
      handlerNode.Attributes.Append(handlerNode.OwnerDocument.CreateAttribute("Name"));
      handlerNode.Attributes["Name"].Value = context.RuleActionName;

      //Now we tag the action parts under the Action node.
      XmlNode partsNode = handlerNode.OwnerDocument.CreateElement("Parts");
      // Parts holds the optional View part and the ConfigureCondition part built below.
      handlerNode.AppendChild(partsNode);

      // declare group reference variables
      ValidationGroup group = null;
      // group stays null if no branch below resolves it. That leaves the ConfigureCondition part
      // empty and, for non-reference actions, marks it Invalid.
      Guid groupGuid = Guid.Empty;

      //Build component target part of type validate
      XmlNode validationGroupNode = handlerNode.OwnerDocument.CreateElement("ValidationGroup");
      XmlAttribute vgIDAttribute = handlerNode.OwnerDocument.CreateAttribute("ID");
      XmlAttribute vgIgnoreInvisibleControlsAttribute = handlerNode.OwnerDocument.CreateAttribute("IgnoreInvisibleControls");
      XmlAttribute vgIgnoreDisabledControlsAttribute = handlerNode.OwnerDocument.CreateAttribute("IgnoreDisabledControls");
      XmlAttribute vgIgnoreReadOnlyControlsAttribute = handlerNode.OwnerDocument.CreateAttribute("IgnoreReadOnlyControls");

      // Missing Ignore* properties become empty strings rather than null, so these attributes are
      // always written, possibly empty.
      string ignoreInvisibleControls = context.Action.Properties["IgnoreInvisibleControls"] != null ? context.Action.Properties["IgnoreInvisibleControls"].ToString() : "";
      string ignoreDisabledControls = context.Action.Properties["IgnoreDisabledControls"] != null ? context.Action.Properties["IgnoreDisabledControls"].ToString() : "";
      string ignoreReadOnlyControls = context.Action.Properties["IgnoreReadOnlyControls"] != null ? context.Action.Properties["IgnoreReadOnlyControls"].ToString() : "";

      // all design time validation groups share the same guid
      // and validation group events will refer to these common guids
      groupGuid = new Guid(context.Action.Properties["GroupID"]);

      // GroupID was parsed with new Guid just above: a malformed string throws FormatException,
      // and a null one throws ArgumentNullException, before any attribute value is assigned.
      vgIDAttribute.Value = groupGuid.ToString();
      vgIgnoreInvisibleControlsAttribute.Value = ignoreInvisibleControls;
      vgIgnoreDisabledControlsAttribute.Value = ignoreDisabledControls;
      vgIgnoreReadOnlyControlsAttribute.Value = ignoreReadOnlyControls;

      validationGroupNode.Attributes.Append(vgIDAttribute);
      validationGroupNode.Attributes.Append(vgIgnoreInvisibleControlsAttribute);
      validationGroupNode.Attributes.Append(vgIgnoreDisabledControlsAttribute);
      validationGroupNode.Attributes.Append(vgIgnoreReadOnlyControlsAttribute);

      handlerNode.Attributes.Append(handlerNode.OwnerDocument.CreateAttribute("IsCurrentHandler"));
      // IsCurrentHandler is the inverse of IsReference, written as "True" or "False" by
      // bool.ToString.
      handlerNode.Attributes["IsCurrentHandler"].Value = (!context.Action.IsReference).ToString();

      handlerNode.Attributes.Append(handlerNode.OwnerDocument.CreateAttribute("Enabled"));
      handlerNode.Attributes["Enabled"].Value = context.Action.IsEnabled.ToString();

      handlerNode.Attributes.Append(handlerNode.OwnerDocument.CreateAttribute("ID"));
      // ID and DefinitionID are lower-cased explicitly; HandlerID is written with Guid.ToString as
      // it is.
      handlerNode.Attributes["ID"].Value = context.Action.Guid.ToString().ToLowerInvariant();

      handlerNode.Attributes.Append(handlerNode.OwnerDocument.CreateAttribute("HandlerID"));
      handlerNode.Attributes["HandlerID"].Value = context.Action.Handler.Guid.ToString();

      handlerNode.Attributes.Append(handlerNode.OwnerDocument.CreateAttribute("Context"));
      // Context falls back to an empty string when the Location property is null.
      handlerNode.Attributes["Context"].Value = context.Action.Properties["Location"] != null ?
                                                  context.Action.Properties["Location"] : "";

      handlerNode.Attributes.Append(handlerNode.OwnerDocument.CreateAttribute("DefinitionID"));
      handlerNode.Attributes["DefinitionID"].Value = context.Action.DefinitionGuid.ToString().ToLowerInvariant();

      // InstanceID is written only for an instance-bound action; with Guid.Empty the attribute is
      // left out entirely.
      if (context.Action.InstanceGuid != Guid.Empty)
      {
        handlerNode.Attributes.Append(handlerNode.OwnerDocument.CreateAttribute("InstanceID"));
        handlerNode.Attributes["InstanceID"].Value = context.Action.InstanceGuid.ToString().ToLowerInvariant();
      }

      //Find the validation group so we can transform the validation to xml
      if (this.GetEvent(context.Action).View != null && context.Action.SubFormGuid == Guid.Empty)
      {
        //Build external validation group action target part
        XmlNode targetNode = handlerNode.OwnerDocument.CreateElement("Part");
        // First branch: the event is raised on a view and not inside a subform. A View part with
        // the resolved view guid and display name is added, and the group comes from context.View.
        XmlNode valueNode = handlerNode.OwnerDocument.CreateElement("Value");
        XmlNode displayNode = handlerNode.OwnerDocument.CreateElement("Display");

        targetNode.Attributes.Append(handlerNode.OwnerDocument.CreateAttribute("Name"));
        targetNode.Attributes["Name"].Value = "View";

        //Value
        this.ResolveView(context, this.GetEvent(context.Action));
        // ResolveView runs just before context.viewGuid and context.viewMviName are read, so these
        // values come from the context after the call.
        valueNode.AppendChild(handlerNode.OwnerDocument.CreateCDataSection(context.viewGuid.ToString()));

        //Display
        displayNode.AppendChild(handlerNode.OwnerDocument.CreateCDataSection(context.viewMviName));

        targetNode.AppendChild(valueNode);
        targetNode.AppendChild(displayNode);

        // The View part goes into Parts ahead of the ConfigureCondition part appended later.
        partsNode.AppendChild(targetNode);

        // grab the external validation group (same validation group for all validation groups shared between forms)
        group = context.View.ValidationGroups[groupGuid];
      }
      else if (context.Action.SubFormGuid != Guid.Empty)
      {
        // Second branch: the action sits inside a subform. GetSubFormAction is followed by a read
        // of context.SubItemAction, whose FormGuid chooses between an external view and an
        // external form.
        this.GetSubFormAction(context, context.Action.SubFormGuid, this.GetEvent(context.Action));

        // An empty FormGuid is handled as a view, and the group is taken from that view. The
        // null-conditional leaves group null when no view was resolved.
        if (context.SubItemAction.FormGuid == Guid.Empty)
        {
          this.ResolveExternalView(context, null);

          // grab the external validation group (same validation group for all validation groups shared between forms)
          group = context.View?.ValidationGroups[groupGuid];
        }
        else
        {
          // Otherwise the external form is resolved; if context.Form stays null, group stays null.
          this.ResolveExternalForm(context, null);

          if (context.Form != null)
          {
            // A group defined on the form itself wins. Otherwise the group is looked up on the
            // view that ResolveFormView resolves from the action's validation.
            if (context.Form.ValidationGroups.Contains(groupGuid))
            {
              // grab the external validation group (same validation group for all validation groups shared between forms)
              group = context.Form.ValidationGroups[groupGuid];
            }
            else
            {
              // context.InstanceGuid is set first because ResolveFormView runs right after on the
              // same context; the view it yields is then read from context.View.
              context.InstanceGuid = context.Action.InstanceGuid;
              this.ResolveFormView(context, context.Action.Validation);

              // grab the external validation group (same validation group for all validation groups shared between forms)
              group = context.View?.ValidationGroups[groupGuid];
            }
          }
        }
      }
      else
      {
        // Third branch: the event is on a form outside any subform. It uses the same
        // form-then-view lookup as the external form case.
        this.ResolveForm(context, this.GetEvent(context.Action));

        if (context.Form.ValidationGroups.Contains(groupGuid))
        {
          // grab the external validation group (same validation group for all validation groups shared between forms)
          group = context.Form?.ValidationGroups[groupGuid];
        }
        else
        {
          // The action's instance is copied to the context before ResolveFormView, as in the
          // subform branch.
          context.InstanceGuid = context.Action.InstanceGuid;
          this.ResolveFormView(context, context.Action.Validation);

          // grab the external validation group (same validation group for all validation groups shared between forms)
          group = context.View?.ValidationGroups[groupGuid];
        }
      }

      //Build component target part
      XmlNode componentNode = handlerNode.OwnerDocument.CreateElement("Part");
      XmlNode componentValueNode = handlerNode.OwnerDocument.CreateElement("Value");
      XmlNode componentDisplayNode = handlerNode.OwnerDocument.CreateElement("Display");

      componentNode.Attributes.Append(handlerNode.OwnerDocument.CreateAttribute("Name"));
      // The ConfigureCondition part carries the serialized validation group as its value and
      // "Configured" as its display when the group has controls.
      componentNode.Attributes["Name"].Value = "ConfigureCondition";

      //Create the value node
      XmlNode formNode = handlerNode.OwnerDocument.CreateElement("ValidationGroups");

      // MessageLocation is written as the group's Type attribute.
      string messageLocation = context.Action.Properties["MessageLocation"];
      validationGroupNode.Attributes.Append(handlerNode.OwnerDocument.CreateAttribute("Type"));
      validationGroupNode.Attributes["Type"].Value = messageLocation;

      // only map the controls to the individual action record itself not the parent group
      if (group != null)
      {
        // controls
        foreach (ValidationGroupControl control in group.Controls)
        {
          // One Source element is made per control in the group, e.g. a group of three controls
          // yields three Source children under ValidationGroup.
          XmlNode validationControlNode = handlerNode.OwnerDocument.CreateElement("Source");

          XmlAttribute sourceTypeAttribute = handlerNode.OwnerDocument.CreateAttribute("SourceType");
          XmlAttribute idAttribute = handlerNode.OwnerDocument.CreateAttribute("ID");
          XmlAttribute isRequiredAttribute = handlerNode.OwnerDocument.CreateAttribute("IsRequired");
          XmlAttribute instanceIdAttribute = handlerNode.OwnerDocument.CreateAttribute("InstanceID");

          sourceTypeAttribute.Value = "Control";
          idAttribute.Value = control.ControlGuid.ToString();
          // IsRequired is written as "True" or "False". InstanceID is written even when it is
          // Guid.Empty, unlike on the Condition.
          isRequiredAttribute.Value = control.IsRequired.ToString();
          instanceIdAttribute.Value = control.InstanceGuid.ToString();

          validationControlNode.Attributes.Append(sourceTypeAttribute);
          validationControlNode.Attributes.Append(idAttribute);
          validationControlNode.Attributes.Append(isRequiredAttribute);
          validationControlNode.Attributes.Append(instanceIdAttribute);

          // add the validation conditions for the control within the current handler
          if ((control.Validation.Status & ValidationStatus.Resolved) == ValidationStatus.Resolved)
            this.AnnotateNodeAndRule(validationControlNode, context, control.Validation);

          // Only controls whose validation status includes the Resolved flag get
          // AnnotateNodeAndRule applied; the others are still listed as plain Source elements.
          validationGroupNode.AppendChild(validationControlNode);
        }

        // With no controls, the value and display stay empty elements, so the part shows as
        // unconfigured.
        if (group.Controls.Count > 0)
        {
          // append validation group section
          formNode.AppendChild(validationGroupNode);
          // The whole ValidationGroups fragment goes into a CDATA section as OuterXml text rather
          // than as child elements, so readers must parse it again.
          componentValueNode.AppendChild(handlerNode.OwnerDocument.CreateCDataSection(formNode.OuterXml));
          componentDisplayNode.AppendChild(handlerNode.OwnerDocument.CreateCDataSection("Configured"));
        }
      }

      #region Comment
      // Comments are copied from the old action node before it is removed, and only when their
      // text is non-empty.
      if (actionNode.SelectSingleNode("Comments") != null && !string.IsNullOrEmpty(actionNode.SelectSingleNode("Comments").InnerText))
      {
        XmlNode commentNode = handlerNode.OwnerDocument.CreateElement("Comments");
        commentNode.AppendChild(handlerNode.OwnerDocument.CreateTextNode(actionNode.SelectSingleNode("Comments").InnerText));
        handlerNode.AppendChild(commentNode);
      }
      #endregion

      //  If the user deletes controls from a validation group, or removes all controls
      //  Check the conditions flow to see if this action can no longer be configured and the action and target is no longer valid.
      bool invalidAction = (context.Action.Validation.Status & ValidationStatus.Missing) == ValidationStatus.Missing;
      // Invalid applies when the action's status has Missing, when no group was found for a
      // non-reference action, or when the found group's status has Missing. E.g. a reference
      // action with no group is not marked, but a non-reference one is.
      bool invalidComponent = group != null && (group.Validation.Status & ValidationStatus.Missing) == ValidationStatus.Missing;
      if ((invalidAction
          || (group == null && context.Action != null && !context.Action.IsReference))
          || invalidComponent)
      {
        // Invalid is set both on the part and on the Condition itself.
        componentNode.Attributes.Append(handlerNode.OwnerDocument.CreateAttribute("Invalid"));
        componentNode.Attributes["Invalid"].Value = "true";

        handlerNode.Attributes.Append(handlerNode.OwnerDocument.CreateAttribute("Invalid"));
        handlerNode.Attributes["Invalid"].Value = "true";
      }

      //This actionNode is no longer used.  We need to combine it into the
      //parent Handler as a component target declaration.

      componentNode.AppendChild(componentValueNode);
      // The value and display, filled or empty, are attached regardless of validity.
      componentNode.AppendChild(componentDisplayNode);

      partsNode.AppendChild(componentNode);

      //remove the old action node from where it was
      actionNode.ParentNode.RemoveChild(actionNode);

      // The action node was detached just above, so it must have a parent when this method runs.
      // Parts are validated here because this action builds no source node.
      ValidatePartValues(partsNode, context);

      return;
    }

    /// <summary>
    /// Builds parts for capturing a list row on a view: the common parts plus a View target part
    /// with a plain data node.
    /// </summary>
    private void BuildCaptureListRowFunctionality(XmlNode actionNode, Context context)
    {
      XmlNode sourceNode = this.BuildCommonActionParts(actionNode, context, false);

      //Build interaction node as target part
      XmlNode interactionNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");

      // The View part is appended before its data node is built. AppendChild attaches the node
      // itself, so anything added to interactionNode afterwards still shows up under the source
      // node.
      sourceNode.AppendChild(interactionNode);

      // Guid.Empty subform selects InstanceGuid; otherwise SubFormInstanceGuid.
      Guid instanceGuid = context.Action.SubFormGuid == Guid.Empty ? context.Action.InstanceGuid : context.Action.SubFormInstanceGuid;

      this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(instanceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", interactionNode);

      ValidatePartValues(sourceNode, context);
    }

    /// <summary>
    /// Subview variant: a View part labelled through SubFormPartDisplayName, with a subform data
    /// node.
    /// </summary>
    private void BuildSubViewCaptureListRowFunctionality(XmlNode actionNode, Context context)
    {
      XmlNode sourceNode = this.BuildCommonActionParts(actionNode, context, false);

      //Build interaction node as target part
      XmlNode interactionNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), String.Format(Resources.RuleHelper.SubFormPartDisplayName, context.viewMviName, context.EventFriendlyName), "View");

      sourceNode.AppendChild(interactionNode);

      // The action's own InstanceGuid is passed directly, as in the other subview builders.
      this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.viewName, "View", this.GetGuidString(context.viewGuid), interactionNode);

      ValidatePartValues(sourceNode, context);
    }

    /// <summary>
    /// Subform variant: a Form part with subform data, then a View part with plain data, each
    /// appended before its data node is added.
    /// </summary>
    private void BuildSubFormCaptureListRowFunctionality(XmlNode actionNode, Context context)
    {
      XmlNode sourceNode = this.BuildCommonActionParts(actionNode, context, false);

      //Build interaction node as target part
      XmlNode interactionNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), String.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, context.EventFriendlyName), "Form");

      sourceNode.AppendChild(interactionNode);

      this.BuildPartSubFormDataNode(actionNode.OwnerDocument, this.GetGuidString(context.Action.SubFormGuid), this.GetGuidString(context.Action.InstanceGuid), context.formName, "Form", this.GetGuidString(context.formGuid), interactionNode);

      //Build interaction node as target part
      XmlNode viewNode = this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.viewGuid), context.viewMviName, "View");

      sourceNode.AppendChild(viewNode);

      Guid instanceGuid = context.Action.SubFormGuid == Guid.Empty ? context.Action.InstanceGuid : context.Action.SubFormInstanceGuid;

      // The view's data node uses the same Guid.Empty-based instance choice as the plain view
      // builders.
      this.BuildPartDataNode(actionNode.OwnerDocument, this.GetGuidString(instanceGuid), this.GetGuidString(context.Action.SubFormGuid), context.viewName, null, "View", viewNode);

      ValidatePartValues(sourceNode, context);
    }

    /// <summary>
    /// Closing a form: the only target part is the Form, built from context.formGuid and
    /// context.formName.
    /// </summary>
    private void BuildFormCloseAction(XmlNode actionNode, Context context)
    {
      XmlNode sourceNode = this.BuildCommonActionParts(actionNode, context, false);

      //Build target view part
      sourceNode.AppendChild(this.BuildPartNode(actionNode.OwnerDocument, this.GetGuidString(context.formGuid), context.formName, "Form"));

      // No data node is built for this Form part, unlike in the subform builders.
      ValidatePartValues(sourceNode, context);
    }
  }
}
