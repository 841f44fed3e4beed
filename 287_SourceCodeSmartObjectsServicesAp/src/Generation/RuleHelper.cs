/*
 * Builds form and view rules out of the Forms authoring object model: events, their If, Else and
 * ForEach handlers, conditions, actions, and the mappings that feed values into those actions. The
 * builder methods return a new Event, Handler, Action, Condition or Mapping for the caller to
 * attach. GetOrCreateInitEvent, OverwriteProperty, the GetOrAdd handler methods and the AddMissing
 * methods instead edit the caller's collections in place. Overloads that take an instance Guid
 * call the base builder and then stamp InstanceGuid on the result, so it targets one placement of
 * a view on a form. Location strings and id keys come from RuleType enum names, so Form and View
 * give "Form"/"View" and "FormID"/"ViewID". Where the library keeps constructors, flags or ToXml
 * non-public, they are reached through reflection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Reflection;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Authoring.Styling;
using SourceCode.Forms.Management;
using SourceCode.SmartObjects.ApplicationListCommon;
using SourceCode.SmartObjects.Services.AppWizard.Debugging;
using SourceCode.SmartObjects.Services.AppWizard.Generation.Base;
using Action = SourceCode.Forms.Authoring.Eventing.Action;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation
{
	/// <summary>
	/// Holds no mutable state of its own. The only field is the readonly lineBreak string, so every
	/// member works only on its arguments and, in AddMissingFormDetail, on the forms server reached
	/// through ConnectionSettings.
	/// </summary>
	public static class RuleHelper
	{
		/// <summary>
		/// Relabels a view's Cancel button as "Close" for one placement of the view on a form. The
		/// single static mapping writes "Close" into the button's Text definition. Its
		/// TargetInstanceGuid is set here, so the instance overload of SetControlProperties keeps
		/// it and only stamps InstanceGuid on the action. viewActionBar.ControlDefinitionIds must
		/// hold a "Cancel Button" entry, which is used both as the mapping's TargetPath and as the
		/// control id.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "Add", Justification = "False positive analysis")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "SourceCode.Forms.Authoring.Filters.Sorter.Set(System.String,System.String,System.String)", Justification = "False positive analysis")]
		public static Action ChangeCancelToClose(IntermediateView viewActionBar, Guid actionBarAreaItemId)
		{
			List<Mapping> list = new List<Mapping>();
			list.Add(new Mapping()
			{
				SourceID = "Sources",
				SourceType = MappingSourceType.Static,
				TargetID = "Text",
				TargetType = MappingTargetType.ControlDefinition,
				IsRequired = true,
				SourceValue = "Close",
				TargetInstanceGuid = actionBarAreaItemId,
				TargetPath = viewActionBar.ControlDefinitionIds["Cancel Button"].ToString()
			});
			return SetControlProperties(viewActionBar.Guid, viewActionBar.ControlDefinitionIds["Cancel Button"], list, actionBarAreaItemId);
		}

		/// <summary>
		/// Builds one form handler that runs only while the FormTitle form parameter is blank. It
		/// then loads two records from the app's AppSetting SmartObject, keyed on its ID column by
		/// titleGuid and by detailGuid, and copies each record's Value into FormTitle and
		/// FormDetail. Because only FormTitle is tested, a title passed in by the caller also skips
		/// the detail load.
		/// </summary>
		internal static Handler LoadTitleAndDetail(Guid titleGuid, Guid detailGuid, Base.IntermediateApp iApp)
		{
			Handler handler = new Handler();
			IntermediateSmartObject appSettingSmartObject = iApp.GetSmartObjectByType(AppComponentType.AppSetting);
			handler.Conditions.Add(IfParameterNotSpecified(RuleType.Form, "FormTitle"));
			handler.Actions.Add(ExecuteSmartObjectLoad(RuleType.Form, appSettingSmartObject.Guid, appSettingSmartObject.IDColumn, titleGuid.ToString(), "FormTitle", MappingTargetType.Parameter));
			handler.Actions.Add(ExecuteSmartObjectLoad(RuleType.Form, appSettingSmartObject.Guid, appSettingSmartObject.IDColumn, detailGuid.ToString(), "FormDetail", MappingTargetType.Parameter));

			return handler;
		}
		/// <summary>
		/// Adds pass-through mappings so that each view initialised by the form receives any form
		/// parameter of the same name. The form's Init event is found or created first. An If
		/// handler is added when the event has none, so the loops below always have at least one
		/// handler to walk.
		/// </summary>
		internal static void AddMissingFormDetail(DebugOutput debugOutput, Form generatedForm)
		{			
			Event rule = GetOrCreateInitEvent(RuleType.Form, generatedForm.Name, generatedForm.Guid, generatedForm.Events);
			// NewInitEvent gives new events the View wording, so the form wording is written here.
			// OverwriteProperty replaces the value in place when the property already exists, and
			// does not add a second entry.
			OverwriteProperty("RuleFriendlyName", "When the Form is Initializing", rule.Properties);

			if (rule.Handlers.Count == 0)
			{
				rule.Handlers.Add(NewIfHandler(RuleType.Form));
			}

			foreach (Handler handler in rule.Handlers)
			{
				foreach (Action action in handler.Actions)
				{					
					// Only actions whose Method property is "Init" are handled. Each such action
					// must also carry a ViewID property: FirstOrDefault returns null when the
					// property is missing, and reading Value from null throws.
					if (action.Properties.Cast<Property>().Any(property => property.Name == "Method" && property.Value == "Init"))
					{
						string viewId = action.Properties.Cast<Property>().FirstOrDefault(property => property.Name == "ViewID").Value;
						// The view definition is fetched from the forms server, so each matching
						// action costs one server call. The fetched definition is written to the
						// debug output before its parameters are read.
						ViewInfo viewInfo = ConnectionSettings.FormsManager.GetView(new Guid(viewId));
						debugOutput.SerializeToXML(viewInfo, DebugOutput.GetCurrentMethod(), DebugOutput.GetLineNumber());
						foreach (ViewParameter viewParameter in viewInfo.Parameters)
						{
							// Names are matched exactly against the form's parameters. Mappings
							// already on the action are not looked up, so running this again adds
							// the same mappings a second time. Example: a view with parameters ID
							// and Mode, on a form that has only ID, gets one mapping from the
							// form's ID to the view's ID, targeted at the action's instance.
							if (generatedForm.Parameters.Contains(viewParameter.Name))
							{
								action.Parameters.Add(new Mapping()
								{
									SourceID = viewParameter.Name,
									SourceType = MappingSourceType.Parameter,
									TargetInstanceGuid = action.InstanceGuid,
									TargetID = viewParameter.Name,
									TargetType = MappingTargetType.ViewParameter,
									IsRequired = true
								});
							}
						}
					}
				}
			}
		}

		#region Rule Action Rule Helpers
		/// <summary>
		/// Shows or hides the form panel identified by panelId. The transfer writes "Show" or
		/// "Hide" to the panel's display target, and the choice follows isVisible.
		/// </summary>
		public static Action ShowOrHideTab(bool isVisible, string panelTitle, Guid panelId)
		{
			Action action = new Action()
			{
				ActionType = ActionType.Transfer,
				ExecutionType = ActionExecutionType.Synchronous,
				Properties =
				{
					{"Location", "Form"},
					{"PanelID", panelId.ToString()}
				}
			};

			action.Parameters.Add(new Mapping { TargetType = MappingTargetType.Field, TargetDisplayName = "Comments", TargetID = "display", SourceType = MappingSourceType.Static, SourceValue = isVisible ? "Show" : "Hide" });

			return action;
		}
		/// <summary>
		/// Shows or hides one placement of a view on a form. instanceId selects the placement and
		/// viewId the view definition, and the display target receives "Show" or "Hide".
		/// </summary>
		public static Action ShowOrHideView(bool isVisible, Guid viewId, Guid instanceId)
		{
			Action action = new Action()
			{
				ActionType = ActionType.Transfer,
				ExecutionType = ActionExecutionType.Synchronous,
				InstanceGuid = instanceId,
				Properties =
				{
					{"Location","Form"},
					{"ViewID", viewId.ToString()}
				}
			};

			action.Parameters.Add(new Mapping { TargetType = MappingTargetType.ViewDefinition, TargetID = "display", SourceType = MappingSourceType.Static, SourceValue = isVisible ? "Show" : "Hide" });

			return action;
		}

		// if the same view is used twice, and they are in different container types, we need to set properties differently based on type
		// call this helper method from seperate new rules for each container type
		public static Action SetFormViewProperties(Guid instanceId, List<Mapping> mappings)
		{
			Action action = new Action();
			action.ActionType = ActionType.Transfer;
			action.ExecutionType = ActionExecutionType.Synchronous;
			action.Properties.Add("Location", "Form");
			// The area item id is written both as ControlID and as InstanceGuid. The caller's
			// Mapping objects are added as they are, so later edits to them also change this
			// action.
			action.Properties.Add("DesignTemplate", "SetAreaItemProperties");
			action.Properties.Add("ControlID", instanceId.ToString());
			action.Properties.Add("InstanceGuid", instanceId.ToString());
			foreach (Mapping mapping in mappings)
			{
				action.Parameters.Add(mapping);
			}
			return action;
		}

		/// <summary>
		/// Applies the mappings to the form itself through the SetFormProperties design template.
		/// ExecutionType is not set here, so the Action's default value applies.
		/// </summary>
		public static Action SetFormProperties(Guid formId, List<Mapping> parameters)
		{
			Action action = new Action();
			action.ActionType = ActionType.Transfer;
			action.Properties.Add("Location", "Form");
			action.Properties.Add("DesignTemplate", "SetFormProperties");
			action.Properties.Add("FormID", formId.ToString());
			foreach (Mapping parameter in parameters)
			{
				action.Parameters.Add(parameter);
			}

			return action;
		}
		/// <summary>
		/// Replaces a list's sort order with a single sorter on sourceId in the given direction.
		/// Sorter has no public constructor, so its non-public parameterless constructor is invoked
		/// by reflection. The collection is parsed from an empty Sorters element, and its XML is
		/// written into the Order property, which OverwriteProperty keeps at index 0. Sorters
		/// already in Order are dropped, not merged with the new one.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "False positive analysis")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "System.Type.InvokeMember(System.String,System.Reflection.BindingFlags,System.Reflection.Binder,System.Object,System.Object[],System.Reflection.ParameterModifier[],System.Globalization.CultureInfo,System.String[])", Justification = "False positive analysis")]
		public static void SortBy(PropertyCollection properties, PropertyExpressionSourceType sourceType, string sourceId, SortDirection direction)
		{
			Sorter sorter = (Sorter)typeof(Sorter).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null).Invoke(null);
			sorter.SourceType = sourceType;
			sorter.SourceID = sourceId;
			sorter.Direction = direction;
			SorterCollection allSorters = SorterCollection.FromXml("<Sorters />");
			allSorters.Add(sorter);
			OverwriteProperty("Order", allSorters.ToXml(), properties);
		}

		/// <summary>
		/// Writes a list method filter. A Filter is created through its non-public parameterless
		/// constructor, and isSimple and the expression are set on it, the expression through
		/// reflection. The filter is then serialised to XML into the Filter property, replacing any
		/// earlier filter there.
		/// </summary>
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "SourceCode.Forms.Authoring.Property.set_Value(System.String)", Justification = "False positive analysis")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "False positive analysis")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "System.Type.InvokeMember(System.String,System.Reflection.BindingFlags,System.Reflection.Binder,System.Object,System.Object[],System.Reflection.ParameterModifier[],System.Globalization.CultureInfo,System.String[])", Justification = "False positive analysis")]
		public static void SetListMethodFilterProperty(PropertyCollection properties, bool isSimple, Expression expression)
		{
			Filter filter = (Filter)typeof(Filter).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null).Invoke(null);
			filter.IsSimple = isSimple;
			typeof(Filter).GetProperty("Expression").SetValue(filter, expression, null);
			OverwriteProperty("Filter", filter.ToXml(), properties);
		}

		/// <summary>
		/// Appends the action to eventHandler instead of returning it. The action is a synchronous
		/// ShowDialogMethod view action that calls methodName on iView.
		/// </summary>
		public static void RowAction(string methodName, IntermediateView iView, Handler eventHandler)
		{
			Action action = new Action();
			action.Properties.Add("Location", "View");
			action.Properties.Add("Method", methodName);
			action.Properties.Add("ViewID", iView.Guid.ToString());
			action.ActionType = ActionType.ShowDialogMethod; //'ShowDialogMethod',
			action.ExecutionType = ActionExecutionType.Synchronous;
			eventHandler.Actions.Add(action);
		}
		/// <summary>
		/// Calls a method on a form or a view, and any RuleType other than Form yields Location
		/// "View". The artifact id is stored under ViewID for both rule types.
		/// </summary>
		public static Action ExecuteInternalMethod(RuleType type, string methodName, Guid viewId)
		{
			return new Action()
			{
				Properties =
				{
					{"Location", ((RuleType.Form == type) ? "Form" : "View")},
					{"Method", methodName},
					{"ViewID", viewId.ToString()},
				},
				ActionType = ActionType.ExecuteMethod,  //'ExecuteMethod',
				ExecutionType = ActionExecutionType.Synchronous
			};
		}
		/// <summary>
		/// Same action, stamped with the instance of a view placed on a form.
		/// </summary>
		public static Action ExecuteInternalMethod(RuleType type, string methodName, Guid artifactId, Guid instanceId)
		{
			Action action = ExecuteInternalMethod(type, methodName, artifactId);
			action.InstanceGuid = instanceId;
			return action;
		}
		/// <summary>
		/// Input mappings go to Parameters and output mappings go to Results, each kept in list
		/// order.
		/// </summary>
		public static Action ExecuteInternalMethod(RuleType ruleType, string methodName, Guid artifactId, List<Mapping> sources, List<Mapping> results)
		{
			Action action = ExecuteInternalMethod(ruleType, methodName, artifactId);
			foreach (Mapping s in sources)
			{
				action.Parameters.Add(s);
			}
			foreach (Mapping r in results)
			{
				action.Results.Add(r);
			}

			return action;
		}
		/// <summary>
		/// If handler for a rule. Location is lowercase here ("form" or "view"), while actions use
		/// "Form" and "View". HandlerType is not set, which is why the GetOrAdd handler methods
		/// also recognise an If handler by its IfLogicalHandler name.
		/// </summary>
		public static Handler NewIfHandler(RuleType type)
		{
			return new Handler
			{
				Properties =
				{
					{"HandlerName","IfLogicalHandler"},
					{"Location",(RuleType.Form == type)?"form":"view"}
				}
			};
		}
		/// <summary>
		/// Else handler. HandlerType.Else is set explicitly in addition to the ElseLogicalHandler
		/// name.
		/// </summary>
		public static Handler NewElseHandler(RuleType type)
		{
			return new Handler
			{
				Properties =
				{
					{"HandlerName","ElseLogicalHandler"},
					{"Location",(RuleType.Form == type)?"form":"view"}
				},
				HandlerType = HandlerType.Else
			};
		}
		/// <summary>
		/// Shared core of the ForEach builders. Location is the lower-cased enum name, so
		/// RuleType.View gives "view". HandlerFunction has no public constructor, so it is created
		/// by reflection and attached to the handler before its name and parameters are filled in.
		/// Parameters keep the order of the list.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "False positive analysis")]
		[SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters", MessageId = "System.Type.InvokeMember(System.String,System.Reflection.BindingFlags,System.Reflection.Binder,System.Object,System.Object[],System.Reflection.ParameterModifier[],System.Globalization.CultureInfo,System.String[])", Justification = "False positive analysis")]
		private static Handler NewForEachHandler(RuleType locationType, string handlerName, string handlerFunctionName, List<PropertyExpression> parameters)
		{
			string locationTypeStr = Enum.GetName(typeof(RuleType), locationType);
			Handler handler = new Handler();
			handler.Properties.Add("HandlerName", handlerName);
			handler.Properties.Add("Location", locationTypeStr.ToLower());
			handler.HandlerType = HandlerType.ForEach;
			HandlerFunction function = (HandlerFunction)typeof(HandlerFunction).GetConstructor(
				BindingFlags.NonPublic | BindingFlags.Instance,
				null, Type.EmptyTypes, null).Invoke(null);
			handler.Function = function;
			function.Name = handlerFunctionName;
			foreach (PropertyExpression vae in parameters)
			{
				function.Parameters.Add(vae);
			}
			return handler;
		}
		/// <summary>
		/// Form-level ForEach whose function is bound to one instance, such as a view placed on a
		/// form.
		/// </summary>
		private static Handler NewForEachHandler(Guid instanceId, string handlerName, string handlerFunctionName, List<PropertyExpression> parameters)
		{
			Handler handler = NewForEachHandler(RuleType.Form, handlerName, handlerFunctionName, parameters);
			handler.Function.InstanceGuid = instanceId;
			return handler;
		}
		/// <summary>
		/// Loops over the rows of a list view placed on a form. The function is ViewItemsCollection
		/// over viewId, filtered by itemState, and it is bound to areaItemId.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "3", Justification = "False positive analysis")]
		public static Handler NewForEachHandler(Guid areaItemId, Guid viewId, string itemState)
		{
			return NewForEachHandler(areaItemId, "ForEachListViewRowHandler", "ViewItemsCollection",
				new List<PropertyExpression>() {
					new PropertyExpression(PropertyExpressionSourceType.View, viewId.ToString(), ExpressionType.Dynamic),
					new PropertyExpression(PropertyExpressionSourceType.ExecutableItemState, itemState, ExpressionType.String)
				});
		}
		/// <summary>
		/// Loops over the items of a list control. The first parameter names the form or the view
		/// that holds the control, chosen by locationType. The control and itemState follow, in
		/// that order.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "False positive analysis")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "False positive analysis")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "3", Justification = "False positive analysis")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "4", Justification = "False positive analysis")]
		public static Handler NewForEachHandler(RuleType locationType, Guid locationId, Guid listControlId, string itemState)
		{
			return NewForEachHandler(locationType, "ForEachListControlItemHandler", "ControlItemsCollection",
				new List<PropertyExpression>() {
					(locationType == RuleType.Form) ?
					new PropertyExpression(PropertyExpressionSourceType.Form, locationId.ToString(), ExpressionType.Dynamic) :
					new PropertyExpression(PropertyExpressionSourceType.View, locationId.ToString(), ExpressionType.Dynamic),
					new PropertyExpression(PropertyExpressionSourceType.Control, listControlId.ToString(), ExpressionType.Dynamic),
					new PropertyExpression(PropertyExpressionSourceType.ExecutableItemState, itemState, ExpressionType.String)
				});
		}
		/// <summary>
		/// Creates a user-defined system event that is not tied to a control. Name is a fresh
		/// random Guid, so each call produces a distinct event name. ViewID is written only for
		/// View rules.
		/// </summary>
		public static Event NewUnboundRule(RuleType type, string ruleName, string artifactSystemName, Guid artifactId)
		{
			Event ev = new Event();
			ev.Name = Guid.NewGuid().ToString();
			if (type == RuleType.View)
			{
				ev.Properties.Add("ViewID", artifactId.ToString());
			}
			ev.Properties.Add("IsCustomName", "true");
			ev.Properties.Add("RuleName", ruleName);
			ev.Properties.Add("RuleFriendlyName", ruleName);
			ev.Properties.Add("Location", artifactSystemName);
			ev.SourceType = EventSourceType.System;
			ev.EventType = EventType.UserDefined;
			ev.SourceGuid = artifactId;
			return ev;
		}
		/// <summary>
		/// Resolving event on a control. The id key is built from the enum name, so RuleType.Form
		/// gives FormID. For controlName "Country", both RuleName and RuleFriendlyName are "When
		/// Country is Resolving".
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "False positive analysis")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "4", Justification = "False positive analysis")]
		public static Event WhenControlIsResolving(RuleType ruleType, Guid controlId, string controlName, Guid artifactId, string artifactName)
		{
			string ruleTypeStr = Enum.GetName(typeof(RuleType), ruleType);
			string ruleDisplayName = "When " + controlName + " is Resolving";
			return new Event()
			{
				Name = "Resolving",
				EventType = EventType.UserDefined,
				SourceGuid = controlId,
				SourceType = EventSourceType.Control,
				Properties =
				{
					{ruleTypeStr + "ID", artifactId.ToString()},
					{"RuleName", ruleDisplayName},
					{"RuleFriendlyName", ruleDisplayName},
					{"Location", artifactName}
				}
			};
		}
		/// <summary>
		/// Event raised for the named method of a form or view. SourceType is View whatever
		/// ruleType is, and both Name and DisplayName carry the method name.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "4", Justification = "False positive analysis")]
		public static Event WhenMethodExecuted(RuleType ruleType, string method, string ruleDisplayName, Guid artifactId, string artifactName)
		{
			string ruleTypeStr = Enum.GetName(typeof(RuleType), ruleType);
			return new Event()
			{
				Name = method,
				DisplayName = method,
				SourceGuid = artifactId, //the artifact the method lives inside
				Properties =
				{
					{ruleTypeStr + "ID", artifactId.ToString()},
					{"RuleFriendlyName", ruleDisplayName},
					{"Location",artifactName}
				},
				SourceType = EventSourceType.View,
				EventType = EventType.UserDefined
			};
		}
		/// <summary>
		/// OnChange event on the source given by sourceType and sourceId. Only RuleFriendlyName and
		/// Location are written; no RuleName or artifact id property is added.
		/// </summary>
		public static Event WhenXIsChanged(RuleType ruleType, string ruleName, RuleType targetArtifactType, string targetArtifactName, EventSourceType sourceType, Guid sourceId)
		{
			return new Event()
			{
				Name = "OnChange",
				Properties =
				{
					{"RuleFriendlyName", ruleName},
					{"Location", targetArtifactName}
				},
				EventType = EventType.UserDefined,
				SourceGuid = sourceId,
				SourceType = sourceType
			};
		}
		/// <summary>
		/// Same OnChange event, bound to one placed instance.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "targetArtifactName", Justification = "False positive analysis")]
		public static Event WhenXIsChanged(RuleType ruleType, string ruleName, RuleType targetArtifactType, string targetArtifactName, EventSourceType sourceType, Guid sourceId, Guid instanceId)
		{
			Event ev = WhenXIsChanged(ruleType, ruleName, targetArtifactType, targetArtifactName, sourceType, sourceId);
			ev.InstanceGuid = instanceId;
			return ev;
		}
		/// <summary>
		/// Click event on a control. Example: targetName "Orders" and controlName "Save" give "On
		/// Orders, when Save is Clicked". ViewID is written only for View targets.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "targetId", Justification = "False positive analysis")]
		public static Event WhenControlClicked(RuleType targetType, Guid targetId, string targetName, Guid controlId, string controlName)
		{
			Event ev = new Event();
			ev.Name = "OnClick";
			ev.EventType = EventType.UserDefined;
			ev.SourceType = EventSourceType.Control;
			ev.SourceGuid = controlId;
			if (targetType == RuleType.View)
			{
				ev.Properties.Add("ViewID", targetId.ToString());
			}
			ev.Properties.Add("RuleFriendlyName", String.Format("On {0}, when {1} is Clicked", targetName, controlName));
			// RuleName is read from the RuleFriendlyName entry added just above, so these two
			// lines must stay in this order.
			ev.Properties.Add("RuleName", ev.Properties["RuleFriendlyName"]);
			ev.Properties.Add("Location", targetName);
			return ev;
		}
		/// <summary>
		/// Takes the id and display name from the control object itself.
		/// </summary>
		public static Event WhenControlClicked(RuleType targetType, Guid targetId, string targetName, Control control)
		{
			return WhenControlClicked(targetType, targetId, targetName, control.Guid, control.DisplayName);
		}
		/// <summary>
		/// View click event bound to one placement of the view on a form.
		/// </summary>
		public static Event WhenControlClicked(Guid viewId, string viewName, Guid controlId, string controlName, Guid instanceId)
		{
			Event ev = WhenControlClicked(RuleType.View, viewId, viewName, controlId, controlName);
			ev.InstanceGuid = instanceId;
			return ev;
		}

		/// <summary>
		/// Builds the system OnChange event for a control. Its one handler holds three synchronous
		/// actions in this order: a bare ResetValue, then EvaluateSpecialCalculation, then a
		/// ResetValue bound to the control inside the given form or view.
		/// </summary>
		public static Event SystemOnChangeControl(RuleType locationType, Guid locationId, Control control)
		{
			string locationStr = Enum.GetName(typeof(RuleType), locationType);
			Event result = new Event()
			{
				Name = "OnChange",
				EventType = EventType.System,
				SourceType = EventSourceType.Control,
				SourceGuid = control.Guid,
				SourceName = control.Name,
				SourceDisplayName = control.DisplayName
			};
			// The actions below are added through Handlers[0], so the handler added here is
			// expected to sit at index 0.
			result.Handlers.Add();
			result.Handlers[0].Actions.Add(new Action() { ActionType = ActionType.ResetValue, ExecutionType = ActionExecutionType.Synchronous });
			result.Handlers[0].Actions.Add(new Action() { ActionType = ActionType.EvaluateSpecialCalculation, ExecutionType = ActionExecutionType.Synchronous });
			Action ac = new Action() { ActionType = ActionType.ResetValue, ExecutionType = ActionExecutionType.Synchronous };
			ac.Properties.Add(locationStr + "ID",locationId.ToString());
			// This Add overload stores the control's name and display name together with its id.
			ac.Properties.Add("ControlID",control.Guid.ToString(), control.Name, control.DisplayName);

			result.Handlers[0].Actions.Add(ac);
			return result;
		}
		/// <summary>
		/// Adds the system OnChange event for each control of type "DataLabel" that has none yet,
		/// matched by the control's Guid. Other control types, and controls that already have such
		/// an event, are left alone, so calling this again adds nothing.
		/// </summary>
		public static void AddMissingSystemOnChangeControlEvents(RuleType locationType, Guid locationId, ControlCollection controls, EventCollection events)
		{
			foreach (Control control in controls)
			{
				if (control.Type == "DataLabel" && !events.Cast<Event>().Any(ev => ev.EventType == EventType.System && ev.Name == "OnChange" && ev.SourceGuid == control.Guid))
				{
					events.Add(SystemOnChangeControl(RuleType.View, locationId, control));
				}
			}
		}

		/// <summary>
		/// Returns the top-level Init event for the form or view, and creates it when it is
		/// missing. A match needs Name "Init", the UserDefined type, no subform, the same source
		/// Guid and a source type that fits ruleType. A new event is inserted at index 0 and comes
		/// with one empty If handler.
		/// </summary>
		public static Event GetOrCreateInitEvent(RuleType ruleType, string sourceSystemName, Guid sourceGuid, EventCollection events)
		{
			Event result = events.Cast<Event>().FirstOrDefault(ev =>
				ev.Name == "Init" &&
				ev.EventType == EventType.UserDefined &&
				ev.SubFormGuid == Guid.Empty && ev.SourceGuid == sourceGuid &&
				ev.SourceType == ((ruleType == RuleType.View) ? EventSourceType.View : EventSourceType.Form));

			if (result == null)
			{
				result = NewInitEvent(ruleType, sourceGuid, sourceSystemName);
				events.Insert(0, result);
			}

			return result;
		}
		/// <summary>
		/// RuleFriendlyName uses the View wording for both rule types. AddMissingFormDetail
		/// overwrites it for forms.
		/// </summary>
		private static Event NewInitEvent(RuleType ruleType, Guid objId, string objSystemName)
		{
			Event result = new Event()
			{
				Name = "Init",
				Properties =
				{
					{Enum.GetName(typeof(RuleType), ruleType)+"ID",objId.ToString()},
					{"RuleFriendlyName","When the View executed Initialize"},
					{"Location",objSystemName}
				}
			};
			result.SourceType = (ruleType == RuleType.View) ? EventSourceType.View : EventSourceType.Form;
			result.EventType = EventType.UserDefined;
			result.SourceGuid = objId;
			result.Handlers.Add(NewIfHandler(ruleType));
			return result;
		}
		/// <summary>
		/// Turns off every action in every handler of the event, clearing IsInherited as well as
		/// IsEnabled.
		/// </summary>
		public static void DisableActions(Event ev)
		{
			foreach (Handler handler in ev.Handlers)
			{
				foreach (Action action in handler.Actions)
				{
					action.IsInherited = false;
					action.IsEnabled = false;
				}
			}
		}
		/// <summary>
		/// Builds a validation group. Each given control is first added as not required. Each value
		/// in requiredControlIds is then either flagged required on its existing entry or appended
		/// as a new required entry. Example: controls A and B with required values B and C give A,
		/// B required, and C required.
		/// </summary>
		public static ValidationGroup NewValidationGroup(List<SourceCode.Forms.Authoring.Control> controls, Dictionary<string, Guid> requiredControlIds)
		{
			ValidationGroup retGroup = new ValidationGroup();
			retGroup.Name = "ValidationGroupForEvent";
			foreach (Control c in controls)
			{
				retGroup.Controls.Add(new ValidationGroupControl()
				{
					ControlGuid = c.Guid
				});
			}
			foreach (KeyValuePair<string, Guid> requiredControl in requiredControlIds)
			{
				if (retGroup.Controls.Cast<ValidationGroupControl>().Any(vgc => vgc.ControlGuid == requiredControl.Value))
				{
					retGroup.Controls.Cast<ValidationGroupControl>().FirstOrDefault(vgc => vgc.ControlGuid == requiredControl.Value).IsRequired = true;
				}
				else
				{
					retGroup.Controls.Add(new ValidationGroupControl()
					{
						ControlGuid = requiredControl.Value,
						IsRequired = true
					});
				}
			}
			return retGroup;
		}

		/// <summary>
		/// Validation action for a group. Hidden, disabled and read-only controls are ignored, and
		/// messages are shown at the control. ruleType.ToString() gives the same text as
		/// Enum.GetName for named values.
		/// </summary>
		public static Action ValidationGroupAction(RuleType ruleType, ValidationGroup validationGroup)
		{

			return new Action()
			{
				ActionType = ActionType.ValidationGroup,
				Properties =
				{
					{"Location", ruleType.ToString()},
					{"MessageLocation","Control"},
					{"GroupID",validationGroup.Guid.ToString()},
					{"IgnoreInvisibleControls", "true"},
					{"IgnoreDisabledControls","true"},
					{"IgnoreReadOnlyControls","true"}
				}
			};
		}

		/// <summary>
		/// Registers the group in validationGroups and appends two handlers. The If handler holds
		/// the validation action plus an action naming the artifact; the Else handler is added
		/// empty. The returned SourceMapping carries the failure message and is not attached to
		/// anything here. The required-fields wording is chosen when any control in the group is
		/// required.
		/// </summary>
		public static SourceMapping CreateValidationGroupActionHandlers(RuleType ruleType, HandlerCollection handlers, Guid artifactId, string validationTargetName, ValidationGroup validationGroup, ValidationGroupCollection validationGroups)
		{
			string ruleTypeStr = Enum.GetName(typeof(RuleType), ruleType);
			validationGroups.Add(validationGroup);
			int j = handlers.Add(RuleHelper.NewIfHandler(ruleType));
			handlers[j].Actions.Add(RuleHelper.ValidationGroupAction(ruleType, validationGroup));

			Action validationAction = new Action();
			validationAction.Properties.Add("Location", ruleTypeStr);
			validationAction.Properties.Add(ruleTypeStr + "ID", artifactId.ToString());
			handlers[j].Actions.Add(validationAction);

			handlers.Add(RuleHelper.NewElseHandler(ruleType));
			// Example: validationTargetName "Orders" gives "<b>Validation Failed For
			// Orders</b><br><i>Fields - </i>". A null or empty name drops the " For ..." part.
			string validationPreMessage = string.Format("<b>Validation Failed{0}</b><br><i>Fields - </i>", string.IsNullOrEmpty(validationTargetName) ? string.Empty : " For " + validationTargetName);
			string validationMessageWithFields = validationPreMessage + "Please provide all required field values and ensure those values are of the correct type.<br><br>";
			string validationMessageWithoutFields = validationPreMessage + "Please ensure all field values are of the correct type.";
			bool containsRequiredFields = false;
			foreach (ValidationGroupControl vgc in validationGroup.Controls)
			{
				if (vgc.IsRequired)
				{
					containsRequiredFields = true;
					break;
				}
			}
			// CreateValueSourceMapping HTML-encodes this text, so the markup is stored as entity
			// text.
			return CreateValueSourceMapping((containsRequiredFields ? validationMessageWithFields : validationMessageWithoutFields));
		}
		/// <summary>
		/// Inserts a space before an uppercase letter that follows a lowercase letter. It also
		/// inserts one before an uppercase letter that starts a word after a run of capitals (next
		/// character lowercase, previous not a space). The bound reads s.Length on each pass, so it
		/// grows with each insert; the moved letter then has a space before it and is skipped.
		/// Example: "XMLFile" gives "XML File" and "FirstName" gives "First Name". The first and
		/// last characters are never tested, so "GetA" stays unchanged. Empty strings return as
		/// they are, and null throws.
		/// </summary>
		public static string ConvertToFriendlyName(string s)
		{
			for (int i = 1; i < s.Length - 1; i++)
			{
				// split lowercase/uppercase  OR  spaces/uppercase-nonspaces but not spaces/uppercase/spaces
				if ((char.IsUpper(s[i]) && char.IsLower(s[i - 1])) ||
					(char.IsUpper(s[i]) && s[i - 1] != ' ' && char.IsLower(s[i + 1])))
				{
					s = s.Insert(i, " ");
				}
			}
			return s;
		}

		#region Mappings

		/// <summary>
		/// Transfers the mappings into a form or view. Location is the enum name and the id key
		/// follows it: RuleType.View with id g writes Location "View" and ViewID g. The mapping
		/// objects are added as they are.
		/// </summary>
		public static Action TransferData(RuleType type, Guid objGuid, List<Mapping> mappings)
		{
			string objType = Enum.GetName(typeof(RuleType), type);
			Action action = new Action();
			action.Properties.Add("Location", objType);
			action.Properties.Add(objType + "ID", objGuid.ToString());
			action.ActionType = ActionType.Transfer;
			action.ExecutionType = ActionExecutionType.Synchronous;
			foreach (Mapping mapping in mappings)
			{
				action.Parameters.Add(mapping);
			}
			return action;
		}

		/// <summary>
		/// Single-mapping shortcut for the list overload above.
		/// </summary>
		public static Action TransferData(RuleType type, Guid objGuid, Mapping mapping)
		{
			return TransferData(type, objGuid, new List<Mapping>() { mapping });
		}

		/// <summary>
		/// Sets a control's isvisible definition to "true" or "false". bool.ToString gives "True"
		/// or "False", hence the ToLower call.
		/// </summary>
		public static Action ShowOrHideControl(RuleType locationType, RuleType targetType, Guid targetId, bool isVisible, Guid controlId)
		{
			Action action = new Action()
			{
				ActionType = ActionType.Transfer,
				Properties =
				{
					{"Location", Enum.GetName(typeof(RuleType), locationType)},
					{Enum.GetName(typeof(RuleType), targetType) + "ID", targetId.ToString()},
					{"ControlID", controlId.ToString()}
				}
			};

			action.Parameters.Add(CreateValueMapping(MappingTargetType.ControlDefinition, "isvisible", isVisible.ToString().ToLower()));

			return action;
		}
		public static Action ShowOrHideControl(RuleType locationType, RuleType targetType, Guid targetId, bool isVisible, Guid controlId, Guid instanceId)
		{
			Action action = ShowOrHideControl(RuleType.Form, RuleType.View, targetId, isVisible, controlId);
			action.InstanceGuid = instanceId;
			return action;
		}
		/// <summary>
		/// Shows or hides a view's control from a form, for one placement of the view.
		/// </summary>
		public static Action ShowOrHideControl(Guid targetId, bool isVisible, Guid controlId, Guid instanceId)
		{
			return ShowOrHideControl(RuleType.Form, RuleType.View, targetId, isVisible, controlId, instanceId);
		}

		/// <summary>
		/// Popup message action. Size and type become lower-case enum names wrapped as
		/// source-mapping XML, so MessageBoxSize.Medium becomes "medium". titleXml, headingXml and
		/// bodyXml are stored raw, so they must already be source-mapping XML of the kind
		/// SourceMappingToXml returns.
		/// </summary>
		public static Action ShowMessageRaw(RuleType ruleType, MessageBoxSize size, MessageBoxType boxType, string titleXml, string headingXml, string bodyXml)
		{
			Action action = new Action()
			{
				ActionType = ActionType.ShowWindow,
				ExecutionType = ActionExecutionType.Synchronous,
				Properties =
				{
					{"Location", Enum.GetName(typeof(RuleType), ruleType)},
					{"MessageLocation", "Popup"}
				}
			};

			action.Parameters.Add(CreateRawValueMapping(MappingTargetType.EnumMessageType, "Size", SourceMappingToXml(Enum.GetName(size.GetType(), size).ToLower())));
			action.Parameters.Add(CreateRawValueMapping(MappingTargetType.EnumMessageType, "Type", SourceMappingToXml(Enum.GetName(boxType.GetType(), boxType).ToLower())));
			action.Parameters.Add(CreateRawValueMapping(MappingTargetType.EnumMessageType, "Title", titleXml));
			action.Parameters.Add(CreateRawValueMapping(MappingTargetType.EnumMessageType, "Heading", headingXml));
			action.Parameters.Add(CreateRawValueMapping(MappingTargetType.EnumMessageType, "Body", bodyXml));

			return action;
		}
		/// <summary>
		/// Runs another rule, referenced by its event Guid under EventID.
		/// </summary>
		public static Action ExecuteAnotherRule(RuleType type, Guid eventDefinitionId)
		{
			return new Action()
			{
				ActionType = ActionType.ExecuteMethod,
				ExecutionType = ActionExecutionType.Synchronous,
				Properties =
				{
					{"Location",Enum.GetName(typeof(RuleType), type)},
					{"EventID",eventDefinitionId.ToString()}
				}
			};
		}
		public static Action ExecuteAnotherRule(RuleType type, Guid eventId, Guid instanceId)
		{
			Action action = ExecuteAnotherRule(type, eventId);
			action.InstanceGuid = instanceId;
			return action;
		}
		/// <summary>
		/// Appends the action to eventHandler and returns that same handler, so calls can be
		/// chained.
		/// </summary>
		public static Handler ExecuteAnotherRule(RuleType type, Guid eventId, Handler eventHandler)
		{
			eventHandler.Actions.Add(ExecuteAnotherRule(type, eventId));
			return eventHandler;
		}
		/// <summary>
		/// Calls a SmartObject method. ObjectID holds the SmartObject Guid, and the mappings go to
		/// Parameters and Results in list order.
		/// </summary>
		public static Action ExecuteSmartObjectMethod(RuleType ruleType, string methodName, Guid iSmartObjectId, List<Mapping> sources, List<Mapping> results)
		{
			Action action = new Action();
			action.Properties.Add("Location", Enum.GetName(typeof(RuleType), ruleType));
			action.Properties.Add("Method", methodName);
			action.Properties.Add("ObjectID", iSmartObjectId.ToString());
			action.ActionType = ActionType.ExecuteMethod;
			action.ExecutionType = ActionExecutionType.Synchronous;
			foreach (Mapping s in sources)
			{
				action.Parameters.Add(s);
			}
			foreach (Mapping r in results)
			{
				action.Results.Add(r);
			}
			return action;
		}
		/// <summary>
		/// Builds a Load call with one input and one output. inputIdColumnName receives inputKey as
		/// an HTML-encoded static value. The result's Value property is copied into
		/// resultTargetName of resultTargetType. LoadTitleAndDetail uses this to read a setting
		/// into a form parameter.
		/// </summary>
		public static Action ExecuteSmartObjectLoad(RuleType ruleType, Guid smartObjectId, string inputIdColumnName, string inputKey, string resultTargetName, MappingTargetType resultTargetType)
		{
			Mapping source = CreateValueMapping(MappingTargetType.SmartObjectInput, inputIdColumnName, inputKey);
			Mapping result = CreateBasicMapping(resultTargetType, resultTargetName,
					MappingSourceType.SmartObjectResult, "Value");
			return ExecuteSmartObjectMethod(ruleType, "Load", smartObjectId,
				new List<Mapping>() { source }, new List<Mapping>() { result });
		}

		/// <summary>
		/// Opens formId as a subform, with a new SubFormGuid on each call. OpenedAs=SubForm is
		/// always the first parameter, and the caller's mappings follow it.
		/// </summary>
		public static Action OpenSubform(RuleType type, string subformTitle, string width, string height, Guid formId, List<Mapping> parameters)
		{
			Action action = new Action();
			action.SubFormGuid = Guid.NewGuid();
			action.Properties.Add("Heading", subformTitle);
			action.Properties.Add("SubformWidth", width);
			action.Properties.Add("SubformHeight", height);
			action.Properties.Add("Location", Enum.GetName(typeof(RuleType), type));
			action.Properties.Add("FormID", formId.ToString());
			action.ActionType = ActionType.ShowForm;
			action.ExecutionType = ActionExecutionType.Synchronous;
			action.Parameters.Add(CreateValueMapping(MappingTargetType.Parameter, "OpenedAs", "SubForm"));
			foreach (Mapping parameter in parameters)
			{
				action.Parameters.Add(parameter);
			}
			// This loop runs after all parameters are added, so every parameter, the caller's
			// included, is tagged with this subform's Guid. The caller's Mapping objects are
			// changed as well.
			foreach (Mapping mapping in action.Parameters)
			{
				mapping.TargetSubFormGuid = action.SubFormGuid;
			}
			return action;
		}

		/// <summary>
		/// Default subform size of 800 by 600, with no extra parameters.
		/// </summary>
		public static Action OpenSubform(RuleType type, string subformTitle, Guid formId)
		{
			return OpenSubform(type, subformTitle, "800", "600", formId, new List<Mapping>());
		}
		/// <summary>
		/// Passes one control's value into targetFormParameter of the opened form.
		/// </summary>
		public static Action OpenSubform(RuleType type, string subformTitle, Guid formId, string targetFormParameter, Guid sourceControlId)
		{
			return OpenSubform(type, subformTitle, "800", "600", formId, new List<Mapping>()
			{
				CreateBasicMapping(MappingTargetType.Parameter,targetFormParameter,MappingSourceType.Control,sourceControlId.ToString())
			});
		}
		/// <summary>
		/// Navigates in the same window to targetFormId. ViewID is set to the empty Guid string.
		/// </summary>
		public static Action NavigateToForm(RuleType ruleType, Guid targetFormId)
		{
			return new Action()
			{
				ActionType = ActionType.Navigate,
				ExecutionType = ActionExecutionType.Synchronous,
				Properties =
				{
					{"Target", "_self"},
					{"Location",Enum.GetName(typeof(RuleType), ruleType)},
					{"FormID", targetFormId.ToString()},
					{"ViewID", "00000000-0000-0000-0000-000000000000" }
				}
			};
		}

		/// <summary>
		/// Forwards only ApplicationID, ApplicationTypeID and AppHost, each under the same name;
		/// other names are ignored. From a form rule the value comes from the form parameter, and
		/// otherwise from the View source of that name. Example: the names AppHost and Mode yield
		/// one mapping, for AppHost.
		/// </summary>
		public static Action NavigateToForm(RuleType ruleType, Guid targetFormId, string[] parameters)
		{
			Action action = NavigateToForm(ruleType, targetFormId);
			foreach (string param in parameters)
			{
				if (param == "ApplicationID" ||
					param == "ApplicationTypeID" ||
					param == "AppHost")
				{
					action.Parameters.Add(CreateBasicMapping(MappingTargetType.Parameter, param,
								(ruleType == RuleType.Form) ? MappingSourceType.Parameter : MappingSourceType.View, param));
				}
			}
			return action;
		}
		/// <summary>
		/// Navigates to a URL computed by an expression. The BaseURL value is source-mapping XML
		/// that references expressionId, and CreateRawValueMapping stores it without encoding it
		/// again.
		/// </summary>
		public static Action NavigateToExpression(RuleType ruleType, Guid expressionId, string expressionName)
		{
			Action action = new Action()
			{
				ActionType = ActionType.Navigate,
				ExecutionType = ActionExecutionType.Synchronous,
				Properties =
				{
					{"Target","_self"},
					{"Location", Enum.GetName(typeof(RuleType), ruleType)},
					{"Url", "baseURL"},
				}
			};

			Mapping m = CreateRawValueMapping(MappingTargetType.RepeatingStringProperty, "BaseURL",
				SourceMappingToXml(MappingSourceType.Expression, expressionId.ToString()));
			action.Parameters.Add(m);

			// Sets three browser dialog options to yes.
			action.Parameters.Add(CreateValueMapping(MappingTargetType.RepeatingStringProperty,
				"BrowserNavigateDialogResizable", SourceMappingToXml("yes")));
			action.Parameters.Add(CreateValueMapping(MappingTargetType.RepeatingStringProperty,
				"BrowserNavigateDialogCenter", SourceMappingToXml("yes")));
			action.Parameters.Add(CreateValueMapping(MappingTargetType.RepeatingStringProperty,
				"BrowserNavigateDialogStatus", SourceMappingToXml("yes")));

			return action;
		}
		/// <summary>
		/// Starts a process by name through an ExecuteSmartObjectMethod action with Method
		/// "StartProcess". ExecutionType is not set here.
		/// </summary>
		public static Action StartWorkflow(RuleType type, string processName)
		{
			return new Action()
			{
				Properties =
				{
					{"Location", Enum.GetName(typeof(RuleType), type)},
					{"Method", "StartProcess"},
					{"ProcessName", processName}
				},
				ActionType = ActionType.ExecuteSmartObjectMethod,
			};
		}

		/// <summary>
		/// Adds two mappings, both tied to sourceInstanceId. The hidden control's value feeds the
		/// process Folio. The View's InstanceID is paired with the SmartObjectOutput target
		/// InstanceID.
		/// </summary>
		public static Action StartWorkflow(RuleType type, string processName, Guid hiddenFormattedReferenceControlId, Guid sourceInstanceId)
		{
			Action action = StartWorkflow(type, processName);
			Mapping m = CreateBasicMapping(MappingTargetType.ProcessInput, "Folio", MappingSourceType.Control,
				hiddenFormattedReferenceControlId.ToString());
			m.SourceInstanceGuid = sourceInstanceId;
			action.Parameters.Add(m);
			Mapping m2 = CreateBasicMapping(MappingTargetType.SmartObjectOutput, "InstanceID", MappingSourceType.View, "InstanceID");
			m2.SourceInstanceGuid = sourceInstanceId;
			action.Parameters.Add(m2);

			return action;
		}
		/// <summary>
		/// Fills a list control from a SmartObject method. ControlID names the list, ObjectID names
		/// the SmartObject, and the location's id is stored under FormID or ViewID.
		/// </summary>
		public static Action PopulateListControl(RuleType type, Guid controlId, string method, Guid smartObjectId, Guid locationId, List<Mapping> sources, List<Mapping> results)
		{
			Action action = new Action();
			action.ActionType = ActionType.ExecuteMethod;
			action.ExecutionType = ActionExecutionType.Synchronous;
			action.Properties.Add("Location", Enum.GetName(typeof(RuleType), type));
			action.Properties.Add("ControlID", controlId.ToString());
			action.Properties.Add("Method", method);
			action.Properties.Add("ObjectID", smartObjectId.ToString());
			action.Properties.Add(Enum.GetName(typeof(RuleType), type) + "ID", locationId.ToString());
			foreach (Mapping s in sources)
			{
				action.Parameters.Add(s);
			}
			foreach (Mapping r in results)
			{
				action.Results.Add(r);
			}
			return action;
		}
		/// <summary>
		/// General set-properties transfer, where the location and target types may differ. Form
		/// with View gives Location "Form" and a ViewID key, for a rule on a form that changes a
		/// control inside a view.
		/// </summary>
		public static Action SetControlProperties(RuleType locationType, RuleType targetType, Guid targetId, Guid controlId, List<Mapping> mappings)
		{
			string locationTypeStr = Enum.GetName(typeof(RuleType), locationType);
			string targetTypeStr = Enum.GetName(typeof(RuleType), targetType);

			Action action = new Action();
			action.ActionType = ActionType.Transfer;
			action.ExecutionType = ActionExecutionType.Synchronous;
			action.Properties.Add("Location", locationTypeStr);
			action.Properties.Add("DesignTemplate", "SetControlProperties");
			action.Properties.Add(targetTypeStr + "ID", targetId.ToString());
			action.Properties.Add("ControlID", controlId.ToString());
			foreach (Mapping mapping in mappings)
			{
				action.Parameters.Add(mapping);
			}
			return action;
		}

		/// <summary>
		/// Location and target are the same artifact.
		/// </summary>
		public static Action SetControlProperties(RuleType type, Guid targetId, Guid controlId, List<Mapping> mappings)
		{
			return SetControlProperties(type, type, targetId, controlId, mappings);
		}

		/// <summary>
		/// Toggles isenabled through the set-properties transfer and then removes its
		/// DesignTemplate property. SetControlProperties has just added that property, so
		/// FirstOrDefault finds it.
		/// </summary>
		public static Action EnableDisableControl(RuleType ruleType, Guid controlId, bool isEnabled, Guid targetId)
		{
			Action action = SetControlProperties(ruleType, targetId, controlId, new List<Mapping>()
			{
				CreateValueMapping(MappingTargetType.ControlDefinition, "isenabled", isEnabled.ToString().ToLower())
			});

			action.Properties.Remove(action.Properties.Cast<Property>().FirstOrDefault(p => p.Name == "DesignTemplate"));
			return action;
		}

		/// <summary>
		/// Form rule that changes a control inside a placed view. Mappings with no target instance
		/// are stamped with instanceId, which changes the caller's objects. Mappings that already
		/// have one, as in ChangeCancelToClose, keep it.
		/// </summary>
		public static Action SetControlProperties(Guid targetViewId, Guid controlId, List<Mapping> mappings, Guid instanceId)
		{
			Action action = SetControlProperties(RuleType.Form, RuleType.View, targetViewId, controlId, mappings);
			action.InstanceGuid = instanceId;
			foreach (Mapping mapping in mappings)
			{
				if (mapping.TargetInstanceGuid == Guid.Empty)
				{
					mapping.TargetInstanceGuid = instanceId;
				}
			}
			return action;
		}

		/// <summary>
		/// Instance-bound version of EnableDisableControl, with DesignTemplate removed in the same
		/// way.
		/// </summary>
		public static Action EnableDisableControl(Guid targetViewId, Guid controlId, bool isEnabled, Guid instanceId)
		{
			Action action = SetControlProperties(targetViewId, controlId, new List<Mapping>()
			{
				CreateValueMapping(MappingTargetType.ControlDefinition, "isenabled",isEnabled.ToString().ToLower())
			}, instanceId);
			action.Properties.Remove(action.Properties.Cast<Property>().FirstOrDefault(p => p.Name == "DesignTemplate"));
			return action;
		}

		/// <summary>
		/// Enables or disables a whole artifact. A View target writes to ViewDefinition, and any
		/// other target type writes to Record; the display value is "Enable" or "Disable".
		/// </summary>
		public static Action EnableDisableArtifact(RuleType location, RuleType targetType, Guid targetArtifactId, bool isEnabled)
		{
			Action action = new Action()
			{
				ActionType = ActionType.Transfer,
				ExecutionType = ActionExecutionType.Synchronous,
				Properties =
				{
					{"Location", Enum.GetName(typeof(RuleType), location)},
					{Enum.GetName(typeof(RuleType), targetType) + "ID", targetArtifactId.ToString()}
				}
			};

			Mapping mapping = CreateValueMapping(targetType == RuleType.View ? MappingTargetType.ViewDefinition : MappingTargetType.Record
				, "display", isEnabled ? "Enable" : "Disable");
			// CreateValueMapping always sets SourceID to "Sources", so it is cleared here.
			mapping.SourceID = null;
			action.Parameters.Add(mapping);

			return action;
		}
		/// <summary>
		/// Parameters[0] is the only mapping that EnableDisableArtifact adds, so it receives the
		/// instance too.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "False positive analysis")]
		public static Action EnableDisableArtifact(RuleType location, RuleType targetType, Guid targetArtifactId, bool isEnabled, Guid instanceId)
		{
			Action action = EnableDisableArtifact(location, targetType, targetArtifactId, isEnabled);
			action.InstanceGuid = instanceId;
			action.Parameters[0].TargetInstanceGuid = instanceId;
			return action;
		}
		/// <summary>
		/// Control method call. Location is "Control", and the artifact id is written as ViewID
		/// only for View rules.
		/// </summary>
		public static Action ExecuteControlMethod(RuleType ruleType, string method, Guid controlId, Guid artifactId)
		{
			string ruleTypeStr = Enum.GetName(typeof(RuleType), ruleType);

			Action action = new Action();
			action.ActionType = ActionType.ExecuteControlMethod;
			action.ExecutionType = ActionExecutionType.Synchronous;
			action.Properties.Add("Location", "Control");
			action.Properties.Add("ControlID", controlId.ToString());
			action.Properties.Add("Method", method);
			if (ruleType == RuleType.View)
			{
				action.Properties.Add(ruleTypeStr + "ID", artifactId.ToString());
			}
			return action;
		}
		/// <summary>
		/// Finds an action in the event that carries a property with exactly this name and value,
		/// or returns null. The break leaves only the current handler's loop, so a match in a later
		/// handler replaces one found earlier. The result is the first match in the last handler
		/// that has one.
		/// </summary>
		public static Action GetActionWithSpecificProperty(string propertyName, string propertyValue, Event ev)
		{
			Action result = null;
			foreach (Handler handler in ev.Handlers)
			{
				foreach (Action action in handler.Actions)
				{
					if (action.Properties.Cast<Property>().Any(p => p.Name == propertyName && p.Value == propertyValue))
					{
						result = action;
						break;
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Stops the rest of the rule from running at this point.
		/// </summary>
		public static Action StopRuleExecution(RuleType locationType)
		{
			string locationStr = Enum.GetName(typeof(RuleType), locationType);
			return new Action()
			{
				Properties =
				{
					{"Location",locationStr},
				},
				ActionType = ActionType.StopExecution,
				ExecutionType = ActionExecutionType.Synchronous
			};
		}
		/// <summary>
		/// Confirmation prompt showing the given heading and message.
		/// </summary>
		public static Action GetConfirmation(RuleType locationType, string heading, string message)
		{
			string locationStr = Enum.GetName(typeof(RuleType), locationType);
			return new Action()
			{
				Properties =
				{
					{"Location", locationStr},
					{"Heading",heading},
					{"Message", message},
					{"PromptType", "Confirmation" }
				},
				ActionType = ActionType.Prompt,
				ExecutionType = ActionExecutionType.Synchronous
			};
		}
		/// <summary>
		/// Closes the current subview or subform. CloseTarget repeats the Location value.
		/// </summary>
		public static Action CloseASubviewOrSubform(RuleType type)
		{
			string typeStr = Enum.GetName(typeof(RuleType), type);
			return new Action()
			{
				Properties =
				{
					{"Location", typeStr},
					{"CloseTarget",typeStr}
				},
				ActionType = ActionType.Close,
				ExecutionType = ActionExecutionType.Synchronous
			};
		}
		/// <summary>
		/// Any RuleType other than Form gives "View". ViewID is the empty Guid string.
		/// </summary>
		public static Action CloseTheBrowserWindow(RuleType type)
		{
			string typeStr = ((type == RuleType.Form) ? "Form" : "View");
			return new Action()
			{
				Properties =
				{
					{"Location", typeStr},
					{"ViewID", Guid.Empty.ToString()}
				},
				ActionType = ActionType.Close,
				ExecutionType = ActionExecutionType.Synchronous
			};
		}
		#endregion
		#endregion
		#region Extensions
		/// <summary>
		/// Writes "Yes" or "No" into the IsDeleted SmartObject input.
		/// </summary>
		public static Mapping CreateIsDeletedMapping(bool sourceValue)
		{
			return CreateValueMapping(MappingTargetType.SmartObjectInput, "IsDeleted",
				(sourceValue) ? "Yes" : "No");
		}
		/// <summary>
		/// Mapping from a non-static source. sourceInstanceId defaults to Guid.Empty.
		/// </summary>
		public static Mapping CreateBasicMapping(MappingTargetType targetType, string targetId, MappingSourceType sourceType, string sourceId, Guid sourceInstanceId = default(Guid))
		{
			return new Mapping()
			{
				TargetType = targetType,
				TargetID = targetId,
				SourceType = sourceType,
				SourceID = sourceId,
				SourceInstanceGuid = sourceInstanceId
			};
		}
		/// <summary>
		/// Adds a target instance to the basic mapping.
		/// </summary>
		public static Mapping CreateBasicMapping(MappingTargetType targetType, string targetId, Guid targetInstanceId, MappingSourceType sourceType, string sourceId)
		{
			Mapping m = CreateBasicMapping(targetType, targetId, sourceType, sourceId);
			m.TargetInstanceGuid = targetInstanceId;
			return m;
		}
		/// <summary>
		/// Adds both a target instance and a source instance.
		/// </summary>
		public static Mapping CreateBasicMapping(MappingTargetType targetType, string targetId, Guid targetInstanceId, MappingSourceType sourceType, string sourceId, Guid sourceInstanceId)
		{
			Mapping m = CreateBasicMapping(targetType, targetId, sourceType, sourceId);
			m.TargetInstanceGuid = targetInstanceId;
			m.SourceInstanceGuid = sourceInstanceId;
			return m;
		}
		/// <summary>
		/// Static value mapping whose value is HTML-encoded, so "A&amp;B" is stored as
		/// "A&amp;amp;B". CreateRawValueMapping is the variant for values that are already encoded
		/// or already XML.
		/// </summary>
		public static Mapping CreateValueMapping(MappingTargetType targetType, string targetId, string sourceValue)
		{
			return new Mapping()
			{
				TargetType = targetType,
				TargetID = targetId,
				SourceType = MappingSourceType.Static,
				SourceID = "Sources",
				SourceValue = WebUtility.HtmlEncode(sourceValue)
			};
		}
		public static Mapping CreateValueMapping(MappingTargetType targetType, string targetId, Guid targetInstanceId, string sourceValue)
		{
			Mapping m = CreateValueMapping(targetType, targetId, sourceValue);
			m.TargetInstanceGuid = targetInstanceId;
			return m;
		}
		/// <summary>
		/// Encoded value mapping that also sets a target path and its type.
		/// </summary>
		public static Mapping CreateValuePathMapping(MappingTargetType targetType, string targetId, string targetPathType, string targetPath, string sourceValue)
		{
			Mapping m = CreateValueMapping(targetType, targetId, sourceValue);
			m.TargetPathType = targetPathType;
			m.TargetPath = targetPath;
			return m;
		}
		/// <summary>
		/// Static mapping whose value is stored without encoding.
		/// </summary>
		public static Mapping CreateRawValueMapping(MappingTargetType targetType, string targetId, string sourceValue)
		{
			return new Mapping()
			{
				TargetType = targetType,
				TargetID = targetId,
				SourceType = MappingSourceType.Static,
				SourceID = "Sources",
				SourceValue = sourceValue
			};
		}
		public static Mapping CreateRawValueMapping(MappingTargetType targetType, string targetId, Guid targetInstanceId, string sourceValue)
		{
			Mapping m = CreateRawValueMapping(targetType, targetId, sourceValue);
			m.TargetInstanceGuid = targetInstanceId;
			return m;
		}

		public static SourceMapping CreateBasicSourceMapping(MappingSourceType type, string sourceId, Guid sourceInstanceId = default(Guid))
		{
			return new SourceMapping()
			{
				SourceType = type,
				SourceID = sourceId,
				SourceInstanceGuid = sourceInstanceId
			};
		}
		/// <summary>
		/// Static source mapping whose value is HTML-encoded.
		/// </summary>
		public static SourceMapping CreateValueSourceMapping(string value)
		{
			return new SourceMapping()
			{
				SourceType = MappingSourceType.Static,
				SourceValue = WebUtility.HtmlEncode(value)
			};
		}
		/// <summary>
		/// Static source mapping whose value is stored as given.
		/// </summary>
		public static SourceMapping CreateRawValueSourceMapping(string value)
		{
			return new SourceMapping()
			{
				SourceType = MappingSourceType.Static,
				SourceValue = value
			};
		}
		/// <summary>
		/// Serialises a source mapping collection through its non-public ToXml method, invoked by
		/// reflection with no arguments.
		/// </summary>
		public static string SourceMappingToXml(SourceMappingCollection smc)
		{
			return (string)typeof(SourceMappingCollection).InvokeMember("ToXml",
				BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod,
				Type.DefaultBinder, smc, new object[] { });
		}
		/// <summary>
		/// Wraps one source mapping in a new collection, created over a blank Mapping, before
		/// serialising it.
		/// </summary>
		public static string SourceMappingToXml(SourceMapping sm)
		{
			SourceMappingCollection smc = new SourceMappingCollection(new Mapping());
			smc.Add(sm);
			return SourceMappingToXml(smc);
		}
		/// <summary>
		/// Line-break entity that is already in encoded form. SourceMappingToXml passes it raw,
		/// because HtmlEncode would turn its leading &amp; into &amp;amp;.
		/// </summary>
		public static readonly string lineBreak = "&#10;";
		/// <summary>
		/// Turns one value into one static source mapping, encoded unless the value equals
		/// lineBreak exactly.
		/// </summary>
		public static string SourceMappingToXml(string value)
		{
			if (value == lineBreak)
			{
				return SourceMappingToXml(CreateRawValueSourceMapping(value));
			}
			else
			{
				return SourceMappingToXml(CreateValueSourceMapping(value));
			}
		}
		/// <summary>
		/// Turns each value into one entry, keeping the order. Example: "Hello", lineBreak and
		/// "A&amp;B" give the entries Hello, the unchanged lineBreak text, and A&amp;amp;B. An
		/// empty array gives an empty collection.
		/// </summary>
		public static string SourceMappingToXml(string[] values)
		{
			SourceMappingCollection smc = new SourceMappingCollection(new Mapping());
			foreach (string v in values)
			{
				if (v == lineBreak)
				{
					smc.Add(CreateRawValueSourceMapping(v));
				}
				else
				{
					smc.Add(CreateValueSourceMapping(v));
				}
			}
			return SourceMappingToXml(smc);
		}
		/// <summary>
		/// Serialises a reference to a non-static source, such as the expression used by
		/// NavigateToExpression.
		/// </summary>
		public static string SourceMappingToXml(MappingSourceType type, string sourceId, Guid sourceInstanceId = default(Guid))
		{
			return SourceMappingToXml(new SourceMapping()
			{
				SourceType = type,
				SourceID = sourceId,
				SourceInstanceGuid = sourceInstanceId
			});
		}
		#endregion

		/// <summary>
		/// Removes every "Update " and then every "Read Only ", wherever they occur. Example:
		/// "Update Read Only Orders" gives "Orders".
		/// </summary>
		public static string RemoveArtifactModifiers(string s)
		{
			return s.Replace("Update ", "").Replace("Read Only ", "");
		}
		/// <summary>
		/// Looks only at SmartObject-context sources. The break ends the field loop of a single
		/// source, so when several sources hold the name the last one wins. Guid.Empty is returned
		/// when no source holds it.
		/// </summary>
		public static Guid GetFieldID(SourceCollection sources, string fieldSystemName)
		{
			Guid id = new Guid();
			foreach (Source s in sources)
			{
				if (s.ContextType == ViewSourceContextType.SmartObject)
				{
					foreach (Field f in s.Fields)
					{
						if (f.FieldName == fieldSystemName)
						{
							id = f.Guid;
							break;
						}
					}
				}
			}
			return id;
		}

		/// <summary>
		/// Searches only the first source whose ContextID equals contextId.ToString(). If that
		/// source lacks the field, null is returned without trying later sources. Guid.ToString
		/// produces lowercase hyphenated text, so the stored ContextID must be in that form to
		/// match.
		/// </summary>
		public static Field GetField(string fieldSystemName, Guid contextId, SourceCollection sources)
		{
			foreach (Source s in sources)
			{
				if (s.ContextID == contextId.ToString())
				{
					return s.Fields.Cast<Field>().FirstOrDefault(f => f.FieldName == fieldSystemName);
				}
			}
			return null;
		}

		/// <summary>
		/// Matches on the value of the ControlName property, not on Control.Name.
		/// </summary>
		public static Control GetControl(string name, ControlCollection controls)
		{
			return controls.Cast<Control>().FirstOrDefault(ctrl => ctrl.Properties.Cast<Property>().Any(prop => prop.Name == "ControlName" && prop.Value == name));
		}
		public static Control GetControl(Guid id, ControlCollection controls)
		{
			return controls.Cast<Control>().FirstOrDefault(ctrl => ctrl.Guid == id);
		}

		// we need controlDataType because 'Picker List' and 'Lookup' are kind of the same, so we can be sure
		public static Control GetControl(Guid fieldId, string controlDataType, ControlCollection controls)
		{
			// Controls with no Field are skipped, and the control type must also match exactly.
			return controls.Cast<Control>().FirstOrDefault(control => (control.Field != null && control.Field.Guid == fieldId && control.Type == controlDataType));
		}

		public static Property GetProperty(string name, PropertyCollection properties)
		{
			return properties.Cast<Property>().FirstOrDefault(p => p.Name == name);
		}

		/// <summary>
		/// Considers only top-level events, with no instance and no subform. The first event whose
		/// RuleFriendlyName matches is returned.
		/// </summary>
		public static Event GetEventByRuleName(string ruleFriendlyName, EventCollection events)
		{
			return events.Cast<Event>().FirstOrDefault(e =>
				e.InstanceGuid == Guid.Empty &&
				e.SubFormGuid == Guid.Empty &&
				e.Properties.Cast<Property>().Any(p => p.Name == "RuleFriendlyName" && p.Value == ruleFriendlyName));
		}
		/// <summary>
		/// Same lookup, but only among events bound to the given placed instance.
		/// </summary>
		public static Event GetEventByRuleName(string ruleFriendlyName, EventCollection events, Guid instanceId)
		{
			return events.Cast<Event>().FirstOrDefault(e =>
				e.InstanceGuid == instanceId &&
				e.SubFormGuid == Guid.Empty &&
				e.Properties.Cast<Property>().Any(p => p.Name == "RuleFriendlyName" && p.Value == ruleFriendlyName));
		}
		/// <summary>
		/// Sets a property and adds it when it is missing, while keeping two positions: Order sits
		/// at index 0 and an existing Method is moved to the end. Example: [Location, Method,
		/// ViewID] with Method overwritten becomes [Location, ViewID, Method], and a new Order goes
		/// to the front. A new Method is appended, so it also ends up last. The property is
		/// returned so callers can set more on it.
		/// </summary>
		public static Property OverwriteProperty(string propertyName, string propertyValue, PropertyCollection properties)
		{
			Property r = GetProperty(propertyName, properties);
			if (r == null)
			{
				r = new Property() { Name = propertyName };
				if (r.Name == "Order")
				{
					properties.Insert(0, r);
				}
				else
				{
					properties.Add(r);
				}
			}
			else
			{
				if (r.Name == "Order" && properties.IndexOf(r) != 0)
				{
					properties.Remove(r);
					properties.Insert(0, r);
				}
				else
				{
					if (r.Name == "Method" && properties.IndexOf(r) != (properties.Count - 1))
					{
						properties.Remove(r);
						properties.Add(r);
					}
				}
			}
			r.Value = propertyValue;
			return r;
		}
		/// <summary>
		/// Also sets DisplayValue on the property.
		/// </summary>
		public static Property OverwriteProperty(string propertyName, string propertyValue, string propertyDisplayValue, PropertyCollection properties)
		{
			Property r = OverwriteProperty(propertyName, propertyValue, properties);
			r.DisplayValue = propertyDisplayValue;
			return r;
		}

		/// <summary>
		/// Writes a list control's filter as FilterProps XML with one Item per value, plus a
		/// display text that joins the values. Example: allSelected false with items A and B gives
		/// &lt;FilterProps AllSelected="false"&gt;&lt;Item Id="A" Icon="text" Text="A"/&gt;&lt;Item
		/// Id="B" Icon="text" Text="B"/&gt;&lt;/FilterProps&gt;. The display text is "A; B; ",
		/// trailing separator included.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1809:AvoidExcessiveLocals", Justification = "Temporary")]
		public static void SetListControlFilterProperty(PropertyCollection properties, bool allSelected, string[] items)
		{
			string propValue = $"<FilterProps AllSelected=\"{allSelected.ToString().ToLower()}\">";
			string display = "";
			foreach (string si in items)
			{
				propValue += $"<Item Id=\"{si}\" Icon=\"text\" Text=\"{si}\"/>";
				display += si + "; ";
			}
			propValue += "</FilterProps>";
			OverwriteProperty("FilterProperty", propValue, properties);
			// Get can be used here because OverwriteProperty has just made sure the property
			// exists.
			properties.Get("FilterProperty").DisplayValue = display;
		}
		/// <summary>
		/// Selects controls that can be validated. Only the listed input and display types qualify,
		/// minus any whose IsVisible is "false" or IsReadOnly is "true". The comparison is on exact
		/// strings, so "False" would not exclude a control. A control missing either property
		/// counts as visible and editable.
		/// </summary>
		public static List<Control> GetValidationControls(ControlCollection controls)
		{
			List<Control> retList = new List<Control>();
			foreach (Control c in controls)
			{
				IEnumerable<Property> eenum = c.Properties.Cast<Property>();
				switch (c.Type)
				{
					case "Auto-Complete":
					case "Calendar":
					case "Check Box":
					case "Check Box List":
					case "Choice":
					case "Data Label":
					case "Drop-Down List":
					case "Hyperlink":
					case "Image Annotation":
					case "List Box":
					case "List Display":
					case "Lookup":
					case "Multi-Select":
					case "Picker":
					case "Radio Button":
					case "Radio Button Group":
					case "Radio Button List":
					case "Rating":
					case "Rich Text":
					case "SharePoint Hyperlink":
					case "Slider":
					case "Text Area":
					case "Text Box":
					case "Tree":
					case "File Attachment":
					case "Image Attachment":
					case "Activity Instances Chart":
					case "Activity Instances Grid":
					case "Report Header":
					case "User Performance Chart":
					case "User Performance Grid":
					case "Workflow Data Grid":
					case "Workflow Duration Chart":
					case "Workflow Instances Chart":
					case "Workflow Instances Grid":
					case "Workflow References Grid":
						{
							if (!eenum.Any(p => p.Name == "IsVisible" && p.Value == "false")
								&& !eenum.Any(p => p.Name == "IsReadOnly" && p.Value == "true"))
							{
								retList.Add(c);
							}
							break;
						}
				}
			}
			return retList;
		}
		/// <summary>
		/// Keeps every control type except the layout containers (table, view, form, panel, cell
		/// and the like). It applies the same IsVisible and IsReadOnly tests as
		/// GetValidationControls.
		/// </summary>
		public static List<Control> GetVisibleControls(ControlCollection controls)
		{
			List<Control> retList = new List<Control>();
			foreach (Control c in controls)
			{
				IEnumerable<Property> eenum = c.Properties.Cast<Property>();
				switch (c.Type)
				{
					case "Table":
					case "ToolbarTable":
					case "View":
					case "Form":
					case "Panel":
					case "Cell":
					case "Row":
					case "Column":
					case "Section":
					case "Area":
					case "AreaItem":
						break;
					default:
						{
							if (!eenum.Any(p => p.Name == "IsVisible" && p.Value == "false")
								&& !eenum.Any(p => p.Name == "IsReadOnly" && p.Value == "true"))
							{
								retList.Add(c);
							}
							break;
						}
				}
			}
			return retList;
		}
		#region Conditions
		/// <summary>
		/// Not-blank test on a form or view parameter. The condition name is built from the target
		/// type, so a View target gives SimpleNotBlankViewParameterCondition and reads a
		/// ViewParameter. A Form target reads a form Parameter.
		/// </summary>
		public static Condition IfParameterSpecified(RuleType locationType, RuleType targetType, string parameterName)
		{
			string targetTypeStr = Enum.GetName(typeof(RuleType), targetType);
			string conditionType = "SimpleNotBlank" + targetTypeStr + "ParameterCondition";

			IsNotBlank fc = new IsNotBlank(
				new PropertyExpression((targetType == RuleType.Form) ? PropertyExpressionSourceType.Parameter : PropertyExpressionSourceType.ViewParameter, parameterName, ExpressionType.String));

			return IfSomethingX(locationType, conditionType, fc);
		}
		/// <summary>
		/// Instance overloads tag both the condition and its operand. The cast chain depends on
		/// IfSomethingX having put the operator expression at Expressions[0], with the property
		/// expression as operand 0.
		/// </summary>
		public static Condition IfParameterSpecified(RuleType locationType, RuleType targetType, string parameterName, Guid instanceId)
		{
			Condition c = IfParameterSpecified(locationType, targetType, parameterName);
			c.InstanceGuid = instanceId;
			((PropertyExpression)((OperatorExpression)c.Expressions[0]).Operands[0]).SourceInstanceGuid = instanceId;
			return c;
		}
		public static Condition IfParameterSpecified(RuleType type, string parameterName)
		{
			return IfParameterSpecified(type, type, parameterName);
		}
		/// <summary>
		/// Blank test; for example, a Form target gives SimpleBlankFormParameterCondition.
		/// </summary>
		public static Condition IfParameterNotSpecified(RuleType locationType, RuleType targetType, string parameterName)
		{
			string targetTypeStr = Enum.GetName(typeof(RuleType), targetType);
			string conditionType = "SimpleBlank" + targetTypeStr + "ParameterCondition";

			IsBlank fc = new IsBlank(
				new PropertyExpression((targetType == RuleType.Form) ? PropertyExpressionSourceType.Parameter : PropertyExpressionSourceType.ViewParameter, parameterName, ExpressionType.String));

			return IfSomethingX(locationType, conditionType, fc);
		}
		public static Condition IfParameterNotSpecified(RuleType locationType, RuleType targetType, string parameterName, Guid instanceId)
		{
			Condition c = IfParameterNotSpecified(locationType, targetType, parameterName);
			c.InstanceGuid = instanceId;
			((PropertyExpression)((OperatorExpression)c.Expressions[0]).Operands[0]).SourceInstanceGuid = instanceId;
			return c;
		}
		public static Condition IfParameterNotSpecified(RuleType type, string parameterName)
		{
			return IfParameterNotSpecified(type, type, parameterName);
		}
		/// <summary>
		/// Equality test against a fixed value, named like SimpleEqualViewParameterCondition for a
		/// View target.
		/// </summary>
		public static Condition IfParameterHasSpecificValue(RuleType locationType, RuleType targetType, string parameterName, string value)
		{
			string targetTypeStr = Enum.GetName(typeof(RuleType), targetType);
			string conditionType = "SimpleEqual" + targetTypeStr + "ParameterCondition";

			Equals eq = new Equals(
				new PropertyExpression((targetType == RuleType.Form) ? PropertyExpressionSourceType.Parameter : PropertyExpressionSourceType.ViewParameter, parameterName, ExpressionType.String), new ValueExpression(value)
			);

			return IfSomethingX(locationType, conditionType, eq);
		}
		public static Condition IfParameterHasSpecificValue(RuleType locationType, RuleType targetType, string parameterName, string value, Guid instanceId)
		{
			Condition c = IfParameterHasSpecificValue(locationType, targetType, parameterName, value);
			c.InstanceGuid = instanceId;
			((PropertyExpression)((OperatorExpression)c.Expressions[0]).Operands[0]).SourceInstanceGuid = instanceId;
			return c;
		}
		public static Condition IfParameterHasSpecificValue(RuleType type, string parameterName, string value)
		{
			return IfParameterHasSpecificValue(type, type, parameterName, value);
		}
		/// <summary>
		/// Inequality test against a fixed value, named like SimpleNotEqualFormParameterCondition
		/// for a Form target.
		/// </summary>
		public static Condition IfParameterNotSpecificValue(RuleType locationType, RuleType targetType, string parameterName, string value)
		{
			string targetTypeStr = Enum.GetName(typeof(RuleType), targetType);
			string conditionType = "SimpleNotEqual" + targetTypeStr + "ParameterCondition";

			NotEquals ne = new NotEquals(
				new PropertyExpression((targetType == RuleType.Form) ? PropertyExpressionSourceType.Parameter : PropertyExpressionSourceType.ViewParameter, parameterName, ExpressionType.String), new ValueExpression(value)
			);

			return IfSomethingX(locationType, conditionType, ne);
		}
		public static Condition IfParameterNotSpecificValue(RuleType locationType, RuleType targetType, string parameterName, string value, Guid instanceId)
		{
			Condition c = IfParameterNotSpecificValue(locationType, targetType, parameterName, value);
			c.InstanceGuid = instanceId;
			((PropertyExpression)((OperatorExpression)c.Expressions[0]).Operands[0]).SourceInstanceGuid = instanceId;
			return c;
		}
		public static Condition IfParameterNotSpecificValue(RuleType type, string parameterName, string value)
		{
			return IfParameterNotSpecificValue(type, type, parameterName, value);
		}
		/// <summary>
		/// Empty advanced condition; expressions are added by the caller or by the overload below.
		/// </summary>
		public static Condition IfAdvancedCondition(RuleType type)
		{
			return new Condition()
			{
				Properties =
				{
					{"Location",Enum.GetName(typeof(RuleType), type)},
					{"Name","AdvancedCondition"}
				}
			};
		}
		public static Condition IfAdvancedCondition(RuleType type, LogicalExpression expression)
		{
			Condition advanced = IfAdvancedCondition(type);
			advanced.Expressions.Add(expression);
			return advanced;
		}
		/// <summary>
		/// Common tail of the simple conditions. Location comes from locationType, Name from
		/// conditionType, and exactly one expression is added.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "False positive analysis")]
		private static Condition IfSomethingX(RuleType locationType, string conditionType, LogicalExpression expression)
		{
			string locationTypeStr = Enum.GetName(typeof(RuleType), locationType);
			Condition condition = new Condition()
			{
				Properties =
				{
					{"Location",locationTypeStr},
					{"Name",conditionType}
				}
			};
			condition.Expressions.Add(expression);
			return condition;
		}
		/// <summary>
		/// Control conditions include the target name in the condition type only for forms. Form
		/// gives SimpleNotBlankFormControlCondition, and View gives SimpleNotBlankControlCondition.
		/// </summary>
		public static Condition IfControlSpecified(RuleType locationType, RuleType targetType, Guid controlId)
		{
			string targetTypeStr = Enum.GetName(typeof(RuleType), targetType);
			string conditionType = "SimpleNotBlank" + ((targetType == RuleType.Form) ? targetTypeStr : "")
				+ "ControlCondition";

			IsNotBlank fc = new IsNotBlank(
				new PropertyExpression(PropertyExpressionSourceType.Control, controlId.ToString(), ExpressionType.String));

			return IfSomethingX(locationType, conditionType, fc);
		}
		public static Condition IfControlSpecified(RuleType locationType, RuleType targetType, Guid controlId, Guid instanceId)
		{
			Condition c = IfControlSpecified(locationType, targetType, controlId);
			c.InstanceGuid = instanceId;
			((PropertyExpression)((OperatorExpression)c.Expressions[0]).Operands[0]).SourceInstanceGuid = instanceId;
			return c;
		}
		public static Condition IfControlSpecified(RuleType type, Guid controlId)
		{
			return IfControlSpecified(type, type, controlId);
		}
		public static Condition IfControlNotSpecified(RuleType locationType, RuleType targetType, Guid controlId)
		{
			string targetTypeStr = Enum.GetName(typeof(RuleType), targetType);
			string conditionType = "SimpleBlank" + ((targetType == RuleType.Form) ? targetTypeStr : "")
				+ "ControlCondition";

			IsBlank fc = new IsBlank(
				new PropertyExpression(PropertyExpressionSourceType.Control, controlId.ToString(), ExpressionType.String));

			return IfSomethingX(locationType, conditionType, fc);
		}
		public static Condition IfControlNotSpecified(RuleType locationType, RuleType targetType, Guid controlId, Guid instanceId)
		{
			Condition c = IfControlNotSpecified(locationType, targetType, controlId);
			c.InstanceGuid = instanceId;
			((PropertyExpression)((OperatorExpression)c.Expressions[0]).Operands[0]).SourceInstanceGuid = instanceId;
			return c;
		}
		public static Condition IfControlNotSpecified(RuleType type, Guid controlId)
		{
			return IfControlNotSpecified(type, type, controlId);
		}
		/// <summary>
		/// Form rule that tests a control inside a placed view.
		/// </summary>
		public static Condition IfControlNotSpecified(Guid controlId, Guid instanceId)
		{
			return IfControlNotSpecified(RuleType.Form, RuleType.View, controlId, instanceId);
		}
		public static Condition IfControlHasSpecificValue(RuleType locationType, RuleType targetType, Guid controlId, string value)
		{
			string targetTypeStr = Enum.GetName(typeof(RuleType), targetType);
			string conditionType = "SimpleEqual" + ((targetType == RuleType.Form) ? targetTypeStr : "")
				+ "ControlCondition";

			Equals eq = new Equals(
				new PropertyExpression(PropertyExpressionSourceType.Control, controlId.ToString(), ExpressionType.String), new ValueExpression(value)
			);

			return IfSomethingX(locationType, conditionType, eq);
		}
		public static Condition IfControlHasSpecificValue(RuleType locationType, RuleType targetType, Guid controlId, string value, Guid instanceId)
		{
			Condition c = IfControlHasSpecificValue(locationType, targetType, controlId, value);
			c.InstanceGuid = instanceId;
			((PropertyExpression)((OperatorExpression)c.Expressions[0]).Operands[0]).SourceInstanceGuid = instanceId;
			return c;
		}
		public static Condition IfControlHasSpecificValue(RuleType type, Guid controlId, string value)
		{
			return IfControlHasSpecificValue(type, type, controlId, value);
		}
		public static Condition IfControlNotSpecificValue(RuleType locationType, RuleType targetType, Guid controlId, string value)
		{
			string targetTypeStr = Enum.GetName(typeof(RuleType), targetType);
			string conditionType = "SimpleNotEqual" + ((targetType == RuleType.Form) ? targetTypeStr : "")
				+ "ControlCondition";

			NotEquals ne = new NotEquals(
				new PropertyExpression(PropertyExpressionSourceType.Control, controlId.ToString(), ExpressionType.String), new ValueExpression(value)
			);

			return IfSomethingX(locationType, conditionType, ne);
		}
		public static Condition IfControlNotSpecificValue(RuleType locationType, RuleType targetType, Guid controlId, string value, Guid instanceId)
		{
			Condition c = IfControlNotSpecificValue(locationType, targetType, controlId, value);
			c.InstanceGuid = instanceId;
			((PropertyExpression)((OperatorExpression)c.Expressions[0]).Operands[0]).SourceInstanceGuid = instanceId;
			return c;
		}
		#endregion
		/// <summary>
		/// String value expression with its non-public source flag set through
		/// ReflectValueExpression.
		/// </summary>
		public static ValueExpression StringValueExpression(string value)
		{
			return ReflectValueExpression(new ValueExpression(value));
		}


		#region Reflection
		/// <summary>
		/// Sets the non-public HasSourceValue flag on every call, and sets HasItems only when Items
		/// is not empty. Both are set by reflection, and the same object is returned.
		/// </summary>
		public static ValueExpression ReflectValueExpression(ValueExpression exp)
		{
			typeof(ValueExpression).GetProperty("HasSourceValue", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(exp, true, null);
			if (exp.Items.Count > 0)
			{
				typeof(ValueExpression).GetProperty("HasItems", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(exp, true, null);
			}
			return exp;
		}
		/// <summary>
		/// "true" or "false" text, typed as Boolean.
		/// </summary>
		public static ValueExpression BooleanValueExpression(bool isTrue)
		{
			ValueExpression vae = StringValueExpression(isTrue.ToString().ToLower());
			vae.ExpressionType = ExpressionType.Boolean;
			return vae;
		}
		/// <summary>
		/// Sets the source instance on the given expression and returns that same object.
		/// </summary>
		public static PropertyExpression FormViewPropertyExpression(PropertyExpression expression, Guid sourceInstanceGuid)
		{
			expression.SourceInstanceGuid = sourceInstanceGuid;
			return expression;
		}
		#endregion
		#region Unique
		// to prevent duplicate events - we only want one 'if' in any given event
		public static Handler GetOrAddLastConditionlessHandler(RuleType ruleType, Event ev)
		{
			// Reuses the last handler only when it has no conditions and is an If handler. It is
			// recognised by HandlerType or by the IfLogicalHandler name that NewIfHandler sets.
			// Otherwise a new If handler is appended and returned.
			if (ev.Handlers.Count > 0 && ev.Handlers[(ev.Handlers.Count - 1)].Conditions.Count == 0)
			{
				if (ev.Handlers[ev.Handlers.Count - 1].HandlerType == HandlerType.If || ev.Handlers[ev.Handlers.Count - 1].Properties.Cast<Property>().Any(prop => prop.Name == "HandlerName" && prop.Value == "IfLogicalHandler"))
				{
					return ev.Handlers[ev.Handlers.Count - 1];
				}
			}
			Handler nh = NewIfHandler(ruleType);
			ev.Handlers.Add(nh);
			return nh;
		}
		/// <summary>
		/// Applies the same test to the first handler. A new handler is inserted at index 0, ahead
		/// of the others.
		/// </summary>
		internal static Handler GetOrAddFirstConditionlessHandler(RuleType ruleType, Event ev)
		{
			if (ev.Handlers.Count > 0 && ev.Handlers[0].Conditions.Count == 0)
			{
				if (ev.Handlers[0].HandlerType == HandlerType.If 
					|| ev.Handlers[0].Properties.Cast<Property>().Any(prop => prop.Name == "HandlerName" && prop.Value == "IfLogicalHandler"))
				{
					return ev.Handlers[0];
				}
			}
			Handler nh = NewIfHandler(ruleType);
			ev.Handlers.Insert(0, nh);
			return nh;
		}
		#endregion
		#region Styling

		/// <summary>
		/// For an empty collection, adds a new Style and returns it, using the index that Add
		/// returns. Otherwise returns the first default style, falling back to the first style.
		/// </summary>
		public static Style GetDefaultStyle(StyleCollection styles)
		{
			if (styles.Count <= 0)
			{
				return styles[styles.Add(new Style())];
			}
			return styles.Cast<Style>().FirstOrDefault(s => s.IsDefault) ?? styles[0];
		}
		#endregion

		/// <summary>
		/// Extension that returns an enum value's Description attribute text, or else its name. A
		/// struct that is not an enum throws ArgumentException. A value with no single member, such
		/// as a combination of flags, finds no member and falls back to Enum.GetName, which returns
		/// null for such a value.
		/// </summary>
		public static string GetDescription<T>(this T enumerationValue) where T : struct
		{
			var type = enumerationValue.GetType();
			if (!type.IsEnum) throw new ArgumentException("EnumerationValue must be of Enum type",
				nameof(enumerationValue));
			var memberInfo = type.GetMember(enumerationValue.ToString());
			if (memberInfo.Length > 0)
			{
				var attrs = memberInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
				if (attrs.Length > 0) return ((DescriptionAttribute)attrs[0]).Description;
			}
			return Enum.GetName(typeof(T), enumerationValue);
		}

		/// <summary>
		/// Finds the grid cell holding a control by walking the canvas. The path goes from its
		/// SectionLayout to the Body section, then to the first item of that section's FlowLayout,
		/// whose layout must be a GridLayout. Every row and cell is then searched, with each cell's
		/// layout cast to FlowLayout. Null is returned when there is no body, no grid or no match.
		/// The direct casts throw InvalidCastException when a layout has another type.
		/// </summary>
		public static GridCell GetParentCell(Guid controlId, Canvas canvas)
		{
			SectionLayout sectionLayout = (SectionLayout)canvas.Layout;
			Section bodySection = sectionLayout?.Sections.Cast<Section>().FirstOrDefault(sec => sec.SectionType == SectionType.Body);
			if (bodySection != null)
			{
				FlowLayout flowLayout = bodySection.Layout as FlowLayout;
				GridLayout gridLayout = (GridLayout)flowLayout?.Items.FirstOrDefault()?.Layout;
				if (gridLayout != null)
				{
					foreach (GridRow row in gridLayout.Rows)
					{
						foreach (GridCell cell in row.Cells)
						{
							foreach (FlowItem item in ((FlowLayout)cell.Layout).Items)
							{
								if (item.Control.Guid == controlId)
								{
									return cell;
								}
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Message sizes for ShowMessageRaw, sent as their lower-case names.
		/// </summary>
		public enum MessageBoxSize
		{
			Small = 0,
			Medium = 1,
			Large = 2,
		}

		/// <summary>
		/// Message types for ShowMessageRaw, sent as lower-case names; Warning becomes "warning".
		/// </summary>
		public enum MessageBoxType
		{
			Default = 0,
			Confirmation = 1,
			Error = 2,
			Info = 3,
			Warning = 4,
			None = 5,
		}
	}
}
