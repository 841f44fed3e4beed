/*
 * Builds a Context that describes one rule handler. It copies the handler, its event and its
 * Location property, then picks a handler name from the handler type. For ForEach handlers it
 * branches on whether the function loops over view items or over a list control, and on whether a
 * subform or a form instance is involved. Each branch calls the matching resolve helpers to fill
 * in view, form and control details, and ResolveHandler and BuildHandlerFriendlyName finish the
 * context.
 */
using System;
using System.DirectoryServices.AccountManagement;

using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Management;
using SourceCode.SmartObjects.Management;
using SourceCode.Workflow.Client;

namespace SourceCode.Forms.Utilities
{
	public partial class RuleHelper : IDisposable
	{
		public Context BuildContext(Handler handler)
		{
			var ctx = new Context();

			ctx.handlerType = handler.HandlerType;
			ctx.handler = handler;
			var evt = GetEvent(handler);
			ctx.Event = evt;
			ctx.EventGuid = evt.Guid;
			// Only the "Location" property is read; other properties are ignored, and if Location
			// appears twice the last value wins.
			foreach (Property prop in handler.Properties)
			{
				var name = prop.Name;
				switch (name)
				{
					case "Location":
						ctx.Location = prop.Value;
						break;
				}
			}

			switch (ctx.handlerType)
			{
				case HandlerType.ElseLogicalHandler:
					ctx.RuleHandlerName = "ElseLogicalHandler";
					break;
				case HandlerType.ErrorHandler:
					ctx.RuleHandlerName = "ErrorHandler";
					break;
				case HandlerType.ForEachHandler:
					var fun = ctx.handler.Function;
					ctx.SubformGuid = fun.SubFormGuid;
					ctx.InstanceGuid = fun.InstanceGuid;
					// The item state comes from the SourceID of the Guid-sourced parameter, parsed
					// as an ActionItemState name or number; Enum.Parse throws if it matches
					// neither.
					ctx.itemState = (ActionItemState)(Enum.Parse(typeof(ActionItemState), GetPropertyExpressionBySourceType(fun.Parameters, PropertyExpressionSourceType.Guid).SourceID));
					if (fun.Name == "ViewItemsCollection")
					{
						// An empty SubformGuid means the rule targets the current view or form. A
						// non-empty InstanceGuid means a view instance on a form, so both the form
						// and the view are resolved.
						if (ctx.SubformGuid == Guid.Empty)
						{
							if (ctx.InstanceGuid != Guid.Empty)
							{
								ResolveForm(ctx, ctx.Event);
								ResolveFormView(ctx, fun);
							}
							else
							{
								ResolveView(ctx, ctx.Event);
							}
							ctx.RuleHandlerName = "ForEachListViewRowHandler";
							ctx.HandlerFriendlyName = string.Format(Resources.RuleHelper.ForEachListViewRowHandler, ctx.viewName ?? string.Empty, ctx.itemState.ToString());
						}
						else
						{
							// GetSubFormAction fills SubItemAction, whose FormGuid then decides
							// whether the subform holds a single view or a whole form.
							GetSubFormAction(ctx, fun.SubFormGuid, evt);
							ctx.EventFriendlyName = GetEventFriendlyNameForSubForm(ctx.SubItemAction);
							if (ctx.SubItemAction.FormGuid == Guid.Empty)
							{
								ctx.RuleHandlerName = "SubViewForEachListViewRowHandler";
								ResolveExternalView(ctx, null);
								ctx.HandlerFriendlyName = string.Format(Resources.RuleHelper.SubViewForEachListViewRowHandler, ctx.viewName ?? string.Empty, ctx.itemState.ToString());
							}
							else
							{
								ctx.RuleHandlerName = "SubFormViewForEachListViewRowHandler";
								ResolveExternalForm(ctx, null);
								ctx.InstanceGuid = fun.InstanceGuid;
								ResolveFormView(ctx, fun);
								ctx.HandlerFriendlyName = string.Format(Resources.RuleHelper.SubFormViewForEachListViewRowHandler, ctx.formName ?? string.Empty, ctx.viewName ?? string.Empty, ctx.itemState.ToString());
							}
						}
					}
					else
					{
						var prop1 = GetPropertyExpressionBySourceType(fun.Parameters, PropertyExpressionSourceType.View);
						// controlGuid is set only when the View-sourced parameter exists and has a
						// SourceID; the Guid constructor throws on a malformed string.
						if (prop1 != null && prop1.SourceID != null)
							ctx.controlGuid = new Guid(prop1.SourceID);
						if (ctx.SubformGuid == Guid.Empty)
						{
							if (fun.InstanceGuid != Guid.Empty)
							{
								ResolveForm(ctx, ctx.Event);
								ctx.InstanceGuid = fun.InstanceGuid;
								ResolveFormView(ctx, fun);
								ctx.RuleHandlerName = "ForEachListControlOnViewItemHandler";
							}
							else
							{
								ResolveView(ctx, ctx.Event);
								ctx.RuleHandlerName = "ForEachListControlItemHandler";
							}
						}
						else
						{
							GetSubFormAction(ctx, fun.SubFormGuid, evt);
							ctx.EventFriendlyName = GetEventFriendlyNameForSubForm(ctx.SubItemAction);
							if (ctx.SubItemAction.FormGuid == Guid.Empty)
							{
								ctx.RuleHandlerName = "SubViewForEachListControlItemHandler";
								ResolveExternalView(ctx, null);
							}
							else
							{
								ctx.RuleHandlerName = "SubFormViewForEachListControlItemHandler";
								ResolveExternalForm(ctx, null);
								ctx.InstanceGuid = fun.InstanceGuid;
								ResolveFormView(ctx, fun);
							}
						}
						// If no view was resolved, a ControlCollection built with null is passed,
						// so ResolveControl never receives a null collection.
						ResolveControl(ctx, ctx.View?.Controls ?? new ControlCollection(null), prop1);
					}
					break;
				// Every handler type not listed above is treated as an IfLogicalHandler.
				default:
					ctx.RuleHandlerName = "IfLogicalHandler";
					break;
			}

			// These calls come after the switch so that they see the names, view, form and control
			// that the chosen branch set.
			ResolveHandler(ctx);
			BuildHandlerFriendlyName(ctx);

			return ctx;
		}
	}
}
