/*
 * Upgrade passes that rewrite loaded form and view definitions in place, walking the tree of
 * states, events, handlers, actions, mappings and properties and patching values stored in an
 * older shape. Most methods return nothing and change the passed-in objects directly, so callers
 * see the result on the same instances. Two private helpers instead build a value: a JSON list
 * string and a GUID-to-name map. The methods share no fields; the only shared state lives inside
 * UpdateWorkflowEvents, where a lookup built lazily on first need is reused across conditions.
 * Passes that delete items walk their collections from the end so RemoveAt does not shift entries
 * not yet visited.
 */
namespace SourceCode.Forms.Design.Upgrading
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Xml;
	using SourceCode.Forms.Authoring;
	using SourceCode.Forms.Authoring.Eventing;
	using SourceCode.Forms.Authoring.Filters;
	using SourceCode.Forms.Management;
	using SourceCode.Framework;
	using Action = SourceCode.Forms.Authoring.Eventing.Action;

	internal partial class UpgradeUtility : IDisposable
	{
		/// <summary>
		/// Only SmartObject events are touched. Custom literal values mapped into list service or
		/// SmartObject method parameters get the entity-encoded text "&amp;lt;br/&amp;gt;" turned
		/// into a newline. Action properties other than Filter lose their CDATA wrappers and are
		/// XML-encoded instead.
		/// </summary>
		internal static void Apply_TFS477163ReplaceEncodedBRWithNewlines_TFS477328RemoveCDATAFromProperties(StateCollection states)
		{
			foreach (State state in states)
			{
				foreach (Event eventInfo in state.Events)
				{
					if (eventInfo.EventType == EventType.SmartObject)
					{
						foreach (Handler handler in eventInfo.Handlers)
						{
							foreach (Action action in handler.Actions)
							{
								foreach (Mapping mapping in action.Parameters)
								{
									// Other target types keep their source value as is, even when
									// it is a custom literal.
									if (mapping.TargetType == MappingTargetType.ListServiceParameter || mapping.TargetType == MappingTargetType.SmartObjectMethodParameter)
									{
										if (mapping.SourceType == MappingSourceType.Custom)
										{
											mapping.SourceValue = mapping.SourceValue.Replace("&lt;br/&gt;", "\n");
										}
									}
								}

								foreach (Property property in action.Properties)
								{
									if (!string.IsNullOrEmpty(property.Value))
									{
										// The Filter name check ignores case, so "filter" and
										// "FILTER" are skipped too, and their CDATA sections are
										// kept.
										if (!string.Equals(property.Name, "Filter", StringComparison.OrdinalIgnoreCase))
										{
											// Searching without the leading "<" matches both the
											// raw marker "<![CDATA[" and the encoded
											// "&lt;![CDATA[", so one test covers both forms
											// handled below.
											if (property.Value.Contains("![CDATA["))
											{
												// Raw markers are stripped first and entity-encoded
												// markers second; each Replace removes every
												// occurrence, not only the outer pair.
												string encodedValue = property.Value.Replace("<![CDATA[", string.Empty).Replace("]]>", string.Empty);
												encodedValue = encodedValue.Replace("&lt;![CDATA[", string.Empty).Replace("]]&gt;", string.Empty);
												// The unwrapped text may now hold raw markup, so it
												// is re-encoded to stay valid once stored as escaped
												// text.
												encodedValue = XmlHelper.XmlEncode(encodedValue);
												property.Value = encodedValue;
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

		/// <summary>
		/// Turns an XML list of fixed items into a JSON array whose entries use the item text as
		/// both display and value. Null or empty input, and an empty "&lt;Items/&gt;" element, come
		/// back unchanged. A root element other than Items makes ReadStartElement throw.
		/// </summary>
		private static string ConvertFixedListItemsToJsonFormat(string fixedListItemValue)
		{
			//Expected like <Items><Item>Item1</Item><Item>Item2</Item>...</Items>
			if (!string.IsNullOrEmpty(fixedListItemValue))
			{
				List<string> items = new List<string>();

				using (StringReader sr = new StringReader(fixedListItemValue))
				{
					using (XmlReader sourceReader = XmlHelper.CreateXmlReader(sr))
					{
						sourceReader.MoveToContent();
						// IsEmptyElement has to be read before ReadStartElement, because that call
						// moves the reader off the start tag.
						bool isEmptyElement = sourceReader.IsEmptyElement;//Not to use ReadSubtree since may raise exception "Root element missing" when valid.
						sourceReader.ReadStartElement("Items");
						if (!isEmptyElement)
						{
							// ReadElementContentAsString and Skip each advance past the current
							// node, so the loop ends on the closing Items tag.
							while (sourceReader.NodeType != XmlNodeType.EndElement)
							{
								// The name test is case-sensitive; non-Item children are skipped
								// rather than rejected.
								if (sourceReader.Name.Equals("Item"))
								{
									items.Add(sourceReader.ReadElementContentAsString());
								}
								else
								{
									sourceReader.Skip();
								}
							}
						}
						else
						{
							return fixedListItemValue;
						}
					}
				}

				var sb = new StringBuilder();
				sb.Append("[");

				foreach (string item in items)
				{
					// Doubled braces emit literal JSON braces. Backslashes are escaped before
					// quotes so the backslashes added for quotes are not doubled. For example,
					// <Items><Item>A</Item><Item>B"</Item></Items> gives
					// [{"display":"A","value":"A","isDefault":false},{"display":"B\"","value":"B\"","isDefault":false}].
					sb.Append(string.Format("{{\"display\":\"{0}\",\"value\":\"{0}\",\"isDefault\":false}},", item.Replace("\\", "\\\\").Replace("\"", "\\\"")));//Duplicate values as key, display
				}

				// The trailing comma of the last entry is trimmed. "<Items></Items>" holds no
				// items and yields "[]".
				fixedListItemValue = sb.ToString().TrimEnd(',') + "]";
			}

			return fixedListItemValue;
		}

		/// <summary>
		/// Mappings in form events that point at a view's GUID are rewritten to point at the area
		/// item that hosts that view. The map goes from area item GUID to view GUID; if two area
		/// items host the same view, both entries are kept under their own keys.
		/// </summary>
		internal static void Replace_Mapping_SourceInstanceID_With_Correct_InstanceID(Form form)
		{
			var map = new Dictionary<Guid, Guid>();
			foreach (Panel panel in form.Panels)
			{
				foreach (Area area in panel.Areas)
				{
					foreach (AreaItem areaItem in area.Items)
					{
						var viewID = areaItem.ViewGuid;
						if (!viewID.Equals(Guid.Empty))
						{
							map[areaItem.Guid] = areaItem.ViewGuid;
						}
					}
				}
			}

			// A form whose area items host no views has nothing to remap, so its events are not
			// walked.
			if (map.Count > 0)
			{
				foreach (Event eventInfo in form.Events)
				{
					foreach (Handler handler in eventInfo.Handlers)
					{
						foreach (Action action in handler.Actions)
						{
							foreach (Mapping mapping in action.Parameters)
							{
								foreach (KeyValuePair<Guid, Guid> pair in map)
								{
									var sourceView = mapping.SourceInstanceGuid;
									// A mapping is matched when its instance equals the view GUID,
									// the pair's value, and is then replaced with the area item
									// GUID, the key.
									if (sourceView.Equals(pair.Value))
									{
										mapping.SourceInstanceGuid = pair.Key;
										// continue moves on to the next pair, so for this pair the
										// target instance is left as it was.
										continue;
									}

									var targetView = mapping.TargetInstanceGuid;
									if (targetView.Equals(pair.Value))
									{
										mapping.TargetInstanceGuid = pair.Key;
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Clears any instance GUID on an action, parameter or result that merely repeats the
		/// subform GUID next to it. After this, such entries are identified by their subform GUID
		/// alone.
		/// </summary>
		internal static void Clear_Invalid_InstanceGuid(IStateContainer item)
		{
			foreach (State state in item.States)
			{
				foreach (Event eventInfo in state.Events)
				{
					foreach (Handler handler in eventInfo.Handlers)
					{
						foreach (Action action in handler.Actions)
						{
							var ActionInstance = action.InstanceGuid;
							// An empty instance is skipped, so an action whose instance and
							// subform GUIDs are both empty is left as is.
							if (!ActionInstance.Equals(Guid.Empty))
							{
								var ActionInstanceGuid = action.InstanceGuid;
								var ActionSubform = action.SubFormGuid;
								if (ActionInstanceGuid.Equals(ActionSubform))//Sub Action
								{
									action.InstanceGuid = Guid.Empty;
								}
							}

							foreach (Mapping param in action.Parameters)
							{
								var paramSourceInstance = param.SourceInstanceGuid;
								if (!paramSourceInstance.Equals(Guid.Empty))
								{
									var paramSourceInstanceGuid = param.SourceInstanceGuid;
									var paramSourceSubform = param.SourceSubFormGuid;
									if (paramSourceInstanceGuid.Equals(paramSourceSubform))//Sub param
									{
										param.SourceInstanceGuid = Guid.Empty;
									}
								}

								var paramTargetInstance = param.TargetInstanceGuid;
								if (!paramTargetInstance.Equals(Guid.Empty))
								{
									var paramTargetInstanceGuid = param.TargetInstanceGuid;
									var paramTargetSubform = param.TargetSubFormGuid;
									if (paramTargetInstanceGuid.Equals(paramTargetSubform))//Sub param
									{
										param.TargetInstanceGuid = Guid.Empty;
									}
								}
							}

							foreach (Mapping result in action.Results)
							{
								var resultSourceInstance = result.SourceInstanceGuid;
								if (!resultSourceInstance.Equals(Guid.Empty))
								{
									var resultSourceInstanceGuid = result.SourceInstanceGuid;
									var resultSourceSubform = result.SourceSubFormGuid;
									if (resultSourceInstanceGuid.Equals(resultSourceSubform))//Sub result
									{
										result.SourceInstanceGuid = Guid.Empty;
									}
								}

								var resultTargetInstance = result.TargetInstanceGuid;
								if (!resultTargetInstance.Equals(Guid.Empty))
								{
									var resultTargetInstanceGuid = result.TargetInstanceGuid;
									var resultTargetSubform = result.TargetSubFormGuid;
									if (resultTargetInstanceGuid.Equals(resultTargetSubform))//Sub result
									{
										result.TargetInstanceGuid = Guid.Empty;
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Gives a fresh GUID to every other expression sharing the GUID of the current one. With
		/// three expressions all using GUID A, the pass at i = 0 keeps A on the first and gives the
		/// second and third new, distinct GUIDs. Later passes then find no clashes.
		/// </summary>
		private static void FixDuplicateControlExpressionGuids(ControlExpressionCollection expressions)
		{
			for (int i = 0; i < expressions.Count; i++)
			{
				ControlExpression cur = expressions[i];

				foreach (ControlExpression other in expressions)
				{
					// The reference check keeps an expression from being compared with itself and
					// renamed.
					if (!object.ReferenceEquals(other, cur))
					{
						if (other.Guid == cur.Guid)
						{
							other.SetGuid(Guid.NewGuid());//Assign new Guid
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds a map from each form parameter's GUID text to its name. If two parameters share a
		/// GUID, the first one's name is kept. The key uses the default Guid.ToString format:
		/// lowercase hex digits with hyphens.
		/// </summary>
		private static Dictionary<string, string> GetParametersFromContext(Form form)
		{
			var map = new Dictionary<string, string>();
			foreach (FormParameter param in form.Parameters)
			{
				var key = param.Guid.ToString();
				if (!map.ContainsKey(key))
				{
					map.Add(key, param.Name);
				}
			}

			return map;
		}

		/// <summary>
		/// The same map as the form overload, built from view parameters; the first name wins on
		/// duplicate GUIDs.
		/// </summary>
		private static Dictionary<string, string> GetParametersFromContext(View view)
		{
			var map = new Dictionary<string, string>();
			foreach (ViewParameter param in view.Parameters)
			{
				var key = param.Guid.ToString();
				if (!map.ContainsKey(key))
				{
					map.Add(key, param.Name);
				}
			}

			return map;
		}

		internal static void Apply_Remap106ParametersInFiltersByNameInsteadOfGuid(Form form)
		{
			Apply_Remap106ParametersInFiltersByNameInsteadOfGuid(form.States, GetParametersFromContext(form));
		}

		internal static void Apply_Remap106ParametersInFiltersByNameInsteadOfGuid(View view)
		{
			Apply_Remap106ParametersInFiltersByNameInsteadOfGuid(view.States, GetParametersFromContext(view));
		}

		/// <summary>
		/// In the Filter property of SmartObject event actions, each SourceID="guid" attribute is
		/// rewritten to SourceID="name" using the parameter map. The match is literal text, so a
		/// GUID written in a different case or format than the map key is not replaced.
		/// </summary>
		internal static void Apply_Remap106ParametersInFiltersByNameInsteadOfGuid(StateCollection states, Dictionary<string, string> parameters)
		{
			foreach (State state in states)
			{
				foreach (Event eventInfo in state.Events)
				{
					if (eventInfo.EventType == EventType.SmartObject)
					{
						foreach (Handler handler in eventInfo.Handlers)
						{
							foreach (Action action in handler.Actions)
							{
								foreach (Property property in action.Properties)
								{
									// This name comparison is case-sensitive, unlike the Filter
									// check in the CDATA pass above.
									if (property.Name == @"Filter")
									{
										foreach (string parameterGuid in parameters.Keys)
										{
											string find = @"SourceID=""" + parameterGuid + @"""";
											if (property.Value.IndexOf(find) > -1)
											{
												property.Value = property.Value.Replace(find, @"SourceID=""" + parameters[parameterGuid] + @"""");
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

		/// <summary>
		/// Fills only null or empty display names from Name; display names that are already set are
		/// kept.
		/// </summary>
		internal static void Apply_CopyNameToDisplayName(ControlCollection controls)
		{
			foreach (Control ctrl in controls)
			{
				if (string.IsNullOrEmpty(ctrl.DisplayName))
				{
					ctrl.DisplayName = ctrl.Name;
				}
			}
		}

		internal static void Apply_CopyNameToDisplayName(EventCollection events)
		{
			foreach (Event ev in events)
			{
				if (string.IsNullOrEmpty(ev.DisplayName))
				{
					ev.DisplayName = ev.Name;
				}
			}
		}

		internal static void Apply_CopyNameToDisplayName(AreaItemCollection items)
		{
			foreach (AreaItem item in items)
			{
				if (string.IsNullOrEmpty(item.DisplayName))
				{
					item.DisplayName = item.Name;
				}
			}
		}

		internal static void Apply_CopyNameToDisplayName(Form form)
		{
			Apply_CopyNameToDisplayName(form.Controls);
			Apply_CopyNameToDisplayName(form.Events);

			foreach (FormParameter p in form.Parameters)
			{
				if (string.IsNullOrEmpty(p.DisplayName))
				{
					p.DisplayName = p.Name;
				}
			}

			// Area items are visited only for panels whose own display name was empty when this
			// loop reached them.
			foreach (Panel panel in form.Panels)
			{
				if (string.IsNullOrEmpty(panel.DisplayName))
				{
					panel.DisplayName = panel.Name;

					foreach (Area area in panel.Areas)
					{
						Apply_CopyNameToDisplayName(area.Items);
					}
				}
			}

			foreach (State state in form.States)
			{
				if (string.IsNullOrEmpty(state.DisplayName))
				{
					state.DisplayName = state.Name;
				}
			}
		}

		/// <summary>
		/// For views only controls, events and parameters are filled; view states and panels are
		/// not visited here.
		/// </summary>
		internal static void Apply_CopyNameToDisplayName(View view)
		{
			Apply_CopyNameToDisplayName(view.Controls);
			Apply_CopyNameToDisplayName(view.Events);

			foreach (ViewParameter p in view.Parameters)
			{
				if (string.IsNullOrEmpty(p.DisplayName))
				{
					p.DisplayName = p.Name;
				}
			}
		}

		/// <summary>
		/// Corrects the ViewID property of parameter-sourced events. The first loop records, per
		/// subform GUID, the ViewID of OpenView actions and gathers the parameter events. The
		/// second loop then overwrites those events' ViewID. Every collection and action is
		/// null-checked, so missing parts are skipped rather than throwing.
		/// </summary>
		private static void FixIncorrectViewIDsSpecifiedInParameterEvents(EventCollection events, Guid viewGuid)
		{
			if (events != null)
			{
				List<Event> parameterEvents = new List<Event>();
				Dictionary<Guid, string> sourceViewIDs = new Dictionary<Guid, string>();
				foreach (Event eventInfo in events)
				{
					if (eventInfo.Handlers != null)
					{
						foreach (Handler handler in eventInfo.Handlers)
						{
							if (handler.Actions != null)
							{
								foreach (Action action in handler.Actions)
								{
									if (action != null && action.ActionType == ActionType.OpenView && action.Properties != null)
									{
										Property viewIDProperty = action.Properties.Get("ViewID");
										if (viewIDProperty != null)
										{
											// If several OpenView actions share a subform GUID,
											// the last one visited sets the recorded ViewID.
											sourceViewIDs[action.SubFormGuid] = viewIDProperty.Value;
										}
									}
								}
							}
						}
					}

					if (eventInfo.SourceType == EventSourceType.Parameter)
					{
						parameterEvents.Add(eventInfo);
					}
				}

				foreach (Event eventInfo in parameterEvents)
				{
					if (eventInfo.Properties != null)
					{
						Property viewIDProperty = eventInfo.Properties.Get("ViewID");
						if (viewIDProperty != null)
						{
							// The subform lookup is tried first. An event with an empty subform
							// GUID therefore takes a recorded ViewID if an OpenView action with an
							// empty subform GUID exists, before the main-view branch is tried.
							if (sourceViewIDs.ContainsKey(eventInfo.SubFormGuid))
							{
								viewIDProperty.Value = sourceViewIDs[eventInfo.SubFormGuid];
							}
							else if (eventInfo.SubFormGuid == Guid.Empty && eventInfo.InstanceGuid == Guid.Empty && viewGuid != Guid.Empty) // Main View
							{
								viewIDProperty.Value = viewGuid.ToString();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// For OpenForm and OpenView actions that open a subform and carry a FormID or ViewID
		/// property, fills empty target subform GUIDs on parameter and result mappings with the
		/// action's subform GUID. Target subform GUIDs that are already set are not changed.
		/// </summary>
		private static void AddMissingTargetSubFormGuidToMappingsInOpenSubAction(StateCollection states)
		{
			foreach (State state in states)
			{
				foreach (Event eventInfo in state.Events)
				{
					foreach (Handler handlr in eventInfo.Handlers)
					{
						foreach (Action action in handlr.Actions)
						{
							if (action.ActionType == ActionType.OpenForm || action.ActionType == ActionType.OpenView)
							{
								if (action.SubFormGuid != Guid.Empty)
								{
									if (action.Properties.Get("FormID") != null || action.Properties.Get("ViewID") != null)
									{
										var subFormGuid = action.SubFormGuid;
										foreach (Mapping paramMap in action.Parameters)
										{
											if (paramMap.TargetSubFormGuid == Guid.Empty)
											{
												paramMap.TargetSubFormGuid = subFormGuid;
											}
										}

										foreach (Mapping resultmap in action.Results)
										{
											if (resultmap.TargetSubFormGuid == Guid.Empty)
											{
												resultmap.TargetSubFormGuid = subFormGuid;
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

		/// <summary>
		/// Removes view sources whose ContextID is a GUID that no control in the view has. Sources
		/// whose ContextID equals their SourceID, ignoring case, are kept, and so are sources whose
		/// ContextID does not parse as a GUID. The loop runs from the end so each removal leaves
		/// the entries not yet visited at the same index.
		/// </summary>
		private static void RemoveOrphanSources(View view)
		{
			for (int i = view.Sources.Count - 1; i >= 0; i--)
			{
				Source src = view.Sources[i];
				if (string.Equals(src.ContextID, src.SourceID, StringComparison.OrdinalIgnoreCase))
					continue;

				Guid id = Guid.Empty;
				if (GuidHelper.TryParse(src.ContextID, out id))
				{
					if (!view.Controls.Contains(id))
					{
						view.Sources.Remove(src);
					}
				}
			}
		}

		/// <summary>
		/// Reshapes workflow events: WorkflowSubmit becomes a SmartObject event, hidden conditions
		/// and LoadProcess actions are dropped from Init, activity-context conditions gain a
		/// SerialNumber mapping, and ActionProcess calls get an action-name parameter. Init
		/// handlers and events left empty afterwards are removed.
		/// </summary>
		private static void UpdateWorkflowEvents(StateCollection states)
		{
			HashSet<string> serialNoFormParams = null;
			Dictionary<string, string> activityFormParams = null;
			// Builds the lookups only on the first activity-context condition, then reuses them.
			// activityFormParams maps a data field to the parameter it feeds; serialNoFormParams
			// holds parameters that receive a serial number.
			System.Action loadFormParameterGuids = () =>
			{
				//Load relationship between view parameters and activity local data fields as well as serial number fiel
				if (activityFormParams == null)
				{
					activityFormParams = new Dictionary<string, string>();

					if (serialNoFormParams == null)
					{
						serialNoFormParams = new HashSet<string>();
					}
					else
					{
						serialNoFormParams.Clear();
					}

					foreach (State state in states)
					{
						foreach (Event eventInfo in state.Events)
						{
							if (eventInfo.EventType == EventType.SmartObject)
							{
								foreach (Handler handlr in eventInfo.Handlers)
								{
									foreach (Action action in handlr.Actions)
									{
										if (action.ActionType == ActionType.SmartObjectMethod)
										{
											foreach (Property property in action.Properties)
											{
												if (property.Name == @"VerbGuid")
												{
													foreach (Mapping mapping in action.Parameters)
													{
														if (mapping.TargetType == MappingTargetType.SmartObjectMethodParameter && mapping.SourceType == MappingSourceType.DataField)
														{
															// The key is the data field and the value is the
															// parameter guid. If two SmartObject method
															// mappings read the same data field, the later
															// one wins.
															activityFormParams[mapping.SourceID] = mapping.TargetID;//Data field -> parameter guid
														}
													}

													foreach (Mapping mapping in action.Results)
													{
														if (mapping.TargetType == MappingTargetType.SerialNumber)
														{
															serialNoFormParams.Add(mapping.TargetID);//Parameter guid
														}
													}
													// Only the first VerbGuid property is taken, so each
													// action's mappings are read once.
													break;
												}
											}
										}
									}
								}
							}
						}
					}
				}
			};

			foreach (State state in states)
			{
				// Events, handlers, conditions and actions are all walked backward because each
				// level may remove entries with RemoveAt.
				for (int i = state.Events.Count - 1; i >= 0; i--)
				{
					Event eventInfo = state.Events[i];
					if (string.Equals(eventInfo.Name, "WorkflowSubmit", StringComparison.OrdinalIgnoreCase))
					{
						eventInfo.EventType = EventType.SmartObject;
					}

					// Worked out before the handler loop, so it stays fixed even after handlers of
					// this event are removed.
					bool isWorkflowInitEvent = eventInfo.EventType == EventType.Default && eventInfo.Name.Equals("Init", StringComparison.OrdinalIgnoreCase);
					for (int k = eventInfo.Handlers.Count - 1; k >= 0; k--)
					{
						Handler handlr = eventInfo.Handlers[k];
						for (int j = handlr.Conditions.Count - 1; j >= 0; j--)//Remove v1.0 hidden expression
						{
							Condition condition = handlr.Conditions[j];
							string conditionName = condition.Properties.GetString("Name", null);

							if (isWorkflowInitEvent && string.Equals(eventInfo.Name, "Init", StringComparison.OrdinalIgnoreCase) && string.Equals(conditionName, "SimpleNotBlankFormParameterCondition", StringComparison.OrdinalIgnoreCase))
							{
								handlr.Conditions.RemoveAt(j);
							}
							else if (string.Equals(conditionName, "IsCurrentActivityContextCondition", StringComparison.OrdinalIgnoreCase))
							{
								loadFormParameterGuids();

								string viewParaGuid = null;
								// Only a single Equals expression is rewritten. Its left side, if
								// it reads the activity name, becomes the
								// CurrentWorkflowActivityName form parameter, and its right side
								// names the data field.
								if (condition.Expressions.Count == 1)
								{
									Equals equals = condition.Expressions[0] as Equals;
									PropertyExpression pe1 = equals?.Left as PropertyExpression;
									if (pe1 != null && pe1.SourceType == PropertyExpressionSourceType.ActivityName)
									{
										pe1.SourceID = "CurrentWorkflowActivityName";
										pe1.SourceType = PropertyExpressionSourceType.FormParameter;
									}

									ValueExpression ve2 = equals?.Right as ValueExpression;
									string mappedDataField = ve2?.Value?.ToString();
									// If the data field feeds a known parameter, TryGetValue sets
									// viewParaGuid. Otherwise, when exactly one parameter receives
									// a serial number, that parameter is used. With two or more,
									// none is chosen.
									if (!string.IsNullOrEmpty(mappedDataField) && !activityFormParams.TryGetValue(mappedDataField, out viewParaGuid))
									{
										if (serialNoFormParams.Count == 1)//Only one view parameter is serial number
										{
											viewParaGuid = serialNoFormParams.First();
										}
									}
								}

								// An existing SerialNumber property is never replaced. The new
								// value is the XML of a one-item SourceMappingCollection pointing
								// at the chosen form parameter.
								if (!string.IsNullOrEmpty(viewParaGuid) && !condition.Properties.Contains("SerialNumber"))
								{
									SourceMapping mapping = new SourceMapping();
									mapping.SourceID = viewParaGuid;
									mapping.SourceType = MappingSourceType.FormParameter;
									condition.Properties.Set("SerialNumber", new SourceMappingCollection() { mapping }.ToXml());
								}
							}
						}

						for (int j = handlr.Actions.Count - 1; j >= 0; j--)
						{
							Action action = handlr.Actions[j];
							if (action.ActionType == ActionType.ExecuteProcess)
							{
								string execMethod = action.Properties.GetString("Method", null);
								if (isWorkflowInitEvent && string.Equals(eventInfo.Name, "Init", StringComparison.OrdinalIgnoreCase) && string.Equals(execMethod, "LoadProcess", StringComparison.OrdinalIgnoreCase))
								{
									handlr.Actions.RemoveAt(j);
								}
								else if (string.Equals(eventInfo.Name, "WorkflowSubmit", StringComparison.OrdinalIgnoreCase) && string.Equals(execMethod, "ActionProcess", StringComparison.OrdinalIgnoreCase))
								{
									// Passes the current workflow action name into the process
									// call's ActionName parameter.
									Mapping mapping = new Mapping();
									mapping.SourceID = "CurrentWorkflowActionName";
									mapping.SourceType = MappingSourceType.FormParameter;
									mapping.TargetID = "ActionName";
									mapping.TargetType = MappingTargetType.ListServiceParameter;
									action.Parameters.Add(mapping);
								}
							}
						}

						// Only Init handlers are pruned, and only when both their conditions and
						// their actions were all removed above.
						if (isWorkflowInitEvent && handlr.Conditions.Count == 0 && handlr.Actions.Count == 0)
						{
							eventInfo.Handlers.RemoveAt(k);
						}

						// This is checked once per handler, after that handler's possible removal.
						// The event is dropped when the last handler is removed, which happens at
						// k = 0.
						if (isWorkflowInitEvent && eventInfo.Handlers.Count == 0)
						{
							state.Events.RemoveAt(i);
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes result mappings that copy an element of the action's own instance into a data
		/// field of the event's instance, with no subform on either side. Events and actions that
		/// have no instance and are neither inherited nor references are skipped.
		/// </summary>
		internal static void RemoveAutoGeneratedMappings(Form form)
		{
			foreach (State state in form.States)
			{
				foreach (Event eventInfo in state.Events)
				{
					if (eventInfo.InstanceGuid == Guid.Empty && !eventInfo.IsInherited && !eventInfo.IsReference)
					{
						continue;
					}

					foreach (Handler handler in eventInfo.Handlers)
					{
						foreach (Action action in handler.Actions)
						{
							if (action.InstanceGuid == Guid.Empty && !action.IsInherited && !action.IsReference)
							{
								continue;
							}

							// Only view method calls on an instance other than the event's own are
							// checked. The results are walked backward so RemoveAt keeps earlier
							// indexes valid.
							if (action.ViewGuid != Guid.Empty && !string.IsNullOrEmpty(action.Method) && action.InstanceGuid!= eventInfo.InstanceGuid)
							{
								for (int i1 = action.Results.Count - 1; i1 >= 0; i1--)
								{
									Mapping mapping = action.Results[i1];
									if (
										mapping.SourceType == MappingSourceType.Element
										&&
										mapping.SourceInstanceGuid != Guid.Empty
										&&
										mapping.SourceInstanceGuid == action.InstanceGuid
										&&
										mapping.SourceSubFormGuid == Guid.Empty
										&&
										mapping.TargetType == MappingTargetType.DataField
										&&
										mapping.TargetInstanceGuid != Guid.Empty
										&&
										mapping.TargetInstanceGuid == eventInfo.InstanceGuid
										&&
										mapping.TargetSubFormGuid == Guid.Empty
										)
									{
										action.Results.RemoveAt(i1);//Remove auto generated mapping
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
