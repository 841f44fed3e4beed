/*
 * Turns a rule event into a Context that says which form, view, control, parameter or subform part
 * the event belongs to, along with display text for it. BuildContext branches first on the event's
 * SourceType, then on its Name and on whether SubFormGuid and InstanceGuid are empty, and calls
 * the Resolve* and GetSubFormAction helpers to fill names, GUIDs and objects into one shared
 * context before it formats Location and EventFriendlyName from them. After the switch it resolves
 * the event by RuleEventName, then either applies custom-name formatting or builds the default
 * friendly name. It writes RuleFriendlyName and Location back into the event's Properties.
 * Exceptions raised during resolution are logged, and the partly filled context is still returned.
 */
using System;
using System.Linq;
using System.Security.Principal;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Framework;
using SourceCode.Framework.Rules;
using SourceCode.Security.Cryptography;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Client;
using Action = SourceCode.Forms.Authoring.Eventing.Action;
using Management = SourceCode.Forms.Management;
using Authoring = SourceCode.Forms.Authoring;

using Log = SourceCode.Forms.Controls.Web.Shared.Log;
namespace SourceCode.Forms.Utilities
{
	public partial class RuleHelper: IDisposable
	{
		#region BuildContext

		/// <summary>
		/// Builds the context in three stages: the switch sets RuleEventName, Location and
		/// EventFriendlyName for the event's source; the steps after it resolve the event and
		/// settle the friendly names; and the lines after the try block copy the results onto
		/// ev.Properties. Helpers called here write into the same context, so later lines read
		/// fields such as formName or viewMviName that earlier calls left there. The order of calls
		/// inside each branch therefore matters.
		/// </summary>
		public Context BuildContext(Event ev)
		{
			var context = new Context();

			// The GUID is recorded before the try block, so it is added even when resolving the
			// event later throws.
			_eventBuildContextPerformed.Add(ev.Guid);

			// Initialize location
			context.Location = Utilities.Resources.Rules.ErrorRuleLocationNotResolved;

			// Initialize event friendly name
			context.RuleFriendlyName = ev.Properties["RuleName"];

			// Everything that can fail is inside this try. The catch only logs, so a bad event
			// yields a partly filled context instead of an exception.
			try
			{
				// context.Event is the same object as ev. Later checks on
				// context.Event.InstanceGuid therefore read the same value as ev.InstanceGuid.
				context.Event = ev;
				context.EventGuid = ev.Guid;
				context.InstanceGuid = ev.InstanceGuid;
				// SubformGuid copies ev.SubFormGuid. Branches below pass either one to
				// GetSubFormAction with the same effect.
				context.SubformGuid = ev.SubFormGuid;

				// The listed source types are Event, View, Control, FormParameter, ViewParameter
				// and Rule. There is no default case, so any other type skips straight to the
				// post-switch steps with only the initial Location and RuleFriendlyName set.
				switch(ev.SourceType)
				{
					case EventSourceType.Event:
					{
						// The form is resolved first because every form-level branch below reads
						// context.formName for its Location or friendly name.
						ResolveForm(context, ev);

						// the first part of the formatted string if there is not a custom name
						context.EventName = GetResource("FormEventDisplayName_{0}", ev.Name);

						// Name checks use string ==, an ordinal case-sensitive comparison, so only
						// the exact spellings "WorkflowActioned", "WorkflowSubmit",
						// "ServerPreRender" and "Closed" select the special branches. Any other
						// name falls through to the generic form-event branches.
						if(ev.Name == "WorkflowActioned")
						{
							// Form_{WorkflowName}.Event_WorkflowActioned => Event_WorkflowActioned_{ActionName} at Form {FormName}
							if(ev.SubFormGuid == Guid.Empty)
							{
								context.RuleEventName = "FormWorkflowActioned";
								context.EventFriendlyName = Resources.RuleHelper.RuleNameWorkflowViewSubmitted;
								context.Location = context.formName;
							}
								// SubForm_{ViewName}_{InstanceGuid}.Event_WorkflowActioned => Event_WorkflowActioned_{ActionName} at Form Part {ViewName} on SubForm {SubFormName}
							else
							{
								context.RuleEventName = "SubFormWorkflowActioned";

								// The sub item action is looked up first, and the external form is
								// resolved with a null event only when an action was found. If
								// none is found, RuleEventName is still set but Location and
								// EventFriendlyName keep their earlier values.
								GetSubFormAction(context, context.SubformGuid, ev);
								if(context.SubItemAction != null)
								{
									ResolveExternalForm(context, null);
									context.Location = String.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, GetEventFriendlyNameForSubForm(context.SubItemAction));
									context.EventFriendlyName = FormatEventName(Resources.RuleHelper.RuleNameSubFormWorkflowActioned, context.formName);
								}
							}
						}
							// Form_{WorkflowName}.Event_WorkflowSubmit => Event_ViewSubmit, Event_FormActioned at Form {FormName}
						else if(ev.Name == "WorkflowSubmit")
						{
							if(ev.SubFormGuid == Guid.Empty)
							{
								context.RuleEventName = "FormWorkflowViewEvent";
								context.EventFriendlyName = Resources.RuleHelper.RuleNameWorkflowViewSubmitted;
								context.Location = context.formName;
							}
								// SubForm_{ViewName}_{InstanceGuid}.Event_WorkflowSubmit => Event_ViewSubmit, Event_FormActioned at Form Part {ViewName} on SubForm {SubFormName}
							else
							{
								context.RuleEventName = "SubFormWorkflowViewEvent";

								// Here the external form is resolved with ev before the sub item
								// action is looked up. This is the reverse of the WorkflowActioned
								// branch, which passes null after the lookup.
								ResolveExternalForm(context, ev);
								GetSubFormAction(context, context.SubformGuid, ev);
								context.Location = String.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, GetEventFriendlyNameForSubForm(context.SubItemAction));
								context.EventFriendlyName = FormatEventName(Resources.RuleHelper.RuleNameFormEventNameOther, context.formName, null, context.EventName);
							}
						}
						else if(ev.Name == "ServerPreRender")
						{
							// Form_{ViewName}.Event_ServerPreRender => Event_ServerPreRender at Form {FormName}
							if(ev.SubFormGuid == Guid.Empty)
							{
								context.RuleEventName = "FormServerPreRenderEvent";
								context.Location = context.formName;
								context.EventFriendlyName = Resources.RuleHelper.RuleNameFormServerPreRender;
							}
								// SubForm_{ViewName}_{InstanceGuid}.Event_ServerPreRender => Event_ServerPreRender at Form Part {ViewName} on SubForm {SubFormName}
							else
							{
								context.RuleEventName = "SubFormServerPreRenderEvent";

								ResolveExternalForm(context, ev);

								GetSubFormAction(context, context.SubformGuid, ev);

								// SubFormPartDisplayName takes two arguments: the resolved form
								// name and the sub item's friendly name from
								// GetEventFriendlyNameForSubForm.
								context.Location = String.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, GetEventFriendlyNameForSubForm(context.SubItemAction));
								context.EventFriendlyName = FormatEventName(Resources.RuleHelper.RuleNameSubFormServerPreRender, context.formName);
							}
						}
							// Form.Event_{EventName} => Event_{EventName} at Form {FormName}
						else if(ev.SubFormGuid == Guid.Empty)
						{
							context.RuleEventName = "FormEvent";
							context.Location = context.formName;
							context.EventFriendlyName = FormatEventName(Resources.RuleHelper.RuleNameFormEventNameCurrent, context.formName, null, context.EventName);
						}
							// SubForm_{ViewName}_{InstanceGuid}.Event_{EventName} => Event_{EventName} for Form Part {ViewName} on SubForm {SubFormName}
						else
						{
							// Generic events on a subform: both the external form and the sub item
							// action are resolved before the name check. Without an action,
							// neither RuleEventName nor Location is assigned.
							ResolveExternalForm(context, ev);
							GetSubFormAction(context, context.SubformGuid, ev);

							if(context.SubItemAction != null)
							{
								// Closed gets its own RuleEventName so ResolveEvent can tell it
								// apart from other opened-form events. The Location and
								// friendly-name formatting is the same in both branches.
								if(ev.Name == "Closed")
								{
									context.RuleEventName = "OpenedFormCloseEvent";
									context.Location = String.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, GetEventFriendlyNameForSubForm(context.SubItemAction));
									context.EventFriendlyName = FormatEventName(Resources.RuleHelper.RuleNameFormEventNameOther, context.formName, null, context.EventName);
								}
								else
								{
									context.RuleEventName = "OpenedFormEvent";
									context.Location = String.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, GetEventFriendlyNameForSubForm(context.SubItemAction));
									context.EventFriendlyName = FormatEventName(Resources.RuleHelper.RuleNameFormEventNameOther, context.formName, null, context.EventName);
								}
							}
						}
						break;
					}

					case EventSourceType.View:
					{
						// the first part of the formatted string if there is not a custom name
						context.EventName = GetResource("ViewEventDisplayName_{0}", ev.Name);

						// The view is resolved before the name checks so that the standalone-view
						// paths, where InstanceGuid is empty, already have viewMviName and
						// viewName.
						ResolveView(context, ev);

						if(ev.Name == "WorkflowActioned")
						{
							// Form_{WorkflowName}.Event_WorkflowActioned => Event_WorkflowActioned_{ActionName} at Form {FormName}
							if(ev.SubFormGuid.Equals(Guid.Empty))
							{
								// View_{ProcessName}_{InstanceGuid}.Event_WorkflowActioned => Event_WorkflowActioned_{ActionName} at Form View {ViewName}
								context.RuleEventName = "WorkflowActioned";

								// An empty InstanceGuid means the view is not placed on a form.
								// Only the resource text is used then, and Location comes from the
								// view resolved above.
								if(context.InstanceGuid.Equals(Guid.Empty))
								{
									context.EventFriendlyName = Resources.RuleHelper.RuleNameWorkflowActioned;
								}
									// Form_{WorkflowName}.View_{ViewName}.Event_WorkflowActioned => Event_WorkflowActioned_{ActionName} at Form View {ViewName}
								else
								{
									ResolveForm(context, ev);
									// ResolveFormView follows a form resolution (ResolveForm or
									// ResolveExternalForm) at every call in this method. The
									// current or external form is placed in the context before the
									// view on it is looked up.
									ResolveFormView(context, ev.Validation);

									context.RuleEventName = "FormViewWorkflowActioned";
									context.EventFriendlyName = string.Format(Resources.RuleHelper.RuleNameViewWorkflowActioned, context.viewMviName);
								}

								context.Location = context.viewMviName;
							}
								// SubForm_{ViewName}_{InstanceGuid}.Event_WorkflowActioned => Event_WorkflowActioned_{ActionName} at Form Part {ViewName} on SubForm {SubFormName}
							else
							{
								// Uses ev.SubFormGuid, which equals context.SubformGuid, as set at
								// the top of the try block.
								GetSubFormAction(context, ev.SubFormGuid, ev);

								if(context.SubItemAction != null)
								{
									// If we get the view from the SubForm_{FormName}.{ViewName} instance then it means it is a Live View SubForm part
									if(context.SubItemAction.FormGuid.Equals(Guid.Empty))
									{
										// SubForm_{ViewName}_{InstanceGuid}.Event_WorkflowActioned => Event_WorkflowActioned_{ActionName} at Form Part {ViewName} on SubForm {SubFormName} 
										context.RuleEventName = "SubViewWorkflowActioned";

										// A live-view sub item has no form, so the view is taken
										// directly from the sub item. Location then uses the
										// view's display name in place of a form name.
										ResolveExternalView(context, null);

										context.Location = String.Format(Resources.RuleHelper.SubFormPartDisplayName, context.viewMviName, GetEventFriendlyNameForSubForm(context.SubItemAction));
										context.EventFriendlyName = String.Format(Resources.RuleHelper.RuleNameSubViewWorkflowActioned, context.viewName);
									}
									// If we get the view from SubForm_{FormName}.Form_{FormName_} instance then it means it is a Form SubForm part
									else
									{
										// SubForm_{ViewName}_{InstanceGuid}.Event_WorkflowActioned => Event_WorkflowActioned_{ActionName} at Form Part {ViewName} on SubForm {SubFormName}
										context.RuleEventName = "SubFormViewWorkflowActioned";

										// get external form based on sub item instanceGuid
										ResolveExternalForm(context, null);

										// resolve view name from sub item viewGuid
										if(context.Form != null)
										{
											// The view is looked up only if the external form was
											// found. Otherwise Location and EventFriendlyName keep
											// their earlier values for this sub item.
											ResolveFormView(context, ev.Validation);

											context.Location = String.Format(Resources.RuleHelper.SubFormViewPartDisplayName, context.formName, context.viewMviName, GetEventFriendlyNameForSubForm(context.SubItemAction));
											context.EventFriendlyName = String.Format(Resources.RuleHelper.RuleNameSubFormViewWorkflowActioned, context.formName, context.viewMviName);
										}
									}
								}
							}
						}
						else if(ev.Name == "WorkflowSubmit")
						{
							if(ev.SubFormGuid.Equals(Guid.Empty))
							{
								// View_{ProcessName}_{InstanceGuid}.Event_WorkflowActioned => Event_WorkflowActioned_{ActionName} at Form View {ViewName}
								context.RuleEventName = "ViewWorkflowViewEvent";

								// Mirrors the WorkflowActioned view branch. A view without a form
								// instance uses only the resource text, and a view on a form has
								// its name formatted in.
								if(context.InstanceGuid.Equals(Guid.Empty))
								{
									context.EventFriendlyName = Resources.RuleHelper.RuleNameWorkflowViewSubmitted;
								}
									// Form_{WorkflowName}.View_{ViewName}.Event_WorkflowActioned => Event_WorkflowActioned_{ActionName} at Form View {ViewName}
								else
								{
									ResolveForm(context, ev);
									ResolveFormView(context, ev.Validation);

									context.EventFriendlyName = string.Format(Resources.RuleHelper.RuleNameViewWorkflowViewSubmitted, context.viewMviName);
								}

								context.Location = context.viewMviName;
							}
							else
							{
								GetSubFormAction(context, ev.SubFormGuid, ev);

								if(context.SubItemAction != null)
								{
									// If we get the view from the SubForm_{FormName}.{ViewName} instance then it means it is a Live View SubForm part
									if(context.SubItemAction.FormGuid.Equals(Guid.Empty))
									{
										// SubForm_{ViewName}_{InstanceGuid}.Event_WorkflowActioned => Event_WorkflowActioned_{ActionName} at Form Part {ViewName} on SubForm {SubFormName}
										context.RuleEventName = "SubViewWorkflowViewEvent";

										// Same live-view path as for WorkflowActioned, but with
										// the ViewEvent resource text.
										ResolveExternalView(context, null);

										context.Location = String.Format(Resources.RuleHelper.SubFormPartDisplayName, context.viewMviName, GetEventFriendlyNameForSubForm(context.SubItemAction));
										context.EventFriendlyName = String.Format(Resources.RuleHelper.RuleNameSubViewWorkflowViewEvent, context.viewName);
									}
									// If we get the view from SubForm_{FormName}.Form_{FormName_} instance then it means it is a Form SubForm part
									else
									{
										// SubForm_{ViewName}_{InstanceGuid}.Event_WorkflowActioned => Event_WorkflowActioned_{ActionName} at Form Part {ViewName} on SubForm {SubFormName}
										context.RuleEventName = "SubFormViewWorkflowViewEvent";

										// Unlike the WorkflowActioned form-part branch, the view
										// is resolved here without first checking that
										// context.Form was found.
										ResolveExternalForm(context, null);
										ResolveFormView(context, ev.Validation);

										context.Location = String.Format(Resources.RuleHelper.SubFormViewPartDisplayName, context.formName, context.viewMviName, GetEventFriendlyNameForSubForm(context.SubItemAction));
										context.EventFriendlyName = String.Format(Resources.RuleHelper.RuleNameSubFormViewWorkflowViewEvent, context.formName, context.viewMviName);
									}
								}
							}
						}
						else if(ev.Name == "ServerPreRender")
						{
							// SubForm_{ViewName}_{InstanceGuid}.Event_ServerPreRender => Event_ServerPreRender at Form Part {ViewName}  on SubForm {SubFormName}
							if(ev.SubFormGuid != Guid.Empty)
							{
								// From here on the ServerPreRender and generic subform branches
								// read SubItemAction.FormGuid directly. A non-empty FormGuid means
								// the sub item is a form; an empty one means it is a view.
								GetSubFormAction(context, context.SubformGuid, ev);

								// the sub item is a form  
								if(context.SubItemAction.FormGuid != Guid.Empty)
								{
									ResolveExternalForm(context, null);

									context.RuleEventName = "SubFormViewServerPreRenderEvent";
									ResolveFormView(context, ev.Validation);
									context.EventFriendlyName = FormatEventName(Resources.RuleHelper.RuleNameSubFormViewServerPreRender, context.formName, context.viewMviName);
									context.Location = String.Format(Resources.RuleHelper.SubFormViewPartDisplayName, context.formName, context.viewMviName, GetEventFriendlyNameForSubForm(context.SubItemAction));
								}
								// the sub item is a view 
								else
								{
									ResolveExternalView(context, null);

									context.RuleEventName = "SubViewServerPreRenderEvent";
									context.EventFriendlyName = FormatEventName(Resources.RuleHelper.RuleNameSubViewServerPreRender, null, context.viewMviName);
									context.Location = String.Format(Resources.RuleHelper.SubFormPartDisplayName, context.viewMviName, GetEventFriendlyNameForSubForm(context.SubItemAction));
								}
							}
								// View_{ViewName}.Event_ServerPreRender => Event_ServerPreRender at Form Part {ViewName}
							else
							{
								context.RuleEventName = "ViewServerPreRenderEvent";

								// As in the workflow branches, an empty InstanceGuid means a
								// standalone view, and a non-empty one means a view placed on the
								// form resolved next.
								if(context.InstanceGuid.Equals(Guid.Empty))
								{
									context.EventFriendlyName = Resources.RuleHelper.RuleNameViewServerPreRender;
								}
								else
								{
									ResolveForm(context, ev);
									ResolveFormView(context, ev.Validation);

									context.EventFriendlyName = string.Format(Resources.RuleHelper.RuleNameFormViewServerPreRender, context.viewMviName);
								}

								context.Location = context.viewMviName;
							}
						}
						else if(ev.SubFormGuid != Guid.Empty)
						{
							// Generic view events on a subform. The sub item kind decides between
							// form-part text with both form and view names and view-part text with
							// only the view name.
							GetSubFormAction(context, context.SubformGuid, ev);

							// the sub item is a form  
							if(context.SubItemAction.FormGuid != Guid.Empty)
							{
								ResolveExternalForm(context, null);

								context.RuleEventName = "OpenedFormViewEvent";
								ResolveFormView(context, ev.Validation);
								context.Location = String.Format(Resources.RuleHelper.SubFormViewPartDisplayName, context.formName, context.viewMviName, GetEventFriendlyNameForSubForm(context.SubItemAction));
								context.EventFriendlyName = FormatEventName(Resources.RuleHelper.RuleNameFormViewEventOther, context.formName, context.viewMviName, context.EventName);
							}
							// the sub item is a view 
							else
							{
								ResolveExternalView(context, null);

								// The two view-part branches format the same Location and
								// EventFriendlyName. Only RuleEventName differs, so ResolveEvent
								// can treat Closed separately.
								if(ev.Name == "Closed")
								{
									context.RuleEventName = "OpenedViewCloseEvent";
									context.EventFriendlyName = FormatEventName(Resources.RuleHelper.RuleNameViewEventNameOther, null, context.viewMviName, context.EventName);
									context.Location = String.Format(Resources.RuleHelper.SubFormPartDisplayName, context.viewMviName, GetEventFriendlyNameForSubForm(context.SubItemAction));
								}
								else
								{
									context.RuleEventName = "SubViewEvent";
									context.EventFriendlyName = FormatEventName(Resources.RuleHelper.RuleNameViewEventNameOther, null, context.viewMviName, context.EventName);
									context.Location = String.Format(Resources.RuleHelper.SubFormPartDisplayName, context.viewMviName, GetEventFriendlyNameForSubForm(context.SubItemAction));
								}
							}
						}
							// View_{ViewName}.Event_{EventName} => Event_{EventName} at View Form Part {ViewName}
						else
						{
							context.RuleEventName = "ViewEvent";

							// The view was already resolved at the start of this case. This branch
							// resolves it again before using viewMviName and viewName.
							if(ev.InstanceGuid == System.Guid.Empty)
							{
								ResolveView(context, ev);
								context.Location = context.viewMviName;
								context.EventFriendlyName = FormatEventName(Resources.RuleHelper.RuleNameViewEventNameCurrent, null, context.viewName, context.EventName);
							}
							else
							{
								ResolveForm(context, ev);
								ResolveFormView(context, ev.Validation);
								context.Location = context.viewMviName;
								// context.Location was set to viewMviName on the previous line, so
								// it is passed here as the view name argument.
								context.EventFriendlyName = FormatEventName(Resources.RuleHelper.RuleNameFormViewEventCurrent, context.formName, context.Location, context.EventName);
							}
						}
						break;
					}

					case EventSourceType.Control:
					{
						// the first part of the formatted string if there is not a custom name
						context.EventName = GetResource("ControlEventDisplayName_{0}", ev.Name);

						// The control's GUID comes from SourceGuid. ResolveControl and
						// ResolveFormViewControlName use it to find the control and fill
						// controlName.
						context.controlGuid = ev.SourceGuid;

						if(ev.SubFormGuid == Guid.Empty)
						{
							// View_{ViewName}.Control_{ControlName}.Event_{EventName} => Event_{EventName} for Form Part {ViewName}
							if(ev.InstanceGuid == System.Guid.Empty && ev.Form == null)
							{
								ResolveView(context, ev);

								context.RuleEventName = "ViewControlEvent";
								// When no view was resolved, an empty ControlCollection built with
								// a null argument is passed instead of null. ResolveControl then
								// always receives a collection to search.
								ResolveControl(context, context.View != null ? context.View.Controls : new ControlCollection(null), ev);
								context.Location = context.viewMviName;
								context.EventFriendlyName = FormatEventName(Resources.RuleHelper.RuleNameControlEventNameCurrent, null, context.viewName, context.controlName, context.EventName);
							}
							else
							{
								ResolveForm(context, ev);

								// An empty InstanceGuid means the control sits directly on the
								// form. Otherwise it sits in a view instance on the form, and both
								// form and view names are needed.
								if (context.Event.InstanceGuid.Equals(Guid.Empty))
								{
									ResolveControl(context, context.Form != null ? context.Form.Controls : new ControlCollection(null), ev);
									context.RuleEventName = "FormControlEvent";
									context.Location = context.formName;
									context.EventFriendlyName = FormatEventName(Resources.RuleHelper.RuleNameControlEventNameCurrent, context.formName, null, context.controlName, context.EventName);
								}
								else
								{
									ResolveFormViewControlName(ev, ev.SourceGuid, context, ev.SubFormGuid);
									context.RuleEventName = "ViewControlEvent";
									context.Location = context.viewMviName;
									context.EventFriendlyName = FormatEventName(Resources.RuleHelper.RuleNameFormViewControlEventCurrent, context.formName, context.viewMviName, context.controlName, context.EventName);
								}
							}
						}
							// SubForm_{ViewName}_{InstanceGuid}.Control_{ControlName}.Event_{EventName} => Event_{EventName} at Form Part {ViewName} on SubForm {SubFormName}
						else
						{
							// All subform control paths depend on a sub item action. When none is
							// found, RuleEventName stays unassigned and ResolveEvent is skipped
							// further down.
							GetSubFormAction(context, context.SubformGuid, ev);

							if(context.SubItemAction != null)
							{
								// the sub item is a form  
								if(context.SubItemAction.FormGuid != Guid.Empty)
								{
									ResolveExternalForm(context, null);

									// && binds tighter than ||, so this reads: no instance, or
									// (instance equals the sub item's instance and there is no
									// ViewID property). For example, an event whose instance
									// matches the sub item but which carries a ViewID takes the
									// else branch and is treated as a control in a view of the
									// opened form.
									if (context.Event.InstanceGuid.Equals(Guid.Empty) || context.Event.InstanceGuid == context.SubItemAction.InstanceGuid && ev.Properties["ViewID"] == null)
									{
										ResolveControl(context, context.Form != null ? context.Form.Controls : new ControlCollection(null), ev);
										context.RuleEventName = "OpenedFormControlEvent";
										context.Location = String.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, GetEventFriendlyNameForSubForm(context.SubItemAction));
										context.EventFriendlyName = FormatEventName(Resources.RuleHelper.RuleNameFormControlEventOther, context.formName, null, context.controlName, context.EventName);
									}
									else
									{
										// ResolveFormView is given null here instead of
										// ev.Validation, and the control is then searched in the
										// resolved view's controls.
										ResolveFormView(context, null);
										ResolveControl(context, context.View != null ? context.View.Controls : new ControlCollection(null), ev);
										context.RuleEventName = "OpenedFormViewControlEvent";
										context.Location = String.Format(Resources.RuleHelper.SubFormViewPartDisplayName, context.formName, context.viewMviName, GetEventFriendlyNameForSubForm(context.SubItemAction));
										context.EventFriendlyName = FormatEventName(Resources.RuleHelper.RuleNameFormViewControlEventOther, context.formName, context.viewMviName, context.controlName, context.EventName);
									}
								}
									// the sub item is a view 
								else if(context.SubItemAction.ViewGuid != System.Guid.Empty)
								{
									ResolveExternalView(context, null);

									context.RuleEventName = "SubViewControlEvent";
									ResolveControl(context, context.View != null ? context.View.Controls : new ControlCollection(null), ev);
									context.Location = String.Format(Resources.RuleHelper.SubFormPartDisplayName, context.viewMviName, GetEventFriendlyNameForSubForm(context.SubItemAction));
									context.EventFriendlyName = FormatEventName(Resources.RuleHelper.RuleNameControlEventNameOther, null, context.viewMviName, context.controlName, context.EventName);
								}
							}
						}
						break;
					}

					// Form and view parameter events share one block. ev.SourceType is checked
					// again inside to choose between form and view parameter resolution.
					case EventSourceType.FormParameter:
					case EventSourceType.ViewParameter:
					{
						// the first part of the formatted string if there is not a custom name
						context.EventName = GetResource("ParameterEventDisplayName_{0}", ev.Name);

						if(ev.SubFormGuid == Guid.Empty)
						{
							// The form is resolved first because the next check reads
							// context.formGuid. An empty formGuid together with an empty instance
							// marks the parameter as belonging to a standalone view.
							ResolveForm(context, ev);

							// View_{ViewName}.Event_ServerPreRender => Event_ServerPreRender at Form Part {ViewName}
							if(context.InstanceGuid == Guid.Empty && context.formGuid == Guid.Empty)
							{
								ResolveView(context, ev);

								context.RuleEventName = "ViewParameterEvent";
								ResolveViewParameter(context, ev.SourceGuid, ev.Validation);
								context.Location = context.viewMviName;
								// Neither the form name nor the view name is passed here, only the
								// parameter name and event name.
								context.EventFriendlyName = FormatEventName(Resources.RuleHelper.RuleNameViewParameterCurrent, null, null, context.parameterName, context.EventName);
							}
							else
							{
								if(ev.SourceType == EventSourceType.FormParameter)
								{
									ResolveFormParameter(context, ev.SourceGuid, ev.Validation);
									context.RuleEventName = "FormParameterEvent";
									context.Location = context.formName;
									context.EventFriendlyName = FormatEventName(Resources.RuleHelper.RuleNameFormParameterCurrent, context.formName, null, context.parameterName, context.EventName);
								}
								else
								{
									context.RuleEventName = "FormViewParameterEvent";
									ResolveFormView(context, ev.Validation);
									ResolveViewParameter(context, ev.SourceGuid, ev.Validation);
									context.Location = context.viewMviName;
									context.EventFriendlyName = FormatEventName(Resources.RuleHelper.RuleNameFormViewParameterCurrent, context.formName, context.viewMviName, context.parameterName, context.EventName);
								}
							}
						}
							// SubForm_{ViewName}_{InstanceGuid}.Event_ServerPreRender => Event_ServerPreRender at Form Part {ViewName} on SubForm {SubFormName}
						else
						{
							GetSubFormAction(context, context.SubformGuid, ev);

							if(context.SubItemAction != null)
							{
								// the sub item is a form  
								if(context.SubItemAction.FormGuid != Guid.Empty)
								{
									ResolveExternalForm(context, null);

									// Same precedence as in the control branch: no instance, or
									// (the sub item's instance matches and the source is a
									// FormParameter). A ViewParameter on a matching instance
									// therefore goes to the view-parameter branch.
									if(context.Event.InstanceGuid.Equals(Guid.Empty) ||  context.SubItemAction.InstanceGuid.Equals(context.Event.InstanceGuid) && ev.SourceType == EventSourceType.FormParameter)
									{
										ResolveFormParameter(context, ev.SourceGuid, ev.Validation);
										context.RuleEventName = "SubFormParameterEvent";
										context.Location = String.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, GetEventFriendlyNameForSubForm(context.SubItemAction));
										context.EventFriendlyName = FormatEventName(Resources.RuleHelper.RuleNameFormParameterOther, context.formName, null, context.parameterName, context.EventName);
									}
									else
									{
										ResolveFormView(context, ev.Validation);
										context.RuleEventName = "SubFormViewParameterEvent";
										ResolveViewParameter(context, ev.SourceGuid, ev.Validation);
										// Location uses the subform-part format with only the form
										// name, even though the friendly name below includes the
										// view name.
										context.Location = String.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, GetEventFriendlyNameForSubForm(context.SubItemAction));
										context.EventFriendlyName = FormatEventName(Resources.RuleHelper.RuleNameFormViewParameterOther, context.formName, context.viewMviName, context.parameterName, context.EventName);
									}
								}
								// the sub item is a view 
								else if(context.SubItemAction.ViewGuid != Guid.Empty)
								{
									ResolveExternalView(context, null);

									context.RuleEventName = "SubViewParameterEvent";
									ResolveViewParameter(context, ev.SourceGuid, ev.Validation);
									context.Location = String.Format(Resources.RuleHelper.SubFormPartDisplayName, context.viewMviName, GetEventFriendlyNameForSubForm(context.SubItemAction));
									context.EventFriendlyName = FormatEventName(Resources.RuleHelper.RuleNameViewParameterOther, null, context.viewMviName, context.parameterName, context.EventName);
								}
							}
						}

						break;
					}

					// Rule events use their own Name for both display fields and always get
					// RuleEventName "Rule". Only Location depends on where the rule lives.
					case EventSourceType.Rule:
					{
						context.EventName = ev.Name;
						context.EventFriendlyName = ev.Name;

						context.RuleEventName = "Rule";

						if(ev.SubFormGuid != Guid.Empty)
						{
							GetSubFormAction(context, context.SubformGuid, ev);

							if(context.SubItemAction != null)
							{
								// the sub item is a form  
								if(context.SubItemAction.FormGuid != Guid.Empty)
								{
									ResolveExternalForm(context, null);

									// A rule whose SourceGuid is the external form's own GUID is a
									// form-level rule. Any other source is treated as a view on
									// that form, and the view is resolved for Location.
									if(ev.SourceGuid == context.Form.Guid)
									{
										context.Location = String.Format(Resources.RuleHelper.SubFormPartDisplayName, context.formName, GetEventFriendlyNameForSubForm(context.SubItemAction));
									}
									else
									{
										ResolveFormView(context, ev.Validation);
										context.Location = String.Format(Resources.RuleHelper.SubFormViewPartDisplayName, context.formName, context.viewMviName, GetEventFriendlyNameForSubForm(context.SubItemAction));
									}
								}
								// the sub item is a view 
								else
								{
									ResolveExternalView(context, null);

									// Location is set only when the rule's source is the external
									// view itself. Otherwise the not-resolved fallback remains.
									if(ev.SourceGuid == (Guid)context.viewGuid)
									{
										context.Location = String.Format(Resources.RuleHelper.SubFormPartDisplayName, context.viewMviName, GetEventFriendlyNameForSubForm(context.SubItemAction));
									}
								}
							}
						}
						else if(context.Event.Form != null)
						{
							ResolveForm(context, ev);

							if(context.Event.InstanceGuid.Equals(Guid.Empty))
							{
								context.Location = context.formName;
							}
							else
							{
								ResolveFormView(context, ev.Validation);
								context.Location = context.viewMviName;
							}
						}
						else
						{
							ResolveView(context, ev);
							context.Location = context.viewMviName;
						}

						break;
					}
				}

				// Resets RuleFriendlyName to the stored RuleName property before custom-name
				// formatting, so the formatting below starts from that raw name.
				context.RuleFriendlyName = ev.Properties["RuleName"];

				// ResolveEvent runs only when a branch assigned a RuleEventName. Subform paths
				// that found no sub item action, or source types with no case, skip it.
				if(!string.IsNullOrEmpty(context.RuleEventName))
				{
					ResolveEvent(context);
				}

				// The custom-name block and the BuildEventFriendlyName call below test the same
				// property with opposite conditions, so exactly one of them runs for each event.
				if(!string.IsNullOrEmpty(ev.Properties["IsCustomName"]))
				{
					// adding form and view part only if not the instance
					if(context.formGuid != System.Guid.Empty && context.viewGuid != System.Guid.Empty)
					{
						// View_{ProcessName}_{InstanceGuid}.Event_WorkflowActioned => Event_WorkflowActioned_{ActionName} at Form View {ViewName}
						// Form_{MVIName}_{InstanceGuid}.View_{ViewName}.Event_WorkflowActioned => Event_WorkflowActioned_{ActionName} at Form View {ViewName}
						// Form_{MVIName}_{InstanceGuid}.View_{ViewName}.Control_{ControlName}.Event_{EventName} => Event_{EventName} at Form {FormName} View Form Part {ViewName}

						context.RuleFriendlyName = string.Format(Resources.RuleHelper.RuleFriendlyShortName, context.RuleFriendlyName, context.Location);
					}

					// For reference events the subform name is appended to the rule name. The sub
					// item action is looked up again here because the switch may not have looked
					// it up for this event.
					if(ev.IsReference)
					{
						if(!ev.SubFormGuid.Equals(Guid.Empty))
						{
							GetSubFormAction(context, ev.SubFormGuid, ev);
						}

						if(context.SubItemAction != null)
						{
							if(context.SubItemAction.FormGuid != Guid.Empty)
							{
								ResolveExternalForm(context, null);
								// An empty formName after resolving the external form means the
								// form could not be found, so the not-resolved text wrapping the
								// rule name is used instead.
								if(!String.IsNullOrEmpty(context.formName))
								{
									context.RuleFriendlyName = String.Format(Resources.RuleHelper.RuleFriendlyName, context.RuleFriendlyName, context.formName, GetEventFriendlyNameForSubForm(context.SubItemAction));
								}
								else
								{
									context.RuleFriendlyName = string.Format(Resources.Rules.ErrorEventFriendlyNameNotResolved, context.RuleFriendlyName);
								}
							}
							else
							{
								ResolveExternalView(context, null);

								if(!String.IsNullOrEmpty(context.viewName))
								{
									context.RuleFriendlyName = String.Format(Resources.RuleHelper.RuleFriendlyName, context.RuleFriendlyName, context.viewMviName, GetEventFriendlyNameForSubForm(context.SubItemAction));
								}
								else
								{
									context.RuleFriendlyName = String.Format(Resources.Rules.ErrorEventFriendlyNameNotResolved, context.RuleFriendlyName);
								}
							}
						}
					}

					// With a custom name, the event's friendly name is simply the formatted rule
					// name. Any EventFriendlyName set by the switch is replaced.
					context.EventFriendlyName = context.RuleFriendlyName;
				}

				if(String.IsNullOrEmpty(ev.Properties["IsCustomName"]))
				{
					BuildEventFriendlyName(context);
				}
			}
			catch(Exception e)
			{
				// The stack trace's newlines are replaced with backslashes so the whole exception
				// stays on one log line. RuleEventName is logged as well, to show which branch was
				// reached.
				Log.Message(Log.Level.Error, "RuleHelper", "BuildContext(Event): Event could not be resolved: {0} - {1}: {2}", context.RuleEventName, ev.Guid, e.ToString().Replace(Environment.NewLine, @"\"));
			}

			// These write-backs run on both success and failure, so the event always carries the
			// last computed rule name and location. After a failure these may be just the initial
			// values.
			ev.Properties["RuleFriendlyName"] = context.RuleFriendlyName;
			ev.Properties["Location"] = context.Location;

			return context;
		}
		#endregion
	}
}
