/*
 * Builds a RuleHelper.Context that describes one rule handler. It first copies in the handler, its
 * owning event and the value of any "Location" property, then branches on the handler type. For
 * Action handlers, the function's name and its subform and instance GUIDs decide which items are
 * resolved (form, view, external view or external form) and which rule handler name is chosen.
 * Else, Error and all other types just get a fixed logical handler name. ResolveHandler and
 * BuildHandlerFriendlyName then run on the filled context.
 */
using System;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;

namespace SourceCode.Forms.Utilities
{
 public partial class RuleHelper : IDisposable
 {
  public RuleHelper.Context BuildContext(Handler handler)
  {
   RuleHelper.Context context = new RuleHelper.Context();
   context.handlerType = handler.HandlerType;
   context.handler = handler;
   Event event1 = this.GetEvent((BaseObject) handler);
   context.Event = event1;
   context.EventGuid = ((SourceCode.Framework.PersistableObject) event1).Guid;
   // If more than one property is named "Location", the value of the last one is kept.
   foreach (Authoring.Property property in (System.Collections.CollectionBase) handler.Properties)
   {
    string name = property.Name;
    if (name == "Location")
     context.Location = property.Value;
   }
   switch (context.handlerType)
   {
    case HandlerType.Action:
     HandlerFunction function = context.handler.Function;
     context.SubformGuid = function.SubFormGuid;
     context.InstanceGuid = function.InstanceGuid;
     // The State parameter's SourceID must match an ActionItemState member name, or Enum.Parse
     // throws.
     context.itemState = (ActionItemState) Enum.Parse(typeof (ActionItemState), this.GetPropertyExpressionBySourceType(((FunctionExpression) function).Parameters, PropertyExpressionSourceType.State).SourceID);
     // ViewItemsCollection functions take this row-iteration path and leave the switch from inside
     // it; every other action function goes on to the control path below.
     if (((FunctionExpression) function).Name == "ViewItemsCollection")
     {
      // With no subform, a non-empty instance GUID resolves the form and then its view, while an
      // empty one resolves a plain view.
      if (context.SubformGuid == Guid.Empty)
      {
       if (context.InstanceGuid != Guid.Empty)
       {
        this.ResolveForm(context, context.Event);
        this.ResolveFormView(context, function);
       }
       else
        this.ResolveView(context, context.Event);
       context.RuleHandlerName = "ForEachListViewRowHandler";
       context.HandlerFriendlyName = string.Format(Resources.RuleHelper.ForEachListViewRowHandler, (object) context.viewName, (object) context.itemState.ToString());
       break;
      }
      // With a subform, the subform action is looked up first; it supplies the event friendly
      // name, and its FormGuid chooses between the external view and the external form.
      this.GetSubFormAction(context, function.SubFormGuid, event1);
      context.EventFriendlyName = this.GetEventFriendlyNameForSubForm(context.SubItemAction);
      if (context.SubItemAction.FormGuid == Guid.Empty)
      {
       context.RuleHandlerName = "SubViewForEachListViewRowHandler";
       this.ResolveExternalView(context, (SourceCode.Forms.Authoring.Eventing.Action) null);
       context.HandlerFriendlyName = string.Format(Resources.RuleHelper.SubViewForEachListViewRowHandler, (object) context.viewName, (object) context.itemState.ToString());
       break;
      }
      context.RuleHandlerName = "SubFormViewForEachListViewRowHandler";
      this.ResolveExternalForm(context, (SourceCode.Forms.Authoring.Eventing.Action) null);
      context.InstanceGuid = function.InstanceGuid;
      this.ResolveFormView(context, function);
      context.HandlerFriendlyName = string.Format(Resources.RuleHelper.SubFormViewForEachListViewRowHandler, (object) context.formName, (object) context.viewName, (object) context.itemState.ToString());
      break;
     }
     PropertyExpression expressionBySourceType = this.GetPropertyExpressionBySourceType(((FunctionExpression) function).Parameters, PropertyExpressionSourceType.Control);
     // controlGuid stays unset when there is no Control parameter or its SourceID is null.
     if (expressionBySourceType != null && expressionBySourceType.SourceID != null)
      context.controlGuid = new Guid(expressionBySourceType.SourceID);
     // This follows the same subform and instance decision as the row-iteration branch, but uses
     // the control-item handler names.
     if (context.SubformGuid == Guid.Empty)
     {
      if (function.InstanceGuid != Guid.Empty)
      {
       this.ResolveForm(context, context.Event);
       context.InstanceGuid = function.InstanceGuid;
       this.ResolveFormView(context, function);
       context.RuleHandlerName = "ForEachListControlOnViewItemHandler";
      }
      else
      {
       this.ResolveView(context, context.Event);
       context.RuleHandlerName = "ForEachListControlItemHandler";
      }
     }
     else
     {
      this.GetSubFormAction(context, function.SubFormGuid, event1);
      context.EventFriendlyName = this.GetEventFriendlyNameForSubForm(context.SubItemAction);
      if (context.SubItemAction.FormGuid == Guid.Empty)
      {
       context.RuleHandlerName = "SubViewForEachListControlItemHandler";
       this.ResolveExternalView(context, (SourceCode.Forms.Authoring.Eventing.Action) null);
      }
      else
      {
       context.RuleHandlerName = "SubFormViewForEachListControlItemHandler";
       this.ResolveExternalForm(context, (SourceCode.Forms.Authoring.Eventing.Action) null);
       context.InstanceGuid = function.InstanceGuid;
       this.ResolveFormView(context, function);
      }
     }
     // If no view was resolved, an empty ControlCollection with a null owner is passed, so
     // ResolveControl still runs.
     this.ResolveControl(context, context.View != null ? context.View.Controls : new ControlCollection((BaseObject) null), expressionBySourceType);
     break;
    case HandlerType.Else:
     context.RuleHandlerName = "ElseLogicalHandler";
     break;
    case HandlerType.Error:
     context.RuleHandlerName = "ErrorHandler";
     break;
    // Any handler type other than Action, Else or Error is treated as an If handler.
    default:
     context.RuleHandlerName = "IfLogicalHandler";
     break;
   }
   // These calls run for every handler type, after the switch has set RuleHandlerName and the
   // resolved items they depend on.
   this.ResolveHandler(context);
   this.BuildHandlerFriendlyName(context);
   return context;
  }
 }
}
