/*
 * Upgrades form and view definitions from an older designer format in place. The static helpers
 * walk each State's Events, Handlers, Conditions and Actions, rewriting names, expressions, filter
 * XML, mappings and control properties. The instance helpers also use _infoProvider,
 * GetInstanceGuid, GetSubForm, GetForm and GetView to refresh SmartObject source names, fill in
 * missing event instance GUIDs and collect the subforms and subviews that actions open. Every
 * helper changes the objects passed in; only GetAllSubContainers returns a value.
 * UpdateWorkflowEvents and UpdateConditionExpressionsForWorkflowActivityDisplayName both rewrite
 * the same condition type, so the order in which they are called matters.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using System.Configuration;
using System.Collections.Generic;
using SourceCode.Forms.Management;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Framework;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.ComponentModel;
using Property = SourceCode.Forms.Authoring.Property;


namespace SourceCode.Forms.Design.Upgrading
{
	internal partial class UpgradeUtility : IDisposable
	{
		#region Private Static Methods - (Views)

		/// <summary>
		/// Rewrites workflow events: WorkflowSubmit becomes a user event and its ActionProcess data
		/// actions gain an ActionName mapping. In system Init events, the not-blank form parameter
		/// checks and LoadProcess actions are removed, and any handlers and events left empty are
		/// dropped. IsCurrentActivityContextCondition filters are pointed at the workflow activity
		/// name and given a SerialNumber mapping.
		/// </summary>
		private static void UpdateWorkflowEvents(StateCollection states)
		{
			// Both lookups stay null until the first IsCurrentActivityContextCondition is met, so
			// the configuration is read only if one is present.
			Dictionary<string, string> activityFormParams = null;
			HashSet<string> serialNoFormParams = null;

			// Each element child of the wfProcessActivityID section names a form parameter.
			// Without useSerialNo it is keyed by its id attribute, so <P1 id="A" .../> gives
			// activityFormParams["A"] = "P1"; a repeated id keeps the last element. With
			// useSerialNo it goes into serialNoFormParams instead.
			System.Action ReadActivityFormParamsFromConfiguration = () =>
			{
				// Both collections are created before the section is read, so later lookups work
				// against empty collections when the section or its XML is absent.
				if (activityFormParams == null)
				{
					activityFormParams = new Dictionary<string, string>(StringComparer.Ordinal);
					serialNoFormParams = new HashSet<string>(StringComparer.Ordinal);

					ConfigurationSection section = ConfigurationManager.GetSection("wfProcessActivityID") as ConfigurationSection;
					if (section != null)
					{
						XmlNode sectionNode = section.SectionInformation.GetRawXml() == null ? null : XmlUtility.FromXml(section.SectionInformation.GetRawXml()).DocumentElement;
						if (sectionNode != null)
						{
							foreach (XmlNode childNode in sectionNode.ChildNodes)
							{
								// Comments, whitespace and other non-element nodes carry no
								// parameter definition.
								if (childNode.NodeType != XmlNodeType.Element)
								{
									continue;
								}
								string formParamName = childNode.Name;
								// The id, wfProcessDefinition and wfActivityDefinitionName
								// attributes are dereferenced directly, so each element is
								// expected to carry all three.
								string activityIdMatchingValue = childNode.Attributes["id"].Value;
								string wfProcessDefinition = childNode.Attributes["wfProcessDefinition"].Value;
								string wfActivityDefinitionName = childNode.Attributes["wfActivityDefinitionName"].Value;
								// A missing useSerialNo means false; Convert.ToBoolean accepts
								// "true" or "false" in any case and throws FormatException for
								// other text.
								bool useSerialNo = childNode.Attributes["useSerialNo"] != null && Convert.ToBoolean(childNode.Attributes["useSerialNo"].Value);
								if (!useSerialNo)
								{
									activityFormParams[activityIdMatchingValue] = formParamName;
								}
								else
								{
									serialNoFormParams.Add(formParamName);
								}
							}
						}
					}
				}
			};

			foreach (State state in states)
			{
				// Events, handlers, conditions and actions are all walked from the end, so
				// RemoveAt at the current index does not shift items still to be visited.
				for (int i = state.Events.Count - 1; i >= 0; i--)
				{
					Event @event = state.Events[i];
					if (string.Equals(
							@event.Name,
							"WorkflowSubmit",
							StringComparison.OrdinalIgnoreCase))
					{
						// Making WorkflowSubmit a user event also keeps it out of the Init pruning
						// below, which applies only to system events.
						@event.EventType = EventType.User;
					}

					// Only a system event named Init has its conditions, actions, handlers and the
					// event itself pruned.
					bool updateInitializationLogic =
						@event.EventType == EventType.System &&
						@event.Name.Equals("Init", StringComparison.OrdinalIgnoreCase);

					for (int j = @event.Handlers.Count - 1; j >= 0; j--)
					{
						Handler handler = @event.Handlers[j];

						for (int k = handler.Conditions.Count - 1; k >= 0; k--)
						{
							Condition condition = handler.Conditions[k];

							string conditionName = condition.Properties.GetString("Name");

							if (updateInitializationLogic &&
								string.Equals(@event.Name, "Init", StringComparison.OrdinalIgnoreCase) &&
								string.Equals(conditionName, "SimpleNotBlankFormParameterCondition", StringComparison.OrdinalIgnoreCase))
							{
								// this check (not blank form param) no longer exists in modern runtime form
								handler.Conditions.RemoveAt(k);
								continue;
							}

							// Handled the same way in every event, not only Init.
							if (string.Equals(conditionName, "IsCurrentActivityContextCondition", StringComparison.OrdinalIgnoreCase))
							{
								// rewrite the filter to point to CurrentWorkflowActivityName, rather than sqiFormParamID, and updte the serialNumber mapping
								ReadActivityFormParamsFromConfiguration();

								string serialNumberSourceMappingFieldName = null;

								// Only a single Equals expression is rewritten. Its left side, if
								// read from a form parameter, is switched to the workflow's
								// CurrentWorkflowActivityName. Its right value is an activity id
								// that is looked up in the configuration.
								if (condition.Expressions.Count == 1)
								{
									var exp = condition.Expressions[0] as Equals;
									var propExp = exp?.Left as PropertyExpression;
									if (propExp != null && propExp.SourceType == PropertyExpressionSourceType.SqiFormParameter)
									{
										propExp.SourceID = "CurrentWorkflowActivityName";
										propExp.SourceType = PropertyExpressionSourceType.Workflow;
									}
									var formParamToMapExp = exp?.Right as ValueExpression;

									string formParamToMap = formParamToMapExp?.Value?.ToString();
									if (!string.IsNullOrEmpty(formParamToMap))
									{
										// For example, a right value "A" with the entry above
										// gives "P1". An unknown id falls back to the one
										// serial-number parameter, but only when exactly one
										// exists; otherwise no mapping is added.
										if (!activityFormParams.TryGetValue(formParamToMap, out serialNumberSourceMappingFieldName) && serialNoFormParams.Count == 1)
										{
											// specified form param isnt in the configuration, fallback on whatever exists in the configuration if only one
											serialNumberSourceMappingFieldName = serialNoFormParams.First();
										}
									}
								}

								// An existing SerialNumber property is never overwritten, so
								// running this again leaves an upgraded condition as it is.
								if (!string.IsNullOrEmpty(serialNumberSourceMappingFieldName) && !condition.Properties.Contains("SerialNumber"))
								{
									SourceMapping serialNumberSourceMapping = new SourceMapping
									{
										SourceID = serialNumberSourceMappingFieldName,
										SourceType = MappingSourceType.SqiFormParam
									};

									// The property holds the XML of a one-item mapping collection
									// that reads the serial number from the chosen form parameter.
									condition.Properties.Set("SerialNumber", new SourceMappingCollection {	serialNumberSourceMapping }.ToXml());
								}

								continue;
							}
						}

						for (int k = handler.Actions.Count - 1; k >= 0; k--)
						{
							SourceCode.Forms.Authoring.Eventing.Action action = handler.Actions[k];
							// Only Data actions carry the Method property examined below.
							if (action.ActionType != ActionType.Data)
							{
								continue;
							}

							string sourceType = action.Properties.GetString("Method");
							if (updateInitializationLogic && string.Equals(@event.Name, "Init", StringComparison.OrdinalIgnoreCase) &&	string.Equals(sourceType, "LoadProcess", StringComparison.OrdinalIgnoreCase))
							{
								// INFO: Remove logic hanlded by modern runtime form
								handler.Actions.RemoveAt(k);
								continue;
							}

							// The ActionName mapping is added without checking for an existing
							// one, so each run on the same action adds another.
							if (string.Equals(@event.Name, "WorkflowSubmit", StringComparison.OrdinalIgnoreCase) && string.Equals(sourceType, "ActionProcess", StringComparison.OrdinalIgnoreCase))
							{
								var actionNameMapping = new Mapping
								{
									SourceID = "CurrentWorkflowActionName",
									SourceType = MappingSourceType.Workflow,
									TargetID = "ActionName",
									TargetType = MappingTargetType.AllEvents
								};

								action.Parameters.Add(actionNameMapping);
							}
						}

						// A handler emptied by the removals above is deleted only in Init.
						if (updateInitializationLogic && handler.Conditions.Count == 0 && handler.Actions.Count == 0)
						{
							@event.Handlers.RemoveAt(j);
						}

						// This runs inside the handler loop, so an Init event that starts with no
						// handlers is kept. Once the last handler is removed, j is 0 and the loop
						// ends after the event is removed.
						if (updateInitializationLogic && @event.Handlers.Count == 0)
						{
							state.Events.RemoveAt(i);
						}
					}
				}
			}
		}
		#endregion

		#region Out-Of-Band Upgrade (Workflow Form)

		/// <summary>
		/// This method removes mappings inserted from old workflow form template server.
		/// These auto generated mappings break the "Out of Box" form configurations (e.g. Go to Approved Folder button doesnt work, opened workflow after remains in inbox)
		/// </summary>
		internal static void RemoveAutoGeneratedMappings(SourceCode.Forms.Authoring.Form form)
		{
			foreach (State state in form.States)
			{
				foreach (SourceCode.Forms.Authoring.Eventing.Event @event in state.Events)
				{
					// Events with no instance GUID that are neither inherited nor referenced are
					// skipped.
					if (@event.InstanceGuid == Guid.Empty && !@event.IsInherited && !@event.IsReference)
					{
						continue;
					}

					foreach (Handler handler in @event.Handlers)
					{
						foreach (SourceCode.Forms.Authoring.Eventing.Action action in handler.Actions)
						{
							if (action.InstanceGuid == Guid.Empty && !action.IsInherited && !action.IsReference )
							{
								continue;
							}

							// An action is examined only if it targets a view with a method on a
							// different instance than its event.
							if (action.ViewGuid == Guid.Empty || string.IsNullOrEmpty(action.Method) || action.InstanceGuid == @event.InstanceGuid)
							{
								// That's not a view action or there are no action-mappings (results) anyway so there is nothing to do
								continue;
							}

							// Walked backwards so RemoveAt leaves unvisited results in place.
							for (int rIndex = action.Results.Count - 1; rIndex >= 0; rIndex--)
							{
								Mapping mapping = action.Results[rIndex];
								// A result is removed only when both checks pass. The source must
								// be this action's own SmartObject instance outside any subform,
								// and the target must be an Action on the event's instance outside
								// any subform.
								if (mapping.SourceType != MappingSourceType.SmartObject || mapping.SourceInstanceGuid == Guid.Empty || mapping.SourceInstanceGuid != action.InstanceGuid || mapping.SourceSubFormGuid != Guid.Empty)
								{
									continue;
								}

								if (mapping.TargetType != MappingTargetType.Action || mapping.TargetInstanceGuid == Guid.Empty || mapping.TargetInstanceGuid != @event.InstanceGuid || mapping.TargetSubFormGuid != Guid.Empty)
								{
									continue;
								}

								action.Results.RemoveAt(rIndex);
							}
						}
					}
				}
			}
		}

		#endregion

		#region Filter Corrections (Views)

		/// <summary>
		/// This hack prevents that running views like GoalSeek with hidden filter cant done, because missing prfix in the XML causes un-resolvable table aliases.
		/// </summary>
		/// <param name="states"></param>
		private static void UpdateInvalidFilterNodeNames(StateCollection states)
		{
			foreach (State state in states)
			{
				foreach (Event @event in state.Events)
				{
					foreach (Handler handler in @event.Handlers)
					{
						foreach (SourceCode.Forms.Authoring.Eventing.Action action in handler.Actions)
						{
							foreach (Property property in action.Properties)
							{
								if (String.Equals(property.Name, "filter", StringComparison.OrdinalIgnoreCase))
								{
									// This is plain text replacement, so any " InstanceID" in the
									// filter string is renamed, not only attribute names. The
									// required leading space means an existing " SourceInstanceID"
									// does not match, so repeating the call changes nothing more.
									property.Value = property.Value.Replace(" InstanceID", " SourceInstanceID");
									property.Value = property.Value.Replace(" SubFormID", " SourceSubFormID");
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// This hack prevents that running views like GoalSeek with hidden filter cant done, because missing source name causes
		/// issues during mapping resolution.
		/// </summary>
		/// <param name="states"></param>
		private static void UpdateFilterItemSourceName(StateCollection states)
		{
			// Moves the text of filter Item elements into a SourceName attribute when none is
			// present.
			foreach (State state in states)
			{
				foreach (Event @event in state.Events)
				{
					foreach (Handler handler in @event.Handlers)
					{
						foreach (SourceCode.Forms.Authoring.Eventing.Action action in handler.Actions)
						{
							foreach (Property property in action.Properties)
							{
								if (!String.Equals(property.Name, "filter", StringComparison.OrdinalIgnoreCase))
								{
									continue;
								}

								// Empty filters are skipped because XElement.Parse would throw on
								// them; text that is not valid XML still throws.
								if (String.IsNullOrEmpty(property.Value))
								{
									continue;
								}

								XElement top = XElement.Parse(property.Value);
								foreach (XElement node in top.Descendants("Item"))
								{
									if (node.Attribute("SourceName") != null)
									{
										continue;
									}

									// Items with no text, or those whose SourceType is Value, hold
									// literal values rather than names and are left untouched.
									if (String.IsNullOrEmpty(node.Value))
									{
										continue;
									}

									XAttribute sourceType = node.Attribute("SourceType");
									if (sourceType != null && String.Equals(sourceType.Value, "Value", StringComparison.OrdinalIgnoreCase))
									{
										continue;
									}

									// For example, <Item SourceType="ViewField">Name</Item>
									// becomes <Item SourceType="ViewField"
									// SourceName="Name"></Item>. With several text nodes, the last
									// one wins.
									foreach (XNode content in node.Nodes())
									{
										if (content.NodeType == XmlNodeType.Text)
										{
											XText text = (XText)content;

											node.SetAttributeValue("SourceName", text.Value);
											text.Value = String.Empty;
										}
									}
								}

								// The filter is written back reformatted by XElement.ToString even
								// when no Item changed.
								property.Value = top.ToString();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Fix function parameters for get view data action
		/// </summary>
		/// <param name="states"></param>
		private static void UpdateForEachHandlerFunctionParamaters(StateCollection states)
		{

			foreach (State state in states)
			{
				foreach (Event @event in state.Events)
				{
					foreach (Handler handler in @event.Handlers)
					{
						// Only ForEach handlers with at least one function parameter are
						// converted.
						if (handler.HandlerType != HandlerType.ForEach)
						{
							continue;
						}

						HandlerFunction func = handler.Function;
						if (func == null || func.Parameters.Count <= 0)
						{
							continue;
						}

						//weird way of checking if the expressions has the correct types
						PropertyExpression xExp = null;
						// Plain value parameters are replaced by typed property expressions.
						// Parameters that are already expressions fail the cast and are kept, so a
						// second run is harmless.
						ValueExpression tempExp = func.Parameters[0] as ValueExpression;
						if (tempExp != null)
						{
							xExp = new PropertyExpression(PropertyExpressionSourceType.View, tempExp.Value.ToString(), ExpressionType.Control);
							func.Parameters[0] = xExp;
						}

						if (func.Parameters.Count > 1 && !String.IsNullOrEmpty(func.Name))
						{
							// The function name is matched case-insensitively. VIEWITEMSCOLLECTION
							// turns parameter 1 into an item buffer reference.
							// CONTROLITEMSCOLLECTION turns parameter 1 into a control reference
							// and parameter 2 into an item buffer reference.
							switch (func.Name.ToUpperInvariant())
							{
								case "VIEWITEMSCOLLECTION":
									tempExp = func.Parameters[1] as ValueExpression;
									if (tempExp == null)
									{
										// This continue moves on to the next handler; parameter 0
										// has already been converted by then.
										continue;
									}

									xExp = new PropertyExpression(PropertyExpressionSourceType.ItemBuffer, tempExp.Value.ToString(), ExpressionType.SmartObject);
									func.Parameters[1] = xExp;
									break;
								case "CONTROLITEMSCOLLECTION":
									ValueExpression hhexp = func.Parameters[1] as ValueExpression;
									if (hhexp != null)
									{
										xExp = new PropertyExpression(PropertyExpressionSourceType.Control, hhexp.Value.ToString(), ExpressionType.Control);
										func.Parameters[1] = xExp;
									}

									if (func.Parameters.Count > 2)
									{
										tempExp = func.Parameters[2] as ValueExpression;
										if (tempExp != null)
										{
											xExp = new PropertyExpression(PropertyExpressionSourceType.ItemBuffer, tempExp.Value.ToString(), ExpressionType.SmartObject);
											func.Parameters[2] = xExp;
										}
									}

									break;
							}
						}
					}
				}
			}
		}

		#endregion

		#region Static Values Cleanup (Data)

		/// <summary>
		/// clean up old redundant data for static drop down controls but not in CF
		/// </summary>
		/// <param name="controls"></param>
		private static void RemoveSmoPropertiesForControlsWithStaticSources(ControlCollection controls)
		{
			foreach (Control control in controls)
			{
				// Only list-style controls are checked, and their type names are compared
				// case-insensitively.
				if (String.Equals(control.Type, "DropDown", StringComparison.OrdinalIgnoreCase) || String.Equals(control.Type, "RadioButtonList", StringComparison.OrdinalIgnoreCase)
					|| String.Equals(control.Type, "MultiSelectCheckBox", StringComparison.OrdinalIgnoreCase) || String.Equals(control.Type, "MultiSelect", StringComparison.OrdinalIgnoreCase)
					|| String.Equals(control.Type, "Choice", StringComparison.OrdinalIgnoreCase)  || String.Equals(control.Type, "ListBox", StringComparison.OrdinalIgnoreCase))
				{
					Property originalProperty = null;
					Property valuePropertyProperty = null;
					bool hasStaticValues = false;

					foreach (Property property in control.Properties)
					{
						if (String.Equals(property.Name, "DataSourceType", StringComparison.OrdinalIgnoreCase))
						{
							// A non-static data source stops the scan with hasStaticValues still
							// false, so nothing is removed even if the two properties were already
							// found.
							if (!String.Equals(property.Value, "Static", StringComparison.OrdinalIgnoreCase))
							{
								break;
							}

							hasStaticValues = true;
							continue;
						}

						if (String.Equals(property.Name, "OriginalProperty", StringComparison.OrdinalIgnoreCase))
						{
							originalProperty = property;
							continue;
						}

						if (String.Equals(property.Name, "ValueProperty", StringComparison.OrdinalIgnoreCase))
						{
							valuePropertyProperty = property;
						}
					}

					// Removal waits until after the loop so the property collection is not changed
					// while it is being enumerated.
					if (hasStaticValues)
					{
						if (originalProperty != null)
						{
							control.Properties.Remove(originalProperty);
						}

						if (valuePropertyProperty != null)
						{
							control.Properties.Remove(valuePropertyProperty);
						}
					}
				}
			}
		}

		#endregion

		#region Workflow

		/// <summary>
		/// Replaces the right-hand value of an IsCurrentActivityContextCondition with an Activity
		/// property expression that uses the value as both ID and source name. After this,
		/// UpdateWorkflowEvents no longer finds a ValueExpression on that side.
		/// </summary>
		private static void UpdateConditionExpressionsForWorkflowActivityDisplayName(StateCollection states)
		{
			foreach (State state in states)
			{
				foreach (Event @event in state.Events)
				{
					foreach (Handler handler in @event.Handlers)
					{
						foreach (Condition condition in handler.Conditions)
						{
							if (condition.Properties.Contains("Name"))  // SimpleIsCurrentActivityCondition
							{
								// This is an ordinal substring match, so longer names that contain
								// the text also qualify. Only the first expression is examined.
								if (condition.Properties["Name"].IndexOf("IsCurrentActivityContextCondition", StringComparison.Ordinal) >= 0)
								{
									if (condition.Expressions.Count > 0)
									{
										Equals eq = condition.Expressions[0] as Equals;
										if (eq != null)
										{
											if (eq.Right is ValueExpression)
											{
												ValueExpression valueExpression = (ValueExpression)eq.Right;
												PropertyExpression newPropertyExpression = new PropertyExpression(PropertyExpressionSourceType.Activity, valueExpression.Value.ToString(), ExpressionType.SmartObject);
												newPropertyExpression.SourceName = valueExpression.Value.ToString();
												eq.Right = newPropertyExpression;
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

		private static void UpdateWorkflowInstancesGridEventNames(StateCollection states)
		{
			foreach (State state in states)
			{
				foreach (Event @event in state.Events)
				{
					{
						// Matching is exact and case-sensitive; other event names are left
						// unchanged.
						switch (@event.Name)
						{
								case "OnDoubleClick":
									@event.Name = "Double-Clicked";
									@event.DisplayName = "Double-Clicked";
									break;
								case "OnViewFlowIconClick":
									@event.Name = "ViewFlow-Clicked";
									@event.DisplayName = "ViewFlow-Clicked";
									break;
						}

					}
				}
			}
		}
		#endregion

		#region Source Details

		/// <summary>
		/// Copies SmartObject names and display names from _infoProvider onto the container's
		/// sources.
		/// </summary>
		private void UpdateSourceDetails(ISourceContainer container)
		{
			// no need to continue if we dont have the infoprovider
			if (_infoProvider == null)
			{
				return;
			}

			foreach (Source source in container.Sources)
			{
				Guid sourceId;
				// Only SmartObject sources whose SourceID parses as a GUID can be looked up.
				if (source.SourceType != ViewSourceType.SmartObject || String.IsNullOrEmpty(source.SourceID) || !GuidHelper.TryParse(source.SourceID, out sourceId))
				{
					continue;
				}

				ComplexType sourceSO = _infoProvider.GetSmartObjectComplexType(sourceId);
				// A SmartObject the provider cannot resolve leaves the source's names unchanged.
				if (sourceSO != null)
				{
					// INFO: Opening SM 2009 forms always reaches the IF and tries to update the sources
					// INFO: Normally the sourceSO should not be null, but there were several ones when adding this code
					source.SourceName = sourceSO.Name;
					source.SourceDisplayName = sourceSO.DisplayName;
				}
			}
		}

		#endregion

		#region Missing InstanceGuid

		/// <summary>
		/// During the upgrade process: Every Event needs an InstanceGuid
		/// </summary>
		/// <param name="states"></param>
		private void FixMissingInstanceGuidForViewControls(StateCollection states)
		{
			foreach(State state in states)
			{
				foreach (SourceCode.Forms.Authoring.Eventing.Event @event in state.Events)
				{
					// Only non-system control events without an instance GUID are filled in.
					if (@event.EventType != EventType.System && @event.InstanceGuid == Guid.Empty && @event.SourceType == EventSourceType.Control)
					{
						if (@event.SubFormGuid == Guid.Empty)
						{
							// On the event's own form, a GUID is assigned only when the form's
							// Controls lookup returns null for the source control.
							if (@event.Form != null && @event.Form.Controls[@event.SourceGuid] == null)
							{
								@event.InstanceGuid = GetInstanceGuid(@event.Form, @event.SourceGuid);
							}
						}
						else
						{
							// For a subform event, the GUID is resolved against the subform found
							// in this state; it is left empty if none is found.
							Form subForm = GetSubForm(state, @event.SubFormGuid);
							if (subForm != null)
							{
								@event.InstanceGuid = GetInstanceGuid(subForm, @event.SourceGuid);
							}
						}
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// This method will return a dictionary containing all subforms & subviews used throughout the mainItem
		/// </summary>
		/// <param name="mainItem"></param>
		/// <param name="filteredSubFormId">If specified, only return the subforms/views matching this id</param>
		/// <returns></returns>
		private Dictionary<Guid, IBaseNamedObject> GetAllSubContainers(IStateContainer mainItem, Guid filteredSubFormId = default)
		{
			// Maps each SubFormGuid used by OpenView or OpenForm actions to the form or view it
			// opens.
			if (mainItem == null)
				throw new ArgumentNullException(nameof(mainItem));

			var subContainers = new Dictionary<Guid, IBaseNamedObject>();

			StateCollection states = null;
			var mainForm = mainItem as Form;
			// A mainItem that is neither a Form nor a View yields an empty dictionary.
			if (mainForm != null)
			{
				states = mainForm.States;
			}
			else
			{
				var mainView = mainItem as View;
				if (mainView != null)
				{
					states = mainView.States;
				}
			}

			if (states != null)
			{
				// grab all actionDestinations so we can find the necessary subforms
				foreach (State state in states)
				{
					if (state.Events == null)
						continue;

					foreach (Event evt in state.Events)
					{
						if (evt.Handlers == null)
							continue;

						foreach (Handler hnd in evt.Handlers)
						{
							if (hnd.Actions == null)
								continue;

							foreach (SourceCode.Forms.Authoring.Eventing.Action action in hnd.Actions)
							{
								if (action.ActionType == ActionType.OpenView || action.ActionType == ActionType.OpenForm)
								{
									// With a filter, only actions for that SubFormGuid are
									// collected.
									if (filteredSubFormId != Guid.Empty && filteredSubFormId != action.SubFormGuid)
										continue;

									// The first action seen for a SubFormGuid decides its entry;
									// later ones are skipped.
									if (action.SubFormGuid == Guid.Empty || subContainers.ContainsKey(action.SubFormGuid))
										continue;

									Guid formGuid = action.FormGuid;
									// FormGuid is checked first, so an action carrying both GUIDs
									// maps to the form. Whatever GetForm or GetView returns is
									// stored as is.
									if (formGuid != Guid.Empty)
									{
										var form = GetForm(formGuid);
										subContainers[action.SubFormGuid] = form;
									}
									else
									{
										Guid viewGuid = action.ViewGuid;
										if (viewGuid != Guid.Empty)
										{
											var view = GetView(viewGuid);
											subContainers[action.SubFormGuid] = view;
										}
									}
								}
							}
						}
					}
				}
			}

			return subContainers;
		}
	}
}
