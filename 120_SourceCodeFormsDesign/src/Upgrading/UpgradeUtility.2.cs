/*
 * Turns Form or View XML into authoring objects and brings items saved with older API versions up
 * to the current version or a set cap. Load parses the XML, caches the result in Upgraded by the
 * item's Guid, checks the saved version, then walks a table of version steps and runs each step
 * newer than the saved version, stopping at the cap. Each step picks its work from the item's type
 * (Form, View or a container interface) and calls repair helpers in a fixed order. Some steps read
 * instance state, such as the data type table or the info provider, while the others are static.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Design.Properties;
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.Forms.Design.Upgrading
{
	internal partial class UpgradeUtility : IDisposable
	{
		/// <summary>
		/// A null maxUpgradeVersion makes Load upgrade as far as Global.VERSION. A value stops the
		/// walk after the first step whose key reaches it. The info provider is kept for the
		/// version 21 step.
		/// </summary>
		internal UpgradeUtility(BaseAPIConnection connection, IInfoProvider infoProvider, int? maxUpgradeVersion = null) : this(connection)
		{
			_infoProvider = infoProvider;
			_maxUpgradeVersion = maxUpgradeVersion;
		}

		internal Form LoadForm(string xml)
		{
			if (xml == null) {
				throw new ArgumentNullException(nameof(xml));
			}

			bool isUpgraded;
			return LoadForm(xml, out isUpgraded);
		}

		/// <summary>
		/// isUpgraded tells whether the saved version was below the upgrade target. On a repeat
		/// load of the same Guid it comes from the cache.
		/// </summary>
		internal Form LoadForm(string xml, out bool isUpgraded)
		{
			if (xml == null) {
				throw new ArgumentNullException(nameof(xml));
			}

			// The cast holds because isForm set to true makes Load parse into a Form.
			return (Form)Load(xml, true, out isUpgraded);
		}

		internal View LoadView(string xml)
		{
			bool isUpgraded;
			return LoadView(xml, out isUpgraded);
		}

		internal View LoadView(string xml, out bool isUpgraded)
		{
			// There is no null check here, but Load itself throws ArgumentNullException for null
			// xml.
			return (View)Load(xml, false, out isUpgraded);
		}

		IBaseNamedObject Load(string xml, bool isForm, out bool isUpgraded)
		{
			if (xml == null) {
				throw new ArgumentNullException(nameof(xml));
			}

			isUpgraded = false;
			int xmlVersion;
			IBaseNamedObject item;
			if (isForm) {
				var form = new Form();
				// FromXml returns the API version the XML was saved with through xmlVersion, and
				// that value decides which steps run below.
				form.FromXml(xml, true, out xmlVersion);
				item = form;
			} else {
				var view = new View();
				view.FromXml(xml, true, out xmlVersion);
				item = view;
			}

			Tuple<IBaseNamedObject, bool> tuple;
			// The cache is keyed by the parsed item's Guid. A second load of XML with the same
			// Guid returns the first item and its flag, throws away the object just parsed and
			// does not check its version.
			if (!Upgraded.TryGetValue(item.Guid, out tuple)) {
				if (!IsVersionValid(xmlVersion)) {
					// The version is checked only on first load, and an invalid one throws before
					// anything is cached.
					throw new ArgumentException(string.Format(Resources.ErrorInvalidVersion, xmlVersion, Global.VERSION), nameof(xml));
				}

				tuple = new Tuple<IBaseNamedObject, bool>(item, false);

				// The entry is stored with false before any step runs. A lookup for this Guid made
				// while the steps run therefore finds the item in its partly upgraded state
				// instead of parsing it again.
				Upgraded[item.Guid] = tuple;

				// Each step is keyed by the version it upgrades to. Versions with no entry here,
				// such as Eight and Eighteen, have no step of their own.
				var upgradeActions = new Dictionary<ApiVersion, Action<IBaseNamedObject>> {
					{ ApiVersion.Two, UpgradeToVersion2 },
					{ ApiVersion.Three, UpgradeToVersion3 },
					{ ApiVersion.Four, UpgradeToVersion4 },
					{ ApiVersion.Five, UpgradeToVersion5 },
					{ ApiVersion.Six, UpgradeToVersion6 },
					{ ApiVersion.Seven, UpgradeToVersion7 },
					{ ApiVersion.Nine, UpgradeToVersion9 },
					{ ApiVersion.Ten, UpgradeToVersion10 },
					{ ApiVersion.Eleven, UpgradeToVersion11 },
					{ ApiVersion.Twelve, UpgradeToVersion12 },
					{ ApiVersion.Thirteen, UpgradeToVersion13 },
					{ ApiVersion.Fourteen, UpgradeToVersion14 },
					{ ApiVersion.Fifteen, UpgradeToVersion15 },
					{ ApiVersion.Sixteen, UpgradeToVersion16 },
					{ ApiVersion.Seventeen, UpgradeToVersion17 },
					{ ApiVersion.Nineteen, UpgradeToVersion19 },
					{ ApiVersion.Twenty, UpgradeToVersion20 },
					{ ApiVersion.TwentyOne, UpgradeToVersion21 },
					{ ApiVersion.TwentyTwo, UpgradeToVersion22 },
					{ ApiVersion.TwentyThree, UpgradeToVersion23 },
					{ ApiVersion.TwentyFour, UpgradeToVersion24 },
					{ ApiVersion.TwentyFive, UpgradeToVersion25 },
					{ ApiVersion.TwentySix, UpgradeToVersion26 },
					{ ApiVersion.TwentySeven, UpgradeToVersion27 },
					{ ApiVersion.TwentyEight, UpgradeToVersion28 },
					{ ApiVersion.TwentyNine, UpgradeToVersion29 },
					{ ApiVersion.Thirty, UpgradeToVersion30 },
					{ ApiVersion.ThirtyOne, UpgradeToVersion31 },
				};

				// The target is the constructor's cap if one was given, otherwise the current
				// Global.VERSION.
				var maxVersion = _maxUpgradeVersion ?? Global.VERSION;
				foreach (var upgrade in upgradeActions) {
					var upgradeOrder = (int)upgrade.Key;
					var version = upgrade.Value;
					// A step runs only if the saved version is below its key. For example, with
					// xmlVersion 5 a step keyed 5 is skipped and a step keyed 6 runs.
					if (xmlVersion < upgradeOrder) {
						version(item);
					}

					// The cap is checked after the step, so a step keyed exactly at the cap still
					// runs and nothing keyed higher does. Even a cap below the first key lets that
					// first step run when the item is older.
					if (upgradeOrder >= maxVersion) {
						break;
					}
				}

				// The flag compares the saved version with the target and does not track whether
				// any step ran. XML already at or above the target reports false.
				isUpgraded = xmlVersion < maxVersion;
				tuple = new Tuple<IBaseNamedObject, bool>(item, isUpgraded);

				// Replaces the placeholder entry with the final flag.
				Upgraded[item.Guid] = tuple;
			}

			// Fresh loads and cached loads both return through the tuple.
			isUpgraded = tuple.Item2;
			return tuple.Item1;
		}

		/// <summary>
		/// Dispatches on the concrete type, and an item that is neither Form nor View is left
		/// unchanged. Most later steps follow the same pattern.
		/// </summary>
		static void UpgradeToVersion2(IBaseNamedObject item)
		{
			var form = item as Form;
			if (form != null) {
				UpgradeToVersion2(form);
				return;
			}

			var view = item as View;
			if (view != null) {
				UpgradeToVersion2(view);
			}
		}

		// Add the DisplayName property to Forms to XML that doesn't support it
		static void UpgradeToVersion2(Form form)
		{
			// Only a null or empty display name is filled, so a name that is already set is kept.
			if (string.IsNullOrEmpty(form.DisplayName)) {
				form.DisplayName = form.Name;
			}
		}

		// Add the DisplayName property to Views in XML that doesn't support it
		static void UpgradeToVersion2(View view)
		{
			if (string.IsNullOrEmpty(view.DisplayName)) {
				view.DisplayName = view.Name;
			}

			// Each Picker bound to an object and method gains a system Resolving event. Its
			// handler invokes that method and maps the object result into the control's field.
			foreach (Control control in view.Controls) {
				if (control.Type.Equals("Picker") && control.Properties.Contains("AssociationSO")) {
					var objectId = control.Properties["AssociationSO"];
					var methodName = control.Properties["AssociationMethod"];
					// Both properties must be non-empty. Pickers that HasResolvingEvent reports as
					// already having such an event are skipped, so no duplicate event is added.
					if (!string.IsNullOrEmpty(objectId) && !string.IsNullOrEmpty(methodName) && !HasResolvingEvent(view, control)) {
						// Create mapping
						var resultMapping = new Mapping {
							SourceID = objectId,
							SourceType = MappingSourceType.SmartObjectResult,
							TargetID = control.Guid.ToString(),
							TargetType = MappingTargetType.ControlField
						};

						// Create handler
						var handler = new Handler();
						handler.Properties.Add("Location", "view");

						var action = new Authoring.Eventing.Action {
							ActionType = ActionType.Invoke,
							ExecutionType = ActionExecutionType.SynchronousUI
						};

						action.Properties.Add("Location", "View");
						// The action and the event refer to the control and the view by Guid,
						// which ties the rule to this picker on this view.
						action.Properties.Add("ControlID", control.Guid);
						action.Properties.Add("Method", methodName);
						action.Properties.Add("ViewID", view.Guid);
						action.Properties.Add("ObjectID", objectId);

						action.Results.Add(resultMapping);
						handler.Actions.Add(action);

						// Create event
						var resEvent = new Event {
							EventType = EventType.System
						};
						resEvent.Name = "Resolving";
						resEvent.SourceGuid = control.Guid;
						resEvent.SourceType = EventSourceType.Control;
						resEvent.Properties.Add("ViewID", view.Guid);
						// The rule name is built from the control name, so a control named
						// Customer yields "Customer is Resolving".
						resEvent.Properties.Add("RuleName", string.Format("{0} is Resolving", control.Name));
						resEvent.Properties.Add("Location", "View");
						resEvent.Handlers.Add(handler);

						// Add event to view
						view.Events.Add(resEvent);
					}
				}
			}
		}

		void UpgradeToVersion3(IBaseNamedObject item)
		{
			var form = item as Form;
			if (form != null) {
				UpgradeToVersion3(form);
				return;
			}

			var view = item as View;
			if (view != null) {
				UpgradeToVersion3(view);
			}
		}

		void UpgradeToVersion3(Form form)
		{
			// The data type table is filled on the first version 3 step this instance runs and is
			// then reused for later items.
			if (_controlTypeDataTypeInitialValue == null) {
				PopulateDataTypeControlTypes();
			}

			if (string.IsNullOrEmpty(form.DisplayName)) {
				form.DisplayName = form.Name;
			}

			// Optimize data types for input controls
			foreach (Control control in form.Controls) {
				var type = GetControlInitialDataType(control.Type);
				// An existing DataType is never overwritten. Only controls whose type has an
				// initial data type and that lack a DataType get one.
				if (!string.IsNullOrEmpty(type) && string.IsNullOrEmpty(control.Properties["DataType"])) {
					control.Properties["DataType"] = type;
				}
			}

			ApplyTFS269276(form);

			// TFS 477163 - Remove any encoded '&lt;br&gt;' to be more compatible with the API
			// TFS 477328 - Remove the CDATA from property values
			Apply_TFS477163ReplaceEncodedBRWithNewlines_TFS477328RemoveCDATAFromProperties(form.States);
		}

		void UpgradeToVersion3(View view)
		{
			if (_controlTypeDataTypeInitialValue == null) {
				PopulateDataTypeControlTypes();
			}

			if (string.IsNullOrEmpty(view.DisplayName)) {
				view.DisplayName = view.Name;
			}

			foreach (Control control in view.Controls) {
				// Renaming happens before the data type lookup, so a File control is looked up as
				// FilePostBack and an Image control as ImagePostBack. The Form step does not
				// rename these types.
				if (control.Type.Equals("File")) {
					//Set file control to new FilePostBack control type
					control.Type = "FilePostBack";
				} else if (control.Type.Equals("Image")) {
					//Set image control to new ImagePostBack control type
					control.Type = "ImagePostBack";
				}

				var type = GetControlInitialDataType(control.Type);
				if (!string.IsNullOrEmpty(type)) {
					// Optimize data types for input controls
					if (string.IsNullOrEmpty(control.Properties["DataType"])) // Newly created control - set default data type
					{
						control.Properties["DataType"] = type;
					}
				}
			}

			// TFS 477163 - Remove any encoded '&lt;br&gt;' to be more compatible with the API
			// TFS 477328 - Remove the CDATA from property values
			Apply_TFS477163ReplaceEncodedBRWithNewlines_TFS477328RemoveCDATAFromProperties(view.States);
		}

		void UpgradeToVersion4(IBaseNamedObject item)
		{
			var form = item as Form;
			if (form != null) {
				UpgradeToVersion4(form);
				return;
			}

			var view = item as View;
			if (view != null) {
				UpgradeToVersion4(view);
			}
		}

		static void UpgradeToVersion4(View view)
		{
			// Changed format of "FixedListItems" property from text/delimited format to JSON
			foreach (Control control in view.Controls) {
				if (control.Properties != null) {
					foreach (Property prop in control.Properties) {
						if (prop.Name == "FixedListItems") {
							// Every FixedListItems property on the control is converted in place.
							prop.Value = ConvertFixedListItemsToJsonFormat(prop.Value);
						}
					}
				}
			}

			// The same instance Guid clean-up also runs for forms here and again in the version 7
			// and 9 steps.
			Clear_Invalid_InstanceGuid(view);
		}

		static void UpgradeToVersion4(Form form)
		{
			// The mapping instance IDs are replaced before the invalid instance Guids are cleared.
			Replace_Mapping_SourceInstanceID_With_Correct_InstanceID(form);
			Clear_Invalid_InstanceGuid(form);
		}

		void UpgradeToVersion5(IBaseNamedObject item)
		{
			var form = item as Form;
			if (form != null) {
				UpgradeToVersion5(form);
				return;
			}

			var view = item as View;
			if (view != null) {
				UpgradeToVersion5(view);
			}
		}

		static void UpgradeToVersion5(View view)
		{
			foreach (Control control in view.Controls) {
				// These three display types get LiteralVal set to true when it is absent. A
				// control that already has LiteralVal keeps its value, whatever it is.
				if (control.Type == "Label" || control.Type == "DataLabel" || control.Type == "ListDisplay") {
					if (!control.Properties.Contains("LiteralVal")) {
						var literalValProp = new Property();
						literalValProp.Name = "LiteralVal";
						literalValProp.Value = "true";
						control.Properties.Add(literalValProp);
					}
				}
			}

			// After the controls, duplicate control expression Guids are fixed. The Form step
			// repeats both parts for its own controls and expressions.
			FixDuplicateControlExpressionGuids(view.Expressions);
		}

		static void UpgradeToVersion5(Form form)
		{
			foreach (Control control in form.Controls) {
				if (control.Type == "Label" || control.Type == "DataLabel" || control.Type == "ListDisplay") {
					if (!control.Properties.Contains("LiteralVal")) {
						var literalValProp = new Property();
						literalValProp.Name = "LiteralVal";
						literalValProp.Value = "true";
						control.Properties.Add(literalValProp);
					}
				}
			}

			FixDuplicateControlExpressionGuids(form.Expressions);
		}

		void UpgradeToVersion6(IBaseNamedObject item)
		{
			var form = item as Form;
			if (form != null) {
				UpgradeToVersion6(form);
				return;
			}

			var view = item as View;
			if (view != null) {
				UpgradeToVersion6(view);
			}
		}

		static void UpgradeToVersion6(View view)
		{
			Apply_Remap106ParametersInFiltersByNameInsteadOfGuid(view);
		}

		static void UpgradeToVersion6(Form form)
		{
			Apply_Remap106ParametersInFiltersByNameInsteadOfGuid(form);
		}

		void UpgradeToVersion7(IBaseNamedObject item)
		{
			// The state-level repairs run for any state container before the Form or View branch.
			// The Form branch then returns, so only one of the two type-specific parts applies.
			var container = item as IStateContainer;
			if (container != null) {
				UpdateWorkflowEvents(container.States);
				Clear_Invalid_InstanceGuid(container);
				UpdateWorkflowInstancesGridEventNames(container.States);
			}

			var form = item as Form;
			if (form != null) {
				Apply_CopyNameToDisplayName(form);
				UpdateSharePointDisplayForms(form);
				return;
			}

			var view = item as View;
			if (view != null) {
				Apply_CopyNameToDisplayName(view);
				RemoveSmoPropertiesForControlsWithStaticSources(view.Controls);
			}
		}

		void UpgradeToVersion9(IBaseNamedObject item)
		{
			var form = item as Form;
			if (form != null) {
				UpgradeToVersion9(form);
				return;
			}

			var view = item as View;
			if (view != null) {
				UpgradeToVersion9(view);
			}
		}

		void UpgradeToVersion9(Form form)
		{
			UpdateConditionExpressionsForWorkflowActivityDisplayName(form.States);
			RemoveAutoGeneratedMappings(form);
			UpdateInvalidFilterNodeNames(form.States);
			UpdateFilterItemSourceName(form.States);
			UpdateForEachHandlerFunctionParamaters(form.States);
			FixMissingInstanceGuidForViewControls(form.States);
			AddTargetPathTypeForSetControlProperties(form);
			FixSourcePathAndSourceInstanceIDsForAreaItemControlProperties(form);
			// Form events are checked against Guid.Empty here, while the View step passes its own
			// view.Guid.
			FixIncorrectViewIDsSpecifiedInParameterEvents(form.Events, Guid.Empty);
			AddMissingTargetSubFormGuidToMappingsInOpenSubAction(form.States);
			// This passes the form itself, while the View step passes null to the same helper.
			FixMissingSubFormGuidInMappingsUsingFormParameters(form.States, form);
			SyncAreaItemNameToControlName(form);
			RemoveEmptyMappingFromExecuteWorkflowAction(form.Events);
			FixSPReportViewGenerationRuleInstanceIDMapping(form);
			Clear_Invalid_InstanceGuid(form);
			FixMissingSubFormIDInActionViewParameterAndExpressionSourceMappingsInViewParameterEvents(form.Events);
			RemoveOrphanedValidationGroups(form.ValidationGroups, form.States);
		}

		void UpgradeToVersion9(View view)
		{
			UpdateConditionExpressionsForWorkflowActivityDisplayName(view.States);
			UpdateInvalidFilterNodeNames(view.States);
			UpdateFilterItemSourceName(view.States);
			UpdateForEachHandlerFunctionParamaters(view.States);
			UpdateSourceDetails(view);
			FixMissingInstanceGuidForViewControls(view.States);
			AddTargetPathTypeForSetControlProperties(view);
			FixSourcePathAndSourceInstanceIDsForAreaItemControlProperties(view);
			FixIncorrectViewIDsSpecifiedInParameterEvents(view.Events, view.Guid);
			AddMissingTargetSubFormGuidToMappingsInOpenSubAction(view.States);
			RemoveOrphanSources(view);
			FixMissingSubFormGuidInMappingsUsingFormParameters(view.States, null);
			FixMissingSubFormGuidForViewOpenActionMappingsUsingFormParameters(view);
			RemoveEmptyMappingFromExecuteWorkflowAction(view.Events);
			Clear_Invalid_InstanceGuid(view);
			FixMissingSubFormIDInActionViewParameterAndExpressionSourceMappingsInViewParameterEvents(view.Events);
			RemoveOrphanedValidationGroups(view.ValidationGroups, view.States);
		}

		void UpgradeToVersion10(IBaseNamedObject item)
		{
			var form = item as Form;
			if (form != null) {
				UpgradeToVersion10(form);
				return;
			}

			var view = item as View;
			if (view != null) {
				UpgradeToVersion10(view);
			}
		}

		void UpgradeToVersion10(Form form)
		{
			RemoveEmptyHandlers(form.States);
		}

		void UpgradeToVersion10(View view)
		{
			RemoveEmptyHandlers(view.States);
		}

		void UpgradeToVersion11(IBaseNamedObject item)
		{
			var form = item as Form;
			if (form != null) {
				// Only forms change at version 11, and views pass through untouched. Versions 17
				// and 22 follow the same rule.
				SynchronisePanelNameToControlName(form);
				AddMissingInfoToViewFieldMappings(form);
				AddInstanceIDToSharepointActionMappingParametersUsingFormTypeParameters(form);
			}
		}

		void UpgradeToVersion12(IBaseNamedObject item)
		{
			var container = item as IControlContainer;
			if (container != null) {
				RemoveGuidValuedNameValuesAndDisplayValuesFromControlProperties(container.Controls);
				// The same item is also used as an IStateContainer, so the mapping repair can
				// reach its states along with its controls.
				AddMissingSubFormIDToControlActionMappingsSourceValues((IStateContainer)item, container.Controls);
			}
		}

		void UpgradeToVersion13(IBaseNamedObject item)
		{
			RemoveSetViewPropertiesInstanceGuid((IStateContainer)item);
		}

		void UpgradeToVersion14(IBaseNamedObject item)
		{
			var container = item as IControlContainer;
			if (container != null) {
				RenameLeakedBarcodeControl(container.Controls);
			}
		}

		void UpgradeToVersion15(IBaseNamedObject item)
		{
			var form = item as Form;
			if (form != null) {
				// Both branches run the same helper on the item's states.
				RemoveInheritedSystemEvents(form.States);
				return;
			}

			var view = item as View;
			if (view != null) {
				RemoveInheritedSystemEvents(view.States);
			}
		}

		void UpgradeToVersion16(IBaseNamedObject item)
		{
			var container = item as IControlContainer;
			if (container != null) {
				CleanOriginalProperty(container.Controls);
			}
		}

		void UpgradeToVersion17(IBaseNamedObject item)
		{
			var form = item as Form;
			if (form != null) {
				AddMissingContextInfoToExpressions(form);
				AddMissingContextInfoToFilters(form);
			}
		}

		void UpgradeToVersion19(IBaseNamedObject item)
		{
			var stateContainer = item as IStateContainer;
			if (stateContainer != null) {
				ReformatSetControlPropertiesThatTargetExpressions(stateContainer);
			}
		}

		void UpgradeToVersion20(IBaseNamedObject item)
		{
			RemoveGlobalRules((IStateContainer)item);
		}

		void UpgradeToVersion21(IBaseNamedObject item)
		{
			// Each item gets a new helper built on the info provider. The using block disposes it
			// when the step ends, even if Upgrade throws.
			using (var upgradeUtil = new SubFormInstanceGuidUpgradeUtil(_infoProvider)) {
				upgradeUtil.Upgrade(item);
			}
		}

		void UpgradeToVersion22(IBaseNamedObject item)
		{
			var form = item as Form;
			if (form != null) {
				// The init event is fixed before the control events.
				FixSystemInitEvent(form);
				FixSystemControlEvents(form);
			}
		}
	}
}
