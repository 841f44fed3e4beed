/*
 * Builds the navigation-bar framework view for a generated app from a stored template definition.
 * The constructor names the view and registers its intermediate record with the app framework
 * component. Create fetches the template, renames it, makes sure it has an ApplicationTypeID
 * parameter, clones it into ViewDefinition and copies the clone's Guid to the record. Update works
 * on that clone, so it must run after Create. It points the new-application, report and
 * administration picture clicks at forms that exist, hides the report controls when there is no
 * report dashboard, and replaces the load rule with an Administrator lookup.
 */
using System;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Authoring.Object;
using SourceCode.Forms.Authoring.Styling;
using SourceCode.Forms.Utilities;
using SourceCode.Forms.Management;
using SourceCode.SmartObjects.Authoring;
using SourceCode.Utilities.Language;
using SourceCode.Framework;
using SourceCode.SmartObjects.Services.AppWizard.Debugging;
using Action = SourceCode.Forms.Authoring.Eventing.Action;
using ActionType = SourceCode.Forms.Authoring.Eventing.ActionType;
using PropertyType = SourceCode.SmartObjects.Authoring.PropertyType;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Base.ItemView
{
    class NavigationBar : ViewBase
    {
        /// <summary>
        /// The intermediate view is added to IntermediateViews here, at construction, so it is
        /// listed before Create runs; with NameSpace "Ns" and SystemName "Leave" the system name
        /// becomes "Ns.Leave.ItemView.Navigation".
        /// </summary>
        public NavigationBar(AppCreator appCreator)
            : base(appCreator)
        {
            _iView.ObjectName = "Navigation";
            _iView.ViewType = ViewType.Framework;
            _iView.FrameworkType = FrameworkType.NavigationBar;
            _iView.Category = hn.FormatCategory(CategoryType.Views);
            _iView.SystemName = hn.NameSpace + "." + hn.SystemName + ".ItemView." + _iView.ObjectName;
            _iView.FriendlyName = hn.DisplayName + " " + RuleHelper.ConvertToFriendlyName(_iView.ObjectName);
            _iView.ClassType = this.GetType();
            hn.GetAppComponent(AppComponentType.AppFramework).IntermediateViews.Add(_iView);
        }

        public override void Create()
        {
            var sw = _appCreator.DebugOutput.NewStopwatch();
            // The view is not generated; it starts from a stored definition fetched by a fixed
            // system name, and the stopwatch started above times the work up to the clone.
            var _view = new global::SourceCode.Forms.Authoring.View(ConnectionSettings.FormsManager.GetViewDefinition("com.K2.App.Framework.Core.ItemView.Navigation"));
            _appCreator.DebugOutput.WriteStringToDebugLog(ArtifactType.Artefact_View, _view.ToXml(), DebugOutput.GetCurrentMethod(), _view.Name, DebugOutput.GetLineNumber());

            _view.DisplayName = _iView.FriendlyName;

            // The parameter is added only when no parameter of that name exists, so a template
            // that already has it does not end up with a duplicate.
            if (!_view.Parameters.Cast<ViewParameter>().Any(param => param.Name == "ApplicationTypeID"))
                _view.Parameters.Add("ApplicationTypeID", SourceCode.Forms.Authoring.ParameterDataType.Text);

            _appCreator.DebugOutput.WriteStopwatch("Clone", _view.Name, sw);
            // Later edits go to the clone, and the record takes the clone's Guid, so lookups by
            // that Guid reach the cloned view rather than the template.
            ViewDefinition = CloneView(_view);
            _iView.Guid = ViewDefinition.Guid;

            // Needs ViewDefinition to be assigned first, so it stays after the clone.
            StoreControlsFieldsParameters();
        }

        public override void Update()
        {
            _appCreator.DebugOutput.WriteStringToDebugLog(ArtifactType.Artefact_View, ViewDefinition.ToXml(), DebugOutput.GetCurrentMethod(), ViewDefinition.Name, DebugOutput.GetLineNumber());
            #region set the help control text
            // The Guid of this hidden label becomes the result target of the Administrator lookup
            // built by CheckAdminExists further down.
            Guid helpControlID = RuleHelper.GetControl("hidden adminfqn Data Label", ViewDefinition.Controls).Guid;
            // The forms are looked up once, before the loop; a null form leaves the matching
            // button's template actions in place.
            IntermediateForm AppSubmitForm = hn.GetAppFormByType(FormType.Submit);
            IntermediateForm AppAdministrationForm = hn.GetAppFormByType(FormType.Administration);
            IntermediateForm AppReportDashboard = hn.GetForm(FormType.Report, "ReportDashboard");
            #endregion
            #region Update the Event Rule:
            // Events are recognised by a property whose value equals a fixed rule text, and only
            // the first handler's actions are ever replaced.
            foreach (SourceCode.Forms.Authoring.Eventing.Event ev in ViewDefinition.Events)
            {
                #region Check for the NewApplication Button
                if (ev.Properties.Cast<Property>().Any(prop => prop.Value == "When NewApplicationPicture is Clicked"))
                {
                    if (AppSubmitForm != null)
                    {
                        // The template actions are cleared first so the click only navigates to
                        // the submit form.
                        ev.Handlers[0].Actions.Clear();
                        ev.Handlers[0].Actions.Add(RuleHelper.NavigateToForm(RuleType.View, AppSubmitForm.Guid));
                    }
                }
                #endregion

                #region Check for the View Reports Button
                if (AppReportDashboard != null)
                {
                    if (ev.Properties.Cast<Property>().Any(prop => prop.Value == "When Report Picture is Clicked"))
                    {
                        ev.Handlers[0].Actions.Clear();
                        ev.Handlers[0].Actions.Add(RuleHelper.NavigateToForm(RuleType.View, AppReportDashboard.Guid));
                    }
                }
                else
                {
                    // This branch runs on every pass of the loop when there is no report
                    // dashboard; writing the same "false" again leaves both report controls
                    // hidden.
                    RuleHelper.OverwriteProperty("IsVisible", "false", RuleHelper.GetControl("Report Picture", ViewDefinition.Controls).Properties);
                    RuleHelper.OverwriteProperty("IsVisible", "false", RuleHelper.GetControl("Report Data Label", ViewDefinition.Controls).Properties);
                }
                #endregion

                #region Check for the Admin Maintenance Button:
                if (ev.Properties.Cast<Property>().Any(prop => prop.Value == "When AdminMaintenance Picture is Clicked"))
                {
                    if (AppAdministrationForm != null)
                    {
                        ev.Handlers[0].Actions.Clear();
                        ev.Handlers[0].Actions.Add(RuleHelper.NavigateToForm(RuleType.View, AppAdministrationForm.Guid));
                    }
                }
                #endregion
                #region Update the ViewLoad:
                // The existing load actions are replaced by a single Administrator GetList that
                // also gets the IsDeleted mapping from RuleHelper.
                if (ev.Properties.Cast<Property>().Any(prop => prop.Value == "viewrule Load"))
                {
                    ev.Handlers[0].Actions.Clear(); //We need to remove existing actions
                    Action getAction = CheckAdminExists(helpControlID);
                    getAction.Parameters.Add(RuleHelper.CreateIsDeletedMapping());
                    ev.Handlers[0].Actions.Add(getAction);
                }
                #endregion
            }
            #endregion
            #region Control Cleanup
            //Next, we want to change some of the names:
            Control dataLabelDashApplication;
            // With display name "Leave" the label text becomes "Start New Leave Instance".
            dataLabelDashApplication = RuleHelper.GetControl("NewApplication Data Label", ViewDefinition.Controls);
            RuleHelper.OverwriteProperty("Text", "Start New " + hn.DisplayName + " Instance", dataLabelDashApplication.Properties);
            #endregion
        }

        /// <summary>
        /// Builds a synchronous GetList call against the Administrator smart object, but does not
        /// attach it to any rule; the caller adds it to a handler.
        /// </summary>
        protected Action CheckAdminExists(Guid ControlID)
        {
            var administratorSmartObject = hn.GetSmartObjectByObjectName("Administrator");
            var action = new Action
            {
                ActionType = ActionType.SmartObjectMethod,
                ExecutionType = ActionExecutionType.Synchronous,
                Properties = 
                {
                    {"Location", "View"},
                    {"ObjectID", administratorSmartObject.Guid.ToString()},
                    {"Method", "GetList"}
                }
            };

            // The current user's FQN system variable is passed as the input value for the
            // UniqueName property, so the list is filtered to that user.
            action.Parameters.Add(new Mapping
            {
                SourceType = MappingSourceType.SystemVariable,
                SourceID = "CurrentUserFQN",
                TargetType = MappingTargetType.SmartObjectProperty,
                TargetID = "UniqueName",
                TargetName = "IsDeleted"
            });
            // The UniqueName of a returned row is written into the control whose Guid was passed
            // in, so that control is filled only when the lookup returns a row.
            action.Results.Add(new Mapping
            {
                SourceType = MappingSourceType.SmartObjectProperty,
                SourceID = "UniqueName",
                TargetType = MappingTargetType.Control,
                TargetID = ControlID.ToString()
            });
            return action;
        }
    }
}
