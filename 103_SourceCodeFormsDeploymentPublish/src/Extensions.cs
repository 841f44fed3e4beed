/*
 * Reads mapping and override XML fragments into Forms authoring objects, and builds or rearranges
 * the events, handlers, conditions and actions of workflow rules. FromXml parses Mapping elements
 * into a dictionary keyed by "TargetID_TargetInstanceGuid". UpdateOutcomesControl, UpdateFolio and
 * Merge each build such a dictionary and then add, update or remove entries in a
 * MappingCollection. ApplyOverrides reads a table of GUIDs and enabled flags and applies it to
 * matching handlers, conditions and actions of an event. The Create methods build preset events,
 * handlers, conditions and actions, and the Move overloads relocate an action among an event's
 * handlers, creating or dropping handlers as needed.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Authoring.Eventing;
using Workflow = SourceCode.Forms.Authoring.Eventing;

namespace SourceCode.Forms.Deployment.Publish
{
	static class Extensions
	{
        /// <summary>
        /// Null or empty input leaves lookup unchanged. Dictionary.Add throws when a key is already
        /// present, whether it came from an earlier call on the same lookup or from two elements
        /// with the same target.
        /// </summary>
        internal static void FromXml(this Dictionary<string, Mapping> lookup, string mappingsXml)
        {
			if (!string.IsNullOrEmpty(mappingsXml))
			{
				using (var stringReader = new StringReader(mappingsXml))
				{
					using (XmlReader reader = new XmlTextReader(stringReader))
					{
						// Positions the reader on the first Mapping element anywhere in the input;
						// if there is none, nothing is added.
						if (reader.ReadToFollowing("Mapping"))
						{
							// The loop moves from one Mapping to the next and stops once the
							// reader sits on an end tag or reaches the end of input.
							while (reader.NodeType != XmlNodeType.EndElement && reader.NodeType != XmlNodeType.None)
							{
								var mapping = new Mapping();

								// Attributes not named below are ignored. A malformed GUID makes
								// the Guid constructor throw. Enum.Parse ignores case but throws
								// on unknown names, so SourceType="formparameter" becomes
								// MappingSourceType.FormParameter.
								if (reader.HasAttributes)
								{
									reader.MoveToFirstAttribute();
									do
									{
										switch (reader.Name)
										{
											case "SourceInstanceID":
												mapping.SourceInstanceGuid = new Guid(reader.Value);
												break;
											case "SourceID":
												mapping.SourceID = reader.Value;
												break;
											case "SourceType":
												mapping.SourceType = (MappingSourceType)Enum.Parse(typeof(MappingSourceType), reader.Value, true);
												break;
											case "SourcePath":
												mapping.SourcePath = reader.Value;
												break;
											case "TargetInstanceID":
												mapping.TargetInstanceGuid = new Guid(reader.Value);
												break;
											case "TargetID":
												mapping.TargetID = reader.Value;
												break;
											case "TargetType":
												mapping.TargetType = (MappingTargetType)Enum.Parse(typeof(MappingTargetType), reader.Value, true);
												break;
											case "TargetPath":
												mapping.TargetPath = reader.Value;
												break;
										}
									}
									while (reader.MoveToNextAttribute());

									reader.MoveToElement();
								}
								
								// Name and empty flag are captured before ReadStartElement,
								// because after that call the reader stands on child content and
								// these properties would describe another node.
								var name = reader.Name;
								bool IsEmptyElement = reader.IsEmptyElement;
								reader.ReadStartElement();

								if (!IsEmptyElement)
								{
									// Reads children until this Mapping's own end tag. Only
									// SourceValue is kept, as raw inner XML with its markup
									// intact; any other child is skipped with its subtree. Both
									// calls move the reader forward, so the loop always advances.
									while (reader.NodeType != XmlNodeType.EndElement || reader.Name != name)
									{
										switch (reader.Name)
										{
											case "SourceValue":
												mapping.SourceValue = reader.ReadInnerXml();
												break;
											default:
												reader.Skip();
												break;
										}
									}
								}

								// Example: TargetID "Folio" with an empty instance GUID gives the
								// key "Folio_00000000-0000-0000-0000-000000000000", which is the
								// key UpdateFolio looks up.
								lookup.Add(string.Format("{0}_{1}", mapping.TargetID, mapping.TargetInstanceGuid), mapping);

								// A self-closing Mapping has no end tag, so ReadEndElement runs
								// only when the reader stops on one; it leaves the reader on the
								// next node for the outer loop.
								if (reader.NodeType == XmlNodeType.EndElement)
								{
									reader.ReadEndElement();
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Sets IsEnabled on each handler of rule, and on each condition and action directly under
		/// those handlers, whose DefinitionGuid appears in overridesXml, and marks it as not
		/// inherited. Handlers nested inside actions are not visited. Null or empty XML changes
		/// nothing.
		/// </summary>
		internal static void ApplyOverrides(this Event rule, string overridesXml, Workflow.Action wfAction)
		{
			if (!string.IsNullOrEmpty(overridesXml))
			{
				var lookup = new Dictionary<Guid, bool>();
				using (var stringReader = new StringReader(overridesXml))
				{
					using (XmlReader reader = new XmlTextReader(stringReader))
					{
						if (reader.ReadToFollowing("Item"))
						{
							// Read advances node by node, so every later node that has attributes
							// is treated as an item, whatever its name.
							do
							{
								if (reader.HasAttributes)
								{
									Guid id = Guid.Empty;
									bool isEnabled = true;
									reader.MoveToFirstAttribute();
									do
									{
										switch (reader.Name)
										{
											case "ID":
												id = new Guid(reader.Value);
												// An empty ID is replaced by the DefinitionGuid of
												// wfAction when one is given.
												if (id == Guid.Empty && wfAction != null)
													id = wfAction.DefinitionGuid;
												break;
											case "IsEnabled":
												// XmlConvert.ToBoolean accepts only lowercase
												// "true"/"false" (or "1"/"0"), so lowering the case
												// lets "True" or "FALSE" parse.
												isEnabled = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
												break;
										}
									}
									while (reader.MoveToNextAttribute());
									if (id != Guid.Empty)
									{
										// Throws if two items resolve to the same ID.
										lookup.Add(id, isEnabled);
									}
									reader.MoveToElement();
								}
							}
							while (reader.Read());
						}
					}
				}

				foreach (Handler handler in rule.Handlers)
				{
					if (lookup.ContainsKey(handler.DefinitionGuid))
					{
						handler.IsEnabled = lookup[handler.DefinitionGuid];
						handler.IsInherited = false;
					}
					foreach (Condition condition in handler.Conditions)
					{
						if (lookup.ContainsKey(condition.DefinitionGuid))
						{
							condition.IsEnabled = lookup[condition.DefinitionGuid];
							condition.IsInherited = false;
						}
					}
					foreach (Workflow.Action action in handler.Actions)
					{
						if (lookup.ContainsKey(action.DefinitionGuid))
						{
							action.IsEnabled = lookup[action.DefinitionGuid];
							action.IsInherited = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Keeps the getworkflowactions mapping in step with outcomesControlXml. If no such mapping
		/// exists, the first parsed mapping is added. If the XML is empty, the existing mapping is
		/// removed. Otherwise only the target fields are copied onto it. The loop keeps the last
		/// match, not the first. First throws when the XML yields no mapping.
		/// </summary>
		internal static void UpdateOutcomesControl(this MappingCollection mappings, string outcomesControlXml)
		{
			Mapping serialNumberMapping = null;

			foreach (Mapping mapping in mappings)
			{
				if ("getworkflowactions".Equals(mapping.SourceID, StringComparison.InvariantCultureIgnoreCase))
				{
					serialNumberMapping = mapping;
				}
			}

			if (serialNumberMapping == null)
			{
				if (!string.IsNullOrEmpty(outcomesControlXml))
				{
					var lookup = new Dictionary<string, Mapping>();
					lookup.FromXml(outcomesControlXml);
					mappings.Add(lookup.Values.First());
				}
			}
			else
			{
				if (string.IsNullOrEmpty(outcomesControlXml))
				{
					mappings.Remove(serialNumberMapping);
				}
				else
				{
					var lookup = new Dictionary<string, Mapping>();
					lookup.FromXml(outcomesControlXml);
					var resultingItem = lookup.Values.First();
					serialNumberMapping.TargetID = resultingItem.TargetID;
					serialNumberMapping.TargetInstanceGuid = resultingItem.TargetInstanceGuid;
					serialNumberMapping.TargetPath = resultingItem.TargetPath;
					serialNumberMapping.TargetType = resultingItem.TargetType;
				}
			}
		}

		/// <summary>
		/// Points the first mapping that targets SerialNumber (ignoring case) at
		/// serialNumberParameter. If there is none, appends a new form-parameter-to-SerialNumber
		/// mapping.
		/// </summary>
		internal static void UpdateSerialNumber(this MappingCollection mappings, string serialNumberParameter)
		{
			Mapping serialNumberMapping = null;

			foreach (Mapping mapping in mappings)
			{
				if ("SerialNumber".Equals(mapping.TargetID, StringComparison.InvariantCultureIgnoreCase))
				{
					serialNumberMapping = mapping;
					break;
				}
			}

			if (serialNumberMapping == null)
			{
				serialNumberMapping = new Mapping();
				serialNumberMapping.SourceID = serialNumberParameter;
				serialNumberMapping.SourceType = MappingSourceType.FormParameter;
				serialNumberMapping.TargetID = "SerialNumber";
				serialNumberMapping.TargetType = MappingTargetType.Parameter;
				mappings.Add(serialNumberMapping);
			}
			else
			{
				serialNumberMapping.SourceID = serialNumberParameter;
			}
		}

		/// <summary>
		/// Adds the current-activity-name to ActionName mapping only when no mapping already
		/// targets ActionName, so repeated calls add it once.
		/// </summary>
		internal static void AddActionName(this MappingCollection mappings)
		{
			Mapping serialNumberMapping = null;

			foreach (Mapping mapping in mappings)
			{
				if ("ActionName".Equals(mapping.TargetID, StringComparison.InvariantCultureIgnoreCase))
				{
					return;
				}
			}

                serialNumberMapping = new Mapping();
                serialNumberMapping.SourceID = "CurrentWorkflowActionName";
                serialNumberMapping.SourceType = MappingSourceType.CurrentWorkflowActivity;
                serialNumberMapping.TargetID = "ActionName";
                serialNumberMapping.TargetType = MappingTargetType.Parameter;
                mappings.Add(serialNumberMapping);
		}

		/// <summary>
		/// Makes mappings match the union of all fragments, keyed by target ID and target instance.
		/// Example: a key found in both is updated in place, so the same object is kept. A key
		/// found only in the XML is appended. A key found only in the collection is removed. A key
		/// repeated across fragments, or within the collection, throws.
		/// </summary>
		internal static void Merge(this MappingCollection mappings, params string[] mappingsXml)
		{
			var lookup = new Dictionary<string, Mapping>();
			foreach (var xml in mappingsXml)
				lookup.FromXml(xml);

			var mappingDictionary = new Dictionary<string, Mapping>();
			foreach (Mapping m in mappings)
			{
				var key = string.Format("{0}_{1}", m.TargetID, m.TargetInstanceGuid);
				mappingDictionary.Add(key, m);
				if (lookup.ContainsKey(key))
				{
					Mapping updatedMapping = lookup[key];
					m.SourceID = updatedMapping.SourceID;
					m.SourceInstanceGuid = updatedMapping.SourceInstanceGuid;
					// A source path of "/" is stored as null instead.
					if (updatedMapping.SourcePath != "/")
					{
						m.SourcePath = updatedMapping.SourcePath;
					}
					else
					{
						m.SourcePath = null;
					}
					m.SourceType = updatedMapping.SourceType;
					m.SourceValue = updatedMapping.SourceValue;
					m.TargetID = updatedMapping.TargetID;
					m.TargetInstanceGuid = updatedMapping.TargetInstanceGuid;
					m.TargetPath = updatedMapping.TargetPath;
					m.TargetType = updatedMapping.TargetType;
				}
			}

			// Keys of updated mappings are unchanged, since their target fields were copied from
			// an entry with the same key, so this check and the removal pass below see consistent
			// keys.
			foreach (Mapping m in lookup.Values)
			{
				var key = string.Format("{0}_{1}", m.TargetID, m.TargetInstanceGuid);
				if (!mappingDictionary.ContainsKey(key))
				{
					mappings.Add(m);
				}
			}

			foreach (var m in mappingDictionary.Values)
			{
				var key = string.Format("{0}_{1}", m.TargetID, m.TargetInstanceGuid);
				if (!lookup.ContainsKey(key))
				{
					mappings.Remove(m);
				}
			}
		}

		/// <summary>
		/// Same add, remove or update pattern as UpdateOutcomesControl, for the mapping that
		/// targets Folio. On update, only the source fields are copied. The parsed mapping must be
		/// the Folio entry with an empty instance GUID, or the indexer throws KeyNotFoundException.
		/// </summary>
		internal static void UpdateFolio(this MappingCollection mappings, string folioXml)
		{
			Mapping folioMapping = null;

			foreach (Mapping mapping in mappings)
			{
				if ("Folio".Equals(mapping.TargetID, StringComparison.InvariantCultureIgnoreCase))
				{
					folioMapping = mapping;
				}
			}

			if (folioMapping == null)
			{
				if (!string.IsNullOrEmpty(folioXml))
				{
					var lookup = new Dictionary<string, Mapping>();
					lookup.FromXml(folioXml);
					mappings.Add(lookup["Folio_00000000-0000-0000-0000-000000000000"]);
				}
			}
			else
			{
				if (string.IsNullOrEmpty(folioXml))
				{
					mappings.Remove(folioMapping);
				}
				else
				{
					var lookup = new Dictionary<string, Mapping>();
					lookup.FromXml(folioXml);
					var resultingMapping = lookup["Folio_00000000-0000-0000-0000-000000000000"];
					folioMapping.SourceID = resultingMapping.SourceID;
					folioMapping.SourceInstanceGuid = resultingMapping.SourceInstanceGuid;
					folioMapping.SourcePath = resultingMapping.SourcePath;
					folioMapping.SourceType = resultingMapping.SourceType;
					folioMapping.SourceValue = resultingMapping.SourceValue;
				}
			}
		}

        /// <summary>
        /// Builds a workflow action located on State whose propertyName property holds
        /// propertyValue, with optional name and display values. allocateWorkflow, when set, is
        /// stored as "True" or "False". Every action gets a SerialNo form parameter mapped to
        /// SerialNumber. With mapActionName, it also gets the same ActionName mapping that
        /// AddActionName adds. An empty id leaves the action's default DefinitionGuid.
        /// </summary>
        internal static Workflow.Action CreateAction(string methodName, string propertyName, string propertyValue, string propertyNameValue, string propertyDisplayValue, Guid id, bool? allocateWorkflow, bool mapActionName = false)
		{
			Workflow.Action action = null;
			
			action = new Workflow.Action();
			if (id != Guid.Empty)
				action.DefinitionGuid = id;
			action.ActionType = ActionType.Workflow;
			action.Method = methodName;
			action.Properties["Location"] = "State";
			action.Properties[propertyName] = propertyValue;
            if (propertyNameValue != null)
               action.Properties.SetNameValue(propertyName, propertyNameValue);
            if (propertyDisplayValue != null)
                action.Properties.SetDisplayValue(propertyName, propertyDisplayValue);
            if (allocateWorkflow.HasValue)
                action.Properties["WorkflowAllocate"] = allocateWorkflow.Value.ToString();

            Mapping mapping = new Mapping();
            mapping.SourceID = "SerialNo";
            mapping.SourceName = "SerialNo";
            mapping.SourceDisplayName = "SerialNo";
            mapping.SourceType = Authoring.Eventing.MappingSourceType.FormParameter;
            mapping.TargetID = "SerialNumber";
            mapping.TargetType = Authoring.Eventing.MappingTargetType.Parameter;
            action.Parameters.Add(mapping);

            if (mapActionName)
            {
                Mapping actionmapping = new Mapping();
                actionmapping.SourceID = "CurrentWorkflowActionName";
                actionmapping.SourceType = MappingSourceType.CurrentWorkflowActivity;
                actionmapping.TargetID = "ActionName";
                actionmapping.TargetType = MappingTargetType.Parameter;
                action.Parameters.Add(actionmapping);
            }
            

			return action;
		}

		internal static Workflow.Action CreateAction(string methodName, string propertyName, string propertyValue, Guid id , bool? allocateWorkflow, bool mapActionName = false)
		{
			return CreateAction(methodName, propertyName, propertyValue, null, null, id, allocateWorkflow, mapActionName);
		}
		
		/// <summary>
		/// The condition holds when the current workflow activity name equals the process item
		/// called name. Its SerialNumber property is a serialized Source element that points at the
		/// same SerialNo form parameter CreateAction maps.
		/// </summary>
		internal static Workflow.Condition CreateCondition(this string name, string displayName)
		{
			Workflow.Condition condition = new Workflow.Condition();
			condition.Properties.Add("Location", "Form");
			condition.Properties.Add("Name", "IsCurrentActivityContextCondition");
			condition.Properties.Add("SerialNumber", "<Source SourceType=\"FormParameter\" SourceID=\"SerialNo\" SourceName=\"SerialNo\" SourceDisplayName=\"SerialNo\" />");
			PropertyExpression left = new PropertyExpression();
			left.SourceType = PropertyExpressionSourceType.CurrentWorkflowActivity;
			left.ExpressionType = ExpressionType.Property;
			left.SourceID = "CurrentWorkflowActivityName";
			PropertyExpression right = new PropertyExpression();
			right.SourceType = PropertyExpressionSourceType.WorkflowProcess;
			right.SourceID = name;
			right.ExpressionType = ExpressionType.Property;
			right.SourceName = name;
			right.SourceDisplayName = displayName;
			Equals expression = new Equals(left, right);
			condition.Expressions.Add(expression);
			return condition;
		}

		internal static Workflow.Condition CreateCondition(string name)
		{
			// The display name is the text after the last backslash, so "Process\Approve" gives
			// "Approve"; a name with no backslash is used whole.
			return CreateCondition(name, name.Split(new string[] { "\\" }, StringSplitOptions.None).Last());
		}

		/// <summary>
		/// Creates a When handler located on State; an empty handlerId leaves the default
		/// DefinitionGuid.
		/// </summary>
		internal static Workflow.Handler CreateHandler(Guid handlerId)
		{
            Workflow.Handler handler = new Workflow.Handler();
			if (handlerId != Guid.Empty)
				handler.DefinitionGuid = handlerId;
			handler.Properties["Location"] = "State";
			handler.HandlerType = HandlerType.When;
			return handler;
		}

		/// <summary>
		/// Submit event raised by the form formID, named WorkflowSubmit.
		/// </summary>
		internal static Workflow.Event CreateWorkflowSubmit(Guid formID)
		{
			Workflow.Event rule = new Workflow.Event();
			rule.Name = "WorkflowSubmit";
			rule.EventType = EventType.Submit;
			rule.SourceType = EventSourceType.Form;
			rule.SourceGuid = formID;
			return rule;
		}

        /// <summary>
        /// Same as the overload above, but also sets the source name and display name.
        /// </summary>
        internal static Workflow.Event CreateWorkflowSubmit(this Guid formID, string formName, string formDisplayName)
        {
            Workflow.Event rule = new Workflow.Event();
            rule.Name = "WorkflowSubmit";
            rule.EventType = EventType.Submit;
            rule.SourceType = EventSourceType.Form;
            rule.SourceGuid = formID;
            rule.SourceName = formName;
            rule.SourceDisplayName = formDisplayName;
            return rule;
        }

		/// <summary>
		/// When moveIfDifferentEvent is set and the action sits in a handler of another event, the
		/// action is detached first. That handler is removed from its event if it has no actions
		/// and no conditions left. Then the five-argument Move runs once. In every other case that
		/// Move runs directly.
		/// </summary>
		internal static void Move(this Workflow.Action action, Workflow.Action precedingAction, Workflow.Action followingAction, Handler handler, Workflow.Event rule, bool moveIfDifferentEvent)
		{
			bool doMove = false;
			if (moveIfDifferentEvent)
			{
				if (action.Handler == null)
				{
					doMove = true;
				}
				if (action.Handler != null && action.Handler.Event != rule)
				{
					var thisHandler = action.Handler;
					action.Handler.Actions.Remove(action);
					if (thisHandler.Actions.Count == 0 && thisHandler.Conditions.Count == 0)
						thisHandler.Event.Handlers.Remove(thisHandler);
					action.Move(precedingAction, followingAction, handler, rule);
				}
				else
				{
					doMove = true;
				}
			}
			else
			{
				doMove = true;
			}
			if (doMove)
			{
				action.Move(precedingAction, followingAction, handler, rule);
			}
		}

		/// <summary>
		/// Moves action into rule. The target is handler, or a suitable handler chosen by position
		/// when handler is null. It goes at the front, or just after the top-level action that
		/// holds precedingAction.
		/// </summary>
		internal static void Move(this Workflow.Action action, Workflow.Action precedingAction, Workflow.Action followingAction, Handler handler, Workflow.Event rule)
		{
			if (action.Handler != null)
			{
				var actionHandler = action.Handler;
                actionHandler.Actions.Remove(action);
				// If no target is given and the rule's only handler is an unconditioned When
				// handler, the old handler is reused. Because it is then the target, the check
				// below keeps it even though it is empty.
				if (handler == null && rule.Handlers.Count == 1 && actionHandler.HandlerType == HandlerType.When && actionHandler.Conditions.Count == 0)
					handler = actionHandler;
				if (actionHandler.Actions.Count == 0 && actionHandler != handler)
					actionHandler.Event.Handlers.Remove(actionHandler);
			}
			if (handler == null)
			{
				// With no preceding action, the action goes at the front of the first handler if
				// that handler is an unconditioned When; otherwise a new handler is inserted at
				// index 0.
				if (precedingAction == null)
				{
					if (rule.Handlers.Count != 0 && rule.Handlers[0].HandlerType == HandlerType.When && rule.Handlers[0].Conditions.Count == 0)
					{
						handler = rule.Handlers[0];
					}
					else
					{
						handler = CreateHandler(Guid.Empty);
						rule.Handlers.Insert(0, handler);
					}
					handler.Actions.Insert(0, action);
				}
				else
				{
					Workflow.Handler containingHandler = null;
					foreach (Workflow.Handler h in rule.Handlers)
					{
						if (FindContainingAction(h, precedingAction) != null)
						{
							containingHandler = h;
							break;
						}
					}
					int handlerCount = rule.Handlers.Count;
					// Expects precedingAction to be found, directly or nested, under one of the
					// rule's handlers.
					int index = rule.Handlers.IndexOf(containingHandler);
					// Example: handlers [A When with conditions, B When without], preceding action
					// in A. A has conditions and B qualifies, so the action is appended to B; if B
					// had conditions too, a new handler would be inserted at index 1.
					if (rule.Handlers[index].HandlerType == HandlerType.When && rule.Handlers[index].Conditions.Count == 0)
					{
						handler = rule.Handlers[index];
					}
					else if (index < handlerCount - 1 && rule.Handlers[index + 1].HandlerType == HandlerType.When && rule.Handlers[index + 1].Conditions.Count == 0)
					{
						handler = rule.Handlers[index + 1];
					}
					else
					{
						handler = CreateHandler(Guid.Empty);
						rule.Handlers.Insert(index + 1, handler);
					}
					handler.Actions.Add(action);
				}
			}
			else
			{
				if (precedingAction == null)
				{
					handler.Actions.Insert(0, action);
				}
				else
				{
					// When precedingAction is nested inside another action's handlers, the
					// returned action is the top-level one that holds it, so the new action lands
					// just after that one.
					Workflow.Action containingAction = FindContainingAction(handler, precedingAction);
					int actionIndex = handler.Actions.IndexOf(containingAction);
					// Inserts directly after the holding action, or appends when that action is
					// last.
					if (handler.Actions.Count > actionIndex + 1)
					{
						handler.Actions.Insert(actionIndex + 1, action);
					}
					else
					{
						handler.Actions.Add(action);
					}
				}
			}
		}

		/// <summary>
		/// Depth-first search through the actions of handler and the handlers nested in each
		/// action. Returns the top-level action that is, or contains, precedingAction, or null if
		/// none does.
		/// </summary>
		private static Workflow.Action FindContainingAction(Handler handler, Workflow.Action precedingAction)
		{
			foreach (Workflow.Action a in handler.Actions)
			{

				if (a == precedingAction)
				{
					return a;
				}
				else
				{
					foreach (Handler nestedHandler in a.Handlers)
					{
						if (FindContainingAction(nestedHandler, precedingAction) != null)
						{
							return a;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Builds a View action located on State that calls methodName on the view instance
		/// instanceGuid.
		/// </summary>
		internal static Workflow.Action CreateViewAction(this Guid viewGuid, string methodName, Guid instanceGuid)
		{
			Workflow.Action action = new Workflow.Action();
			action.ActionType = ActionType.View;
			action.Properties["Location"] = "State";
			action.Method = methodName;
			action.ViewGuid = viewGuid;
			action.InstanceGuid = instanceGuid;
			return action;
		}
	}
}
