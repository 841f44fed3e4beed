/*
 * Holds the upgrade steps that bring form and view definitions from version 23 to 31, along with
 * helpers that fill in missing system init and control state events. Each UpgradeToVersionNN
 * method receives an IBaseNamedObject and checks whether it is a Form or a View. It then changes
 * the definition in place: it adds default properties, rewrites mappings inside state handlers,
 * removes stale widths, sets translation flags or decodes translation text. Handlers nested under
 * IfFormMode actions are walked recursively. FixSystemControlEvents reads control type metadata
 * through a FormsManager opened on _connection, but asks _infoProvider first when one is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Management;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Translation;
using Action = SourceCode.Forms.Authoring.Eventing.Action;

namespace SourceCode.Forms.Design.Upgrading
{
	/// <summary>
	/// Upgrading utility class for form/view definitions.
	/// </summary>
	internal partial class UpgradeUtility : IDisposable
	{
		/// <summary>
		/// Makes sure the form has a State event named "Init" (matched case-insensitively) whose
		/// root handler holds a LoadFormExpression action and a SetInitialWorkflowFields action,
		/// adding only what is missing.
		/// </summary>
		private void FixSystemInitEvent(Form form)
		{
			Event initEvent = null;
			Handler rootHandler = null;
			Action loadFormExprAction = null;
			Action setInitialWorkflowFieldsAction = null;
			foreach (Event e in form.Events)
			{
				if (e.EventType == EventType.State &&
					string.Equals(e.Name, "Init", StringComparison.OrdinalIgnoreCase))
				{
					initEvent = e;
					break;
				}
			}

			if (initEvent == null)
			{
				initEvent = new Event();
				initEvent.Name = "Init";
				initEvent.SourceType = EventSourceType.Parent;
				initEvent.SourceGuid = form.Guid;
				// A newly created Init event goes to position 0 so it comes before every other
				// form event.
				form.Events.Insert(0, initEvent);
			}
			else
			{
				foreach (Handler h in initEvent.Handlers)
				{
					foreach (Action a in h.Actions)
					{
						// The root handler is the first handler that contains either action.
						// Scanning stops after that handler, so an action of the other kind in a
						// later handler is not seen and gets added to the root handler.
						if (rootHandler == null)
						{
							if (a.ActionType == ActionType.LoadFormExpression ||
								a.ActionType == ActionType.SetInitialWorkflowFields)
							{
								rootHandler = h;
							}
						}

						switch (a.ActionType)
						{
							case ActionType.LoadFormExpression:
								loadFormExprAction = a;
								break;
							case ActionType.SetInitialWorkflowFields:
								setInitialWorkflowFieldsAction = a;
								break;
						}
					}

					if (rootHandler != null)
					{
						break;
					}
				}

				// If no handler has either action, the first existing handler is used as the root.
				if (rootHandler == null && initEvent.Handlers.Count > 0)
				{
					rootHandler = initEvent.Handlers[0];
				}
			}

			if (rootHandler == null)
			{
				// This covers a newly created event or an existing Init event with no handlers.
				rootHandler = initEvent.Handlers.Add();
			}

			if (loadFormExprAction == null)
			{
				loadFormExprAction = new Action();
				loadFormExprAction.ActionType = ActionType.LoadFormExpression;
				loadFormExprAction.ExecutionType = ActionExecutionType.Local;
				// It is inserted at index 0 so it comes ahead of any existing actions, while
				// SetInitialWorkflowFields below is appended at the end.
				rootHandler.Actions.Insert(0, loadFormExprAction);
			}

			if (setInitialWorkflowFieldsAction == null)
			{
				setInitialWorkflowFieldsAction = new Action();
				setInitialWorkflowFieldsAction.ActionType = ActionType.SetInitialWorkflowFields;
				setInitialWorkflowFieldsAction.ExecutionType = ActionExecutionType.Local;
				rootHandler.Actions.Add(setInitialWorkflowFieldsAction);
			}
		}

		/// <summary>
		/// For each typed control that has no control-sourced State event yet, this builds a new
		/// state event named after its type's DefaultEvent. For example, a type with a
		/// ControlExpression property and a ValidationMethod gets LoadFormExpression,
		/// SetInitialWorkflowFields and SetControlReadOnly, in that order.
		/// </summary>
		private void FixSystemControlEvents(Form form)
		{
			IDictionary<string, ControlTypeInfo> controlTypeMap;

			// The manager is disposed once the type list is read. ToDictionary throws if two type
			// names differ only in case, because the comparer ignores case.
			using (var api = new FormsManager {Connection = _connection})
			{
				controlTypeMap = api.GetControlTypes("ALL").ControlTypes.ToDictionary(x => x.Name, x => x, StringComparer.OrdinalIgnoreCase);
			}

			// This is a snapshot list, so events appended to form.Events later in this method are
			// not in it.
			var events = form.Events.Cast<Event>().Where(x => x.EventType == EventType.State && x.SourceType == EventSourceType.Control).ToList();

			var controlTypeCache = new Dictionary<string, ControlTypeInfo>(StringComparer.OrdinalIgnoreCase);

			var fixStateActionsForDefaultEvents = new Dictionary<Tuple<Guid, string>, List<ActionType>>();
			foreach (Control control in form.Controls)
			{
				if (string.IsNullOrEmpty(control.Type))
				{
					continue;
				}

				// Does it already have an event defined for it?
				if (events.FirstOrDefault(x => x.SourceGuid == control.Guid) != null)
				{
					continue;
				}

				string controlType = control.Type;
				ControlTypeInfo info;
				// The cache ignores case and also stores null results, so an unknown type is
				// looked up only once. _infoProvider takes precedence, and the server map is used
				// only when it returns nothing.
				if (!controlTypeCache.TryGetValue(controlType, out info))
				{
					info = _infoProvider?.GetControlType(controlType);

					if (info == null)
					{
						controlTypeMap.TryGetValue(controlType, out info);
					}

					controlTypeCache[controlType] = info;
				}

				// An unknown type (info null) or a type with no DefaultEvent produces no entry.
				if (!string.IsNullOrEmpty(info?.DefaultEvent))
				{
					// Get/ initialise some info for this control
					var controlKey = new Tuple<Guid, string>(control.Guid, info.DefaultEvent);
					var actionTypes = new List<ActionType>();
					// The key pairs the control Guid with the event name. A repeated Guid with the
					// same default event overwrites the earlier list.
					fixStateActionsForDefaultEvents[controlKey] = actionTypes;

					bool responds = false;
					// Any property whose ID is ControlExpression, in any letter case, marks the
					// control as responding.
					foreach (var prop in info.ControlTypeProperties)
					{
						if (string.Equals(prop.ID, "ControlExpression", StringComparison.OrdinalIgnoreCase))
						{
							responds = true;
						}
					}
					if (responds)
					{
						actionTypes.Add(ActionType.LoadFormExpression);
					}

					actionTypes.Add(ActionType.SetInitialWorkflowFields);
					if (!string.IsNullOrEmpty(info.ValidationMethod))
					{
						actionTypes.Add(ActionType.SetControlReadOnly);
					}
				}
			}

			foreach (var stateActionAndKey in fixStateActionsForDefaultEvents)
			{
				if (stateActionAndKey.Value.Count == 0)
				{
					continue;
				}

				Guid controlGuid = stateActionAndKey.Key.Item1;
				string eventName = stateActionAndKey.Key.Item2;

				var controlStateEvent = events.FirstOrDefault(x => x.SourceGuid == controlGuid && string.Equals(x.Name, eventName, StringComparison.OrdinalIgnoreCase));
				if (controlStateEvent == null)
				{
					// The new event gets one handler whose actions follow the order of the list
					// built above.
					controlStateEvent = new Event();
					controlStateEvent.Name = eventName;
					controlStateEvent.SourceType = EventSourceType.Control;
					controlStateEvent.SourceGuid = controlGuid;
					Handler handler = controlStateEvent.Handlers.Add();
					foreach (var actionType in stateActionAndKey.Value)
					{
						Action action = new Action();
						action.ActionType = actionType;
						action.ExecutionType = ActionExecutionType.Local;
						// Only the expression and read-only actions are bound to the control
						// through ControlID, and SetInitialWorkflowFields gets no properties.
						if (actionType == ActionType.LoadFormExpression || actionType == ActionType.SetControlReadOnly)
						{
							action.Properties.Set("ControlID", controlGuid);
						}
						handler.Actions.Add(action);
					}

					// Created events are appended after all existing form events.
					form.Events.Add(controlStateEvent);
				}
			}
		}

		/// <summary>
		/// Version 23: HTMLEditor controls on forms or views that lack SanitizeHtml get it set to
		/// "false". An item that is neither type is left unchanged.
		/// </summary>
		private void UpgradeToVersion23(IBaseNamedObject item)
		{
			if (item is Form form)
			{
				AddDefaultSantiseHtmlPropertyToRichTextControls(form.Controls);
			}

			if (item is View view)
			{
				AddDefaultSantiseHtmlPropertyToRichTextControls(view.Controls);
			}
		}

		/// <summary>
		/// An existing SanitizeHtml value, whatever it is, is kept. Only the controls in the
		/// collection passed in are visited.
		/// </summary>
		private void AddDefaultSantiseHtmlPropertyToRichTextControls(ControlCollection controls)
		{
			foreach (Control control in controls)
			{
				if (string.Equals(control.Type, "HTMLEditor", StringComparison.OrdinalIgnoreCase) &&
					control.Properties.Get("SanitizeHtml") == null)
				{
					control.Properties.Set("SanitizeHtml", "false");
				}
			}
		}

		/// <summary>
		/// The cast throws InvalidCastException when the item does not implement IStateContainer.
		/// </summary>
		private void UpgradeToVersion24(IBaseNamedObject item)
		{
			FixIncorrectlyUpgradedScpExpressionMappings((IStateContainer)item);
		}

		/// <summary>
		/// Visits every handler of every event in every state and hands it to the handler overload.
		/// </summary>
		private void FixIncorrectlyUpgradedScpExpressionMappings(IStateContainer stateContainer)
		{
			foreach (State state in stateContainer.States)
			{
				foreach (Event stateEvent in state.Events)
				{
					foreach (Handler handler in stateEvent.Handlers)
					{
						FixIncorrectlyUpgradedScpExpressionMappings(handler);
					}
				}
			}
		}

		/// <summary>
		/// Branch handlers of IfFormMode actions are processed recursively. Otherwise only
		/// ClientOnlyFunction actions with a ControlID property and DesignTemplate
		/// "SetControlProperties" are examined.
		/// </summary>
		private void FixIncorrectlyUpgradedScpExpressionMappings(Handler handler)
		{
			foreach (Action action in handler.Actions)
			{
				if (action.ActionType == ActionType.IfFormMode)
				{
					foreach (Handler innerHandler in action.Handlers)
					{
						FixIncorrectlyUpgradedScpExpressionMappings(innerHandler);
					}

					continue;
				}

				if (action.ActionType != ActionType.ClientOnlyFunction)
				{
					continue;
				}

				if (!action.Properties.Contains("ControlID"))
				{
					continue;
				}

				if (string.Equals(action.Properties["DesignTemplate"], "SetControlProperties", StringComparison.OrdinalIgnoreCase))
				{
					foreach (Mapping mapping in action.Parameters)
					{
						// A mapping qualifies only when it is Custom, has an empty SourceValue,
						// comes from "Sources" and targets ControlExpression. Only its SourceType
						// changes, to FormConstant.
						if (mapping.SourceType == MappingSourceType.Custom
							&& string.IsNullOrEmpty(mapping.SourceValue)
							&& string.Equals(mapping.SourceID, "Sources", StringComparison.OrdinalIgnoreCase)
							&& string.Equals(mapping.TargetID, "ControlExpression", StringComparison.OrdinalIgnoreCase))
						{
							// Finally, fix it.
							mapping.SourceType = MappingSourceType.FormConstant;
						}
					}
				}
			}
		}

		/// <summary>
		/// Version 25: the cast to IStateContainer throws InvalidCastException for items that do
		/// not implement it.
		/// </summary>
		private void UpgradeToVersion25(IBaseNamedObject item)
		{
			AddOldExportToExcelDefaultBehavior((IStateContainer)item);
		}

		private void AddOldExportToExcelDefaultBehavior(IStateContainer stateContainer)
		{
			foreach (State state in stateContainer.States)
			{
				foreach (Event stateEvent in state.Events)
				{
					foreach (Handler handler in stateEvent.Handlers)
					{
						AddOldExportToExcelDefaultBehavior(handler); 
					}
				}
			}
		}

		/// <summary>
		/// Walks handlers the same way as the version 24 fix, recursing into IfFormMode branches.
		/// </summary>
		private void AddOldExportToExcelDefaultBehavior(Handler handler)
		{
			foreach (Action action in handler.Actions)
			{
				if (action.ActionType == ActionType.IfFormMode)
				{
					foreach (Handler h in action.Handlers)
					{
						AddOldExportToExcelDefaultBehavior(h);
					}

					continue;
				}

				// Only a ListExportExcel server call with no parameters and no results qualifies.
				// Once the mapping is added, Parameters is no longer empty, so running this again
				// adds nothing.
				if (action.ActionType == ActionType.CallServerMethod
					&& action.Properties.Contains("Method")
					&& string.Equals(action.Properties["Method"], "ListExportExcel", StringComparison.InvariantCultureIgnoreCase)
					&& action.Parameters.Count == 0
					&& action.Results.Count == 0)
				{
					// Upgrade to replicate the original behaviour.
					var upgradedMapping = new Mapping();
					// The mapping sets the AllPages list parameter to the constant "false".
					upgradedMapping.TargetType = MappingTargetType.ListParameter;
					upgradedMapping.TargetID = "AllPages";
					upgradedMapping.TargetName = "AllPages";
					upgradedMapping.TargetDisplayName = "All Pages";
					upgradedMapping.SourceType = MappingSourceType.FormConstant;
					upgradedMapping.SourceID = "Sources";
					upgradedMapping.SourceValue = "false";
					action.Parameters.Add(upgradedMapping);
				}
			}
		}

		/// <summary>
		/// Version 26 applies the same default as version 23, but to DataLabel controls.
		/// </summary>
		private void UpgradeToVersion26(IBaseNamedObject item)
		{
			if (item is Form form)
			{
				AddDefaultSantiseHtmlPropertyToDataLabelControls(form.Controls);
			}

			if (item is View view)
			{
				AddDefaultSantiseHtmlPropertyToDataLabelControls(view.Controls);
			}
		}

		/// <summary>
		/// Controls that already carry SanitizeHtml keep their value.
		/// </summary>
		private void AddDefaultSantiseHtmlPropertyToDataLabelControls(ControlCollection controls)
		{
			foreach (Control control in controls)
			{
				if (string.Equals(control.Type, "DataLabel", StringComparison.OrdinalIgnoreCase) &&
					control.Properties.Get("SanitizeHtml") == null)
				{
					control.Properties.Set("SanitizeHtml", "false");
				}
			}
		}

		/// <summary>
		/// Version 27 changes views only. Comparisons on property values are exact and
		/// case-sensitive, so "False" does not match "false".
		/// </summary>
		private void UpgradeToVersion27(IBaseNamedObject item)
		{
			if (item is View view)
			{
				foreach (Control control in view.Controls)
				{
					if (string.Equals(control.Type, "FilePostBack", StringComparison.OrdinalIgnoreCase))
					{
						var showInfo = control.Properties.Get("ShowInformation");
						if (showInfo != null && !string.IsNullOrEmpty(showInfo.Value) && showInfo.Value == "false")
						{
							var width = control.Properties.Get("Width");
							// A FilePostBack control with ShowInformation "false" loses its Width
							// only when the width is exactly "54px".
							if (width != null && !string.IsNullOrEmpty(width.Value) && width.Value == "54px")
							{
								control.Properties.Remove("Width");
							}
						}
					}
					else if (string.Equals(control.Type, "ImagePostBack", StringComparison.OrdinalIgnoreCase))
					{
						var showInfo = control.Properties.Get("ShowInformation");
						if (showInfo != null && !string.IsNullOrEmpty(showInfo.Value) && showInfo.Value == "false")
						{
							var width = control.Properties.Get("Width");
							if (width != null && !string.IsNullOrEmpty(width.Value))
							{
								var thumbnailSize = control.Properties.Get("ThumbnailSize");
								if (thumbnailSize != null && !string.IsNullOrEmpty(thumbnailSize.Value))
								{
									// Width is removed only when it matches the size table. For
									// example, "medium" with "70px" is removed, while "medium"
									// with "54px" is kept.
									if ((thumbnailSize.Value == "verysmall" && width.Value == "38px") ||
										(thumbnailSize.Value == "small" && width.Value == "54px") ||
										(thumbnailSize.Value == "medium" && width.Value == "70px") ||
										(thumbnailSize.Value == "large" && width.Value == "86px") ||
										(thumbnailSize.Value == "verylarge" && width.Value == "150px"))
									{
										control.Properties.Remove("Width");
									}
								}
								else if (width.Value == "54px")
								{
									control.Properties.Remove("Width");
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Version 28 changes views only. File and image post-back controls, matched
		/// case-insensitively, get a default watermark.
		/// </summary>
		private void UpgradeToVersion28(IBaseNamedObject item)
		{
			if (item is View view)
			{
				foreach (Control control in view.Controls)
				{
					if (string.Equals(control.Type, "FilePostBack", StringComparison.OrdinalIgnoreCase)
							|| string.Equals(control.Type, "ImagePostBack", StringComparison.OrdinalIgnoreCase))
					{
						ApplyDefaultWatermarkValue(control);
					}
				}
			}
		}

		/// <summary>
		/// A missing or empty WatermarkText leads to a new property being added. Its text is chosen
		/// by an exact, case-sensitive check on the control type.
		/// </summary>
		private void ApplyDefaultWatermarkValue(Control control)
		{
			Property watermarkTextProperty = control.Properties.Get("WatermarkText");
			if (watermarkTextProperty == null || string.IsNullOrEmpty(watermarkTextProperty.Value))
			{
				watermarkTextProperty = new Property();
				watermarkTextProperty.Name = "WatermarkText";
				if (control.Type == "FilePostBack")
				{
					watermarkTextProperty.Value = "Click here to attach a file";
				}
				else if (control.Type == "ImagePostBack")
				{
					watermarkTextProperty.Value = "Click here to attach an image";
				}

				control.Properties.Add(watermarkTextProperty);
			}
		}

		/// <summary>
		/// Version 29 covers items that are neither system nor internal, and skips any whose Guid
		/// is in the broken lists. The Guid is looked up by its upper-case string form.
		/// </summary>
		private void UpgradeToVersion29(IBaseNamedObject item)
		{
			if (item is Form form)
			{
				if (!form.IsSystem && !form.IsInternal)
				{
					if (!_upgradeToVersion29BrokenSystemFormGuids.Contains(form.Guid.ToString().ToUpperInvariant()))
					{
						UpdateAllowTranslations(form.Translations, form.Properties);
					}
				}
			}

			if (item is View view)
			{
				if (!view.IsSystem && !view.IsInternal)
				{
					if (!_upgradeToVersion29BrokenSystemViewGuids.Contains(view.Guid.ToString().ToUpperInvariant()))
					{
						UpdateAllowTranslations(view.Translations, view.Properties);
					}
				}
			}
		}

		/// <summary>
		/// AllowTranslations is added only when there are no translations and the property is
		/// absent, so an existing value is never overwritten.
		/// </summary>
		private void UpdateAllowTranslations(TranslationCollection translations, PropertyCollection properties)
		{
			if (!HasTranslations(translations) &&
				!properties.Contains("AllowTranslations"))
			{
				// bool.ToString yields "False", with a capital F.
				properties.Add("AllowTranslations", false.ToString());
			}
		}

		private bool HasTranslations(TranslationCollection translations)
		{
			return translations.Count > 0;
		}

		/// <summary>
		/// Version 30 selects exactly the items that version 29 skipped: system, internal or
		/// listed-broken definitions.
		/// </summary>
		private void UpgradeToVersion30(IBaseNamedObject item)
		{
			// Catches system, internal and known broken definitions so that they allow translations.
			// Only perform an upgrade action if required.
			if (item is Form form)
			{
				if (form.IsSystem || form.IsInternal || _upgradeToVersion29BrokenSystemFormGuids.Contains(form.Guid.ToString().ToUpperInvariant()))
				{
					UpdateAllowTranslationsForSystem(form.Properties);
				}
			}

			if (item is View view)
			{
				if (view.IsSystem || view.IsInternal || _upgradeToVersion29BrokenSystemViewGuids.Contains(view.Guid.ToString().ToUpperInvariant()))
				{
					UpdateAllowTranslationsForSystem(view.Properties);
				}
			}
		}

		/// <summary>
		/// Does nothing when AllowTranslations is absent. The check is ordinal, so "True" or
		/// "False" is rewritten to "true".
		/// </summary>
		private void UpdateAllowTranslationsForSystem(PropertyCollection properties)
		{
			if (properties.Contains("AllowTranslations"))
			{
				if (properties.GetString("AllowTranslations", "") != "true")
				{
					properties.Set("AllowTranslations", "true");
				}
			}
		}

		/// <summary>
		/// Version 31 decodes XML-encoded event translations on forms and views.
		/// </summary>
		private void UpgradeToVersion31(IBaseNamedObject item)
		{
			if (item is Form form)
			{
				UnencodeTranslations(form.Translations);
			}

			if (item is View view)
			{
				UnencodeTranslations(view.Translations);
			}
		}

		/// <summary>
		/// Handles event translations and "[[REMOVE]]" hints, and returns at once for a null or
		/// empty collection.
		/// </summary>
		private void UnencodeTranslations(TranslationCollection translations)
		{
			if (translations == null || translations.Count == 0)
			{
				return;
			}

			// The loop walks a copied list, so Add and Remove on the collection during the loop do
			// not break enumeration.
			foreach (SourceCode.Forms.Authoring.Translation translation in translations.Cast<SourceCode.Forms.Authoring.Translation>().ToList())
			{
				if (string.IsNullOrEmpty(translation.Direction))
				{
					continue;
				}

				bool isRemoveHint = string.Equals(translation.Direction, "[[REMOVE]]", StringComparison.OrdinalIgnoreCase);

				// Process Event translations only.
				if (translation.Direction.IndexOf("Event:", StringComparison.OrdinalIgnoreCase) < 0 &&
					!isRemoveHint)
				{
					continue;
				}

				// Empty or null values are passed through undecoded; for example "a &amp; b"
				// decodes to "a & b", and any value that decodes to itself is left untouched
				// below.
				string decodedValue = string.IsNullOrEmpty(translation.Value) ? translation.Value : Authoring.XmlHelper.XmlDecode(translation.Value);
				string decodedTemplateValue = string.IsNullOrEmpty(translation.TemplateValue) ? translation.TemplateValue : Authoring.XmlHelper.XmlDecode(translation.TemplateValue);

				if (isRemoveHint)
				{
					// Only process Removes.
					if (!string.IsNullOrEmpty(translation.Value) && !string.Equals(decodedValue, translation.Value, StringComparison.Ordinal))
					{
						// We have a decoded value that differs from the original.
						// Create a brand new Removed with the decoded value so it has the correct key.
						string newKey = Translator.GetHash(decodedValue);
						// The key check covers all translations, including ones added earlier in
						// this loop. The original remove hint is kept alongside the new one.
						if (!translations.Cast<SourceCode.Forms.Authoring.Translation>().Any(t => string.Equals(t.Key, newKey, StringComparison.Ordinal)))
						{
							translations.Add(new Authoring.Translation(newKey, decodedValue, translation.Direction));
						}
					}
				}
				else
				{
					// Only process regular hints.

					bool valueChanged = false;

					// First, ensure that we replace the translations' values with unencoded versions.
					// Note that only one translation can have a given value.
					if (!string.IsNullOrEmpty(translation.Value) && !string.Equals(decodedValue, translation.Value, StringComparison.Ordinal))
					{
						// We will be renaming this translation to its unencoded value.
						if (translations.Cast<SourceCode.Forms.Authoring.Translation>().Any(t => !string.IsNullOrEmpty(t.Direction) && string.Equals(t.Value, decodedValue, StringComparison.Ordinal)))
						{
							// This translation we've decoded already exists, so we can just remove this one,
							// as it's not fixable by decoding in-place.
							translations.Remove(translation);
							continue;
						}
						else
						{
							// We can modify this translation in-place.
							translation.Value = decodedValue;
							valueChanged = true;
						}
					}

					// Now do the same for the Template Value.
					if (!string.IsNullOrEmpty(translation.TemplateValue) && !string.Equals(decodedTemplateValue, translation.TemplateValue, StringComparison.Ordinal))
					{
						// The template text is decoded in place, and no duplicate check is made.
						translation.TemplateValue = decodedTemplateValue;
						valueChanged = true;
					}

					// Now if necessary, regenerate the key.
					if (valueChanged && string.IsNullOrEmpty(translation.TemplateValue))
					{
						// The key is rehashed from the decoded Value only when there is no
						// template value. For example, Value "a &amp; b" with no template becomes
						// "a & b" and gets the key GetHash("a & b").
						translation.Key = Translator.GetHash(translation.Value);
					}
				}
			}
		}

		#region Static Methods

		// For upgrade purposes, the definition must be the same version as the
		// form manager to convert from a previous version. Otherwise, the
		// definition will either be a newer version or an invalid version and
		// should not be converted.
		private static bool IsVersionValid(int definitionVersion)
		{
			// A definition one above Global.VERSION fails. Any value at or below it passes,
			// including zero or negative values.
			return (definitionVersion <= Authoring.Global.VERSION);
		}

		/// <summary>
		/// Determine if the view has the resolving event for the specified control.
		/// </summary>
		/// <param name="view">The view.</param>
		/// <param name="control">The control.</param>
		/// <returns>Returns true if event exists; otherwise, returns false.</returns>
		private static bool HasResolvingEvent(View view, Control control)
		{
			if (view == null)
			{
				throw new ArgumentNullException(nameof(view));
			}

			if (control == null)
			{
				throw new ArgumentNullException(nameof(control));
			}

			// Any event from this control named exactly "Resolving" counts, whatever its type. The
			// name check is ordinal and case-sensitive.
			foreach (Event stateEvent in view.Events)
			{
				if (stateEvent.SourceGuid == control.Guid &&
					stateEvent.Name == "Resolving")
				{
					return true;
				}
			}

			return false;
		}

		#endregion
	}
}
