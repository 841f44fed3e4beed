/*
 * Wizard page that lets the user pick a form for a workflow user task and set up how the task
 * drives that form: the form's state, its parameters, action settings with an item reference, data
 * bindings and the rule that fires. Settings arrive through asynchronous forms web-service calls
 * and helper controls, and each multi-step load is named by a task string passed along as
 * userState. The LoadStatus flags keyed by that name record which parts are still pending, and
 * completion handlers clear a flag and call back into the task method, which finishes only when
 * its flags are clear. ProcessLoading turns the combined flags into start and end edges that show
 * or hide the wait overlay and revalidate the page. The host must call SetWizardContainer before
 * Initialize, and Initialize before the Loaded event and OnActivate; baselines recorded while
 * loading feed DetectChanges, and GetResultXml serializes the current selections into the settings
 * XML the host saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.Xml.XPath;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.MVC;
using static Sourcecode.WebDesigner.Designer.Page;
using Sourcecode.WebDesigner.Designer.WizardIcons;
using static Sourcecode.WebDesigner.Designer.MainApplication;

using SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses;
using SourceCode.WebDesigner.DesignerPlugin.Forms.General_Controls;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Service;
using SourceCode.WebDesigner.DesignerPlugin.Forms.Extentions;
using SourceCode.WebDesigner.DesignerPlugin.Forms.SettingsPlugins;
using C1.Silverlight.RichTextBox;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.Loaders;

namespace SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins
{
    /// <summary>
    /// Interaction logic for Page1.xaml
    /// </summary>
    public partial class Page1: UserControl, Sourcecode.WebDesigner.Designer.MVC.IExtendedPlugin, IPlugin, IDisposable, IDragDrop, IActivityDetails, IChanges
    {

        /// <summary>
        /// This is where everything is put in place. Hence the large ammount of bools.
        /// </summary>
        private class LoadStatus
        {
            #region Variables
            /// <summary>
            /// Names the part of a task that a flag tracks. TaskLoading marks the task itself as
            /// started, and the other values mark its outstanding sub-loads. Each task name maps
            /// every value to its own bool property, so several tasks can be in flight at once
            /// without clearing one another's flags.
            /// </summary>
            public enum LoadVariable
            {
                TaskLoading,
                RuleSettings,
                States,
                ActionSettings,
                RuleControlSettings,
                Parameters,
            }
            #endregion

            #region public methods
            /// <summary>
            /// Sets the correct variable to a value based on the given name and variable.
            /// </summary>
            /// <param name="taskName"> Uses the names of the constants as names.</param>
            /// <param name="loadVariable"> The variable to set.</param>
            /// <param name="value"> The boolean value.</param>
            public void SetTaskLoadingVariable(string taskName, LoadVariable loadVariable, bool value)
            {

                // Dispatches first on the task name, which is the userState string carried through
                // the web-service calls. Names that match none of the constants fall through to
                // the generic switch at the end. These include the empty string produced for a
                // null userState and "UpgradeCheck". In that switch TaskLoading has no case, so
                // setting it for such a name does nothing.
                switch (taskName)
                {
                    // Both upgrade task groups track all six variables, including Parameters; they
                    // are the only groups with a Parameters flag.
                    case DO_UPGRADE_TASK:

                        switch (loadVariable)
                        {
                            case LoadVariable.TaskLoading:
                                LoadingLegacySettings = value;
                                return;
                            case LoadVariable.RuleSettings:
                                LoadingLegacySettingsRuleSettings = value;
                                return;
                            case LoadVariable.States:
                                LoadingLegacySettingsStates = value;
                                return;
                            case LoadVariable.ActionSettings:
                                LoadingLegacySettingsActionSettings = value;
                                return;
                            case LoadVariable.RuleControlSettings:
                                LoadingLegacySettingsRuleControlSettings = value;
                                return;
                            case LoadVariable.Parameters:
                                LoadingLegacySettingsParameters = value;
                                return;
                        }
                        // Reached only for a value that is not one of the enum members; nothing is
                        // set and the generic switch is not consulted.
                        return;
                    case DO_UPGRADE_TASK_INIT:

                        switch (loadVariable)
                        {
                            case LoadVariable.TaskLoading:
                                this.LoadingLegacyInitSettings = value;
                                return;
                            case LoadVariable.RuleSettings:
                                this.LoadingLegacyInitSettingsRuleSettings = value;
                                return;
                            case LoadVariable.States:
                                this.LoadingLegacyInitSettingsStates = value;
                                return;
                            case LoadVariable.ActionSettings:
                                this.LoadingLegacyInitSettingsActionSettings = value;
                                return;
                            case LoadVariable.RuleControlSettings:
                                this.LoadingLegacyInitSettingsRuleControlSettings = value;
                                return;
                            case LoadVariable.Parameters:
                                this.LoadingLegacyInitSettingsParameters = value;
                                return;
                        }
                        return;
                    case DO_COPY_TASK:

                        switch (loadVariable)
                        {
                            case LoadVariable.TaskLoading:
                                LoadingCopySettings = value;
                                return;
                            case LoadVariable.RuleSettings:
                                LoadingCopySettingsRuleSettings = value;
                                return;
                            case LoadVariable.States:
                                LoadingCopySettingsStates = value;
                                return;
                            case LoadVariable.ActionSettings:
                                LoadingCopySettingsActionSettings = value;
                                return;
                            case LoadVariable.RuleControlSettings:
                                LoadingCopySettingsRuleControlSettings = value;
                                return;
                            case LoadVariable.Parameters:
                                LoadingCopySettingsParameters = value;
                                return;
                        }
                        return;
                        // The initial-form, client-event and new-form groups have no Parameters
                        // flag. A Parameters update for them leaves the inner switch and returns
                        // here without setting anything, so LoadParametersComplete's reset for
                        // these tasks has no effect.
                        case INIT_FORM_SETTINGS_TASK:
                        switch (loadVariable)
                        {
                            case LoadVariable.TaskLoading:
                                LoadingInitialFormsSettings = value;
                                return;
                            case LoadVariable.RuleSettings:
                                LoadingInitialFormsSettingsRuleSettings = value;
                                return;
                            case LoadVariable.States:
                                LoadingInitialFormsSettingsStates = value;
                                return;
                            case LoadVariable.ActionSettings:
                                LoadingInitialFormsSettingsActionSettings = value;
                                return;
                            case LoadVariable.RuleControlSettings:
                                LoadingInitialFormsSettingsRuleControlSettings = value;
                                return;
                        }
                        return;
                        case CLIENT_EVENT_SETTINGS_TASK:
                        switch (loadVariable)
                        {
                            case LoadVariable.TaskLoading:
                                LoadingClientEventSettings = value;
                                return;
                            case LoadVariable.RuleSettings:
                                LoadingClientEventSettingsRuleSettings = value;
                                return;
                            case LoadVariable.States:
                                LoadingClientEventSettingsStates = value;
                                return;
                            case LoadVariable.ActionSettings:
                                LoadingClientEventSettingsActionSettings = value;
                                return;
                            case LoadVariable.RuleControlSettings:
                                LoadingClientEventSettingsRuleControlSettings = value;
                                return;
                        }
                        return;
                    case NEW_FORM_SETTINGS_TASK:
                        switch (loadVariable)
                        {
                            case LoadVariable.TaskLoading:
                                LoadingNewFormFormsSettings = value;
                                return;
                            case LoadVariable.RuleSettings:
                                LoadingNewFormFormsSettingsRuleSettings = value;
                                return;
                            case LoadVariable.States:
                                LoadingNewFormFormsSettingsStates = value;
                                return;
                            case LoadVariable.ActionSettings:
                                LoadingNewFormFormsSettingsActionSettings = value;
                                return;
                            case LoadVariable.RuleControlSettings:
                                LoadingNewFormFormsSettingsRuleControlSettings = value;
                                return;
                        }
                        return;

                    // For the parameters-reload task, RuleSettings and States break out of the
                    // inner switch and hit the return after it. They are ignored rather than
                    // reaching the generic flags, and Parameters is ignored the same way.
                    case PARAMETERS_FORMSTATE_CHANGED_TASK:
                        switch (loadVariable)
                        {
                            case LoadVariable.RuleSettings:
                            case LoadVariable.States:
                                break;
                            case LoadVariable.TaskLoading:
                                LoadingParametersSettingsStateChanged = value;
                                return;
                            case LoadVariable.ActionSettings:
                                LoadingParametersSettingsStateChangedActionSettings = value;
                                return;
                            case LoadVariable.RuleControlSettings:
                                LoadingParametersSettingsStateChangedRuleControlSettings = value;
                                return;
                        }
                        return;
                    // The show-configure task tracks only TaskLoading, ActionSettings and
                    // RuleControlSettings; the other variables are dropped exactly as for the
                    // parameters-reload task.
                    case SHOW_CONFIGURE_SCREEN_TASK:
                        switch (loadVariable)
                        {
                            case LoadVariable.RuleSettings:
                            case LoadVariable.States:
                                break;
                            case LoadVariable.TaskLoading:
                                LoadingShowConfigureScreen = value;
                                return;
                            case LoadVariable.ActionSettings:
                                LoadingShowConfigureScreenActionSettings = value;
                                return;
                            case LoadVariable.RuleControlSettings:
                                LoadingShowConfigureScreenRuleControlSettings = value;
                                return;
                        }
                        return;
                }

                // Generic flags for unrecognised task names, such as calls made with a null
                // userState. For example, SetTaskLoadingVariable("", RuleSettings, true) sets
                // LoadingRuleSettings, which IsLoading reads directly.
                switch (loadVariable)
                {
                    case LoadVariable.RuleSettings:
                        LoadingRuleSettings = value;
                        return;
                    case LoadVariable.States:
                        LoadingFormStates = value;
                        return;
                    case LoadVariable.ActionSettings:
                        LoadingActionSettings = value;
                        return;
                    case LoadVariable.RuleControlSettings:
                        LoadingRuleControlSettings = value;
                        return;
                    case LoadVariable.Parameters:
                        LoadingFormParameters = value;
                        return;
                }
            }


            /// <summary>
            /// Returns correct variable to a value based on the given name and variable.
            /// </summary>
            /// <param name="taskName"> Uses the names of the constants as names.</param>
            /// <param name="loadVariable"> The variable to set.</param>
            public bool GetTaskLoadingVariable(string taskName, LoadVariable loadVariable)
            {
                // Defaults to false, so any pair without a backing flag reads as not loading.
                // Examples are TaskLoading for an unknown name, States for the show-configure
                // task, and Parameters for the client-event task.
                bool returnValue = false;
                switch (taskName)
                {
                    case DO_UPGRADE_TASK:

                        switch (loadVariable)
                        {
                            case LoadVariable.TaskLoading:
                                returnValue = LoadingLegacySettings;
                                break;
                            case LoadVariable.RuleSettings:
                                returnValue = LoadingLegacySettingsRuleSettings;
                                break;
                            case LoadVariable.States:
                                returnValue = LoadingLegacySettingsStates;
                                break;
                            case LoadVariable.ActionSettings:
                                returnValue = LoadingLegacySettingsActionSettings;
                                break;
                            case LoadVariable.RuleControlSettings:
                                returnValue = LoadingLegacySettingsRuleControlSettings;
                                break;
                            case LoadVariable.Parameters:
                                returnValue = LoadingLegacySettingsParameters;
                                break;
                        }
                        return returnValue;
                    case DO_UPGRADE_TASK_INIT:
                        switch (loadVariable)
                        {
                            case LoadVariable.TaskLoading:
                                returnValue = LoadingLegacyInitSettings;
                                break;
                            case LoadVariable.RuleSettings:
                                returnValue = LoadingLegacyInitSettingsRuleSettings;
                                break;
                            case LoadVariable.States:
                                returnValue = LoadingLegacyInitSettingsStates;
                                break;
                            case LoadVariable.ActionSettings:
                                returnValue = LoadingLegacyInitSettingsActionSettings;
                                break;
                            case LoadVariable.RuleControlSettings:
                                returnValue = LoadingLegacyInitSettingsRuleControlSettings;
                                break;
                            case LoadVariable.Parameters:
                                returnValue = LoadingLegacyInitSettingsParameters;
                                break;
                        }
                        return returnValue;
                    case DO_COPY_TASK:

                        switch (loadVariable)
                        {
                            case LoadVariable.TaskLoading:
                                returnValue = LoadingCopySettings;
                                break;
                            case LoadVariable.RuleSettings:
                                returnValue = LoadingCopySettingsRuleSettings;
                                break;
                            case LoadVariable.States:
                                returnValue = LoadingCopySettingsStates;
                                break;
                            case LoadVariable.ActionSettings:
                                returnValue = LoadingCopySettingsActionSettings;
                                break;
                            case LoadVariable.RuleControlSettings:
                                returnValue = LoadingCopySettingsRuleControlSettings;
                                break;
                            case LoadVariable.Parameters:
                                returnValue = LoadingCopySettingsParameters;
                                break;
                        }
                        return returnValue;
                    case INIT_FORM_SETTINGS_TASK:
                        switch (loadVariable)
                        {
                            case LoadVariable.TaskLoading:
                                returnValue = LoadingInitialFormsSettings;
                                break;
                            case LoadVariable.RuleSettings:
                                returnValue = LoadingInitialFormsSettingsRuleSettings;
                                break;
                            case LoadVariable.States:
                                returnValue = LoadingInitialFormsSettingsStates;
                                break;
                            case LoadVariable.ActionSettings:
                                returnValue = LoadingInitialFormsSettingsActionSettings;
                                break;
                            case LoadVariable.RuleControlSettings:
                                returnValue = LoadingInitialFormsSettingsRuleControlSettings;
                                break;
                        }
                        return returnValue;
                    case CLIENT_EVENT_SETTINGS_TASK:
                        switch (loadVariable)
                        {
                            case LoadVariable.TaskLoading:
                                returnValue = LoadingClientEventSettings;
                                break;
                            case LoadVariable.RuleSettings:
                                returnValue = LoadingClientEventSettingsRuleSettings;
                                break;
                            case LoadVariable.States:
                                returnValue = LoadingClientEventSettingsStates;
                                break;
                            case LoadVariable.ActionSettings:
                                returnValue = LoadingClientEventSettingsActionSettings;
                                break;
                            case LoadVariable.RuleControlSettings:
                                returnValue = LoadingClientEventSettingsRuleControlSettings;
                                break;
                        }
                        return returnValue;
                    case PARAMETERS_FORMSTATE_CHANGED_TASK:
                        switch (loadVariable)
                        {
                            case LoadVariable.TaskLoading:
                                returnValue = LoadingParametersSettingsStateChanged;
                                break;
                            case LoadVariable.ActionSettings:
                                returnValue = LoadingParametersSettingsStateChangedActionSettings;
                                break;
                            case LoadVariable.RuleControlSettings:
                                returnValue = LoadingParametersSettingsStateChangedRuleControlSettings;
                                break;
                        }
                        return returnValue;
                    case SHOW_CONFIGURE_SCREEN_TASK:
                        switch (loadVariable)
                        {
                            case LoadVariable.TaskLoading:
                                returnValue = LoadingShowConfigureScreen;
                                break;
                            case LoadVariable.ActionSettings:
                                returnValue = LoadingShowConfigureScreenActionSettings;
                                break;
                            case LoadVariable.RuleControlSettings:
                                returnValue = LoadingShowConfigureScreenRuleControlSettings;
                                break;
                        }
                        return returnValue;
                    case NEW_FORM_SETTINGS_TASK:
                        switch (loadVariable)
                        {
                            case LoadVariable.TaskLoading:
                                returnValue = LoadingNewFormFormsSettings;
                                break;
                            case LoadVariable.RuleSettings:
                                returnValue = LoadingNewFormFormsSettingsRuleSettings;
                                break;
                            case LoadVariable.States:
                                returnValue = LoadingNewFormFormsSettingsStates;
                                break;
                            case LoadVariable.ActionSettings:
                                returnValue = LoadingNewFormFormsSettingsActionSettings;
                                break;
                            case LoadVariable.RuleControlSettings:
                                returnValue = LoadingNewFormFormsSettingsRuleControlSettings;
                                break;
                        }
                        return returnValue;
                }

                // This is the same fallback as in the setter: unknown names read the generic
                // flags, and TaskLoading here always yields false. Because of this, a task method
                // called with a null userState always takes its start branch and never its
                // finishing branch.
                switch (loadVariable)
                {
                    case LoadVariable.RuleSettings:
                        returnValue = LoadingRuleSettings;
                        break;
                    case LoadVariable.States:
                        returnValue = LoadingFormStates;
                        break;
                    case LoadVariable.ActionSettings:
                        returnValue = LoadingActionSettings;
                        break;
                    case LoadVariable.RuleControlSettings:
                        returnValue = LoadingRuleControlSettings;
                        break;
                    case LoadVariable.Parameters:
                        returnValue = LoadingFormParameters;
                        break;
                }

                return returnValue;
            }

            /// <summary>
            /// Sets all bools to false.
            /// </summary>
            public void Init()
            {
                // Called from Page1_Loaded before LoadingGui is raised. LoadingCancelled is not
                // among the flags reset here, so a cancel recorded earlier survives this reset.
                Loading = false;
                LoadingActionSettings = false;
                LoadingClientEventSettings = false;
                LoadingClientEventSettingsActionSettings = false;
                LoadingClientEventSettingsRuleControlSettings = false;
                LoadingClientEventSettingsRuleSettings = false;
                LoadingClientEventSettingsStates = false;
                LoadingCopySettings = false;
                LoadingCopySettingsActionSettings = false;
                LoadingCopySettingsParameters = false;
                LoadingCopySettingsRuleControlSettings = false;
                LoadingCopySettingsRuleSettings = false;
                LoadingCopySettingsStates = false;
                LoadingForm = false;
                LoadingFormParameters = false;
                LoadingFormStates = false;
                LoadingGui = false;
                LoadingInitialFormsSettings = false;
                LoadingInitialFormsSettingsActionSettings = false;
                LoadingInitialFormsSettingsRuleControlSettings = false;
                LoadingInitialFormsSettingsRuleSettings = false;
                LoadingInitialFormsSettingsStates = false;
                LoadingLegacyInitSettings = false;
                LoadingLegacyInitSettingsActionSettings = false;
                LoadingLegacyInitSettingsParameters = false;
                LoadingLegacyInitSettingsRuleControlSettings = false;
                LoadingLegacyInitSettingsRuleSettings = false;
                LoadingLegacyInitSettingsStates = false;
                LoadingLegacySettings = false;
                LoadingLegacySettingsActionSettings = false;
                LoadingLegacySettingsParameters = false;
                LoadingLegacySettingsRuleControlSettings = false;
                LoadingLegacySettingsRuleSettings = false;
                LoadingLegacySettingsStates = false;
                LoadingNewFormFormsSettings = false;
                LoadingNewFormFormsSettingsActionSettings = false;
                LoadingNewFormFormsSettingsRuleControlSettings = false;
                LoadingNewFormFormsSettingsRuleSettings = false;
                LoadingNewFormFormsSettingsStates = false;
                LoadingParametersSettingsStateChanged = false;
                LoadingParametersSettingsStateChangedActionSettings = false;
                LoadingParametersSettingsStateChangedRuleControlSettings = false;
                LoadingRuleSettings = false;
                LoadingRuleControlSettings = false;
                LoadingSettings = false;                
                LoadingShowConfigureScreen = false;
                LoadingShowConfigureScreenActionSettings = false;
                LoadingShowConfigureScreenRuleControlSettings = false;
                LoadingUser = false;
                LoadingUpgradeTask = false;
                LoadingInitialFormsSettingsTask = false;
                LoadingInitialFormsSettingsTask = false;
                LoadingRuleControlSettings = false;
            }
            #endregion

            #region variables
            /// <summary>
            /// Generic per-category flags. They are set through SetTaskLoadingVariable for
            /// unrecognised task names and read directly by IsLoading.
            /// </summary>
            public bool LoadingRuleSettings { get; set; }
            public bool LoadingFormStates { get; set; }
            public bool LoadingSettings { get; set; }
            public bool LoadingActionSettings { get; set; }
            public bool LoadingFormParameters { get; set; }
            public bool LoadingRuleControlSettings { get; set; }
            public bool LoadingUser { get; set; }
            public bool LoadingGui { get; set; }
            /// <summary>
            /// Cleared when the form browser opens and again when it closes; it is never raised in
            /// this class.
            /// </summary>
            public bool LoadingForm { get; set; }
            /// <summary>
            /// Holds the last IsLoading result computed by ProcessLoading. TryFinish, CanFinish,
            /// WizardContainer_OnCancelling and txtForm_TextChanged read this cached value instead
            /// of recomputing, so it lags until the next ProcessLoading call.
            /// </summary>
            public bool Loading { get; set; }
            // generic loading variables
            public bool LoadingShowConfigureScreen { get; set; }
            public bool LoadingShowConfigureScreenActionSettings { get; set; }
            public bool LoadingShowConfigureScreenRuleControlSettings { get; set; }
            /// <summary>
            /// Each IsLoading... helper ORs every flag of one task group, so the group counts as
            /// busy while any one of its sub-loads is pending.
            /// </summary>
            public bool IsLoadingShowConfigureScreen()
            {
                return LoadingShowConfigureScreen
                    || LoadingShowConfigureScreenActionSettings
                    || LoadingShowConfigureScreenRuleControlSettings;
            }
            public bool LoadingClientEventSettings { get; set; }
            public bool LoadingClientEventSettingsActionSettings { get; set; }
            public bool LoadingClientEventSettingsRuleControlSettings { get; set; }
            public bool LoadingClientEventSettingsStates { get; set; }
            public bool LoadingClientEventSettingsRuleSettings { get; set; }
            public bool IsLoadingClientEventSettings()
            {
                return LoadingClientEventSettings
                    || LoadingClientEventSettingsActionSettings
                    || LoadingClientEventSettingsRuleControlSettings
                    || LoadingClientEventSettingsStates
                    || LoadingClientEventSettingsRuleSettings;
            }

            /// <summary>
            /// Raised and lowered directly by DefaultOptionSelected, outside the task-name switch,
            /// and read by IsLoading. It is distinct from LoadingInitialFormsSettings, the
            /// TaskLoading flag of the same task.
            /// </summary>
            public bool LoadingInitialFormsSettingsTask { get; set; }
            public bool LoadingInitialFormsSettings { get; set; }
            public bool LoadingInitialFormsSettingsRuleSettings { get; set; }
            public bool LoadingInitialFormsSettingsStates { get; set; }
            public bool LoadingInitialFormsSettingsActionSettings { get; set; }
            public bool LoadingInitialFormsSettingsRuleControlSettings { get; set; }

            public bool IsLoadingInitialFormsSettings()
            {
                return LoadingInitialFormsSettings
                    || LoadingInitialFormsSettingsRuleSettings
                    || LoadingInitialFormsSettingsStates
                    || LoadingInitialFormsSettingsActionSettings
                    || LoadingInitialFormsSettingsRuleControlSettings;
            }

            public bool LoadingNewFormFormsSettings { get; set; }
            public bool LoadingNewFormFormsSettingsRuleSettings { get; set; }
            public bool LoadingNewFormFormsSettingsStates { get; set; }
            public bool LoadingNewFormFormsSettingsActionSettings { get; set; }
            public bool LoadingNewFormFormsSettingsRuleControlSettings { get; set; }

            public bool IsLoadingNewFormFormsSettings()
            {
                return LoadingNewFormFormsSettings
                    || LoadingNewFormFormsSettingsRuleSettings
                    || LoadingNewFormFormsSettingsStates
                    || LoadingNewFormFormsSettingsActionSettings
                    || LoadingNewFormFormsSettingsRuleControlSettings;
            }

            public bool LoadingParametersSettingsStateChanged { get; set; }
            public bool LoadingParametersSettingsStateChangedActionSettings { get; set; }
            public bool LoadingParametersSettingsStateChangedRuleControlSettings { get; set; }
            public bool IsLoadingParametersSettingsStateChanged()
            {
                return LoadingParametersSettingsStateChanged
                    || LoadingParametersSettingsStateChangedActionSettings
                    || LoadingParametersSettingsStateChangedRuleControlSettings;
            }

            public bool LoadingCopySettings { get; set; }
            public bool LoadingCopySettingsRuleSettings { get; set; }
            public bool LoadingCopySettingsStates { get; set; }
            public bool LoadingCopySettingsActionSettings { get; set; }
            public bool LoadingCopySettingsRuleControlSettings { get; set; }
            public bool LoadingCopySettingsParameters { get; set; }
            public bool IsLoadingCopySettings()
            {
                return LoadingCopySettings
                    || LoadingCopySettingsRuleSettings
                    || LoadingCopySettingsStates
                    || LoadingCopySettingsActionSettings
                    || LoadingCopySettingsRuleControlSettings
                    || LoadingCopySettingsParameters;
            }
            /// <summary>
            /// Raised by UpgradeCheck just before DoUpgradeTask runs, and lowered in
            /// DoUpgradeTask's finishing branch.
            /// </summary>
            public bool LoadingUpgradeTask { get; set; }

            public bool LoadingLegacyInitSettings { get; set; }
            public bool LoadingLegacyInitSettingsRuleSettings { get; set; }
            public bool LoadingLegacyInitSettingsStates { get; set; }
            public bool LoadingLegacyInitSettingsActionSettings { get; set; }
            public bool LoadingLegacyInitSettingsRuleControlSettings { get; set; }
            public bool LoadingLegacyInitSettingsParameters { get; set; }
            public bool IsLoadingLegacyInitSettings()
            {
                return LoadingLegacyInitSettings
                    || LoadingLegacyInitSettingsRuleSettings
                    || LoadingLegacyInitSettingsStates
                    || LoadingLegacyInitSettingsActionSettings
                    || LoadingLegacyInitSettingsRuleControlSettings
                    || LoadingLegacyInitSettingsParameters;
            }

            public bool LoadingLegacySettings { get; set; }
            public bool LoadingLegacySettingsStates { get; set; }
            public bool LoadingLegacySettingsParameters { get; set; }
            public bool LoadingLegacySettingsRuleSettings { get; set; }
            public bool LoadingLegacySettingsRuleControlSettings { get; set; }
            public bool LoadingLegacySettingsActionSettings { get; set; }
            public bool IsLoadingLegacySettings()
            {
                return LoadingLegacySettings
                    || LoadingLegacySettingsStates
                    || LoadingLegacySettingsParameters
                    || LoadingLegacySettingsRuleSettings
                    || LoadingLegacySettingsRuleControlSettings
                    || LoadingLegacySettingsActionSettings;
            }

            /// <summary>
            /// Set by the self-configure paths and cleared when a new form is selected or the
            /// default view is re-checked. While it is true, IsLoading reports false whatever the
            /// other flags hold, which lets the overlay close.
            /// </summary>
            public bool LoadingCancelled { get; set; }
            #endregion
        }

        #region constant variables
        /// <summary>
        /// Task names travel as the userState object of asynchronous calls and come back in
        /// completion events. GetUserStateString turns them back into strings, which then index
        /// LoadStatus. Most comparisons use plain Equals, so the values must stay distinct and keep
        /// their exact case.
        /// </summary>
        private const string DO_UPGRADE_TASK = "DoUpgradeTask";
        private const string DO_UPGRADE_TASK_INIT = "DoUpgradeTaskInit";
        private const string DO_COPY_TASK = "DoCopyTask";
        private const string INIT_FORM_SETTINGS_TASK = "InitialFormSettingsTask";
        private const string CLIENT_EVENT_SETTINGS_TASK = "ClientEventSettings";
        private const string NEW_FORM_SETTINGS_TASK = "NewFormSettings";
        private const string PARAMETERS_FORMSTATE_CHANGED_TASK = "ParametersReload";
        private const string LOADING_PARAMETERS = "LoadingParameters";
        private const string SHOW_CONFIGURE_SCREEN_TASK = "ShowConfigureScreen";
        #endregion

        #region variables
        /// <summary>
        /// FQN of the activity whose settings were last loaded. DefaultOptionSelected and
        /// DoUpgradeInitTask compare it with ActivityDetails.FQN to detect that the wizard has
        /// moved on to a different activity.
        /// </summary>
        private string _activityFQN = String.Empty;
        private string _activitySystemName = String.Empty;
        private string _activityDisplayName = String.Empty;
        /// <summary>
        /// Mirrors whether ProcessLoading has already shown the wait overlay. It turns the level
        /// reported by IsLoading into start and end edges, so StartLoading and EndLoading each run
        /// once per burst of loading.
        /// </summary>
        private bool _busyLoading = false;
        private bool _actionSettingsChanged = false;
        private bool _activated = false;
        /// <summary>
        /// Result of the server's CanWizardConfigureClientEventForm check. When false, the default
        /// workflow view is disabled, the configure button is off, and GetResultXml writes
        /// CanConfigure="false".
        /// </summary>
        private bool _canConfigureRules = false;
        /// <summary>
        /// Becomes true when no wizard page reports a change, or when the form check-out confirms
        /// the current user. BeforeNext lets the default view move on only after this, and each
        /// activation resets it.
        /// </summary>
        private bool _canContinue = false;
        /// <summary>
        /// Passed to RuleSettings as ClearRules. It is raised whenever the form, activity or state
        /// changes, and lowered once the configure wizard finishes.
        /// </summary>
        private bool _clearRules = false;
        private bool _copied = false;
        private string _currentFormId = String.Empty;
        private string _currentFormName = String.Empty;
        private string _currentItemReference = string.Empty;
        private bool _defaultOptionLoaded = false;
        /// <summary>
        /// While true, AddInitialValues records baselines; the overload with ignoreInitialLoadCheck
        /// bypasses this check.
        /// </summary>
        private bool _getInitialValues = true;
        /// <summary>
        /// True after this wizard's own check-out succeeded. Cancelling the wizard then cancels the
        /// check-out on the server before closing.
        /// </summary>
        private bool _formCheckedOutByWizard = false;
        private string _formCheckedOutBy = string.Empty;
        private bool _formCheckOutMessageStatus = false;
        /// <summary>
        /// Prevents the full settings load from running again. It is set once a load finishes or is
        /// handed off, and reset by selecting a new form, re-checking the default view, switching
        /// to self-configure, or a failed settings request.
        /// </summary>
        private bool _formSettingsLoaded = false;
        private string _formModifiedDate = String.Empty;
        private bool _formStatesAndParametersSettingsChanged = false;
        private string _heading = String.Empty;
        private bool _isConfigureLoading = false;
        private bool _isRuleCanConfigureTested = false;
        private bool _isDisposed = false;
        private bool _isDocLib = false;
        private bool _isFirstRun = false;
        private bool _isReferenceMapped = false;
        private bool _itemReferencesEnabled = true;
        /// <summary>
        /// These two flags mark that the upgrade-init load and the upgrade load have completed,
        /// switching DoUpgradeInitTask and DoUpgradeTask to their finishing branches.
        /// </summary>
        private bool _legacyInitialLoaded = false;
        private bool _legacyLoaded = false;
        /// <summary>
        /// Starts true and is set true again whenever default rule XML arrives. BeforeNext returns
        /// true only while it holds.
        /// </summary>
        private bool _loaded = true;
        private bool _messageShowedRemoveListControlActionSettings = false;
        /// <summary>
        /// Timestamp used for optimistic locking. It is reset to now on each activation, passed to
        /// the sub-controls in round-trip "o" format, and sent with CancelFormCheckOut.
        /// </summary>
        private DateTime _modifiedDate;
        private bool _newState;
        /// <summary>
        /// Set by UpgradeCheck. Afterwards ContinueActivation skips the upgrade-init path and uses
        /// the normal load.
        /// </summary>
        private bool _persistPreviousValues = false;
        private bool _reqContextBrowser = false;
        private bool _ruleSettingsChanged = false;
        private bool _selectedNewForm = false;
        private string _smoConnection = string.Empty;
        private bool _spForm = false;
        private bool _stateChanged = false;
        private bool _statesLoaded = false;
        private string _stateId = string.Empty;
        private string _stateName = string.Empty;
        private bool _upgrade = false;
        private string _userFQN = string.Empty;
        private bool _wizardContainerSet = false;
        private bool _workflowAllocate;

        /// <summary>
        /// Public field that is also exposed through AllPages. OnActivate replaces it with the
        /// host's page array each time.
        /// </summary>
        public object[] _allPages;
        private ActionSettingsItemReferences _actionSettingsItemReferences = null;
        private BrowseFormsControl _formControl = null;
        private ClientWizardControl _clientWizard = null;
        private DataBindings _dataBindings = null;
        /// <summary>
        /// Pages taken out of the wizard, keyed by their former position as a byte, so
        /// ConfigureWizardPages can reinsert them at the same index.
        /// </summary>
        private Dictionary<byte, IWizardControl> _removedPages;

        /// <summary>
        /// These completion handlers are stored on first use. A stored handler shows that the
        /// shared soap client is already subscribed, so later calls do not subscribe again.
        /// </summary>
        private EventHandler<GetActivityFormsUserTaskSettingsCompletedEventArgs> _getActivityFormsUserTaskSettingsCompletedEventArgs;
        private EventHandler<GetFormDefaultStateRuleXmlCompletedEventArgs> _getFormDefaultStateRuleXml;
        private EventHandler<EnsureFormCheckedOutToCurrentUserCompletedEventArgs> _ensureFormCheckedOutCompleted;

        // form states and parameters wizard container
        private WizardContainer _formBrowserWizardContainer = null;
        /// <summary>
        /// The states and parameters helpers are created once and re-pointed at the current form on
        /// later calls. Their completion delegates are stored so each subscribes only once.
        /// </summary>
        private FormCurrentStates _formCurrentStates = null;
        private FormCurrentStates.StatesCompleteHandler _statesCompleteHandler = null;

        // form paramters
        private FormParameters _formParameters = null;
        private FormParameters.ParametersCompleteHandler _parameterCompleteHandler = null;
        /// <summary>
        /// Single client for the forms web service. It is built in SetupWebServiceSoapClient during
        /// Initialize and aborted in Dispose.
        /// </summary>
        private FormsWebServiceSoapClient _soapClient = null;
        private FrameworkElement _container;

        // current wizard container
        private WizardContainer _wizardContainer = null;
        // configure form states and parameters wizard container
        private WizardContainer _configureWizardContainer = null;
        /// <summary>
        /// Wrapper over the host's input data, built in the constructor; it supplies the current
        /// form, the context type and the connection.
        /// </summary>
        private InputDataClass _inputData = null;
        /// <summary>
        /// Keeps the rule page that gets loaded when changing the page.
        /// </summary>
        private IWizardControl _tempRulePage;

        /// <summary>
        /// Created in Initialize. Page1_Loaded and almost every loading method dereference it, so
        /// Initialize must run before the control's Loaded event.
        /// </summary>
        private LoadStatus _loadStatus = null;
        // data object of form settings for this activity
        private ObjectDataClass _formObjectData = null;
        // data object of current activity configured settings (used for upgraded activities)
        private ObjectDataClass _settingsObjectData = null;
        private Panel _panelConfigure = null;
        private Popup _formPopUp = null;
        private Popup _settingsPopup = null;
        private RuleSettings _ruleSettings = null;
        /// <summary>
        /// Baseline tuples of (heading, value, control) captured while loading. DetectChanges
        /// compares current settings against them, and the parameters popup uses them to restore
        /// the original state's settings when the user switches back.
        /// </summary>
        private List<Tuple<String, String, Object>> _initialValues = null;
        /// <summary>
        /// Rebuilt by DetectChanges and exposed through Changes; OnActivate clears it.
        /// </summary>
        private List<Change> _changes = null;
        // the new secondary item references to be pushed up
        private XElement _secondaryItemRefs;
        // the default form xml element
        private XElement _elDefaultForm;
        // the updated secondaryItemRefs - sent back when form is changed
        private XElement _newSecondaryItemReferences;
        // default rulesettings
        private XElement _elDefaultRuleSettings;
        // the action screen settings xml
        private XElement _elActionSettings;
        // the databings settings xml
        private XElement _elDataBindingsSettings;
        // the parameters settings xml
        private XElement _elParametersXml;
        // the rule settings xml
        private XElement _elRuleSettings;
        // holds the settings xml of the current settings of an existing activity
        private XElement _elSettings;

        /// <summary>
        /// One reusable Change instance per kind of change, created in Initialize. Detection adds
        /// or removes the same instance on every pass, and _changeCreateState also carries the new
        /// state's name in ExtraData.
        /// </summary>
        private Change _changeActionSettings;
        private Change _changeCreateState;
        private Change _changeDisplayName;
        private Change _changeDatabindings;
        private Change _changeActionWorklistItemBindings;
        private Change _changeItemReference;
        private Change _changeStateChanged;
        private Change _changeWorkflowAllocationChanged;

        /// <summary>
        /// Set from the capability check when the form has a list control filled from workflow
        /// actions. It drives the warning message and the removal of those controls from LoadForm
        /// bindings.
        /// </summary>
        private string _populateListControlDetectedName;
        /// <summary>
        /// Set true at the end of LoadConfigureScreen and cleared when a task starts. Task methods
        /// refuse to finish until it is true, so they wait for the configure pages to exist.
        /// </summary>
        private bool _isConfigureScreenLoaded = false;
        /// <summary>
        /// Item reference validity captured when the configure popup loads, restored if the popup
        /// closes without finishing.
        /// </summary>
        private bool _previousIsItemReferenceValue = false;
        // if a populate list control is detected - show additional message
        private bool _populateListControlDetected = false;

        #endregion

        #region methods
        /// <summary>
        /// Disables all four wizard buttons and the page's own controls while a load is in
        /// progress. ShowButtons(false, true) also disables the parameters button.
        /// </summary>
        private void StartLoading()
        {
            this._wizardContainer.OverrideButtonStates(false, false, false, false);
            ShowButtons(false, true);
            ShowRadioButtons(false);
        }

        /// <summary>
        /// Checks to see if we are still busy with an asynchronous operation.
        /// </summary>
        /// <returns></returns>
        private bool IsLoading()
        {
            // allow the loader to be hidden when the exit button is pressed.
            if (this._loadStatus.LoadingCancelled)
            {
                // A cancelled load reports idle even while flags are still set. ProcessLoading
                // then sees a falling edge and hides the overlay.
                return false;
            }

            // Combines the generic flags with every task group's aggregate, so a single true flag
            // anywhere keeps the page in its loading state.
            return this._loadStatus.LoadingActionSettings
                || this._loadStatus.LoadingForm
                || this._loadStatus.LoadingFormParameters
                || this._loadStatus.LoadingFormStates
                || this._loadStatus.LoadingGui
                || this._loadStatus.LoadingRuleSettings
                || this._loadStatus.LoadingRuleControlSettings
                || this._loadStatus.LoadingSettings
                || this._loadStatus.LoadingUser
                || this._loadStatus.LoadingUpgradeTask
                || this._loadStatus.LoadingInitialFormsSettingsTask
                || this._loadStatus.IsLoadingLegacySettings()
                || this._loadStatus.IsLoadingClientEventSettings()
                || this._loadStatus.IsLoadingCopySettings()
                || this._loadStatus.IsLoadingInitialFormsSettings()
                || this._loadStatus.IsLoadingLegacyInitSettings()
                || this._loadStatus.IsLoadingNewFormFormsSettings()
                || this._loadStatus.IsLoadingParametersSettingsStateChanged()
                || this._loadStatus.IsLoadingShowConfigureScreen();
        }
        private void CancelLoading()
        {
        }
        /// <summary>
        /// Runs once each time ProcessLoading sees loading end. It revalidates the form field and
        /// buttons, may open the configure wizard when the item reference is invalid, and then
        /// removes the overlay.
        /// </summary>
        private void EndLoading()
        {
            this.ValidateTxtForm(true);
            this.EnsureItemReference();
            this.ToggleWaitState(false);
        }

        /// <summary>
        /// Ensures item reference - sets use reference mode if needed.
        /// </summary>
        private void EnsureItemReference()
        {
            // This control stays null until a configure screen has been built once, so before that
            // nothing happens.
            if (this._actionSettingsItemReferences != null)
            {
                if (!this._actionSettingsItemReferences.IsItemReferenceValid)
                {
                    // Opens the configure wizard as if the button had been clicked, so the user
                    // fixes the reference. btnConfigure_Click returns at once if a configure load
                    // is already running or anything is still loading.
                    this.btnConfigure_Click(null, null);
                }
            }
        }

        /// <summary>
        /// Validates the txt form and disables or enables buttons.
        /// </summary>
        /// <param name="configureWizardPages"></param>
        private void ValidateTxtForm(bool configureWizardPages)
        {
            // reset buttons

            if (this.rdbSelfConfigureActions.IsChecked == true)
            {
                // Self-configure mode always disables the configure button and enables parameters
                // only with a form. It enables the two radio buttons only when rules can be
                // configured, then resets the wizard buttons and returns before
                // ConfigureWizardPages, whatever configureWizardPages says.
                this.ShowButtons(false, true);

                if (!this.txtForm.IsEmpty())
                {
                    this.btnParameters.IsEnabled = true;

                    // enable configure if can configure rule
                    if (!this._canConfigureRules)
                    {
                        this.ShowRadioButtons(false);
                    }
                    else
                    {
                        this.ShowRadioButtons(true);
                    }
                }
                else // txtform is empty
                {
                    this.ShowRadioButtons(false);

                }

                this._wizardContainer.ResetButtonStates();
                return;
            }

            // show buttons
            if (!this.txtForm.IsEmpty())
            {
                // Default view with a form selected: buttons reset and every control on the page
                // enabled.
                this._wizardContainer.ResetButtonStates();
                this.ShowButtons(true, true);
                // If the server reported a workflow-action list control and the warning has not
                // been acknowledged, checking self-configure raises its Checked handler, which
                // moves the activity off the default view.
                this.ShowRadioButtons(true);

                // if a populate list control is detected - show additional message asking
                // if user wants to switch to self configure mode.
                if (this._populateListControlDetected && !this._messageShowedRemoveListControlActionSettings)
                {
                    // show message
                    this.rdbSelfConfigureActions.IsChecked = true;
                }
            }
            else
            {
                // With no form selected, both buttons and both radio buttons are disabled.
                ShowButtons(false, true);
                this.ShowRadioButtons(false);
            }

            // Only callers passing true rebuild the summary-page layout and run change detection;
            // txtForm_TextChanged passes false.
            if (configureWizardPages)
            {
                this.ConfigureWizardPages(true);
            }

        }

        private void ProcessLoading()
        {

            // Caches the aggregate state in Loading; the two transitions below compare it with
            // _busyLoading.
            this._loadStatus.Loading = this.IsLoading();

            // if a new task has started
            if (this._loadStatus.Loading == true
                && this._busyLoading == false)
            {
                // Rising edge: a load has just begun. The early return keeps EndLoading from
                // running in the same call, and further calls while still loading change nothing.
                this._busyLoading = true;

                this.StartLoading();
                this.ToggleWaitState(true);

                return;
            }

            // an operation has finished
            if (_loadStatus.Loading == false
                && this._busyLoading == true)
            {
                // Falling edge: every pending load has finished. EndLoading revalidates and hides
                // the overlay, and calls made while the state is unchanged do nothing.
                this._busyLoading = false;
                this.EndLoading();
            }

        }


        public event EventHandler<KeyEventArgs> KeyDown;

        /// <summary>
        /// Shows the animated loader and a blocking overlay and halves the root's opacity while
        /// waiting, then reverses all of it.
        /// </summary>
        public void ToggleWaitState(bool wait)
        {
            if (wait)
            {
                this.loader.StartAnimation();
                this.rectOverlay.Visibility = Visibility.Visible;
                this.LayoutRoot.Opacity = 0.5;
            }
            else
            {
                this.loader.StopAnimation();
                this.loader.Visibility = Visibility.Collapsed;
                this.rectOverlay.Visibility = Visibility.Collapsed;
                this.LayoutRoot.Opacity = 1;
            }
            // Example: wait = true gives 0.5, wait = false gives 1. The form field, browse button
            // and radio buttons get the value separately from the root.
            double opacity = wait ? 0.5 : 1;
            this.rdbDefaultWorkflowView.Opacity = opacity;
            this.rdbSelfConfigureActions.Opacity = opacity;
            this.txtForm.Opacity = opacity;
            this.btnSelectForm.Opacity = opacity;
        }
        #endregion

        #region Properties
        /// <summary>
        /// True when the chosen state does not yet exist on the form and must be created.
        /// GetResultXml then writes createNew="true" with only a name, and DetectStateChanges
        /// reports a CreateState change.
        /// </summary>
        public bool NewState
        {
            get
            {
                return this._newState;
            }
            private set
            {
                this._newState = value;
            }
        }

        /// <summary>
        /// Compares PreviousFormId with the id now in txtForm, ignoring case. PreviousFormId is set
        /// from saved settings and after each completed load. A null PreviousFormId never equals
        /// any id, not even the empty id returned for an empty field.
        /// </summary>
        public bool IsFormChanged
        {
            get { return !String.Equals(PreviousFormId, FormId, StringComparison.OrdinalIgnoreCase); }
        }
        /// <summary>
        /// True when the input data's workflow start type is "Events", in any case. Several mapping
        /// branches then treat the item reference as mapped.
        /// </summary>
        public bool IsEventStartType
        {
            get
            {
                return String.Equals(this._inputData.WorkflowStartType, "Events", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Exposes the same flag that GetResultXml writes as the mapped attribute of ItemReference.
        /// </summary>
        public bool MapReference
        {
            get
            {
                return this._isReferenceMapped;
            }
            set
            {
                this._isReferenceMapped = value;
            }
        }

        public bool StateChanged
        {
            get
            {
                return this._stateChanged;
            }
            set
            {
                this._stateChanged = value;
            }
        }

        public DateTime ModifiedDate
        {
            get
            {
                return this._modifiedDate;
            }
            set
            {
                this._modifiedDate = value;
            }
        }

        public string ConnectionString
        {
            get
            {
                return this._smoConnection;
            }
            set
            {
                this._smoConnection = value;
            }
        }

        /// <summary>
        /// Parses the field's XML on every read; an empty field gives an empty string, and callers
        /// treat that as "no form selected".
        /// </summary>
        public string FormId
        {
            get
            {
                if (this.txtForm.IsEmpty())
                {
                    return String.Empty;
                }

                XElement elForm = XElement.Parse(this.txtForm.GetXml());
                return SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers.General.GetFormId(elForm);
            }
        }

        public string FormName
        {
            get
            {
                if (this.txtForm.IsEmpty())
                {
                    return String.Empty;
                }
                XElement elForm = XElement.Parse(this.txtForm.GetXml());
                return SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers.General.GetFormName(elForm);
            }
        }

        /// <summary>
        /// Set from the states service, from a successful check-out, or to the current time when a
        /// first-run self-configure result is built. It is written to FormSettings/ModifiedDate.
        /// </summary>
        public string FormModifiedDate
        {
            get
            {
                return this._formModifiedDate;
            }
        }

        /// <summary>
        /// Built from the application root URL. SetupWebServiceSoapClient chooses transport
        /// security when this address starts with https.
        /// </summary>
        public string FormsWebServiceEndpointAddress
        {
            get
            {
                return MainApplicationControl.RootURL + "EventWeb/FormsWebService.asmx";
            }
        }

        /// <summary>
        /// Display name of the selected rule. It comes from saved or default rule XML, or from the
        /// rule combo when the configure wizard finishes.
        /// </summary>
        public string FormRule
        {
            get;
            private set;
        }

        public string FormValue
        {
            get { return this.txtForm.GetXml(); }
        }
        /// <summary>
        /// Set from the saved form in Initialize and updated to FormId whenever a load finishes
        /// with a changed form.
        /// </summary>
        public string PreviousFormId
        {
            get;
            private set;
        }
        /// <summary>
        /// SelectedStateName and SelectedStateId hold the state chosen in saved settings, while
        /// StateName and StateId below hold the state resolved for the current form. When the names
        /// differ, the result methods read the live sub-controls instead of cached XML.
        /// </summary>
        public string SelectedStateName
        {
            get;
            set;
        }
        public string SelectedStateId
        {
            get;
            set;
        }
        /// <summary>
        /// Resolved state id, set by the states handler and by the parameters popup.
        /// </summary>
        public string StateId
        {
            get
            {
                return this._stateId;
            }
            set
            {
                this._stateId = value;
            }
        }
        public string StateName
        {
            get
            {
                return this._stateName;
            }
            set
            {
                this._stateName = value;
            }
        }

        public object[] AllPages
        {
            get
            {
                return this._allPages;
            }
            private set
            {
                this._allPages = value;
            }
        }


        /// <summary>
        /// Resolved from all pages on each activation. Its FQN keys the settings requests and the
        /// rule capability check.
        /// </summary>
        public ClientEventWizardActivity ActivityDetails
        {
            get;
            private set;
        }

        /// <summary>
        /// State names of the current form, rebuilt by PopulateFormStatesCompleted_Handler. The
        /// default task-state name is added first when that state does not yet exist.
        /// </summary>
        public List<string> FormStates
        {
            get;
            private set;
        }

        public XElement FormSettings
        {
            get
            {
                return this._elSettings;
            }
        }
        /// <summary>
        /// Parameter settings written to the result. It is set from saved settings, from the
        /// parameters service, or from the parameters popup.
        /// </summary>
        public XElement ParametersXml
        {
            get
            {
                return this._elParametersXml;
            }
            set
            {
                this._elParametersXml = value;
            }
        }

        #endregion

        /// <summary>
        /// True only when the process's current settings hold form settings whose item reference is
        /// marked mapped. Every step is null-checked, so any missing piece yields false.
        /// </summary>
        private bool IsStartActivityReferenceMapped
        {
            get
            {
                return this._settingsObjectData != null
                && this._settingsObjectData.FormSettings != null
                && this._settingsObjectData.FormSettings.ItemReference != null
                && this._settingsObjectData.FormSettings.ItemReference.Mapped;
            }
        }
        /// <summary>
        /// Builds the UI and takes the current form id and name from input data; empty values keep
        /// the empty-string defaults. The soap client and load state are created in Initialize, not
        /// here.
        /// </summary>
        public Page1()
        {
            InitializeComponent();
            this._inputData = new InputDataClass(MainApplicationControl.InputData);
            if (!string.IsNullOrEmpty(this._inputData.CurrentFormId))
            {
                this._currentFormId = this._inputData.CurrentFormId;
            }
            if (!string.IsNullOrEmpty(this._inputData.CurrentFormName))
            {
                this._currentFormName = this._inputData.CurrentFormName;
            }
        }

        #region IExtendedPlugin Members
        public void OnDragLeave(object dragdata, MouseEventArgs e)
        {
            // do nothing
        }

        public IDragDrop OnDragOver(object dragData, MouseEventArgs e)
        {
            return null;
        }

        public void OnDrop(object dragData, MouseEventArgs e)
        {
            // do nothing
        }

        public bool BeforeBack()
        {
            return true;
        }

        /// <summary>
        /// Gate for leaving the page, checked in order. Navigation is refused while loading. A form
        /// is required. In the default view the item reference is validated. Change detection is
        /// then refreshed, and the method either allows moving on or starts an asynchronous
        /// check-out whose handler advances the wizard itself.
        /// </summary>
        public bool BeforeNext()
        {
            // Refused silently while any load is pending.
            if (this.IsLoading())
            {
                return false;
            }
            // validate form
            if (this.txtForm.IsEmpty())
            {
                MainPage.ShowMessage(SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Resources.FormRequired, false);
                return false;
            }

            // check to see if we are busy mapping references - in an open popup
            if (this.rdbDefaultWorkflowView.IsChecked == true)
            {
                // An invalid item reference blocks navigation with a message.
                if (!this._actionSettingsItemReferences.IsItemReferenceValid)
                {
                    MainPage.ShowMessage(SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Resources.ItemReferenceInvalid, false);
                    return false;
                }

                // The reference is marked mapped but none is stored. If the reference control is
                // itself mapped with no selection, the configure wizard opens so the user can pick
                // one and BeforeNext returns false. Otherwise a message asks for a reference.
                if (this._itemReferencesEnabled &&
                    this._isReferenceMapped &&
                    string.IsNullOrEmpty(this._currentItemReference))
                {
                    if (this._actionSettingsItemReferences.IsReferenceMapped
                        && string.IsNullOrEmpty(this._actionSettingsItemReferences.SelectedItemReference))
                    {
                        // force to screen - continue validation after configure's wizard OnFinish
                        this.btnConfigure_Click(null, null);
                        return false;
                    }

                    MainPage.ShowMessage(SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Resources.ReferenceRequired, false);
                    return false;
                }
            }

            // before next is not called again after validating the configure settings

            // detect changes to run before next validation
            this.ConfigureWizardPages(true);

            // cannot detect changes if a new state are created
            // if state is new - go straight to the rules page
            if (!SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers.General.WizardHasChanged(this._wizardContainer.Pages))
            {
                // ConfigureWizardPages(true) has just run DetectChanges and may have hidden the
                // summary page. With no changes, nothing needs saving to the form, so no check-out
                // is required and the page may continue.
                this._canContinue = true;
            }

            // check if we can check out the form
            if (this.rdbDefaultWorkflowView.IsChecked == true && !_canContinue && this._loaded)
            {
                // The check-out is asynchronous and this call still returns false.
                // EnsureFormCheckedOutToCurrentUserCompleted_Handler sets _canContinue and calls
                // ContinueToNextPage when the form belongs to this user. FormId must parse as a
                // GUID.
                this._soapClient.EnsureFormCheckedOutToCurrentUserAsync(new Guid(FormId), _smoConnection);
                
            }

            // Self-configure needs no check-out. The default view continues only after no changes
            // or a confirmed check-out, and both cases also need _loaded.
            if ((this.rdbSelfConfigureActions.IsChecked == true || this._canContinue) && this._loaded)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        // method that needs to be called to initialize plugin
        public void Initialize(Activity activity)
        {
        }

        /// <summary>
        /// Only the first container is kept and later calls are ignored, so the cancel handler is
        /// attached once. Initialize reads Pages and AdditionalProperties from this container, so
        /// this call must come first.
        /// </summary>
        public void SetWizardContainer(WizardContainer wizardContainer)
        {
            if (this._wizardContainerSet)
            {
                return;
            }
            this._wizardContainerSet = true;
            this._wizardContainer = wizardContainer;

            // hook to cancel event
            this._wizardContainer.OnCancelling += new EventHandler<WizardContainer.CancelArgs>(WizardContainer_OnCancelling);
        }

        /// <summary>
        /// Cancelling while the cached Loading flag is set keeps the wizard open.
        /// </summary>
        private void WizardContainer_OnCancelling(object sender, WizardContainer.CancelArgs e)
        {
            if (this._loadStatus.Loading)
            {
                e.CloseWizard = false;
            }
            // cancel form check-out if needed
            if (!this._wizardContainer.Finished && this._formCheckedOutByWizard && !string.IsNullOrEmpty(this.FormId))
            {
                // The form was checked out by this wizard and the wizard has not finished. Closing
                // is deferred, the check-out is cancelled on the server, and the completion
                // handler closes the wizard.
                e.CloseWizard = false;
                this._soapClient.CancelFormCheckOutCompleted += new EventHandler<CancelFormCheckOutCompletedEventArgs>(SoapClient_CancelFormCheckOutCompleted);
                this._soapClient.CancelFormCheckOutAsync(this.FormId, this._smoConnection, this._modifiedDate.ToString());
            }
        }

        /// <summary>
        /// Detaches itself first and then closes the wizard without inspecting the event arguments.
        /// </summary>
        private void SoapClient_CancelFormCheckOutCompleted(object sender, CancelFormCheckOutCompletedEventArgs e)
        {
            ((FormsWebServiceSoapClient)sender).CancelFormCheckOutCompleted -= SoapClient_CancelFormCheckOutCompleted;
            this._wizardContainer.ForceClose();
        }

        /// <summary>
        /// Finishing is refused while the item reference is invalid or while the cached Loading
        /// flag is set.
        /// </summary>
        public bool TryFinish()
        {

            // check to see if we are busy mapping references - in an open popup
            if (this._actionSettingsItemReferences != null)
            {
                if (!this._actionSettingsItemReferences.IsItemReferenceValid)
                {
                    MainPage.ShowMessage(SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Resources.ItemReferenceInvalid, false);
                    return false;
                }
            }

            return !this._loadStatus.Loading;
        }

        // Methods implemented by interface IPlugin
        //
        public void BeginAsynchronousIsComplete(bool showMessages, object onFinishedMethod)
        {
            // do nothing
        }

        /// <summary>
        /// With showMessage false only loading is checked. With true, the default view also needs a
        /// form, and a message explains the refusal.
        /// </summary>
        public bool CanFinish(bool showMessage)
        {
            if (this._loadStatus.Loading)
            {
                return false;
            }

            if (!showMessage)
            {
                return true;
            }

            if (this.rdbDefaultWorkflowView.IsChecked == true && this.txtForm.IsEmpty())
            {
                MainPage.ShowMessage(SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Resources.FormRequired, false);
                return false;
            }

            return true;
        }

        // context browser type
        public string ContextBrowserType
        {
            get
            {
                return "FormsUserTask";
            }
        }
        // result label
        public string GetResultDisplayText()
        {
            return string.Empty;
        }

        public string GetResultReturnType()
        {
            return string.Empty;
        }

        // result xml
        public string GetResultXml()
        {
            // Builds a Settings root and returns only its child elements joined into one string;
            // the root element itself is not part of the returned text.
            XDocument resultXml = new XDocument();

            // create root node Settings
            XElement elsettings = new XElement("Settings");
            resultXml.Add(elsettings);

            if (!this._canConfigureRules)
            {
                elsettings.SetAttributeValue("CanConfigure", false);
            }

            // create root node FormSettings
            XElement elformSettings = new XElement("FormSettings");
            // The form XML is added as the element's text, so it is stored escaped rather than as
            // nested elements.
            elformSettings.Add(new XElement("Form", this.txtForm.GetXml()));

            // The ItemReference element is written only while item references are enabled.
            // Initialize turns them off for contexts other than Forms and FormsSP, and
            // ClearClientEvent or the configure wizard can turn them back on.
            if (this._itemReferencesEnabled)
            {
                // add item reference if enabled for context
                XElement ItemReferenceElement = new XElement("ItemReference");
                string itemReferenceValue = string.Empty;
                // For a mapped reference, the stored reference is preferred, then the configure
                // control's selection. If neither has a value, mapped is reset to false so the
                // saved attribute agrees with the empty element.
                if (this._isReferenceMapped)
                {
                    if (!string.IsNullOrEmpty(this._currentItemReference))
                    {
                        itemReferenceValue = this._currentItemReference;
                        ItemReferenceElement.Add(itemReferenceValue);
                    }
                    else if (!string.IsNullOrEmpty(this._actionSettingsItemReferences.SelectedItemReference))
                    {
                        itemReferenceValue = this._actionSettingsItemReferences.SelectedItemReference;
                        ItemReferenceElement.Add(itemReferenceValue);
                    }
                    else
                    {
                        // no reference is mapped
                        this._isReferenceMapped = false;
                    }
                }
                // Example: a mapped stored reference gives <ItemReference
                // mapped="true">…</ItemReference> with the reference text inside, while an
                // unmapped one gives <ItemReference mapped="false" />.
                ItemReferenceElement.Add(new XAttribute("mapped", _isReferenceMapped));
                elformSettings.Add(ItemReferenceElement);
            }

            // References picked in the form browser take precedence. Otherwise only the
            // SecondaryItemRef child of the references passed in input data is copied.
            if (this._newSecondaryItemReferences != null)
            {
                elformSettings.Add(this._newSecondaryItemReferences);
            }
            else if (this._secondaryItemRefs != null)
            {
                elformSettings.Add(this._secondaryItemRefs.Element("SecondaryItemRef"));
            }

            // create root node State
            if (!string.IsNullOrEmpty(this.StateId) || !string.IsNullOrEmpty(this.StateName))
            {
                // A State element is written only when a state id or name is known. An existing
                // state is written with its id and name; a new state gets only a name, which
                // defaults to the WorkflowTask resource text.
                XElement elState = new XElement("State");
                elState.Add(new XAttribute("createNew", this.NewState));
                if (!this.NewState)
                {
                    elState.Add(new XAttribute("id", this.StateId));
                    elState.Add(new XElement("Name", this.StateName));
                }
                else
                {
                    XElement stateName = new XElement("Name");
                    if (!string.IsNullOrEmpty(this.StateName))
                    {
                        stateName.SetValue(this.StateName);
                    }
                    else
                    {
                        stateName.SetValue(SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Resources.WorkflowTask);
                    }

                    elState.Add(stateName);
                }
                if (!String.IsNullOrEmpty(this.FormId))
                {
                    // Runs UpdateEventedList for the selected form each time a State element is
                    // written.
                    SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers.General.UpdateEventedList(this.FormId);
                }

                elformSettings.Add(elState);
            }

            // On a first run in self-configure mode, the form's modified date is stamped with the
            // current time in round-trip format before being written.
            if (this._isFirstRun && this.rdbSelfConfigureActions.IsChecked == true)
            {
                this._formModifiedDate = DateTime.Now.ToString("o");
            }

            // Validated date
            elformSettings.Add(new XElement("ModifiedDate", this.FormModifiedDate));

            // save form settings
            elsettings.Add(elformSettings);

            // parameters settings
            elsettings.Add(this.ParametersXml);

            // rule settings
            XElement elRuleSettings = GetRuleSettingsResultElement();
            // A copy is added, so the ActionId/ConditionId blanking below changes only the output,
            // never the cached rule settings.
            if (elRuleSettings != null)
            {
                elRuleSettings = new XElement(elRuleSettings);
                elsettings.Add(elRuleSettings);
            }

            // action settings
            XElement elActionSettings = GetActionSettingsResultElement();
            if (elActionSettings != null)
            {
                elsettings.Add(elActionSettings);
            }

            // bindings settings
            XElement elBindingsSettings = GetDataBindingsSettingsResultElement();
            if (elBindingsSettings != null)
            {
                elsettings.Add(elBindingsSettings);
            }

            // modified date of client event settings
            elsettings.Add(new XElement("ModifiedDate", this.ModifiedDate.ToString("o")));

            // try save the checkboxes
            elsettings.Add(new XElement("DefaultConfigureForm", this.rdbDefaultWorkflowView.IsChecked));

            // In self-configure mode the copied rule settings have ActionId and ConditionId
            // written as empty values.
            if (this.rdbSelfConfigureActions.IsChecked == true && elRuleSettings != null)
            {
                var actionIdElement = elRuleSettings.Element("ActionId");
                if (actionIdElement != null)
                {
                    actionIdElement.Value = string.Empty;
                }

                var conditionIdElement = elRuleSettings.Element("ConditionId");
                if (conditionIdElement != null)
                {
                    conditionIdElement.Value = string.Empty;
                }
            }

            // proc data live/staging settings
            XElement liveData = new XElement("Data");
            // The Data element is written as "Live" in every case.
            liveData.Value = "Live";
            elsettings.Add(liveData);

            StringBuilder resultStr = new StringBuilder();
            // Example: the result reads like
            // "<FormSettings>…</FormSettings><RuleSettings>…</RuleSettings>…<Data>Live</Data>", a
            // sequence of sibling elements with no wrapper.
            foreach (XElement element in resultXml.Root.Elements())
            {
                resultStr.Append(element.ToString());
            }
            return resultStr.ToString();
        }
        public int HelpId
        {
            get
            {
                return 10302;
            }
        }

        /// <summary>
        /// Needs _wizardContainer set beforehand. It creates the change objects, load status and
        /// soap client, and snapshots the saved and current settings. It then fills txtForm from
        /// saved settings or from the form being edited, and finally asks whether the form is
        /// checked out.
        /// </summary>
        public void Initialize(string xmlData, string objectData)
        {
            // xmlData carries the first-run flag. A value that does not parse as a bool leaves it
            // false, and null or empty xmlData leaves the field's default.
            if (!string.IsNullOrEmpty(xmlData))
            {
                this._isFirstRun = false;
                bool.TryParse(xmlData, out this._isFirstRun);
            }

            // determine if activity is already published
            bool activityExistsInServer = false;
            // A missing, null or unparsable IsActivityPublished value counts as not published.
            if (this._wizardContainer.AdditionalProperties.ContainsKey("IsActivityPublished"))
            {
                object stream = this._wizardContainer.AdditionalProperties["IsActivityPublished"];
                if (stream == null || !bool.TryParse(stream.ToString(), out activityExistsInServer))
                {
                    activityExistsInServer = false;
                }
            }


            // initialize change variables
            this._changes = new List<Change>();
            // Each Change object is created once and reused, so detection adds and removes the
            // same instance on every pass.
            this._changeActionSettings = new Change(ChangeType.ActionBindingsChanged, null);
            this._changeDatabindings = new Change(ChangeType.ActionBindingsChanged, null);
            this._changeActionWorklistItemBindings = new Change(ChangeType.ActionWorklistBindingsChanged, null);
            this._changeCreateState = new Change(ChangeType.CreateState, null);
            this._changeItemReference = new Change(ChangeType.ActionBindingsChanged, null);
            this._changeStateChanged = new Change(ChangeType.ActionBindingsChanged, null);
            this._changeDisplayName = new Change(ChangeType.ActionBindingsChanged, null);
            this._changeWorkflowAllocationChanged = new Change(ChangeType.ActionBindingsChanged, null);

            this._initialValues = new List<Tuple<string, string, object>>();

            // setup client wizard
            if (this._wizardContainer.Pages.Count > 0
                && this._wizardContainer.Pages[0] is ClientWizardControl)
            {
                // When the first wizard page is the client wizard and this is its first run, it is
                // marked as batch processed.
                this._clientWizard = (ClientWizardControl)this._wizardContainer.Pages[0];
                if (this._clientWizard.FirstRun)
                {
                    this._clientWizard.BatchProcessed = true;
                }
            }
            // set Loading variables
            this._loadStatus = new LoadStatus();
            frameControl.Text = SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Resources.UserTaskForm;
            lblForm.Text = SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Resources.FormsProcessSettingsDetails_Form;
            txtForm.DropOnly();
            txtForm.Watermark = SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Resources.SelectForm;
            this.txtFormRequired.Visibility = System.Windows.Visibility.Visible;
            this.txtFormRequired.Opacity = 1;

            rdbDefaultWorkflowView.Content = SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Resources.FormsProcessSettingsDetails_DefaultWorkFlowView;
            rdbSelfConfigureActions.Content = SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Resources.FormsProcessSettingsDetails_SelfConfigure;

            txbFormMessage.Text = SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Resources.MessageFormWillBeCheckedOut;

            this.FormStates = new List<string>();

            this._removedPages = new Dictionary<byte, IWizardControl>();

            #region Client Event Settings

            // Item references are supported only for the Forms and FormsSP context types, compared
            // ignoring case.
            if (!string.Equals(this._inputData.ContextType, "Forms", StringComparison.OrdinalIgnoreCase) 
                && !string.Equals(this._inputData.ContextType, "FormsSP", StringComparison.OrdinalIgnoreCase))
            {
                _itemReferencesEnabled = false;
            }
            this._secondaryItemRefs = this._inputData.SecondaryItemRefs;
            this._isDocLib = (this._inputData.IsDocLib == true);

            this._smoConnection = this._inputData.SmoConnection;
            // Only the part after the first colon is kept. For example "label:name" becomes
            // "name", and "a:b:c" becomes "b". The check-out handler compares the owner against
            // the same part.
            string userFQN = SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers.General.GetUserFQN();

            if (userFQN.Contains(":"))
            {
                this._userFQN = userFQN.Split(':')[1];
            }
            else
            {
                this._userFQN = userFQN;
            }
            // The soap client must exist before the check-out query below and before any
            // activation.
            this.SetupWebServiceSoapClient();

            // get form data object
            string tempInputData = string.Concat("<Root>", objectData, "</Root>");
            // objectData is wrapped in a Root element so that several top-level settings elements
            // parse as one document.
            this._formObjectData = new ObjectDataClass(tempInputData);

            // get current activity data object
            string tempCurrentActivityData = string.Concat(@"<Root>" + MainApplicationControl.Process.SettingsData + "</Root>");
            // Snapshot of the process's current activity settings. It decides start-activity
            // reference mapping and supplies a fallback form.
            this._settingsObjectData = new ObjectDataClass(tempCurrentActivityData);


            // check for first activity configure - need to first setup with default values
            this._upgrade = !this._formObjectData.IsLive;
            this._copied = this._formObjectData.IsCopied;

            // Saved settings name a form: restore the form, the default-view choice, the item
            // reference mapping and the state.
            if (!this._formObjectData.IsEmpty && this._formObjectData.IsFormSettingsSet && this._formObjectData.FormSettings != null && !String.IsNullOrEmpty(this._formObjectData.FormSettings.Form))
            {
                XElement elForm = XElement.Parse(this._formObjectData.FormSettings.Form);
                this.PreviousFormId = elForm.GetFormId();
                elForm.SetExpressionFieldTooltip(this.txtForm, elForm.GetFormName());
                this.txtForm.SetValue(elForm);

                // save the new activity setting form name
                this.AddInitialValues("FormName", this.FormName, true);

                // A saved DefaultConfigureForm of false means self-configure. For an activity
                // already published, the default view can no longer be chosen.
                if (this._formObjectData.DefaultConfigureForm == false)
                {
                    this.rdbSelfConfigureActions.IsChecked = true;
                    // form configure is disabled in infopath - ensure self configure
                    if (activityExistsInServer)
                    {
                        this.rdbDefaultWorkflowView.IsEnabled = false;
                    }
                    this._wizardContainer.ResetButtonStates();
                }
                else
                {
                    this.rdbDefaultWorkflowView.IsChecked = true;

                    if (this._formObjectData != null && this._formObjectData.FormSettings != null)
                    {
                        if (this._formObjectData.FormSettings.ItemReference != null)
                        {
                            // A mapped saved reference keeps its value; an unmapped one clears it.
                            if (this._formObjectData.FormSettings.ItemReference.Mapped)
                            {
                                this._isReferenceMapped = true;
                                this._currentItemReference = this._formObjectData.FormSettings.ItemReference.Value;
                            }
                            else
                            {
                                this._isReferenceMapped = false;
                                this._currentItemReference = string.Empty;
                            }
                        }
                        else
                        {
                            // handle backwards incompatibilities - if item reference setting is missing
                            // in the form settings settings - assume it is mapped.

                            // previously there is no validation for form settings map of form settings
                            // - that could have been true even if not mapped
                            this._isReferenceMapped = true;
                            this._currentItemReference = String.Empty;
                        }

                        // we had to pull out new from settings to allow form change
                        if (this._formObjectData.FormSettings.State != null)
                        {
                            // A missing CreateNew counts as false. Only an existing state keeps
                            // its id; a new state is matched later by name alone.
                            this._newState = this._formObjectData.FormSettings.State.CreateNew.HasValue ? this._formObjectData.FormSettings.State.CreateNew.Value : false;
                            if (!this._newState)
                            {
                                this.SelectedStateId = this._formObjectData.FormSettings.State.Id;
                            }
                            this.SelectedStateName = this._formObjectData.FormSettings.State.Name;
                        }
                        else
                        {
                            // Saved form settings with no State element leave no selected state.
                            this.SelectedStateId = this.SelectedStateName = string.Empty;
                        }
                    }
                }
            }
            else // load editect form passed in input data
            {
                // No saved form: use the form being edited from input data, otherwise the form in
                // the current activity settings, otherwise leave the field empty. The default view
                // is selected in every case.
                if (!string.IsNullOrEmpty(this._inputData.EditFormGuid))
                {
                    this._currentFormId = this._inputData.EditFormGuid;
                }
                if (!string.IsNullOrEmpty(this._inputData.EditFormName))
                {
                    this._currentFormName = this._inputData.EditFormName;
                }

                if (!string.IsNullOrEmpty(this._currentFormName))
                {
                    // we edit form from button, default it to the current form
                    // 'current form' is not available when loading from pab
                    this._elDefaultForm = SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers.General.FormField(this._currentFormName, this._currentFormId);
                    this._elDefaultForm.SetExpressionFieldTooltip(this.txtForm, this._elDefaultForm.GetFormName());
                    this.txtForm.SetValue(this._elDefaultForm);
                }
                else if (this._settingsObjectData != null
                    && this._settingsObjectData.FormSettings != null
                    && !string.IsNullOrEmpty(this._settingsObjectData.FormSettings.Form))
                {
                    // Fallback to the form named in the current activity's own settings.
                    XElement startActivityForm = XElement.Parse(this._settingsObjectData.FormSettings.Form);
                    startActivityForm.SetExpressionFieldTooltip(this.txtForm, startActivityForm.GetFormName());
                    this.txtForm.SetValue(startActivityForm);
                }

                this.rdbDefaultWorkflowView.IsChecked = true;
                this._wizardContainer.ResetButtonStates();
            }

            // Check-out status is requested only when a form is present, and
            // GetFormCheckedOutToUser skips the request in self-configure mode.
            if (!this.txtForm.IsEmpty())
            {
                string formId = XElement.Parse(this.txtForm.GetXml()).GetFormId();
                this.GetFormCheckedOutToUser(formId);
            }

            #endregion
        }

        public bool IsMinMaxButtonEnabled
        {
            get { return false; }
        }

        /// <summary>
        /// Invokes the callback at once. The argument must be an OnPluginInitializationCompleted
        /// delegate, because the result of the as-cast is invoked directly.
        /// </summary>
        public void NotifyHostWhenInitialized(object onInitializationCompleted)
        {
            (onInitializationCompleted as OnPluginInitializationCompleted)();
        }

        public void OnActivate(object wizardContainer
            , object parent
            , object[] allPages)
        {
            // Each activation resets _canContinue, the change list and the locking timestamp
            // before anything else runs.
            this._allPages = allPages;
            this._canContinue = false;
            if (this._changes != null)
            {
                this._changes.Clear();
            }

            // set the last saved modified date, to use for optimistic locking
            this._modifiedDate = DateTime.Now;


            // detect the change in the running activity - refresh current data
            this._wizardContainer = wizardContainer is WizardContainer ? wizardContainer as WizardContainer : null;
            // The container passed in replaces the one from SetWizardContainer, and anything else
            // becomes null. The heading shown on the configure screens is taken from the current
            // page's title.
            if (this._wizardContainer != null && this._wizardContainer.CurrentPage != null)
            {
                this._heading = this._wizardContainer.CurrentPage.PageTitle;
            }
            this.ActivityDetails = ClientEventWizardActivity.GetClientWizardActivity(this._allPages, this._wizardContainer);

            // Reinserts pages removed earlier, such as the summary page, without running change
            // detection.
            ConfigureWizardPages();

            if (!_formSettingsLoaded)
            {
                // With a form selected, the server first decides whether rules can be configured.
                // Its completion handler calls ContinueActivation if the page has not been
                // activated yet.
                if (!string.IsNullOrEmpty(this.FormId))
                {
                    this.CanConfigureClientEvent();
                }
                else
                {
                    this.ContinueActivation();
                }
            }
            else
            {
                // Settings are already loaded. When rules cannot be configured, the page only ends
                // the GUI load here; when they can, activation was already driven through
                // CanConfigureClientEvent.
                if (!this._canConfigureRules)
                {
                    ConfigureWizardPages();
                    this.ActivateComplete();
                    this.ProcessLoading();
                }
                // else already called CanConfigureClientEvent
            }
        }

        private void ContinueActivation()
        {

            // Load paths in priority order: self-configure, copied activity, upgrade not yet
            // persisted, the normal default load for a selected form, or nothing to load.
            if (this.rdbSelfConfigureActions.IsChecked == true)
            {
                // activities don't get populated when self configure
                this._activityFQN = this.ActivityDetails.FQN;

                // Self-configure loads states, default rules and parameters once per form, without
                // the configure-screen chain, and records the saved state as the baseline.
                if (!this._formSettingsLoaded)
                {
                    // necessary for proper selection on configure
                    if (_formObjectData != null && _formObjectData.FormSettings != null && _formObjectData.FormSettings.State != null)
                    {
                        SelectedStateId = _formObjectData.FormSettings.State.Id;
                        SelectedStateName = this._formObjectData.FormSettings.State.Name;
                        this.AddInitialValues("StateName", this.SelectedStateName);
                        this.AddInitialValues("StateID", this.SelectedStateId);

                    }

                    this._wizardContainer.ResetButtonStates();
                    if (!_populateListControlDetected)
                    {
                        this.LoadSelfConfigureSettings();
                    }
                    else
                    {
                        this.LoadSelfConfigureSettingsForDetectedListControl();
                    }

                    this._formSettingsLoaded = true;
                }
                this.ActivateComplete();

                this._activated = true;
                return;
            }

            // handle upgraded activities - first run - load actionsettings and databindings
            if (this._copied)
            {
                // A copied activity loads its full settings under DO_COPY_TASK.
                this.DoCopyTask();
                return;
            }

            // An upgrade first runs the init task. UpgradeCheck later sets _persistPreviousValues
            // so this branch is not taken again.
            if (this._upgrade && !this._persistPreviousValues)
            {
                // validate the settings
                this.DoUpgradeInitTask();
                return;
            }

            // load settings - only load them if a form has been selected
            if (!String.IsNullOrEmpty(this.FormId))
            {
                this.DefaultOptionSelected();
            }
            else
            {
                // No form selected: end the GUI load so the overlay can clear.
                this.ActivateComplete();
                this._activated = true;

                this._wizardContainer.ResetButtonStates();

                this.ProcessLoading();
            }
        }

        public void OnPageSizeMaximized(Size newSize)
        {

        }

        public void OnPageSizeRestored()
        {
        }

        public bool RequiresContextBrowser
        {
            get
            {
                return this._reqContextBrowser;
            }
            set
            {
                this._reqContextBrowser = value;
            }
        }

        public bool RequiresUsersSearch
        {
            get { return false; }
        }

        public void SetParentType(string parentType, bool parentExtendedStringDragDrop)
        {
            //do nothing
        }

        public bool ShowDataFieldsInContextBrowser
        {
            get { return false; }
        }

        public bool ShowReferenceFieldsInContextBrowser
        {
            get { return false; }
        }

        public bool WaitForAsynchronousIsComplete()
        {
            return false;
        }

        private void Page1_Loaded(object sender, RoutedEventArgs e)
        {
            // this method runs twice, so do loading settings only once
            if (!this._formSettingsLoaded)
            {
                // set Loading variables
                this._loadStatus.Init();
                // The Loaded event can fire more than once, so this runs only until settings have
                // loaded. It resets every flag and raises LoadingGui, which keeps the overlay up
                // until ActivateComplete lowers it.
                this._loadStatus.LoadingGui = true;

                this.ProcessLoading();
            }
        }

        public bool IsDisposed
        {
            get
            {
                return this._isDisposed;
            }
        }

        public void Dispose()
        {
            // Aborts the web-service client and disposes the helper controls that were created,
            // then marks the page disposed for IsDisposed.
            if (_soapClient != null)
            {
                _soapClient.Abort();
                _soapClient = null;
            }

            if (this._formParameters != null)
            {
                this._formParameters.Dispose();
            }

            if (this._actionSettingsItemReferences != null)
            {
                this._actionSettingsItemReferences.Dispose();
                this._actionSettingsItemReferences = null;
            }
            if (this._dataBindings != null)
            {
                this._dataBindings.Dispose();
                this._dataBindings = null;
            }

            if (this._ruleSettings != null)
            {
                this._ruleSettings.Dispose();
                this._ruleSettings = null;
            }

            if (this._formCurrentStates != null)
            {
                this._formCurrentStates.Dispose();
                this._formCurrentStates = null;
            }
            this._isDisposed = true;
        }

        public List<Change> Changes
        {
            get
            {
                return this._changes;
            }
        }
        #endregion

        #region private methods
        private void SetupWebServiceSoapClient()
        {
            EndpointAddress endpointAddress = new EndpointAddress(FormsWebServiceEndpointAddress);
            // Chooses transport security when the endpoint is https, checked in lower case, and no
            // security otherwise.
            System.ServiceModel.BasicHttpBinding binding = SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers.General.GetWebServiceBinding(endpointAddress.Uri.AbsoluteUri.ToLower().StartsWith("https") ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
            this._soapClient = new FormsWebServiceSoapClient(binding, endpointAddress);

            // These three handlers are attached for the client's whole lifetime; the other
            // completion handlers are attached lazily by the methods that first need them.
            this._soapClient.EnsureFormCheckedOutToCurrentUserCompleted += new EventHandler<EnsureFormCheckedOutToCurrentUserCompletedEventArgs>(EnsureFormCheckedOutToCurrentUserCompleted_Handler);
            this._soapClient.CanWizardConfigureClientEventFormCompleted += new EventHandler<CanWizardConfigureClientEventFormCompletedEventArgs>(CanWizardConfigureClientEventFormCompleted);
            this._soapClient.GetFormCheckedOutToUserCompleted += new EventHandler<GetFormCheckedOutToUserCompletedEventArgs>(GetFormCheckedOutToUserCompleted);

        }

        private void ShowButtons(bool show, bool loadingfunction)
        {
            // The configure button always follows show. The parameters button changes only when
            // loadingfunction is true, so ShowButtons(false, false) leaves it unchanged.
            this.btnConfigure.IsEnabled = show;
            if (loadingfunction)
            {
                this.btnParameters.IsEnabled = show;
            }
        }

        private void ShowRadioButtons(bool show)
        {
            rdbSelfConfigureActions.IsEnabled = show;
            rdbDefaultWorkflowView.IsEnabled = show;
        }

        private void UpdateWizardContainerPages()
        {
            // Plugin containers whose context browser type is UserForm or SelectedForm, compared
            // ignoring case, are shown only when a form is selected.
            bool visible = true;
            if (this.txtForm.IsEmpty())
            {
                visible = false;
            }

            foreach (IWizardControl page in this._wizardContainer.Pages)
            {
                PluginContainer container = page as PluginContainer;
                if (container != null)
                {
                    if (StringComparer.OrdinalIgnoreCase.Equals(container.ContextBrowserType, "UserForm")
                        || (StringComparer.OrdinalIgnoreCase.Equals(container.ContextBrowserType, "SelectedForm")))
                    {
                        container.ShowPluginContainer = visible;
                    }
                }
            }
        }

        /// <summary>
        /// Called when a different form is selected. Clears client event variables so that old values 
        /// don't persist when going to config on new form.
        /// </summary>
        private void ClearClientEvent()
        {
            // Resets per-form settings before a different form or activity is loaded. Action,
            // binding, parameter and edited rule XML are cleared, references are re-enabled and
            // marked mapped, and allocation returns to true. The default rule settings are not
            // cleared.
            this.SelectedStateId = String.Empty;
            this.SelectedStateName = String.Empty;
            this.FormStates.Clear();

            // clear client variables
            this._currentItemReference = string.Empty;

            // Raising _clearRules makes the next RuleSettings initialization start without the
            // previous rules.
            this._elActionSettings = null;
            this._clearRules = true;

            // we only change between states with items references
            this._currentItemReference = string.Empty;
            this._elDataBindingsSettings = null;
            this._elParametersXml = null;
            this._elRuleSettings = null;
            this._itemReferencesEnabled = true;
            this._isRuleCanConfigureTested = false;
            this._isReferenceMapped = true;
            // default rulesettings should not be cleared

            this._newSecondaryItemReferences = null;
            this._secondaryItemRefs = null;
            this._spForm = false;
            this._workflowAllocate = true; // allocate by manager work list

            // remove these on a state change
            this._actionSettingsChanged = false;
            this._ruleSettingsChanged = false;

            // A new state keeps its pending name and id so it can still be created for the new
            // form.
            if (!this._newState)
            {
                this._stateId = string.Empty;
                this._stateName = string.Empty;
            }
        }

        private void LoadParametersSettingsStateChanged()
        {
            // Passing null userState routes every flag of this call to LoadStatus' generic set.
            this.LoadParametersSettingsStateChanged(null);
        }

        private void LoadParametersSettingsStateChanged(object userState)
        {
            // Two-phase method. The first call raises the task flag and builds the configure
            // pages. Completion handlers call it again, and once action settings and rule loads
            // are done and the pages exist, it clears the flag and revalidates.
            if (this._loadStatus.GetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.TaskLoading) == true)
            {
                // Still waiting, so it returns without touching the overlay; a later completion
                // will call back in.
                if (this._loadStatus.GetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.ActionSettings) == true
                    || this._loadStatus.GetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.RuleControlSettings) == true
                    || !this._isConfigureScreenLoaded)
                {
                    return;
                }

                this._loadStatus.SetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.TaskLoading, false);
                this.ValidateTxtForm(true);
                this.ProcessLoading();
            }
            else
            {
                this._loadStatus.SetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.TaskLoading, true);
                // Clearing this flag makes the finishing branch wait until LoadConfigureScreen has
                // built the pages.
                this._isConfigureScreenLoaded = false;
                this.ProcessLoading();
                // LoadConfigureScreen calls back into this method at its end for this task, so a
                // fully synchronous build can finish within this same call.
                this.LoadConfigureScreen(userState);
            }
        }


        private void LoadConfigureScreen()
        {
            this.LoadConfigureScreen(null);
        }

        private void LoadConfigureScreen(object userState)
        {
            // get data binding settings element
            XElement itemReferenceElement = null;
            // Without bound settings, the reference comes from _currentItemReference when mapped.
            // With bound settings, it comes from the LoadForm reference field, whose text holds
            // escaped XML.
            if (_elDataBindingsSettings == null)
            {
                if (this._isReferenceMapped)
                {
                    if (string.IsNullOrEmpty(this._currentItemReference))
                    {
                        itemReferenceElement = null;
                    }
                    else
                    {
                        itemReferenceElement = XElement.Parse(this._currentItemReference);
                    }
                }
                else
                {
                    // not mapped.
                }
            }
            else
            {
                XElement ItemReference = this._elDataBindingsSettings.XPathSelectElement("LoadForm/Fields/ReferenceField");
                if (ItemReference != null)
                {
                    // The field's text is itself XML and is parsed a second time to get the
                    // reference element.
                    itemReferenceElement = XElement.Parse(ItemReference.Value);
                }
                else
                {
                    itemReferenceElement = null;
                }
            }

            // Data fields and the LoadForm element exist only when binding settings have been
            // loaded.
            XElement elDataFields = null;
            if (_elDataBindingsSettings == null)
            {
                elDataFields = null;
            }
            else
            {
                elDataFields = this._elDataBindingsSettings.Element("DataFields");
            }

            XElement elLoadForm = null;
            if (_elDataBindingsSettings == null)
            {
                elLoadForm = null;
            }
            else
            {
                elLoadForm = this._elDataBindingsSettings.Element("LoadForm");

                // if populate list control is detected populate - remove populate list control controls
                if (this._populateListControlDetected)
                {
                    // Removes workflow-action list controls from the LoadForm element in place,
                    // then drops the cached action settings so they are configured again.
                    RemovePopulateListControl(elLoadForm);

                    // configure first - reset saved activity settings
                    this._elActionSettings = null;
                }
            }
            XElement elRuleSettings = null;

            // use new modified data if available
            if (!this._ruleSettingsChanged)
            {
                // Unedited rules use the defaults from the server or from saved settings. After
                // the configure wizard or an upgrade, the edited rule XML is used instead.
                elRuleSettings = this._elDefaultRuleSettings;
            }
            else
            {
                elRuleSettings = this._elRuleSettings;
            }


            // Raised before the control is built. It is cleared just below if the control finished
            // synchronously, and otherwise by OnItemReferenceLoadingComplete_Handler.
            this._loadStatus.SetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.ActionSettings, true);

            // A state name or id chosen in the parameters popup or resolved from the form wins
            // over the saved selection.
            ActionSettingsItemReferences.ConstructorInfo infoAction = new ActionSettingsItemReferences.ConstructorInfo
            {
                FormId = this.FormId,
                FormName = this.FormName,
                SmoConnection = this._smoConnection,
                StateName = string.IsNullOrEmpty(this._stateName) ? this.SelectedStateName : this._stateName,
                StateId = string.IsNullOrEmpty(this._stateId) ? this.SelectedStateId : this._stateId,
                ActivityName = this._activityFQN,
                ModifiedDate = this._modifiedDate.ToString("o"),
                IsReferenceMapped = this._isReferenceMapped,
                IsFirstRun = this._isFirstRun,
                ActionSettingsChanged = this._actionSettingsChanged,
                CurrentItemReference = itemReferenceElement == null ? string.Empty : itemReferenceElement.ToString(SaveOptions.DisableFormatting),
                ItemReferencesEnabled = this._itemReferencesEnabled,
                ConfiguredActionSettings = this._elActionSettings,
                UserState = userState
            };

            // The control is created once and re-initialized afterwards, so its two events are
            // subscribed only once.
            if (this._actionSettingsItemReferences == null)
            {
                this._actionSettingsItemReferences = new ActionSettingsItemReferences(infoAction);
                this._actionSettingsItemReferences.OnItemReferenceLoaded += new ActionSettingsItemReferences.ItemReferencesLoadedHandler(OnItemReferencesComplete_Handler);
                this._actionSettingsItemReferences.OnLoadingComplete += new ActionSettingsItemReferences.LoadingComplete(OnItemReferenceLoadingComplete_Handler);
            }
            else
            {
                this._actionSettingsItemReferences.Init(infoAction);
            }

            // Loading false means no asynchronous fetch was started, so the flag is cleared right
            // away.
            if (this._actionSettingsItemReferences.Loading == false)
            {
                // no change or item reference is off
                this._loadStatus.SetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.ActionSettings, false);
            }

            // The data-bindings control is built synchronously, and no load flag tracks it.
            DataBindings.ConstructorInfo infoDataBinding = new DataBindings.ConstructorInfo
            {
                Heading = this._heading,
                WizardContainer = this._configureWizardContainer,
                DatafieldElement = elDataFields,
                FormId = this.FormId,
                FormName = this.FormName,
                LoadFormElement = elLoadForm,
                ReferenceElement = itemReferenceElement
            };

            // load databindings control
            if (this._dataBindings == null)
            {
                this._dataBindings = new DataBindings(infoDataBinding);
            }
            else
            {
                this._dataBindings.Init(infoDataBinding);
            }

            // processing done synchronously - GetRulesStarted - this is set to false
            // this will need to be changed if this becomes asynchronous
            // btw GetRulesStarted does get called so no worries for now
            this._loadStatus.SetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.RuleControlSettings, true);

            RuleSettings.ConstructorInfo infoRule = new RuleSettings.ConstructorInfo
            {
                ClearRules = this._clearRules,
                Heading = this._heading,
                CanConfigureRules = this._canConfigureRules,
                StartRuleSettingsElement = elRuleSettings,
                StateChanged = this.StateChanged,
                NewState = this.NewState,
                FormId = FormId,
                FormName = this.FormName,
                IsFirstRun = this._isFirstRun,
                StateId = this.StateId,
                StateName = this.StateName,
                ActivityDetails = this.ActivityDetails,
                ModifiedDate = this._modifiedDate,
                WorkflowAllocate = (this._isFirstRun || this._workflowAllocate), // always allocate first time
                WizardContainer = this._configureWizardContainer,
                UserState = userState
            };

            // Both rule events are subscribed here when this method first creates the control.
            if (this._ruleSettings == null)
            {
                this._ruleSettings = new RuleSettings(infoRule);
                this._ruleSettings.ruleControl.GetRulesCompleted += new EventHandler<GetRuleHandlersActivityNameXmlCompletedEventArgs>(ruleControl_GetRulesCompleted);
                this._ruleSettings.ruleControl.GetRulesStarted += new EventHandler<SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses.CallBackArgs>(ruleControl_GetRulesStarted);
            }
            else
            {
                this._ruleSettings.Init(infoRule);
            }

            // The flag takes PopulateRules' return value. ruleControl_GetRulesCompleted clears it
            // again for this task.
            this._loadStatus.SetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.RuleControlSettings, this._ruleSettings.PopulateRules());

            // populate wizardcontrol with the three configure wizard control

            if (this._configureWizardContainer != null)
            {
                // Pages are added in the order action settings, data bindings, rules, and each is
                // told its container. This happens only when a configure container exists, which
                // btnConfigure_Click creates.
                this._configureWizardContainer.AddPage(this._actionSettingsItemReferences);
                this._actionSettingsItemReferences.SetWizardContainer(this._configureWizardContainer);

                this._configureWizardContainer.AddPage(this._dataBindings);
                this._dataBindings.SetWizardContainer(this._configureWizardContainer);
                
                this._configureWizardContainer.AddPage(this._ruleSettings);
                this._ruleSettings.SetWizardContainer(this._configureWizardContainer);
            }

            // Signals to waiting task methods that the configure pages now exist.
            this._isConfigureScreenLoaded = true;

            // Calls back into the upgrade or copy task, or the parameters-reload task, so it can
            // finish if every flag cleared synchronously.
            if ((userState != null && GetUserStateString(userState).Equals(Page1.DO_UPGRADE_TASK))
                || (userState != null && GetUserStateString(userState).Equals(Page1.DO_COPY_TASK)))
            {
                this.LoadSettings(userState);
            }

            if (userState != null && GetUserStateString(userState).Equals(Page1.PARAMETERS_FORMSTATE_CHANGED_TASK))
            {
                this.LoadParametersSettingsStateChanged(userState);
            }
        }

        private void ruleControl_GetRulesStarted(object sender, SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses.CallBackArgs e)
        {
            // When the rule control starts a fetch, the rule flag of the task named in the event's
            // userState is raised and the overlay refreshed.
            this._loadStatus.SetTaskLoadingVariable(GetUserStateString(e.UserState), LoadStatus.LoadVariable.RuleControlSettings, true);
            this.ProcessLoading();
        }

        private void ShowConfigureScreen()
        {
            this.ShowConfigureScreen(null);
        }

        private void ShowConfigureScreen(object userState)
        {
            // Same construction as LoadConfigureScreen, but the finishing call opens the configure
            // wizard in a popup. This method does not call itself again; the finishing call comes
            // from the action-settings and rule completion handlers.
            if (this._loadStatus.GetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.TaskLoading) == true)
            {
                // A sub-load is still pending. The overlay is refreshed and the next completion
                // calls back in.
                if (this._loadStatus.GetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.ActionSettings) == true
                    || this._loadStatus.GetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.RuleControlSettings) == true)
                {
                    this.ProcessLoading();
                    return;
                }

                // Every part has loaded, so the task flag is cleared before the popup opens.
                this._loadStatus.SetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.TaskLoading, false);
                this.ProcessLoading();

                if (this._configureWizardContainer != null)
                {
                    // Clearing the control's userState keeps its later events from routing back
                    // into this task.
                    this._actionSettingsItemReferences.UserState = null;

                    this._configureWizardContainer.ResetPagesPosition();
                    // The popup's Loaded and Closed handlers save and restore item reference
                    // validity around the edit.
                    this._settingsPopup = MainPage.ShowPopup((FrameworkElement)this._configureWizardContainer);
                    this._settingsPopup.Loaded += SettingsPopup_Loaded;
                    this._settingsPopup.Closed += SettingsPopup_Closed;
                    
                    // The wizard is made draggable through the popup's drag panel.
                    this._panelConfigure = MainPage.GetPopupDragPanel(this._settingsPopup);
                    this._configureWizardContainer.SetDragPanel(this._panelConfigure);
                }
                return;
            }

            // First call: the task flag is raised and the overlay appears.
            this._loadStatus.SetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.TaskLoading, true);
            this.ProcessLoading();


            // get data binding settings element
            XElement itemReferenceElement = null;
            // Resolves the item reference in the same way as LoadConfigureScreen.
            if (_elDataBindingsSettings == null)
            {
                if (this._isReferenceMapped)
                {
                    if (string.IsNullOrEmpty(this._currentItemReference))
                    {
                        itemReferenceElement = null;
                    }
                    else
                    {
                        itemReferenceElement = XElement.Parse(this._currentItemReference);
                    }
                }
                else
                {
                    // not mapped.
                }
            }
            else
            {
                XElement ItemReference = this._elDataBindingsSettings.XPathSelectElement("LoadForm/Fields/ReferenceField");
                if (ItemReference != null)
                {
                    itemReferenceElement = XElement.Parse(ItemReference.Value);
                }
                else
                {
                    itemReferenceElement = null;
                }
            }

            XElement elDataFields = null;
            if (_elDataBindingsSettings == null)
            {
                elDataFields = null;
            }
            else
            {
                elDataFields = this._elDataBindingsSettings.Element("DataFields");
            }

            XElement elLoadForm = null;
            if (_elDataBindingsSettings == null)
            {
                elLoadForm = null;
            }
            else
            {
                elLoadForm = this._elDataBindingsSettings.Element("LoadForm");

                // if populate list control is detected populate - remove populate list control controls
                if (this._populateListControlDetected)
                {
                    // As in LoadConfigureScreen, detected workflow-action list controls are
                    // removed and cached action settings are dropped.
                    RemovePopulateListControl(elLoadForm);

                    // configure first - reset saved activity settings
                    this._elActionSettings = null;
                }
            }
            XElement elRuleSettings = null;

            // use new modified data if available
            if (!this._ruleSettingsChanged)
            {
                elRuleSettings = this._elDefaultRuleSettings;
            }
            else
            {
                elRuleSettings = this._elRuleSettings;
            }


            // Raised before the control is built and cleared below if it loaded synchronously.
            this._loadStatus.SetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.ActionSettings, true);

            ActionSettingsItemReferences.ConstructorInfo infoAction = new ActionSettingsItemReferences.ConstructorInfo
            {
                FormId = this.FormId,
                FormName = this.FormName,
                SmoConnection = this._smoConnection,
                StateName = string.IsNullOrEmpty(this._stateName) ? this.SelectedStateName : this._stateName,
                StateId = string.IsNullOrEmpty(this._stateId) ? this.SelectedStateId : this._stateId,
                ActivityName = this._activityFQN,
                ModifiedDate = this._modifiedDate.ToString("o"),
                IsReferenceMapped = this._isReferenceMapped,
                IsFirstRun = this._isFirstRun,
                ActionSettingsChanged = this._actionSettingsChanged,
                CurrentItemReference = itemReferenceElement == null ? string.Empty : itemReferenceElement.ToString(SaveOptions.DisableFormatting),
                ItemReferencesEnabled = this._itemReferencesEnabled,
                ConfiguredActionSettings = this._elActionSettings,
                UserState = userState
            };

            if (this._actionSettingsItemReferences == null)
            {
                this._actionSettingsItemReferences = new ActionSettingsItemReferences(infoAction);
                this._actionSettingsItemReferences.OnItemReferenceLoaded += new ActionSettingsItemReferences.ItemReferencesLoadedHandler(OnItemReferencesComplete_Handler);
                this._actionSettingsItemReferences.OnLoadingComplete += new ActionSettingsItemReferences.LoadingComplete(OnItemReferenceLoadingComplete_Handler);
            }
            else
            {
                this._actionSettingsItemReferences.Init(infoAction);
            }

            if (this._actionSettingsItemReferences.Loading == false)
            {
                // no change or item reference is off
                this._loadStatus.SetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.ActionSettings, false);
            }

            DataBindings.ConstructorInfo infoDataBinding = new DataBindings.ConstructorInfo
            {
                Heading = this._heading,
                WizardContainer = this._configureWizardContainer,
                DatafieldElement = elDataFields,
                FormId = this.FormId,
                FormName = this.FormName,
                LoadFormElement = elLoadForm,
                ReferenceElement = itemReferenceElement
            };

            // load databindings control
            if (this._dataBindings == null)
            {
                this._dataBindings = new DataBindings(infoDataBinding);
            }
            else
            {
                this._dataBindings.Init(infoDataBinding);
            }

            // The rule flag starts cleared here and is then set from PopulateRules' return value.
            this._loadStatus.SetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.RuleControlSettings, false);

            RuleSettings.ConstructorInfo infoRule = new RuleSettings.ConstructorInfo
            {
                ClearRules = this._clearRules,
                Heading = this._heading,
                CanConfigureRules = this._canConfigureRules,
                StartRuleSettingsElement = elRuleSettings,
                StateChanged = this.StateChanged,
                NewState = this.NewState,
                FormId = FormId,
                FormName = this.FormName,
                IsFirstRun = this._isFirstRun,
                StateId = this.StateId,
                StateName = this.StateName,
                ActivityDetails = this.ActivityDetails,
                ModifiedDate = this._modifiedDate,
                WorkflowAllocate = (this._isFirstRun || this._workflowAllocate), // always allocate first time
                WizardContainer = this._configureWizardContainer,
                UserState = userState
            };

            if (this._ruleSettings == null)
            {
                // When this method first creates the control, only GetRulesCompleted is
                // subscribed; GetRulesStarted is attached only by LoadConfigureScreen's creation.
                this._ruleSettings = new RuleSettings(infoRule);
                this._ruleSettings.ruleControl.GetRulesCompleted += new EventHandler<GetRuleHandlersActivityNameXmlCompletedEventArgs>(ruleControl_GetRulesCompleted);
            }
            else
            {
                this._ruleSettings.Init(infoRule);
            }

            this._loadStatus.SetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.RuleControlSettings, this._ruleSettings.PopulateRules());


            // populate wizardcontrol with the three configure wizard control
            if (this._configureWizardContainer != null)
            {
                // Pages are added to the new configure container in the same order as in
                // LoadConfigureScreen.
                this._configureWizardContainer.AddPage(this._actionSettingsItemReferences);
                this._actionSettingsItemReferences.SetWizardContainer(this._configureWizardContainer);
                this._configureWizardContainer.AddPage(this._dataBindings);
                this._dataBindings.SetWizardContainer(this._configureWizardContainer);
                this._configureWizardContainer.AddPage(this._ruleSettings);
                this._ruleSettings.SetWizardContainer(this._configureWizardContainer);
            }
        }

        private void RemovePopulateListControl(XElement loadFormElement)
        {
            // Checks every Controls/Control of the LoadForm element whose Value text is an
            // Expression with an ExpressionField/Template. The template is split on '|' and its
            // third part parsed. A control is removed when that part is a Parameter with SourceID
            // "getworkflowactions" and TargetType "Control", compared ignoring case.
            if (loadFormElement != null)
            {
                IEnumerable<XElement> controlsElements = loadFormElement.XPathSelectElements("Controls/Control");
                List<XElement> populateListControlIdsToRemove = new List<XElement>();

                foreach (XElement controlElement in controlsElements)
                {
                    XElement valueElement = controlElement.XPathSelectElement("Value");
                    if (valueElement != null)
                    {
                        // The Value text must be well-formed XML, because XElement.Parse throws
                        // otherwise.
                        XElement expressionElement = XElement.Parse(valueElement.Value);
                        if (expressionElement.Name.LocalName.Equals("Expression", StringComparison.OrdinalIgnoreCase)
                            && expressionElement.XPathSelectElement("ExpressionField/Template") != null)
                        {
                            // multiple populate list control - remove all of them
                            string expressionTemplateValue = expressionElement.XPathSelectElement("ExpressionField/Template").Value;

                            if (!string.IsNullOrEmpty(expressionTemplateValue))
                            {
                                // Example: a template "a|b|<Parameter
                                // SourceID=\"getworkflowactions\" TargetType=\"Control\" />" has
                                // three parts and matches. A template with fewer than three parts
                                // is kept.
                                string[] templateParts = expressionTemplateValue.Split('|');
                                if (templateParts.Length >= 3)
                                {
                                    var expressionString = templateParts[2].ToString();
                                    XElement parameter = null;
                                    parameter = XElement.Parse(expressionString);
                                    if (parameter.Name.LocalName.Equals("Parameter", StringComparison.OrdinalIgnoreCase)
                                        && parameter.Attribute("SourceID").Value.Equals("getworkflowactions", StringComparison.OrdinalIgnoreCase)
                                        && parameter.Attribute("TargetType").Value.Equals("Control", StringComparison.OrdinalIgnoreCase))
                                    {
                                        populateListControlIdsToRemove.Add(controlElement);
                                    }

                                }
                            }
                        }
                    }
                }

                // Removal happens after the scan, so the control list is not modified while it is
                // being enumerated.
                foreach (XElement populateListControlIdToRemove in populateListControlIdsToRemove)
                {
                    populateListControlIdToRemove.Remove();
                }
            }
        }

        private void SettingsPopup_Closed(object sender, EventArgs e)
        {
            // The configure wizard was closed without finishing, so the validity captured when the
            // popup loaded is restored.
            if (!this._actionSettingsItemReferences.Finished)
            {
                // avoid the old value from being overwritten by child reference popup
                this._actionSettingsItemReferences.IsItemReferenceValid = this._previousIsItemReferenceValue;
            }
        }

        private void SettingsPopup_Loaded(object sender, RoutedEventArgs e)
        {
            // Records validity before any edit. When it is invalid, the control is switched into
            // use-reference mode.
            this._previousIsItemReferenceValue = this._actionSettingsItemReferences.IsItemReferenceValid;
            if (!this._actionSettingsItemReferences.IsItemReferenceValid)
            {
                this._actionSettingsItemReferences.SetUseReference();
            }
        }

        /// <summary>
        /// Loads the static settings - settings that don't require refresh when a new fqn is set
        /// this method is the chief method for loading 
        /// </summary>
        private void LoadSettings()
        {
            // A null userState takes the generic flags, so this overload always runs only the
            // start phase.
            this.LoadSettings(null);
        }

        /// <summary>
        /// Two-phase loader for the upgrade and copy tasks. The first call reads the saved object
        /// data, resolves reference mapping, rules, allocation, parameters and check-out status,
        /// and records baselines, then loads states or builds the configure pages. Completion
        /// handlers call back until every flag is clear, and then the task's follow-up runs.
        /// </summary>
        private void LoadSettings(object userState)
        {
            // if loading is false - end all loading
            if (this._loadStatus.GetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.TaskLoading) == true)
            {
                // checks to see whether all the async methods has finished
                if (this._loadStatus.GetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.States) == true
                || this._loadStatus.GetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.RuleSettings) == true
                || this._loadStatus.GetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.RuleControlSettings) == true
                || this._loadStatus.GetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.ActionSettings) == true
                || !this._isConfigureScreenLoaded)
                {
                    // A sub-load is still pending or the configure pages are not built yet.
                    this.ProcessLoading();
                    return;
                }

                this._loadStatus.SetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.TaskLoading, false);
                // The load is complete on a new form, so it becomes the previous form and
                // IsFormChanged turns false.
                if (this.IsFormChanged)
                {
                    this.PreviousFormId = FormId;
                }

                // Upgrade done: marking it loaded makes DoUpgradeTask take its finishing branch.
                if (GetUserStateString(userState).Equals(DO_UPGRADE_TASK, StringComparison.OrdinalIgnoreCase))
                {
                    this._legacyLoaded = true;
                    this.DoUpgradeTask();
                }
                // Copy done: LoadCopiedSettings now sees _formSettingsLoaded set after its first
                // call, and finishes activation.
                if (GetUserStateString(userState).Equals(DO_COPY_TASK, StringComparison.OrdinalIgnoreCase))
                {
                    this.LoadCopiedSettings();
                }
                this.ProcessLoading();
                return;
            }

            this._loadStatus.SetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.TaskLoading, true);
            this._isConfigureScreenLoaded = false;
            this.ProcessLoading();

            // Reads the saved object data passed to Initialize, not the server response that
            // LoadInitialSettings uses.
            this._elSettings = XElement.Parse(_formObjectData.ObjectDataDocument.ToString());

            bool populateRuleSettings = true;
            if (this._elSettings != null)
            {
                this._elDataBindingsSettings = this._elSettings.XPathSelectElement("DataBindingsSettings");
                this._elActionSettings = this._elSettings.XPathSelectElement("ActionSettings");

                // FormSettings is looked up from the document root with an absolute path.
                FormSettingsClass xFormSettings = FormSettingsClass.GetFormSettingsFromXML(this._elSettings.XPathSelectElement("/FormSettings"));

                if (xFormSettings.State != null)
                {
                    this.SelectedStateId = xFormSettings.State.Id;
                    this.SelectedStateName = xFormSettings.State.Name;
                }


                // DataBindingsSettings is dereferenced without a check, so the saved settings must
                // contain that element.
                XElement Reference = this._elDataBindingsSettings.XPathSelectElement("LoadForm/Fields/ReferenceField");
                // A non-empty reference field means mapped. Otherwise a first run or changed form
                // follows the start activity. An upgrade with a saved reference keeps its saved
                // flag only when the start activity is mapped or the workflow starts from events.
                // Any other case is unmapped.
                if (Reference != null && !string.IsNullOrEmpty(Reference.Value))
                {
                    this._isReferenceMapped = true;
                    this._currentItemReference = Reference.Value;
                }
                else
                {
                    // first run or form changed - determine mapped based if start activity is mapped
                    if (this._isFirstRun || this.IsFormChanged)
                    {
                        if (this.IsStartActivityReferenceMapped)
                        {
                            this._isReferenceMapped = true;
                        }
                        else
                        {
                            this._isReferenceMapped = false;
                        }
                    }
                    else if (this._upgrade && this._formObjectData != null && this._formObjectData.FormSettings.ItemReference != null)
                    {
                        // base it on configured setting
                        if (this.IsStartActivityReferenceMapped || this.IsEventStartType)
                        {
                            // Example: an upgrade saved as mapped, a start activity not mapped,
                            // and start type "Events" leaves the reference mapped.
                            this._isReferenceMapped = this._formObjectData.FormSettings.ItemReference.Mapped;
                        }
                        else
                        {
                            this._isReferenceMapped = false;
                        }
                    }
                    else
                    {
                        this._isReferenceMapped = false;
                    }
                }


                // get the other saved settings
                // rule settings
                this._elDefaultRuleSettings = this._elSettings.XPathSelectElement("RuleSettings");
                // Missing or empty rules are requested from the server. The completion handler
                // calls back into this method with the same userState.
                if (this._elDefaultRuleSettings == null || this._elDefaultRuleSettings.IsEmpty)
                {
                    this._loadStatus.SetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.RuleSettings, true);
                    this.BuildDefaultRuleSettings(userState);
                }
                else
                {
                    // With existing rules, FormRule becomes the selected rule's display name, and
                    // that path must exist.
                    this.FormRule = this._elDefaultRuleSettings.XPathSelectElement("SelectedRule/Rule/DisplayName").Value;
                }

                // A first run always allocates. Otherwise the saved WorkflowAllocate value is
                // used, defaulting to true when it is missing or not a bool.
                if (this._isFirstRun)
                {
                    this._workflowAllocate = true;
                }
                else
                {
                    XElement elAllocate = this._elSettings.XPathSelectElement("WorkflowAllocate");
                    if (elAllocate != null)
                    {
                        if (!bool.TryParse(elAllocate.Value, out this._workflowAllocate))
                        {
                            this._workflowAllocate = true;
                        }
                    }
                    else
                    {
                        this._workflowAllocate = true;
                    }
                }


                XElement elParameters = this._elSettings.XPathSelectElement("ParametersSettings");
                // Saved parameters are merged with the activity's current values, and the server
                // parameters request below is skipped.
                if (elParameters != null && !elParameters.IsEmpty)
                {
                    XElement elXmlParams = ParameterSettingsClass.GetParameterSettingsFromXml(this._elSettings.XPathSelectElement("ParametersSettings")).GetParameterSettings();
                    this._elParametersXml = this.PopulateParameters(elXmlParams);
                    populateRuleSettings = false;
                }

                // load form check out status - if not upgrade or copy
                if (!this._upgrade && !this._copied)
                {
                    // Check-out information in the saved settings is applied only for normal
                    // loads; upgrades and copies skip it.
                    XElement elCheckedOutUser = this._elSettings.XPathSelectElement("FormInfo");

                    this.ConfigureFormCheckedOutStatus(elCheckedOutUser);
                }
            }

            // Without saved parameters, the form's parameters are requested. The handler's route
            // through LoadParametersComplete calls back into this method.
            if (populateRuleSettings)
            {
                this._loadStatus.SetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.Parameters, true);
                this.BuildDefaultFormParameters(userState);
            }

            // save initial setting for comparison
            if (this._elDefaultRuleSettings != null)
            {
                // Baselines for DetectChanges, serialized without formatting so they compare
                // against results serialized the same way.
                this.AddInitialValues("RuleSettings", this._elDefaultRuleSettings.ToString(SaveOptions.DisableFormatting));
            }
            if (this._elDataBindingsSettings != null)
            {
                this.AddInitialValues("DataBindingsSettings", this._elDataBindingsSettings.ToString(SaveOptions.DisableFormatting));
            }
            if (this._elActionSettings != null)
            {
                this.AddInitialValues("ActionSettings", this._elActionSettings.ToString(SaveOptions.DisableFormatting));
            }
            this.AddInitialValues("IsReferenceMapped", this._isReferenceMapped.ToString());
            this.AddInitialValues("ItemReference", this._currentItemReference);
            this.AddInitialValues("StateName", this.SelectedStateName);
            this.AddInitialValues("StateID", this.SelectedStateId);
            this.AddInitialValues("WorkflowAllocate", this._workflowAllocate.ToString());

            // execute the remaining settings
            this.ExecuteInitialSettingsSynchronously(userState);
        }

        private void LoadInitialSettings()
        {
            this.LoadInitialSettings(null);
        }

        /// <summary>
        /// Same two-phase pattern for the initial-form, client-event, new-form and upgrade-init
        /// tasks. The first phase reads _elSettings, which the settings response has already
        /// filled. Unlike LoadSettings, it always applies check-out information and never requests
        /// parameters. Finishing dispatches on the task and marks settings loaded.
        /// </summary>
        private void LoadInitialSettings(object userState)
        {
            // if loading is false - end all loading
            if (this._loadStatus.GetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.TaskLoading) == true)
            {
                // checks to see whether all the async methods has finished
                if (this._loadStatus.GetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.States) == true
                || this._loadStatus.GetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.RuleSettings) == true
                || this._loadStatus.GetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.RuleControlSettings) == true
                || this._loadStatus.GetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.ActionSettings) == true
                || !this._isConfigureScreenLoaded)
                {
                    // Still waiting for states, rules, action settings or the configure pages.
                    this.ProcessLoading();
                    return;
                }

                // Every part has loaded, so the task flag is cleared before the follow-up runs.
                this._loadStatus.SetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.TaskLoading, false);

                if (this.IsFormChanged)
                {
                    this.PreviousFormId = FormId;
                }


                // this is the last call in DefaultOption - initialization done synchronously
                // so this should be enough
                if (GetUserStateString(userState).Equals(DO_UPGRADE_TASK_INIT, StringComparison.OrdinalIgnoreCase))
                {
                    // Upgrade-init done: after validation, DoUpgradeInitTask takes its else branch
                    // and runs UpgradeCheck.
                    this._legacyInitialLoaded = true;

                    // validate form - off before next validation
                    this.ValidateTxtForm(true);

                    this.DoUpgradeInitTask();
                }

                if (GetUserStateString(userState).Equals(INIT_FORM_SETTINGS_TASK, StringComparison.OrdinalIgnoreCase))
                {
                    // Initial load done: DefaultOptionSelected takes its finishing branch, which
                    // resets _defaultOptionLoaded for next time.
                    this._defaultOptionLoaded = true;

                    // validate form - off before next validation
                    this.ValidateTxtForm(true);

                    this.DefaultOptionSelected();
                }

                if (GetUserStateString(userState).Equals(NEW_FORM_SETTINGS_TASK, StringComparison.OrdinalIgnoreCase))
                {
                    // New-form load done: DoSelectNewForm resets the per-form flags and re-runs
                    // the capability check.
                    this._selectedNewForm = true;
                    // validate form - off before next validation
                    this.ValidateTxtForm(true);

                    this.DoSelectNewForm();
                }

                // Any task that reaches this finishing branch marks settings as loaded.
                this._formSettingsLoaded = true;
                this.ProcessLoading();
                return;
            }

            // First phase: the task flag is raised and the page is marked as having no configure
            // pages yet.
            this._loadStatus.SetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.TaskLoading, true);
            this._isConfigureScreenLoaded = false;
            this.ProcessLoading();


            // A null _elSettings skips straight to recording baselines and loading states.
            if (this._elSettings != null)
            {
                this._elDataBindingsSettings = this._elSettings.XPathSelectElement("DataBindingsSettings");
                this._elActionSettings = this._elSettings.XPathSelectElement("ActionSettings");

                FormSettingsClass xFormSettings = FormSettingsClass.GetFormSettingsFromXML(this._elSettings.XPathSelectElement("/FormSettings"));

                if (xFormSettings.State != null)
                {
                    this.SelectedStateId = xFormSettings.State.Id;
                    this.SelectedStateName = xFormSettings.State.Name;
                }

                XElement Reference = this._elDataBindingsSettings.XPathSelectElement("LoadForm/Fields/ReferenceField");
                if (Reference != null && !string.IsNullOrEmpty(Reference.Value))
                {
                    this._isReferenceMapped = true;
                    this._currentItemReference = Reference.Value;

                }
                else
                {
                    // first run or form changed - determine mapped based if start activity is mapped
                    if (this._isFirstRun || this.IsFormChanged || (this._isFirstRun && this.IsEventStartType))
                    {
                        // In this path an events start type makes the reference mapped just as a
                        // mapped start activity does, for first runs and changed forms alike.
                        if (this.IsStartActivityReferenceMapped || this.IsEventStartType)
                        {
                            this._isReferenceMapped = true;
                        }
                        else
                        {
                            this._isReferenceMapped = false;
                        }
                    }
                    else if (this._upgrade && this._formObjectData != null && this._formObjectData.FormSettings.ItemReference != null)
                    {
                        // base it on configured setting
                        if (this.IsStartActivityReferenceMapped || this.IsEventStartType)
                        {
                            // An upgrade keeps its saved mapped flag only when the start activity
                            // is mapped or the workflow starts from events.
                            this._isReferenceMapped = this._formObjectData.FormSettings.ItemReference.Mapped;
                        }
                        else
                        {
                            this._isReferenceMapped = false;
                        }
                    }
                    else
                    {
                        this._isReferenceMapped = false;
                    }
                }

                // get the other saved settings
                // rule settings
                this._elDefaultRuleSettings = this._elSettings.XPathSelectElement("RuleSettings");
                // Missing or empty rules are requested from the server, and the handler calls back
                // with the same userState.
                if (this._elDefaultRuleSettings == null || this._elDefaultRuleSettings.IsEmpty)
                {
                    this._loadStatus.SetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.RuleSettings, true);
                    this.BuildDefaultRuleSettings(userState);
                }
                else
                {
                    this.FormRule = this._elDefaultRuleSettings.XPathSelectElement("SelectedRule/Rule/DisplayName").Value;
                }


                if (this._isFirstRun)
                {
                    this._workflowAllocate = true;
                }
                else
                {
                    XElement elAllocate = this._elSettings.XPathSelectElement("WorkflowAllocate");
                    if (elAllocate != null)
                    {
                        if (!bool.TryParse(elAllocate.Value, out this._workflowAllocate))
                        {
                            this._workflowAllocate = true;
                        }
                    }
                    else
                    {
                        this._workflowAllocate = true;
                    }
                }

                // Saved parameters are merged, but a missing parameters element does not start a
                // server request in this path.
                XElement elParameters = this._elSettings.XPathSelectElement("ParametersSettings");
                if (elParameters != null && !elParameters.IsEmpty)
                {
                    XElement elXmlParams = ParameterSettingsClass.GetParameterSettingsFromXml(this._elSettings.XPathSelectElement("ParametersSettings")).GetParameterSettings();
                    this._elParametersXml = this.PopulateParameters(elXmlParams);
                }

                // load form check out status
                XElement elCheckedOutUser = this._elSettings.XPathSelectElement("FormInfo");
                // Check-out information is always applied here, whatever the task.
                this.ConfigureFormCheckedOutStatus(elCheckedOutUser);

            }

            // save initial setting for comparison
            if (this._elDefaultRuleSettings != null)
            {
                // Baselines are recorded compactly so DetectChanges can compare strings.
                this.AddInitialValues("RuleSettings", this._elDefaultRuleSettings.ToString(SaveOptions.DisableFormatting));
            }
            if (this._elDataBindingsSettings != null)
            {
                this.AddInitialValues("DataBindingsSettings", this._elDataBindingsSettings.ToString(SaveOptions.DisableFormatting));
            }
            if (this._elActionSettings != null)
            {
                this.AddInitialValues("ActionSettings", this._elActionSettings.ToString(SaveOptions.DisableFormatting));
            }
            this.AddInitialValues("IsReferenceMapped", this._isReferenceMapped.ToString());
            this.AddInitialValues("ItemReference", this._currentItemReference);
            this.AddInitialValues("StateName", this.SelectedStateName);
            this.AddInitialValues("StateID", this.SelectedStateId);
            this.AddInitialValues("WorkflowAllocate", this._workflowAllocate.ToString());

            // execute the remaining settings
            this.ExecuteInitialSettingsSynchronously(userState);
        }

        private void ExecuteInitialSettingsSynchronously(object userState)
        {
            // check if state settings need to be loaded
            if (!this._statesLoaded)
            {
                // States are fetched once per form. The flag is set before the request so that the
                // completion path builds the configure pages on its next pass.
                this._statesLoaded = true;
                this._loadStatus.SetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.States, true);
                this.PopulateFormStates(userState);
            }
            else
            {
                // States are already known, so the configure pages are built directly.
                this.LoadConfigureScreen(userState);
            }
        }


        private static string GetUserStateString(object userState)
        {
            // A null userState becomes the empty string, which matches no task name and so selects
            // the generic flags.
            if (userState != null)
            {
                return userState.ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        private XElement PopulateParameters(XElement elParametersXml)
        {
            // populate parameters
            XElement elReturn = null;

            // save parameter values from existing fqn
            List<ParameterSettingsClass.Parameter> currentActivityParameters = null;

            // Values saved for the existing activity are matched by parameter name and carried
            // into the new settings.
            if (this._formObjectData != null && this._formObjectData.ParameterSettings != null)
            {
                currentActivityParameters = this._formObjectData.ParameterSettings.Parameters;
            }

            // intialize FormParameters class
            if (this._formParameters == null)
            {
                // The shared FormParameters object is created once and re-pointed at the current
                // form afterwards.
                this._formParameters = new FormParameters(this.FormId, this.FormName, this._smoConnection, this.FormsWebServiceEndpointAddress);
            }
            else
            {
                this._formParameters.FormId = this.FormId;
                this._formParameters.FormName = this.FormName;
            }

            // ParameterSettings is replaced from the given XML before the loop, so the loop works
            // on that list.
            this._formParameters.ParameterSettings = ParameterSettingsClass.GetParameterSettingsFromXml(elParametersXml);

            if (this._formParameters != null)
            {
                List<ParameterSettingsClass.Parameter> parameters = null;
                if (this._formParameters.ParameterSettings != null && this._formParameters.ParameterSettings.Parameters != null)
                {
                    parameters = this._formParameters.ParameterSettings.Parameters;
                }
                
                // set serial parameters

                foreach (ParameterSettingsClass.Parameter parameter in parameters)
                {
                    // serial numbers trump configured values
                    if (parameter.IsSerialNumber.HasValue)
                    {
                        // Serial-number parameters get a fresh serial field and skip the
                        // saved-value copy, so they override any configured value.
                        if (parameter.IsSerialNumber.Value)
                        {
                            parameter.Value = SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers.General.SerialNumberField(parameter.Name).ToString();
                            continue;
                        }
                    }

                    // Other parameters take the saved value of a same-named parameter, compared
                    // ignoring case. If several match, the last one wins. Example: saved "Amount"
                    // = 5 gives form parameter "amount" the value 5.
                    if (currentActivityParameters != null)
                    {
                        foreach (ParameterSettingsClass.Parameter parameterOld in currentActivityParameters)
                        {
                            if (parameter.Name.Equals(parameterOld.Name, StringComparison.OrdinalIgnoreCase))
                            {
                                parameter.Value = parameterOld.Value;
                            }
                        }
                    }
                }

                // The merged settings are serialized back into the XML that callers store as
                // _elParametersXml.
                elReturn = this._formParameters.ParameterSettings.GetParameterSettings();
            }


            return elReturn;
        }

        /// <summary>
        /// Adds an initial value.
        /// </summary>
        /// <param name="heading">The heading of the value - the optional control is the typename in this context.</param>
        /// <param name="value">The value.</param>
        /// <param name="ignoreInitialLoadCheck">Flag to add even though it comes from initial load.</param>
        /// <param name="control">A control - mostly used for type checking only.</param>
        private void AddInitialValues(string heading, string value, bool ignoreInitialLoadCheck, object control = null)
        {
            // Records only while _getInitialValues is true, unless ignoreInitialLoadCheck forces
            // it.
            if (this._getInitialValues || ignoreInitialLoadCheck)
            {
                _initialValues.AddInitialValueItem(new Tuple<string, string, object>(heading, value, control));
            }
        }

        private void AddInitialValues(string heading, string value, object control = null)
        {
            // This overload never forces, so it records only while baselines are being collected.
            AddInitialValues(heading, value, false, control);
        }

        /// <summary>
        /// Gets the element containing the xml for rulesettings.
        /// </summary>
        /// <returns></returns>
        private XElement GetRuleSettingsResultElement()
        {
            // Priority order: the live rule control's result when the saved state name differs
            // from the resolved one, then edited rules, then default rules. Null means no
            // RuleSettings element is written. Example: SelectedStateName "Review" and StateName
            // "Approve" use the rule control.
            XElement elRuleSettings = null;

            // use saved rule settings
            if (SelectedStateName != null
                && !SelectedStateName.Equals(this.StateName, StringComparison.OrdinalIgnoreCase)
                && this._ruleSettings != null)
            {
                elRuleSettings = this._ruleSettings.GetResultXml();
            }
            else if (this._elRuleSettings != null && !this._elRuleSettings.IsEmpty)
            {
                elRuleSettings = this._elRuleSettings;
            }
            else if (this._elDefaultRuleSettings != null && !this._elDefaultRuleSettings.IsEmpty)
            {
                elRuleSettings = this._elDefaultRuleSettings;
            }
            return elRuleSettings;
        }

        /// <summary>
        /// Gets the element containing the xml for actionsettings.
        /// </summary>
        /// <returns></returns>
        private XElement GetActionSettingsResultElement()
        {
            // Self-configure always writes an ActionType of ConfigureLater.
            XElement elActionSettings = null;
            // use current action settings
            if (this.rdbSelfConfigureActions.IsChecked == true)
            {
                elActionSettings = new XElement("ActionSettings");
                XElement elActionType = new XElement("ActionType", ActionSettings.ActionType.ConfigureLater.ToString());

                elActionSettings.Add(elActionType);
            }
            else if (SelectedStateName != null
                && !SelectedStateName.Equals(this.StateName, StringComparison.OrdinalIgnoreCase)
                && this._actionSettingsItemReferences != null)
            {
                // For the default view, the same state-difference rule applies, then cached XML.
                // If neither is available, a default element is created and also cached in
                // _elActionSettings, so a later call returns that same element.
                elActionSettings = this._actionSettingsItemReferences.GetResultXml();
            }
            else if (this._elActionSettings != null)
            {
                elActionSettings = this._elActionSettings;
            }
            else
            {
                this._elActionSettings = ActionSettingsClass.GetDefaultActionSettingsElement();
                elActionSettings = this._elActionSettings;
            }
            return elActionSettings;
        }

        /// <summary>
        /// Gets the element containing the xml for databindingssettings.
        /// </summary>
        /// <returns></returns>
        private XElement GetDataBindingsSettingsResultElement()
        {
            // Same priority as for action settings, falling back to an empty DataBindingsSettings
            // element, which is not cached.
            XElement elBindingsSettings = null;
            if (this.SelectedStateName != null
                && !this.SelectedStateName.Equals(this.StateName, StringComparison.OrdinalIgnoreCase)
                && this._dataBindings != null)
            {
                elBindingsSettings = this._dataBindings.GetResultXml();
            }
            else if (this._elDataBindingsSettings != null)
            {
                elBindingsSettings = this._elDataBindingsSettings;
            }
            else
            {
                elBindingsSettings = new XElement("DataBindingsSettings");
            }
            return elBindingsSettings;
        }

        private void GetFormsClientEventSettings()
        {
            this.GetFormsClientEventSettings(null);
        }

        private void GetFormsClientEventSettings(object userState)
        {

            // The completion handler is attached once, on the first call.
            if (this._getActivityFormsUserTaskSettingsCompletedEventArgs == null)
            {
                this._getActivityFormsUserTaskSettingsCompletedEventArgs = new EventHandler<GetActivityFormsUserTaskSettingsCompletedEventArgs>(GetActivityFormsUserTaskSettingsCompleted_Handler);
                _soapClient.GetActivityFormsUserTaskSettingsCompleted += _getActivityFormsUserTaskSettingsCompletedEventArgs;
            }
            if (!String.IsNullOrEmpty(this.FormId))
            {
                // Per-form state is cleared before the request, so the response fills a clean
                // slate; nothing is requested without a form.
                this.ClearClientEvent();
                string procFQN = SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers.General.GetProcessFQN();

                // Reflects flags already raised by the caller. The response's userState names the
                // task whose flags the handler advances.
                this.ProcessLoading();
                // load form settings for this activity
                this._soapClient.GetActivityFormsUserTaskSettingsAsync(procFQN, this._activityFQN, this.FormId, this._smoConnection, userState);
            }
        }

        private void UpgradeCheck()
        {
            // Once rule capability is known, the upgrade is persisted and DoUpgradeTask runs.
            if (this._isRuleCanConfigureTested)
            {
                this._persistPreviousValues = true;
                this._loadStatus.LoadingUpgradeTask = true;
                this.DoUpgradeTask();
            }
            else
            {
                if (!String.IsNullOrEmpty(this.FormId))
                {
                    // Otherwise the capability check starts with userState "UpgradeCheck". That
                    // name matches no task constant, and its handler does not read it.
                    this.CanConfigureClientEvent("UpgradeCheck");
                }
            }
        }


        private void CanConfigureClientEvent()
        {
            this.CanConfigureClientEvent(null);
        }

        private void CanConfigureClientEvent(object userState)
        {
            // Skipped once capability has been tested. The answer arrives in
            // CanWizardConfigureClientEventFormCompleted.
            if (!this._isRuleCanConfigureTested)
            {
                this._soapClient.CanWizardConfigureClientEventFormAsync(SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers.General.GetProcessFQN(), this.ActivityDetails.FQN, FormId, this._smoConnection, userState);
            }
        }
        private void DoCopyTask()
        {
            // Copying is handled entirely by LoadCopiedSettings, which is called again when the
            // copy load finishes.
            this.LoadCopiedSettings();
        }
        private void DoUpgradeInitTask()
        {
            // Starts the upgrade-init load only once: while it is not running and has not
            // finished.
            if (!this._loadStatus.GetTaskLoadingVariable(DO_UPGRADE_TASK_INIT, LoadStatus.LoadVariable.TaskLoading)
                && !this._legacyInitialLoaded)
            {
                // The wizard moved to a different activity than the one last loaded. Rules are
                // cleared, the state is refreshed, and settings are requested for the new
                // activity. The load is also marked done so the request below is skipped.
                if (!String.IsNullOrEmpty(this._activityFQN) && this.ActivityDetails.FQN != this._activityFQN)
                {
                    // reload - new activity - clear a few values
                    this._clearRules = true;
                    this.StateChanged = true;

                    this._getInitialValues = true;
                    this.GetFormsClientEventSettings(DO_UPGRADE_TASK_INIT);

                    // we don't need to load this again when we call init settings method
                    this._formSettingsLoaded = true;


                }

                this._activityFQN = this.ActivityDetails.FQN;
                this._activitySystemName = this.ActivityDetails.SystemName;
                this._activityDisplayName = this.ActivityDetails.DisplayName;
                // First load for this activity.
                if (!this._formSettingsLoaded)
                {
                    // do only once
                    this._getInitialValues = true;
                    this.GetFormsClientEventSettings(DO_UPGRADE_TASK_INIT);
                }
            }
            else
            {
                // After the init load finished, the upgrade continues through UpgradeCheck.
                if (this._legacyInitialLoaded)
                {
                    this.UpgradeCheck();
                }
            }
        }
        private void DoUpgradeTask()
        {
            // First call, once the init load has finished. Every part is marked changed so the
            // full upgraded settings are saved, and LoadSettings starts with DO_UPGRADE_TASK.
            if (!this._legacyLoaded && !this._loadStatus.IsLoadingLegacyInitSettings())
            {
                this._actionSettingsChanged = true;
                this._ruleSettingsChanged = true;
                this._clearRules = true;
                this.StateChanged = true;

                // its absolutely necessary to save these setting when we proceed to the
                // wizard container - but since we are going to loadsettings again upon the
                // wizard container load - default settings from database are not saved.

                this.LoadSettings(DO_UPGRADE_TASK);
            }
            else
            {
                // Call after loading finished: the upgrade flag is lowered, the page revalidated
                // and the GUI load ended.
                this._loadStatus.LoadingUpgradeTask = false;
                this._formSettingsLoaded = true;
                this.ValidateTxtForm(true);
                this.ActivateComplete();
                this._activated = true;

                this.ProcessLoading();
            }
        }

        private void LoadCopiedSettings()
        {
            // First call with a form: reset per-form state, mark the copy as changed, and start
            // LoadSettings with DO_COPY_TASK.
            if (!this._formSettingsLoaded && !String.IsNullOrEmpty(this.FormId))
            {
                this.ClearClientEvent();

                // save settings
                this._actionSettingsChanged = true;
                // The copy treats action settings, states and parameters as changed and keeps the
                // rule settings unchanged.
                this._ruleSettingsChanged = false;
                this._formStatesAndParametersSettingsChanged = true;

                // reload - new activity - clear a few values
                this._activityFQN = this.ActivityDetails.FQN;
                this._activitySystemName = this.ActivityDetails.SystemName;
                this._activityDisplayName = this.ActivityDetails.DisplayName;
                this._clearRules = true;
                this.StateChanged = true;

                this._getInitialValues = true;
                this.LoadSettings(DO_COPY_TASK);

                // Set after LoadSettings returns. The finishing pass of LoadSettings therefore
                // reaches the else branch below.
                this._formSettingsLoaded = true;
            }
            else
            {

                this.ValidateTxtForm(true);
                this.ActivateComplete();
                this._activated = true;
                // Copy finished: later activations no longer take the copy path.
                this._copied = false;
                this.ProcessLoading();
            }
        }

        /// <summary>
        /// Handles the default Workflow Settings.
        /// </summary>
        private void DefaultOptionSelected()
        {
            // Runs the INIT_FORM_SETTINGS_TASK load. When that load finishes, LoadInitialSettings
            // sets _defaultOptionLoaded and calls back in. The else branch then resets the flag
            // for next time and ends the GUI load.
            if (!this._defaultOptionLoaded)
            {
                // A different activity than the one last loaded: rules are cleared, the state
                // refreshed, and settings requested at once.
                if (!String.IsNullOrEmpty(this._activityFQN) && this.ActivityDetails.FQN != this._activityFQN)
                {
                    // reload - new activity - clear a few values
                    this._clearRules = true;
                    this.StateChanged = true;

                    // Raised directly, so IsLoading keeps the page busy until the finishing branch
                    // lowers it.
                    this._loadStatus.LoadingInitialFormsSettingsTask = true;
                    this.GetFormsClientEventSettings(INIT_FORM_SETTINGS_TASK);

                    this._formSettingsLoaded = true;
                }

                this._activityFQN = this.ActivityDetails.FQN;
                this._activitySystemName = this.ActivityDetails.SystemName;
                this._activityDisplayName = this.ActivityDetails.DisplayName;
                // First load for this activity.
                if (!this._formSettingsLoaded)
                {
                    this._getInitialValues = true;
                    this._loadStatus.LoadingInitialFormsSettingsTask = true;
                    this.GetFormsClientEventSettings(INIT_FORM_SETTINGS_TASK);
                }
            }
            else
            {
                // Reset so the next default-view selection loads again from scratch.
                this._defaultOptionLoaded = false;
                this._loadStatus.LoadingInitialFormsSettingsTask = false;
                this._formSettingsLoaded = true;

                this.ActivateComplete();
                this._activated = true;
            }
        }

        private void BuildDefaultRuleSettings()
        {
            this.BuildDefaultRuleSettings(null);
        }

        private void BuildDefaultRuleSettings(object userState)
        {
            // The completion handler is attached once. The stored field only records that the
            // subscription exists.
            if (this._getFormDefaultStateRuleXml == null)
            {
                this._getFormDefaultStateRuleXml = new EventHandler<GetFormDefaultStateRuleXmlCompletedEventArgs>(soapClient_GetFormDefaultStateRuleXmlCompleted);
                this._soapClient.GetFormDefaultStateRuleXmlCompleted += new EventHandler<GetFormDefaultStateRuleXmlCompletedEventArgs>(soapClient_GetFormDefaultStateRuleXmlCompleted);
            }
            // Without both form id and name nothing is requested, and any flag raised by the
            // caller stays set.
            if (!String.IsNullOrEmpty(this.FormId) && !String.IsNullOrEmpty(this.FormName))
            {
                // Asks for the form's default rule for the current state; the response is routed
                // by userState.
                this._soapClient.GetFormDefaultStateRuleXmlAsync(this.FormId, this.FormName, this.StateId, this.StateName, this._smoConnection, false, userState);
            }
        }

        public void PopulateFormStates()
        {
            this.PopulateFormStates(null);
        }

        public void PopulateFormStates(object userState)
        {
            // create a formsStates object and pass in the states and the forms
            if (this._formCurrentStates == null)
            {
                // The shared states helper is created once and re-pointed at the current form
                // afterwards.
                this._formCurrentStates = new FormCurrentStates(this.FormId, this.FormName, this._smoConnection, this.FormsWebServiceEndpointAddress);
            }
            else
            {
                this._formCurrentStates.FormId = this.FormId;
                this._formCurrentStates.FormName = this.FormName;
            }

            // Its completion handler is attached once.
            if (this._statesCompleteHandler == null)
            {
                // always load latest settings from database
                this._statesCompleteHandler = new FormCurrentStates.StatesCompleteHandler(PopulateFormStatesCompleted_Handler);
                this._formCurrentStates.statesEvent += this._statesCompleteHandler;
            }

            // initiate states to required size so that it will retain it's size independent of states settings
            if (this.FormStates != null)
            {
                // The list is emptied before the request, and PopulateFormStatesCompleted_Handler
                // refills it.
                this.FormStates.Clear();
            }

            // force refresh to forms
            StateChanged = true;

            // StateChanged has just been set true, so the forms refresh with the newly loaded
            // states.
            this._formCurrentStates.GetStatesFromWebService(userState);
        }

        private void ConfigureWizardPages(bool detectChanges = false)
        {
            // don't display summary screen if completely empty
            if (this.ActivityDetails != null &&
                string.IsNullOrEmpty(this.ActivityDetails.DisplayName) &&
                string.IsNullOrEmpty(this.ActivityDetails.SystemName))
            {
                // When the activity has neither a display name nor a system name, the summary page
                // is taken out of the wizard.
                RemoveSummaryPage(ref this._removedPages);
                foreach (var removedPage in this._removedPages)
                {
                    this._wizardContainer.RemovePage(removedPage.Value);
                }
            }

            // if wizard is not empty - add removed pages
            if (this._wizardContainer != null && this._wizardContainer.Pages != null && this._wizardContainer.Pages.Count() > 0)
            {
                // add removed pages - if any
                foreach (var removedPage in this._removedPages)
                {
                    // Pages removed earlier go back at their old index, or are appended when that
                    // index is past the end. Example: a summary page removed from index 3 returns
                    // at 3 when 4 or more pages remain, and is appended when only 3 remain.
                    if (removedPage.Key >= this._wizardContainer.Pages.Count)
                    {
                        this._wizardContainer.AddPage(removedPage.Value);

                    }
                    else
                    {
                        this._wizardContainer.AddPage(removedPage.Value, false, true, removedPage.Key);
                    }
                }
                // Every removed page has been restored, so the record is cleared.
                this._removedPages.Clear();

                if (detectChanges)
                {
                    // After changes are recomputed, the summary page is removed again when no page
                    // reports a change.
                    this.DetectChanges();

                    // remove summary page if there are no changes
                    // this is the default rendering state
                    if (!SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers.General.WizardHasChanged(this._wizardContainer.Pages))
                    {
                        RemoveSummaryPage(ref this._removedPages);
                        foreach (var removedPage in this._removedPages)
                        {
                            this._wizardContainer.RemovePage(removedPage.Value);
                        }
                    }
                }
            }
        }

        private void RemoveSummaryPage(ref Dictionary<byte, IWizardControl> removedPages)
        {
            // The byte index counts pages from zero.
            byte index = 0;

            // A wizard without pages leaves the dictionary unchanged.
            if (this._wizardContainer.Pages == null)
            {
                return;
            }

            foreach (var page in this._wizardContainer.Pages)
            {
                // remove summary page
                if (page is PluginContainer && (page as PluginContainer).TopPlugin.GetType() == typeof(Page3))
                {
                    // Records the first container whose top plugin is Page3, with its index, and
                    // stops there.
                    removedPages.Add(index, page);
                    return;
                }
                index++;
            }
        }

        private void DetectChanges()
        {
            // The list is rebuilt from scratch on each call, replacing the instance that Changes
            // returned before.
            this._changes = new List<Change>();

            // self configure is a known settings - only store form, state
            if (rdbSelfConfigureActions.IsChecked == true)
            {
                // Self-configure reports no changes from this page.
                this._changes.Clear();
                return;
            }

            // State changes are checked first, then action settings, item reference, data bindings
            // and allocation.
            DetectStateChanges();

            if (rdbSelfConfigureActions.IsChecked == false)
            {
                DetectActionSettingsChanges();
                DetectItemReferencesChanges();
                DetectDataBindingsChanges();
                DetectWorkflowAllocateChanges();
            }

            // update to include new chanes
            if (this._ruleSettings != null && this._ruleSettings.Changes != null)
            {
                // Changes reported by the rule control are appended after this page's own.
                _changes.AddChangeItemRange(this._ruleSettings.Changes);
            }
        }

        private void DetectWorkflowAllocateChanges()
        {
            // Compares the bool's text, "True" or "False", with the baseline string recorded while
            // loading.
            if (!_initialValues.CompareToInitialValues("WorkflowAllocate", this._workflowAllocate.ToString()))
            {
                this._changes.AddChangeItem(this._changeWorkflowAllocationChanged);
            }
            else
            {
                this._changes.RemoveChangeItem(this._changeWorkflowAllocationChanged);
            }
        }

        private void DetectDataBindingsChanges()
        {
            string strInitialValue = string.Empty;
            string strDataBindingsResults = string.Empty;
            // The baseline is the compact DataBindingsSettings XML recorded while loading; if none
            // was recorded, it is empty.
            var tyInitialValue = this._initialValues.GetInitialValueItem("DataBindingsSettings");
            if (tyInitialValue != null)
            {
                strInitialValue = tyInitialValue.Item2;
            }
            else
            {
                strInitialValue = string.Empty;
            }
            XElement dataBindingResultElement = GetDataBindingsSettingsResultElement();
            DataBindingsSettingsClass dataBindingsResults = null;
            // An empty or missing current element leaves the current result as null.
            if (dataBindingResultElement != null && !dataBindingResultElement.IsEmpty)
            {
                dataBindingsResults = DataBindingsSettingsClass.GetDataBindingsSettingsFromXml(dataBindingResultElement);
                strDataBindingsResults = dataBindingResultElement.ToString(SaveOptions.DisableFormatting);
            }


            DataBindingsSettingsClass initialDataBindings = null;
            // A baseline that does not parse counts as no baseline.
            if (!String.IsNullOrEmpty(strInitialValue))
            {
                try
                {
                    initialDataBindings = DataBindingsSettingsClass.GetDataBindingsSettingsFromXml(XElement.Parse(strInitialValue));
                }
                catch (Exception)
                {
                    initialDataBindings = null;
                }
            }
            // Data fields feed the worklist-item binding change. The counts are compared first,
            // and only equal non-zero counts go on to an item-by-item match. Example: baseline 2
            // fields and current 3 is a change, while 2 and 2 are matched item by item.
            bool dataBindingsEqual = true;
            // check data binding - datafields
            int dataBindingsResultDataBindingsSettingsClassDataFields = 0;
            int initialDataBindingsResultDataBindingsSettingsClassDataFields = 0;
            if (initialDataBindings != null && initialDataBindings.DataFields != null && initialDataBindings.DataFields.DataFieldItems != null)
            {
                initialDataBindingsResultDataBindingsSettingsClassDataFields = initialDataBindings.DataFields.DataFieldItems.Count;
            }
            if (dataBindingsResults != null && dataBindingsResults.DataFields != null && dataBindingsResults.DataFields.DataFieldItems != null)
            {
                dataBindingsResultDataBindingsSettingsClassDataFields = dataBindingsResults.DataFields.DataFieldItems.Count;
            }
            if (dataBindingsResultDataBindingsSettingsClassDataFields != initialDataBindingsResultDataBindingsSettingsClassDataFields)
            {
                dataBindingsEqual = false;
            }
            if (dataBindingsEqual)
            {
                if (dataBindingsResultDataBindingsSettingsClassDataFields != 0 || initialDataBindingsResultDataBindingsSettingsClassDataFields != 0)
                {
                    if (initialDataBindings != null && initialDataBindings.DataFields != null && dataBindingsResults != null && dataBindingsResults.DataFields != null)
                    {
                        dataBindingsEqual = CompareDataFields(dataBindingsResults, initialDataBindings);
                    }
                }
            }
            // Adds or removes the worklist-bindings change according to the data-field comparison.
            if (!dataBindingsEqual)
            {
                this._changes.AddChangeItem(this._changeActionWorklistItemBindings);
            }
            else
            {
                this._changes.RemoveChangeItem(this._changeActionWorklistItemBindings);
            }

            // data bindings load form 
            bool ok = true;
            int dataBindingsResultDataBindingsSettingsClassLoadFormFormControlItems = 0;
            int initialDataBindingsResultDataBindingsSettingsClassLoadFormFormControlItems = 0;
            int dataBindingsResultDataBindingsSettingsClassLoadFormControlItems = 0;
            int initialDataBindingsResultDataBindingsSettingsClassLoadFormControlItems = 0;
            int dataBindingsResultDataBindingsSettingsClassLoadFormFieldItems = 0;
            int initialDataBindingsResultDataBindingsSettingsClassLoadFormFieldItems = 0;
            // The counter names are crossed: the "dataBindingsResult…" counters hold the baseline
            // counts and the "initial…" counters hold the current ones. Only whether they are
            // equal matters below.
            if (initialDataBindings != null && initialDataBindings.LoadForm != null)
            {
                if (initialDataBindings.LoadForm.FormControlItems != null)
                {
                    dataBindingsResultDataBindingsSettingsClassLoadFormFormControlItems = initialDataBindings.LoadForm.FormControlItems.Count;
                }
                if (initialDataBindings.LoadForm.ControlItems != null)
                {
                    dataBindingsResultDataBindingsSettingsClassLoadFormControlItems = initialDataBindings.LoadForm.ControlItems.Count;
                }
                if (initialDataBindings.LoadForm.FieldItems != null)
                {
                    dataBindingsResultDataBindingsSettingsClassLoadFormFieldItems = initialDataBindings.LoadForm.FieldItems.Count;
                }
            }
            if (dataBindingsResults != null && dataBindingsResults.LoadForm != null)
            {
                if (dataBindingsResults.LoadForm.FormControlItems != null)
                {
                    initialDataBindingsResultDataBindingsSettingsClassLoadFormFormControlItems = dataBindingsResults.LoadForm.FormControlItems.Count;
                }
                if (dataBindingsResults.LoadForm.ControlItems != null)
                {
                    initialDataBindingsResultDataBindingsSettingsClassLoadFormControlItems = dataBindingsResults.LoadForm.ControlItems.Count;
                }
                if (dataBindingsResults.LoadForm.FieldItems != null)
                {
                    initialDataBindingsResultDataBindingsSettingsClassLoadFormFieldItems = dataBindingsResults.LoadForm.FieldItems.Count;
                }
            }
            // Any count that differs between baseline and current is already a change.
            if (dataBindingsResultDataBindingsSettingsClassLoadFormFormControlItems != initialDataBindingsResultDataBindingsSettingsClassLoadFormFormControlItems
                || dataBindingsResultDataBindingsSettingsClassLoadFormControlItems != initialDataBindingsResultDataBindingsSettingsClassLoadFormControlItems
                || dataBindingsResultDataBindingsSettingsClassLoadFormFieldItems != initialDataBindingsResultDataBindingsSettingsClassLoadFormFieldItems)
            {
                ok = false;
            }
            // The counts are equal at this point, so the || test for form controls and the &&
            // tests for controls and fields pick out the same non-zero cases.
            if (ok && initialDataBindings != null && dataBindingsResults != null && initialDataBindings.LoadForm != null && dataBindingsResults.LoadForm != null)
            {
                if (dataBindingsResultDataBindingsSettingsClassLoadFormFormControlItems != 0 || initialDataBindingsResultDataBindingsSettingsClassLoadFormFormControlItems != 0)
                {
                    ok = CompareFormControlItems(dataBindingsResults, initialDataBindings);
                }
                // Once a comparison fails, ok stays false and the later comparisons are skipped by
                // short-circuit evaluation.
                if (dataBindingsResultDataBindingsSettingsClassLoadFormControlItems != 0 && initialDataBindingsResultDataBindingsSettingsClassLoadFormControlItems != 0)
                {
                    ok = ok && CompareControlItems(dataBindingsResults, initialDataBindings);
                }
                if (dataBindingsResultDataBindingsSettingsClassLoadFormFieldItems != 0 && initialDataBindingsResultDataBindingsSettingsClassLoadFormFieldItems != 0)
                {
                    ok = ok && CompareFieldItems(dataBindingsResults, initialDataBindings);
                }
            }
            // Adds or removes the bindings change according to the LoadForm comparison.
            if (!ok)
            {
                this._changes.AddChangeItem(this._changeDatabindings);
            }
            else
            {
                this._changes.RemoveChangeItem(this._changeDatabindings);
            }
        }

        private bool CompareFieldItems(DataBindingsSettingsClass dataBindingsResults, DataBindingsSettingsClass initialDataBindings)
        {
            // Every baseline field item must match some current item through CompareTo(…, true),
            // and the scan stops at the first baseline item without a match. Extra current items
            // are not examined here; the caller's count check covers them.
            bool ok = true;
            if (initialDataBindings.LoadForm.FieldItems != null && dataBindingsResults.LoadForm.FieldItems != null)
            {
                bool match = false;
                foreach (DataBindingsSettingsClass.LoadFormClass.FieldItem initialDataBindingsResultDataBindingsSettingsClassLoadFormFieldItem in initialDataBindings.LoadForm.FieldItems)
                {
                    match = false;
                    foreach (DataBindingsSettingsClass.LoadFormClass.FieldItem field in dataBindingsResults.LoadForm.FieldItems)
                    {
                        if (field.CompareTo(initialDataBindingsResultDataBindingsSettingsClassLoadFormFieldItem, true))
                        {
                            match = true;
                            break;
                        }
                    }
                    if (!match)
                    {
                        ok = false;
                        break;
                    }
                }
            }
            return ok;
        }

        private bool CompareControlItems(DataBindingsSettingsClass dataBindingsResults, DataBindingsSettingsClass initialDataBindings)
        {
            // Same matching rule as for field items, applied to control items.
            bool ok = true;
            if (initialDataBindings.LoadForm.ControlItems != null && dataBindingsResults.LoadForm.ControlItems != null)
            {
                bool match = false;
                foreach (DataBindingsSettingsClass.LoadFormClass.ControlItem initialDataBindingsResultDataBindingsSettingsClassLoadFormControlItem in initialDataBindings.LoadForm.ControlItems)
                {
                    match = false;
                    foreach (DataBindingsSettingsClass.LoadFormClass.ControlItem control in dataBindingsResults.LoadForm.ControlItems)
                    {
                        if (control.CompareTo(initialDataBindingsResultDataBindingsSettingsClassLoadFormControlItem, true))
                        {
                            match = true;
                            break;
                        }
                    }
                    if (!match)
                    {
                        ok = false;
                        break;
                    }
                }
            }
            return ok;
        }

        private bool CompareFormControlItems(DataBindingsSettingsClass dataBindingsResults, DataBindingsSettingsClass initialDataBindings)
        {
            // Same matching rule, applied to form-control items.
            bool ok = true;
            if (initialDataBindings.LoadForm.FormControlItems != null && dataBindingsResults.LoadForm.FormControlItems != null)
            {
                bool match = false;
                foreach (DataBindingsSettingsClass.LoadFormClass.FormControlItem initialDataBindingsResultDataBindingsSettingsClassLoadFormFormControlItem in initialDataBindings.LoadForm.FormControlItems)
                {
                    match = false;
                    foreach (DataBindingsSettingsClass.LoadFormClass.FormControlItem formControl in dataBindingsResults.LoadForm.FormControlItems)
                    {
                        if (formControl.CompareTo(initialDataBindingsResultDataBindingsSettingsClassLoadFormFormControlItem, true))
                        {
                            match = true;
                            break;
                        }
                    }
                    if (!match)
                    {
                        ok = false;
                        break;
                    }
                }
            }
            return ok;
        }

        private bool CompareDataFields(DataBindingsSettingsClass dataBindingsResults, DataBindingsSettingsClass initialDataBindings)
        {
            // Data fields must also agree on name, compared ignoring case, before CompareTo is
            // consulted.
            bool ok = true;
            if (initialDataBindings.DataFields.DataFieldItems != null && dataBindingsResults.DataFields.DataFieldItems != null)
            {
                bool findItem = false;
                foreach (DataBindingsSettingsClass.DataFieldsClass.DataFieldItem initialDataBindingsResultDataBindingsSettingsClassDataFieldsDataFieldItem in initialDataBindings.DataFields.DataFieldItems)
                {
                    findItem = false;
                    foreach (DataBindingsSettingsClass.DataFieldsClass.DataFieldItem dataField in dataBindingsResults.DataFields.DataFieldItems)
                    {
                        if (dataField.Name.Equals(initialDataBindingsResultDataBindingsSettingsClassDataFieldsDataFieldItem.Name, StringComparison.OrdinalIgnoreCase)
                            && dataField.CompareTo(initialDataBindingsResultDataBindingsSettingsClassDataFieldsDataFieldItem, true))
                        {
                            findItem = true;
                            break;
                        }
                    }
                    if (!findItem)
                    {
                        ok = false;
                        break;
                    }
                }
            }
            return ok;
        }

        private void DetectDisplayNameChange()
        {
            // Reports a display-name change when the client wizard says the activity's display
            // name changed.
            if (this._clientWizard != null
                && this._clientWizard.ActivityDisplayNameChanged)
            {
                this._changes.AddChangeItem(this._changeDisplayName);
            }
            else
            {
                this._changes.RemoveChangeItem(this._changeDisplayName);
            }

        }

        private void DetectItemReferencesChanges()
        {
            string strValue = string.Empty;
            string strInitialValue = string.Empty;

            // item references
            if (this._isReferenceMapped && this._itemReferencesEnabled && !string.IsNullOrEmpty(this._currentItemReference))
            {
                // The variables are crossed here too: strInitialValue takes the template of the
                // current reference, and strValue below takes the baseline's. Only the
                // ExpressionField/Template text is compared, ignoring case, so an unmapped,
                // disabled or unparsable reference counts as empty.
                strValue = this._currentItemReference;

                XElement element = null;
                try
                {
                    element = XElement.Parse(strValue);
                }
                catch (Exception)
                {
                    element = null;
                }

                if (element != null && element.XPathSelectElement("ExpressionField/Template") != null)
                {
                    strInitialValue = element.XPathSelectElement("ExpressionField/Template").Value;
                }
                else
                {
                    strInitialValue = string.Empty;
                }
            }

            strValue = string.Empty;
            // The baseline is the ItemReference recorded while loading. A missing, empty or
            // unparsable baseline gives an empty template.
            if (this._initialValues.GetInitialValueItem("ItemReference") != null)
            {
                Tuple<string, string, object> temp = this._initialValues.GetInitialValueItem("ItemReference");
                XElement element = null;
                try
                {
                    if (!string.IsNullOrEmpty(temp.Item2))
                    {
                        element = XElement.Parse(temp.Item2);
                    }
                    else
                    {
                        element = null;
                    }

                }
                catch (Exception)
                {
                    element = null;
                }

                if (element != null && element.XPathSelectElement("ExpressionField/Template") != null)
                {
                    strValue = element.XPathSelectElement("ExpressionField/Template").Value;
                }
                else
                {
                    strValue = string.Empty;
                }
            }

            // Example: a baseline template "x" and a reference that is now unmapped compare "x"
            // with "", which is a change.
            if (!strValue.Equals(strInitialValue, StringComparison.OrdinalIgnoreCase))
            {
                this._changes.AddChangeItem(this._changeItemReference);
            }
            else
            {
                this._changes.RemoveChangeItem(this._changeItemReference);
            }
        }

        private void DetectActionSettingsChanges()
        {
            // action settings              
            string original = string.Empty;
            XElement actionSettings = null;

            // This call can create default action settings and cache them, so change detection
            // itself may fill _elActionSettings.
            actionSettings = this.GetActionSettingsResultElement();
            if (actionSettings != null && !actionSettings.IsEmpty)
            {
                original = actionSettings.ToString(SaveOptions.DisableFormatting);
            }

            // Compares compact XML with the baseline; an empty element counts as the empty string.
            if (!_initialValues.CompareToInitialValues("ActionSettings", original))
            {
                this._changes.AddChangeItem(this._changeActionSettings);
            }
            else
            {
                this._changes.RemoveChangeItem(this._changeActionSettings);
            }
        }

        private void DetectStateChanges()
        {
            // A state counts as changed when either its name or its id differs from the baseline.
            if (!this._initialValues.CompareToInitialValues("StateName", this.StateName)
                ||
                !this._initialValues.CompareToInitialValues("StateID", this.StateId))
            {
                // A new state reports a CreateState change carrying the state name; an existing
                // state reports a state change.
                if (this._newState)
                {
                    this._changeCreateState.ExtraData = StateName;
                    this._changes.AddChangeItem(this._changeCreateState);
                }
                else
                {
                    this._changes.AddChangeItem(this._changeStateChanged);
                }
            }
            else
            {
                // Both state changes are removed when nothing differs.
                this._changes.RemoveChangeItem(this._changeCreateState);
                this._changes.RemoveChangeItem(this._changeStateChanged);
            }
        }

        protected void BuildDefaultFormParameters()
        {
            this.BuildDefaultFormParameters(null);
        }

        protected void BuildDefaultFormParameters(object userState)
        {
            // ensure this doesn't get called if params already exist.
            if (this._elParametersXml == null || (this._elParametersXml != null && this._elParametersXml.HasElements == false))
            {
                // create form parameters object and pass a reference to this page
                if (this._formParameters == null)
                {
                    // Runs only when there is no parameter XML or it has no child elements. The
                    // shared FormParameters object is created once and re-pointed afterwards.
                    this._formParameters = new FormParameters(this.FormId, this.FormName, this._smoConnection, this.FormsWebServiceEndpointAddress);
                }
                else
                {
                    this._formParameters.FormId = this.FormId;
                    this._formParameters.FormName = this.FormName;
                }

                // Its completion handler is attached once.
                if (this._parameterCompleteHandler == null)
                {
                    this._parameterCompleteHandler = new FormParameters.ParametersCompleteHandler(PopulateFormParametersCompleted_Handler);
                    this._formParameters.paramsEvent += this._parameterCompleteHandler;
                }

                // PopulateFormParametersCompleted_Handler merges the result and routes completion
                // by userState.
                this._formParameters.GetParametersFromWebService(userState);
            }
        }

        private void DoSelectNewForm()
        {
            // reset loading flag   
            this._loadStatus.LoadingCancelled = false;
            // Capability must be re-tested for the new form.
            this._isRuleCanConfigureTested = false;
            // ensure to reset configure wizard fields
            this.rdbDefaultWorkflowView.IsChecked = true;
            // Per-form flags are cleared so the next activation loads the new form's settings.
            this._formSettingsLoaded = false;
            this._messageShowedRemoveListControlActionSettings = false;
            this._populateListControlDetected = false;

            // With _activated false, the capability handler calls ContinueActivation.
            this._activated = false;
            this.CanConfigureClientEvent();
        }

        private void ActivateComplete()
        {
            // Lowers only the GUI flag; the overlay clears at the next ProcessLoading if nothing
            // else is pending.
            this._loadStatus.LoadingGui = false;
        }

        private void LoadParametersComplete()
        {
            this.LoadParametersComplete(null);
        }

        private void LoadParametersComplete(object userState)
        {
            // This is dont because we need information from parameters
            // to do the rest of the settings
            if ((userState != null && GetUserStateString(userState).Equals(DO_UPGRADE_TASK))
                    || (userState != null && GetUserStateString(userState).Equals(DO_COPY_TASK)))
            {
                // Upgrade and copy tasks need parameters before they can finish, so they call back
                // into LoadSettings.
                this._loadStatus.SetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.Parameters, false);

                this.LoadSettings(userState);
            }
            else if (GetUserStateString(userState).Equals(DO_UPGRADE_TASK_INIT))
            {
                // Upgrade-init calls back into LoadInitialSettings.
                this._loadStatus.SetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.Parameters, false);

                LoadInitialSettings(userState);
            }
            else
            {
                // Other named tasks clear their flag, which does nothing for groups without a
                // Parameters flag, and refresh the overlay.
                if (userState != null)
                {
                    this._loadStatus.SetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.Parameters, false);
                    this.ProcessLoading();
                }
                else
                {
                    // A null userState clears the generic LoadingFormParameters without refreshing
                    // the overlay.
                    this._loadStatus.SetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.Parameters, false);
                }
            }
        }

        private void LoadStatesComplete()
        {
            this.LoadStatesComplete(null);
        }

        private void LoadStatesComplete(object userState)
        {
            // For the initial-load tasks, LoadInitialSettings is re-entered and then the configure
            // pages are built, since states are now loaded.
            if (GetUserStateString(userState).Equals(CLIENT_EVENT_SETTINGS_TASK)
                    || GetUserStateString(userState).Equals(NEW_FORM_SETTINGS_TASK)
                    || GetUserStateString(userState).Equals(INIT_FORM_SETTINGS_TASK)
                    || GetUserStateString(userState).Equals(DO_UPGRADE_TASK_INIT))
            {
                this._loadStatus.SetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.States, false);
                this.LoadInitialSettings(userState);
                this.ExecuteInitialSettingsSynchronously(userState);
            }
            else
            {
                // Upgrade and copy go straight on to building the configure pages.
                if ((userState != null && GetUserStateString(userState).Equals(DO_UPGRADE_TASK))
                    || (userState != null && GetUserStateString(userState).Equals(DO_COPY_TASK)))
                {
                    this._loadStatus.SetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.States, false);
                    this.ExecuteInitialSettingsSynchronously(userState);
                }
                else
                {
                    // Any other task clears its flag if named and refreshes the overlay.
                    if (userState != null)
                    {
                        this._loadStatus.SetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.States, false);
                    }
                    this.ProcessLoading();
                }
            }
        }

        private void LoadActionSettingsComplete()
        {
            this.LoadActionSettingsComplete(null);
        }

        private void LoadActionSettingsComplete(object userState)
        {
            // For the initial-load tasks, the flag is cleared and LoadInitialSettings re-entered.
            if (GetUserStateString(userState).Equals(CLIENT_EVENT_SETTINGS_TASK)
                    || GetUserStateString(userState).Equals(NEW_FORM_SETTINGS_TASK)
                    || GetUserStateString(userState).Equals(INIT_FORM_SETTINGS_TASK)
                    || GetUserStateString(userState).Equals(DO_UPGRADE_TASK_INIT))
            {
                this._loadStatus.SetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.ActionSettings, false);
                this.LoadInitialSettings(userState);
            }
            else
            {
                // Upgrade and copy re-enter LoadSettings.
                if ((userState != null && GetUserStateString(userState).Equals(DO_UPGRADE_TASK))
                    || (userState != null && GetUserStateString(userState).Equals(DO_COPY_TASK)))
                {
                    this._loadStatus.SetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.ActionSettings, false);
                    this.LoadSettings(userState);
                }
                else
                {
                    // The show-configure and parameters-reload tasks re-enter their own methods.
                    if (GetUserStateString(userState).Equals(SHOW_CONFIGURE_SCREEN_TASK))
                    {
                        this._loadStatus.SetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.ActionSettings, false);
                        this.ShowConfigureScreen(userState);
                    }
                    else if (GetUserStateString(userState).Equals(PARAMETERS_FORMSTATE_CHANGED_TASK))
                    {
                        this._loadStatus.SetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.ActionSettings, false);
                        // The name string is passed instead of the object; GetUserStateString
                        // yields the same name either way.
                        this.LoadParametersSettingsStateChanged(GetUserStateString(userState));
                    }
                    else
                    {
                        // A null userState, as in rdbSelfConfigureActions_Checked, only refreshes
                        // the overlay.
                        if (userState != null)
                        {
                            this._loadStatus.SetTaskLoadingVariable(GetUserStateString(userState), LoadStatus.LoadVariable.ActionSettings, false);
                        }
                        this.ProcessLoading();
                    }
                }
            }
        }

        private void ShowHideInfoMessage(bool visible)
        {

            // Visibility changes only on a transition, tracked by _formCheckOutMessageStatus, so
            // repeated calls do nothing.
            if (visible)
            {
                if (!this._formCheckOutMessageStatus)
                {
                    this._formCheckOutMessageStatus = true;
                    this.stackMessageContainer.Visibility = System.Windows.Visibility.Visible;
                }
            }
            else
            {
                if (this._formCheckOutMessageStatus)
                {
                    this._formCheckOutMessageStatus = false;
                    this.stackMessageContainer.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }
        private void ShowHideInfoMessage(bool visible, string message)
        {
            // The message text is replaced even when the visibility does not change.
            this.txbFormMessage.Text = message;
            this.ShowHideInfoMessage(visible);
        }

        private void LoadSelfConfigureSettings()
        {

            // Hides the check-out notice, which self-configure does not use.
            ShowHideInfoMessage(false);

            // States, default rules and parameters are requested with a null userState. Their
            // completions take the generic routes.
            PopulateFormStates();
            BuildDefaultRuleSettings();
            BuildDefaultFormParameters();

            // Self-configure never maps an item reference; the GUI load then ends.
            _isReferenceMapped = false;

            this.ActivateComplete();
            this.ProcessLoading();
        }
        private void LoadSelfConfigureSettingsForDetectedListControl()
        {

            // Runs the same steps as LoadSelfConfigureSettings.
            ShowHideInfoMessage(false);

            PopulateFormStates();
            BuildDefaultRuleSettings();
            BuildDefaultFormParameters();

            _isReferenceMapped = false;

            this.ActivateComplete();
            this.ProcessLoading();
        }

        private void GetFormCheckedOutToUser(string formId)
        {
            this.GetFormCheckedOutToUser(formId, null);
        }

        private void GetFormCheckedOutToUser(string formId, object userState)
        {
            // In self-configure mode the check-out notice is hidden and no request is made.
            if (this.rdbSelfConfigureActions.IsChecked == true)
            {
                this.ShowHideInfoMessage(false);
            }
            else
            {
                // The response is handled by GetFormCheckedOutToUserCompleted.
                this._soapClient.GetFormCheckedOutToUserAsync(formId, string.Empty, this._smoConnection, userState);
            }
        }

        private void ConfigureFormCheckedOutStatus(XElement elCheckedOutUser)
        {
            // A missing FormInfo element, or one without attributes, leaves the field unchanged.
            if (elCheckedOutUser == null
                || elCheckedOutUser.Attributes().Count() == 0)
            {
                return;
            }

            // Error="FormNotFound" shows a message and clears the form field.
            if (elCheckedOutUser.Attribute("Error") != null
                 && elCheckedOutUser.Attribute("Error").Value == "FormNotFound")
            {
                MainPage.ShowMessage(SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Resources.FormNotFound);

                // this is an extra safety line - normally unreachable
                this.txtForm.Clear();
                return;
            }

            // Otherwise IsCheckedOut and UserDisplayName must both be present, and IsCheckedOut
            // must parse as a bool.
            bool isCheckedOut = bool.Parse(elCheckedOutUser.Attribute("IsCheckedOut").Value);
            string userDisplayName = elCheckedOutUser.Attribute("UserDisplayName").Value;
            // A checked-out form gets the checked-out icon and a tooltip naming the owner, and the
            // notice is hidden. Otherwise it gets the plain icon, an empty tooltip, and a notice
            // that the form will be checked out.
            if (isCheckedOut)
            {
                XElement formXml = XElement.Parse(this.txtForm.GetXml());
                formXml.XPathSelectElement("ExpressionField/ImageName").Value = "Forms/FormCheckOut16.png";
                formXml.SetExpressionFieldTooltip(this.txtForm, String.Format(SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Resources.TooltipCheckedOutBy, userDisplayName));
                this.txtForm.SetValue(formXml);

                this.ShowHideInfoMessage(false);
            }
            else
            {
                XElement formXml = XElement.Parse(this.txtForm.GetXml());
                formXml.XPathSelectElement("ExpressionField/ImageName").Value = "Forms/Page16.png";
                formXml.SetExpressionFieldTooltip(this.txtForm, String.Empty);
                this.txtForm.SetValue(formXml);

                this.ShowHideInfoMessage(true, SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Resources.MessageFormWillBeCheckedOut);
            }
        }

        private void txtForm_TextChanged(object sender, C1TextChangedEventArgs e)
        {
            // ignore when form is loaded
            if (!this._loadStatus.Loading)
            {
                // Ignored while the cached Loading flag is set, so programmatic fills do not
                // revalidate. Passing false keeps the wizard pages as they are.
                this.ValidateTxtForm(false);
            }
        }

        private void btnConfigure_Click(object sender, RoutedEventArgs e)
        {
            // A configure load in progress, or any pending load, makes the click do nothing.
            if (this._isConfigureLoading || this.IsLoading())
            {
                return;
            }
            // This guard is cleared only in the Closed handler below.
            this._isConfigureLoading = true;
            if (this.txtForm.IsEmpty())
            {
                MainPage.ShowMessage(SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Resources.FormRequired);
                return;
            }

            // A new configure container is created for each click, headed by the activity's
            // display name.
            this._configureWizardContainer = new WizardContainer();
            this._configureWizardContainer.SetIcon(new ClientWizardIcon());
            this._configureWizardContainer.HeadingPrefix = this.ActivityDetails.DisplayName;


            // trigger async calls
            this.ShowConfigureScreen(Page1.SHOW_CONFIGURE_SCREEN_TASK);

            // The handler refers to itself through closedDel so it can detach on close.
            EventHandler closedDel = null;
            closedDel =(object c, EventArgs s) =>
                {

                    // update in the ui here
                    if (this._configureWizardContainer.Finished)
                    {
                        // On Finish, the results of all three controls replace the cached XML and
                        // flags, and action and rule settings are marked as changed.
                        this._elActionSettings = this._actionSettingsItemReferences.GetResultXml();
                        this._isReferenceMapped = this._actionSettingsItemReferences.IsReferenceMapped;
                        this._currentItemReference = this._actionSettingsItemReferences.SelectedItemReference;
                        this._itemReferencesEnabled = this._actionSettingsItemReferences.ItemReferencesEnabled;
                        this._actionSettingsChanged = true;
                        this._ruleSettingsChanged = true;

                        this._elDataBindingsSettings = this._dataBindings.GetResultXml();

                        this._elRuleSettings = this._ruleSettings.GetResultXml();
                        this._clearRules = false;
                        this.StateChanged = this._ruleSettings.StateChanged;
                        // FormRule is taken from the text of the rule combo's selected item.
                        this.FormRule = this._ruleSettings.ruleControl.cboRules.SelectedItemText.ToString();
                        this._workflowAllocate = this._ruleSettings.WorkflowAllocate;

                        // Change detection reruns with the new settings.
                        this.ConfigureWizardPages(true);
                    }

                    // clean up
                    this._settingsPopup.IsOpen = false;

                    // The popup is closed and emptied, and the references are dropped.
                    if (this._settingsPopup != null)
                    {
                        this._settingsPopup.Child = null;
                        this._settingsPopup = null;
                    }
                    if (this._panelConfigure != null)
                    {
                        this._panelConfigure = null;
                    }

                    // The handler detaches itself and disposes the container, so the next click
                    // starts clean.
                    this._configureWizardContainer.Closed -= closedDel;
                    this._configureWizardContainer.Dispose();
                    this._configureWizardContainer = null;
                    closedDel = null;
                    this._isConfigureLoading = false;
                };

            this._configureWizardContainer.Closed += closedDel;
        }

        private void btnParameters_Click(object sender, RoutedEventArgs e)
        {
            // A new container is created for each click and is not kept after closing.
            WizardContainer parametersWizardContainer = new WizardContainer();
            FormStatesAndParametersSettings formsStatesAndParameterSettings = null;


            // find the container for this page
            if (this._container == null)
            {
                // The parent PluginContainer is found once and cached.
                this._container = this.FindParent<PluginContainer>();
            }

            // Until the popup has been finished once, the saved selection is passed. After that,
            // the state chosen last time is passed.
            formsStatesAndParameterSettings = new FormStatesAndParametersSettings(new FormStatesAndParametersSettings.ConstructorInfo
            {
                FormId = this.FormId,
                FormName = this.FormName,
                SmoConnection = this._smoConnection,
                PopupWizardContainer = parametersWizardContainer,
                ModifiedDate = this._modifiedDate.ToString("o"),
                SelectedStateName = !this._formStatesAndParametersSettingsChanged ? this.SelectedStateName : this._stateName,
                SelectedStateId = !this._formStatesAndParametersSettingsChanged ? this.SelectedStateId : this._stateId,
                ConfiguredParameters = this._elParametersXml,
                Container = this._container,
                NewState = this._newState,
                FirstRun = this._isFirstRun,
                FormStatesAndParametersSettingsChanged = this._formStatesAndParametersSettingsChanged
            }, this.rdbSelfConfigureActions.IsChecked.Value);

            parametersWizardContainer.AddPage(formsStatesAndParameterSettings);
            parametersWizardContainer.SetIcon(new ClientWizardIcon());
            Popup settingsPopup = MainPage.ShowPopup(parametersWizardContainer);

            Panel panelParameters = MainPage.GetPopupDragPanel(settingsPopup);
            parametersWizardContainer.SetDragPanel(panelParameters);

            // The handler refers to itself through eh so it can detach on close.
            EventHandler eh = null;
            eh =(object senderObject, EventArgs arguments) =>
                {
                    // check if we need to request all page settings again
                    if (parametersWizardContainer.Finished)
                    {
                        // if state is changed - refresh again
                        this.StateChanged &= formsStatesAndParameterSettings.StateChanged;

                        // StateChanged has just been combined with the popup's flag, so it stays
                        // true only if both were true.
                        bool firstCondition = false;
                        if (
                            (this.rdbSelfConfigureActions.IsChecked == !true && this.SelectedStateName != null
                            && !this.SelectedStateName.Equals(formsStatesAndParameterSettings.StateName, StringComparison.OrdinalIgnoreCase)))
                        {
                            firstCondition = true;
                        }

                        // Default view: the state is switched when the chosen name differs from
                        // SelectedStateName. Self-configure: it is switched when the chosen name
                        // differs from the saved state's name.
                        bool secondCondition = false;
                        if (this.rdbSelfConfigureActions.IsChecked == true &&
                            this._formObjectData != null && this._formObjectData.FormSettings != null && this._formObjectData.FormSettings.State != null
                            && !this._formObjectData.FormSettings.State.Name.Equals(formsStatesAndParameterSettings.StateName, StringComparison.OrdinalIgnoreCase))
                        {
                            secondCondition = true;
                        }

                        // On a switch, the selection and cached rules are reset so the configure
                        // controls reload for the new state.
                        if (firstCondition || secondCondition)
                        {
                            // users might revert to previous values so cannot set these values she to null
                            this.SelectedStateName = string.Empty;
                            // don't save stateID state is not new - this is a possibility, e.g the State object could
                            // be null when state components is disabled 

                            this.SelectedStateId = string.Empty;

                            this._clearRules = true;
                            this.StateChanged = true;
                            this._actionSettingsChanged = true;
                            this._ruleSettingsChanged = false;

                            this._elRuleSettings = null;

                            // generated rules should not be cleared since the settings won't refresh
                            this._elDefaultRuleSettings = null;

                            // If the user went back to the original state, the baselines restore
                            // its original action, binding and rule XML. The StateName baseline
                            // must exist, and it is recorded while loading.
                            if (this._initialValues.GetInitialValueItem("StateName").Item2.Equals(formsStatesAndParameterSettings.StateName, StringComparison.OrdinalIgnoreCase))
                            {
                                this.SelectedStateName = this._initialValues.GetInitialValueItem("StateName").Item2;
                                this.SelectedStateId = this._initialValues.GetInitialValueItem("StateID").Item2;
                                try
                                {
                                    // A baseline that is empty or not valid XML becomes null.
                                    this._elActionSettings = XElement.Parse(this._initialValues.GetInitialValueItem("ActionSettings").Item2);
                                }
                                catch (Exception)
                                {
                                    this._elActionSettings = null;
                                }
                                try
                                {
                                    this._elDataBindingsSettings = XElement.Parse(this._initialValues.GetInitialValueItem("DataBindingsSettings").Item2);
                                }
                                catch (Exception)
                                {
                                    this._elDataBindingsSettings = null;
                                }
                                try
                                {
                                    this._elDefaultRuleSettings = XElement.Parse(this._initialValues.GetInitialValueItem("RuleSettings").Item2);
                                }
                                catch (Exception)
                                {
                                    this._elDefaultRuleSettings = null;
                                }
                            }
                        }

                        // The resolved state, new-state flag, timestamp and parameters are taken
                        // from the popup. ModifiedDate must parse with DateTime.Parse.
                        this._stateName = formsStatesAndParameterSettings.StateName;
                        this._stateId = formsStatesAndParameterSettings.StateId;
                        this._newState = formsStatesAndParameterSettings.NewState;
                        this._modifiedDate = DateTime.Parse(formsStatesAndParameterSettings.ModifiedDate);

                        // get parameters
                        this._elParametersXml = formsStatesAndParameterSettings.GetParameters();
                        // From here on, btnParameters_Click passes the state chosen last time.
                        this._formStatesAndParametersSettingsChanged = true;

                        // In the default view, the configure pages are rebuilt for the new state
                        // and parameters.
                        if (this.rdbSelfConfigureActions.IsChecked == false)
                        {
                            this.LoadParametersSettingsStateChanged(PARAMETERS_FORMSTATE_CHANGED_TASK);
                        }
                        // Change detection runs now only if the state did not change.
                        if (!this.StateChanged)
                        {
                            this.ConfigureWizardPages(true);
                        }
                    }

                    // The popup closes and the handler detaches in every case.
                    settingsPopup.IsOpen = false;
                    settingsPopup = null;
                    parametersWizardContainer.Closed -= eh;
                    parametersWizardContainer = null;
                    panelParameters = null;
                };

            parametersWizardContainer.Closed += eh;
        }

        private void rdbDefaultWorkflowView_Checked(object sender, RoutedEventArgs e)
        {
            // Runs only after activation, with a form selected and the wizard present.
            if (this.txtForm != null && !this.txtForm.IsEmpty()
                && this.txtFormRequired != null
                && this._wizardContainer != null && this._activated)
            {
                // With an unacknowledged workflow-action list control, a warning is shown instead;
                // its OK handler switches to self-configure.
                if (this._populateListControlDetected && !this._messageShowedRemoveListControlActionSettings)
                {
                    string message = SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Resources.ActionSettings_ListControl_Remove;

                    MainPage.ShowMessage(String.Format(message, this._populateListControlDetectedName)).OKClicked += new EventHandler(msgBoxListControl_OKClicked);
                    return;
                }

                // Otherwise the default settings are reloaded from scratch: cancel cleared,
                // settings and states marked unloaded, and the default option reset.
                this._loadStatus.LoadingCancelled = false;
                this._formSettingsLoaded = false;

                // configure first - reset saved activity settings
                this._statesLoaded = false;

                // default settings - cleaner to load again from default state
                this._defaultOptionLoaded = false;
                this.DefaultOptionSelected();
            }
        }

        private void msgBoxListControl_OKClicked(object sender, EventArgs e)
        {
            // Records the acknowledgement so the warning is not shown again for this form.
            this._messageShowedRemoveListControlActionSettings = true;
            // The switch to self-configure happens only when nothing is loading.
            if (!this.IsLoading())
            {
                this._loadStatus.Loading = false;
                this.ConfigureWizardPages();
                this.ToggleWaitState(false);
                this.rdbSelfConfigureActions.IsChecked = true;
                this.LoadSelfConfigureSettings();

                this._wizardContainer.ResetButtonStates();
            }
        }

        private void rdbSelfConfigureActions_Checked(object sender, RoutedEventArgs e)
        {
            // Runs only after activation, with a form selected.
            if (this.txtForm != null && !this.txtForm.IsEmpty()
                && this.txtFormRequired != null
                && this._wizardContainer != null && this._activated)
            {
                // When rules cannot be configured, loading is cancelled and the wizard buttons are
                // overridden, with a different first argument when there is more than one page.
                if (!this._canConfigureRules)
                {
                    this._loadStatus.LoadingCancelled = true;
                    this.LoadActionSettingsComplete();
                    this.ConfigureWizardPages(true);

                    if (this._wizardContainer.Pages.Count > 1)
                    {
                        this._wizardContainer.OverrideButtonStates(true, false, false, true);
                        return;
                    }
                    else
                    {
                        this._wizardContainer.OverrideButtonStates(false, false, false, true);
                        return;
                    }
                }
                else
                {

                    // When rules can be configured, settings are marked for reload, the reference
                    // is unmapped, loading is cancelled so the overlay closes, and the buttons are
                    // reset.
                    this._formSettingsLoaded = false;
                    this.ConfigureWizardPages(true);

                    this._isReferenceMapped = false;
                    this._loadStatus.LoadingCancelled = true;
                    this.ProcessLoading();
                    this.ShowHideInfoMessage(false);

                    this._wizardContainer.ResetButtonStates();
                }
            }
            // Runs on every check and touches only the configure button.
            this.ShowButtons(false, false);
        }

        private void btnSelectForm_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The form browser opens with the current form preselected; its result is handled in
            // OnFormBrowserWizardContainerClosed.
            this._loadStatus.LoadingForm = false;
            this._formControl = new BrowseFormsControl(MainApplicationControl.Process.CategoryId, this.txtForm.IsEmpty() ? string.Empty : XElement.Parse(this.txtForm.GetXml()).GetFormId());
            this._formBrowserWizardContainer = new WizardContainer();
            this._formBrowserWizardContainer.SetIcon(new SaveProcessIcon());
            this._formBrowserWizardContainer.AddPage(this._formControl);

            // form change now handles via form browser control
            this._formBrowserWizardContainer.Closed += this.OnFormBrowserWizardContainerClosed;
            this._formPopUp = MainPage.ShowPopup(this._formBrowserWizardContainer);
        }

        private void msgBox_OKClicked(object sender, EventArgs e)
        {
            // After the cannot-configure message, the GUI load ends and the page counts as
            // activated.
            this.ActivateComplete();
            this._activated = true;
            // When idle, the page switches to self-configure and loads its settings.
            if (!this.IsLoading())
            {
                this._loadStatus.Loading = false;
                this.ConfigureWizardPages();
                this.ToggleWaitState(false);
                this.rdbSelfConfigureActions.IsChecked = true;
                this.LoadSelfConfigureSettings();

                this._wizardContainer.ResetButtonStates();
            }
        }

        private void OnFormBrowserWizardContainerClosed(object sender, EventArgs e)
        {
            // The handler detaches itself first.
            this._formBrowserWizardContainer.Closed -= OnFormBrowserWizardContainerClosed;
            if (this._formBrowserWizardContainer.Finished)
            {
                // On Finish, the chosen form goes into the field with an icon that shows whether
                // it is checked out.
                XElement formField = SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers.General.FormField(this._formControl.FormName, this._formControl.FormId);

                if (this._formControl.IsCheckedOut)
                {
                    formField.XPathSelectElement("ExpressionField/ImageName").Value = "Forms/FormCheckOut16.png";
                }
                else
                {
                    formField.XPathSelectElement("ExpressionField/ImageName").Value = "Forms/Page16.png";
                }


                this.txtForm.SetValue(formField);


                // PreviousFormId still holds the old form, so this compares the old form with the
                // newly chosen one.
                if (this.IsFormChanged)
                {
                    // A different form resets the state selection and re-runs the capability
                    // check.
                    this.StateChanged = false;
                    this._statesLoaded = false; // clears state selection each time form changes
                    DoSelectNewForm();
                }
                // The secondary references are replaced even when the same form is chosen again.
                this._newSecondaryItemReferences = this._formControl.SecondaryItemReferences;

                this.GetFormCheckedOutToUser(this._formControl.FormId);
            }

            // The browser is disposed and the popup closed whether or not the user finished.
            this._formBrowserWizardContainer.Dispose();
            this._formPopUp.IsOpen = false;
            this._formPopUp.Child = null;
            this._formBrowserWizardContainer = null;
            this._formPopUp = null;
            this._loadStatus.LoadingForm = false;
            this.ProcessLoading();


        }

        private void OnItemReferenceLoadingComplete_Handler(object sender, SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses.CallBackArgs e)
        {

            // Completion is ignored after Dispose has released the control.
            if (this._actionSettingsItemReferences != null)
            {
                this.LoadActionSettingsComplete(e.UserState);
            }
        }

        private void OnItemReferencesComplete_Handler(object sender, SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses.CallBackArgs e)
        {
            // Mapping is copied only while the configure popup is closed, so an edit in progress
            // is not overwritten.
            if (this._actionSettingsItemReferences != null && (this._settingsPopup == null
                    || (this._settingsPopup != null && !this._settingsPopup.IsOpen)))
            {
                // update settings if popup is not open
                this._isReferenceMapped = this._actionSettingsItemReferences.IsReferenceMapped;
                this._currentItemReference = this._actionSettingsItemReferences.SelectedItemReference;
            }
        }

        private void GetFormCheckedOutToUserCompleted(object sender, GetFormCheckedOutToUserCompletedEventArgs e)
        {
            string errorResult;
            // An error arrives either as an exception or as a result starting with "<Error>",
            // whose text is the message.
            if (e.Error != null || e.Result.StartsWith("<Error>"))
            {
                errorResult = string.Empty;
                if (e.Error != null)
                {
                    errorResult = e.Error.Message;
                }
                else
                {
                    errorResult = XElement.Parse(e.Result).Value;
                }
                MainPage.ShowMessage(errorResult);
            }
            else
            {
                XElement elCheckedOutUser = XElement.Parse(e.Result);

                ConfigureFormCheckedOutStatus(elCheckedOutUser);
            }
        }

        private void soapClient_GetFormDefaultStateRuleXmlCompleted(object sender, GetFormDefaultStateRuleXmlCompletedEventArgs e)
        {
            // Errors are reported, and the routing below still runs.
            if (e.Error != null || e.Result.StartsWith("<Error>"))
            {
                string errorResult = string.Empty;
                if (e.Error != null)
                {
                    errorResult = e.Error.Message;
                }
                else
                {
                    errorResult = XElement.Parse(e.Result).Value;
                }
                MainPage.ShowMessage(errorResult);
            }
            else
            {
                // The result is applied only while the wizard has pages.
                if (this._wizardContainer.Pages != null)
                {
                    XElement elDefaultXml = XElement.Parse(e.Result);
                    if (elDefaultXml.HasElements)
                    {
                        // The result's spForm attribute must parse as a bool. When it is true,
                        // only FormRule is taken from DisplayName.
                        this._spForm = bool.Parse(elDefaultXml.Attribute("spForm").Value);
                        if (this._spForm)
                        {
                            this.FormRule = elDefaultXml.Element("DisplayName").Value;
                        }
                        else
                        {
                            //<RuleSettings><SelectedRule>
                            XElement elSelectedRule = new XElement("SelectedRule", elDefaultXml);
                            // Otherwise the returned rule is wrapped in a RuleSettings element
                            // with empty placeholders and fresh ActionId and ConditionId GUIDs.
                            this._elDefaultRuleSettings = new XElement("RuleSettings");
                            this._elDefaultRuleSettings.Add(elSelectedRule);
                            this._elDefaultRuleSettings.Add(new XElement("PreviousActionGuid"));
                            this._elDefaultRuleSettings.Add(new XElement("HandlerGuid"));
                            this._elDefaultRuleSettings.Add(new XElement("PreviousHandlerGuid"));
                            this._elDefaultRuleSettings.Add(new XElement("Disabled"));
                            this._elDefaultRuleSettings.Add(new XElement("Enabled"));
                            this._elDefaultRuleSettings.Add(new XElement("ActionId", Guid.NewGuid().ToString()));
                            this._elDefaultRuleSettings.Add(new XElement("ConditionId", Guid.NewGuid().ToString()));


                            this.FormRule = this._elDefaultRuleSettings.XPathSelectElement("SelectedRule/Rule/DisplayName").Value;
                        }
                    }
                    // Receiving default rules makes BeforeNext's _loaded check pass.
                    this._loaded = true;
                    this._wizardContainer.ResetButtonStates();
                }
            }

            // Routes completion by task, for errors as well as successes, so the rule flag is
            // cleared and the task re-entered.
            switch (GetUserStateString(e.UserState))
            {
                case CLIENT_EVENT_SETTINGS_TASK:
                case NEW_FORM_SETTINGS_TASK:
                case DO_UPGRADE_TASK_INIT:
                case INIT_FORM_SETTINGS_TASK:
                    this._loadStatus.SetTaskLoadingVariable(GetUserStateString(e.UserState), LoadStatus.LoadVariable.RuleSettings, false);
                    this.LoadInitialSettings(e.UserState);
                    break;
                case DO_UPGRADE_TASK:
                case DO_COPY_TASK:
                    this._loadStatus.SetTaskLoadingVariable(GetUserStateString(e.UserState), LoadStatus.LoadVariable.RuleSettings, false);
                    this.LoadSettings(e.UserState);
                    break;
            }

            // A null userState, as in self-configure, marks settings loaded and rebuilds the pages
            // with change detection.
            if (e.UserState == null)
            {
                this._formSettingsLoaded = true;
                this.ProcessLoading();
                this.ConfigureWizardPages(true);
            }
        }

        /// <summary>
        /// Gets the activity forms user task settings completed handler - loads the configure form screen
        /// or upgrades the rest of the settings.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.AsyncCompletedEventArgs"/> instance containing the event data.</param>
        private void GetActivityFormsUserTaskSettingsCompleted_Handler(object sender, GetActivityFormsUserTaskSettingsCompletedEventArgs e)
        {
            if (e.Error != null || e.Result.StartsWith("<Error>"))
            {
                string errorResult = string.Empty;
                if (e.Error != null)
                {
                    errorResult = e.Error.Message;
                }
                else
                {
                    errorResult = XElement.Parse(e.Result).Value;
                }

                // A failed request marks settings unloaded so a later activation tries again.
                this._formSettingsLoaded = false;
                MainPage.ShowMessage(errorResult);
                return;
            }

            // The response replaces _elSettings. Reference names are then remapped before
            // LoadInitialSettings runs its phase for this task.
            this._elSettings = XElement.Parse(e.Result);
            this.UpdateItemReferenceMappings(this._elSettings);

            // ensure form settings is loaded
            this.LoadInitialSettings(e.UserState);
        }

        private void UpdateItemReferenceMappings(XElement elSettings)
        {
            // The reference field's text is escaped XML holding an Expression; nothing changes
            // when the field is missing.
            string refFieldPath = "DataBindingsSettings/LoadForm/Fields/ReferenceField";
            var refFieldElement = elSettings.XPathSelectElement(refFieldPath);
            if (refFieldElement != null)
            {
                // expression element
                var refFieldObject = XElement.Parse(refFieldElement.Value);
                var refExpressionObject = refFieldObject != null ? refFieldObject.Element("ExpressionField") : null;
                // check if form and current settings are same - ObjectName/Reference
                // we cannot use the form from databindings - it might not have this property
                var refNameElement = refExpressionObject != null ? refExpressionObject.XPathSelectElement("TemplateName") : null;
                string modifiedReferenceName = string.Empty;

                if (refNameElement != null)
                {
                    modifiedReferenceName = refNameElement.Value;
                }

                // Defaults to the saved name when no primary reference field matches.
                string mappedReferenceName = modifiedReferenceName; // if it's not specified leave it as is
                // Finds primary reference fields whose method objectName equals the saved
                // TemplateName exactly, and uses the first one's name.
                var field = from refField in MainApplicationControl.Process.ReferenceFields
                            where refField.Primary == true
                            && XElement.Parse(refField.GetXml()).XPathSelectElement("settings/method/objectName") != null
                            && String.Equals(XElement.Parse(refField.GetXml()).XPathSelectElement("settings/method/objectName").Value, modifiedReferenceName)
                            select refField.Name;
                foreach (var fieldName in field)
                {
                    mappedReferenceName = fieldName;
                    break;
                }

                // update data - OK
                var modifiedReferenceNameElement = refExpressionObject.XPathSelectElement("TemplateName");
                // TemplateName is replaced in place, keeping a CDATA wrapper if there was one.
                if (modifiedReferenceNameElement != null)
                {
                    if (modifiedReferenceNameElement.FirstNode.NodeType == System.Xml.XmlNodeType.CDATA)
                    {
                        modifiedReferenceNameElement.ReplaceNodes(new XCData(mappedReferenceName));
                    }
                    else
                    {
                        modifiedReferenceNameElement.Value = mappedReferenceName;
                    }
                }

                var modifiedReferenceTemplateElement = refExpressionObject != null ? refExpressionObject.XPathSelectElement("Template") : null;
                // A CDATA Template is rewritten as CDATA, otherwise as plain text.
                bool hasCDataTemplate = modifiedReferenceTemplateElement != null && modifiedReferenceTemplateElement.FirstNode.NodeType == System.Xml.XmlNodeType.CDATA;
                string modifiedReferenceTemplateValue = modifiedReferenceTemplateElement != null ? modifiedReferenceTemplateElement.Value : string.Empty;
                string[] modifiedReferenceNameParts = !string.IsNullOrEmpty(modifiedReferenceTemplateValue) ? modifiedReferenceTemplateValue.Split(new string[] { "|" }, StringSplitOptions.None) : null;

                if (modifiedReferenceNameParts != null && modifiedReferenceNameParts.Length > 0)
                {
                    // The first '|' segment must have at least four '~' parts. Parts 2 and 3 get
                    // the mapped name. Example: "a~b~Old~Old~c|rest" with "NewRef" becomes
                    // "a~b~NewRef~NewRef~c|rest".
                    string[] templateFormatArray = modifiedReferenceNameParts[0].Split(new string[] { "~" }, StringSplitOptions.None);
                    templateFormatArray[2] = mappedReferenceName;
                    templateFormatArray[3] = mappedReferenceName;
                    modifiedReferenceNameParts[0] = string.Join("~", templateFormatArray);

                    if (hasCDataTemplate)
                    {
                        modifiedReferenceTemplateElement.ReplaceNodes(new XCData(string.Join("|", modifiedReferenceNameParts)));
                    }
                    else
                    {
                        modifiedReferenceTemplateElement.Value = string.Join("|", modifiedReferenceNameParts);
                    }
                    // The edited expression is written back as the field's text, so _elSettings
                    // carries the remapped reference.
                    refFieldElement.Value = refFieldObject.ToString();
                }
            }
        }


        private void EnsureFormCheckedOutToCurrentUserCompleted_Handler(object sender, EnsureFormCheckedOutToCurrentUserCompletedEventArgs e)
        {
            string errorResult;
            if (e.Error != null || e.Result.StartsWith("<Error>"))
            {
                errorResult = string.Empty;
                if (e.Error != null)
                {
                    errorResult = e.Error.Message;
                }
                else
                {
                    errorResult = XElement.Parse(e.Result).Value;
                }
                MainPage.ShowMessage(errorResult);
            }
            else
            {
                XElement elCheckedOutUser = XElement.Parse(e.Result);
                string userFQN = elCheckedOutUser.Value;
                // The display name falls back to the owner value when UserDisplayName is missing.
                string userDisplayName = elCheckedOutUser.Attribute("UserDisplayName") != null ? elCheckedOutUser.Attribute("UserDisplayName").Value : userFQN;
                XAttribute radioCheckOut = elCheckedOutUser.Attribute("CheckOut");
                if (radioCheckOut != null)
                {
                    // A CheckOut of "Failed" shows an error. Any other value records the check-out
                    // and its modified date as the timestamp.
                    if (radioCheckOut.Value == "Failed")
                    {
                        MainPage.ShowMessage(SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Resources.ErrorCheckOutFailed);
                    }
                    else
                    {
                        // use modified date as timestamp until next save
                        this._formCheckedOutByWizard = true;
                        this._formModifiedDate = elCheckedOutUser.Attribute("ModifiedDate").Value;
                    }
                }

                XElement formXml = XElement.Parse(this.txtForm.GetXml());
                // Updates the icon and tooltip from IsCheckedOut, which must be present.
                if (bool.Parse(elCheckedOutUser.Attribute("IsCheckedOut").Value))
                {
                    formXml.XPathSelectElement("ExpressionField/ImageName").Value = "Forms/FormCheckOut16.png";
                    formXml.SetExpressionFieldTooltip(this.txtForm, String.Format(SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Resources.TooltipCheckedOutBy, userDisplayName));
                    this.txtForm.SetValue(formXml);
                }
                else
                {
                    formXml.XPathSelectElement("ExpressionField/ImageName").Value = "Forms/Page16.png";
                    formXml.SetExpressionFieldTooltip(this.txtForm, formXml.GetFormName());
                    this.txtForm.SetValue(formXml);
                }

                // The owner value must contain a colon. The part after the first colon is
                // compared, ignoring case, with _userFQN, which Initialize stripped the same way.
                userFQN = userFQN.Split(':')[1];
                if (!userFQN.Equals(this._userFQN, StringComparison.OrdinalIgnoreCase))
                {
                    MainPage.ShowMessage(String.Format(SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Resources.FormCheckedOutBy, userDisplayName));
                    // The form is owned by someone else, so the page stays put.
                    this._canContinue = false;
                    return;
                }

                this._canContinue = true;

                // BeforeNext returned false while waiting, so the wizard is advanced from here.
                this._wizardContainer.ContinueToNextPage();

            }
        }

        private void PopulateFormStatesCompleted_Handler(SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses.CallBackArgs e)
        {
            // On success, the form's modified date and the state list are refreshed. On failure,
            // _statesLoaded is cleared so the next pass fetches again.
            if (e.Success)
            {
                // form is live or form may be checked out in staging from a previous save and button if enabled/ pressed

                this._formModifiedDate = this._formCurrentStates.FormModifiedDate;

                if (this.FormStates != null)
                {
                    this.FormStates.Clear();
                }
                bool activeStatesHandled = false;

                // When the default task state does not exist and either no state is chosen yet or
                // that name is selected, it becomes a new state and heads the list.
                if (!this._formCurrentStates.WorkflowTaskStateExists)
                {
                    // enter this the first time
                    if (String.IsNullOrEmpty(this._stateName) || String.Equals(SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Resources.WorkflowTask, this.SelectedStateName, StringComparison.OrdinalIgnoreCase))
                    {
                        this._newState = true;
                        this._stateName = SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Resources.WorkflowTask;

                        this.FormStates.Add(SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Resources.WorkflowTask);

                        // ensure current form will show as selected even if workflowtask state doesn't exist
                        activeStatesHandled = true;
                    }
                }

                // An existing state is selected by id, by name when there is no id, or as the
                // default task state. The last match wins, because later matches overwrite earlier
                // ones.
                foreach (StateClass state in this._formCurrentStates.States)
                {
                    this.FormStates.Add(state.Name);

                    // populate form with current state if there is any
                    if (String.Equals(this.SelectedStateId, state.Id, StringComparison.OrdinalIgnoreCase)
                        || (String.IsNullOrEmpty(this.SelectedStateId) && String.Equals(this.SelectedStateName, state.Name, StringComparison.OrdinalIgnoreCase))
                        || (String.IsNullOrEmpty(this.SelectedStateId) && String.Equals(this.SelectedStateName, SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Resources.WorkflowTask) && String.Equals(state.Name, SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Resources.WorkflowTask))
                        || (String.IsNullOrEmpty(this.SelectedStateId) && String.IsNullOrEmpty(this.SelectedStateName) && String.Equals(state.Name, SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Resources.WorkflowTask)))
                    {
                        this._stateId = state.Id;
                        this._newState = false;
                        this._stateName = state.Name;
                        activeStatesHandled = true;
                    }
                }


                // Self-configure with nothing matched falls back to the form's first base state.
                if (this.rdbSelfConfigureActions.IsChecked == true && this.FormStates.Count > 0 && !activeStatesHandled)
                {

                    //Added Base State
                    //only one Base State per form must exsist
                    var firstBaseStage = this._formCurrentStates.States.FirstOrDefault(x => x.IsBase == true);
                    this._newState = false;
                    this._stateId = firstBaseStage.Id;
                    this._newState = false;
                    this._stateName = firstBaseStage.Name;
                    activeStatesHandled = true;


                }

                // With states but still nothing matched, a new default task state is used.
                if (this.FormStates.Count > 0 && !activeStatesHandled)
                {
                    // if we can determine for sure that wfTask doesn't exist and there are no states
                    // this is probably the first form - this case shouldn't happen - because checks are in place
                    // but potentially can happen and the workaround is to create new state with wftask and refresh db settings
                    this._newState = true;
                    this._stateName = SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Resources.WorkflowTask;
                }
            }
            else
            {
                this._statesLoaded = false;
            }
            // Completion is routed by task after both success and failure.
            this.LoadStatesComplete(e.UserState);
        }

        private void PopulateFormParametersCompleted_Handler(SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses.CallBackArgs e)
        {
            // save parameter values from existing fqn
            List<ParameterSettingsClass.Parameter> currentActivityParameters = null;

            // Values saved for the existing activity override matching parameters, using the same
            // merge as PopulateParameters.
            if (this._formObjectData != null && this._formObjectData.ParameterSettings != null)
            {
                currentActivityParameters = this._formObjectData.ParameterSettings.Parameters;
            }


            // Failure leaves _elParametersXml as it was and only routes completion.
            if (this._formParameters != null
                && e.Success)
            {
                // update collected form parameters
                List<ParameterSettingsClass.Parameter> parameters = null;
                if (this._formParameters.ParameterSettings != null && this._formParameters.ParameterSettings.Parameters != null)
                {
                    parameters = this._formParameters.ParameterSettings.Parameters;
                }
                foreach (ParameterSettingsClass.Parameter parameter in parameters)
                {
                    // serial numbers trump configured values
                    if (parameter.IsSerialNumber.HasValue)
                    {
                        // Serial-number parameters get a fresh serial field instead of a saved
                        // value.
                        if (parameter.IsSerialNumber.Value)
                        {
                            parameter.Value = SourceCode.WebDesigner.DesignerPlugin.Forms.Helpers.General.SerialNumberField(parameter.Name).ToString();
                            continue;
                        }
                    }

                    if (currentActivityParameters != null)
                    {

                        foreach (ParameterSettingsClass.Parameter parameterOld in currentActivityParameters)
                        {
                            if (parameter.Name.Equals(parameterOld.Name, StringComparison.OrdinalIgnoreCase))
                            {
                                parameter.Value = parameterOld.Value;
                            }
                        }
                    }


                }

                // The merged settings become the parameter XML written to the result.
                this._elParametersXml = this._formParameters.ParameterSettings.GetParameterSettings();
            }

            // Routes completion by task, success or not.
            this.LoadParametersComplete(e.UserState);
        }

        private void ruleControl_GetRulesCompleted(object sender, GetRuleHandlersActivityNameXmlCompletedEventArgs e)
        {
            // For the initial-load tasks, the rule flag is cleared and LoadInitialSettings
            // re-entered.
            if (e.UserState != null && (GetUserStateString(e.UserState).Equals(CLIENT_EVENT_SETTINGS_TASK)
                || (GetUserStateString(e.UserState).Equals(NEW_FORM_SETTINGS_TASK))
                || (GetUserStateString(e.UserState).Equals(DO_UPGRADE_TASK_INIT))
                || GetUserStateString(e.UserState).Equals(INIT_FORM_SETTINGS_TASK)))
            {
                this._loadStatus.SetTaskLoadingVariable(GetUserStateString(e.UserState), LoadStatus.LoadVariable.RuleControlSettings, false);
                this.LoadInitialSettings(e.UserState);
            }
            else
            {
                if ((e.UserState != null && GetUserStateString(e.UserState).Equals(DO_UPGRADE_TASK))
                    || (e.UserState != null && GetUserStateString(e.UserState).Equals(DO_COPY_TASK)))
                {
                    // For a copy, the loaded rules are kept as the edited rules before
                    // LoadSettings is re-entered.
                    if (e.UserState != null && GetUserStateString(e.UserState).Equals(DO_COPY_TASK))
                    {
                        this._elRuleSettings = this._ruleSettings.GetResultXml();
                    }

                    this._loadStatus.SetTaskLoadingVariable(GetUserStateString(e.UserState), LoadStatus.LoadVariable.RuleControlSettings, false);
                    this.LoadSettings(e.UserState);
                }
                else
                {
                    // The show-configure task re-enters ShowConfigureScreen, which opens the popup
                    // once every flag is clear.
                    if (e.UserState != null && GetUserStateString(e.UserState).Equals(SHOW_CONFIGURE_SCREEN_TASK))
                    {
                        this._loadStatus.SetTaskLoadingVariable(GetUserStateString(e.UserState), LoadStatus.LoadVariable.RuleControlSettings, false);
                        this.ShowConfigureScreen(e.UserState);
                    }
                    else if (e.UserState != null && GetUserStateString(e.UserState).Equals(PARAMETERS_FORMSTATE_CHANGED_TASK))
                    {
                        // The parameters-reload task keeps the refreshed rules and then re-enters
                        // its own method.
                        this._elRuleSettings = this._ruleSettings.GetResultXml();
                        this._loadStatus.SetTaskLoadingVariable(GetUserStateString(e.UserState), LoadStatus.LoadVariable.RuleControlSettings, false);
                        this.LoadParametersSettingsStateChanged(e.UserState);
                    }
                    else
                    {
                        // Any other task clears its flag if named and refreshes the overlay.
                        if (e.UserState != null)
                        {
                            this._loadStatus.SetTaskLoadingVariable(GetUserStateString(e.UserState), LoadStatus.LoadVariable.RuleControlSettings, false);
                        }
                        this.ProcessLoading();
                    }
                }
            }
        }

        private void CanWizardConfigureClientEventFormCompleted(object sender, CanWizardConfigureClientEventFormCompletedEventArgs e)
        {
            string errorResult;
            if (e.Error != null || e.Result.StartsWith("<Error>"))
            {
                errorResult = string.Empty;
                if (e.Error != null)
                {
                    errorResult = e.Error.Message;
                }
                else
                {
                    errorResult = XElement.Parse(e.Result).Value;
                }
                MainPage.ShowMessage(errorResult);
                // On error, rules are disabled and the buttons overridden; capability stays
                // untested, so a later call asks again.
                this._canConfigureRules = false;
                this._wizardContainer.OverrideButtonStates(false, false, false, true);
                return;
            }

            // From here on CanConfigureClientEvent makes no further requests.
            this._isRuleCanConfigureTested = true;

            // if can configure is false - check if going to next is possible
            XElement elRule = XElement.Parse(e.Result);
            if (elRule != null)
            {
                // The Value attribute must exist. A value that is not a bool leaves rules
                // disabled.
                bool.TryParse(elRule.Attribute("Value").Value, out this._canConfigureRules);
            }
            // can configure returned automatic capable to test system - start activation
            if (!this._canConfigureRules)
            {
                string cannotConfigureForm = SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Resources.CannotConfigureFormReasonUnkown;
                string reason = elRule.Attribute("Reason").Value;

                // The Reason attribute must exist and selects the message. "Multiples",
                // "NoUserEvents" and "NoNestedCondition" have their own texts, and anything else
                // uses the generic one.
                if (reason == "Multiples")
                {
                    cannotConfigureForm = SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Resources.FormMultipleOpenWorklistActions;
                }
                else if (reason == "NoUserEvents")
                {
                    cannotConfigureForm = SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Resources.FormNoEventsUserTask;
                }
                else if (reason == "NoNestedCondition")
                {
                    cannotConfigureForm = SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.Resources.FormNoNestedCondition;
                }

                // The default view and configure button are disabled and parameters left enabled.
                // msgBox_OKClicked switches to self-configure once the message is acknowledged.
                this.rdbDefaultWorkflowView.IsEnabled = false;
                this.btnParameters.IsEnabled = true;
                this.btnConfigure.IsEnabled = false;
                this._formSettingsLoaded = true;

                MainPage.ShowMessage(String.Format(cannotConfigureForm, this.FormName)).OKClicked += new EventHandler(msgBox_OKClicked);
                return;
            }
            // Before activation, the list-control attributes are recorded and activation
            // continues; after activation, nothing more happens.
            if (!this._activated)
            {
                // populate list control checks
                XAttribute attrPopulateListControl = elRule.Attribute("PopulateListControl");
                XAttribute attrPopulateListControlName = elRule.Attribute("PopulateListControlName");
                // PopulateListControl must parse as a bool when present.
                if (attrPopulateListControl != null)
                {
                    this._populateListControlDetected = bool.Parse(attrPopulateListControl.Value);
                }
                if (attrPopulateListControlName != null)
                {
                    this._populateListControlDetectedName = attrPopulateListControlName.Value;
                }
                ContinueActivation();
            }
        }
        #endregion
    }
}
