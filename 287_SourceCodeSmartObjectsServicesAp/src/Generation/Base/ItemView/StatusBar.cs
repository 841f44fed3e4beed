/*
 * Builds the solution's status bar from the platform's built-in status bar view. The constructor
 * fills in the intermediate view's names, type and category and registers it with the AppFramework
 * component. Create loads the built-in view definition and finds its first server-event action. It
 * swaps that action for a server-side Load of the primary SmartObject, which fills the bar's data
 * labels. The edited definition is then cloned into ViewDefinition and its Guid and controls are
 * stored on the intermediate view.
 */
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.SmartObjects.Services.AppWizard.Debugging;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ItemView
{
    internal class StatusBar : ViewBase
    {
        /// <summary>
        /// Creates the Status Bar.
        /// </summary>
        internal StatusBar(AppCreator appCreator) : base(appCreator)
        {
            _iView.ObjectName = "StatusBar";
            _iView.ViewType = ViewType.Framework;
            _iView.FrameworkType = FrameworkType.StatusBar;
            _iView.Category = _appCreator.SourceSolution.FormatCategory(CategoryType.Views);
            // For example, namespace "NS" and system name "App" give "NS.App.ItemView.StatusBar".
            _iView.SystemName = _appCreator.SourceSolution.NameSpace + "." + _appCreator.SourceSolution.SystemName + ".ItemView." + _iView.ObjectName;
            _iView.FriendlyName = _appCreator.SourceSolution.DisplayName + " " + RuleHelper.ConvertToFriendlyName(_iView.ObjectName);
            _iView.ClassType = GetType();
            // The view is registered at construction time, before Create has built any definition,
            // so it is already listed under the framework component.
            _appCreator.SourceSolution.GetAppComponent(AppComponentType.AppFramework).IntermediateViews.Add(_iView);
        }
        public override void Create()
        {
            // Times the whole path from loading the built-in view through editing it; the time is
            // written at the "Clone" step below.
            System.Diagnostics.Stopwatch cloneTimer = _appCreator.DebugOutput.NewStopwatch();

            // Read the native Status Bar definition
            View viewDefinitionClone = new View(
                            ConnectionSettings.FormsManager.GetViewDefinition("com.K2.App.Framework.Core.ItemView.StatusBar"));

            // Logs the unmodified built-in definition as XML, before any changes are made.
            _appCreator.DebugOutput.WriteStringToDebugLog(ArtifactType.Artefact_View, viewDefinitionClone.ToXml(), DebugOutput.GetCurrentMethod(), viewDefinitionClone.Name, DebugOutput.GetLineNumber(), false);

            viewDefinitionClone.DisplayName = _iView.FriendlyName;

            // Searches every event, handler and action and takes the first ExecuteServerEvent
            // action found. Its Handler is used below as the place to insert the replacement, so
            // the built-in view must contain such an action.
            Action viewOriginalAction = viewDefinitionClone.Events.Cast<Event>()
                                                                  .SelectMany(e => e.Handlers.Cast<Handler>())
                                                                  .SelectMany(h => h.Actions.Cast<Action>())
                                                                  .FirstOrDefault(a => a.ActionType == ActionType.ExecuteServerEvent);

            // Maps the form's "InstanceID" value onto the primary SmartObject's ID column as the
            // input of the Load method.
            var viewParameterSource = RuleHelper.CreateBasicMapping(MappingTargetType.Parameter, _appCreator.SourceSolution.GetSmartObjectByType(AppComponentType.AppPrimary).IDColumn,
                            MappingSourceType.Form,
                            "InstanceID");

            // Updates the Status Bar with custom SmartObject mappings
            var viewCustomInit = RuleHelper.ExecuteSmartObjectMethod(RuleType.View,
                                                                           "Load",
                                                                           _appCreator.SourceSolution.GetSmartObjectByType(AppComponentType.AppPrimary).Guid,
                                                                           new System.Collections.Generic.List<Mapping>{
                                                                                        viewParameterSource
                                                                                },
                                                                           new System.Collections.Generic.List<Mapping>{
                                                                                        RuleHelper.CreateBasicMapping(MappingTargetType.Control, RuleHelper.GetControl("hidden AppStartDate Data Label", viewDefinitionClone.Controls).Guid.ToString(), MappingSourceType.DataSource, "CreatedOn"),
                                                                                        RuleHelper.CreateBasicMapping(MappingTargetType.Control, RuleHelper.GetControl("AppReference Data Label", viewDefinitionClone.Controls).Guid.ToString(), MappingSourceType.DataSource, "ApplicationReference"),
                                                                                        RuleHelper.CreateBasicMapping(MappingTargetType.Control, RuleHelper.GetControl("AppState Data Label", viewDefinitionClone.Controls).Guid.ToString(), MappingSourceType.DataSource, "State"),
                                                                                        RuleHelper.CreateBasicMapping(MappingTargetType.Control, RuleHelper.GetControl("AppStage Data Label", viewDefinitionClone.Controls).Guid.ToString(), MappingSourceType.DataSource, "Stage"),
                                                                                        RuleHelper.CreateBasicMapping(MappingTargetType.Control, RuleHelper.GetControl("AppCreatedBy Data Label", viewDefinitionClone.Controls).Guid.ToString(), MappingSourceType.DataSource, "CreatedByDisplayName")

                                                                           });

            // The new action is added to the same handler as the action it replaces, so it fires
            // under the same event and conditions.
            viewOriginalAction.Handler.Actions.Add(viewCustomInit);

            // Use the server side events to act on an existing side and initialize the fields in case of an existing process/case.
            viewCustomInit.ExecutionType = ActionExecutionType.Server;
            // The ProcessInstanceID label is only filled when the solution has a workflow;
            // otherwise that hidden label gets no mapping.
            if (_appCreator.SourceSolution.Workflow != null)
                viewCustomInit.Results.Add(RuleHelper.CreateBasicMapping(MappingTargetType.Control, RuleHelper.GetControl("hidden ProcessInstanceID Data Label", viewDefinitionClone.Controls).Guid.ToString(), MappingSourceType.DataSource, "ProcessInstanceID"));

            // The original action is removed only after its Handler reference has been used to
            // place the new action.
            viewOriginalAction.Handler.Actions.Remove(viewOriginalAction);
            _appCreator.DebugOutput.WriteStopwatch("Clone", viewDefinitionClone.Name, cloneTimer);

            // ViewDefinition is assigned only here, so the Guid copy and
            // StoreControlsFieldsParameters must come after this call.
            ViewDefinition = CloneView(viewDefinitionClone);

            _iView.Guid = ViewDefinition.Guid;

            StoreControlsFieldsParameters();
        }

    }
}
