/*
 * Parses form or view XML, then brings the object up to date by running upgrade steps in ascending
 * order, one for each version newer than the document. Each step is a dispatcher that casts the
 * object to Form, View or a container interface and hands it to type-specific rewrites of
 * controls, events, states and mappings. Results are cached by Guid in Upgraded for the life of
 * the instance, so later loads of the same Guid return the first object without parsing or
 * upgrading again. The control-type-to-data-type table used by the version 3 step is static and
 * filled once, so every instance shares it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Management;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Management;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SourceCode.Forms.Design.Upgrading
{
    internal partial class UpgradeUtility : IDisposable
    {
        /// <summary>
        /// Highest version the upgrade loop may reach; when null, Load falls back to
        /// Global.VERSION.
        /// </summary>
        private readonly int? _maxUpgradeVersion;
		private BaseAPIConnection _connection;
		/// <summary>
		/// Matches names that begin with "Display", contain "_Lists_" and end with "ItemForm",
		/// capturing the text on each side of "_Lists_"; for "DisplayA_Lists_BItemForm" the groups
		/// are "A" and "B".
		/// </summary>
		private static readonly Regex _sharepointDisplayFormRegEx = new Regex(@"^Display(.*?)_Lists_(.*?)ItemForm$");

		/// <summary>
		/// Static, so it outlives any one instance and every instance sees the same table.
		/// </summary>
		private static Dictionary<string, string> _controlTypeDataTypeInitialValue = null; // For current control types, intially set it to String for each control type which will be updated as per task. Key: Control Type, Value: DataType

        private IInfoProvider _infoProvider;
		/// <summary>
		/// Maps an object Guid to the loaded object and whether Load upgraded it; created on first
		/// access through Upgraded.
		/// </summary>
		private IDictionary<Guid, Tuple<IBaseNamedObject, bool>> _upgraded;
		internal IDictionary<Guid, Tuple<IBaseNamedObject, bool>> Upgraded
		{
			get
			{
				if (_upgraded == null)
				{
					_upgraded = new Dictionary<Guid, Tuple<IBaseNamedObject, bool>>();
				}

				return _upgraded;
			}
		}

		/// <summary>
		/// Runs once, before the type is first used, so the configuration is in place before any
		/// XML is parsed.
		/// </summary>
		static UpgradeUtility()
		{
			DefinitionUtility.EnsureConfiguration();
		}

		private IDictionary<Guid, Form> _subForms = new Dictionary<Guid, Form>();
		private IDictionary<Guid, View> _subViews = new Dictionary<Guid, View>();
		private HashSet<IDisposable> _toDispose = new HashSet<IDisposable>();

		internal UpgradeUtility(BaseAPIConnection connection)
		{
			_connection = connection;
		}

        /// <summary>
        /// Chains to the single-argument constructor for the connection; a utility built with that
        /// constructor alone has a null info provider and null maximum version.
        /// </summary>
        internal UpgradeUtility(BaseAPIConnection connection, IInfoProvider infoProvider, int? maxUpgradeVersion = null) : this(connection)
        {
            _infoProvider = infoProvider;
            _maxUpgradeVersion = maxUpgradeVersion;
        }

        /// <summary>
        /// Discards the upgrade flag; the result is the same object LoadForm(xml, out) would return
        /// for that Guid.
        /// </summary>
        internal Form LoadForm(string xml)
		{
			if (xml == null)
			{
				throw new ArgumentNullException(nameof(xml));
			}

			bool isUpgraded;
			return LoadForm(xml, out isUpgraded);
		}

		internal Form LoadForm(string xml, out bool isUpgraded) 
		{
			if (xml == null)
			{
				throw new ArgumentNullException(nameof(xml));
			}

			// The cache is keyed only by Guid, so if a View with the same Guid was loaded first,
			// this cast throws InvalidCastException.
			return (Form)Load(xml, true, out isUpgraded);
		}

		internal View LoadView(string xml)
		{
			bool isUpgraded;
			return LoadView(xml, out isUpgraded);
		}

		internal View LoadView(string xml, out bool isUpgraded)
		{
			// The null check happens in Load, which throws ArgumentNullException before parsing.
			return (View)Load(xml, false, out isUpgraded);
		}

		/// <summary>
		/// Returns the cached object when the parsed Guid has already been seen; the fresh parse is
		/// then dropped and neither the version check nor any upgrade step runs again.
		/// </summary>
		private IBaseNamedObject Load(string xml, bool isForm, out bool isUpgraded)
		{
			if (xml == null)
			{
				throw new ArgumentNullException(nameof(xml));
			}

			isUpgraded = false;

			int v;
			IBaseNamedObject f;

			if (isForm)
			{
				var x = new Form();
				// v receives the version the XML was saved with; it decides which upgrade steps
				// run below.
				x.FromXml(xml, true, out v);
				f = x;
			}
			else
			{
				var x = new View();
				x.FromXml(xml, true, out v);
				f = x;
			}

			Tuple<IBaseNamedObject, bool> tuple;
			if (!Upgraded.TryGetValue(f.Guid, out tuple))
			{
				if (!IsVersionValid(v))
				{
					// Only a document seen for the first time is checked, so an invalid version is
					// reported before anything is cached for its Guid.
					throw new ArgumentException(string.Format(Properties.Resources.ErrorInvalidVersion, v, Global.VERSION), nameof(xml));
				}
				tuple = new Tuple<IBaseNamedObject, bool>(f, false);
				// Stored before the steps run, so any Load of the same Guid made while they run
				// finds this entry and gets the object flagged false. If a step throws, this entry
				// stays behind and later loads return the partly upgraded object.
				Upgraded[f.Guid] = tuple;
				//Mapping of Apiversion and the respective method.
				//Please make sure that item is added in order of API version.
				Dictionary<ApiVersion, Action<IBaseNamedObject>> VersionMethod = new Dictionary<ApiVersion, Action<IBaseNamedObject>>();
				// The list has no Version8 or Version18 entry, so documents pass those versions
				// without a step of their own.
				VersionMethod.Add(ApiVersion.Version2, UpgradeToVersion2);
				VersionMethod.Add(ApiVersion.Version3, UpgradeToVersion3);
				VersionMethod.Add(ApiVersion.Version4, UpgradeToVersion4);
				VersionMethod.Add(ApiVersion.Version5, UpgradeToVersion5);
				VersionMethod.Add(ApiVersion.Version6, UpgradeToVersion6);
				VersionMethod.Add(ApiVersion.Version7, UpgradeToVersion7);
				VersionMethod.Add(ApiVersion.Version9, UpgradeToVersion9);
				VersionMethod.Add(ApiVersion.Version10, UpgradeToVersion10);
				VersionMethod.Add(ApiVersion.Version11, UpgradeToVersion11);
				VersionMethod.Add(ApiVersion.Version12, UpgradeToVersion12);
				VersionMethod.Add(ApiVersion.Version13, UpgradeToVersion13);
				VersionMethod.Add(ApiVersion.Version14, UpgradeToVersion14);
				VersionMethod.Add(ApiVersion.Version15, UpgradeToVersion15);
				VersionMethod.Add(ApiVersion.Version16, UpgradeToVersion16);
				VersionMethod.Add(ApiVersion.Version17, UpgradeToVersion17);
				VersionMethod.Add(ApiVersion.Version19, UpgradeToVersion19);
				VersionMethod.Add(ApiVersion.Version20, UpgradeToVersion20);
                VersionMethod.Add(ApiVersion.Version21, UpgradeToVersion21);
				VersionMethod.Add(ApiVersion.Version22, UpgradeToVersion22);
				VersionMethod.Add(ApiVersion.Version23, UpgradeToVersion23);
				VersionMethod.Add(ApiVersion.Version24, UpgradeToVersion24);
				VersionMethod.Add(ApiVersion.Version25, UpgradeToVersion25);
				VersionMethod.Add(ApiVersion.Version26, UpgradeToVersion26);
				VersionMethod.Add(ApiVersion.Version27, UpgradeToVersion27);
				VersionMethod.Add(ApiVersion.Version28, UpgradeToVersion28);
				VersionMethod.Add(ApiVersion.Version29, UpgradeToVersion29);
				VersionMethod.Add(ApiVersion.Version30, UpgradeToVersion30);
				VersionMethod.Add(ApiVersion.Version31, UpgradeToVersion31);

				// For example, with v = 9 and maxVersion = 12, the steps keyed 10, 11 and 12 run
				// in that order and the loop stops after 12.
				int maxVersion = _maxUpgradeVersion ?? Global.VERSION;
				//Iterate through the version upgrading methods newer than the document until we hit the maximum version
				foreach (var kvp in VersionMethod)
				{
					int apiVersion = (int)kvp.Key;
					var action = kvp.Value;
					// Steps for versions the document already has are skipped, but the loop keeps
					// going so it can still reach the break check.
					if (v < apiVersion)
					{
						action(f);
					}
					// The check follows the call, so when maxVersion falls between keys, the first
					// step above it still runs if it is newer than the document; with no Version8
					// key, maxVersion 8 and v = 7 run the Version9 step.
					if (apiVersion >= maxVersion)
					{
						break;
					}
				}

				// A document already at or above maxVersion runs no step and is reported as not
				// upgraded.
				isUpgraded = v < maxVersion;
				tuple = new Tuple<IBaseNamedObject, bool>(f, isUpgraded);
				Upgraded[f.Guid] = tuple;
			}

			isUpgraded = tuple.Item2;
			return tuple.Item1;
		}

		/// <summary>
		/// Items that are neither Form nor View are left untouched; the later dispatchers follow
		/// the same pattern.
		/// </summary>
		private static void UpgradeToVersion2(IBaseNamedObject item)
		{
			var form = item as Form;
			if (form != null)
			{
				UpgradeToVersion2(form);
				return;
			}

			var view = item as View;
			if (view != null)
			{
				UpgradeToVersion2(view);
				return;
			}
		}

		private static void UpgradeToVersion2(Form form)
		{
			// Fills only an empty display name, so names already set survive the upgrade.
			if (string.IsNullOrEmpty(form.DisplayName))
			{
				form.DisplayName = form.Name;
			}
		}

		private static void UpgradeToVersion2(View view)
		{
			if (string.IsNullOrEmpty(view.DisplayName))
			{
				view.DisplayName = view.Name;
			}

			foreach (Control control in view.Controls)
			{
				// Only Picker controls that have an AssociationSO property are considered; both
				// that property and AssociationMethod must be non-empty to build a rule.
				if (control.Type.Equals("Picker") && control.Properties.Contains("AssociationSO"))
				{
					var so = control.Properties["AssociationSO"];
					var so_method = control.Properties["AssociationMethod"];
					if (!string.IsNullOrEmpty(so) && !string.IsNullOrEmpty(so_method))
					{
						// Skips controls that already have a Resolving event, so running this step
						// again does not add duplicates.
						if (!HasResolvingEvent(view, control))
						{
							// Builds a Resolving property event on the control that runs the
							// association method synchronously on the object named by
							// AssociationSO. Its results go through a MultiValue mapping from that
							// object to the control, and the event is then attached to the view.
							var evt = new Event();
							evt.EventType = EventType.Property;
							evt.Name = "Resolving";
							evt.SourceGuid = control.Guid;
							evt.SourceType = EventSourceType.Control;
							evt.Properties.Add("ViewID", view.Guid);
							evt.Properties.Add("RuleName", string.Format("{0} is Resolving", control.Name));
							evt.Properties.Add("Location", "View");

							var handler = new Handler();
							handler.Properties.Add("Location", "view");

							var action = new Authoring.Eventing.Action();
							action.ActionType = ActionType.ExecuteMethod;
							action.ExecutionType = ActionExecutionType.Sync;
							action.Properties.Add("Location", "View");
							action.Properties.Add("ControlID", control.Guid);
							action.Properties.Add("Method", so_method);
							action.Properties.Add("ViewID", view.Guid);
							action.Properties.Add("ObjectID", so);

							var mapping = new Mapping();
							mapping.SourceID = so;
							mapping.SourceType = MappingSourceType.MultiValue;
							mapping.TargetID = control.Guid.ToString();
							mapping.TargetType = MappingTargetType.Control;

							action.Results.Add(mapping);

							handler.Actions.Add(action);

							evt.Handlers.Add(handler);

							view.Events.Add(evt);
						}
					}
				}
			}
		}

		private void UpgradeToVersion3(IBaseNamedObject item)
		{
			var form = item as Form;
			if (form != null)
			{
				UpgradeToVersion3(form);
				return;
			}

			var view = item as View;
			if (view != null)
			{
				UpgradeToVersion3(view);
				return;
			}
		}

		private void UpgradeToVersion3(Form form)
		{
			//If _controlTypeDataTypeInitialValue is null then this method will first initialize the control type to data type mapping else it will just return.
			//We would want to do the initialization once as we are using the same mapping for view and form
			if (_controlTypeDataTypeInitialValue == null)
				PopulateDataTypeControlTypes();

			if (string.IsNullOrEmpty(form.DisplayName))
			{
				form.DisplayName = form.Name;
			}
			foreach (Control control in form.Controls)
			{
				// Looks up the type's starting data type in the shared table; an empty result
				// means the type has none and the control is left alone.
				var initialControlDataType = GetControlInitialDataType(control.Type);
				// Only fills a blank DataType, so a value saved in the document is never
				// overwritten.
				if (!string.IsNullOrEmpty(initialControlDataType) && string.IsNullOrEmpty(control.Properties["DataType"]))
				{
					control.Properties["DataType"] = initialControlDataType;
				}
			}

			ApplyTFS269276(form);

			Apply_TFS477163ReplaceEncodedBRWithNewlines_TFS477328RemoveCDATAFromProperties(form.States);
		}

		private void UpgradeToVersion3(View view)
		{
			//If _controlTypeDataTypeInitialValue is null then this method will first initialize the control type to data type mapping else it will just return.
			//We would want to do the initialization once as we are using the same mapping for view and form
			if (_controlTypeDataTypeInitialValue == null)
				PopulateDataTypeControlTypes();

			if (string.IsNullOrEmpty(view.DisplayName))
			{
				view.DisplayName = view.Name;
			}

			foreach (Control control in view.Controls)
			{
				//Issue 4: Following part is related to File and Image Postback control
				if (control.Type.Equals("File"))
				{
					control.Type = "FilePostBack";
				}
				else if (control.Type.Equals("Image"))
				{
					control.Type = "ImagePostBack";
				}
				var initialControlDataType = GetControlInitialDataType(control.Type);
				if (!string.IsNullOrEmpty(initialControlDataType))
				{
					if (string.IsNullOrEmpty(control.Properties["DataType"]))
					{
						control.Properties["DataType"] = initialControlDataType;
					}
				}

			}

			Apply_TFS477163ReplaceEncodedBRWithNewlines_TFS477328RemoveCDATAFromProperties(view.States);
		}

		private void UpgradeToVersion4(IBaseNamedObject item)
		{
			var form = item as Form;
			if (form != null)
			{
				UpgradeToVersion4(form);
				return;
			}

			var view = item as View;
			if (view != null)
			{
				UpgradeToVersion4(view);
				return;
			}
		}
		private static void UpgradeToVersion4(View view)
		{
			// Only properties named FixedListItems are rewritten; each value is replaced by its
			// JSON-format conversion.
			foreach (Control control in view.Controls)
			{
				if (control.Properties != null)
				{
					foreach (Property property in control.Properties)
					{
						if (property.Name == "FixedListItems")
						{
							property.Value = ConvertFixedListItemsToJsonFormat(property.Value);
						}
					}
				}
			}
			// Runs after the property rewrite, so it sees the view's controls in their converted
			// form.
			Clear_Invalid_InstanceGuid(view);
		}

		private static void UpgradeToVersion4(Form form)
		{
			Replace_Mapping_SourceInstanceID_With_Correct_InstanceID(form);
			Clear_Invalid_InstanceGuid(form);
		}

		private void UpgradeToVersion5(IBaseNamedObject item)
		{
			var form = item as Form;
			if (form != null)
			{
				UpgradeToVersion5(form);
				return;
			}

			var view = item as View;
			if (view != null)
			{
				UpgradeToVersion5(view);
			}
		}

		private static void UpgradeToVersion5(View view)
		{
			foreach (Control control in view.Controls)
			{
				// Label, DataLabel and ListDisplay controls get LiteralVal set to "true" only when
				// they lack the property; an existing value, even "false", is kept.
				if (control.Type == "Label" || control.Type == "DataLabel" || control.Type == "ListDisplay")
				{
					if (!control.Properties.Contains("LiteralVal"))
					{
						var literalValProperty = new Property();
						literalValProperty.Name = "LiteralVal";
						literalValProperty.Value = "true";
						control.Properties.Add(literalValProperty);
					}
				}
			}

			// Runs after the control loop and works only on the view's expression list.
			FixDuplicateControlExpressionGuids(view.Expressions);
		}

		private static void UpgradeToVersion5(Form form)
		{
			foreach (Control control in form.Controls)
			{
				if (control.Type == "Label" || control.Type == "DataLabel" || control.Type == "ListDisplay")
				{
					if (!control.Properties.Contains("LiteralVal"))
					{
						var literalValProperty = new Property();
						literalValProperty.Name = "LiteralVal";
						literalValProperty.Value = "true";
						control.Properties.Add(literalValProperty);
					}
				}
			}

			FixDuplicateControlExpressionGuids(form.Expressions);
		}

		private void UpgradeToVersion6(IBaseNamedObject item)
		{
			var form = item as Form;
			if (form != null)
			{
				UpgradeToVersion6(form);
				return;
			}

			var view = item as View;
			if (view != null)
			{
				UpgradeToVersion6(view);
				return;
			}
		}

		private static void UpgradeToVersion6(View view)
		{
			// Forms and views share the same remapping helper; the overloads only narrow the type.
			Apply_Remap106ParametersInFiltersByNameInsteadOfGuid(view);
		}

		private static void UpgradeToVersion6(Form form)
		{
			Apply_Remap106ParametersInFiltersByNameInsteadOfGuid(form);
		}

		private void UpgradeToVersion7(IBaseNamedObject item)
		{
			// Runs the workflow and instance-Guid fixes for any object that exposes states, before
			// the Form-only or View-only steps below.
			if (item is IStateContainer stateContainer)
			{
				UpdateWorkflowEvents(stateContainer.States);
				Clear_Invalid_InstanceGuid(stateContainer);
				UpdateWorkflowInstancesGridEventNames(stateContainer.States);
			}

			if (item is Form form)
			{
				Apply_CopyNameToDisplayName(form);
				UpdateSharePointDisplayForms(form);
			}
			else if (item is View view)
			{
				Apply_CopyNameToDisplayName(view);
				RemoveSmoPropertiesForControlsWithStaticSources(view.Controls);
			}
		}

		private void UpgradeToVersion9(IBaseNamedObject item)
		{
			if (item is Form form)
			{
				UpgradeToVersion9(form);
			}
			else if (item is View view)
			{
				UpgradeToVersion9(view);
			}
		}

		/// <summary>
		/// The calls run in sequence on the same form, so each later fix sees the output of the
		/// earlier ones. Steps that touch one area, such as sub-form mappings, come after the steps
		/// that fill in the values they read.
		/// </summary>
		private void UpgradeToVersion9(Form form)
		{
			UpdateConditionExpressionsForWorkflowActivityDisplayName(form.States);
			RemoveAutoGeneratedMappings(form);
			UpdateInvalidFilterNodeNames(form.States);
			UpdateFilterItemSourceName(form.States);
			UpdateForEachHandlerFunctionParamaters(form.States);
			FixMissingInstanceGuidForViewControls(form.States);

			AddTargetPathTypeForSetControlProperties(form);
			FixSourcePathAndSourceInstanceIDsForAreaItemControlProperties(form);

			// Forms pass Guid.Empty here, while the View overload passes the view's own Guid.
			FixIncorrectViewIDsSpecifiedInParameterEvents(form.Events, Guid.Empty);

			AddMissingTargetSubFormGuidToMappingsInOpenSubAction(form.States);
			// The form is passed as the second argument, while the View overload passes null and
			// then runs a view-specific pass instead.
			FixMissingSubFormGuidInMappingsUsingFormParameters(form.States, form);
			SyncAreaItemNameToControlName(form);
			RemoveEmptyMappingFromExecuteWorkflowAction(form.Events);
			FixSPReportViewGenerationRuleInstanceIDMapping(form);
			Clear_Invalid_InstanceGuid(form);
			FixMissingSubFormIDInActionViewParameterAndExpressionSourceMappingsInViewParameterEvents(form.Events);
			RemoveOrphanedValidationGroups(form.ValidationGroups, form.States);
		}

		/// <summary>
		/// Same order as the Form overload, with view-only steps added for sources and view
		/// open-action mappings, and without the form-only mapping and area-item steps.
		/// </summary>
		private void UpgradeToVersion9(View view)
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

		private void UpgradeToVersion10(IBaseNamedObject item)
		{
			if (item is Form form)
			{
				UpgradeToVersion10(form);
			}
			else if (item is View view)
			{
				UpgradeToVersion10(view);
			}
		}

		private void UpgradeToVersion10(Form form)
		{
			// Clears empty handlers from the states only; both overloads call the same helper.
			RemoveEmptyHandlers(form.States);
		}

		private void UpgradeToVersion10(View view)
		{
			RemoveEmptyHandlers(view.States);
		}

		private void UpgradeToVersion11(IBaseNamedObject item)
		{
			// Views pass through this version unchanged; all three fixes apply only to forms.
			if (item is Form form)
			{
				SynchronisePanelNameToControlName(form);
				AddMissingInfoToViewFieldMappings(form);
				AddInstanceIDToSharepointActionMappingParametersUsingFormTypeParameters(form);
			}
		}

		private void UpgradeToVersion12(IBaseNamedObject item)
		{
			// The cast below requires that any control container reaching this step is also a
			// state container; otherwise it throws InvalidCastException.
			if (item is IControlContainer container)
			{
				RemoveGuidValuedNameValuesAndDisplayValuesFromControlProperties(container.Controls);
				// Runs after the property cleanup, so it works on the already cleaned control
				// list.
				AddMissingSubFormIDToControlActionMappingsSourceValues((IStateContainer)item, container.Controls);
			}
		}

		private void UpgradeToVersion13(IBaseNamedObject item)
		{
			// Casts without checking, so any item that is not a state container throws
			// InvalidCastException here.
			RemoveSetViewPropertiesInstanceGuid((IStateContainer)item);
		}

		private void UpgradeToVersion14(IBaseNamedObject item)
		{
			if (item is IControlContainer container)
			{
				// Objects that have no controls are skipped.
				RenameLeakedBarcodeControl(container.Controls);
			}
		}

		private void UpgradeToVersion15(IBaseNamedObject item)
		{
			if (item is Form form)
			{
				// Both branches pass the states to the same helper; the split only narrows the
				// type.
				RemoveInheritedSystemEvents(form.States);
			}
			else if (item is View view)
			{
				RemoveInheritedSystemEvents(view.States);
			}
		}

        private void UpgradeToVersion16(IBaseNamedObject item)
		{
			if (item is IControlContainer container)
			{
				// Objects that have no controls are skipped.
				CleanOriginalProperty(container.Controls);
			}
		}

		private void UpgradeToVersion17(IBaseNamedObject item)
		{
			// Only forms get the missing context added to expressions and filters; views are left
			// unchanged.
			if (item is Form form)
			{
				AddMissingContextInfoToExpressions(form);
				AddMissingContextInfoToFilters(form);
			}
		}
		private void UpgradeToVersion19(IBaseNamedObject item)
		{
			// Objects without states are skipped at this version.
			if (item is IStateContainer stateContainer)
			{
				ReformatSetControlPropertiesThatTargetExpressions(stateContainer);
			}
		}
        private void UpgradeToVersion20(IBaseNamedObject item)
        {
			// Casts without checking, as the version 13 step does, so it throws for items that are
			// not state containers.
			RemoveGlobalRules((IStateContainer)item);
        }

        private void UpgradeToVersion21(IBaseNamedObject item)
        {
            // A new helper is built for each call with the instance's info provider and disposed
            // as soon as this item is done; that provider is null when the single-argument
            // constructor was used.
            using (var upgradeUtilObject = new SubFormInstanceGuidUpgradeUtil(_infoProvider))
            {
                upgradeUtilObject.Upgrade(item);
            }
        }

        private void UpgradeToVersion22(IBaseNamedObject item)
		{
			// Only forms are changed: the init event fix runs before the control event fix.
			if (item is Form form)
			{
				FixSystemInitEvent(form);
				FixSystemControlEvents(form);
			}
		}
    }
}
