/*
 * Turns one rule Action into a Context that describes what the action does and what it acts on. It
 * copies the action's identifiers, finds the owning event, and then branches on ActionType and on
 * which GUIDs are empty or set. Each branch picks a RuleActionName string, often built from a
 * prefix such as "Sub" plus a suffix, and calls resolver helpers that fill Form, View, Control,
 * Panel or object fields on the same context. Order matters: GetSubFormAction comes before
 * ResolveExternalForm or ResolveExternalView, a form is resolved before ResolveFormView, and a
 * view before ResolveControl. After the switch, a name triggers ResolveAction and
 * BuildActionFriendlyName, and any exception is logged while the partly filled context is still
 * returned.
 */
using System;
using System.Linq;
using System.Text;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Validation;
using SourceCode.Forms.Management;
using SourceCode.Framework;
using SourceCode.SmartObjects.Management;
using SourceCode.Utilities.InformationProviders;
using Action = SourceCode.Forms.Authoring.Eventing.Action;

namespace SourceCode.Forms.Utilities
{
	public partial class RuleHelper : IDisposable
	{
		/// <summary>
		/// Builds the Context for one action. The only input is the action; every helper gets the
		/// same context object and reads fields that earlier steps wrote.
		/// </summary>
		public Context BuildContext(Action action)
		{
			// These identifiers are copied before the try block. If resolution later throws, the
			// caller still gets a context carrying the action's GUIDs.
			var context = new Context();
			context.InstanceGuid = action.InstanceGuid;
			context.SubformGuid = action.SubFormGuid;
			context.SubformInstanceGuid = action.SubFormInstanceGuid;
			context.Action = action;
			context.viewGuid = action.ViewGuid;

			try
			{
				// The owning event is used throughout. Its View being null is what most branches
				// test to choose a form event (ResolveForm) over a view event (ResolveView).
				context.Event = GetEvent(action);
				context.EventGuid = context.Event.Guid;
				if (action.IsReference)
				{
					// Referenced Transfer and Refresh actions are merged before the switch, so the
					// GUID and property tests below see whatever the merge changes on the action.
					if (action.ActionType == ActionType.Transfer || action.ActionType == ActionType.Refresh) MergeReferencedAction(action);
				}
				// ActionType chooses the family. An unlisted type, or a branch that sets nothing,
				// leaves RuleActionName null, and the two steps after the switch are then skipped.
				switch (action.ActionType)
				{
					#region Rule actions
					// Rule flow actions need only a name; no form, view or control is resolved for
					// them.
					case ActionType.RuleExit:
						context.RuleActionName = "RuleExit";
						break;
					case ActionType.RuleContinue:
						context.RuleActionName = "RuleContinue";
						break;
					#endregion
					#region Execute/Load Rule
					// Refresh covers many kinds of action, told apart by an else-if chain on which
					// GUIDs are set, Method, ItemState and Results.Count; the first match wins.
					// Example: ViewGuid and Method set, every other GUID empty, ItemState None.
					// That skips the subform view branch (SubFormGuid empty) and both ItemsState
					// branches (ItemState None), and lands in ViewMethodExecute.
					case ActionType.Refresh:
						// An EventID property means this action runs another rule. new Guid throws
						// on text that is not a GUID, and the outer catch logs that.
						if (action.Properties.Contains("EventID"))
						{
							context.TargetEventGuid = new Guid(action.Properties["EventID"]);
							Event evnt = null;
							// The indexer is null-checked before the string compare. Only the
							// exact value "ServerRuleExecute" gives the Server names below.
							bool isServerRuleExecute = action.Properties["DesignTemplate"] != null && action.Properties["DesignTemplate"] == "ServerRuleExecute";

							// evnt starts as the Origin lookup. The plain form and view paths
							// replace it; the opened-form path keeps it, and it then supplies the
							// rule friendly name.
							evnt = GetEvent(Origin, context);
							// it isnt a view execute
							var actionContext = GetSubFormAction(context, action.SubFormGuid, context.Event);
							if (action.SubFormGuid != Guid.Empty)
							{
								// A sub item with no form GUID is treated as a plain rule execute.
								// SubItemAction is cleared, so the context carries no sub item for
								// it.
								if (context.SubItemAction.FormGuid == Guid.Empty)
								{
									context.SubItemAction = null;
									context.RuleActionName = isServerRuleExecute ? "ServerRuleExecute" : "RuleExecute";
									// With no view on the event, the target event is looked up on
									// the resolved form; otherwise it is looked up on the resolved
									// view.
									if (context.Event.View == null)
									{
										ResolveForm(context, context.Event);
										evnt = GetEvent(context.Form, context);
									}
									else
									{
										ResolveView(context, action);
										evnt = GetEvent(context.View, context);
									}
								}
								else
								{
									// The sub item points at a form, so the opened form and its
									// view are resolved. The "OpenedForm" names are used, and the
									// friendly name comes from the returned action context.
									ResolveExternalForm(context);
									ResolveFormView(context);
									context.RuleActionName = isServerRuleExecute ? "ServerOpenedFormRuleExecute" : "OpenedFormRuleExecute";
									context.EventFriendlyName = GetEventFriendlyNameForSubForm(actionContext);
								}
							}
							else
							{
								context.RuleActionName = isServerRuleExecute ? "ServerRuleExecute" : "RuleExecute";
								if (context.Event.View == null)
								{
									ResolveForm(context, context.Event);
									evnt = GetEvent(context.Form, context);
								}
								else
								{
									ResolveView(context, action);
									evnt = GetEvent(context.View, context);
								}
							}

							// The friendly name is written onto the event's Properties and then
							// read back. Both the event and the context end up with the same text.
							if (evnt != null)
							{
								evnt.Properties.Set("RuleFriendlyName", GetRuleFriendlyName(evnt));
								context.RuleFriendlyName = evnt.Properties["RuleFriendlyName"];
							}
						}
						#region ServerViewExecute
						else if (action.ViewGuid != Guid.Empty && !string.IsNullOrEmpty(action.Method) && action.SubFormGuid != Guid.Empty
							&& action.PanelGuid == Guid.Empty && action.ObjectGuid == Guid.Empty && action.ControlGuid == Guid.Empty
							&& action.ItemState == ActionItemState.None
							)
						{
							// Reached when a view method runs against a subform or subview item
							// with no panel, object or control. If SubItemAction stays null, no
							// name is set and later steps are skipped.
							var actionContext = GetSubFormAction(context, action.SubFormGuid, context.Event); if (context.SubItemAction != null)
							{
								// An empty form GUID on the sub item means a subview, so only the
								// external view is resolved. Otherwise it is an opened form, and
								// both the form and its view are resolved.
								if (context.SubItemAction.FormGuid == Guid.Empty)
								{
									ResolveExternalView(context);
									if (action.Properties["DesignTemplate"] != null && action.Properties["DesignTemplate"] == "ServerViewExecute")
									{
										context.RuleActionName = "ServerSubViewEventAction";
									}
									else
									{
										context.RuleActionName = "SubViewEventAction";
									}
								}
								else
								{
									if (action.Properties["DesignTemplate"] != null && action.Properties["DesignTemplate"] == "ServerViewExecute")
									{
										context.RuleActionName = "ServerOpenedFormViewMethodExecute";
									}
									else
									{
										context.RuleActionName = "OpenedFormViewMethodExecute";
									}
									ResolveExternalForm(context);
									ResolveFormView(context);
								}
								context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
							}
						}
						#endregion
						#region *ViewMethodExecuteItemsState
						// This includes: ViewMethodExecuteItemsState, SubViewViewMethodExecuteItemsState, SubFormViewMethodExecuteItemsState
						else if (action.ViewGuid != Guid.Empty && !string.IsNullOrEmpty(action.Method)
							&& action.ControlGuid == Guid.Empty && action.ObjectGuid == Guid.Empty && action.PanelGuid == Guid.Empty
							&& action.ItemState != ActionItemState.None
							)
						{
							// Builds the name by concatenation. Example: subform item with a
							// FormGuid gives "Sub" + "Form" + "ViewMethodExecuteItemsState" =
							// "SubFormViewMethodExecuteItemsState". With no subform,
							// RuleActionName is still null, and C# treats null as empty in +=,
							// giving "ViewMethodExecuteItemsState".
							if (context.SubformGuid != Guid.Empty)
							{
								context.RuleActionName = "Sub";
								GetSubFormAction(context, action.SubFormGuid, context.Event);
								if (context.SubItemAction.FormGuid != Guid.Empty)
								{
									ResolveExternalForm(context);
									ResolveFormView(context);
									context.RuleActionName += "Form";
								}
								else
								{
									ResolveExternalView(context);
									context.RuleActionName += "View";
								}
								context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
							}
							else if (context.Event.View == null)
							{
								ResolveForm(context, context.Event);
								ResolveFormView(context);
							}
							else
							{
								ResolveView(context, action);
							}

							context.RuleActionName += "ViewMethodExecuteItemsState";
						}
						#endregion
						#region *ObjectMethodExecuteItemsState
						// This includes: ObjectMethodExecuteItemsState, SubViewObjectMethodExecuteItemsState, SubFormObjectMethodExecuteItemsState
						else if (action.ViewGuid != Guid.Empty && !string.IsNullOrEmpty(action.Method)
							&& action.ControlGuid == Guid.Empty && action.ObjectGuid != Guid.Empty && action.PanelGuid == Guid.Empty
							&& action.ItemState != ActionItemState.None
							)
						{
							// Same pattern as the view variant, except ObjectGuid must be set, and
							// the object identity is copied after the name is complete. Example:
							// subview gives "SubViewObjectMethodExecuteItemsState".
							if (action.SubFormGuid != Guid.Empty)
							{
								context.RuleActionName = "Sub";
								GetSubFormAction(context, action.SubFormGuid, context.Event);
								if (context.SubItemAction.FormGuid != Guid.Empty)
								{
									ResolveExternalForm(context);
									ResolveFormView(context);
									context.RuleActionName += "Form";
								}
								else
								{
									context.RuleActionName += "View";
									ResolveExternalView(context);
								}
								context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
							}
							else if (context.Event.View == null)
							{
								ResolveForm(context, context.Event);
								ResolveFormView(context);
							}
							else
							{
								ResolveView(context, action);
							}

							context.RuleActionName += "ObjectMethodExecuteItemsState";
							// The ObjectID property carries both names: NameValue becomes the
							// system name and DisplayValue the shown name.
							Property objectIDProperty = action.Properties.Get("ObjectID");
							context.ObjectGuid = action.ObjectGuid;
							context.ObjectSystemName = objectIDProperty.NameValue;
							context.ObjectName = objectIDProperty.DisplayValue;
						}

						#endregion
						#region ServerViewExecute || ViewMethodExecute
						else if (action.ViewGuid != Guid.Empty && !string.IsNullOrEmpty(action.Method)
							&& action.FormGuid == Guid.Empty && action.ControlGuid == Guid.Empty && action.PanelGuid == Guid.Empty && action.ObjectGuid == Guid.Empty && action.SubFormGuid == Guid.Empty
							&& action.ItemState == ActionItemState.None
							)
						{
							// A view method with no subform, form, control, panel or object. The
							// DesignTemplate value picks the Server variant; anything else,
							// including a missing value, gives "ViewMethodExecute".
							if (action.Properties["DesignTemplate"] != null && action.Properties["DesignTemplate"] == "ServerViewExecute")
							{
								context.RuleActionName = "ServerViewMethodExecute";
							}
							else
							{
								context.RuleActionName = "ViewMethodExecute";
							}
							if (context.Event.View == null)
							{
								ResolveForm(context, context.Event);
								ResolveFormView(context);
							}
							else
							{
								ResolveView(context, action);
							}
						}
						#endregion
						#region ServerControlPopulation || ViewListControlPopulation
						else if (action.ViewGuid != Guid.Empty && !string.IsNullOrEmpty(action.Method)
							&& action.ControlGuid != Guid.Empty && action.ObjectGuid != Guid.Empty
							&& action.PanelGuid == Guid.Empty && action.SubFormGuid == Guid.Empty && action.FormGuid == Guid.Empty
							&& action.ItemState == ActionItemState.None && action.Results.Count > 0
							)
						{
							// Population needs Results.Count > 0. The same shape with no results
							// falls through to the PreLoadData branch further down.
							if (action.Properties["DesignTemplate"] != null && action.Properties["DesignTemplate"] == "ServerControlPopulation")
							{
								context.RuleActionName = "ServerViewListControlPopulation";
							}
							else
							{
								context.RuleActionName = "ViewListControlPopulation";
							}
							Property objectIDProperty = action.Properties.Get("ObjectID");
							context.ObjectGuid = action.ObjectGuid;
							context.ObjectSystemName = objectIDProperty.NameValue;
							context.ObjectName = objectIDProperty.DisplayValue;
							if (context.Event.View == null)
							{
								ResolveForm(context, context.Event);
								ResolveFormView(context);
							}
							else
							{
								ResolveView(context, action);
							}
							// When no view was resolved, a new ControlCollection(null) is passed
							// instead, so ResolveControl is never handed a null collection.
							ResolveControl(context, context.View != null ? context.View.Controls : new ControlCollection(null), action);
							// Check for an association, if not found, then no need to return control.
							if (context.Control != null && context.Control.Properties["AssociationSO"] == null) context.Control = null;

						}
						#endregion
						#region ServerSubFormListControlPopulation|| ServerSubViewListControlPopulation || SubViewListControlPopulation
						else if (action.ViewGuid != Guid.Empty && !string.IsNullOrEmpty(action.Method)
							&& action.ControlGuid != Guid.Empty && action.ObjectGuid != Guid.Empty
							&& action.PanelGuid == Guid.Empty && action.SubFormGuid != Guid.Empty
							&& action.ItemState == ActionItemState.None && action.Results.Count > 0
							)
						{
							// Subform or subview list population. The object identity is copied
							// before checking SubItemAction, so it is set even when no name is
							// chosen.
							var actionContext = GetSubFormAction(context, action.SubFormGuid, context.Event); Property objectIDProperty = action.Properties.Get("ObjectID");
							context.ObjectGuid = action.ObjectGuid;
							context.ObjectSystemName = objectIDProperty.NameValue;
							context.ObjectName = objectIDProperty.DisplayValue;
							if (context.SubItemAction != null)
							{
								// An empty form GUID on the sub item gives the SubView names and
								// resolves the external view; otherwise the SubForm names are used
								// and the form plus its view are resolved.
								if (context.SubItemAction.FormGuid == Guid.Empty)
								{
									if (action.Properties["DesignTemplate"] != null && action.Properties["DesignTemplate"] == "ServerControlPopulation")
									{
										context.RuleActionName = "ServerSubViewListControlPopulation";
									}
									else
									{
										context.RuleActionName = "SubViewListControlPopulation";
									}

									ResolveExternalView(context);
								}
								else
								{
									if (action.Properties["DesignTemplate"] != null && action.Properties["DesignTemplate"] == "ServerControlPopulation")
									{
										context.RuleActionName = "ServerSubFormListControlPopulation";
									}
									else
									{
										context.RuleActionName = "SubFormListControlPopulation";
									}

									ResolveExternalForm(context);
									ResolveFormView(context);
								}
								context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
								ResolveControl(context, context.View != null ? context.View.Controls : new ControlCollection(null), action);

								// Check for an association, if not found, then no need to return control.
								if (context.Control != null && context.Control.Properties["AssociationSO"] == null) context.Control = null;
							}
						}
						#endregion
						#region *ViewControlMethodExecuteItemsState
						// \includes SubFormViewControlMethodExecuteItemsState, SubViewControlMethodExecuteItemsState, ViewControlMethodExecuteItemsState
						else if (action.ViewGuid != Guid.Empty && !string.IsNullOrEmpty(action.Method) && action.ControlGuid != Guid.Empty && action.ObjectGuid != Guid.Empty && action.PanelGuid == Guid.Empty
							&& (action.ItemState == ActionItemState.Expand || action.ItemState == ActionItemState.Collapse))
						{
							// Expand or Collapse on a control, with or without a subform. Example:
							// a sub item with a ViewGuid gives "Sub" +
							// "ViewControlMethodExecuteItemsState"; one with a FormGuid gives
							// "SubFormViewControlMethodExecuteItemsState". Earlier population
							// branches cannot catch this, because they require ItemState None.
							if (context.SubformGuid != Guid.Empty)
							{
								var actionContext = GetSubFormAction(context, action.SubFormGuid, context.Event);

								if (context.SubItemAction != null)
								{
									// ViewGuid is tested before FormGuid. If both are empty, no
									// prefix is set and the name is just the suffix.
									if (context.SubItemAction.ViewGuid != Guid.Empty)
									{
										context.RuleActionName = "Sub";
										ResolveExternalView(context);
									}
									else if (context.SubItemAction.FormGuid != Guid.Empty)
									{
										context.RuleActionName = "SubForm";
										ResolveExternalForm(context);
										ResolveFormView(context);
									}
								}
								context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
							}
							else if (context.Event.View == null)
							{
								ResolveForm(context, context.Event);
								ResolveFormView(context);
							}
							else
							{
								ResolveView(context, action);
							}

							context.RuleActionName += "ViewControlMethodExecuteItemsState";
							Property property = action.Properties.Get("ObjectID");

							context.ObjectGuid = action.ObjectGuid;
							context.ObjectSystemName = property.NameValue;
							context.ObjectName = property.DisplayValue;
							ResolveControl(context, context.View != null ? context.View.Controls : new ControlCollection(null), action);
						}
						#endregion
						#region SubViewListControlPreLoadData || ViewListControlPreLoadData
						else if (action.ViewGuid != Guid.Empty && !string.IsNullOrEmpty(action.Method)
							&& action.ControlGuid != Guid.Empty && action.ObjectGuid != Guid.Empty
							&& action.PanelGuid == Guid.Empty
							&& action.ItemState == ActionItemState.None && action.Results.Count == 0)
						{
							// PreLoadData is the Results.Count == 0 counterpart of list
							// population. An empty SubFormGuid means the control sits on the
							// event's own form or view.
							if (action.SubFormGuid.Equals(Guid.Empty))
							{
								context.RuleActionName = "ViewListControlPreLoadData";
								var objectIDProperty = action.Properties.Get("ObjectID");
								context.ObjectGuid = action.ObjectGuid;
								context.ObjectSystemName = objectIDProperty.NameValue;
								context.ObjectName = objectIDProperty.DisplayValue;
								if (context.Event.View == null)
								{
									ResolveForm(context, context.Event);
									ResolveFormView(context);
								}
								else
								{
									ResolveView(context, action);
								}
								ResolveControl(context, context.View != null ? context.View.Controls : new ControlCollection(null), action);
								// Check for an association, if not found, then no need to return control.
								if (context.Control != null && context.Control.Properties["AssociationSO"] == null) context.Control = null;
							}
							else
							{
								var actionContext = GetSubFormAction(context, action.SubFormGuid, context.Event);
								var objectIDProperty = action.Properties.Get("ObjectID");
								context.ObjectGuid = action.ObjectGuid;
								context.ObjectSystemName = objectIDProperty.NameValue;
								context.ObjectName = objectIDProperty.DisplayValue;
								if (context.SubItemAction != null)
								{
									if (context.SubItemAction.FormGuid == Guid.Empty)
									{
										// This overload also takes the action, unlike the other
										// ResolveExternalView calls.
										ResolveExternalView(context, action);
										context.RuleActionName = "SubViewListControlPreLoadData";
									}
									else
									{
										context.RuleActionName = "SubFormViewListControlPreLoadData";
										ResolveExternalForm(context);
										ResolveFormView(context);
									}
									ResolveControl(context, context.View != null ? context.View.Controls : new ControlCollection(null), action);
									// Check for an association, if not found, then no need to return control.
									if (context.Control != null && context.Control.Properties["AssociationSO"] == null) context.Control = null;
									context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
								}
							}
						}
						#endregion

						#region ObjectMethodExecute

						else if (action.ViewGuid == Guid.Empty && !string.IsNullOrEmpty(action.Method)
							&& action.ControlGuid == Guid.Empty && action.ObjectGuid != Guid.Empty
							&& action.PanelGuid == Guid.Empty && action.FormGuid == Guid.Empty
							&& action.ItemState == ActionItemState.None)
						{
							// No view and no form, only an object: the object method is run
							// directly, so only the object identity is recorded and nothing is
							// resolved.
							if (action.Properties["DesignTemplate"] != null && action.Properties["DesignTemplate"] == "ServerObjectMethodExecute")
							{
								context.RuleActionName = "ServerObjectMethodExecute";
							}
							else
							{
								context.RuleActionName = "ObjectMethodExecute";
							}
							var objectIDProperty = action.Properties.Get("ObjectID");
							context.ObjectGuid = action.ObjectGuid;
							context.ObjectSystemName = objectIDProperty.NameValue;
							context.ObjectName = objectIDProperty.DisplayValue;
						}

						#endregion
						#region FormExecute
						else if (action.ViewGuid == Guid.Empty && !string.IsNullOrEmpty(action.Method) && action.ControlGuid == Guid.Empty && action.ObjectGuid == Guid.Empty && action.PanelGuid == Guid.Empty && action.FormGuid != Guid.Empty && action.ItemState == ActionItemState.None)
						{
							// Form method execute. A subform gives "Sub" + "FormExecute" =
							// "SubFormExecute" against the external form; otherwise the event's
							// own form is resolved and the name is "FormExecute".
							if (action.SubFormGuid != Guid.Empty)
							{
								var actionContext = GetSubFormAction(context, action.SubFormGuid, context.Event);
								ResolveExternalForm(context);
								context.RuleActionName = "Sub";
								context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
							}
							else
							{
								ResolveForm(context, context.Event);
							}
							context.RuleActionName += "FormExecute";
						}
						#endregion
						// If none of the Refresh conditions matched, RuleActionName stays null and
						// ResolveAction and the friendly name step are skipped.
						break;
					#endregion
					#region SubViewListControlPopulateFromData || ViewListControlPopulateFromData
					// Mirrors PreLoadData: an empty SubFormGuid resolves the local form or view,
					// and a subform resolves the subview or the form's view, before the control is
					// looked up.
					case ActionType.PopulateFromData:
						if (action.SubFormGuid.Equals(Guid.Empty))
						{
							context.RuleActionName = "ViewListControlPopulateFromData";
							var objectIDProperty = action.Properties.Get("ObjectID");
							context.ObjectGuid = action.ObjectGuid;
							context.ObjectSystemName = objectIDProperty.NameValue;
							context.ObjectName = objectIDProperty.DisplayValue;
							if (context.Event.View == null)
							{
								ResolveForm(context, context.Event);
								ResolveFormView(context);
							}
							else
							{
								ResolveView(context, action);
							}
							ResolveControl(context, context.View != null ? context.View.Controls : new ControlCollection(null), action);
							// Check for an association, if not found, then no need to return control.
							if (context.Control != null && context.Control.Properties["AssociationSO"] == null) context.Control = null;
						}
						else
						{
							var actionContext = GetSubFormAction(context, action.SubFormGuid, context.Event);
							if (context.SubItemAction != null)
							{
								var objectIDProperty = action.Properties.Get("ObjectID");
								context.ObjectGuid = action.ObjectGuid;
								context.ObjectSystemName = objectIDProperty.NameValue;
								context.ObjectName = objectIDProperty.DisplayValue;
								if (context.SubItemAction.FormGuid == Guid.Empty)
								{
									ResolveExternalView(context);
									context.RuleActionName = "SubViewListControlPopulateFromData";
								}
								else
								{
									context.RuleActionName = "SubFormViewListControlPopulateFromData";
									ResolveExternalForm(context);
									ResolveFormView(context);
								}
								ResolveControl(context, context.View != null ? context.View.Controls : new ControlCollection(null), action);
								// Check for an association, if not found, then no need to return control.
								if (context.Control != null && context.Control.Properties["AssociationSO"] == null) context.Control = null;
								context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
							}
						}
						break;
					#endregion
					#region Open/Close SubView
					// Opening a subview; a set Method turns the name into
					// "SubViewOpenMethodExecute". The friendly name is taken from the action
					// itself, not from a sub item.
					case ActionType.SubViewOpen:
						ResolveExternalView(context);
						context.RuleActionName = "SubViewOpen";
						if (!string.IsNullOrEmpty(action.Method))
						{
							context.RuleActionName += "MethodExecute";
						}
						context.EventFriendlyName = GetEventFriendlyNameForSubForm(action);
						break;
					case ActionType.Close:
						// CloseTarget "Form" means closing a subform or subview. Any other value,
						// including a missing one, is treated as closing the browser.
						if (action.Properties["CloseTarget"] != null && action.Properties["CloseTarget"] == "Form")
						{
							if (action.ViewGuid != Guid.Empty && !string.IsNullOrEmpty(action.Method)) // If this is a view method, then we need to know which view it was executed against
							{
								context.RuleActionName = "SubViewCloseMethodExecute";
								// A set InstanceGuid means the view is an instance inside a form,
								// so the form is resolved before its view; otherwise the view is
								// resolved directly.
								if (action.InstanceGuid != Guid.Empty)
								{
									ResolveForm(context, context.Event);
									ResolveFormView(context);
								}
								else
								{
									ResolveView(context, action);
								}
							}
							else
							{
								context.RuleActionName = "SubformClose";
							}
							context.EventFriendlyName = GetEventFriendlyNameForSubForm(action);
						}
						else
						{
							context.RuleActionName = "BrowserClose";
						}
						break;
					#endregion
					#region Navigation
					case ActionType.FormNavigation:
						// A non-empty Url means navigating the browser to an address. Otherwise
						// the target form is resolved, and a set Method adds "ViewMethodExecute"
						// along with resolving the form's view.
						if (!string.IsNullOrEmpty(action.Properties["Url"]))
						{
							context.RuleActionName = "BrowserNavigate";
						}
						else
						{
							ResolveExternalForm(context);
							context.RuleActionName = "FormNavigation";
							if (!string.IsNullOrEmpty(action.Method))
							{
								context.RuleActionName += "ViewMethodExecute";
								ResolveFormView(context);
							}
						}
						break;
					case ActionType.Transfer:
						ResolveTransferActionTemplate(action, context);
						break;
					#endregion
					#region PanelFocus
					// Panel focus is checked before view focus; a set PanelGuid takes this branch
					// even if ViewGuid is also set. If both are empty, no name is set.
					case ActionType.FocusPanel:
						if (action.PanelGuid != Guid.Empty)
						{
							if (action.Properties["DesignTemplate"] != null && action.Properties["DesignTemplate"] == "ServerPanelFocus")
							{
								if (action.SubFormGuid != Guid.Empty)
								{
									context.RuleActionName = "ServerSubFormPanelFocus";
									GetSubFormAction(context, action.SubFormGuid, context.Event);
									context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
									if (context.SubItemAction != null)
									{
										ResolveExternalForm(context);
									}
								}
								else
								{
									ResolveForm(context, context.Event);
									context.RuleActionName = "ServerPanelFocus";
								}
								ResolvePanel(context, action);
							}
							else
							{
								// A FormGuid with no subform means focusing a panel on another
								// form reached by navigation.
								if (action.FormGuid != Guid.Empty && action.SubFormGuid == Guid.Empty)
								{
									context.RuleActionName = "FormNavigationPanelFocus";
									ResolveExternalForm(context);
									ResolvePanel(context, action);
								}
								else
								{
									if (action.SubFormGuid != Guid.Empty)
									{
										context.RuleActionName = "SubForm";
										GetSubFormAction(context, action.SubFormGuid, context.Event);
										context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
										if (context.SubItemAction != null)
										{
											// When the action names a different form than the
											// subform item holds, this is treated as navigation,
											// and the action's form is resolved. The result is
											// "FormNavigation" + "PanelFocus"; otherwise it is
											// "SubFormPanelFocus".
											if (context.SubItemAction.FormGuid != action.FormGuid && action.FormGuid != Guid.Empty)
											{
												context.RuleActionName = "FormNavigation";
												ResolveExternalForm(context, action);
											}
											else
											{
												ResolveExternalForm(context);
											}
										}
									}
									else
									{
										ResolveForm(context, context.Event);
									}
									// With no subform, RuleActionName is still null here, so the
									// name becomes just "PanelFocus".
									context.RuleActionName += "PanelFocus";
								}
								ResolvePanel(context, action);
							}
						}
						else if (action.ViewGuid != Guid.Empty)
						{
							// View focus follows the panel layout: a server template with optional
							// subform, navigation to another form, or a local or subform view.
							// ResolveFormView comes after the form in each case.
							if (action.Properties["DesignTemplate"] != null && action.Properties["DesignTemplate"] == "ServerViewFocus")
							{
								if (action.SubFormGuid != Guid.Empty)
								{
									context.RuleActionName = "ServerSubFormViewFocus";
									GetSubFormAction(context, action.SubFormGuid, context.Event);
									context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
									if (context.SubItemAction != null)
									{
										ResolveExternalForm(context);
									}
								}
								else
								{
									ResolveForm(context, context.Event);
									context.RuleActionName = "ServerViewFocus";
								}
								ResolveFormView(context);
							}
							else
							{
								if (action.FormGuid != Guid.Empty)
								{
									context.RuleActionName = "FormNavigationViewFocus";
									ResolveExternalForm(context);
									ResolveFormView(context);
								}
								else
								{
									if (action.SubFormGuid != Guid.Empty)
									{
										GetSubFormAction(context, action.SubFormGuid, context.Event);
										ResolveExternalForm(context);
									}
									else
									{
										ResolveForm(context, context.Event);
									}
									ResolveFormView(context);
									context.RuleActionName = "ViewFocus";
								}
							}
						}
						break;
					#endregion
					#region Open Forms
					case ActionType.OpenForm:
						// The target form is resolved from the action through the overload that
						// takes it. The friendly name likewise comes from the action.
						ResolveExternalForm(context, action);
						context.RuleActionName = "FormOpen";
						context.EventFriendlyName = GetEventFriendlyNameForSubForm(action);
						break;
					case ActionType.DisablePanel:
						// A subform gives "SubFormDisable"; otherwise the null name plus the
						// suffix gives "FormDisable". The enable case below uses the same pattern.
						if (action.SubFormGuid != Guid.Empty)
						{
							context.RuleActionName = "Sub";
							GetSubFormAction(context, action.SubFormGuid, context.Event);
							if (context.SubItemAction != null)
							{
								ResolveExternalForm(context);
								context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
							}
						}
						context.RuleActionName += "FormDisable";
						break;
					case ActionType.EnablePanel:
						if (action.SubFormGuid != Guid.Empty)
						{
							context.RuleActionName = "Sub";
							GetSubFormAction(context, action.SubFormGuid, context.Event);
							if (context.SubItemAction != null)
							{
								ResolveExternalForm(context);
								context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
							}
						}
						context.RuleActionName += "FormEnable";
						break;
					#endregion
					#region Process
					// Method chooses StartProcess, LoadProcess or ActionProcess. Any other method
					// sets no name, so resolution after the switch is skipped.
					case ActionType.Process:
						var processName = action.Properties["ProcessName"];
						context.activityFullName = action.Properties["ActivityFullName"];

						var separator = 0;
						string displayName = null;
						string displayValue;

						switch (action.Method)
						{
							case "StartProcess":
								// If the provider finds no display name, processDisplayName is
								// left unset; StartProcess has no activity to split.
								if (InfoProvider.TryGetProcessDisplayName(processName, out displayName))
								{
									context.processDisplayName = displayName;
								}
								//no need to resolve activity and activity displayname for StartProcess
								if (!action.SubFormGuid.Equals(Guid.Empty))
								{
									context.SubformGuid = action.SubFormGuid;
									var actionContext = GetSubFormAction(context, context.SubformGuid, context.Event);
									context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
									if (context.SubItemAction != null)
									{
										// A sub item with a ViewGuid is a subview. Otherwise it is
										// a subform, and a set SubFormInstanceGuid means a view
										// inside that subform, resolved with the action's
										// Validation.
										if (!context.SubItemAction.ViewGuid.Equals(Guid.Empty))
										{
											context.RuleActionName = "SubViewProcessStart";
											ResolveExternalView(context);
										}
										else
										{
											ResolveExternalForm(context);
											context.RuleActionName = "SubFormProcessStart";
											if (!action.SubFormInstanceGuid.Equals(Guid.Empty))
											{
												ResolveFormView(context, action.Validation);
												context.RuleActionName = "SubFormViewProcessStart";
											}
										}
									}
								}
								else if (action.InstanceGuid.Equals(Guid.Empty))
								{
									ResolveView(context, action);
									context.RuleActionName = "ProcessStart";
								}
								else
								{
									context.RuleActionName = "ViewProcessStart";
									ResolveForm(context, context.Event);
									ResolveFormView(context, action.Validation);
								}
								break;
							case "LoadProcess":
								// The full activity name splits at its last backslash. Example:
								// "A\B\C" gives process "A\B" and activity "C". A name with no
								// backslash throws ArgumentException, which the outer catch logs.
								separator = context.activityFullName.LastIndexOf('\\');
								if (separator == -1)
								{
									throw new ArgumentException("activityFullname");
								}
								processName = context.activityFullName.Substring(0, separator);
								context.activityName = context.activityFullName.Substring(separator + 1);
								// Display name fallback order: the information provider, then the
								// ActivityFullName property's display value, then the bare
								// activity name.
								if (InfoProvider.TryGetActivityDisplayName(processName, context.activityName, out displayValue))
								{
									context.activityDisplayName = displayValue;
								}
								else
								{
									displayValue = action.Properties.GetDisplayValue("ActivityFullName");
									if (string.IsNullOrEmpty(displayValue))
									{
										displayValue = context.activityName;
									}
									context.activityDisplayName = displayValue;
								}

								if (!action.SubFormGuid.Equals(Guid.Empty))
								{
									context.SubformGuid = action.SubFormGuid;
									var actionContext = GetSubFormAction(context, context.SubformGuid, context.Event);
									context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
									if (context.SubItemAction != null)
									{
										if (!context.SubItemAction.ViewGuid.Equals(Guid.Empty))
										{
											// Each load target has a Server variant chosen by the
											// "ServerProcessAction" template. The subform name is
											// replaced once more when a SubFormInstanceGuid shows
											// a view inside the subform.
											if (action.Properties["DesignTemplate"] != null && action.Properties["DesignTemplate"] == "ServerProcessAction")
											{
												context.RuleActionName = "ServerSubViewProcessLoad";
											}
											else
											{
												context.RuleActionName = "SubViewProcessLoad";
											}

											ResolveExternalView(context);
										}
										else
										{
											ResolveExternalForm(context);
											if (action.Properties["DesignTemplate"] != null && action.Properties["DesignTemplate"] == "ServerProcessAction")
											{
												context.RuleActionName = "ServerSubFormProcessLoad";
											}
											else
											{
												context.RuleActionName = "SubFormProcessLoad";
											}

											if (!action.SubFormInstanceGuid.Equals(Guid.Empty))
											{
												ResolveFormView(context, action.Validation);
												if (action.Properties["DesignTemplate"] != null && action.Properties["DesignTemplate"] == "ServerProcessAction")
												{
													context.RuleActionName = "ServerSubFormViewProcessLoad";
												}
												else
												{
													context.RuleActionName = "SubFormViewProcessLoad";
												}
											}
										}
									}
								}
								else if (action.InstanceGuid.Equals(Guid.Empty))
								{
									ResolveView(context, action);
									if (action.Properties["DesignTemplate"] != null && action.Properties["DesignTemplate"] == "ServerProcessAction")
									{
										context.RuleActionName = "ServerProcessLoad";
									}
									else
									{
										context.RuleActionName = "ProcessLoad";
									}
								}
								else
								{
									if (action.Properties["DesignTemplate"] != null && action.Properties["DesignTemplate"] == "ServerProcessAction")
									{
										context.RuleActionName = "ServerViewProcessLoad";
									}
									else
									{
										context.RuleActionName = "ViewProcessLoad";
									}
									ResolveForm(context, context.Event);
									ResolveFormView(context, action.Validation);
								}
								break;
							case "ActionProcess":
								// Splits and resolves the activity exactly as LoadProcess does.
								// Here the friendly name is set only when a sub item was found.
								separator = context.activityFullName.LastIndexOf('\\');
								if (separator == -1)
								{
									throw new ArgumentException("activityFullname");
								}

								processName = context.activityFullName.Substring(0, separator);
								context.activityName = context.activityFullName.Substring(separator + 1);
								if (InfoProvider.TryGetActivityDisplayName(processName, context.activityName, out displayValue))
								{
									context.activityDisplayName = displayValue;
								}
								else
								{
									displayValue = action.Properties.GetDisplayValue("ActivityFullName");
									if (string.IsNullOrEmpty(displayValue))
									{
										displayValue = context.activityName;
									}
									context.activityDisplayName = displayValue;
								}
								if (!action.SubFormGuid.Equals(Guid.Empty))
								{
									var actionContext = GetSubFormAction(context, action.SubFormGuid, context.Event);
									if (context.SubItemAction != null)
									{
										context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
										if (!context.SubItemAction.ViewGuid.Equals(Guid.Empty))
										{
											context.RuleActionName = "SubViewProcessAction";
											ResolveExternalView(context);
										}
										else
										{
											context.RuleActionName = "SubFormProcessAction";
											ResolveExternalForm(context);
											if (!action.SubFormInstanceGuid.Equals(Guid.Empty))
											{
												context.RuleActionName = "SubFormViewProcessAction";
												ResolveFormView(context, action.Validation);
											}
										}
									}
								}
								else if (action.InstanceGuid.Equals(Guid.Empty))
								{
									ResolveView(context, action);
									context.RuleActionName = "ProcessAction";
								}
								else
								{
									ResolveForm(context, context.Event);
									ResolveFormView(context, action.Validation);
									context.RuleActionName = "ViewProcessAction";
								}
								break;
						}
						break;
					#endregion
					#region Validation
					case ActionType.ValidateCondition:
						// This name is excluded from ResolveAction after the switch, but it still
						// gets a friendly name.
						context.RuleActionName = "FormValidateCondition";
						break;
					#endregion
					#region ShowConfirmation
					case ActionType.ShowConfirmation:
						context.RuleActionName = "ShowConfirmation";
						break;
					#endregion
					#region Show Alert
					case ActionType.Messages:
						// Only the exact value "Popup" shows an alert; any other location, or
						// none, gives "BrowseMessage".
						if (action.Properties["MessageLocation"] == "Popup")
						{
							context.RuleActionName = "ShowAlert";
						}
						else
						{
							context.RuleActionName = "BrowseMessage";
						}
						break;
					#endregion
					#region EditableListView
					case ActionType.EditableListView:
						#region SubForm

						// The prefix comes before the method suffix. Example: a subview item with
						// "AddItem" gives "Sub" + "View" + "EditableListAddRow" =
						// "SubViewEditableListAddRow". An unknown method leaves just the prefix,
						// or null when there is no subform.
						if (action.SubFormGuid != Guid.Empty)
						{
							context.RuleActionName = "Sub";
							var actionContext = GetSubFormAction(context, action.SubFormGuid, context.Event);
							if (context.SubItemAction.FormGuid != Guid.Empty)
							{
								context.RuleActionName += "Form";
							}
							else
							{
								context.RuleActionName += "View";
							}
							context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
						}

						#endregion

						#region EditableListView:*Item Methods

						switch (action.Method)
						{
							case "AddItem":
								context.RuleActionName += "EditableListAddRow";
								break;
							case "EditItem":
								context.RuleActionName += "EditableListEditRow";
								break;
							case "RemoveItem":
								context.RuleActionName += "EditableListRemoveRow";
								break;
							case "AcceptItem":
								context.RuleActionName += "EditableListApplyRow";
								break;
							case "CancelItem":
								context.RuleActionName += "EditableListCancelRow";
								break;
						}
						#endregion

						#region Subform resolving

						// Resolution happens after naming, using the SubItemAction filled in by
						// the earlier GetSubFormAction call.
						if (!action.SubFormGuid.Equals(Guid.Empty))
						{
							if (!context.SubItemAction.FormGuid.Equals(Guid.Empty))
							{
								ResolveExternalForm(context);
								ResolveFormView(context);
							}
							else
							{
								ResolveExternalView(context);
							}
						}
						else
						{
							if (context.Event.View == null)
							{
								ResolveForm(context, context.Event);
								ResolveFormView(context);
							}
							else
							{
								ResolveView(context, action);
							}
						}

						#endregion
						break;
					#endregion
					#region SendMail
					case ActionType.SendMail:
						context.RuleActionName = "SendMail";
						break;
					#endregion
					#region HandlerAction
					case ActionType.HandlerAction:
						// The handler's method string becomes the rule action name as it is; an
						// empty Method leaves nothing to resolve.
						context.RuleActionName = action.Method;
						break;
					#endregion
					#region ControlMethodExecute

					case ActionType.ControlMethodExecute:
						// The name is assembled in parts. Example: a form event with a set
						// InstanceGuid gives "Form" + "View" + "ControlMethodExecute". A plain
						// view event gives just "ControlMethodExecute"; a subform item with no
						// view gives "SubFormControlMethodExecute".
						var builder = new StringBuilder();
						if (action.SubFormGuid != Guid.Empty)
						{
							var actionContext = GetSubFormAction(context, action.SubFormGuid, context.Event);
							if (context.SubItemAction != null)
							{
								builder.Append("Sub");
								if (context.SubItemAction.ViewGuid != Guid.Empty)
								{
									builder.Append("View");
									ResolveExternalView(context);
									ResolveControl(context, context.View != null ? context.View.Controls : new ControlCollection(null), action);
								}
								else if (context.SubItemAction.FormGuid != Guid.Empty)
								{
									ResolveExternalForm(context);
									builder.Append("Form");
									// An empty SubFormInstanceGuid means the control sits on the
									// subform itself and is searched in the form's controls;
									// otherwise it is searched in the view inside that subform.
									if (context.Action.SubFormInstanceGuid.Equals(Guid.Empty))
									{
										ResolveControl(context, context.Form != null ? context.Form.Controls : new ControlCollection(null), context.Action);
									}
									else
									{
										builder.Append("View");
										ResolveFormView(context);
										ResolveControl(context, context.View != null ? context.View.Controls : new ControlCollection(null), context.Action);
									}
								}
								context.EventFriendlyName = GetEventFriendlyNameForSubForm(context.SubItemAction);
							}
						}
						else if (context.Event.View == null && context.Event.Form != null)
						{
							// Only a form event reaches this branch: no view, and a form present.
							// Any other event falls through to view resolution.
							builder.Append("Form");
							ResolveForm(context, context.Event);
							if (context.Action.InstanceGuid.Equals(Guid.Empty))
							{
								ResolveControl(context, context.Form != null ? context.Form.Controls : new ControlCollection(null), action);
							}
							else
							{
								builder.Append("View");
								ResolveFormView(context);
								ResolveControl(context, context.View != null ? context.View.Controls : new ControlCollection(null), action);
							}
						}
						else
						{
							ResolveView(context, context.Action);
							ResolveControl(context, context.View != null ? context.View.Controls : new ControlCollection(null), action);
						}
						builder.Append("ControlMethodExecute");
						//Get the displayname of the control method
						if (context.Control != null && !string.IsNullOrEmpty(context.Action.Method))
						{
							// The method's display name is found by matching the resolved
							// control's Type to a control type name, then the action's Method to
							// one of that type's methods.
							var method = InfoProvider.GetControlTypes().FirstOrDefault(ct => ct.Name == context.Control.Type).Methods.FirstOrDefault(m => m.Name == context.Action.Method);
							context.methodDisplayName = method.DisplayName;
						}
						// The built name replaces anything set earlier, since this branch assigns
						// RuleActionName only here.
						context.RuleActionName = builder.ToString();
						break;
					#endregion
					#region Handler
					case ActionType.Handler:
						// The Handler type gets a fixed name. It is left out of
						// BuildActionFriendlyName below, unlike HandlerAction.
						context.RuleActionName = "HandlerAction";
						break;
					#endregion
				}

				// ResolveAction runs for every named action except FormValidateCondition.
				if (context.RuleActionName != "FormValidateCondition" && !string.IsNullOrEmpty(context.RuleActionName))
				{
					ResolveAction(context);
				}

				// The test is on ActionType rather than on the name, so only the Handler type
				// skips the friendly name.
				if (!string.IsNullOrEmpty(context.RuleActionName) && action.ActionType != ActionType.Handler)
				{
					BuildActionFriendlyName(context);
				}
			}
			catch (Exception exc)
			{
				// Newlines in the exception text are replaced with backslashes, keeping the log
				// entry on one line. The name logged is whatever was set before the failure,
				// possibly null.
				Log.Message(Log.Level.Error, "RuleHelper", "BuildContext(Action): Action could not be resolved: {0} - {1}: {2}",
					context.RuleActionName, action.Guid, exc.ToString().Replace(Environment.NewLine, "\\"));
			}

			// Returned even after a logged failure. Callers may receive a context whose name or
			// resolved items are missing.
			return context;
		}
	}
}
