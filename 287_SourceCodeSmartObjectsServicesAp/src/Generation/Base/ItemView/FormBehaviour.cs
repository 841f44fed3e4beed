/*
 * Builds a generated app's form-behaviour framework view from a template view and supplies static
 * helpers that create form-level rules driven by that view's parameters. The constructor sets up
 * an intermediate view bound to the app-setting SmartObject and registers it with the app
 * framework component. Create then loads the template, replaces its initialize action with four
 * app-setting reads, clones the result and records the clone's Guid. The static methods use only
 * their arguments and build events that copy width and colour parameters into form properties.
 */
using SourceCode.Framework;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Presentation;
using SourceCode.Forms.Utilities;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.Management.SmartBoxObjects;
using SourceCode.SmartObjects.Services.AppWizard.Debugging;
using System;
using System.Collections.Generic;
using System.Linq;
using Action = SourceCode.Forms.Authoring.Eventing.Action;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ItemView
{
    #region FormBehaviour
    internal class FormBehaviour : ViewBase
    {
        /// <summary>
        /// App-setting SmartObject, resolved once in the constructor; it supplies the view's
        /// SmartObject, ID column and primary column.
        /// </summary>
        protected IntermediateSmartObject _smoAppSetting;

        /// <summary>
        /// Registration in the framework component's IntermediateViews happens here, before Create
        /// runs. For NameSpace "A" and SystemName "B" the system name becomes
        /// "A.B.ItemView.FormBehaviour".
        /// </summary>
        internal FormBehaviour(AppCreator appCreator) : base(appCreator)
        {
            _smoAppSetting = hn.GetSmartObjectByType(AppComponentType.AppSetting);

            _iView.ObjectName = "FormBehaviour";
            _iView.ViewType = ViewType.Framework;
            _iView.FrameworkType = FrameworkType.FormBehaviour;
            _iView.Category = hn.FormatCategory(CategoryType.Administration, CategoryType.Views);
            _iView.SystemName = hn.NameSpace + "." + hn.SystemName + ".ItemView." + _iView.ObjectName;
            _iView.FriendlyName = hn.DisplayName + " " + RuleHelper.ConvertToFriendlyName(_iView.ObjectName);
            _iView.ClassType = this.GetType();
            _iView.ISmartObject = _smoAppSetting;
            _iView.IDColumnName = _smoAppSetting.IDColumn;
            _iView.PrimaryColumnName = _smoAppSetting.PrimaryColumn;

            hn.GetAppComponent(AppComponentType.AppFramework).IntermediateViews.Add(_iView);
        }

        /// <summary>
        /// Loads the template, rewrites its initialize rule, then clones it so the app gets its own
        /// copy.
        /// </summary>
        public override void Create()
        {
            var swCreate = _appCreator.DebugOutput.NewStopwatch();

            AppComponentType appFrameworkType = AppComponentType.AppFramework;
            IntermediateAppComponent appFramework = hn.GetAppComponent(appFrameworkType);
            // The framework component is added only when none of that type is present, so repeated
            // calls do not duplicate it.
            if (!hn.AppComponents.Any(iac => iac.AppComponentType == appFrameworkType))
            {
                hn.AppComponents.Add(appFramework);
            }

            // The template is fetched by a fixed system name, and the debug log is written before
            // any change, so it records the unmodified template.
            this.ViewDefinition = new View(ConnectionSettings.FormsManager.GetViewDefinition("com.K2.App.Framework.Core.ItemView.FormBehaviour"));
            _appCreator.DebugOutput.WriteStringToDebugLog(ArtifactType.Artefact_View, ViewDefinition.ToXml(), DebugOutput.GetCurrentMethod(), ViewDefinition.Name, DebugOutput.GetLineNumber());
            this.ViewDefinition.DisplayName = hn.DisplayName + " " + this.ViewDefinition.DisplayName;

            // Change the initialize rule
            Action actionInitialize = ViewDefinition.Events.Cast<Event>().SelectMany(e => e.Handlers.Cast<Handler>()).SelectMany(h => h.Actions.Cast<Action>()).FirstOrDefault(a => a.ActionType == ActionType.ExecuteMethod);

            // The initialize action found above is the first ExecuteMethod action across all event
            // handlers of the template. The four reads below are appended to that action's
            // handler, and the action itself is removed afterwards.
            IntermediateSmartObject smoAppSetting = hn.GetSmartObjectByType(AppComponentType.AppSetting);
            // The setting IDs for min and max width are read from these hidden labels at run time
            // through XmlField mappings on their control Guids.
            Control controlMinWidthId = RuleHelper.GetControl("hidden minwidthid Data Label", ViewDefinition.Controls);
            Control controlMaxWidthId = RuleHelper.GetControl("hidden maxwidthid Data Label", ViewDefinition.Controls);
            actionInitialize.Handler.Actions.Add(RuleHelper.ExecuteSmartObjectMethod(RuleType.View, smoAppSetting.Methods[CRUDL.Read], smoAppSetting.Guid,
                new List<Mapping>{RuleHelper.CreateBasicMapping(MappingTargetType.Input, smoAppSetting.IDColumn.ToString(), MappingSourceType.XmlField, controlMinWidthId.Guid.ToString())},
                new List<Mapping>{RuleHelper.CreateBasicMapping(MappingTargetType.OutputProperties, "MinWidth", MappingSourceType.SmartObject, "Value")}
            ));
            actionInitialize.Handler.Actions.Add(RuleHelper.ExecuteSmartObjectMethod(RuleType.View, smoAppSetting.Methods[CRUDL.Read], smoAppSetting.Guid,
                new List<Mapping>{RuleHelper.CreateBasicMapping(MappingTargetType.Input, smoAppSetting.IDColumn.ToString(), MappingSourceType.XmlField, controlMaxWidthId.Guid.ToString())},
                new List<Mapping>{RuleHelper.CreateBasicMapping(MappingTargetType.OutputProperties, "MaxWidth", MappingSourceType.SmartObject, "Value")}
            ));
            // Colour settings use a fixed value instead: the Guid of the app setting titled "Form
            // Color". First throws if no setting has that title.
            actionInitialize.Handler.Actions.Add(RuleHelper.ExecuteSmartObjectMethod(RuleType.View, smoAppSetting.Methods[CRUDL.Read], smoAppSetting.Guid,
                new List<Mapping>{RuleHelper.CreateValueMapping(MappingTargetType.Input, smoAppSetting.IDColumn.ToString(), hn.AppSettings.First(s => s.Title == "Form Color").Guid.ToString())},
                new List<Mapping>{RuleHelper.CreateBasicMapping(MappingTargetType.OutputProperties, "FormColor", MappingSourceType.SmartObject, "Value")}
            ));
            actionInitialize.Handler.Actions.Add(RuleHelper.ExecuteSmartObjectMethod(RuleType.View, smoAppSetting.Methods[CRUDL.Read], smoAppSetting.Guid,
                new List<Mapping>{RuleHelper.CreateValueMapping(MappingTargetType.Input, smoAppSetting.IDColumn.ToString(), hn.AppSettings.First(s => s.Title == "Page Color").Guid.ToString())},
                new List<Mapping>{RuleHelper.CreateBasicMapping(MappingTargetType.OutputProperties, "PageColor", MappingSourceType.SmartObject, "Value")}
            ));
            // Removal comes after the appends, so the handler ends up holding only the four reads
            // in place of the original action.
            actionInitialize.Handler.Actions.Remove(actionInitialize);

            _appCreator.DebugOutput.WriteStopwatch("Clone", ViewDefinition.Name, swCreate);

            // Cloning yields a new Guid, which is copied to the intermediate view so that later
            // rules point at the clone rather than the template.
            this.ViewDefinition = CloneView(ViewDefinition);
            _iView.Guid = ViewDefinition.Guid;
            StoreControlsFieldsParameters();
        }


        /// <summary>
        /// Builds a form rule that fires when the MaxWidth parameter of the view in area item
        /// areaItemId changes. Its If handler copies both MaxWidth and MinWidth from that view
        /// instance into the form properties of the same names.
        /// </summary>
        public static Event FormLevelMaxWidthChanged(Guid formId, Guid areaItemId, IntermediateView viewFormBehaviour)
        {
            string eventFriendlyName = "On " + viewFormBehaviour.FriendlyName + " View, when MaxWidth parameter is Changed";
            Event propagateEvent = RuleHelper.WhenXIsChanged(RuleType.Form, eventFriendlyName, RuleType.View, viewFormBehaviour.SystemName, EventSourceType.ViewParameter, viewFormBehaviour.ParameterDefinitionIds["MaxWidth"], areaItemId);
            // Handlers.Add returns the index of the new handler, which is used below to attach the
            // action.
            int idIfHandler = propagateEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
            List<Mapping> lstMappings = new List<Mapping> { RuleHelper.CreateRawValueMapping(MappingTargetType.FormProperties, "MaxWidth", RuleHelper.SourceMappingToXml(MappingSourceType.ViewParameter, "MaxWidth", areaItemId)), RuleHelper.CreateRawValueMapping(MappingTargetType.FormProperties, "MinWidth", RuleHelper.SourceMappingToXml(MappingSourceType.ViewParameter, "MinWidth", areaItemId)) };
            foreach (var mMap in lstMappings)
            {
                // Each mapping's target path is set to the form id so that the properties are set
                // on this form.
                mMap.TargetPath = formId.ToString();
            }
            propagateEvent.Handlers[idIfHandler].Actions.Add(RuleHelper.SetFormProperties(formId, lstMappings));

            return propagateEvent;
        }

        /// <summary>
        /// Builds a form rule that fires when the view's PageColor parameter changes. It maps
        /// PageColor to the form's BorderColor and FormColor to BackgroundColor, so both colours
        /// refresh on a PageColor change.
        /// </summary>
        public static Event FormLevelPageColorChanged(AreaCollection areas, EventCollection events, Guid formId, Guid formBehaviourAreaItemId, IntermediateView viewFormBehaviour)
        {
            string eventFriendlyName = "On " + viewFormBehaviour.FriendlyName + " View, when PageColor parameter is Changed";

            // The missing-key case is turned into a KeyNotFoundException with a resource message
            // that names the parameter.
            if (!viewFormBehaviour.ParameterDefinitionIds.Keys.Contains("PageColor"))
            {
                throw new System.Collections.Generic.KeyNotFoundException(string.Format(Resources.errorKeyNotFoundParameter, "PageColor"));
            }

            Event propagateEvent = RuleHelper.WhenXIsChanged(RuleType.Form, eventFriendlyName, RuleType.View, viewFormBehaviour.SystemName, EventSourceType.ViewParameter, viewFormBehaviour.ParameterDefinitionIds["PageColor"], formBehaviourAreaItemId);
            int idIfHandler = propagateEvent.Handlers.Add(RuleHelper.NewIfHandler(RuleType.Form));
            List<Mapping> lstMappings = new List<Mapping> {
                RuleHelper.CreateRawValueMapping(MappingTargetType.FormProperties, "BorderColor", RuleHelper.SourceMappingToXml(MappingSourceType.ViewParameter, "PageColor", formBehaviourAreaItemId)),
                RuleHelper.CreateRawValueMapping(MappingTargetType.FormProperties, "BackgroundColor", RuleHelper.SourceMappingToXml(MappingSourceType.ViewParameter, "FormColor", formBehaviourAreaItemId))
            };
            foreach (var mMap in lstMappings)
            {
                mMap.TargetPath = formId.ToString();
                // Unlike the MaxWidth rule, these mappings also carry the target path name "Form".
                mMap.TargetPathName = "Form";
            }
            propagateEvent.Handlers[idIfHandler].Actions.Add(RuleHelper.SetFormProperties(formId, lstMappings));

            return propagateEvent;
        }
    }
    #endregion
}
