/*
 * Builds the administration form for the generated app and stores it with the app administrator
 * component. Create first generates an empty form and gives subclasses room for their own content
 * through AddAppSpecificContent. It then fills one panel with four views: launch notification,
 * favorites, administrators and app settings. It adds a hidden label, which the init rules fill by
 * looking up the current user in the administrator list; anyone whose name does not come back sees
 * an error and is sent to the landing form. Finally the load rule's last handler pre-fills the
 * notification and favorites views with invitation text and a link back to the landing form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Authoring.Eventing;
using SourceCode.Forms.Authoring.Filters;
using SourceCode.Forms.Utilities;
using Panel = SourceCode.Forms.Authoring.Panel;

namespace SourceCode.SmartObjects.Services.AppWizard.Generation.Base.AppForm
{
    internal class Administration : FormBase
    {
        /// <summary>
        /// Creates an Administration form linked to an Administrator and AppSetting instance list views.
        /// </summary>
        /// <param name="appCreator"></param>
        internal Administration(AppCreator appCreator)
            : base(appCreator)
        {
        }

        /// <summary>
        /// Create is overloadable
        /// Create and Store the Form in IntermediateApp in its place in the correct order to support markup generation
        /// </summary>
        public override void Create()
        {
            string systemName = "Administration";
            string displayName = $"{hm.DisplayName} Administration Form";

            IntermediateAppComponent primaryComponent = hm.GetAppComponent(AppComponentType.AppAdministrator);

            // Two-view, read-only page generation with automatic behaviour, styled with the app's
            // form theme.
            FormGenerator frmgen = new FormGenerator(FormGenerationOption.TwoViewPageReadOnly, FormBehaviorOption.Auto, hm.AppStyle.FormTheme);

            AutoGenerator gen = new AutoGenerator(ConnectionSettings.CategoryServer.Connection);

            // No SmartObjects are passed, so the generated form starts without data views; every
            // view is added by hand further down. The form name is built from the namespace, the
            // app system name and "Form.Administration".
            FormDefinition = gen.Generate(frmgen, new string[] { }, $"{hm.NameSpace}.{hm.SystemName}.Form.{systemName}");
            FormDefinition.DisplayName = displayName;

            StyleFormStandards(FormDefinition);

            SetFormParameters(FormDefinition);
            // Added after SetFormParameters, so it sits next to whatever standard parameters that
            // call sets up.
            AddParameter(FormDefinition, "ApplicationTypeID", ParameterDataType.String, "");

            int yPos = 0;
            // The base implementation returns 0, so yPos stays 0 unless a subclass overrides
            // AddAppSpecificContent and reports that it used some space.
            yPos = AddAppSpecificContent(yPos);

            Panel panel = CreateNewTab("Administrators and Settings", yPos, FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);
            FormDefinition.Panels.Add(panel);
            // Each AddViewToFormTab call takes the current value and increments it, so the four
            // views get tab indexes 1 to 4 in the order they are added.
            int tabIndex = 1;

            #region Add Notification Framework panel
            IntermediateView launchNotification = (IntermediateView)hm.GetFrameworkObject(FrameworkType.LaunchNotification);
            AddViewToFormTab("Launch Notification", false, true, tabIndex++, launchNotification.Guid, panel, FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);
            #endregion

            #region Add Favorites Framework panel
            IntermediateObject apps = hm.GetFrameworkObject(FrameworkType.AppsFavorite);
            AddViewToFormTab("Add To Favorites", false, true, tabIndex++, apps.Guid, panel, FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);
            #endregion

            IntermediateView adminView = hm.GetView(ViewType.ListEditable, "Administrator");
            AddViewToFormTab("Administrators", true, true, tabIndex++, adminView.Guid, panel, FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);

            IntermediateView view = hm.GetView(ViewType.ListEditable, "AppSetting");
            AddViewToFormTab("App Settings", true, true, tabIndex++, view.Guid, panel, FormDefinition.Guid, FormDefinition.Name, FormDefinition.Controls, FormDefinition.Events);

            // This label carries the current user's unique name once the administrator lookup
            // succeeds. The init condition compares it with the user's FQN, so it must exist
            // before the rules that reference its Guid are built.
            Control userSet = ControlCreator.CreateDataLabel("hidden AmIAdministrator Data Label", false);
            this.FormDefinition.Controls.Add(userSet);

            // Places the hidden label in a newly created grid control inside the panel's areas, so
            // it belongs to the form layout without being shown.
            ControlCreator.AddControlToGrid(3, 0, userSet, ControlCreator.CreateGridControl("hidden AmIAdministrator", 4, 1, FormDefinition.Controls, panel.Areas));

            // The tabbed layout is switched on only when subclass content reported a non-zero
            // position. With the base AddAppSpecificContent returning 0, the layout is left as
            // generated.
            if (yPos > 0)
            {
                FormDefinition.Layout = FormLayout.Tabbed;
            }

            // Closing the form navigates to the landing form.
            AddFormruleClose(RuleHelper.NavigateToForm(RuleType.Form, hm.LandingFormId), FormDefinition);

            #region INIT - Step 5
            Event loadEvent = FormruleLoadWithFramework(FormType.Administration, true, FormDefinition);

            StoreFormTitleDetail("Administration", "Application Administration and Configuration", systemName, FormDefinition.Name, loadEvent);
            #endregion

            #region If/Else Check Admin

            Event initEvent = RuleHelper.GetOrCreateInitEvent(RuleType.Form, FormDefinition.Name, FormDefinition.Guid, FormDefinition.Events);
            ConditionCollection conditions = initEvent.Handlers[0].Conditions;
            const int index = 0;
            PropertyExpressionSourceType propertyExpressionSourceType = PropertyExpressionSourceType.Control;
            // The condition compares the hidden label's value with the current user's FQN. It only
            // holds after the GetList result mapping has written the matching UniqueName into the
            // label.
            conditions.Add(RuleHelper.IfAdvancedCondition((RuleType)index, new Equals(new PropertyExpression(propertyExpressionSourceType, userSet.Guid.ToString(), ExpressionType.const_string), new PropertyExpression(PropertyExpressionSourceType.System, SystemVariable.CurrentUserFQN.ToString(), ExpressionType.const_string))));
            // The else handler is appended after the conditioned handler, so it runs when the
            // label does not match. It shows an error message box and navigates to the first
            // landing form.
            Handler elseHandler = RuleHelper.NewElseHandler(RuleType.Form);
            initEvent.Handlers.Add(elseHandler);
            string title = RuleHelper.SourceMappingToXml("Application Access");
            string txtDetail = RuleHelper.SourceMappingToXml("Administrator Level Access");
            string txt = RuleHelper.SourceMappingToXml(Constants.MessageAmIAdministrator);
            elseHandler.Actions.Add(RuleHelper.ShowMessageRaw(RuleType.Form, RuleHelper.MessageBoxSize.Medium, RuleHelper.MessageBoxType.Error, title, txtDetail, txt));
            elseHandler.Actions.Add(RuleHelper.NavigateToForm(RuleType.Form, hm.GetFormsByType(FormType.Landing).FirstOrDefault().Guid));
            #endregion

            #region Only call Reg form when they are an Admin
            Handler ifHandler = RuleHelper.NewIfHandler(RuleType.Form);
            initEvent.Handlers.Insert(0, ifHandler);
            ActionCollection actionCollection = ifHandler.Actions;
            const int execIndex = 0;
            string methodName = "GetList";
            Guid instanceGuid = adminView.ISmartObject.Guid;
            // Filters the administrator list by the current user's FQN and excludes deleted rows.
            // An administrator therefore gets exactly their own UniqueName back, and anyone else
            // gets nothing.
            var parameterMappings = new List<Mapping>() {
                RuleHelper.CreateBasicMapping(MappingTargetType.Property, "UniqueName", MappingSourceType.System, SystemVariable.CurrentUserFQN.ToString()),
                RuleHelper.CreateIsDeletedMapping(false)
            };
            var resultMappings = new List<Mapping>() {
                RuleHelper.CreateBasicMapping(MappingTargetType.Control, userSet.Guid.ToString(), MappingSourceType.Property, "UniqueName")
            };
            actionCollection.Add(RuleHelper.ExecuteSmartObjectMethod((RuleType)execIndex, methodName, instanceGuid, parameterMappings, resultMappings));
            #endregion

            // Despite its name, notifyGuid holds the area-item Guid of the favorites view
            // instance. It is the target of the LinkDisplayName and FormSystemName mappings below.
            Guid notifyGuid = FormBase.GetAreaItem(panel.Areas, apps.Guid).Guid;

            var landingForm = hm.GetForm(hm.LandingFormId);

            Guid launchGuid = FormBase.GetAreaItem(panel.Areas, launchNotification.Guid).Guid;

            // Actions are appended to the load event's last handler, so they run after everything
            // FormruleLoadWithFramework and StoreFormTitleDetail already placed there.
            var tempEvents = loadEvent.Handlers[loadEvent.Handlers.Count - 1];
            // Builds the notification detail as the current user's display name followed by fixed
            // text. With a display name of "Survey", the second part reads " has invited you to
            // start using Survey.".
            var sourceMappings = new SourceMappingCollection(new Mapping());
            sourceMappings.Add(new SourceMapping
            {
                SourceType = MappingSourceType.System,
                SourceID = "CurrentUserDisplayName"
            });
            sourceMappings.Add(RuleHelper.CreateValueSourceMapping(" has invited you to start using " + hm.DisplayName + "."));

            // Pre-fills the launch-notification instance with the registered app ID, subject,
            // detail and view text. It also points the favorites instance at the landing form's
            // system name.
            tempEvents.Actions.Add(RuleHelper.TransferData(RuleType.Form, FormDefinition.Guid, new List<Mapping>()
            {
                RuleHelper.CreateValueMapping(MappingTargetType.InstanceConnection, "RegisteredAppID", launchGuid, hm.RegisteredAppId.ToString()),
                RuleHelper.CreateValueMapping(MappingTargetType.InstanceConnection, "NotificationSubject", launchGuid, "Use Application: " + hm.DisplayName),
                RuleHelper.CreateRawValueMapping(MappingTargetType.InstanceConnection, "NotificationDetail", launchGuid, RuleHelper.SourceMappingToXml(sourceMappings)),
                RuleHelper.CreateValueMapping(MappingTargetType.InstanceConnection, "ViewText", launchGuid, "Invite users to use this application."),
                RuleHelper.CreateValueMapping(MappingTargetType.InstanceConnection, "LinkDisplayName", notifyGuid, hm.DisplayName),
                RuleHelper.CreateValueMapping(MappingTargetType.InstanceConnection, "FormSystemName", notifyGuid, landingForm.SystemName)
            }));
            // The value is applied through the launchGuid instance, so the text change reaches the
            // "Notify Button" of this form's launch-notification view.
            var dat = RuleHelper.CreateValuePathMapping(MappingTargetType.ControlPropertyValue, "Text", "Button", launchNotification.ControlDefinitionIds["Notify Button"].ToString(), "Invite Users");
            dat.TargetInstanceGuid = launchGuid;
            tempEvents.Actions.Add(RuleHelper.SetControlProperties(launchNotification.Guid, launchNotification.ControlDefinitionIds["Notify Button"], new List<Mapping>()
            {
                dat
            }, launchGuid));

            // Records the form under the administration forms category and the administrator
            // component fetched at the start.
            StoreDetails(FormType.Administration, systemName, hm.FormatCategory(CategoryType.Administration, CategoryType.Forms), primaryComponent);
        }

        #region Region App Specific

        /// <summary>
        /// Overrides may add content and must return the position they used. Any value above 0
        /// makes the form tabbed.
        /// </summary>
        protected virtual int AddAppSpecificContent(int tabIndex)
        {
            return 0;
        }
        #endregion

    }
}
